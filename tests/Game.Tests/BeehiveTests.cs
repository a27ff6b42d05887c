using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BeehiveTests
{
    /// <summary>A beehive placed on (3,3) through Manager.CreateBuilding, as the build tool places it.</summary>
    static Beehive PlaceHive(Manager manager, params (Manager.PollenType type, Item honey)[] honeys)
    {
        HivePrefab(manager, honeys);
        GameObject placed = manager.CreateBuilding(manager.GetFarmTileAt(3, 3), manager.beehive_0);
        GameScene.Frames(2);
        return placed.GetComponent<Beehive>();
    }

    /// <summary>
    /// The beehive prefab as the scene's asset holds it: a BuildingRef, an AudioSource and the hive with its parts, its
    /// three level panels with three honey frames each (blank frames, as Unity serializes them), a bee prefab, one honey
    /// per pollen type given, and the next levels' hive buildings as its unlocks.
    /// </summary>
    static void HivePrefab(Manager manager, params (Manager.PollenType type, Item honey)[] honeys)
    {
        GameObject prefab = TestPrefab.Building(manager.beehive_0);
        prefab.AddComponent<AudioSource>();
        Beehive hive = TestPrefab.Add<Beehive>(prefab);
        hive.myRef = prefab.GetComponent<BuildingRef>();
        hive.hiveSprites = new Sprite[3];
        hive.unlocksRequired = new List<BuildingData> { manager.beehive_1, manager.beehive_2 };
        for (int lvl = 0; lvl < 3; lvl++)
        {
            hive.beeHiveUIs.Add(TestPrefab.Part(prefab, "panel" + lvl).gameObject);
            var frames = new Beehive.AllHoneyFrames();
            for (int f = 0; f < 3; f++)
                frames.frames.Add(new Beehive.HoneyFrame { frameObj = TestPrefab.Part(prefab, "frame").gameObject, honeyImage = TestPrefab.Part(prefab, "fill").gameObject.AddComponent<Image>(), honeyToProduce = new Beehive.HoneyPrefab() });
            hive.honeyFrames.Add(frames);
            hive.beeOnFrameMovementMask.Add(new Rect(0, 0, 10, 10));
        }
        for (int i = 0; i < 2; i++) hive.slideUIs.Add(TestPrefab.Part(prefab, "slide" + i));
        hive.beePrefabObject = GameScene.Prefab("bee");
        TestPrefab.Add<Bee>(hive.beePrefabObject).beeSprites = new Sprite[2];
        foreach (var (type, honey) in honeys)
        {
            GameObject honeyObject = GameScene.Prefab(honey.name);
            honeyObject.AddComponent<ItemRef>().itemRef = honey;
            hive.honeyPrefabs.Add(new Beehive.HoneyPrefab { type = type, prefabHoney = honeyObject });
        }
    }

    /// <summary>Half-grown watered flowers of the given pollen on the farm tiles from (1,1) up but the hive's (3,3).</summary>
    static void FlowerBed(Manager manager, Manager.PollenType pollen)
    {
        var flower = new PlantData { name = "flower", pollenType = pollen, growthTimeInSeconds = 1000, growthSprites = new Sprite[4], growthSpriteLength = 4, waterAmount = 1 };
        for (int x = 0; x < 8; x++)
            for (int y = 0; y < 8; y++)
            {
                if (x == 0 || y == 0 || (x == 3 && y == 3)) continue;
                Manager.FarmTileData tile = manager.GetFarmTileAt(x, y);
                manager.CreateGrownPlant(tile, flower, new Vector3(x + 0.5f, y + 0.5f), true, 0.02f, forceGrowthAmount: 0.5f);
                manager.WaterTile(tile);
            }
    }

    static int Pollen(Beehive hive, Manager.PollenType type) => hive.pollenTypes.Find(p => p.type == type)?.pollenCount ?? 0;

    [Fact]
    public void PollenBecomesHoneyThatAWorkerHarvests()
    {
        Manager manager = SmallFarm.Start();
        Item honey = GameScene.NewItem("honey");
        Beehive hive = PlaceHive(manager, (Manager.PollenType.Base, honey));
        Assert.Contains(hive, manager.allBeehives);

        hive.AddPollen(20, Manager.PollenType.Base);
        GameScene.Frames(60);
        Beehive.HoneyFrame frame = hive.honeyFrames[0].frames[0];
        Assert.True(frame.currentlyInUse);
        Assert.True(hive.myRef.isProducing);
        Assert.Equal(0, Pollen(hive, Manager.PollenType.Base));

        // The honey's 120 s are skipped to the last one.
        hive.GetComponent<Honey>().honeyCreationTimer = hive.honeyCreationTime - 1;
        GameScene.Frames(60);
        Assert.True(hive.Filled);
        Assert.Equal(new[] { honey }, hive.honeyItemsReadyForHarvest);
        Assert.Contains(manager.brain_HarvestableObjects, h => h.objectRef == hive.gameObject && h.availableForHarvest);
        Assert.False(frame.currentlyInUse);

        hive.Harvest();
        GameScene.Frames(2);
        Assert.Equal(1, GameScene.Dropped(honey));
        Assert.False(hive.Filled);
        Assert.Contains(manager.brain_HarvestableObjects, h => h.objectRef == hive.gameObject && !h.availableForHarvest);
    }

    [Fact]
    public void BeesPollinateNearbyCropsAndBringTheirPollenHome()
    {
        Manager manager = SmallFarm.Start();
        FlowerBed(manager, Manager.PollenType.Wildflower);
        Beehive hive = PlaceHive(manager, (Manager.PollenType.Base, GameScene.NewItem("honey")));
        Assert.Equal(2, hive.bees.Count);

        Manager.FarmTileData[] tiles = manager.tileData.Cast<Manager.FarmTileData>().ToArray();
        float[] before = Array.ConvertAll(tiles, t => t.growthAmount);

        // Only a bee brings wildflower pollen: the hive's own additions are of its required type (Base here).
        GameScene.RunUntil(() => Pollen(hive, Manager.PollenType.Wildflower) > 0, 2000);

        // A pollinated flower grew 3.5 s more than one out of the bees' reach (range 3 around the hive).
        float unvisited = manager.GetFarmTileAt(7, 7).growthAmount - before[Array.IndexOf(tiles, manager.GetFarmTileAt(7, 7))];
        Assert.Contains(Enumerable.Range(0, tiles.Length), i => tiles[i].growthAmount - before[i] >= unvisited + 3.5f);
    }

    [Fact]
    public void HoneyTakesTwentyFromTheSmallestFullPileAndWaitsForAFreeFrame()
    {
        Manager manager = SmallFarm.Start();
        Item baseHoney = GameScene.NewItem("honey"), wildflower = GameScene.NewItem("wildflowerHoney");
        Beehive hive = PlaceHive(manager, (Manager.PollenType.Base, baseHoney), (Manager.PollenType.Wildflower, wildflower));

        hive.AddPollen(19, Manager.PollenType.Base);
        GameScene.Frames(60);
        Assert.False(hive.honeyFrames[0].frames[0].currentlyInUse);
        Assert.Equal(19, Pollen(hive, Manager.PollenType.Base));

        hive.AddPollen(21, Manager.PollenType.Base);
        hive.AddPollen(22, Manager.PollenType.Wildflower);
        GameScene.Frames(60);
        Assert.Same(hive.honeyPrefabs[1], hive.honeyFrames[0].frames[0].honeyToProduce);
        Assert.Equal(2, Pollen(hive, Manager.PollenType.Wildflower));

        // Level 0 has one active frame, so the base pile waits.
        GameScene.Frames(60);
        Assert.Equal(40, Pollen(hive, Manager.PollenType.Base));
        Assert.False(hive.honeyFrames[0].frames[1].currentlyInUse);
    }

    [Fact]
    public void LevelUpNeedsTheNextHiveInTheShopAndItsGold()
    {
        Manager manager = SmallFarm.Start(gold: 249);
        Beehive hive = PlaceHive(manager, (Manager.PollenType.Base, GameScene.NewItem("honey")));

        hive.LevelUP();
        Assert.Equal(0, hive.Lvl);
        Assert.False(hive.slideUIs[0].gameObject.activeSelf);

        manager.availableBuildingsForShop.Add(manager.beehive_1);
        hive.LevelUP();
        Assert.Equal(0, hive.Lvl);
        Assert.Equal(249, manager.GoldCurrency);
        Assert.NotNull(PopupController.instance.spawnedPopups[0]);

        manager.GoldCurrency = 250;
        hive.LevelUP();
        GameScene.Frames(2);
        Assert.Equal(1, hive.Lvl);
        Assert.Equal(0, manager.GoldCurrency);
        Assert.Equal(3, hive.bees.Count);
        Assert.Equal(130, hive.honeyCreationTime);
        Assert.True(hive.beeHiveUIs[1].activeSelf);
        Assert.False(hive.beeHiveUIs[0].activeSelf);

        // Scanned at level 0, the hive boosts the 5x5 tiles around it once at level 2.
        manager.availableBuildingsForShop.Add(manager.beehive_2);
        manager.GoldCurrency = 600;
        hive.LevelUP();
        GameScene.Frames(2);
        Assert.Equal(25, TestPrefab.Field<List<Vector2Int>>(hive, "indexPos").Count);
    }

    [Fact]
    public void AnExtraFrameCostsFiftyMoreThanTheLastAndNeedsTheGold()
    {
        Manager manager = SmallFarm.Start(gold: 250 + 149);
        Beehive hive = PlaceHive(manager, (Manager.PollenType.Base, GameScene.NewItem("honey")));
        manager.availableBuildingsForShop.Add(manager.beehive_1);
        hive.LevelUP();

        hive.AddFrame();
        Assert.Equal(1, hive.honeyFramesActive);
        Assert.Equal(149, manager.GoldCurrency);
        Assert.NotNull(PopupController.instance.spawnedPopups[0]);

        manager.GoldCurrency = 150 + 200;
        hive.AddFrame();
        hive.AddFrame();
        Assert.Equal(3, hive.honeyFramesActive);
        Assert.Equal(0, manager.GoldCurrency);
        Assert.True(hive.honeyFrames[1].frames[2].frameObj.activeSelf);
    }

    [Fact]
    public void AHiveSavedMidHoneyLoadsBackAndSavesItsFramesAgain()
    {
        Item honey = GameScene.NewItem("honey");
        Manager manager = SmallFarm.Start(fill: save =>
        {
            HivePrefab(Manager.instance, (Manager.PollenType.Base, honey));
            SaveManager.allLoadedBuildingsFromResources.Add(Manager.instance.beehive_0);
            SaveManager.allLoadedItemsFromResources.Add(honey);
            save.saveBuildingInfoDatasList.Add(new SaveManager.SaveBuildingInfo
            {
                tilePos = new Vector2Int(3, 3), b_Name = Manager.instance.beehive_0.name, special_Lvl = 1, special_HoneyFramesActive = 2,
                special_StoredPollen = new List<Beehive.Pollen> { new Beehive.Pollen { type = Manager.PollenType.Base, pollenCount = 5 } },
                special_itemsWaitingForHarvest = new List<string> { honey.Id },
                special_SavedHoneyFrameData = new List<SaveManager.SaveHoneyFrameData> { new SaveManager.SaveHoneyFrameData { progress = 0.5f, currentlyInUse = true } },
            });
        });
        Beehive hive = Assert.Single(manager.allBeehives);
        GameScene.Frames(60);

        Assert.Equal(1, hive.Lvl);
        Assert.Equal(2, hive.honeyFramesActive);
        Assert.Equal(5, Pollen(hive, Manager.PollenType.Base));
        Assert.Equal(new[] { honey }, hive.honeyItemsReadyForHarvest);
        Beehive.HoneyFrame frame = hive.honeyFrames[1].frames[0];
        Assert.True(frame.currentlyInUse);
        Assert.InRange(frame.honeyProgress, 0.5f, 0.6f);
        Assert.Equal(3, hive.bees.Count);
        Assert.Contains(hive.bees, b => b.goingToPlant);
        Assert.Equal(9, TestPrefab.Field<List<Vector2Int>>(hive, "indexPos").Count); // the 3x3 tiles it boosts

        GameScene.RunUntil(SaveManager.DoSave(SaveManager.SaveType.Main));
        SaveManager.SaveBuildingInfo saved = SaveSystem.Load(Path.Combine(GameScene.SaveFolder, "gamesavefileEn.dat"))
            .saveBuildingInfoDatasList.Find(b => b.tilePos == new Vector2Int(3, 3));
        Assert.Equal(1, saved.special_Lvl);
        Assert.Equal(new[] { honey.Id }, saved.special_itemsWaitingForHarvest);
        Assert.True(saved.special_SavedHoneyFrameData[0].currentlyInUse);
        Assert.Equal(frame.honeyProgress, saved.special_SavedHoneyFrameData[0].progress);
    }
}

