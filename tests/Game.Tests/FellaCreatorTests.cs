/*
 * Tests for the Fella Creator (PersonCreator), the building that turns delivered resources and
 * gears into a new worker. Fella builds a worker-type requirement and can first mark its resource
 * as unlocked. PlaceCreator sets up the prefab's parts and places it through
 * Manager.CreateBuilding. The tests call LockIn, AddMaterial and SelectNextGuy. They check the
 * manager's item requests, its worker lists and production count, dropped items, and the claw's
 * hold on the new worker.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FellaCreatorTests
{
    /// <summary>A worker type asset: built from the resource (unlocked when asked) and gears, in the given seconds.</summary>
    static LittleGuyRequirements Fella(Manager manager, GuyType type, Item resource, int amount, bool unlocked = true) 
    {
        // Only resources passed to CheckItemForUnlocked make their worker type selectable. The
        // cycling test passes unlocked: false for wood so that wood is skipped.
        if (unlocked) manager.CheckItemForUnlocked(resource);
        // Every type needs two gears and takes one second to produce.
        return new LittleGuyRequirements { littleGuyType = type, itemTypeRequired = resource, resourceQuantityRequired = amount, gearAmountRequired = 2, timeToProduce = 1f };
    }

    /// <summary>
    /// The Fella Creator prefab as the scene's asset holds it (claw, requirement bubbles, lock-in button and UI), building
    /// the given worker types from gears; its worker prefab is the farm's worker, as the load makes workers. Placed on
    /// (3,3) through Manager.CreateBuilding as the build tool does.
    /// </summary>
    static PersonCreator PlaceCreator(Manager manager, Item gear, params LittleGuyRequirements[] types)
    {
        GameObject prefab = TestPrefab.Building(manager.personCreator);
        PersonCreator creator = TestPrefab.Add<PersonCreator>(prefab);
        // myRef is the building the manager's item requests point back to.
        creator.myRef = prefab.GetComponent<BuildingRef>();
        creator.allTypesOfGuys = new List<LittleGuyRequirements>(types);
        creator.gearItemRef = gear;
        // The four requirement stacks start empty. Delivered materials are counted into them.
        creator.leftSideRequirement = new Manager.InventoryItem();
        creator.rightSideRequirement = new Manager.InventoryItem();
        creator.eject_LeftSideRequirement = new Manager.InventoryItem();
        creator.eject_RightSideRequirement = new Manager.InventoryItem();
        creator.carryTranslate = TestPrefab.Part(prefab, "carry").gameObject.AddComponent<Translator>();
        creator.speedTranslate = TestPrefab.Part(prefab, "speed").gameObject.AddComponent<Translator>();
        creator.errorTranslator = TestPrefab.Part(prefab, "error").gameObject.AddComponent<Translator>();
        creator.lockInButton.gameObject.AddComponent<ButtonHover>();
        TestPrefab.Part(creator.mousePopupTutorial, "pointer");
        // New workers are copies of the farm's first worker.
        creator.littleGuyPrefab = manager.littleGuys[0].gameObject;
        GameObject placed = manager.CreateBuilding(manager.GetFarmTileAt(3, 3), manager.personCreator);
        // Two frames let the placed creator start before the test uses it.
        GameScene.Frames(2);
        return placed.GetComponent<PersonCreator>();
    }

    static List<LittleGuy.ItemHeld> Held(Item item, int count)
    {
        var list = new List<LittleGuy.ItemHeld>();
        // Each ItemHeld is one unit, so count items stand for a delivery of that many.
        for (int i = 0; i < count; i++) list.Add(new LittleGuy.ItemHeld { item = item });
        return list;
    }

    [Fact]
    public void LockedInCreatorBuildsANewWorkerFromTheDeliveredMaterials()
    {
        Manager manager = SmallFarm.Start();
        Item gear = GameScene.NewItem("gear"), wheat = GameScene.NewItem("wheat");
        PersonCreator creator = PlaceCreator(manager, gear, Fella(manager, GuyType.Wheat, wheat, 5));
        Assert.Contains(creator, manager.allPersonCreators);

        creator.LockIn();
        // With one worker on the farm, locking in requests the base 5 wheat and 2 gears, both tied
        // to this creator.
        Assert.Contains(manager.itemsRequested, r => r.itemRef == wheat && r.amountRequested == 5 && r.buildingWhoRequested == creator.myRef);
        Assert.Contains(manager.itemsRequested, r => r.itemRef == gear && r.amountRequested == 2 && r.buildingWhoRequested == creator.myRef);

        creator.AddMaterial(Held(wheat, 5));
        creator.AddMaterial(Held(gear, 2));
        GameScene.Frames(2);
        // A full delivery of both materials starts production within two frames.
        Assert.True(creator.producingLittleGuy);

        GameScene.RunUntil(() => creator.guyCreated, 200);
        Assert.Equal(2, manager.littleGuys.Count);
        LittleGuy fella = manager.littleGuys[1];
        Assert.Equal(GuyType.Wheat, fella.type);
        Assert.Contains(manager.littleGuySlots, s => s.guyRef == fella);
        Assert.Same(creator.clawHead, fella.transform.parent);
        // The new worker is registered with the manager, is held by the claw head and cannot think
        // yet.
        Assert.True(fella.pauseAbilityToThink);

        // The claw swings the new worker out and lets go of it 2 s after it stops.
        GameScene.RunUntil(() => !creator.producingLittleGuy, 400);
        Assert.NotSame(creator.clawHead, fella.transform.parent);
        Assert.False(fella.pauseAbilityToThink);
        // Once released, the worker thinks again, the creator unlocks and the production count
        // goes back to 0.
        Assert.False(creator.lockedIn);
        Assert.Equal(0, manager.currentGuysInProduction);
    }

    [Theory]
    [InlineData(1, 5)]
    [InlineData(3, 11)]
    public void ResourceCostGrowsWithTheWorkersOnTheFarm(int workers, int requested)
    {
        Manager manager = SmallFarm.Start(fill: save =>
        {
            for (int i = 0; i < workers; i++) save.saveLittleGuysList.Add(new SaveManager.SaveLittleGuyInfo { type = GuyType.Starter, guyName = "Pip" + i });
        });
        Assert.Equal(workers, manager.littleGuys.Count);
        Item gear = GameScene.NewItem("gear"), wheat = GameScene.NewItem("wheat");
        PersonCreator creator = PlaceCreator(manager, gear, Fella(manager, GuyType.Wheat, wheat, 5));

        creator.LockIn();

        Assert.Contains(manager.itemsRequested, r => r.itemRef == wheat && r.amountRequested == requested);
        // The gear request stays at 2 whatever the number of workers.
        Assert.Contains(manager.itemsRequested, r => r.itemRef == gear && r.amountRequested == 2);
    }

    [Fact]
    public void UnlockingDropsWhatWasDeliveredAndAStrayItemBouncesOut()
    {
        Manager manager = SmallFarm.Start();
        Item gear = GameScene.NewItem("gear"), wheat = GameScene.NewItem("wheat"), potato = GameScene.NewItem("potato");
        PersonCreator creator = PlaceCreator(manager, gear, Fella(manager, GuyType.Wheat, wheat, 5));
        creator.LockIn();

        creator.AddMaterial(Held(wheat, 3));
        creator.AddMaterial(Held(gear, 1));
        creator.AddMaterial(Held(potato, 1));
        GameScene.Frames(2);
        // Potato is not a requirement, so it is dropped as soon as it is delivered.
        Assert.Equal(1, GameScene.Dropped(potato));
        // The right-side stack counts the 3 wheat delivered so far. That is short of 5, so nothing
        // is produced.
        Assert.Equal(3, creator.rightSideRequirement.amountInStack);
        Assert.False(creator.producingLittleGuy);

        // A second LockIn unlocks the creator. The partial delivery is dropped, and the wheat
        // request is withdrawn.
        creator.LockIn();
        GameScene.Frames(2);
        Assert.False(creator.lockedIn);
        Assert.Equal(3, GameScene.Dropped(wheat));
        Assert.Equal(1, GameScene.Dropped(gear));
        Assert.Equal(0, manager.currentGuysInProduction);
        Assert.DoesNotContain(manager.itemsRequested, r => r.itemRef == wheat);
        Assert.Single(manager.littleGuys);
    }

    [Fact]
    public void NextWorkerTypeCyclesThroughTheUnlockedOnes()
    {
        Manager manager = SmallFarm.Start();
        Item gear = GameScene.NewItem("gear");
        LittleGuyRequirements wheat = Fella(manager, GuyType.Wheat, GameScene.NewItem("wheat"), 5);
        LittleGuyRequirements wood = Fella(manager, GuyType.Wood, GameScene.NewItem("wood"), 5, unlocked: false);
        LittleGuyRequirements kale = Fella(manager, GuyType.Kale, GameScene.NewItem("kale"), 5);
        PersonCreator creator = PlaceCreator(manager, gear, wheat, wood, kale);
        Assert.Same(wheat, creator.currentGuyType);

        creator.SelectNextGuy(1);
        // Wood's resource was never unlocked, so the step goes from wheat straight to kale.
        Assert.Same(kale, creator.currentGuyType);
        creator.SelectNextGuy(1);
        Assert.Same(wheat, creator.currentGuyType);
        creator.SelectNextGuy(-1);
        Assert.Same(kale, creator.currentGuyType);

        creator.LockIn();
        creator.SelectNextGuy(1);
        // While locked in, SelectNextGuy does not change the chosen type.
        Assert.Same(kale, creator.currentGuyType);
        Assert.Same(kale, creator.SelectedGuyType);
    }
}
