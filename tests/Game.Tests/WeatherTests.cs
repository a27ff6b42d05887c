using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

// Job 26: weather (random rolls, rain and fog watering, fog, thunder), day and night (lamps, fireflies, night
// watering), clouds moved by the wind through MoveCloudsJob on NativeArrays.
public class WeatherTests
{
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    // A farm of 4x4 unwatered dirt tiles; the scene's weather check interval is longer than a test, so only the test
    // changes the weather.
    static Manager DirtFarm() => GameScene.StartFarm(save => GameScene.PaintFarm(save, 4));

    static int Watered(Manager manager)
    {
        int count = 0;
        for (int x = 0; x < 4; x++)
            for (int y = 0; y < 4; y++)
                if (manager.GetFarmTileAt(x, y).isWatered) count++;
        return count;
    }

    [Fact]
    public void WeatherIsRolledWhenItsTimerRunsOut()
    {
        Manager manager = DirtFarm();
        manager.weatherChangeTimer = 999.99f;
        GameScene.Frames(2);

        Assert.True(manager.weatherChangeTimer < 1f);
        Manager.WeatherType rolled = manager.currentWeatherType;
        Assert.Equal(Manager.currentWeather, rolled);
        Assert.NotEqual(Manager.WeatherType.None, rolled);
        bool wet = rolled == Manager.WeatherType.Rain || rolled == Manager.WeatherType.WetThunder;
        Assert.Equal(wet, manager.rainy);
        Assert.Equal(wet, manager.RainParticles.activeSelf);
    }

    [Theory]
    [InlineData(Manager.WeatherType.Rain, 5)]
    [InlineData(Manager.WeatherType.DenseFog, 1)]
    public void RainWatersFiveTilesAShowerAndFogOne(Manager.WeatherType weather, int perShower)
    {
        Manager manager = DirtFarm();
        GameScene.RunUntil(() => Time.time > 5f, 400); // the farm's dirt is looked over once every 5 s from the start
        manager.SetWeather(weather);
        GameScene.RunUntil(() => Watered(manager) > 0, 10);
        Assert.Equal(perShower, Watered(manager));
    }

    [Fact]
    public void DryThunderWatersNothing()
    {
        Manager manager = DirtFarm();
        manager.SetWeather(Manager.WeatherType.DryThunder);
        GameScene.RunUntil(() => Time.time > 6f, 400);
        GameScene.Frames(10);
        Assert.Equal(0, Watered(manager));
    }

    [Fact]
    public void FogThickensThenClearsInSunshine()
    {
        Manager manager = DirtFarm();
        WeatherFogController fog = WeatherFogController.instance;
        manager.SetWeather(Manager.WeatherType.DenseFog);
        GameScene.Frames(60);
        Assert.Equal(0.015f, fog.fogStrength, 5);
        Assert.Equal(0.015f / 4f, fog.baseOverlayStrength, 5);

        manager.SetWeather(Manager.WeatherType.LightFog);
        GameScene.Frames(60);
        Assert.Equal(0.005f, fog.fogStrength, 5);

        manager.SetWeather(Manager.WeatherType.Sunny);
        GameScene.Frames(60);
        Assert.Equal(0f, fog.fogStrength);
    }

    [Fact]
    public void ThunderClapsOnTheWeatherSourceAtMostOnceIn15Seconds()
    {
        Manager manager = DirtFarm();
        AudioManager audio = AudioManager.instance;
        audio.thunderSounds = new[] { new AudioClip() };
        manager.SetWeather(Manager.WeatherType.DryThunder);
        GameScene.Frames(2);
        Assert.Single(audio.weatherSource.oneShots);
        Assert.Same(audio.thunderSounds[0], audio.weatherSource.oneShots[0].clip);

        GameScene.Frames(700); // 14 s
        Assert.Single(audio.weatherSource.oneShots);
    }

    [Fact]
    public void DuskLightsLampsAndFirefliesAndDawnPutsLampsOut()
    {
        Manager manager = DirtFarm();
        DayNightHandler dayNight = DayNightHandler.instance;
        var lamp = GameScene.SceneObject<LightController>();

        dayNight.StartLights(); // the day/night animation's dusk event
        GameScene.Frames(350);  // 7 s: lamps switch on within 1.5 s and fade in over 2 s; the first firefly comes within 6 s
        Assert.True(dayNight.nightTime);
        Assert.True(lamp.turnOn);
        Assert.False(lamp.flickering);
        Assert.Equal(1f, lamp.transform.GetChild(0).GetComponent<Light2D>().intensity);
        Assert.Contains(Object.FindObjectsByType<Light2D>(FindObjectsSortMode.None), l => l != lamp.transform.GetChild(0).GetComponent<Light2D>() && l.intensity > 0.01f && l.transform.localScale.x > 0.01f);
        GameScene.RunUntil(() => Watered(manager) > 0, 400); // the night waters the farm, a tile every 0.6 to 7 s

        dayNight.StopLights(); // dawn
        GameScene.Frames(250);
        Assert.False(dayNight.nightTime);
        Assert.False(lamp.turnOn);
        Assert.Equal(0f, lamp.transform.GetChild(0).GetComponent<Light2D>().intensity);
    }

    [Fact]
    public void CloudsSpawnDriftUpLeftWithTheWindAndAreRecycled()
    {
        GameScene.Start();
        CloudManager clouds = Object.FindAnyObjectByType<CloudManager>();
        clouds.cloudSprites.Add(new Sprite());
        FieldInfo spawnTimer = typeof(CloudManager).GetField("spawnTimer", Private);
        spawnTimer.SetValue(clouds, 29.9f); // a cloud is due (one every 30 s)
        GameScene.Frames(8);
        Assert.Single(clouds.cloudObjects);
        Transform cloud = clouds.cloudTransforms[0];
        Vector3 spawned = cloud.position;

        GameScene.Frames(50);
        Assert.True(cloud.position.x < spawned.x && cloud.position.y > spawned.y);

        // Past the top edge it is put away, and the next spawn brings the same cloud back to the spawn edge.
        cloud.position = new Vector3(0, 25, 0);
        GameScene.Frames(15);
        Assert.False(clouds.cloudObjects[0].activeSelf);
        spawnTimer.SetValue(clouds, 29.9f);
        GameScene.Frames(8);
        Assert.Single(clouds.cloudObjects);
        Assert.True(clouds.cloudObjects[0].activeSelf);
        Assert.True(cloud.position.y < 20f);
    }
}
