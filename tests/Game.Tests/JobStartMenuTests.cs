using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;
using Xunit;

/// <summary>Job 1: the start (main menu with its forest, save-slot cards), continuing a farm, going back to the menu.</summary>
public class JobStartMenuTests
{
    /// <summary>
    /// The scene up to its first frame, with the scene content the menu start reads: the main menu's painted
    /// tilemap (a strip of forest tiles), the six forest tree kinds the menu forest draws from, and the four
    /// mute-on-unfocus buttons the menu file's settings are shown on.
    /// </summary>
    internal static Manager StartMenu()
    {
        Manager manager = GameScene.Start(0);
        MenuSceneContent(manager);
        return manager;
    }

    static void MenuSceneContent(Manager manager)
    {
        manager.audioMuteButtons = new List<UnityEngine.UI.Image>();
        for (int i = 0; i < 4; i++) manager.audioMuteButtons.Add(GameScene.SceneObject<UnityEngine.UI.Image>());
        for (int x = 0; x < 6; x++)
            for (int y = 0; y < 3; y++)
                manager.mainMenuTilemap.SetTile(new Vector3Int(x, y, 0), manager.forestTile);
        manager.forestPlants = new List<PlantData>();
        for (int i = 0; i < 6; i++)
            manager.forestPlants.Add(new PlantData { growthTimeInSeconds = 10, growthSprites = new Sprite[4], growthSpriteLength = 4, forest = true });
    }

    static string CardText(GameObject card, string path) => card.transform.Find(path).GetComponent<TMP_Text>().text;

    [Fact]
    public void WithoutASaveTheMainMenuOpensOnItsForest()
    {
        Manager manager = StartMenu();
        GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);

        Assert.True(manager.displayingMainMenu);
        Assert.True(manager.menuForestSetup);
        Assert.Equal(new Vector3(3, 1, 0), manager.treeMenuCenter);
        Assert.True(manager.menuTreeHolder.childCount > 0);
        Assert.Equal(50, Application.targetFrameRate);   // the third rate, forced without a save
        Assert.False(SplashScreenHandler.firstLoadHold);
        GameScene.Frames(60);
        Assert.Equal(manager.treeMenuCenter.x, manager.cameraTransform.position.x);
    }

    [Fact]
    public void SaveSlotCardsShowEachSlotsFile()
    {
        Manager manager = StartMenu();
        var cards = new List<GameObject>();
        for (int i = 0; i < 3; i++) cards.Add(GameScene.SceneObject<UnityEngine.UI.Image>().gameObject);
        Object.FindAnyObjectByType<SaveManager>().saveSlotsRef = cards;
        var seeds = new List<Item>();
        for (int i = 0; i < 4; i++) seeds.Add(GameScene.NewItem("seed" + i));
        Journal.instance.allPlantSeeds = seeds;
        SaveLoadTests.WriteSave(1, save =>
        {
            save.playerSetFarmName = "Dew Farm";
            save.savePlayTime = 3725;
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
        SaveLoadTests.FarmSceneContent(manager);
        SaveLoadTests.WriteSave(0, save => save.saveGoldAmount = 75);
        GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);
        CloudTransitions clouds = CloudTransitions.instance;

        // The menu's continue button starts the slide; its animation event Call1 closes the menu and loads.
        clouds.GoTransitionTowardsFarm();
        clouds.StartCloudTransition();
        clouds.Call1();
        Assert.False(clouds.mainMenu.gameObject.activeSelf);
        Assert.Equal(0f, clouds.anim.speed);
        GameScene.RunUntil(() => manager.Started);
        GameScene.Frames(2);
        Assert.Equal(75, manager.GoldCurrency);
        Assert.Equal(1f, clouds.anim.speed);

        // Back to the menu: the pause menu's button, then the return slide's event Call2.
        manager.GoldCurrency = 80;
        manager.QuitToMainMenu();
        Assert.False(manager.Started);
        clouds.Call2();
        GameScene.RunUntil(() => Manager.instance != manager, 100);

        Assert.Equal(80, SaveSystem.Load(SaveLoadTests.SlotFile(0)).saveGoldAmount);
        Assert.True(File.Exists(Path.Combine(GameScene.SaveFolder, "main_gamesavefileEn.dat")));
        // The reloaded scene opens on the menu again.
        Manager reloaded = Manager.instance;
        MenuSceneContent(reloaded);
        GameScene.Frames(5);
        Assert.True(reloaded.menuForestSetup);
        Assert.False(reloaded.Started);
    }

    [Fact]
    public void EscapeOnTheMenuClosesTheOpenPanel()
    {
        Manager manager = StartMenu();
        GameScene.RunUntil(() => SaveManager.doneWithInitialLoad, 300);
        // The scene's menu panels start hidden.
        foreach (RectTransform panel in new[] { manager.controlsMenuMain, manager.settingsMenuMain, manager.exitMenuMain, manager.saveResetConfirmMenuMain, manager.otherMenuMain, manager.deleteSavesMenuMain, manager.saveSlotsMenuMain })
            panel.gameObject.SetActive(false);
        manager.Settings_CloseSaveSlots();
        Assert.True(manager.saveSlotsMenuActive);

        Input.SetKey(KeyCode.Escape, true);
        GameScene.Frames(1);
        Input.SetKey(KeyCode.Escape, false);

        Assert.False(manager.saveSlotsMenuActive);
    }
}
