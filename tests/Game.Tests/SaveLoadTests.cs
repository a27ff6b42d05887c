using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 2: save and load a farm (slots, autosave, the Save button, save on quit, the old ".txt" form).</summary>
public class SaveLoadTests
{
    // A save still running when a test ends is cut off by the next test's fresh loop, leaving the static flag set.

    internal static string SlotFile(int slot) => Path.Combine(GameScene.SaveFolder, (slot == 0 ? "" : slot + "_") + "gamesavefileEn.dat");

    /// <summary>A save object as GameScene.StartFarm writes it: every list empty, then fill.</summary>
    internal static SaveManager.SaveObject NewSave(Action<SaveManager.SaveObject> fill)
    {
        var save = new SaveManager.SaveObject();
        foreach (var f in typeof(SaveManager.SaveObject).GetFields())
            if (f.GetValue(save) == null && f.FieldType != typeof(string))
                f.SetValue(save, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
        fill?.Invoke(save);
        return save;
    }

    internal static void WriteSave(int slot, Action<SaveManager.SaveObject> fill) =>
        SaveSystem.SaveAsync(SaveManager.SaveType.Main, NewSave(fill), SlotFile(slot), true).Wait();

    static int SavedGold(int slot) => SaveSystem.Load(SlotFile(slot)).saveGoldAmount;

    [Fact]
    public void SaveButtonWritesTheFarmAndTheMenuFile()
    {
        Manager manager = GameScene.StartFarm(save => save.saveGoldAmount = 75);
        manager.GoldCurrency = 420;

        manager.SaveViaButton();
        GameScene.RunUntil(() => !SaveManager.saving);

        Assert.Equal(420, SavedGold(0));
        Assert.True(File.Exists(Path.Combine(GameScene.SaveFolder, "main_gamesavefileEn.dat")));
        Assert.False(File.Exists(SlotFile(0) + ".tmp"));
        Assert.StartsWith("Last saved", manager.saveButtonLastSaveText.text);
    }

    [Fact]
    public void AutosaveWritesTheFarmOnlyWhenSavingIsOn()
    {
        Manager manager = GameScene.StartFarm(save => save.saveGoldAmount = 75);
        manager.autoSaveFrequency = 0.2f;
        manager.GoldCurrency = 300;
        manager.noSave = true;
        GameScene.Frames(20);
        Assert.Equal(75, SavedGold(0));

        manager.noSave = false;
        GameScene.Frames(20);
        Assert.Equal(300, SavedGold(0));
    }

    [Fact]
    public void SaveGoesToTheLoadedSlotsFile()
    {
        Manager manager = GameScene.LoadFarm(2, () => WriteSave(2, save => save.saveGoldAmount = 60));
        Assert.Equal(60, manager.GoldCurrency);
        manager.GoldCurrency = 61;

        GameScene.RunUntil(SaveManager.DoSave(SaveManager.SaveType.Main));

        Assert.Equal(61, SavedGold(2));
        Assert.False(File.Exists(SlotFile(0)));
    }

    [Fact]
    public void SaveIsRefusedWhileAnotherIsRunning()
    {
        Manager manager = GameScene.StartFarm(save => save.saveGoldAmount = 75);
        manager.GoldCurrency = 90;
        SaveManager.saving = true;
        GameScene.RunUntil(SaveManager.DoSave(SaveManager.SaveType.Main));
        Assert.Equal(75, SavedGold(0));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)] // the quit saver object is gone: the quit still goes through once the save is written
    public void QuitIsHeldBackUntilTheFarmIsSaved(bool quitSaverAlive)
    {
        Manager manager = GameScene.StartFarm(save => save.saveGoldAmount = 75);
        manager.GoldCurrency = 250;

        if (!quitSaverAlive) QuitSafeSaver.instance = null;
        Application.Quit();
        Assert.False(PlayerLoopRunner.QuitRequested);
        GameScene.RunUntil(() => PlayerLoopRunner.QuitRequested, 200);

        Assert.Equal(250, SavedGold(0));
    }

    // A slot whose file is not a readable save: the slide to the farm still goes on instead of freezing the screen.
    [Fact]
    public void SlideGoesOnWhenTheSlotCannotBeRead()
    {
        GameScene.SlideToFarm(1, () => File.WriteAllText(SlotFile(1), "not a save"));

        GameScene.RunUntil(() => CloudTransitions.instance.anim.speed == 1f, 200);
    }

