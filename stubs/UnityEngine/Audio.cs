// Stand-in for the Unity engine's audio and video (AudioSource, AudioClip, AudioListener, UnityEngine.Audio mixers, UnityEngine.Video): they hold the values the code sets and play nothing; a source counts as playing for its clip's length and keeps a list of its one-shots.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => playing && clip != null && (Time.time - startTime) * Mathf.Abs(pitch) < clip.length;

        public void Play() { playing = true; startTime = Time.time; }
        public void Stop() => playing = false;
        /// <summary>The one-shots played on this source, with their volume scale (read back by tests; nothing is heard).</summary>
        public readonly List<(AudioClip clip, float volumeScale)> oneShots = new List<(AudioClip clip, float volumeScale)>();
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => oneShots.Add((clip, volumeScale));
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
    }
}
