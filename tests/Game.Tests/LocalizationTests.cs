/*
 * Localization tests cover LanguageHandler, Translator labels and the language taken from the
 * system. Each test that needs German writes a German file into the Lang folder next to the test
 * binaries and deletes it in a finally block, so other tests see only English. Labels are built by
 * hand and given frames to fill their text; ChangeLanguage then updates live labels and button
 * hover texts at once.
 */
using System;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Job 28: localization (LanguageHandler lookup and fallback, Translator labels, the language from the system).</summary>
public class LocalizationTests
{
    /// <summary>
    /// A TMP text with a Translator holding a base key and an optional second key; the Translator
    /// fills the text after frames have run.
    /// </summary>
    static TMP_Text Label(string baseKey, string partTwoKey)
    {
        var go = new GameObject("Label");
        var text = go.AddComponent<TextMeshProUGUI>();
        var translator = go.AddComponent<Translator>();
        translator.storeBaseKey = baseKey;
        translator.partTwoKey = partTwoKey;
        return text;
    }

    [Fact]
    public void LabelsShowTheChosenLanguageAndFallBackToEnglishThenTheKey()
    {
        string german = Path.Combine(AppContext.BaseDirectory, "Lang", "German.txt");
        File.WriteAllText(german, "ui.sell=Verkaufen\n");
        try
        {
            GameScene.Start();
            TMP_Text sellSeed = Label("ui.sell", "label.seed");
            TMP_Text unknown = Label("no.such.key", null);
            GameScene.Frames(5);
            // In English the two parts are joined with a space, and a key with no text shows the
            // key itself.
            Assert.Equal("Sell Seed", sellSeed.text);
            Assert.Equal("no.such.key", unknown.text);

            LanguageHandler.Instance.ChangeLanguage((int)LanguageType.German);
            // The German file has only the first key, so the second part falls back to English.
            Assert.Equal("Verkaufen Seed", sellSeed.text);

            // Chinese (no file here: English text) joins the two parts without a space.
            LanguageHandler.Instance.ChangeLanguage((int)LanguageType.Chinese);
            Assert.Equal("SellSeed", sellSeed.text);
        }
        finally
        {
            File.Delete(german);
        }
    }

    [Fact]
    public void AfterALanguageChangeTheAreaButtonAndAnItemsSellButtonEachShowTheirOwnText()
    {
        string german = Path.Combine(AppContext.BaseDirectory, "Lang", "German.txt");
        File.WriteAllText(german, "ui.sell=Verkaufen\nui.seedplacemode.individual=Einzeln\n");
        try
        {
            Manager manager = GameScene.StartFarm();
            manager.AddItems(new System.Collections.Generic.List<LittleGuy.ItemHeld> { new LittleGuy.ItemHeld { item = FarmSetup.NewItem("apple") } });
            GameScene.Frames(5); // the sell button's label, added with its slot, starts

            LanguageHandler.Instance.ChangeLanguage((int)LanguageType.German);

            // TestPrefab.Field reads the manager's private area-plant button.
            Assert.Equal("Einzeln", TestPrefab.Field<UnityEngine.UI.Button>(manager, "ap_areaPlantButton").GetComponent<ButtonHover>().hoverText);
            Assert.Equal("Verkaufen", manager.inventory[0].hold.button.GetComponent<ButtonHover>().hoverText);
        }
        finally
        {
            File.Delete(german);
        }
    }

    [Theory]
    [InlineData(false, (int)LanguageType.German)]
    [InlineData(true, 0)]
    public void OnlyAFirstStartTakesTheSystemLanguage(bool saveExists, int language)
    {
        CultureInfo before = CultureInfo.CurrentUICulture;
        // The UI culture is set to German to stand for the system language; the finally block
        // restores it.
        CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        try
        {
            JobStartMenuTests.StartMenu();
            // With a save present the start keeps language 0; without one it takes German from the
            // system.
            if (saveExists)
                SaveLoadTests.WriteSave(0, null);
            GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);
            Assert.Equal(language, LanguageHandler.Instance.currentLanguageNum);
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
    }

    [Fact]
    public void TheLanguageChosenInOneRunIsOnTheNextRunsMenuAndWhenItsFarmStarts()
    {
        GameScene.Start();
        LanguageHandler.Instance.ChangeLanguage((int)LanguageType.French);
        SaveLoadTests.WriteSave(0, null);

        // FreshProcess and Program.Start act as the next run on the same save folder; the French
        // chosen before must show on its menu and remain after slot 0 loads.
        GameScene.FreshProcess(); // the next run, on the same save folder
        Program.Start();
        GameScene.Frames(5);
        Assert.Equal(LanguageType.French, LanguageHandler.Instance.CurrentLanguageType);
        GameScene.RunUntil(SaveManager.instance.Load(0));
        GameScene.RunUntil(() => Manager.instance.Started);
        GameScene.Frames(5);

        Assert.Equal(LanguageType.French, LanguageHandler.Instance.CurrentLanguageType);
    }
}
