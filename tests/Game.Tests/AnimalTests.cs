using Pathfinding;
using UnityEngine;
using Xunit;

public class AnimalTests
{
    /// <summary>
    /// An animal kind (AnimalData) with a baby and an adult stage, making the given item every produceTime seconds,
    /// and its prefab as an asset (an active object on an inactive shelf): Animal, Seeker, collider and shadow.
    /// </summary>
    public static AnimalData Kind(Item product, float produceTime = 1f, int mealsToGrow = 2)
    {
        var data = new AnimalData { name = "a_Chicken", produceTime = produceTime, foodChunksToFullGrown = mealsToGrow };
        data.growthStages_0 = new[] { new RuntimeAnimatorController(), new RuntimeAnimatorController() };
        data.itemToProduce = new[] { FarmHands.Drop(product) };
        var prefab = GameScene.Prefab("Chicken");
        var animal = prefab.AddComponent<Animal>();
        animal.data = data;
        animal.anim = prefab.AddComponent<Animator>();
        animal.spriteRenderer = prefab.AddComponent<SpriteRenderer>();
        animal.shadowObject = new GameObject("Shadow").transform;
        animal.shadowObject.SetParent(prefab.transform);
        prefab.AddComponent<Seeker>();
        prefab.AddComponent<CircleCollider2D>();
        data.prefabAnimal = prefab;
        return data;
    }

    /// <summary>
    /// A farm of 3 x 3 dirt tiles from (0, 0) whose save holds the given animals, of one kind making the given item
    /// (the scene's SaveManager lists the kind; its tile list's first entries are the dirt tiles).
    /// </summary>
    static Manager Farm(Item product, params SaveManager.SaveAnimalInfo[] animals) => Farm(product, 1f, animals);

    static Manager Farm(Item product, float produceTime, params SaveManager.SaveAnimalInfo[] animals) => Farm(() => Kind(product, produceTime), animals);

    static Manager Farm(System.Func<AnimalData> kind, params SaveManager.SaveAnimalInfo[] animals) => FarmHands.Farm(save =>
    {
        SaveManager.instance.allAnimals.Add(kind());
        save.saveAnimalInfos.AddRange(animals);
        GameScene.PaintFarm(save, 3);
    });

    /// <summary>The items of the kind laid: on the ground, carried by the worker, or in the market's stock.</summary>
    static int Laid(Manager m, Item product) => GameScene.Dropped(product) + FarmHands.Owned(m, product);

    static SaveManager.SaveAnimalInfo Saved(string name, float growth, float hunger, float x = 1.5f) =>
        new SaveManager.SaveAnimalInfo { animalName = name, id = 0, pos = new Vector3(x, 1.5f, 0), growth = growth, hunger = hunger };

    [Fact]
    public void AHungryChickEatsTheBugsThatSpawnOnTheDirtGrowsUpAndLays()
    {
        Item egg = GameScene.NewItem("Egg");
        Manager m = Farm(() =>
        {
            AnimalData chicken = Kind(egg);
            // three stages, chick, young hen and hen: a half-grown chick starts at the middle one and grows into the last
            chicken.growthStages_0 = new[] { new RuntimeAnimatorController(), new RuntimeAnimatorController(), new RuntimeAnimatorController() };
            return chicken;
        }, Saved("Henny", 0.5f, 1f));
        Animal hen = m.animalSlots[0].animalRef;
        Assert.Equal("Henny", hen.playerSetName);
        Assert.False(hen.isAdult);
        GameScene.Frames(1);
        Assert.Same(hen.data.growthStages_0[1], hen.anim.runtimeAnimatorController);
        hen.HungerBar = 0f; // gone hungry: the bar drains from full in 160 s

        GameScene.RunUntil(() => hen.isAdult);
        Assert.Equal(1f, hen.Growth);
        Assert.True(hen.HungerBar > 0.9f);
        Assert.NotEmpty(m.spawnedBugs);

        GameScene.RunUntil(() => Laid(m, egg) > 0, 200);
    }

