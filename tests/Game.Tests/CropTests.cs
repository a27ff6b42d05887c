using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

/// <summary>
/// Test data for the crop, harvest and land tests: items, plants and a farm loaded from a save whose tiles are owned
/// dirt or locked forest, some with crops.
/// </summary>
public static class CropFarm
{
    /// <summary>A crop in the save: sown on watered dirt at (X, Y), grown for Growth seconds, with a weed if any.</summary>
    public readonly record struct Crop(int X, int Y, PlantData Plant, float Growth, PlantData Weed = null);

    // The scene's tool keys.
    public static KeyCode SickleKey => SaveManager.instance.key_sickleTool.keycode;
    public static KeyCode AxeKey => SaveManager.instance.key_axeTool.keycode;
    public static KeyCode AreaKey => SaveManager.instance.key_plantingMethod.keycode;
    static int plants;
    // Drop prefabs are scene objects, which a fresh scene clears: they are made when the farm starts.
    static readonly List<(PlantData plant, Item output)> drops = new();

    /// <summary>A drop prefab: an object whose ItemRef names the item, on an inactive shelf as prefab assets are.</summary>
    public static GameObject Drop(Item item)
    {
        var ob = GameScene.Prefab(item.name);
        ob.AddComponent<ItemRef>().itemRef = item;
        return ob;
    }

    /// <summary>
    /// A plant known to the save's loader as Resources "Plants" (or "Weeds") are, under a name of its own; its main
    /// yield is two of the output item.
    /// </summary>
    public static PlantData Plant(string name, float growth, Item output = null, int water = 0, int regrowths = 0,
        string folder = "Plants")
    {
        var plant = new PlantData
        {
            name = name + ++plants, growthTimeInSeconds = growth, waterAmount = water, regrowthStages = regrowths,
            growthSpriteLength = 4,
        };
        plant.growthSprites = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        if (output != null)
        {
            drops.Add((plant, output));
            plant.yield_Main_Min = plant.yield_Main_Max = 2;
        }
        Resources.Register(folder, plant);
        return plant;
    }

    public static Item Seed(PlantData plant, int cost = 2)
    {
        Item seed = GameScene.NewItem(plant.name + "Seed", cost);
        seed.forPlanting = true;
        seed.linkedPlant = new[] { plant };
        return seed;
    }