    // A save covering only part of the map: each saved column's tiles get their own data, not the first column's.
    [Fact]
    public void TilesInASmallerSavedAreaKeepTheirOwnColumnsData()
    {
        Manager manager = GameScene.StartFarm(save =>
        {
            save.hasSavedBounds = true;
            save.saveCurrentBounds = new BoundsInt(Vector3Int.zero, new Vector3Int(3, 3, 1));
            save.saveMarkedTiles = new() { 0, 0, 0, 1, 0, 0, 0, 0, 0 }; // column by column: (1, 0) is marked
        });

        Assert.True(manager.GetFarmTileAt(1, 0).isMarkedForHarvest);
        Assert.False(manager.GetFarmTileAt(0, 0).isMarkedForHarvest);
    }

    /// <summary>The old ".txt" form, written as the game wrote it: JSON, rotated, Base64, hex.</summary>
    static string EncodeLegacy(SaveManager.SaveObject save)
    {
        string json = System.Text.Json.JsonSerializer.Serialize(save,
            new System.Text.Json.JsonSerializerOptions { IncludeFields = true, IgnoreReadOnlyProperties = true });
        // Rot39 is undone by a rotation of 55 over the 94 printable characters; Rot47 and Rot13 undo themselves.
        var chars = json.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
            if (chars[i] >= '!' && chars[i] <= '~') chars[i] = (char)('!' + (chars[i] - '!' + 55) % 94);
        string rotated = SaveManager.Rot13(SaveManager.Rot47(new string(chars)));
        return Convert.ToHexString(Encoding.UTF8.GetBytes(rotated));
    }

    [Fact]
    public void OldTextSaveLoadsAndTheBinarySaveWinsOverIt()
    {
        Manager manager = GameScene.LoadFarm(0, () => File.WriteAllText(Path.Combine(GameScene.SaveFolder, "gamesavefile.txt"), EncodeLegacy(NewSave(save => save.saveGoldAmount = 33))));
        Assert.Equal(33, manager.GoldCurrency);

        manager = GameScene.LoadFarm(0, () =>
        {
            File.WriteAllText(Path.Combine(GameScene.SaveFolder, "gamesavefile.txt"), EncodeLegacy(NewSave(save => save.saveGoldAmount = 33)));
            WriteSave(0, save => save.saveGoldAmount = 44);
        });
        Assert.Equal(44, manager.GoldCurrency);
    }

    [Fact]
    public void ItemsLyingOnTheFarmAreOnTheGroundAgainAfterTheLoad()
    {
        Item apple = GameScene.NewItem("apple");
        Manager manager = GameScene.StartFarm(save =>
        {
            SaveManager.allLoadedItemsFromResources.Add(apple);
            save.saveCarryItemsList.Add(new SaveManager.SaveCarryItems { id = apple.Id, pos = new Vector3(1f, 2f, 0f) });
            save.saveCarryItemsList.Add(new SaveManager.SaveCarryItems { id = apple.Id, pos = new Vector3(3f, 2f, 0f) });
        });

        // Both are on the farm, or the starter worker has already carried one to the storage.
        Assert.Equal(2, GameScene.Dropped(apple) + FarmHands.Owned(manager, apple));
    }

    [Theory]
    [InlineData(true)]  // a farm saved earlier and not loaded: the menu record alone is built
    [InlineData(false)] // no farm yet: the menu record is built with the farm's
    public void KeysReboundAndSavedWithTheMenuComeBackOnTheNextStart(bool farmSaved)
    {
        JobStartMenuTests.StartMenu();
        if (farmSaved) WriteSave(0, null);
        GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);
        SaveManager.instance.key_journal.keycode = KeyCode.F7;
        SaveManager.instance.key_axeTool.keycode = KeyCode.F8;
        GameScene.RunUntil(SaveManager.DoSave(SaveManager.SaveType.Menu));
        byte[] menu = File.ReadAllBytes(Path.Combine(GameScene.SaveFolder, "main_gamesavefileEn.dat"));

        JobStartMenuTests.StartMenu(); // a fresh start, its menu file the one saved
        Directory.CreateDirectory(GameScene.SaveFolder);
        File.WriteAllBytes(Path.Combine(GameScene.SaveFolder, "main_gamesavefileEn.dat"), menu);
        GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);

        Assert.Equal(KeyCode.F7, SaveManager.instance.key_journal.keycode);
        Assert.Equal(KeyCode.F8, SaveManager.instance.key_axeTool.keycode);
    }
}
