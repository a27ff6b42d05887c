/*
 * Tests settings and key rebinding: volume reaching the audio mixer, the menu file written when
 * settings close and read at start, frame-rate steps and vsync, water quality, render scale and
 * wind. Tests that use the menu file write it before the menu's initial load finishes, then run
 * frames until SaveManager reports the load done. SettingsHolder's private scene references are
 * read and set through reflection.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 24: settings (volumes, display, water and render quality) and key rebinding, kept in the menu file.</summary>
public class SettingsTests
{
    public SettingsTests()
    {
        // Cleared before each test, since static flags outlive a test's scene.
        Manager.audioManagerSet = false;
    }

    static string MenuFile => Path.Combine(GameScene.SaveFolder, "main_gamesavefileEn.dat");

    /// <summary>
    /// Waits on the async save so the file exists before the scene loads it.
    /// </summary>
    static void WriteMenuFile(SaveManager.SaveObject save) => SaveSystem.SaveAsync(SaveManager.SaveType.Menu, save, MenuFile, true).Wait();

    [Fact]
    public void RebindTakesTheNextKeyPressedAndTheGameThenAnswersIt()
    {
        Manager manager = GameScene.StartFarm();
        SaveManager saveManager = SaveManager.instance;

        // Starting a rebind shows "_" in the key label until a key is pressed.
        KeyBoardRebind.instance.StartChangeOfKey((int)KeyID.inventory);
        Assert.Equal("_", saveManager.key_inventory.textRef.text);
        GameScene.Press(KeyCode.Alpha7);

        Assert.Equal(KeyCode.Alpha7, saveManager.key_inventory.keycode);
        Assert.Equal("7", saveManager.key_inventory.textRef.text);
        // Once the key is bound, the wait for a key press ends.
        Assert.False(KeyBoardRebind.instance.hotKeyCheckActive);

        bool open = manager.openInventory;
        // The new key toggles the inventory, whichever state it was in.
        GameScene.Press(KeyCode.Alpha7);
        Assert.NotEqual(open, manager.openInventory);
    }

    [Fact]
    public void VolumeChangeReachesTheMixerAndClosingSettingsWritesTheMenuFile()
    {
        Manager manager = JobStartMenuTests.StartMenu();
        // Volume is changed only after the menu's initial load.
        GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);

        AudioManager.instance.ma_fadeDone = true;   // the start's five-second volume fade is over
        // A linear volume of 0.1 is −20 dB, since 20·log10(0.1) = −20.
        manager.Settings_ChangeMasterVol(0.1f);
        Assert.Equal(0.1f, AudioManager.instance.masterVol);
        Assert.True(manager.audioMixer.GetFloat("Master", out float dB));
        Assert.Equal(-20f, dB, 3);

        // Closing settings saves the menu file; RunUntil waits until the file exists and no save
        // is running.
        manager.Settings_CloseSettings();
        manager.Settings_CloseSettings();
        GameScene.RunUntil(() => File.Exists(MenuFile) && !SaveManager.saving);
        Assert.Equal(0.1f, SaveSystem.Load(MenuFile).saveMasterVol);
    }

    [Fact]
    public void MenuFileSettingsAreAppliedAtStart()
    {
        Manager manager = JobStartMenuTests.StartMenu();
        SaveManager saveManager = Object.FindAnyObjectByType<SaveManager>();
        KeyCode shopKey = saveManager.key_shop.keycode;
        var save = SaveLoadTests.NewSave(s =>
        {
            s.saveMasterVol = -20f;       // decibels from older files: 0.1
            s.saveMusicVol = 0.5f;
            s.saveSFXVol = 3f;            // capped at 1
            s.saveWeatherVol = 0f;        // 0 dB: 1
            s.savekey_inventory = (int)KeyCode.Alpha7;
            s.savekey_shop = 0;           // never rebound: the default stays
            s.saveWindSetting = true;
            s.saveWaterQualitySetting = (int)SettingsHolder.QualityLevel.High;
            s.savedFPS = true;
            s.saveFPSIndex = 1;           // 40 fps
        });
        // Written after the menu starts but before its initial load is done, so the load reads
        // these values.
        WriteMenuFile(save);

        GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);

        Assert.True(SaveManager.loadedMainMenuFile);
        AudioManager audio = AudioManager.instance;
        Assert.Equal(0.1f, audio.masterVol, 4);
        Assert.Equal(0.5f, audio.musicVol);
        Assert.Equal(1f, audio.sfxVol);
        Assert.Equal(1f, audio.weatherVol);
        Assert.Equal(KeyCode.Alpha7, saveManager.key_inventory.keycode);
        Assert.Equal("7", saveManager.key_inventory.KeyName);
        Assert.Equal(shopKey, saveManager.key_shop.keycode);
        Assert.True(SettingsHolder.instance.wind);
        Assert.Equal(SettingsHolder.QualityLevel.High, SettingsHolder.instance.waterQuality);
        Assert.Equal(40, Application.targetFrameRate);
    }

    [Fact]
    public void FrameRateStepsWrapAroundAndVSyncHidesThem()
    {
        Manager manager = GameScene.Start();
        manager.saveFPSIndex = 8;         // the last of the nine rates, 500
        // Stepping past the last rate wraps to the first, 30; stepping back wraps to 500 again.
        manager.ChangeFPS(1);
        Assert.Equal(30, Application.targetFrameRate);
        manager.ChangeFPS(-1);
        Assert.Equal(500, Application.targetFrameRate);
        Assert.Equal("500", manager.fpsText.text);

        bool vsync = manager.vsyncEnable;
        // Toggling vsync sets vSyncCount to 1 when turning it on and 0 when turning it off, and
        // shows the frame-rate row only while vsync is off.
        manager.Enable_VSync();
        Assert.Equal(vsync ? 0 : 1, QualitySettings.vSyncCount);
        Assert.Equal(vsync, manager.fpsSetting.activeSelf);
    }

    [Fact]
    public void WaterQualityAndRenderScaleFollowTheirSliders()
    {
        GameScene.Start();
        SettingsHolder settings = SettingsHolder.instance;
        // One Medium entry with fresh materials, so Assert.Same can tell which materials were
        // applied.
        var medium = new SettingsHolder.WaterQualityHolder { qualityLevel = SettingsHolder.QualityLevel.Medium, pondWater = new Material(), riverWater = new Material(), undergroundWater = new Material(), waterFieldWater = new Material() };
        Set(settings, "waterQualityHolder", new List<SettingsHolder.WaterQualityHolder> { medium });
        var slider = Get<Slider>(settings, "renderScaleSlider");
        // The slider's range is what render scale is clamped to: 2 becomes 1 and 0.1 becomes 0.5.
        slider.minValue = 0.5f;
        slider.maxValue = 1f;

        // 1.4 is taken as the Medium level, whose pond and river materials go onto the tilemap
        // renderers.
        settings.ChangeWaterQuality(1.4f);
        Assert.Equal(SettingsHolder.QualityLevel.Medium, settings.waterQuality);
        Assert.Same(medium.pondWater, Get<UnityEngine.Tilemaps.TilemapRenderer>(settings, "pondTilemap").material);
        Assert.Same(medium.riverWater, Get<UnityEngine.Tilemaps.TilemapRenderer>(settings, "riverTilemap").material);

        settings.ChangeResolutionScale(2f);
        Assert.Equal(1f, settings.renderResolutionScale);
        // The clamped scale is also written to the render pipeline asset.
        Assert.Equal(1f, Get<UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset>(settings, "renderAsset").renderScale);
        settings.ChangeResolutionScale(0.1f);
        Assert.Equal(0.5f, settings.renderResolutionScale);

        bool wind = settings.wind;
        settings.SetWindSetting();
        Assert.Equal(!wind, settings.wind);
        // The wind checkbox sprite follows the new state: index 0 once wind is off, 1 once it is
        // on.
        Assert.Same(Manager.instance.focusButtonCheckBoxes[wind ? 0 : 1], Get<Image>(settings, "windSettingButtonImage").sprite);
    }

    // SettingsHolder's scene references are private serialized fields (set in the scene, not here).
    static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    static void Set(object target, string field, object value) => target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
}
