using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Test data for the worker, animal and delivery tests: a farm loaded from a save with the starter worker.
/// </summary>
public static class FarmHands
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    public static object Get(object o, string field) => o.GetType().GetField(field, Any).GetValue(o);

    /// <summary>A drop prefab: an inactive object whose ItemRef names the item.</summary>
    public static GameObject Drop(Item item)
    {
        var ob = new GameObject(item.name);
        ob.SetActive(false);
        ob.AddComponent<ItemRef>().itemRef = item;
        ob.GetComponent<ItemRef>().renderRef = ob.AddComponent<SpriteRenderer>();
        return ob;
    }

    /// <summary>A farm whose save holds the starter worker (at the origin); the scene's market is its storage.</summary>
    public static Manager Farm(Action<SaveManager.SaveObject> fill = null, SaveManager.SaveLittleGuyInfo guy = null)
    {
        Manager m = GameScene.StartFarm(save =>
        {
            save.saveLittleGuysList.Add(guy ?? new SaveManager.SaveLittleGuyInfo { type = GuyType.Starter, guyName = "Pip" });
            fill?.Invoke(save);
        });
        return m;
    }

    public static int Owned(Manager m, Item item) => m.inventory.Find(i => i.itemRef == item)?.amountInStack ?? 0;

    /// <summary>
    /// Gives the worker a river fish to catch (game data): a worker with nothing to do goes fishing in the scene's river,
    /// and is back from it after its catch (a trip of up to about 80 s at fishing level 0, 40 s at level 10).
    /// </summary>
    public static void RiverFish(LittleGuy guy) =>
        guy.catchableFishItemList.Add(new Item { name = "salmon", linkedFishData = new FishData { fishName = "salmon", fellaAreaType = FishingAreaType.River } });
}

public class WorkerTests
{
    // A farm whose save has the items lying on it, so the worker's first choice is to carry them (with nothing to
    // do, the worker goes fishing in the river).
    static Manager FarmWithItems(Item item, int count, SaveManager.SaveLittleGuyInfo guy = null) => FarmHands.Farm(save =>
    {
        SaveManager.allLoadedItemsFromResources.Add(item);
        for (int i = 0; i < count; i++) save.saveCarryItemsList.Add(new SaveManager.SaveCarryItems { id = item.Id, pos = new Vector3(-2, 1, 0) });
    }, guy);

    [Fact]
    public void WorkerCarriesADroppedItemToTheStorage()
    {
        Item egg = GameScene.NewItem("Egg");
        Manager m = FarmWithItems(egg, 1);
        LittleGuy guy = m.littleGuys[0];

        GameScene.RunUntil(() => FarmHands.Owned(m, egg) > 0);

        Assert.Equal(1, FarmHands.Owned(m, egg));
        Assert.Empty(m.itemsToCarry);
        Assert.Equal(5, guy.LevelUpExp);
    }

    [Theory]
    [InlineData(0, 2)]
    [InlineData(3, 3)]
    public void ATripTakesAsManyItemsAsTheWorkerCanCarry(int carryUpgrades, int taken)
    {
        Item egg = GameScene.NewItem("Egg");
        Manager m = FarmWithItems(egg, 4, new SaveManager.SaveLittleGuyInfo { type = GuyType.Starter, lu_CryUpLvl = carryUpgrades });

        GameScene.RunUntil(() => m.itemsToCarry.Count < 4);
        Assert.Equal(4 - taken, m.itemsToCarry.Count);
        GameScene.RunUntil(() => FarmHands.Owned(m, egg) > 0);
        Assert.Equal(taken, FarmHands.Owned(m, egg));
    }

    [Fact]
    public void AWorkerFocusedOnOtherTasksLeavesItemsUntilCarryingIsTicked()
    {
        // With nothing to water, the worker may go fishing in the river (at fishing level 10).
        Item egg = GameScene.NewItem("Egg");
        Manager m = FarmWithItems(egg, 1, new SaveManager.SaveLittleGuyInfo { type = GuyType.Starter, f_W = true, fishingLevel = 10 });
        LittleGuy guy = m.littleGuys[0];
        FarmHands.RiverFish(guy);

        GameScene.Frames(600);
        Assert.Single(m.itemsToCarry);

        m.littleGuySlots[0].slotRef.GetComponent<LittleGuySlotHandler>().focusButtons[0].onClick.Invoke(); // its slot's first focus: carrying
        GameScene.RunUntil(() => FarmHands.Owned(m, egg) > 0, 4000); // once back from the river
        Assert.True(guy.focus_Carry);
        Assert.Empty(m.itemsToCarry);
    }

