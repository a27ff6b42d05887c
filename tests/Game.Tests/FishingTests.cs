/*
 * Tests for fishing: the manual minigame, opening it from river and pond tiles, upgrades, the fish
 * inventory, and which fish a worker picks. StartFarm loads a farm where fishing is unlocked.
 * During the load it registers the test fish in its area's level and in the catchable list, and
 * applies any upgrades. Cast opens the minigame and starts a manual cast. The cast animation's
 * bobber event is then fired by hand and frames are run until the bite, reel or escape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FishingTests : IDisposable
{
    // Opening the minigame marks its tutorial done, in a static flag that outlives the scene.
    public void Dispose() => Manager.tutorial_fishingMinigamePart1Done = Manager.tutorial_fishingMinigamePart2Done = false;

    /// <summary>
    /// Sizes range from 5 to 9. Without a water argument, the fish's catchable water size is 4.
    /// </summary>
    static FishData Fish(string name, FishingAreaType area = FishingAreaType.Pond, int level = 0, int water = 4) => new FishData
    {
        fishName = name, fishDescription = "", fishSprite = new Sprite(), fellaAreaType = area, fellaLevelRequiredToCatch = level,
        catchableWaterSize = water, minSize = 5, averageSize = 6, maxSize = 9,
    };

    /// <summary>
    /// A farm where fishing is unlocked (goal "two" done), with the fish in the scene's level of its area (and in the
    /// catchable list, as Start builds it from them); the save's fishing upgrades and held fish are set by upgrades.
    /// </summary>
    static FishingMinigame StartFarm(FishData fish, int gold = 0, Action<SaveManager.SaveObject> upgrades = null)
    {
        GameScene.StartFarm(save =>
        {
            FishingMinigame game = FishingMinigame.instance;
            // The fish joins only the level whose area type matches its own.
            game.allLevelDetails.Find(level => level.areaType == fish.fellaAreaType).allPossibleFish.Add(fish);
            game.allCatchableFish.Add(fish);
            // Marking goal "two" complete in the converted goal format is what unlocks fishing
            // here.
            save.convertedProgressGoalToNewSaveType = true;
            save.saveProgressIdsCompleted = new List<string> { "two" };
            save.saveGoldAmount = gold;
            upgrades?.Invoke(save);
        });
        // Three frames let the loaded scene finish starting before the test uses the minigame.
        GameScene.Frames(3);
        return FishingMinigame.instance;
    }

    static void Cast(FishingMinigame game)
    {
        game.FishingMinigameOpenButton();
        game.StartFishingManually();
        // Two frames let the cast begin.
        GameScene.Frames(2);
    }

    [Fact]
    public void PlayerCatchesAFishAndSellsIt()
    {
        FishData carp = Fish("carp");
        // Bait at its top level bites four times sooner (27.5 to 33.75 s).
        FishingMinigame game = StartFarm(carp, upgrades: save => save.saveFishingUpgrades.baitLevel = 15);
        Manager manager = Manager.instance;
        Assert.True(game.fishingMinigameOpenButton.activeSelf);

        Cast(game);
        Assert.True(game.minigameVisualHolder.activeSelf);
        Assert.True(game.fellaAnim.GetBool("cast"));
        game.fellaAnim.GetComponent<FishingFella>().ThrowBobber(); // the cast animation's event
        GameScene.RunUntil(() => game.outsideGameNotification.activeSelf, 2000);
        for (int i = 0; i < 8; i++) game.ReelOnce(); // the reel dragged round
        // After the eight reels, the fish is added to the caught list within 100 frames.
        GameScene.RunUntil(() => game.caughtFishList.Count == 1, 100);

        FishingMinigame.CaughtFish caught = game.caughtFishList[0];
        Assert.Equal("carp", caught.fishName);
        // The caught size stays within the fish's minSize and maxSize.
        Assert.InRange(caught.fishSize, 5f, 9f);
        Assert.Contains(caught, game.currentHeldInventory);
        // One catch of a level 0 fish gives 4 fishing EXP.
        Assert.Equal(4, game.activeUpgrades.fishingEXP);

        game.CloseCatchUI();
        game.OpenInventory();
        // The slot's fourth child is its sell button.
        game.inventorySlots[caught].slotRef.transform.GetChild(3).GetComponent<Button>().onClick.Invoke();
        Assert.Empty(game.currentHeldInventory);
        // Gold started at 0, so after the sale it equals the fish's sellValue.
        Assert.Equal(caught.sellValue, manager.GoldCurrency);
    }

    [Fact]
    public void AClickOnTheRiverOffTheFarmOpensRiverFishing()
    {
        FishingMinigame game = StartFarm(Fish("salmon", FishingAreaType.River));
        Manager.instance.cameraTransform.position = new Vector3(0, -6, -10); // the river below the map in view

        // (0,-9) is below the farm, in the river now in view.
        GameScene.Click(0, -9);

        Assert.True(Manager.instance.fishingMiniGameOpen);
        Assert.True(game.minigameVisualHolder.activeSelf);
    }

    /// <summary>The shop's pond (game data, the scene's pond building): for sale, and among the buildings a load knows.</summary>
    static void PondForSale(SaveManager.SaveObject save)
    {
        // The scene's pond building is renamed and marked as a ground tile so the shop and the
        // load both know it.
        BuildingData pond = Manager.instance.watertileRef;
        pond.name = pond.buildingName = "Pond";
        pond.isTile = pond.tile_Ground = true;
        Manager.instance.availableBuildingsForShop.Add(pond);
        SaveManager.allLoadedBuildingsFromResources.Add(pond);
    }

    [Fact]
    public void ADugPondIsKeptBySaveAndLoadAndAClickOnItOpensPondFishing()
    {
        FishData carp = Fish("carp");
        StartFarm(carp, upgrades: save =>
        {
            FarmSetup.Farm(save);
            PondForSale(save);
        });
        Manager manager = Manager.instance;
        manager.shopItems.Find(s => s.buildRef == manager.watertileRef).slotRef.GetComponent<Button>().onClick.Invoke();
        GameScene.Click(2, 2);           // the pond dug
        GameScene.Click(2, 2, button: 1); // and put down
        // Putting down the pond does not open fishing.
        Assert.False(manager.fishingMiniGameOpen);
        GameScene.RunUntil(SaveManager.DoSave(SaveManager.SaveType.Main));
        SaveManager.SaveObject saved = SaveSystem.Load(SaveLoadTests.SlotFile(0));

        FishingMinigame game = StartFarm(carp, upgrades: save =>
        {
            // Only the tiles and bounds are copied from the saved file into a fresh save, so the
            // pond must come back from tile data alone.
            save.saveTileDatasList = saved.saveTileDatasList;
            save.saveFilledTilesList = saved.saveFilledTilesList;
            save.saveCropTilesList = saved.saveCropTilesList;
            save.hasSavedBounds = true;
            save.saveCurrentBounds = saved.saveCurrentBounds;
            PondForSale(save);
        });
        manager = Manager.instance;
        Assert.True(manager.GetFarmTileAt(2, 2).isPond);
        GameScene.Click(2, 2);

        Assert.True(manager.fishingMiniGameOpen);
        Assert.True(game.minigameVisualHolder.activeSelf);
    }

    // Only the pond's water beside land is its shore: seen from the middle of a 3 x 3 pond, the nearest shore is on its edge.
    [Fact]
    public void ThePondsShoreIsItsEdgeAndNotItsMiddle()
    {
        StartFarm(Fish("carp"), upgrades: save =>
        {
            GameScene.PaintFarm(save, 5);
            foreach (SaveManager.SaveTileInfo tile in save.saveTileDatasList)
                if (tile.tilePos.x is >= 1 and <= 3 && tile.tilePos.y is >= 1 and <= 3) tile.fa_I = 10; // the pond
            PondForSale(save);
        });
        Manager manager = Manager.instance;
        Assert.True(manager.GetFarmTileAt(2, 2).isPond);

        // (1,2), (3,2), (2,1) and (2,3) are all one step from the middle, and the test expects
        // (1,2).
        Assert.Equal(new Vector3Int(1, 2, 0), manager.GetClosestShoreWaterTile(new Vector3Int(2, 2, 0)));
    }

    [Fact]
    public void FishRunsOffWhenNotReeledInTime()
    {
        // A level 6 fish needs 8 reels; the fella alone reels every 1.5 s, too slow for the 10 s limit.
        FishingMinigame game = StartFarm(Fish("pike", level: 6), upgrades: save =>
        {
            save.saveFishingUpgrades.baitLevel = 15;
            save.saveFishingUpgrades.fishingLevel = 6;
        });
        Cast(game);
        game.fellaAnim.GetComponent<FishingFella>().ThrowBobber();
        GameScene.RunUntil(() => game.outsideGameNotification.activeSelf, 2000);
        // The cast button is hidden so that its return shows the fish got away.
        game.fishingManualCastButton.SetActive(false);

        // The escape is waited for as the bite notice going away.
        GameScene.RunUntil(() => !game.outsideGameNotification.activeSelf, 600);

        // Nothing was caught, and the cast button is shown again for a new cast.
        Assert.Empty(game.caughtFishList);
        Assert.True(game.fishingManualCastButton.activeSelf);
    }

    [Fact]
    public void UpgradeCostsRiseAndAreRefusedWhenGoldIsShortOrMaxed()
    {
        FishingMinigame game = StartFarm(Fish("carp"), gold: 100250, upgrades: save => save.saveFishingUpgrades.baitLevel = 15);
        Manager manager = Manager.instance;

        game.UpgradeReelSpeed();
        Assert.Equal(1, game.activeUpgrades.reelSpeed);
        // The first reel-speed level costs 200 (100250 to 100050), and the text now shows the next
        // price of 400.
        Assert.Equal(100050, manager.GoldCurrency);
        Assert.Equal("400g", game.upgradeCostTexts[0].text);

        manager.GoldCurrency = 399;
        // 399 is one short of 400, so the level and the gold stay the same.
        game.UpgradeReelSpeed();
        Assert.Equal(1, game.activeUpgrades.reelSpeed);
        Assert.Equal(399, manager.GoldCurrency);

        manager.GoldCurrency = 100000;
        game.UpgradeBaitStrength(); // bait is at its top level
        Assert.Equal(15, game.activeUpgrades.baitLevel);
        Assert.Equal(100000, manager.GoldCurrency);
        // Bait is already at 15, so the upgrade is refused without charge and its cost text reads
        // "Maxed".
        Assert.Equal("Maxed", game.upgradeCostTexts[3].text);
    }

    [Fact]
    public void FullFishInventoryStopsCastingUntilSpaceIsBought()
    {
        var held = new List<FishingMinigame.CaughtFish>();
        // Ten held fish fill the inventory, so the cast below does not start.
        for (int i = 0; i < 10; i++) held.Add(new FishingMinigame.CaughtFish { fishName = "carp", fishSize = 6, sellValue = 5 });
        FishingMinigame game = StartFarm(Fish("carp"), gold: 300, upgrades: save => save.savedCaughtFishInventory = held);

        Cast(game);
        Assert.False(game.fellaAnim.GetBool("cast"));

        game.UpgradeInventorySpace();
        GameScene.Frames(2);
        // Buying space spends all 300 gold, and within two frames the cast goes ahead.
        Assert.Equal(0, Manager.instance.GoldCurrency);
        Assert.True(game.fellaAnim.GetBool("cast"));
    }

    [Fact]
    public void WorkerCatchesOnlyFishItsLevelAndTheWaterAllow()
    {
        StartFarm(Fish("carp"));
        LittleGuy guy = UnityEngine.Object.FindAnyObjectByType<LittleGuy>();
        // Wraps a FishData in an Item, as the worker's catchable list holds them.
        Item Caught(FishData data) => new Item { name = data.fishName, linkedFishData = data };
        Item carp = Caught(Fish("carp")), salmon = Caught(Fish("salmon", FishingAreaType.River));
        guy.catchableFishItemList = new List<Item>
        {
            Caught(Fish("pike", level: 3)), Caught(Fish("whale", water: 9)), carp, salmon,
        };

        // The picks are repeated twenty times, so a choice that changed between calls would show.
        for (int i = 0; i < 20; i++)
        {
            Assert.Same(carp, guy.PickFishToCatch(new Manager.FarmTileData { tilePos = new Vector2Int(2, 2) }));
            // A river tile makes the worker pick the river fish instead of the pond fish.
            Assert.Same(salmon, guy.PickFishToCatch(new Manager.FarmTileData { tilePos = new Vector2Int(2, 2), riverTile = true }));
        }
    }
}