    /// <summary>
    /// A farm of size x size tiles from (0,0) on the scene's map: owned dirt where owned(x, y) holds, locked forest elsewhere, with the
    /// given crops. Seeds are in the shop and the inventory holds the given stacks.
    /// </summary>
    public static Manager Start(int gold, (Item item, int amount)[] inventory = null, Func<int, int, bool> owned = null,
        int size = 4, params Crop[] crops)
    {
        return GameScene.StartFarm(save =>
        {
            // No dew: DayNightHandler waters a random dry tile now and then, which would water the crops under test.
            typeof(DayNightHandler).GetField("waterTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(DayNightHandler.instance, float.MaxValue);
            foreach (var (plant, output) in drops) plant.output_Main = Drop(output);
            drops.Clear();
            foreach (var (item, amount) in inventory ?? new (Item, int)[0])
            {
                SaveManager.allLoadedItemsFromResources.Add(item);
                if (item.forPlanting) save.saveAvailableItemsInShop.Add(item.Id);
                if (amount > 0)
                    save.saveInventoryInfoList.Add(new SaveManager.SaveInventoryInfo { id = item.Id, amount = amount });
            }
            save.saveGoldAmount = gold;
            int CropAt(int x, int y) => Array.FindIndex(crops, c => c.X == x && c.Y == y);
            GameScene.PaintMap(save, (x, y) =>
            {
                bool mine = x < size && y < size && (owned == null || owned(x, y));
                int crop = CropAt(x, y);
                return new SaveManager.SaveTileInfo { fa_I = !mine ? 3 : crop >= 0 ? 1 : 0, wa_A = crop >= 0 ? 1 : 0, fl_I = -1, bu_I = -1, locked = !mine };
            }, (x, y) => CropAt(x, y) + 1);
            foreach (Crop c in crops)
                save.savePlantDatasList.Add(new SaveManager.SavePlantInfo
                {
                    p_Name = c.Plant?.name, plntd = true, p_G = c.Growth, regrowths = c.Plant?.regrowthStages ?? 0,
                    w_Name = c.Weed?.name, w_T = 1e6f, // no weed check during a test
                });
        });
    }

    /// <summary>Frames for the given growth ticks: crops grow every 25th fixed step, by 0.5 s.</summary>
    public static int GrowthTicks(int ticks) => ticks * 25;

}

public class CropTests
{
    [Fact]
    public void ChosenSeedIsPlantedByClickAndGrowsWhenSownAndWatered()
    {
        PlantData carrot = CropFarm.Plant("Carrot", 1f);
        Item seed = CropFarm.Seed(carrot);
        Manager manager = CropFarm.Start(10, new[] { (seed, 3) });

        manager.SelectPlant(manager.AvailableSeeds[0]);
        Assert.Same(seed, manager.plantToPlant.itemRef);
        GameScene.Click(1, 1);

        Manager.FarmTileData tile = manager.GetFarmTileAt(1, 1);
        Assert.Same(carrot, tile.cropData);
        Assert.NotNull(tile.objectRef);
        Assert.Equal(2, manager.plantToPlant.amountInStack);
        Assert.Equal(10, manager.GoldCurrency);

        // A worker's Plant and Water tasks sow and water the seed.
        Assert.True(manager.PlantSeed(tile.tilePos));
        Assert.True(manager.WaterTile(tile.tilePos));
        GameScene.Frames(CropFarm.GrowthTicks(6)); // a weed may halve the growth
        Assert.True(tile.isHarvestable);
    }

    [Fact]
    public void SeedButtonsStepThroughTheSeedsAndPastEitherEndToNone()
    {
        Item a = CropFarm.Seed(CropFarm.Plant("Bean", 1f)), b = CropFarm.Seed(CropFarm.Plant("Pea", 1f));
        Manager manager = CropFarm.Start(10, new[] { (a, 1), (b, 1) });
        Assert.Same(a, manager.plantToPlant.itemRef);

        manager.CS_EButtonPress();
        Assert.Same(b, manager.plantToPlant.itemRef);
        manager.CS_EButtonPress();
        Assert.Null(manager.plantToPlant);
        manager.CS_EButtonPress();
        Assert.Same(a, manager.plantToPlant.itemRef);
        manager.CS_QButtonPress();
        Assert.Null(manager.plantToPlant);
        manager.CS_QButtonPress();
        Assert.Same(b, manager.plantToPlant.itemRef);
    }

    [Fact]
    public void SeedKeysStepTheSeedOncePerPress()
    {
        Item a = CropFarm.Seed(CropFarm.Plant("Kale", 1f)), b = CropFarm.Seed(CropFarm.Plant("Leek", 1f));
        Manager manager = CropFarm.Start(10, new[] { (a, 1), (b, 1) });
        KeyCode next = SaveManager.instance.key_seedNext.keycode;

        Input.SetKey(next, true);
        GameScene.Frames(5);
        Input.SetKey(next, false);
        GameScene.Frames(1);
        Assert.Same(b, manager.plantToPlant.itemRef);
        GameScene.Press(SaveManager.instance.key_seedPrevious.keycode);
        Assert.Same(a, manager.plantToPlant.itemRef);
    }

    [Fact]
    public void AnEmptySeedStackIsBoughtWithGoldAndRefusedWhenGoldIsShort()
    {
        Item seed = CropFarm.Seed(CropFarm.Plant("Corn", 1f), cost: 3);
        Manager manager = CropFarm.Start(4, new[] { (seed, 0) });
        Assert.Equal(0, manager.plantToPlant.amountInStack);

        GameScene.Click(0, 0);
        Assert.NotNull(manager.GetFarmTileAt(0, 0).cropData);
        Assert.Equal(1, manager.GoldCurrency);

        GameScene.Click(2, 2);
        Assert.Null(manager.GetFarmTileAt(2, 2).cropData);
        Assert.Equal(1, manager.GoldCurrency);
        Assert.NotNull(PopupController.instance.spawnedPopups[0]);
    }

