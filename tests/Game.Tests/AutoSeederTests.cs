/*
 * Tests for the auto seeder building, each built on a small farm from SmallFarm.Start. PlaceSeeder
 * sets up the seeder prefab, places it on a tile and runs frames until its drone starts. The tests
 * then drive the seeder through clicks, method calls and frames, and read its state from public
 * fields and from the private backInBox flag. They cover planting from the stack, buying seeds
 * when the stack is empty, pausing, cycling the seed, editing and pasting the tile area, and a
 * save and load round trip.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class AutoSeederTests
{
    /// <summary>A seed item asset for a crop of its own, as the journal lists every seed.</summary>
    static Item Seed(string name, int cost)
    {
        // Each seed gets its own PlantData, so Planted can tell crops apart by reference to
        // linkedPlant[0]. The growth sprite array has four entries to match growthSpriteLength.
        var plant = new PlantData { name = name, growthTimeInSeconds = 100, growthSprites = new Sprite[4], growthSpriteLength = 4, displaySprite = new Sprite() };
        Item seed = GameScene.NewItem(name + "Seed", cost);
        seed.forPlanting = true;
        seed.linkedPlant = new[] { plant };
        return seed;
    }

    /// <summary>
    /// The auto seeder prefab as the scene's asset holds it (its box, drone with its ground shadow, outline tilemap and
    /// UI), placed on the tile through Manager.CreateBuilding as the build tool does, and run until its drone has
    /// started (0.15 to 1 s later). The journal lists the seeds.
    /// </summary>
    static AutoSeeder PlaceSeeder(Manager manager, int x, int y, params Item[] journalSeeds)
    {
        // The prefab has to be set up before CreateBuilding copies manager.autoSeeder, so the
        // placed seeder gets the parts added here.
        SeederPrefab(manager, journalSeeds);
        GameObject placed = manager.CreateBuilding(manager.GetFarmTileAt(x, y), manager.autoSeeder);
        GameScene.Frames(50);
        return placed.GetComponent<AutoSeeder>();
    }

    /// <summary>
    /// This is kept apart from PlaceSeeder so the load test can set up the prefab inside its save
    /// fill, before the load builds the seeder from the saved building.
    /// </summary>
    static void SeederPrefab(Manager manager, params Item[] journalSeeds)
    {
        // Seeds are appended in the order given. The seed-cycling test relies on that order:
        // carrot first, then potato.
        Journal.instance.allPlantSeeds.AddRange(journalSeeds);
        GameObject prefab = TestPrefab.Building(manager.autoSeeder);
        AutoSeeder seeder = TestPrefab.Add<AutoSeeder>(prefab);
        // The ground shadow is added as a child of the drone transform, which is read from the
        // seeder's private droneTransform field.
        TestPrefab.Part(TestPrefab.Field<Transform>(seeder, "droneTransform").gameObject, "shadow");
        seeder.audioKeeper = seeder.droneSource.gameObject.AddComponent<AudioFadeKeeper>();
        seeder.seedDisplayImage.gameObject.AddComponent<Translator>();
        seeder.editModeSprites = new List<Sprite> { new Sprite(), new Sprite() };
    }

    /// <summary>
    /// backInBox is private, so it is read through the test helper's field access.
    /// </summary>
    static bool BackInBox(AutoSeeder seeder) => TestPrefab.Field<bool>(seeder, "backInBox");
    static int Stack(Manager manager, Item seed) => manager.inventory.Find(s => s.itemRef == seed).amountInStack;
    /// <summary>
    /// This is true only when the tile's crop is the very PlantData created for this seed.
    /// </summary>
    static bool Planted(Manager manager, int x, int y, Item seed) => manager.GetFarmTileAt(x, y).cropData == seed.linkedPlant[0];

    [Fact]
    public void DronePlantsTheChosenSeedOnItsTilesFromTheStack()
    {
        Item carrot = Seed("carrot", 5);
        // With gold at 0 the drone can only plant from the two seeds in stock. The last assert
        // checks that no gold was spent.
        Manager manager = SmallFarm.Start(gold: 0, inventory: (carrot, 2));
        // At the farm's corner the box's area holds two tiles besides its own: (0,1) and (1,0).
        AutoSeeder seeder = PlaceSeeder(manager, 0, 0, carrot);
        Assert.Contains(seeder, manager.allAutoSeeders);
        Assert.Equal(carrot, seeder.seedToPlant);

        // Waits for both seeds to be used and the drone to be home, so the planting checks below
        // see a finished run.
        GameScene.RunUntil(() => Stack(manager, carrot) == 0 && BackInBox(seeder));

        Assert.True(Planted(manager, 0, 1, carrot) && Planted(manager, 1, 0, carrot));
        Assert.NotNull(manager.GetFarmTileAt(0, 1).objectRef);
        // The box's own tile (0,0) and the diagonal (1,1) are outside the planted area.
        Assert.False(Planted(manager, 0, 0, carrot) || Planted(manager, 1, 1, carrot));
        Assert.Equal(0, manager.GoldCurrency);
    }

    [Fact]
    public void EditModeClicksAddAndRemoveTilesAndAnExtraTileCostsGold()
    {
        Item carrot = Seed("carrot", 5);
        Manager manager = SmallFarm.Start(gold: 100, inventory: (carrot, 0));
        AutoSeeder seeder = PlaceSeeder(manager, 3, 3, carrot);
        seeder.EditModeAutoSeeder();
        // Entering edit mode sets the manager's editing flag and shows the shared editing UI.
        Assert.True(manager.editingAnAutoSeeder);
        Assert.True(manager.autoseederEditingUI.activeSelf);

        // The box's tile and its four neighbours use the four free slots; a sixth tile buys a slot.
        GameScene.Click(6, 3);
        Assert.Contains(new Vector2Int(6, 3), seeder.CurrentlySelectedTiles);
        Assert.Equal(0, manager.GoldCurrency);
        Assert.Equal(5, seeder.tilesUnlocked);

        // With no gold left, a second extra tile is refused and a popup is spawned instead.
        GameScene.Click(6, 4);
        Assert.DoesNotContain(new Vector2Int(6, 4), seeder.CurrentlySelectedTiles);
        Assert.NotNull(PopupController.instance.spawnedPopups[0]);

        // A click on a selected tile removes it, which frees its slot.
        GameScene.Click(3, 4);
        Assert.DoesNotContain(new Vector2Int(3, 4), seeder.CurrentlySelectedTiles);
        // (6,4) now fits in the slot that (3,4) freed, so it is added without gold.
        GameScene.Click(6, 4);
        Assert.Contains(new Vector2Int(6, 4), seeder.CurrentlySelectedTiles);

        // A click on the box's own tile leaves edit mode.
        GameScene.Click(3, 3);
        Assert.False(manager.editingAnAutoSeeder);
    }

    [Fact]
    public void WithTheStackEmptyTheDroneBuysSeedsUntilTheGoldRunsOut()
    {
        Item carrot = Seed("carrot", 5);
        // 7 gold buys one seed at 5 and leaves 2, which is less than 5, so the next trip cannot
        // buy one.
        Manager manager = SmallFarm.Start(gold: 7, inventory: (carrot, 0));
        AutoSeeder seeder = PlaceSeeder(manager, 0, 0, carrot);

        // One seed bought for 5 gold; the next trip finds no seed to have and the drone goes home.
        GameScene.RunUntil(() => manager.GoldCurrency == 2 && BackInBox(seeder));

        // The XOR checks that exactly one of the two area tiles got the single bought seed.
        Assert.True(Planted(manager, 0, 1, carrot) ^ Planted(manager, 1, 0, carrot));
        // GiveUpNoSeeds records that the drone went home for lack of seeds.
        Assert.True(seeder.GiveUpNoSeeds);
    }

    [Fact]
    public void APausedSeederKeepsItsDroneInTheBox()
    {
        Item carrot = Seed("carrot", 5);
        Manager manager = SmallFarm.Start(gold: 0, inventory: (carrot, 2));
        AutoSeeder seeder = PlaceSeeder(manager, 0, 0, carrot);
        // PauseAutoSeeder toggles: this call pauses, and the second call below resumes.
        seeder.PauseAutoSeeder();

        // Over 250 frames a paused seeder spends no seed and its drone stays in the box.
        GameScene.Frames(250);
        Assert.Equal(2, Stack(manager, carrot));
        Assert.True(BackInBox(seeder));

        seeder.PauseAutoSeeder();
        // After resuming, the drone takes one seed from the stack of two.
        GameScene.RunUntil(() => Stack(manager, carrot) == 1);
    }

    [Fact]
    public void SeedChoiceWrapsAroundTheSeedsInStock()
    {
        Item carrot = Seed("carrot", 5), potato = Seed("potato", 5);
        Manager manager = SmallFarm.Start(gold: 0, inventory: new[] { (carrot, 1), (potato, 1) });
        AutoSeeder seeder = PlaceSeeder(manager, 3, 3, carrot, potato);
        Assert.Equal(carrot, seeder.seedToPlant);

        // A step of +1 from the last seed wraps to the first, and -1 from the first wraps to the
        // last.
        seeder.SelectAnotherSeed(1);
        Assert.Equal(potato, seeder.seedToPlant);
        seeder.SelectAnotherSeed(1);
        Assert.Equal(carrot, seeder.seedToPlant);
        seeder.SelectAnotherSeed(-1);
        Assert.Equal(potato, seeder.seedToPlant);
        // The cost text shows the seed's cost of 5 followed by "G".
        Assert.Equal("5G", seeder.seedCostText.text);
    }

    [Fact]
    public void PastedAreaTakesTheCopiedShapeAtTheNewBoxAndPaysForMissingSlots()
    {
        Item carrot = Seed("carrot", 5);
        Manager manager = SmallFarm.Start(gold: 0, inventory: (carrot, 0));
        AutoSeeder source = PlaceSeeder(manager, 3, 3, carrot);
        AutoSeeder target = PlaceSeeder(manager, 0, 0, carrot);

        source.CopyTargetedTiles();
        // Copying on one seeder shows the paste button on the others.
        Assert.True(target.pasteTilesButton.activeSelf);

        // The copied home tile takes no slot: the other four tiles fit the other box's four slots for free.
        target.PasteTargetedTiles();
        // The shape moves by the offset between the boxes, (3,3) to (0,0). For example, source
        // tile (3,4) becomes (0,1) at the target.
        Assert.Equal(source.CurrentlySelectedTiles.ConvertAll(t => t - new Vector2Int(3, 3)), target.CurrentlySelectedTiles);
        Assert.Equal(4, target.tilesUnlocked);

        // A fifth tile besides the home tile needs one slot more: without gold nothing changes.
        source.CurrentlySelectedTiles.Add(new Vector2Int(5, 3));
        List<Vector2Int> before = new List<Vector2Int>(target.CurrentlySelectedTiles);
        target.PasteTargetedTiles();
        // The failed paste leaves the target's area and slot count unchanged and shows a popup.
        Assert.Equal(before, target.CurrentlySelectedTiles);
        Assert.Equal(4, target.tilesUnlocked);
        Assert.NotNull(PopupController.instance.spawnedPopups[0]);

        manager.GoldCurrency = 1000;
        target.PasteTargetedTiles();
        var shifted = source.CurrentlySelectedTiles.ConvertAll(t => t - new Vector2Int(3, 3));
        Assert.Equal(shifted, target.CurrentlySelectedTiles);
        Assert.Equal(5, target.tilesUnlocked);
        // Exactly one upgradeCost is charged, for the one missing slot.
        Assert.Equal(1000 - AutoSeeder.upgradeCost, manager.GoldCurrency);
    }

    [Fact]
    public void ASavedSeederLoadsBackWithItsAreaSeedAndPause()
    {
        Item carrot = Seed("carrot", 5), potato = Seed("potato", 5);
        var area = new List<Vector2Int> { new Vector2Int(3, 3), new Vector2Int(5, 5), new Vector2Int(6, 5) };
        Manager manager = SmallFarm.Start(gold: 0, fill: save =>
        {
            // The fill runs before the load reads the save. The prefab and the building registry
            // must be ready by then, so the saved b_Name can be matched to the prefab.
            SeederPrefab(Manager.instance, carrot, potato);
            SaveManager.allLoadedBuildingsFromResources.Add(Manager.instance.autoSeeder);
            save.saveBuildingInfoDatasList.Add(new SaveManager.SaveBuildingInfo
            {
                tilePos = new Vector2Int(3, 3), b_Name = Manager.instance.autoSeeder.name, internalItemID = potato.Id, autoSeederPaused = true,
                special_autoSeederSelectedTiles = area, special_autoSeederTilesAvailable = 6,
            });
        }, inventory: new[] { (carrot, 1), (potato, 1) });
        AutoSeeder seeder = Assert.Single(manager.allAutoSeeders);
        // The seeder is paused, so 300 frames leave the potato stack at 1.
        GameScene.Frames(300);

        Assert.Equal(potato, seeder.seedToPlant);
        Assert.True(seeder.paused);
        Assert.Equal(6, seeder.tilesUnlocked);
        Assert.Equal(area, seeder.CurrentlySelectedTiles);
        Assert.Equal(1, Stack(manager, potato));

        // The save runs as a coroutine until it finishes. The file is then read back to check that
        // every seeder field was written.
        GameScene.RunUntil(SaveManager.DoSave(SaveManager.SaveType.Main));
        SaveManager.SaveBuildingInfo saved = SaveSystem.Load(Path.Combine(GameScene.SaveFolder, "gamesavefileEn.dat"))
            .saveBuildingInfoDatasList.Find(b => b.tilePos == new Vector2Int(3, 3));
        Assert.Equal(area, saved.special_autoSeederSelectedTiles);
        Assert.Equal(potato.Id, saved.internalItemID);
        Assert.True(saved.autoSeederPaused);
        Assert.Equal(6, saved.special_autoSeederTilesAvailable);
    }
}
