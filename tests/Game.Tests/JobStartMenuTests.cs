/*
 * Startup and menu tests. StartMenu builds the scene, and each test waits for
 * SaveManager.doneWithInitialLoad before asserting. Save files written with
 * SaveLoadTests.WriteSave before that wait are read by the initial load and shown on the slot
 * cards. The cloud transition's animation events are called by hand in the order the animations
 * would fire them, which lets a test load a slot and return to the menu.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;
using Xunit;

/// <summary>Job 1: the start (main menu with its forest, save-slot cards), continuing a farm, going back to the menu.</summary>
public class JobStartMenuTests
{
    /// <summary>The start's scene up to its first frame.</summary>
    internal static Manager StartMenu() => GameScene.Start(0);

    /// <summary>
    /// Reads the TMP text of the child at a path under the card; a wrong path gives a null
    /// transform and the call fails.
    /// </summary>
    static string CardText(GameObject card, string path) => card.transform.Find(path).GetComponent<TMP_Text>().text;

    [Fact]
    public void WithoutASaveTheMainMenuOpensOnItsForest()
    {
        Manager manager = StartMenu();
        GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);

        Assert.True(manager.displayingMainMenu);
        Assert.True(manager.menuForestSetup);
        Assert.Equal(new Vector3(-17, 1, 0), manager.treeMenuCenter); // the middle of the scene's forest strip
        Assert.True(manager.menuTreeHolder.childCount > 0);
        Assert.Equal(50, Application.targetFrameRate);   // the third rate, forced without a save
        Assert.False(SplashScreenHandler.firstLoadHold);
        GameScene.Frames(60);
        // After sixty frames the camera has reached the forest's centre on x.
        Assert.Equal(manager.treeMenuCenter.x, manager.cameraTransform.position.x);
    }

    [Fact]
    public void SaveSlotCardsShowEachSlotsFile()
    {
        Manager manager = StartMenu();
        List<GameObject> cards = Object.FindAnyObjectByType<SaveManager>().saveSlotsRef;
        var seeds = new List<Item>();
        for (int i = 0; i < 4; i++) seeds.Add(GameScene.NewItem("seed" + i));
        // Four known seeds in the journal set the progress scale; the save lists one of them in
        // the shop, and "other" isn't a seed, which gives 1 of 4 = 25%.
        Journal.instance.allPlantSeeds = seeds;
        // Slot 1 is written before the initial load finishes, so its card is filled while slots 0
        // and 2 stay empty.
        SaveLoadTests.WriteSave(1, save =>
        {
            save.playerSetFarmName = "Dew Farm";
            // 3725 seconds is 1 h 2 min 5 s, shown as "1h:2m".
            save.savePlayTime = 3725;
            // Two helpers in the save show as "2".
            save.saveLittleGuysList = new List<SaveManager.SaveLittleGuyInfo> { new SaveManager.SaveLittleGuyInfo(), new SaveManager.SaveLittleGuyInfo() };
            save.saveAvailableItemsInShop = new List<string> { "seed2", "other" };
        });

        GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);

        const string filled = "MainSection/InnerBack/HolderOfFilledSlot";
        Assert.True(cards[1].transform.Find(filled).gameObject.activeSelf);
        Assert.True(cards[1].transform.Find("Trashcan").gameObject.activeSelf);
        Assert.Equal("Dew Farm", CardText(cards[1], filled + "/SaveslotText"));
        Assert.Equal("2", cards[1].transform.Find(filled + "/GuyNumberSection").GetChild(1).GetComponent<TMP_Text>().text);
        Assert.Equal("1h:2m", cards[1].transform.Find(filled + "/TimeSection").GetChild(1).GetComponent<TMP_Text>().text);
        Assert.Equal("25%", cards[1].transform.Find(filled + "/ProgressSection").GetChild(1).GetComponent<TMP_Text>().text);
        Assert.Equal("1 KB", CardText(cards[1], filled + "/InfoPanel/SizeText"));
        foreach (int empty in new[] { 0, 2 })
        {
            Assert.False(cards[empty].transform.Find(filled).gameObject.activeSelf);
            Assert.True(cards[empty].transform.Find("MainSection/InnerBack/EmptySlotText").gameObject.activeSelf);
            Assert.False(cards[empty].transform.Find("Trashcan").gameObject.activeSelf);
        }
    }

    [Fact]
    public void ContinueLoadsTheSlotBehindTheCloudsAndBackToMenuSavesAndReloads()
    {
        Manager manager = StartMenu();
        // Slot 0 holds 75 gold, which the loaded farm must show.
        SaveLoadTests.WriteSave(0, save => save.saveGoldAmount = 75);
        GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);
        CloudTransitions clouds = CloudTransitions.instance;

        // The menu's continue button starts the slide; its animation event Call1 closes the menu and loads.
        clouds.GoTransitionTowardsFarm();
        clouds.StartCloudTransition();
        clouds.Call1();
        Assert.False(manager.mainMenu.gameObject.activeSelf);
        // During the load the cloud animation is paused at speed 0; it resumes once the farm has
        // started and two frames have passed.
        Assert.Equal(0f, clouds.anim.speed);
        GameScene.RunUntil(() => manager.Started);
        GameScene.Frames(2);
        Assert.Equal(75, manager.GoldCurrency);
        Assert.Equal(1f, clouds.anim.speed);

        // Back to the menu: the pause menu's button, then the return slide's event Call2.
        manager.GoldCurrency = 80;
        manager.QuitToMainMenu();
        // Quitting clears Started at once; Call2 then reloads the scene, so the test waits for a
        // new Manager instance.
        Assert.False(manager.Started);
        clouds.Call2();
        GameScene.RunUntil(() => Manager.instance != manager, 100);

        Assert.Equal(80, SaveSystem.Load(SaveLoadTests.SlotFile(0)).saveGoldAmount);
        // Besides the slot file, a main save file is written in the save folder.
        Assert.True(File.Exists(Path.Combine(GameScene.SaveFolder, "main_gamesavefileEn.dat")));
        // The reloaded scene opens on the menu again.
        Manager reloaded = Manager.instance;
        GameScene.Frames(5);
        Assert.True(reloaded.menuForestSetup);
        Assert.False(reloaded.Started);
    }

    [Fact]
    public void EscapeOnTheMenuClosesTheOpenPanel()
    {
        Manager manager = StartMenu();
        GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);
        // As the assert shows, this call leaves the save-slot panel active; Escape held for one
        // frame then closes it.
        manager.Settings_CloseSaveSlots();
        Assert.True(manager.saveSlotsMenuActive);

        Input.SetKey(KeyCode.Escape, true);
        GameScene.Frames(1);
        Input.SetKey(KeyCode.Escape, false);

        Assert.False(manager.saveSlotsMenuActive);
    }
}
