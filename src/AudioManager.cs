/*
 * Central audio hub reached through the static instance field. Each FixedUpdate ages the per-type
 * sound trackers, starts the next queued song after a random gap, and steps the startup fade of
 * the four mixer channels. StartPlayingSong maps night and weather to a music group and picks a
 * song weighted against that group's recent history. PlayAudio_SoundEffect drops or quietens rapid
 * repeats of a sound type and scales positional sounds by zoom and screen position.
 * SwapWeatherStarter runs one fade-out, swap and fade-in coroutine per AudioSource, and
 * FadeAudioSources rescales registered objects' volumes. Several paths read the manager field,
 * which ManagerNullCheck fills in lazily.
 */
using AYellowpaper.SerializedCollections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;
using Object = System.Object;

public class AudioManager : MonoBehaviour
{
    #region Stuff

    [Header("Sources")]
    public AudioSource sfxSource;
    /// <summary>
    /// Day/night ambience source, faded and swapped by DayNightAmbientSwap.
    /// </summary>
    public AudioSource sfxAmbientTimeSource;
    public AudioSource sfxWobbleSource;
    /// <summary>
    /// CheckToStartNextSong advances the queue only while this source is silent.
    /// </summary>
    public AudioSource musicSource;
    /// <summary>
    /// Rain loop source, faded in and out by StartWeather_Sounds.
    /// </summary>
    public AudioSource weatherSource;
    public AudioSource weatherSource_Secondary;
    public List<AudioSource> sourcesToIgnoreScale = new();
    /// <summary>
    /// Set in Awake, so the last AudioManager to wake replaces any earlier one.
    /// </summary>
    public static AudioManager instance;

    [Header("Music Stuff")]
    [ReadOnly]
    [SerializeField] private List<AudioClip> musicQueue = new();
    public enum MusicGroup
    {
        Day,
        Day_Rain,
        Day_Thunder,
        Night,
        Night_Rain,
        Night_Thunder
    }
    /// <summary>
    /// Recent picks per music group, oldest first. PickClipBiased uses them to lower the odds of a
    /// repeat.
    /// </summary>
    private Dictionary<MusicGroup, Queue<AudioClip>> recentSongsByGroup = new();
    /// <summary>
    /// With a limit of 3, the fourth pick in a group pushes out that group's oldest entry.
    /// </summary>
    private readonly int maxHistoryPerGroup = 3;
    private readonly System.Random rng = new();
    /// <summary>
    /// Seconds left before a queued song may start. It counts down only while musicSource is not
    /// playing.
    /// </summary>
    private float waitTime = 0f;
    /// <summary>
    /// song_day is the last resort for every music group.
    /// </summary>
    public AudioClip[] song_day;
    public AudioClip[] song_day_fog;
    public AudioClip[] song_day_raining;
    public AudioClip[] song_day_thundery;
    public AudioClip[] song_night;
    public AudioClip[] song_night_fog;
    public AudioClip[] song_night_raining;
    public AudioClip[] song_night_thundery;

    #endregion

    #region Fade / Volume Stuff

    [HeaderAttribute("Settings Refs")]
    public Slider masterSlider;
    public Slider musicSlider;
    public Slider sfxSlider;
    public Slider weatherSlider;
    /// <summary>
    /// Target level per channel. Anything at or above 1 is clamped to 1 while its fade runs.
    /// </summary>
    public float masterVol;
    public float musicVol;
    public float sfxVol;
    public float weatherVol;

    [ReadOnly]
    public float currentMaster = 0.0001f;
    [ReadOnly]
    public float currentMusic = 0.0001f;
    [ReadOnly]
    public float currentSFX = 0.0001f;
    [ReadOnly]
    public float currentWeather = 0.0001f;
    /// <summary>
    /// Each flag is set when its channel's current value exactly equals its target. Once all four
    /// are set, AudioSliderOverTimeFade returns at once.
    /// </summary>
    public bool ma_fadeDone, m_fadeDone, s_fadeDone, w_fadeDone;
    /// <summary>
    /// Shared elapsed time for all four fades. It grows only while a fade is unfinished and is not
    /// reset in this class.
    /// </summary>
    float timer;

    // For Fade Stuff
    [ReadOnly]
    [SerializeField] private List<FrameTrack> audioChecks = new();
    [ReadOnly]
    [SerializeField] private List<FadeSource> allSources = new();
    /// <summary>
    /// Scratch set rebuilt on each FadeAudioSources call so that an AudioSource already tracked is
    /// not added twice.
    /// </summary>
    private HashSet<AudioSource> existingSources = new();
    private Dictionary<string, FrameTrack> audioCheckDict = new();
    /// <summary>
    /// Last coroutine returned by SwapWeatherStarter through the ambient or weather methods.
    /// </summary>
    private Coroutine routine;
    /// <summary>
    /// At most one running swap per AudioSource. The coroutine removes its own entry when it
    /// finishes normally.
    /// </summary>
    private readonly Dictionary<AudioSource, Coroutine> swapRoutines = new();
    #endregion