    [Fact]
    public void AWorkerHeldUnderTheMouseIsPickedUp()
    {
        Manager m = FarmHands.Farm();
        LittleGuy guy = m.littleGuys[0];

        Input.mousePosition = Manager.mainCamera.WorldToScreenPoint(guy.transform.position);
        Input.SetKey(KeyCode.Mouse0, true);
        GameScene.Frames(20);

        Assert.True((bool)FarmHands.Get(m, "guyIsHeld"));
        Assert.Same(guy, FarmHands.Get(m, "currentGuy"));
        Input.SetKey(KeyCode.Mouse0, false);
    }

    // ---- Job 16: upgrades, auto-level, cosmetics, naming ----

    /// <summary>The upgrade menu's carry and speed buttons (its layout: child 1 holds carry at 1 and speed at 2).</summary>
    static (Button carry, Button speed) UpgradeButtons(Manager m)
    {
        Transform part = m.littleGuyUpgradeMenu.GetChild(1);
        return (part.GetChild(1).GetChild(1).GetComponent<Button>(), part.GetChild(2).GetChild(1).GetComponent<Button>());
    }

    [Fact]
    public void UpgradeMenuSpendsEarnedLevelsOnCarryAndSpeed()
    {
        Manager m = FarmHands.Farm(save => save.saveUpgradeLevelupAmount = 2,
            new SaveManager.SaveLittleGuyInfo { type = GuyType.Starter, CurLvl = 3 });
        LittleGuy guy = m.littleGuys[0];

        m.littleGuySlots[0].slotRect.GetChild(1).GetChild(1).GetComponent<Button>().onClick.Invoke(); // the slot's upgrades tab
        var (carry, speed) = UpgradeButtons(m);
        Assert.True(m.littleGuyUpgradeMenu.gameObject.activeSelf);
        carry.onClick.Invoke();
        Assert.Equal(2, guy.LevelUpCarryLevel);
        speed.onClick.Invoke();
        speed.onClick.Invoke();

        Assert.Equal(1, guy.LevelUpSpeedLevel);
        Assert.Equal(3, guy.LevelUpUsedLevels);
    }

    [Fact]
    public void AutoLevelSpendsEachNewLevelBySpeedThenCarryCounts()
    {
        Manager m = FarmHands.Farm(save => { save.saveAutoLevel_Speed = 2; save.saveAutoLevel_Carry = 1; },
            new SaveManager.SaveLittleGuyInfo { type = GuyType.Starter, expVal = 54 + 69 + 86 });
        LittleGuy guy = m.littleGuys[0];
        GameScene.Frames(5);
        Assert.Equal(3, guy.LevelUpCurrentLevel);
        Assert.Equal(0, guy.LevelUpUsedLevels);

        m.littleGuySlots[0].slotRect.GetChild(1).GetChild(1).GetComponent<Button>().onClick.Invoke(); // the slot's upgrades tab
        m.autoLevelToggleButton.onClick.Invoke();
        GameScene.Frames(5);

        Assert.True(guy.autoLevelEnabled);
        Assert.Equal(2, guy.LevelUpSpeedLevel);
        Assert.Equal(1, guy.LevelUpCarryLevel);
        Assert.Equal(3, guy.LevelUpUsedLevels);
    }

    [Fact]
    public void LevelSettingsWrapWithinZeroToNineAndNeverBothZero()
    {
        Manager m = FarmHands.Farm(save => { save.saveAutoLevel_Speed = 1; save.saveAutoLevel_Carry = 0; save.saveUpgradeLevelupAmount = 1; });

        m.ChangeSpeedAutoLevelValue(-1);
        Assert.Equal(0, m.autoLevel_Speed);
        Assert.Equal(1, m.autoLevel_Carry);
        m.ChangeSpeedAutoLevelValue(-1);
        Assert.Equal(9, m.autoLevel_Speed);
        m.ChangeSpeedAutoLevelValue(1);
        Assert.Equal(0, m.autoLevel_Speed);
        m.ChangeLevelupUpgradeAmount(-3);
        Assert.Equal(1, m.levelupUpgradeAddAmount);
    }

