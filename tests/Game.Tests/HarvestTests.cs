/*
 * Harvesting tests run through the scene driver. CropFarm.Start seeds a small farm with given
 * crops and frames are advanced until they ripen. The tests then act with simulated keys, clicks
 * and drags (sickle, right-drag marking, area planting), or call Manager's worker-task methods
 * directly. They check the tile's fields, the manager's flags and the item counts from
 * GameScene.Dropped. Each test keeps the FarmTileData instance from GetFarmTileAt and reads it
 * again after acting, so the manager changes that same instance in place.
 */
using UnityEngine;
using Xunit;

public class HarvestTests
{
    [Fact]
    public void SickleHeldOverARipeCropHarvestsItsYield()
    {
        Item carrot = GameScene.NewItem("Carrot");
        PlantData plant = CropFarm.Plant("Carrot", 1f, carrot);
        Manager manager = CropFarm.Start(0, crops: new CropFarm.Crop(1, 1, plant, 1f));
        // Runs the frames CropFarm.GrowthTicks reports for one growth unit; for this plant that
        // makes the tile harvestable, as the next assert checks.
        GameScene.Frames(CropFarm.GrowthTicks(1));
        Manager.FarmTileData tile = manager.GetFarmTileAt(1, 1);
        Assert.True(tile.isHarvestable);

        // The sickle key has to be pressed before the click; the click is only a harvest while
        // sickleTool is set.
        GameScene.Press(CropFarm.SickleKey);
        Assert.True(manager.sickleTool);
        // Sixty held frames complete the sickle action; the next test shows that thirty do not.
        GameScene.Click(1, 1, holdFrames: 60);

        Assert.Null(tile.cropData);
        Assert.False(tile.isPlanted);
        // One ripe crop drops two of its item.
        Assert.Equal(2, GameScene.Dropped(carrot));
    }

    [Fact]
    public void SickleHarvestsOnlyAfterASecondsHoldAndRightClickPutsItAway()
    {
        Item bean = GameScene.NewItem("Bean");
        Manager manager = CropFarm.Start(0, crops: new CropFarm.Crop(1, 1, CropFarm.Plant("Bean", 1f, bean), 1f));
        GameScene.Frames(CropFarm.GrowthTicks(1));
        Manager.FarmTileData tile = manager.GetFarmTileAt(1, 1);

        GameScene.Press(CropFarm.SickleKey);
        // A half-length hold leaves the crop in place.
        GameScene.Click(1, 1, holdFrames: 30);
        Assert.NotNull(tile.cropData);

        // Button 1 is the right mouse button; it clears sickleTool, so the full hold that follows
        // harvests nothing and no bean is ever dropped.
        GameScene.Click(1, 1, button: 1);
        Assert.False(manager.sickleTool);
        GameScene.Click(1, 1, holdFrames: 60);
        Assert.NotNull(tile.cropData);
        Assert.Equal(0, GameScene.Dropped(bean));
    }

    [Fact]
    public void SickleClearsAnUnripeCropForOrganicsWithoutItsYield()
    {
        Item corn = GameScene.NewItem("Corn"), organics = GameScene.NewItem("Organics");
        // Growth of 1 out of 10 with no frames run leaves the corn unripe.
        Manager manager = CropFarm.Start(0, crops: new CropFarm.Crop(1, 1, CropFarm.Plant("Corn", 10f, corn), 1f));
        // Points the manager's organics drop at the test's item so that its drops can be counted.
        manager.organicsItem.GetComponent<ItemRef>().itemRef = organics;

        GameScene.Press(CropFarm.SickleKey);
        GameScene.Click(1, 1, holdFrames: 60);

        Assert.Null(manager.GetFarmTileAt(1, 1).cropData);
        Assert.Equal(0, GameScene.Dropped(corn));
        // Clearing an unripe crop gives between one and three organics and none of the crop's own
        // item.
        Assert.InRange(GameScene.Dropped(organics), 1, 3);
    }

