/*
 * Each test starts a scene and gives AudioManager.instance named test clips in place of its song,
 * ambience, weather or footstep arrays. It then triggers the audio through the game's own calls
 * (weather changes, StartPlayingSong, the day/night light events, footstep events,
 * PlayAudio_SoundEffect, FadeAudioSources) and asserts on the AudioSource clip, volume, isPlaying
 * and recorded oneShots. Queue reads the private musicQueue by reflection, which lets song choice
 * be checked before anything plays. Farm clears Manager.audioManagerSet before starting, for the
 * tests that go through Manager's weather code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Job 27: music (songs by weather and time of day), ambience and weather loops, sound effects (throttling, volume
// gate, footsteps) and the fading of world sounds by place and zoom.
public class AudioTests
{
    /// <summary>
    /// Every clip is 100 s long so it keeps playing through a test's frames, unlike the 2 s clip
    /// used where a song must end.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name, length = 100f };

    /// <summary>
    /// If musicQueue is renamed, GetField returns null and GetValue then throws
    /// NullReferenceException, failing every test that reads the queue.
    /// </summary>
    static List<AudioClip> Queue(AudioManager audio) =>
        (List<AudioClip>)typeof(AudioManager).GetField("musicQueue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(audio);

    // Manager.audioManager is static: a fresh scene looks up its own audio manager.
    static Manager Farm()
    {
        Manager.audioManagerSet = false;
        return GameScene.StartFarm();
    }

    [Fact]
    public void WeatherChangeStartsASongOfItsWeatherAfterTheSilence()
    {
        Manager manager = Farm();
        AudioManager audio = AudioManager.instance;
        AudioClip day = Clip("day"), rain = Clip("rain"), thunder = Clip("thunder");
        audio.song_day = new[] { day };
        audio.song_day_raining = new[] { rain };
        audio.song_day_thundery = new[] { thunder };
        // Stopping the source first makes isPlaying a sign that a new song has started.
        audio.musicSource.Stop();

        // The weather timer is set to 999.99 so that the weather change falls within the 400
        // frames waited for below.
        manager.weatherChangeTimer = 999.99f;
        GameScene.RunUntil(() => audio.musicSource.isPlaying, 400);

        // The expected song depends on which weather the change picked: rain, either thunder, or
        // anything else falling back to the day song.
        AudioClip expected = manager.currentWeatherType switch
        {
            Manager.WeatherType.Rain => rain,
            Manager.WeatherType.WetThunder or Manager.WeatherType.DryThunder => thunder,
            _ => day,
        };
        Assert.Same(expected, audio.musicSource.clip);
        // An empty queue shows the chosen song moved from the queue to the source rather than
        // waiting there.
        Assert.Empty(Queue(audio));
    }

    [Fact]
    public void ANewSongWaitsForThePlayingOneToEnd()
    {
        GameScene.Start();
        AudioManager audio = AudioManager.instance;
        AudioClip playing = new AudioClip { name = "playing", length = 2f }, next = Clip("next");
        audio.musicSource.clip = playing;
        audio.musicSource.Play();
        audio.song_day = new[] { next };

        // Sunny by day queues next, but 90 frames later the 2 s clip is still playing; within 400
        // frames it ends and next takes its place.
        audio.StartPlayingSong(false, Manager.WeatherType.Sunny);
        GameScene.Frames(90);
        Assert.Same(playing, audio.musicSource.clip);
        GameScene.RunUntil(() => audio.musicSource.clip == next, 400);
    }

    // Which songs a time and weather choose: the group's own, else its fallbacks, ending in the day songs.
    [Fact]
    public void SongGroupsFallBackToOthersWithSongs()
    {
        GameScene.Start();
        AudioManager audio = AudioManager.instance;
        // filled names the groups given one clip each and chosen names the group whose clip must
        // be queued. For example, night rain with day_raining and night filled picks day_raining,
        // so the day's rain group comes before plain night, while by day the fog and night
        // thundery groups are passed over for day.
        var cases = new (bool night, Manager.WeatherType weather, string filled, string chosen)[]
        {
            (true, Manager.WeatherType.Rain, "night_raining day_raining night", "night_raining"),
            (true, Manager.WeatherType.Rain, "day_raining night", "day_raining"),
            (true, Manager.WeatherType.Rain, "night", "night"),
            (true, Manager.WeatherType.Cloudy, "day", "day"),
            (false, Manager.WeatherType.DenseFog, "day_fog day", "day"),
            (false, Manager.WeatherType.WetThunder, "night_thundery day", "day"),
        };
        foreach (var (night, weather, filled, chosen) in cases)
        {
            foreach (string group in new[] { "day", "day_fog", "day_raining", "day_thundery", "night", "night_fog", "night_raining", "night_thundery" })
                typeof(AudioManager).GetField("song_" + group).SetValue(audio, filled.Split(' ').Contains(group) ? new[] { Clip(group) } : new AudioClip[0]);

            audio.StartPlayingSong(night, weather);

            // Assert.Single holds after every case, so each call leaves one song in the queue
            // rather than adding to what earlier cases queued.
            Assert.Equal(chosen, Assert.Single(Queue(audio)).name);
        }
    }

    [Fact]
    public void DuskAndDawnSwapTheAmbience()
    {
        Manager.audioManagerSet = false;
        GameScene.Start();
        AudioManager audio = AudioManager.instance;
        audio.daytimeAmbient = Clip("day");
        audio.nighttimeAmbient = Clip("night");
        audio.song_day = new[] { Clip("song") };
        AudioSource ambience = audio.sfxAmbientTimeSource;

        DayNightHandler.instance.StartLights(); // the day/night animation's dusk event
        GameScene.Frames(60);
        // Sixty frames after dusk the ambience has switched to the night clip and is playing.
        Assert.Same(audio.nighttimeAmbient, ambience.clip);
        Assert.True(ambience.isPlaying);
        Assert.Equal(0.28f, ambience.volume, 4); // night ambience is quieter

        DayNightHandler.instance.StopLights(); // dawn
        GameScene.Frames(80);
        Assert.Same(audio.daytimeAmbient, ambience.clip);
        // Dawn brings back the day clip at full volume.
        Assert.Equal(1f, ambience.volume, 4);
    }

    [Fact]
    public void RainLoopFadesInKeepsThroughThunderAndStopsInSunshine()
    {
        Manager manager = Farm();
        AudioManager audio = AudioManager.instance;
        audio.rainSound = Clip("rain");
        AudioSource weather = audio.weatherSource;

        manager.SetWeather(Manager.WeatherType.Rain);
        GameScene.Frames(80);
        Assert.Same(audio.rainSound, weather.clip);
        // After 80 frames the rain loop has faded fully in, to volume 1.
        Assert.Equal(1f, weather.volume, 4);

        manager.SetWeather(Manager.WeatherType.WetThunder); // the rain goes on, not faded out
        GameScene.Frames(3);
        Assert.Equal(1f, weather.volume, 4);

        manager.SetWeather(Manager.WeatherType.Sunny);
        GameScene.Frames(40);
        // Sunshine clears the clip and stops the source within 40 frames, rather than just muting
        // it.
        Assert.Null(weather.clip);
        Assert.False(weather.isPlaying);
    }

    [Fact]
    public void FootstepsPlayTheGroundsSoundAndTheSameKindIsThrottled()
    {
        Manager manager = Farm();
        AudioManager audio = AudioManager.instance;
        audio.footstep_Concrete = new[] { Clip("concrete") };
        audio.footstep_Dirt = new[] { Clip("dirt") };
        audio.footstep_Water = new[] { Clip("water") };
        LittleGuy guy = Object.FindAnyObjectByType<LittleGuy>();
        // Earlier one-shots are cleared so only the steps below are counted.
        audio.sfxSource.oneShots.Clear();

        guy.FootStepPlay(); // the walk animation's event
        guy.FootStepPlay(); // a second step in the same physics step is dropped
        Assert.Single(audio.sfxSource.oneShots);
        // Which list the step comes from depends on the ground under the guy, so any of the three
        // clips is accepted.
        Assert.Contains(audio.sfxSource.oneShots[0].clip, new[] { audio.footstep_Concrete[0], audio.footstep_Dirt[0], audio.footstep_Water[0] });
    }

    [Fact]
    public void SoundEffectsOfOneKindAreQuieterRightAfterEachOtherAndMutedSourcesPlayNothing()
    {
        GameScene.Start();
        AudioManager audio = AudioManager.instance;
        AudioClip chop = Clip("chop");
        AudioSource sfx = audio.sfxSource;
        sfx.oneShots.Clear();

        audio.PlayAudio_SoundEffect(chop, 1f, "chop");
        audio.PlayAudio_SoundEffect(chop, 1f, "chop");
        GameScene.Frames(1);
        audio.PlayAudio_SoundEffect(chop, 1f, "chop"); // one step later: a tenth of the volume
        GameScene.Frames(10);
        audio.PlayAudio_SoundEffect(chop, 1f, "chop"); // long enough after: full volume
        audio.PlayAudio_SoundEffect(chop, 1f);          // the "base" kind is never throttled
        audio.PlayAudio_SoundEffect(chop, 1f);
        // Six calls give five plays: 1 for the first, the second in the same frame dropped, 0.1
        // one frame later, 1 after 10 frames, then 1 and 1 for the two calls without a kind.
        Assert.Equal(new[] { 1f, 0.1f, 1f, 1f, 1f }, sfx.oneShots.ConvertAll(s => s.volumeScale).ToArray());

        sfx.oneShots.Clear();
        // With the source's volume at 0 the call plays nothing at all, rather than a silent
        // one-shot.
        sfx.volume = 0f;
        audio.PlayAudio_SoundEffect(chop, 1f);
        Assert.Empty(sfx.oneShots);
    }

    [Fact]
    public void WorldSoundsFadeWithZoomAndTowardTheScreenEdge()
    {
        GameScene.Start();
        AudioManager audio = AudioManager.instance;
        Camera camera = Manager.mainCamera;
        // Places a lamp at a viewport fraction by converting it to screen pixels at depth 10,
        // gives its source a volume of 0.5 and registers it for fading.
        GameObject Source(Vector3 viewport)
        {
            var go = new GameObject("lamp");
            go.transform.position = camera.ScreenToWorldPoint(new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, 10));
            go.AddComponent<AudioSource>().volume = 0.5f;
            AudioManager.manualAddedFade.Add(go);
            return go;
        }
        AudioSource middle = Source(new Vector3(0.5f, 0.5f, 10)).GetComponent<AudioSource>();
        AudioSource nearEdge = Source(new Vector3(0.15f, 0.5f, 10)).GetComponent<AudioSource>();
        AudioSource offScreen = Source(new Vector3(1.5f, 0.5f, 10)).GetComponent<AudioSource>();

        // Against the starting 0.5: at zoom 0 the centre source becomes 0.75, the one at 0.15 of
        // the width gets half of that (0.375), and the one off screen gets 0.
        Manager.instance.currentZoom = 0f;
        audio.FadeAudioSources();
        Assert.Equal(0.75f, middle.volume, 3);
        Assert.Equal(0.375f, nearEdge.volume, 3);
        Assert.Equal(0f, offScreen.volume);

        Manager.instance.currentZoom = 1f;
        audio.FadeAudioSources();
        // At zoom 1 the centre source drops to 0.175, so a higher currentZoom lowers world sounds
        // even at the screen's centre.
        Assert.Equal(0.175f, middle.volume, 3);
    }
}