    [Fact]
    public void AnUnlockedHatIsWornFromTheInventoryAndTakenOffAgain()
    {
        var hat = new CosmeticData { name = "TopHat", cosmeticName = "TopHat", cosmeticType = Manager.CosmeticType.Hat, idNum = 4 };
        Item hatItem = GameScene.NewItem("TopHatItem");
        hatItem.linkedCosmetic = hat;
        hat.linkedItem = hatItem;
        var cap = new CosmeticData { name = "Cap", cosmeticName = "Cap", cosmeticType = Manager.CosmeticType.Hat, idNum = 5 };
        Item capItem = GameScene.NewItem("CapItem");
        capItem.linkedCosmetic = cap;
        cap.linkedItem = capItem;
        Manager m = FarmHands.Farm(save =>
        {
            SaveManager.allLoadedItemsFromResources.Add(hatItem);
            SaveManager.allLoadedItemsFromResources.Add(capItem);
            save.saveInventoryInfoList.Add(new SaveManager.SaveInventoryInfo { id = hatItem.Id, amount = 2 });
            save.saveInventoryInfoList.Add(new SaveManager.SaveInventoryInfo { id = capItem.Id, amount = 1 });
        });
        LittleGuy guy = m.littleGuys[0];
        m.allCosmeticDatas.Add(hat);

        m.UnlockCosmetic(Manager.CosmeticType.Hat, 4);
        m.UnlockCosmetic(Manager.CosmeticType.Hat, 4);
        Assert.Single(m.unlockedCosmeticDatas);

        m.littleGuySlots[0].slotRect.GetChild(1).GetChild(0).GetComponent<Button>().onClick.Invoke(); // the slot's cosmetics tab
        m.littleGuyCosmetic_MainMenu.Find("overlay").GetChild(0).GetComponent<Button>().onClick.Invoke(); // its hat tab
        var tiles = (System.Collections.IList)FarmHands.Get(m, "allCosmeticTiles");
        Button tile = ((Manager.CosmeticTile)tiles[tiles.Count - 1]).rect.GetComponent<Button>();
        tile.onClick.Invoke();
        Assert.Same(hat, guy.CosmeticHat);
        Assert.Equal(1, FarmHands.Owned(m, hatItem));

        tile.onClick.Invoke();
        Assert.Null(guy.CosmeticHat);
        Assert.Equal(2, FarmHands.Owned(m, hatItem));

        // Wearing the hat again, then picking a cap whose last one was sold while the menu showed it: the hat goes
        // back to the inventory and the worker is left bare.
        m.allCosmeticDatas.Add(cap);
        m.UnlockCosmetic(Manager.CosmeticType.Hat, 5);
        tile.onClick.Invoke();
        Button capTile = ((Manager.CosmeticTile)tiles[tiles.Count - 1]).rect.GetComponent<Button>();
        m.inventory.Find(i => i.itemRef == capItem).hold.button.onClick.Invoke(); // sold
        capTile.onClick.Invoke();
        Assert.Null(guy.CosmeticHat);
        Assert.Equal(2, FarmHands.Owned(m, hatItem));
    }

    [Fact]
    public void TypingAWorkersNameHoldsTheHotkeysAndNamesTheWorker()
    {
        Manager m = FarmHands.Farm();
        LittleGuy guy = m.littleGuys[0];
        KeyCode buildKey = SaveManager.instance.key_buildingMode.keycode;

        m.SelectLittleGuyNameInput();
        Input.SetKey(buildKey, true);
        GameScene.Frames(2);
        Input.SetKey(buildKey, false);
        Assert.False(m.buildMode);
        guy.nameTextRef.text = "Sprout";
        guy.SetName();
        m.EndLittleGuyNameInput();
        Input.SetKey(buildKey, true);
        GameScene.Frames(2);
        Input.SetKey(buildKey, false);

        Assert.True(m.buildMode);
        Assert.Equal("Sprout", guy.playerSetName);
    }
}