    [Fact]
    public void ARegrowingCropStaysAfterItsHarvestUntilItsLastOne()
    {
        Item berry = GameScene.NewItem("Berry");
        // One regrowth allows one extra harvest before the tile is cleared.
        PlantData bush = CropFarm.Plant("Berry", 1f, berry, regrowths: 1);
        Manager manager = CropFarm.Start(0, crops: new CropFarm.Crop(1, 1, bush, 1f));
        GameScene.Frames(CropFarm.GrowthTicks(1));
        Manager.FarmTileData tile = manager.GetFarmTileAt(1, 1);

        // A worker's Harvest task.
        Assert.True(manager.HarvestPlant(tile.tilePos));
        // The first harvest keeps the crop, drops regrowthsLeft from 1 to 0 and resets growth to
        // 0, so an immediate second harvest returns false.
        Assert.Same(bush, tile.cropData);
        Assert.Equal(0, tile.regrowthsLeft);
        Assert.Equal(0f, tile.growthAmount);
        Assert.False(manager.HarvestPlant(tile.tilePos));

        // The tile is watered before the growth frames; four growth units then ripen the regrown
        // bush for the final harvest.
        Assert.True(manager.WaterTile(tile));
        GameScene.Frames(CropFarm.GrowthTicks(4));
        Assert.True(manager.HarvestPlant(tile.tilePos));
        Assert.Null(tile.cropData);
        // The four berries are the total from both harvests; only this last one clears the crop.
        Assert.Equal(4, GameScene.Dropped(berry));
    }

    [Fact]
    public void RightDragMarksTheCropsInTheAreaForHarvestAndASecondDragUnmarksThem()
    {
        // Growth of 10 with a start of 1 leaves both crops unripe, which shows that marking
        // doesn't need a ripe crop.
        PlantData plant = CropFarm.Plant("Kale", 10f);
        Manager manager = CropFarm.Start(0, crops:
            new[] { new CropFarm.Crop(0, 0, plant, 1f), new CropFarm.Crop(1, 1, plant, 1f) });
        Manager.FarmTileData a = manager.GetFarmTileAt(0, 0), b = manager.GetFarmTileAt(1, 1);

        // Right-dragging from (0,0) to (1,1) marks every crop in the square and queues a
        // HarvestMark job for each tile.
        Drag(0, 0, 1, 1, 1);
        Assert.True(a.isMarkedForHarvest);
        Assert.True(b.isMarkedForHarvest);
        Assert.Contains(manager.trackedJobs, j => j.tileRef == b && j.task == Manager.PossibleTasks.HarvestMark);

        // The same drag again toggles both marks off.
        Drag(0, 0, 1, 1, 1);
        Assert.False(a.isMarkedForHarvest);
        Assert.False(b.isMarkedForHarvest);
    }

    [Fact]
    public void AreaPlantingSowsTheDraggedAreaOnConfirmAndNothingOnDeny()
    {
        // A stack of five seeds is the one the area planting draws from.
        Item seed = CropFarm.Seed(CropFarm.Plant("Rye", 5f));
        Manager manager = CropFarm.Start(0, new[] { (seed, 5) });
        GameScene.Press(CropFarm.AreaKey);
        Assert.True(manager.areaPlant);

        Drag(0, 0, 1, 1, 0);
        // Deny after the drag cancels the selection, so thirty frames later nothing has been sown.
        manager.AP_DenyPlant();
        GameScene.Frames(30);
        Assert.Null(manager.GetFarmTileAt(0, 0).cropData);

        Drag(0, 0, 1, 1, 0);
        // Confirming sows all four tiles of the 2 x 2 square, leaving 5 - 4 = 1 seed; tile (2,2)
        // lies outside the drag and stays empty.
        manager.AP_ConfirmPlant();
        GameScene.Frames(50);
        for (int x = 0; x < 2; x++)
            for (int y = 0; y < 2; y++)
                Assert.NotNull(manager.GetFarmTileAt(x, y).cropData);
        Assert.Null(manager.GetFarmTileAt(2, 2).cropData);
        Assert.Equal(1, manager.plantToPlant.amountInStack);
    }