    [Fact]
    public void ASeedIsRefusedOnASownTileAndAWaterPlantOnDirt()
    {
        PlantData lily = CropFarm.Plant("Lily", 1f);
        lily.isWaterPlant = true;
        Item seed = CropFarm.Seed(CropFarm.Plant("Oat", 1f)), lilySeed = CropFarm.Seed(lily);
        Manager manager = CropFarm.Start(0, new[] { (seed, 5), (lilySeed, 5) });
        manager.SelectPlant(manager.AvailableSeeds.Find(i => i.itemRef == seed));

        GameScene.Click(1, 1);
        GameScene.Click(2, 1);
        GameScene.Click(1, 1);
        Assert.Equal(3, manager.plantToPlant.amountInStack);

        manager.SelectPlant(manager.AvailableSeeds.Find(i => i.itemRef == lilySeed));
        GameScene.Click(3, 3);
        Assert.Null(manager.GetFarmTileAt(3, 3).cropData);
        Assert.Equal(5, manager.plantToPlant.amountInStack);
    }

    [Fact]
    public void ACropStopsGrowingAtItsWaterMarkUntilWateredAgain()
    {
        PlantData plant = CropFarm.Plant("Melon", 2f, water: 1);
        Manager manager = CropFarm.Start(0, crops: new CropFarm.Crop(1, 1, plant, 0f));
        Manager.FarmTileData tile = manager.GetFarmTileAt(1, 1);

        GameScene.Frames(CropFarm.GrowthTicks(4));
        Assert.False(tile.isWatered);
        Assert.Contains(manager.trackedJobs, j => j.tileRef == tile && j.task == Manager.PossibleTasks.Water);
        float growth = tile.growthAmount;
        Assert.InRange(growth, 1.01f, 1.99f);
        GameScene.Frames(CropFarm.GrowthTicks(2));
        Assert.Equal(growth, tile.growthAmount);

        Assert.True(manager.WaterTile(tile));
        GameScene.Frames(CropFarm.GrowthTicks(3));
        Assert.True(tile.isHarvestable);
    }

    [Fact]
    public void HighQualityFertilizerPlacedOnACropDoublesItsGrowth()
    {
        PlantData plant = CropFarm.Plant("Leek", 100f);
        Item fertilizer = GameScene.NewItem("GoodFertilizer");
        var data = new BuildingData
        {
            name = "GoodFertilizer", buildingName = "Good Fertilizer", isTile = true, tile_Fertilizer = true,
            notPurchasable = true, buildingTile = new Tile(), linkedItem = fertilizer,
        };
        fertilizer.forBuilding = true;
        fertilizer.linkedBuilding = data;
        fertilizer.fertilizerType = Manager.FertilizerType.highQuality;
        Manager manager = CropFarm.Start(0, new[] { (fertilizer, 1) },
            crops: new[] { new CropFarm.Crop(1, 1, plant, 0f), new CropFarm.Crop(2, 2, plant, 0f) });

        manager.SelectBuilding(data);
        GameScene.Click(1, 1);
        Manager.FarmTileData fertilized = manager.GetFarmTileAt(1, 1), plain = manager.GetFarmTileAt(2, 2);
        Assert.True(fertilized.isFertilized);
        Assert.DoesNotContain(manager.inventory, i => i.itemRef == fertilizer && i.amountInStack > 0);

        float before = fertilized.growthAmount, plainBefore = plain.growthAmount;
        GameScene.Frames(CropFarm.GrowthTicks(4));
        Assert.Equal(2f * (plain.growthAmount - plainBefore), fertilized.growthAmount - before, 3);
    }
}
