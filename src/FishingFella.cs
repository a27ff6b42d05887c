/*
 * ThrowBobber ends the cast on the minigame instance, searching the scene if none is set.
 */
using UnityEngine;

public class FishingFella : MonoBehaviour
{
    public void ThrowBobber()
    {
        FishingMinigame script = FishingMinigame.instance;
        (script != null ? script : FindAnyObjectByType<FishingMinigame>()).CastEnd();
    }
}