    [Fact]
    public void AreaPlantingBuysTheMissingSeedsAsFarAsTheGoldGoes()
    {
        // Each seed costs 2 gold; with 5 gold and one seed held, the 2 x 2 area takes the held
        // seed, then buys two more (5 - 4 = 1 gold), and the fourth seed can't be afforded.
        Item seed = CropFarm.Seed(CropFarm.Plant("Flax", 5f), cost: 2);
        Manager manager = CropFarm.Start(5, new[] { (seed, 1) });
        GameScene.Press(CropFarm.AreaKey);

        Drag(0, 0, 1, 1, 0);
        manager.AP_ConfirmPlant();
        GameScene.Frames(50);

        int sown = 0;
        for (int x = 0; x < 2; x++)
            for (int y = 0; y < 2; y++)
                if (manager.GetFarmTileAt(x, y).cropData != null) sown++;
        Assert.Equal(3, sown);
        Assert.Equal(1, manager.GoldCurrency);
        Assert.Equal(0, manager.plantToPlant.amountInStack);
        // The shortfall raises a popup.
        Assert.NotNull(PopupController.instance.spawnedPopups[0]);
    }

    [Fact]
    public void PullingAWeedDropsItsYieldAndClearsIt()
    {
        Item weedItem = GameScene.NewItem("Thistle");
        // The weed is built from the Weeds folder with a minimum main yield of one.
        PlantData weed = CropFarm.Plant("Thistle", 5f, weedItem, folder: "Weeds");
        weed.yield_Main_Min = 1;
        // The crop slot is null and the weed is the fifth argument, so the tile starts with only a
        // weed.
        Manager manager = CropFarm.Start(0, crops: new CropFarm.Crop(2, 2, null, 0f, weed));
        Manager.FarmTileData tile = manager.GetFarmTileAt(2, 2);
        Assert.True(tile.isWeed);

        // A worker's Weed task.
        Assert.True(manager.HarvestWeed(tile.tilePos));
        // The asserts read the tile two frames after the pull.
        GameScene.Frames(2);
        Assert.False(tile.isWeed);
        Assert.Null(tile.weedData);
        Assert.Equal(1, GameScene.Dropped(weedItem));
        // Once the weed is gone, pulling again returns false.
        Assert.False(manager.HarvestWeed(tile.tilePos));
    }

    [Fact]
    public void AHarvestedTreeFallsAndThenDropsItsYield()
    {
        Item log = GameScene.NewItem("Log");
        PlantData tree = CropFarm.Plant("Oak", 1f, log);
        // Tree pollen and the trunk and shadow flags make the crop fall as a tree when harvested.
        tree.pollenType = Manager.PollenType.Tree;
        tree.hasTrunk = tree.hasShadow = true;
        Manager manager = CropFarm.Start(0, crops: new CropFarm.Crop(1, 1, tree, 1f));
        GameScene.Frames(CropFarm.GrowthTicks(1));
        Manager.FarmTileData tile = manager.GetFarmTileAt(1, 1);
        // The object's transform is kept before harvesting because the tile's crop data is cleared
        // at once.
        Transform fallingTree = tile.objectTrans;

        // A worker's Harvest task.
        Assert.True(manager.HarvestPlant(tile.tilePos));
        Assert.Null(tile.cropData);
        // The logs aren't dropped at harvest; they appear only after the falling tree's object is
        // destroyed, within 500 frames.
        Assert.Equal(0, GameScene.Dropped(log));
        GameScene.RunUntil(() => fallingTree == null, 500);
        Assert.Equal(2, GameScene.Dropped(log));
    }

    /// <summary>A drag with the given mouse button from one tile to another, then its release.</summary>
    static void Drag(int x0, int y0, int x1, int y1, int button)
    {
        // KeyCode.Mouse0 + button selects Mouse0 or Mouse1; two frames let the press register on
        // the first tile before the pointer moves.
        GameScene.Point(x0, y0);
        Input.SetKey(KeyCode.Mouse0 + button, true);
        GameScene.Frames(2);
        GameScene.Point(x1, y1);
        // The release over the second tile ends the drag, and three frames let the game handle it.
        Input.SetKey(KeyCode.Mouse0 + button, false);
        GameScene.Frames(3);
    }
}