    [Fact]
    public void FoodRequestsClaimABugsPortionsAndPastureAnimalsGetNone()
    {
        Manager m = FarmHands.Farm();
        var bug = new GameObject("bug").AddComponent<Food>();
        bug.baseFoodValue = 2;
        m.spawnedBugs.Add(new Manager.AnimalBug { obj = bug.gameObject, foodRef = bug });

        Assert.False(m.RequestAnimalFood(true, out Manager.AnimalBug none));
        Assert.Null(none);
        Assert.True(m.RequestAnimalFood(false, out Manager.AnimalBug first));
        Assert.True(m.RequestAnimalFood(false, out Manager.AnimalBug second));
        Assert.False(m.RequestAnimalFood(false, out Manager.AnimalBug third));
        Assert.Same(bug, first.foodRef);
        Assert.Same(first, second);
        Assert.Null(third);
        Assert.Equal(2, bug.assignedAmount);
    }

    /// <summary>Drags the pointer with the left button held from one tile to another and lets go.</summary>
    static void Drag(int x0, int y0, int x1, int y1)
    {
        GameScene.Point(x0, y0);
        Input.SetKey(KeyCode.Mouse0, true);
        GameScene.Frames(2);
        GameScene.Point(x1, y1);
        Input.SetKey(KeyCode.Mouse0, false);
        GameScene.Frames(3);
    }

    [Fact]
    public void DraggingMarksOutAPastureAndAnOverlappingDragIsRefused()
    {
        Manager m = FarmHands.Farm();
        m.EnableSubAreaDrag();
        m.EnablePastureDrawer();

        Drag(0, 0, 3, 3);
        Pasture pasture = Assert.Single(m.pastures);
        Assert.Equal(new Bounds(new Vector3(2, 2, 0), new Vector3(4, 4, 0)), pasture.pastureBounds);
        Assert.Equal(2, pasture.idealAnimalAmount);

        Drag(5, 2, 2, 6);
        Assert.Single(m.pastures);
        Drag(4, 0, 7, 7);
        Assert.Equal(2, m.pastures.Count);
        Assert.Equal(5, m.pastures[1].idealAnimalAmount); // 3 x 7 cells, one animal per 4

        Drag(-1, -1, 3, 4); // around the first pasture, with none of its corners in it
        Assert.Equal(2, m.pastures.Count);
    }

    /// <summary>Lets go of the held animal (as the left button's release does) with the pointer at the point.</summary>
    static void LetGo(Manager m, Animal animal, float x, float y)
    {
        animal.Pickup();
        m.heldAnimal = animal;
        GameScene.PointAt(new Vector2(x, y));
        Input.SetKey(KeyCode.Mouse0, true);
        GameScene.Frames(1);
        Input.SetKey(KeyCode.Mouse0, false);
        GameScene.Frames(3);
    }

    [Fact]
    public void AnAnimalLetGoInsideAPastureJoinsItAndLeavesItWhenLetGoOutside()
    {
        Manager m = Farm(GameScene.NewItem("Egg"), Saved("Henny", 0.5f, 1f));
        Animal hen = m.animalSlots[0].animalRef;
        m.EnableSubAreaDrag();
        m.EnablePastureDrawer();
        Drag(0, 0, 2, 2);
        m.EnableSubAreaDrag();
        Pasture pasture = Assert.Single(m.pastures);

        LetGo(m, hen, 1.5f, 1.5f);
        Assert.Null(m.heldAnimal);
        Assert.False(hen.held);
        Assert.True(hen.hasPasture);
        Assert.Same(pasture, hen.pastureRef);
        Assert.Contains(hen.transform, pasture.currentAnimals);

        LetGo(m, hen, 7.5f, 7.5f);
        Assert.False(hen.hasPasture);
        Assert.Empty(pasture.currentAnimals);
    }

