/*
 * Offers one public method that deactivates the GameObject this component sits on.
 */
using UnityEngine;

public class AnimationFunctions : MonoBehaviour
{
    public void SetGameObjectInActive()
    {
        gameObject.SetActive(false);
    }
}