/// <summary>Test data shared by the beehive, auto seeder and Fella Creator tests: a small farm and item assets.</summary>
static class SmallFarm
{
    /// <summary>
    /// A farm of 8x8 owned dirt tiles from (0,0) loaded from its save, with the given gold and inventory stacks (seeds
    /// also in the shop), after fill sets the save's other fields.
    /// </summary>
    public static Manager Start(int gold = 0, Action<SaveManager.SaveObject> fill = null, params (Item item, int amount)[] inventory)
    {
        Manager manager = GameScene.StartFarm(save =>
        {
            fill?.Invoke(save);
            foreach (var (item, amount) in inventory)
            {
                SaveManager.allLoadedItemsFromResources.Add(item);
                if (item.forPlanting) save.saveAvailableItemsInShop.Add(item.Id);
                if (amount > 0) save.saveInventoryInfoList.Add(new SaveManager.SaveInventoryInfo { id = item.Id, amount = amount });
            }
            save.saveGoldAmount = gold;
            GameScene.PaintFarm(save, 8);
        });
        return manager;
    }

}

/// <summary>
/// Test data: prefab assets as a scene's asset files hold them. A prefab sits on an inactive shelf, so it runs only once
/// instantiated; each scene part a component references (a GameObject, Transform or engine component) is a child of it.
/// </summary>
static class TestPrefab
{
    /// <summary>The data's building prefab: a new prefab holding a BuildingRef that points back at the data.</summary>
    public static GameObject Building(BuildingData data)
    {
        data.prefabBuildingObject = GameScene.Prefab(data.name);
        data.isObject = true;
        Add<BuildingRef>(data.prefabBuildingObject).dataRef = data;
        return data.prefabBuildingObject;
    }

    public static RectTransform Part(GameObject prefab, string name)
    {
        var part = new GameObject(name);
        part.transform.SetParent(prefab.transform);
        return part.AddComponent<RectTransform>();
    }

    /// <summary>A serialized field the inspector shows (private in code).</summary>
    public static T Field<T>(object component, string name) =>
        (T)component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(component);

    /// <summary>Adds T; its serialized references to scene parts still unset each get a part of their own.</summary>
    public static T Add<T>(GameObject prefab) where T : Component
    {
        T component = prefab.AddComponent<T>();
        for (Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField));
                bool part = ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && ft.Namespace != null);
                if (!serialized || !part || f.GetValue(component) as UnityEngine.Object != null) continue;
                RectTransform rect = Part(prefab, f.Name);
                f.SetValue(component, ft == typeof(GameObject) ? rect.gameObject : typeof(Transform).IsAssignableFrom(ft) ? rect : rect.gameObject.AddComponent(ft));
            }
        return component;
    }
}
