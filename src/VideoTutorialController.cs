/*
 * Pauses the assigned video player when this object is disabled and resumes it when re-enabled.
 */
using UnityEngine;
using UnityEngine.Video;

public class VideoTutorialController : MonoBehaviour
{
    public VideoPlayer videoPlayer;

    void OnDisable()
    {
        if (videoPlayer)
            videoPlayer.Pause();
    }

    void OnEnable()
    {
        if (videoPlayer && !videoPlayer.isPlaying)
            videoPlayer.Play();
    }
}
