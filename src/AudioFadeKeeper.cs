/*
 * Stores two volume levels in the 0–1 range for an object. AudioManager's distance fade writes its
 * computed level into volume.
 */
using UnityEngine;

public class AudioFadeKeeper : MonoBehaviour
{
    [Range(0, 1)]
    public float baseVolume;

    [Range(0, 1)]
    public float volume;
}