    #region Manager Ref
    private Manager manager;
    /// <summary>
    /// Looks up manager from Manager.instance, or by a scene search, only when it is unset. It
    /// returns true when a lookup happened, not when one succeeded.
    /// </summary>
    private bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        return false;
    }
    #endregion

    //world ambience
    [Header("Sounds")]
    public AudioClip daytimeAmbient;
    public AudioClip nighttimeAmbient;
    public AudioClip personCreator_Finish;
    public AudioClip personCreator_Steam;
    public AudioClip pickupItemsSound;
    public AudioClip storeItemSound;
    public AudioClip wobbleSound;
    public AudioClip[] wateringSounds;
    public AudioClip rainSound;
    public AudioClip[] frogHopSounds;
    public AudioClip[] frogIdleCroakSounds;


    // interactions/actions
    public AudioClip[] footstep_Concrete, footstep_Dirt, footstep_Water;
    public AudioClip[] rustle_Grass, rustle_Bush;
    public AudioClip[] blips;
    public AudioClip[] button_Woops, tis, tos;
    public AudioClip[] buildingMove, buildingPickup, buildingPlace;

    // Items
    public AudioClip[] personSqueek;
    public AudioClip[] crowSounds;
    public AudioClip[] thunderSounds;
    public AudioClip[] coinSounds;
    public AudioClip[] areaDragSounds;
    public AudioClip[] denySounds;
    public AudioClip[] toy_bwompSounds;
    public AudioClip[] toy_dingSounds;
    public AudioClip[] toy_clickSounds;
    public AudioClip[] duck_Quacks, quail_Chirps, chicken_Clucks, duck_Footsteps;
    public AudioClip[] tree_felling;
    public AudioClip beehive_interact;
    public AudioClip achievementSound;
    public AudioClip[] gibberishSounds;

    // Progression Popin / Stuff
    public AudioClip[] progress_Popin;
    public AudioClip progress_InitialStretch, progress_InitialPop, progress_SlideIn, progress_TextPopin;

    // Device Sounds
    public AudioClip keg_Empty, keg_Sloshy;
    public AudioClip windmill_open, windmill_close;
    public AudioClip cookingpot_open, cookingpot_close;
    public AudioClip autoseeder_Open, autoseeder_Close;

    // Cave Stuff
    public AudioClip[] cave_drip_hitGround;
    public AudioClip[] cave_drip_hitWater;

    // Fella Stuff
    public AudioClip[] fella_fishing_cast;
    public AudioClip[] fella_fishing_hooked;
    public AudioClip[] fella_fishing_catch;
    public AudioClip[] fella_fishing_lineSnap;

    // Mini-Games Stuff
    public AudioClip[] fishingMinigame_Cast;



    /// <summary>
    /// Maps each registered GameObject to its fade entry so it is registered only once.
    /// </summary>
    private Dictionary<GameObject, FadeSource> objectFadeStore = new Dictionary<GameObject, FadeSource>(2000);
    /// <summary>
    /// Public static list of objects to fade. FadeAudioSources scans it on each call, and OnDisable
    /// clears it.
    /// </summary>
    public static List<GameObject> manualAddedFade = new(2000);

    // Classes and Structs
    [Serializable]
    private class FadeSource
    {
        public AudioFadeKeeper fadeRef;
        public AudioSource sourceRef;
        public float baseVol;
        public float currentVolume;
    }

    [Serializable]
    private class FrameTrack
    {
        [ReadOnly]
        public string type;
        [ReadOnly]
        public int countRemaining;
    }

    /// <summary>
    /// Equals 1 / 0.3, so a viewport distance of 0.3 from an edge maps to full volume and smaller
    /// distances ramp down linearly.
    /// </summary>
    const float EdgeInv = 3.3333333f;

    // Awake()
    // Start()
    // FixedUpdate()
    // OnDisable()
    #region Base Stuff

    void Awake()
    {
        instance = this;
    }
    void Start()
    {
        // Resolves manager before the slider fade in FixedUpdate calls into it without a check.
        ManagerNullCheck();
    }
    private void FixedUpdate()
    {
        // Update Existing Audio Frame Checks
        var count = audioChecks.Count;
        if (count > 0)
        {
            // Ages every type tracker by one step. A type that just played moves from -1 to 0,
            // which PlayAudio_SoundEffect then treats as 10% volume.
            for (int i = 0; i < count; i++)
            {
                audioChecks[i].countRemaining += 1;
            }

        }
        // Other Updates
        CheckToStartNextSong();
        AudioSliderOverTimeFade();
    }

    void OnDisable()
    {
        // The static registration list outlives this component, so it is emptied here.
        manualAddedFade.Clear();
    }

    #endregion

    #region Music

    private void CheckToStartNextSong()
    {
        if (!musicSource.isPlaying)
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the countdown is in
            // seconds.
            waitTime -= Time.deltaTime;
            if (waitTime <= 0f)
            {
                // The gap is re-rolled whenever it expires, whether or not a song is queued. An
                // empty queue is therefore rechecked every 2–6 seconds, and the next song waits
                // out the gap rolled when the previous one started.
                GetWaitTime();
                if (musicQueue != null && musicQueue.Count > 0)
                {
                    musicSource.clip = musicQueue[0];
                    musicSource.Play();
                    musicQueue.RemoveAt(0);
                }
            }
        }
    }
    // Music
    private void GetWaitTime()
    {
        waitTime = UnityEngine.Random.Range(2f, 6f);
    }

    /// <summary>
    /// Nothing plays here: the picked song waits in the queue until musicSource falls silent and
    /// the gap has elapsed.
    /// </summary>
    public void StartPlayingSong(bool night, Manager.WeatherType weather)
    {
        MusicGroup group = GetMusicGroup(night, weather);

        // Filter valid songs
        AudioClip[] groupSongs = GetFirstAvailable(GetClipsForGroup(group), FallbackFromGroup(group));
        // GetFirstAvailable never returns null, so only an empty result reaches song_day here.
        if (groupSongs == null || groupSongs.Length == 0) groupSongs = song_day;

        if (groupSongs.Length == 0)
        {
            Debug.Log("StartPlayingSong(): Couldn't Find Any Song!");
            return;
        }

        // Weighted random pick
        AudioClip song = PickClipBiased(groupSongs, group);

        // Play
        musicQueue.Clear();
        musicQueue.Add(song);

        // Track history
        if (!recentSongsByGroup.ContainsKey(group))
            recentSongsByGroup[group] = new Queue<AudioClip>();

        var queue = recentSongsByGroup[group];
        queue.Enqueue(song);
        if (queue.Count > maxHistoryPerGroup)
            queue.Dequeue();
    }


    /// <summary>
    /// Just Grabs The Corrosponding Clip Group For Easy Acsess
    /// </summary>
    /// <param name="group"></param>
    /// <returns></returns>
    private AudioClip[] GetClipsForGroup(MusicGroup group)
    {
        return group switch
        {
            MusicGroup.Day => song_day,
            MusicGroup.Day_Rain => song_day_raining,
            MusicGroup.Day_Thunder => song_day_thundery,

            MusicGroup.Night => song_night,
            MusicGroup.Night_Rain => song_night_raining,
            MusicGroup.Night_Thunder => song_night_thundery,

            _ => song_day
        };
    }

    /// <summary>
    /// Some Clip Groups Have No Clips, ex: song_day_fog prolly.
    /// This backups fall back to something different to make some form a music to play.
    /// 
    /// </summary>
    /// <param name="group"></param>
    /// <returns></returns>
    private AudioClip[] FallbackFromGroup(MusicGroup group)
    {
        // Night rain and thunder try the day version of the same weather before plain night. Every
        // other group falls back to song_day.
        return group switch
        {
            // Night Based Back Up
            MusicGroup.Night_Rain => GetFirstAvailable(
                song_day_raining,
                song_night
                ),
            MusicGroup.Night_Thunder => GetFirstAvailable(
                song_day_thundery,
                song_night
                ),
            MusicGroup.Night => GetFirstAvailable(
                song_day
                ),

            // Day Back-up
            MusicGroup.Day_Rain => GetFirstAvailable(
                song_day
                ),
            MusicGroup.Day_Thunder => GetFirstAvailable(
                song_day
                ),
            _ => GetFirstAvailable(
                song_day
                ),
        };
    }

    /// <summary>
    /// Helper To Find First Availble 
    /// </summary>
    /// <param name="options"></param>
    /// <returns></returns>
    private AudioClip[] GetFirstAvailable(params AudioClip[][] options)
    {
        // Returns the first non-null, non-empty array in argument order; if there is none, it
        // returns an empty array and never null.
        foreach (var clips in options)
        {
            if (clips != null && clips.Length > 0)
                return clips;
        }
        return Array.Empty<AudioClip>();
    }

    /// <summary>
    /// Simple Assortation For The Music Tracks
    /// </summary>
    /// <param name="clips"></param>
    /// <param name="group"></param>
    /// <returns></returns>
    private AudioClip PickClipBiased(AudioClip[] clips, MusicGroup group)
    {
        // Callers must pass a non-empty array. StartPlayingSong returns early on an empty one.
        if (clips.Length == 1) return clips[0];

        // A group with no history gets a throwaway empty queue, so every clip weighs 1.
        Queue<AudioClip> recent = recentSongsByGroup.ContainsKey(group)
            ? recentSongsByGroup[group]
            : new Queue<AudioClip>();

        // Count how often each clip was recently played
        Dictionary<AudioClip, int> repeatCounts = new();
        // Counts every occurrence in the history, so a clip queued twice among the last three
        // counts 2.
        foreach (var clip in clips)
        {
            int count = 0;
            foreach (var played in recent)
            {
                if (played == clip)
                    count++;
            }
            repeatCounts[clip] = count;
        }

        // Weight = 1 / (repeatCount + 1)
        // The more a song repeats, the lower its chance
        var weighted = new List<(AudioClip clip, float weight)>();
        foreach (var clip in clips)
        {
            // Example: history [A, A, B] and clips A, B, C give weights 1/3, 1/2 and 1, for a
            // total of about 1.83.
            float weight = 1f / (1f + repeatCounts[clip]);
            weighted.Add((clip, weight));
        }

        float total = weighted.Sum(w => w.weight);
        // The roll lands in [0, total) and walks the running sum. With the weights above, a roll
        // of 0.5 passes A at 0.33 and stops at B at 0.83.
        float roll = (float)rng.NextDouble() * total;
        float sum = 0f;

        foreach (var (clip, weight) in weighted)
        {
            sum += weight;
            if (roll <= sum)
                return clip;
        }

        // Reached only if float rounding leaves the roll above the final running sum.
        return clips[0]; // fallback
    }

    /// <summary>
    /// Every weather except Rain and the two thunder types maps to plain Day or Night.
    /// </summary>
    public MusicGroup GetMusicGroup(bool night, Manager.WeatherType weather)
    {
        MusicGroup _group = MusicGroup.Day;
        if (!night)
        {
            switch (weather)
            {
                case Manager.WeatherType.Rain:
                    _group = MusicGroup.Day_Rain;
                    break;
                case Manager.WeatherType.WetThunder:
                case Manager.WeatherType.DryThunder:
                    _group = MusicGroup.Day_Thunder;
                    break;
                default:
                    _group = MusicGroup.Day;
                    break;
            }
        }
        else
        {
            switch (weather)
            {
                case Manager.WeatherType.Rain:
                    _group = MusicGroup.Night_Rain;
                    break;
                case Manager.WeatherType.WetThunder:
                case Manager.WeatherType.DryThunder:
                    _group = MusicGroup.Night_Thunder;
                    break;
                default:
                    _group = MusicGroup.Night;
                    break;
            }
        }
        return _group;
    }

    #endregion

    #region VolumeSlider
    /// <summary>
    /// Eases each unfinished channel from its current value toward its target and pushes the result
    /// to Manager on every fixed step.
    /// </summary>
    public void AudioSliderOverTimeFade()
    {
        if (m_fadeDone && s_fadeDone && w_fadeDone && ma_fadeDone) return;
        else
        {
            timer += Time.deltaTime;

            if (!ma_fadeDone)
            {
                if (masterVol >= 1)
                    masterVol = 1;
                // The Lerp factor comes from the total elapsed time over five seconds. Because the
                // done flag needs exact equality, it is set only when Mathf.Lerp's clamped factor
                // reaches 1 and returns the target itself.
                currentMaster = Mathf.Lerp(currentMaster, masterVol, Manager.EaseInQuart(timer / 5));
                // The slider shows the target, not the eased value passed to Manager.
                masterSlider.SetValueWithoutNotify(masterVol);
                manager.ChangeMasterVol(currentMaster);

                if (currentMaster == masterVol)
                    ma_fadeDone = true;
            }

            if (!m_fadeDone)
            {
                if (musicVol >= 1)
                    musicVol = 1;
                currentMusic = Mathf.Lerp(currentMusic, musicVol, Manager.EaseInQuart(timer / 5));
                musicSlider.SetValueWithoutNotify(musicVol);
                manager.ChangeMusicVol(currentMusic);

                if (currentMusic == musicVol)
                    m_fadeDone = true;
            }

            if (!s_fadeDone)
            {
                if (sfxVol >= 1)
                    sfxVol = 1;
                currentSFX = Mathf.Lerp(currentSFX, sfxVol, Manager.EaseInQuart(timer / 5));
                sfxSlider.SetValueWithoutNotify(sfxVol);
                manager.ChangeSFXVol(currentSFX);

                if (currentSFX == sfxVol)
                    s_fadeDone = true;
            }

            if (!w_fadeDone)
            {
                if (weatherVol >= 1)
                    weatherVol = 1;
                currentWeather = Mathf.Lerp(
                    currentWeather,
                    weatherVol,
                    Manager.EaseInQuart(timer / 5)
                );
                weatherSlider.SetValueWithoutNotify(weatherVol);
                manager.ChangeWeatherVol(currentWeather);

                if (currentWeather == weatherVol)
                    w_fadeDone = true;
            }
        }
    }
    #endregion

    #region Effect Audio Stuff

    // Taking Default Sound and Mixing it With Set Sounds
    public void PlayAudio_SoundEffect(AudioClip clip, 
                                        float volume = 1f, 
                                        string type = "base", 
                                        GameObject objSoundCameFrom = null, 
                                        AudioSource source = null,  
                                        bool selfPitched = false, 
                                        bool intenseZoomer = false, 
                                        float zoomerMult = 2f,
                                        GameObject source_override = null, float pitch = 0f, bool pitchRandom = true,
                                        float bypassSame = 0f, float normalizeVolume = 1f, bool loop = false, float onPlayVaryPitchAmount = 0f, float minDistOverride = 0f)
    {
        // The override object becomes the origin used for position and volume.
        if (source_override != null)
            objSoundCameFrom = source_override;
        if (source == null)
            source = sfxSource;
        if (source == null)
            return;

        float frameVol = 1f;
        Transform transform = objSoundCameFrom == null ? null : objSoundCameFrom.transform;
        // Without an origin object this measures the source's transform, but the result is then
        // used only when an origin exists.
        float viewScale = ViewportPointAudioScale(transform, source, objSoundCameFrom, Manager.mainCamera);
        
        
        // The "base" type skips all throttling and always plays at full frameVol.
        if (!string.Equals(type, "base", StringComparison.Ordinal))
        {
            // Get The Base Value
            int reSetValue = -1;
            // If Current List For Active Sounds Frame Tacking Is Empty
            if (audioChecks.Count == 0)
            {
                var item = new FrameTrack
                {
                    type = type,
                    countRemaining = reSetValue,
                };

                audioChecks.Add(item);
                audioCheckDict.TryAdd(type, item);
            }
            else // Else The Frame Data Already Exists
            {
                if (audioCheckDict.TryGetValue(type,out var existingItem))
                {
                    // Check to See If Sound Effect Was Played On That Frame
                    if (existingItem.countRemaining < 0)
                    {
                        // Sound Has Already Played Earlier This Frame, So We Exit To Keep From Spamming, And Causing Clipping.
                        return;
                    }
                    else // The Sound was not played this frame.
                    {
                        
                        // Checks How Long It Has Been Since the Sound Was Last Played This Frame, and Then Reduces The Percentage
                        if (existingItem.countRemaining == 0)
                            frameVol = 0.1f;
                        else if (existingItem.countRemaining <= 1)
                            frameVol = 0.25f;
                        else if (existingItem.countRemaining <= 2)
                            frameVol = 0.5f;
                        else if (existingItem.countRemaining <= 3)
                            frameVol = 0.65f;
                        else if (existingItem.countRemaining <= 5)
                            frameVol = 0.8f;
                        else if (existingItem.countRemaining <= 8)
                            frameVol = 0.95f;
                        
                        // If the Sound did not come from a object or if the sound did come from a object and its not near the screen we mark the sound as extra. 
                        if(objSoundCameFrom == null || (objSoundCameFrom != null && viewScale > 0.75f))
                            existingItem.countRemaining = reSetValue;
                    }
                }
                else // Its not existing, but the list isnt empty so we gotta add it to the dictionary and list
                {
                    var item = new FrameTrack
                    {
                        type = type,
                        countRemaining = reSetValue,
                    };

                    audioChecks.Add(item);
                    audioCheckDict.TryAdd(type, item);
                }
            }
        }

        // Self-Pitched state means we play it normally, as we should have the pitch ready to go in the event the sound is being played in that class
        if (pitch > 0f)
            source.pitch = pitch;
        else if (!selfPitched && pitchRandom)
            source.pitch = UnityEngine.Random.Range(0.93f, 1.08f);

        float preVol = volume * frameVol;

        // This is the undrer/over camera rules
        ManagerNullCheck();
        // manager is resolved just above, because currentZoom is read here.
        float zoomLevel = manager.currentZoom;

        // Manager.FastLerp blends 1.55× and 0.55× of preVol by currentZoom. The result is
        // multiplied by the on-screen scale and divided by zoomerMult when intenseZoomer is set.
        float seed = Manager.FastLerp(preVol * 1.55f, preVol * 0.55f, zoomLevel)
                   * viewScale
                   / (intenseZoomer ? zoomerMult : 1f);
        // Sounds without an origin object ignore zoom and screen position.
        float newVol = objSoundCameFrom != null ? seed : preVol;

        // Gate by the mixer/listener/source volume
        if (ShouldPlay(source, newVol, MinLinear))
            source.PlayOneShot(clip, newVol);
    }

    /// <summary>
    /// The dB cache starts at float.MaxValue so the first successful mixer read always differs and
    /// computes the linear gain.
    /// </summary>
    private float _cachedMixerLinear = 1f;
    private float _cachedMixerDb = float.MaxValue;

    private float GetMixerLinear(AudioMixer mixer)
    {
        // Recomputes only when the exposed SFX dB value changes, for example -20 dB gives 0.1. If
        // the parameter can't be read, the last cached gain is kept, which starts at 1.
        if (mixer.GetFloat("SFX", out float db) && db != _cachedMixerDb)
        {
            _cachedMixerDb = db;
            _cachedMixerLinear = Mathf.Pow(10f, db / 20f);
        }
        return _cachedMixerLinear;
    }

    /// <summary>
    /// -40 dB as a linear gain, which is 0.01.
    /// </summary>
    private static readonly float MinLinear = Mathf.Pow(10f, -40f / 20f);

    /// <summary>True if the final output volume reaches the given minimum.</summary>
    public bool ShouldPlay(AudioSource src, float volumeScale, float minLinear = 0.01f)
    {
        // Example: listener 1, source 0.5 and scale 0.03 give 0.015, which passes. With the mixer
        // at -6 dB (about 0.5) it drops to about 0.0075 and is rejected.
        float final = AudioListener.volume * src.volume * volumeScale;

        // The early exit avoids the mixer query when the level is already too quiet.
        if (final <= minLinear) return false;

        if (src.outputAudioMixerGroup)
            final *= GetMixerLinear(src.outputAudioMixerGroup.audioMixer);

        return final >= minLinear;
    }




    /// <summary>
    /// Swaps Keeps and Such for the Main Ambient Noise Correctly.
    /// </summary>
    /// <param name="night"></param>
    public void DayNightAmbientSwap(bool night)
    {
        if (night)
            routine = SwapWeatherStarter(
                sfxAmbientTimeSource,
                nighttimeAmbient,
                0.28f
            );
        else
            routine = SwapWeatherStarter(
                sfxAmbientTimeSource,
                daytimeAmbient,
                1f
            );
    }

    /// <summary>
    /// Start Weather Audio Streams, Some Mix In With Ambient Noise, While Others, Cannot.
    /// </summary>
    /// <param name="type"></param>
    public void StartWeather_Sounds(Manager.WeatherType type)
    {
        // Rain and WetThunder start the rain clip only when manager.currentWeatherType is not
        // already rainy, so rain carries on uninterrupted between them. This relies on manager
        // still holding the previous weather when this is called.
        switch (type)
        {
            case Manager.WeatherType.Sunny:
            case Manager.WeatherType.LightFog:
            case Manager.WeatherType.DenseFog:
            case Manager.WeatherType.Cloudy:
                // Weathers with no clip fade the source out, then stop it and clear its clip.
                routine = SwapWeatherStarter(weatherSource, null);
                break;
            case Manager.WeatherType.Rain:
                if (
                    manager.currentWeatherType != Manager.WeatherType.Rain
                    && manager.currentWeatherType != Manager.WeatherType.WetThunder
                )
                    routine = SwapWeatherStarter(weatherSource, rainSound);
                break;
            case Manager.WeatherType.WetThunder:
                if (
                    manager.currentWeatherType != Manager.WeatherType.Rain
                    && manager.currentWeatherType != Manager.WeatherType.WetThunder
                )
                    routine = SwapWeatherStarter(weatherSource, rainSound);
                break;
            case Manager.WeatherType.DryThunder:
                routine = SwapWeatherStarter(weatherSource, null);
                break;
            default:
                routine = SwapWeatherStarter(weatherSource, null);
                break;
        }
    }

    /// <summary>
    /// Simple Function To Just Make It Clean For The Inital Call To Start The Routine.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="sound"></param>
    /// <returns></returns>
    Coroutine SwapWeatherStarter(
        AudioSource source, 
        AudioClip sound, 
        float targetVol = 1f)
    {
        // Each source keeps its own routine slot, so starting one cancels only a swap in
        // progress on that same source.
        if (swapRoutines.TryGetValue(source, out var running) && running != null)
            StopCoroutine(running);
        // The new coroutine fades out from whatever volume the stopped one had reached.
        var started = StartCoroutine(SwapSoundEffect(source, sound, targetVol));
        swapRoutines[source] = started;
        return started;
    }
    
    /// <summary>
    /// This Fades Down, Swaps Audio, Fades Up Audio.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="nextClip"></param>
    /// <returns></returns>
    IEnumerator SwapSoundEffect(
        AudioSource source, 
        AudioClip nextClip, 
        float targetVol = 1f)
    {
        bool fadingOut = true;
        float delta = 0.02f;

        // —— Single loop: handles both fade phases ——
        while (true)
        {
            // The wait comes first, so even the first volume change happens only after one step.
            yield return YieldCache._waitForSeconds0_02;

            // 1) Compute proposed volume
            float newVol = source.volume;
            if (fadingOut)
                newVol -= delta * 3f;    // fade out three times faster
            else
                newVol += delta;         // fade in

            // 2) Clamp and check end conditions
            if (newVol <= 0f)
            {
                newVol = 0f;
                if (fadingOut)
                {
                    if (nextClip != null)
                    {
                        // The new clip starts at volume 0, and the loop continues with the fade-in
                        // from there.
                        source.clip = nextClip;
                        source.Play();
                        fadingOut = false;
                    }
                    else
                    {
                        // With no next clip the source is stopped and emptied, and the routine
                        // ends.
                        source.Stop();
                        source.clip = null;
                        source.volume = 0f;
                        break;
                    }
                }
            }

            // Check for fade-in overshoot
            else if (!fadingOut && newVol > targetVol)
            {
                newVol = targetVol;
                break;
            }

            // 3) Apply the clamped volume
            source.volume = newVol;
        }
        // After a completed fade-in the volume lands exactly on targetVol. The no-clip path has
        // already left it at 0.
        if (nextClip != null)
            source.volume = targetVol;
        // A routine stopped by SwapWeatherStarter never reaches this line, so it can't remove its
        // replacement's entry.
        swapRoutines.Remove(source);
    }

    #endregion

    #region Fade By Distance

    /// <summary>
    /// Registers new objects from manualAddedFade, then sets each entry's level to its registered
    /// base volume scaled by zoom and by on-screen position. An entry off screen gets 0.
    /// </summary>
    public void FadeAudioSources()
    {
        try
        {
            // Lazy init / null-check manager in one go:
            ManagerNullCheck();

            // get the zoom level
            float zoomLevel = manager.currentZoom;

            // Just In Case
            allSources ??= new();

            // 1) Rebuild existing‐sources set:
            existingSources.Clear();
            // Rebuilt from scratch because entries may have been removed since the last call.
            foreach (var fs in allSources)
                existingSources.Add(fs.sourceRef);

            // 2) Merge in any new manual‐added sounds:
            int manualCount = manualAddedFade.Count;
            for (int i = 0; i < manualCount; i++)
            {
                var go = manualAddedFade[i];
                if (go == null) continue;
                // Objects already registered are skipped. Objects without an AudioSource are
                // skipped but tested again on every call.
                if (objectFadeStore.TryGetValue(go, out _)) continue;
                if (!go.TryGetComponent<AudioSource>(out var src)) continue;
                if (existingSources.Contains(src)) continue;

                // The keeper is optional; without one the source's own volume is driven.
                go.TryGetComponent<AudioFadeKeeper>(out var fadeKeeper);
                var newEntry = new FadeSource
                {
                    fadeRef = fadeKeeper,      // may be null
                    sourceRef = src,
                    baseVol = src.volume
                };

                allSources.Add(newEntry);
                objectFadeStore.TryAdd(go, newEntry);
            }

            // 3) Fade everything in a *single* forward loop:
            bool needsCleanup = false;
            int total = allSources.Count;
            if (total > 0)
            {
                int ignoreCount = sourcesToIgnoreScale.Count;
                Camera cam = Manager.mainCamera;  // cache it

                for (int i = 0; i < total; i++)
                {
                    var fs = allSources[i];

                    if (fs == null)
                    {
                        needsCleanup = true;
                        continue;
                    }

                    if (fs.fadeRef != null)
                    {
                        // Use AudioFadeKeeper path:
                        var fader = fs.fadeRef;
                        float baseVol = fs.baseVol;

                        // compute lerp:
                        float lerpV = Manager.FastLerp(baseVol * 1.5f, baseVol * 0.35f, zoomLevel);

                        // viewport‐scale:
                        float viewScale = ViewportPointAudioScale(
                            fader.transform,
                            fs.sourceRef,
                            null,
                            cam
                        );

                        float finalVal = lerpV * viewScale ;
                        fs.currentVolume = finalVal;
                        // On this path the AudioSource's own volume is left unchanged.
                        fader.volume = finalVal;
                    }
                    else if (fs.sourceRef != null)
                    {
                        // Fallback to direct AudioSource:
                        var src = fs.sourceRef;
                        float baseVol = fs.baseVol;

                        float lerpV = Manager.FastLerp(baseVol * 1.5f, baseVol * 0.35f, zoomLevel);

                        float viewScale = ViewportPointAudioScale(
                            src.transform,
                            src,
                            null,
                            cam
                        );

                        float finalVal = lerpV * viewScale ;
                        fs.currentVolume = finalVal;
                        AudioSource source = src;
                        source.volume = finalVal;
                    }
                    else
                    {
                        // Both dead → mark for cleanup
                        needsCleanup = true;
                    }
                }
            }

            // 4) Only run one removal‐compaction pass if you actually had nulls:
            if (needsCleanup)
            {
                // Removes only the first invalid entry, because RemoveAt shifts later indices and
                // total is stale. Further invalid entries go on later calls.
                for (int i = 0; i < total; i++)
                {
                    var fs = allSources[i];
                    if (fs == null || (fs.sourceRef == null && fs.fadeRef == null))
                    {
                        allSources.RemoveAt(i);
                        break; // at most one invalid entry is removed per call
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            // The exception is logged rather than rethrown, so the rest of this pass is skipped
            // but later calls still run.
            Debug.LogError("FadeAudioSources() :  Error, " + ex.Message);
        }
    }

    Vector3 _cachedWorldPos;
    Vector3 _cachedVP;
    int _vpFrame = -1;

    Vector3 GetCachedViewportPoint(Camera cam, Vector3 worldPos)
    {
        if (_vpFrame != Time.frameCount || _cachedWorldPos != worldPos)
        {
            _cachedVP = cam.WorldToViewportPoint(worldPos);
            _cachedWorldPos = worldPos;
            _vpFrame = Time.frameCount;
        }
        return _cachedVP;
    }

    /// <summary>
    /// Returns 0 off screen, 1 inside the central region, and a product of linear ramps within 0.3
    /// of an edge. Example: viewport (0.15, 0.5) gives fx 0.5 × fy 1 = 0.5, and a corner at (0.15,
    /// 0.15) gives 0.25.
    /// </summary>
    float ViewportPointAudioScale(
        Transform transform, 
        AudioSource source = null, 
        GameObject soundObj = null,
        Camera cam = null)
    {
        // 0) Early-out if nothing
        if (transform == null && source == null && soundObj == null)
            return 0f;

        // 1) Grab camera & transform
        if (cam is null) 
            cam = Manager.mainCamera;
        // Prefers the source's transform, then soundObj's. The early return above guarantees at
        // least one of the three is non-null.
        if (transform is null) 
            transform = source?.transform ?? soundObj.transform;

        // 2) Get viewport coordinates
        Vector3 vp = cam.WorldToViewportPoint(transform.position);
        if (vp.x < 0f || vp.x > 1f || vp.y < 0f || vp.y > 1f)
            return 0f;              // off-screen → instantly dead
        
        
        // 3) Horizontal fade near edges
        float dx = Mathf.Min(vp.x, 1f - vp.x);
        // vp is already within 0–1 here, so dx reaches 0 only exactly on an edge.
        if (dx <= 0f) return 0f;              // off-screen → instantly dead
        float fx = dx >= 0.3f
            ? 1f
            : dx * EdgeInv;   // 0→0, 0.3→1

        // 4) Vertical fade near edges
        float dy = Mathf.Min(vp.y, 1f - vp.y);
        if (dy <= 0f) return 0f;              // off-screen → instantly dead
        float fy = dy >= 0.3f
            ? 1f
            : dy * EdgeInv;

        // 5) Combine both axes
        return fx * fy;
    }

    public static float FastClamp01(float value) => Math.Max(0f, Math.Min(1f, value));

    #endregion

    #region WobbleSound

    public void StartWobbleSound()
    {
        // A new random pitch is rolled on every start; Play restarts the clip if it is already
        // playing.
        sfxWobbleSource.pitch = UnityEngine.Random.Range(0.85f, 1.05f);
        sfxWobbleSource.Play();
    }
    public void StopWobbleSound()
    {
        sfxWobbleSource.Stop();
    }
    #endregion



}
