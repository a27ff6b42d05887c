/*
 * Holds two store-build flags and exposes the most recently awakened instance as a static.
 */
using UnityEngine;

public class BuildControlManager : MonoBehaviour
{
    public bool STEAM_BUILD = false;

    public bool EPICGAMES_BUILD = false;

    public static BuildControlManager instance;

    private void Awake()
    {
        instance = this;
    }
}