    [Fact]
    public void NewbornsAreNamedOneAtATimeAndGetTheirSlots()
    {
        Manager m = FarmHands.Farm(save => SaveManager.instance.allAnimals.Add(Kind(GameScene.NewItem("Egg"))));
        GameObject prefab = SaveManager.instance.allAnimals[0].prefabAnimal;
        Animal first = UnityEngine.Object.Instantiate(prefab).GetComponent<Animal>();
        Animal second = UnityEngine.Object.Instantiate(prefab).GetComponent<Animal>();

        m.RequestAnimalNamePopup(first);
        GameScene.Frames(30);
        Assert.True(m.animalNameMenuMain.gameObject.activeSelf);
        m.RequestAnimalNamePopup(second);
        Assert.True(m.animalNeeded);
        m.ChangeAnimalName("Nugget");
        m.SubmitAnimalName("Nugget");
        Assert.True(m.animalNeeded);
        m.ChangeAnimalName("Biscuit");
        m.SubmitAnimalName("Biscuit");

        Assert.False(m.animalNeeded);
        Assert.Equal(2, m.animalSlots.Count);
        Assert.Equal("Nugget", first.playerSetName);
        Assert.Equal("Biscuit", second.playerSetName);
        Assert.Same(second, m.animalSlots[1].animalRef);
    }

    [Fact]
    public void ACoopTakesAnimalsUpToItsSlots()
    {
        Manager m = Farm(GameScene.NewItem("Egg"), Saved("Henny", 0.5f, 1f), Saved("Penny", 0.5f, 1f));
        var coop = new GameObject("coop").AddComponent<AnimalHome>();
        coop.coop = true;
        coop.animalSlots = 1;

        coop.InteractWithHome(m.animalSlots[0].animalRef);
        coop.InteractWithHome(m.animalSlots[1].animalRef);

        Assert.Same(coop, m.animalSlots[0].animalRef.homeRef);
        Assert.Null(m.animalSlots[1].animalRef.homeRef);
    }

    [Fact]
    public void AStarvingHenLaysMoreSlowlyThanAFedOne()
    {
        Item egg = GameScene.NewItem("Egg");
        Manager m = Farm(egg, 3f, Saved("Fed", 1f, 1f, 0.5f), Saved("Starved", 1f, 1f, 2.5f));
        Animal fed = m.animalSlots[0].animalRef, starved = m.animalSlots[1].animalRef;
        GameScene.Frames(1);
        // grown hens: the stage is set on their next meal, as after a load
        fed.CheckGrowth();
        starved.CheckGrowth();
        starved.HungerBar = 0f;

        GameScene.RunUntil(() => Laid(m, egg) > 0, 400);
        Assert.Equal(1, Laid(m, egg));
        // The fed hen laid it: its count started again, while the starved one's still runs.
        Assert.True((float)FarmHands.Get(fed, "proTimer") < (float)FarmHands.Get(starved, "proTimer"));
        GameScene.RunUntil(() => Laid(m, egg) > 1, 40);
    }

    [Fact]
    public void AWorkerShearsASheepWhenItsWoolIsReady()
    {
        Item wool = GameScene.NewItem("Wool");
        Manager m = Farm(() =>
        {
            AnimalData sheep = Kind(wool);
            sheep.produceOnHarvest = true; // its product is harvested, not laid
            sheep.itemsOnHarvest = sheep.itemToProduce;
            return sheep;
        }, Saved("Woolly", 1f, 1f));
        Animal woolly = m.animalSlots[0].animalRef;
        FarmHands.RiverFish(m.littleGuys[0]); // with no wool ready yet, the worker may go fishing in the river first
        GameScene.Frames(1);
        woolly.CheckGrowth(); // grown: the stage is set on its next meal, as after a load

        GameScene.RunUntil(() => GameScene.Dropped(wool) > 0, 6000);
        Assert.False(woolly.readyToHarvest);
    }
}
