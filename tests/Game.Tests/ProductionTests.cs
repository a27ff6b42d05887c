using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Jobs 9-11: the production buildings, the compost heap and the tree tap.</summary>
public class ProductionTests
{
    // ---- test data: the items, recipes and building prefabs the game's assets would hold ----

    /// <summary>
    /// A farm with the scene content its producers read and the start's scene doesn't give: an autosave every 300 s (the scene's interval is blank, so it saves every frame). The
    /// producers' static recipe catalogues are emptied, as on a first start (they outlive a scene and hold the last
    /// test's items).
    /// </summary>
    static Manager Farm()
    {
        Manager manager = GameScene.StartFarm();
        CookingPot.allItemsWithRecipesOfThisType = null;
        Oven.allItemsWithRecipesOfThisType = null;
        JuiceBarrel.allItemsWithRecipesOfThisType = null;
        FermentationRock.allItemsWithRecipesOfThisType = null;
        Windmill.allItemsWithRecipesOfThisType = null;
        UsefulBarrel.allItemsWithRecipesOfThisType = null;
        return manager;
    }

    /// <summary>An item asset, known to the game as Resources "Items" are, and unlocked when asked.</summary>
    static Item NewItem(Manager manager, string id, bool unlocked = false)
    {
        Item item = GameScene.NewItem(id);
        SaveManager.allLoadedItemsFromResources.Add(item);
        if (unlocked) manager.CheckItemForUnlocked(item);
        return item;
    }

    /// <summary>An item made in the given building from the given ingredients.</summary>
    static Item Recipe(Manager manager, string id, BuildingData building, float time, Item main, params Item[] extras)
    {
        Item output = NewItem(manager, id);
        output.recipes.Add(new Item.CraftingRecipe { requiredItem = main, buildingUsedToCraft = building, productionTime = time, requiredItems_Additional = new List<Item>(extras) });
        return output;
    }

    /// <summary>A prefab (not in the scene) that drops as the given item: an ItemRef and its sprite.</summary>
    static GameObject ItemPrefab(Item item)
    {
        var go = new GameObject(item.name);
        go.SetActive(false);
        ItemRef itemRef = go.AddComponent<ItemRef>();
        itemRef.itemRef = item;
        itemRef.obRef = go;
        itemRef.transRef = go.transform;
        itemRef.renderRef = go.AddComponent<SpriteRenderer>();
        return go;
    }

    /// <summary>
    /// The building's prefab, kept on an inactive shelf as a prefab asset is: a BuildingRef and the kind, whose art and
    /// UI parts are the scene's blank placeholders (the prefab's own object is written, so it is no placeholder: it
    /// holds only these two); setup fills the prefab's own data. It is then placed on the given tile through
    /// Manager.CreateBuilding, as the build tool places it, and started.
    /// </summary>
    static T Place<T>(Manager manager, BuildingData data, Action<T> setup = null, Manager.FarmTileData tile = null) where T : MonoBehaviour
    {
        Prefab(data, setup);
        GameObject placed = manager.CreateBuilding(tile ?? new Manager.FarmTileData { tilePos = new Vector2Int(3, 3) }, data);
        GameScene.Frames(2);
        return placed.GetComponent<T>();
    }

    /// <summary>The building's prefab on its shelf, as Place describes it, set as the data's prefab.</summary>
    static void Prefab<T>(BuildingData data, Action<T> setup = null) where T : MonoBehaviour
    {
        var shelf = new GameObject("prefabs");
        shelf.SetActive(false);
        BuildingRef prefab = GameScene.SceneObject<BuildingRef>();
        prefab.transform.SetParent(shelf.transform);
        prefab.dataRef = data;
        T part = prefab.GetComponent<T>(); // a part of the prefab as its file holds it, filled with blank placeholders
        // The hover panel's CurrentlyProducing is looked up on the hover object in Awake.
        typeof(T).GetField("hoverProducingTracker")?.SetValue(part, null);
        // The menus and the hover panel start hidden.
        foreach (string menu in new[] { "recipeSelectUI", "hoverUI", "canvasToEnable" })
            if (typeof(T).GetField(menu)?.GetValue(part) is UnityEngine.Object ui) (ui as GameObject ?? ((Component)ui).gameObject).SetActive(false);
        typeof(UnityEngine.Object).GetField("placeholder", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(prefab.gameObject, false);
        setup?.Invoke(part);
        data.prefabBuildingObject = prefab.gameObject;
    }

    static List<LittleGuy.ItemHeld> Held(params Item[] items) => new List<Item>(items).ConvertAll(i => new LittleGuy.ItemHeld { item = i });


    /// <summary>The building's entry in the workers' harvest list, once it is ready to harvest.</summary>
    static Manager.HarvestableObject Offer(Manager manager, Component building) =>
        manager.brain_HarvestableObjects.Find(h => h.objectRef == building.gameObject && h.availableForHarvest);

    /// <summary>What a worker's Interact task does with a harvestable building (LittleGuy.CompleteTask).</summary>
    static void WorkerHarvests(Manager.HarvestableObject offer)
    {
        if (offer.scriptToAccess is TreeTapController tap) tap.HarvestTap();
        else ((dynamic)offer.scriptToAccess).Harvest();
    }

    // ---- Job 9: production buildings ----

    static BuildingData DataOf(Manager manager, Type kind) => kind == typeof(CookingPot) ? manager.cookingPot
        : kind == typeof(Oven) ? manager.oven : kind == typeof(JuiceBarrel) ? manager.juiceBarrel
        : kind == typeof(Windmill) ? manager.windmill : manager.fermentationRock;

    static dynamic PlaceKind(Manager manager, Type kind) => kind == typeof(CookingPot) ? Place<CookingPot>(manager, manager.cookingPot)
        : kind == typeof(Oven) ? Place<Oven>(manager, manager.oven) : kind == typeof(JuiceBarrel) ? Place<JuiceBarrel>(manager, manager.juiceBarrel)
        : kind == typeof(Windmill) ? Place<Windmill>(manager, manager.windmill) : Place<FermentationRock>(manager, manager.fermentationRock);

    /// <summary>
    /// The shared cycle: the player opens the building and starts its selected recipe, the ingredient is requested, a
    /// worker delivers it (LittleGuy.AddMaterials hands it to AddedTheItemToTheBuilding), the timer fills the
    /// building, which offers itself to the workers, and a worker's Interact task harvests the product.
    /// </summary>
    [Theory]
    [InlineData(typeof(CookingPot))]
    [InlineData(typeof(Oven))]
    [InlineData(typeof(JuiceBarrel))]
    [InlineData(typeof(FermentationRock))]
    public void ProducerMakesTheChosenRecipeFromTheDeliveredIngredient(Type kind)
    {
        Manager manager = Farm();
        Item input = NewItem(manager, "input", unlocked: true);
        Item output = Recipe(manager, "output", DataOf(manager, kind), 1f, input);
        dynamic building = PlaceKind(manager, kind);

        building.EnableUI();
        Assert.True(building.recipeSelectUI.activeSelf);
        building.StartProductionOfItemViaButton();
        Assert.False(building.recipeSelectUI.activeSelf);
        Assert.Contains(manager.itemsRequested, r => r.itemRef == input && r.buildingWhoRequested == building.myRef);

        building.AddedTheItemToTheBuilding(Held(input));
        GameScene.RunUntil(() => Offer(manager, building) != null, 100);
        Assert.Equal(0, GameScene.Dropped(output));

        WorkerHarvests(Offer(manager, building));
        Assert.Equal(1, GameScene.Dropped(output));
        Assert.False(building.Filled);
    }

    /// <summary>The recipe picker (RecipeGridSelector) lists only recipes whose every ingredient is unlocked, a click on a
    /// button selects that recipe, and an unlock while it is open adds the new recipe.</summary>
    [Fact]
    public void RecipeGridListsUnlockedRecipesAndAClickSelectsOne()
    {
        Manager manager = Farm();
        Item flour = NewItem(manager, "flour", unlocked: true), berry = NewItem(manager, "berry", unlocked: true), sugar = NewItem(manager, "sugar");
        Recipe(manager, "bread", manager.cookingPot, 1f, flour);
        Item pie = Recipe(manager, "pie", manager.cookingPot, 1f, berry);
        Recipe(manager, "cake", manager.cookingPot, 1f, flour, sugar);
        CookingPot pot = Place<CookingPot>(manager, manager.cookingPot);
        RecipeGridSelector grid = RecipeGridSelector.instance;
        int Shown() { int n = 0; foreach (Transform b in grid.parentRecipeHolderGrid) if (b.gameObject.activeSelf) n++; return n; }

        pot.EnableUI();
        pot.OpenUpRecipeSelectGrid();
        Assert.Equal(2, Shown());
        grid.parentRecipeHolderGrid.GetChild(1).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal(pie, pot.recipe.itemHoldingRecipe);

        GameScene.Frames(1);
        manager.CheckItemForUnlocked(sugar);
        Assert.Equal(3, Shown());

        pot.StartProductionOfItemViaButton();
        Assert.Contains(manager.itemsRequested, r => r.itemRef == berry && r.buildingWhoRequested == pot.myRef);
    }

    /// <summary>A recipe with an extra ingredient requests both; the timer starts only when both have come, and an item
    /// that was not asked for is put back on the ground.</summary>
    [Theory]
    [InlineData(typeof(CookingPot))]
    [InlineData(typeof(Oven))]
    [InlineData(typeof(JuiceBarrel))]
    [InlineData(typeof(FermentationRock))]
    public void ProducerStartsOnlyWhenEveryRequestedIngredientHasCome(Type kind)
    {
        Manager manager = Farm();
        Item tomato = NewItem(manager, "tomato", unlocked: true), onion = NewItem(manager, "onion", unlocked: true), carrot = NewItem(manager, "carrot");
        Recipe(manager, "stew", DataOf(manager, kind), 1f, tomato, onion);
        dynamic building = PlaceKind(manager, kind);
        building.EnableUI();
        building.StartProductionOfItemViaButton();
        Assert.Equal(2, manager.itemsRequested.FindAll(r => r.buildingWhoRequested == building.myRef && (r.itemRef == tomato || r.itemRef == onion)).Count);

        building.AddedTheItemToTheBuilding(Held(tomato));
        building.AddedTheItemToTheBuilding(Held(carrot));
        GameScene.Frames(60);
        Assert.False(building.supplied);
        Assert.Equal(0f, (float)building.timer);
        Assert.Equal(1, GameScene.Dropped(carrot));

        building.AddedTheItemToTheBuilding(Held(onion));
        Assert.True(building.supplied);
        Assert.True(building.myRef.isProducing);
    }

    /// <summary>A delivery that brings the last requested ingredient together with an item that was not asked for puts
    /// that item back on the ground and still starts the timer.</summary>
    [Theory]
    [InlineData(typeof(CookingPot))]
    [InlineData(typeof(Oven))]
    [InlineData(typeof(JuiceBarrel))]
    [InlineData(typeof(FermentationRock))]
    [InlineData(typeof(Windmill))]
    public void ProducerStartsWhenTheLastIngredientComesWithAnUnrequestedItem(Type kind)
    {
        Manager manager = Farm();
        Item tomato = NewItem(manager, "tomato", unlocked: true), carrot = NewItem(manager, "carrot");
        Recipe(manager, "soup", DataOf(manager, kind), 1f, tomato);
        dynamic building = PlaceKind(manager, kind);
        building.EnableUI();
        building.StartProductionOfItemViaButton();

        building.AddedTheItemToTheBuilding(Held(tomato, carrot));
        Assert.Equal(1, GameScene.Dropped(carrot));
        Assert.True(building.supplied);
        GameScene.Frames(5);
        Assert.True((float)building.timer > 0f);
    }

    /// <summary>A building saved while producing a recipe the game no longer has is loaded with its order rebuilt from
    /// the saved product, and asks for the ingredient again.</summary>
    [Theory]
    [InlineData(typeof(CookingPot), SpecialBuildingType.CookingPot)]
    [InlineData(typeof(Oven), SpecialBuildingType.Oven)]
    [InlineData(typeof(JuiceBarrel), SpecialBuildingType.Keg)]
    public void ProducerSavedWithAnUnknownRecipeAsksForItsIngredientAfterTheLoad(Type kind, SpecialBuildingType type)
    {
        Item tomato = GameScene.NewItem("tomato"), soup = GameScene.NewItem("soup");
        Manager manager = SmallFarm.Start(fill: save =>
        {
            // The catalogues emptied before the load reads them, as Farm empties them after its load.
            CookingPot.allItemsWithRecipesOfThisType = null;
            Oven.allItemsWithRecipesOfThisType = null;
            JuiceBarrel.allItemsWithRecipesOfThisType = null;
            BuildingData data = DataOf(Manager.instance, kind);
            data.specialBuildingType = type;
            typeof(ProductionTests).GetMethod(nameof(Prefab), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(kind).Invoke(null, new object[] { data, null });
            SaveManager.allLoadedBuildingsFromResources.Add(data);
            SaveManager.allLoadedItemsFromResources.AddRange(new[] { tomato, soup });
            soup.recipes.Add(new Item.CraftingRecipe { requiredItem = tomato, buildingUsedToCraft = data, productionTime = 1f });
            save.saveAllUnlockedItemsList.Add(tomato.Id);
            save.saveBuildingInfoDatasList.Add(new SaveManager.SaveBuildingInfo
            {
                tilePos = new Vector2Int(3, 3), b_Name = data.name, specialBuildingType = type, internalItemID = soup.Id,
                special_KegLockedForProduction = true, special_lockedItemHoldingRecipe = "stew", special_producingItemHoldingRecipe = "stew",
            });
        });
        GameScene.Frames(5);

        Assert.Contains(manager.itemsRequested, r => r.itemRef == tomato && r.buildingWhoRequested.dataRef == DataOf(manager, kind));
    }

    /// <summary>The count wraps within 1..99; a batch of two asks for the ingredient again after the first harvest and
    /// stops after the second.</summary>
    [Theory]
    [InlineData(typeof(CookingPot))]
    [InlineData(typeof(Oven))]
    [InlineData(typeof(JuiceBarrel))]
    [InlineData(typeof(FermentationRock))]
    public void ProducerMakesTheSetCountThenStops(Type kind)
    {
        Manager manager = Farm();
        Item input = NewItem(manager, "input", unlocked: true);
        Item output = Recipe(manager, "output", DataOf(manager, kind), 1f, input);
        dynamic building = PlaceKind(manager, kind);
        building.EnableUI();
        building.changeProduceAmount(-1);
        Assert.Equal(99, (int)building.playerSetItemProductionCount);
        building.changeProduceAmount(1);
        building.changeProduceAmount(1);
        Assert.Equal(2, (int)building.playerSetItemProductionCount);
        building.StartProductionOfItemViaButton();

        for (int dish = 1; dish <= 2; dish++)
        {
            Assert.Contains(manager.itemsRequested, r => r.itemRef == input && r.buildingWhoRequested == building.myRef);
            manager.itemsRequested.Clear(); // a worker has taken the request
            building.AddedTheItemToTheBuilding(Held(input));
            GameScene.RunUntil(() => Offer(manager, building) != null, 100);
            WorkerHarvests(Offer(manager, building));
            Assert.Equal(dish, GameScene.Dropped(output));
        }
        Assert.DoesNotContain(manager.itemsRequested, r => r.buildingWhoRequested == building.myRef);
        Assert.False(building.producing);
    }

    /// <summary>Start on the leading pot of a multi-selection copies its recipe and count to the other pots.</summary>
    [Fact]
    public void StartOnASelectionOfPotsCopiesTheRecipeToAll()
    {
        Manager manager = Farm();
        Item tomato = NewItem(manager, "tomato", unlocked: true), berry = NewItem(manager, "berry", unlocked: true);
        Recipe(manager, "soup", manager.cookingPot, 1f, tomato);
        Recipe(manager, "jam", manager.cookingPot, 1f, berry);
        CookingPot lead = Place<CookingPot>(manager, manager.cookingPot);
        CookingPot other = Place<CookingPot>(manager, manager.cookingPot);

        lead.EnableUI();
        lead.SelectAllOfType();
        lead.SwapRecipe(1);
        lead.changeProduceAmount(2);
        lead.StartProductionOfItemViaButton();

        Assert.True(other.producing);
        Assert.Equal(lead.recipe, other.recipe);
        Assert.Equal(3, other.amountOfItemsToProduce);
        Assert.Contains(manager.itemsRequested, r => r.itemRef == berry && r.buildingWhoRequested == other.myRef);
    }

    /// <summary>While a pot waits and cooks, its hover panel (CurrentlyProducing) shows the dishes left and follows the
    /// timer.</summary>
    [Fact]
    public void HoverPanelShowsTheDishesLeftAndTheCookingProgress()
    {
        Manager manager = Farm();
        Item tomato = NewItem(manager, "tomato", unlocked: true);
        Recipe(manager, "soup", manager.cookingPot, 2f, tomato);
        CookingPot pot = Place<CookingPot>(manager, manager.cookingPot);
        pot.EnableUI();
        pot.changeProduceAmount(2);
        pot.StartProductionOfItemViaButton();
        pot.AddedTheItemToTheBuilding(Held(tomato));

        pot.EnableHoverUI(true);
        GameScene.Frames(50);
        var panel = pot.hoverProducingTracker;
        T Field<T>(string name) => (T)typeof(CurrentlyProducing).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        Assert.True(pot.hoverUI.activeSelf);
        Assert.Equal("x2", Field<TMPro.TMP_Text>("amountText").text);
        Assert.InRange(Field<UnityEngine.UI.Slider>("progressBar").value, 0.4f, 0.6f);
    }

    [Fact]
    public void WindmillMillsTheDeliveredIngredientAndDropsTheProduct()
    {
        Manager manager = Farm();
        Item wheat = NewItem(manager, "wheat", unlocked: true);
        Item flour = Recipe(manager, "flour", manager.windmill, 1f, wheat);
        Windmill mill = Place<Windmill>(manager, manager.windmill);

        mill.EnableUI();
        mill.StartProductionOfItemViaButton();
        Assert.Contains(manager.itemsRequested, r => r.itemRef == wheat && r.buildingWhoRequested == mill.myRef);

        mill.AddedTheItemToTheBuilding(Held(wheat));
        GameScene.RunUntil(() => GameScene.Dropped(flour) == 1, 100);
        Assert.False(mill.Filled);
    }

    [Fact]
    public void VinegarBarrelTurnsEachDeliveredIngredientIntoVinegar()
    {
        Manager manager = Farm();
        Item apple = NewItem(manager, "apple", unlocked: true);
        apple.usableForVinegar = true;
        Item vinegar = NewItem(manager, "vinegar");
        UsefulBarrel barrel = Place<UsefulBarrel>(manager, manager.usefulBarrel, b =>
        {
            b.vinegar = vinegar;
            b.maxCapacity = 10;
            typeof(UsefulBarrel).GetField("vinegarProduceTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(b, 1f);
        });

        barrel.EnableUI();
        barrel.SetSliderDetails(2);
        barrel.StartProductionOfItemViaButton();
        Assert.Contains(manager.itemsRequested, r => r.itemRef == apple && r.buildingWhoRequested == barrel.myRef && r.amountRequested == 2);

        barrel.AddedTheItemToTheBuilding(Held(apple, apple));
        GameScene.RunUntil(() => GameScene.Dropped(vinegar) == 2, 200);
        Assert.False(barrel.producing);
    }

    /// <summary>The barrel asks for the slider's amount once: starting again after a cancel replaces the request.</summary>
    [Fact]
    public void VinegarBarrelRestartReplacesItsRequest()
    {
        Manager manager = Farm();
        Item apple = NewItem(manager, "apple", unlocked: true);
        apple.usableForVinegar = true;
        UsefulBarrel barrel = Place<UsefulBarrel>(manager, manager.usefulBarrel, b => { b.vinegar = NewItem(manager, "vinegar"); b.maxCapacity = 10; });
        barrel.EnableUI();
        barrel.SetSliderDetails(3);

        barrel.StartProductionOfItemViaButton();
        barrel.StartProductionOfItemViaButton();
        Assert.False(barrel.producing);
        Assert.DoesNotContain(manager.itemsRequested, r => r.buildingWhoRequested == barrel.myRef);
        barrel.StartProductionOfItemViaButton();

        var requests = manager.itemsRequested.FindAll(r => r.buildingWhoRequested == barrel.myRef);
        Assert.Single(requests);
        Assert.Equal(3, requests[0].amountRequested);
    }

    // ---- Job 10: compost heap ----

    static CompostHeap PlaceHeap(Manager manager, Item output, params CompostHeap.NeededItems[] recipes) => Place<CompostHeap>(manager, manager.compostHeap, h =>
    {
        for (int i = 0; i < 4; i++) h.compostHeapSprites.Add(new Sprite());
        foreach (var recipe in recipes) { recipe.outputCompost = ItemPrefab(output); h.neededItemsPerCompostBag.Add(recipe); }
    });

    static CompostHeap.NeededItems CompostOf(Item item, int amount) =>
        new CompostHeap.NeededItems { produceTime = 1f, amountToCreate = 1, items = { new Manager.InventoryItem { itemRef = item, amountInStack = amount } } };

    [Fact]
    public void CompostHeapRequestsItsRecipeAndTurnsTheDeliveriesIntoCompost()
    {
        Manager manager = Farm();
        Item weeds = NewItem(manager, "weeds", unlocked: true);
        Item compost = NewItem(manager, "compost");
        CompostHeap.NeededItems recipe = CompostOf(weeds, 2);
        recipe.amountToCreate = 3;
        CompostHeap heap = PlaceHeap(manager, compost, recipe);

        heap.EnableUI();
        heap.LockIn();
        Assert.Contains(manager.itemsRequested, r => r.itemRef == weeds && r.buildingWhoRequested == heap.myRef && r.amountRequested == 2);

        heap.AddMaterial(Held(weeds));
        GameScene.Frames(5);
        Assert.False(heap.myRef.isProducing);
        heap.AddMaterial(Held(weeds));
        GameScene.RunUntil(() => GameScene.Dropped(compost) == 3, 100);
        Assert.False(heap.waitingForItems);
        Assert.True(heap.normalUI.activeSelf);
    }

    /// <summary>The recipe arrows cycle only through recipes whose items are all unlocked (the first is always open).</summary>
    [Fact]
    public void CompostHeapOffersOnlyRecipesWhoseItemsAreUnlocked()
    {
        Manager manager = Farm();
        Item weeds = NewItem(manager, "weeds", unlocked: true), fish = NewItem(manager, "fish");
        CompostHeap heap = PlaceHeap(manager, NewItem(manager, "compost"), CompostOf(weeds, 2), CompostOf(fish, 2));
        heap.EnableUI();

        heap.SelectNextOutput(1);
        Assert.Equal(0, heap.compostType);
        manager.CheckItemForUnlocked(fish);
        heap.SelectNextOutput(1);
        Assert.Equal(1, heap.compostType);
        heap.SelectNextOutput(1);
        Assert.Equal(0, heap.compostType);
    }

    /// <summary>Ejecting puts every delivered item back on the ground and empties the heap.</summary>
    [Fact]
    public void CompostHeapEjectReturnsTheDeliveredItems()
    {
        Manager manager = Farm();
        Item weeds = NewItem(manager, "weeds", unlocked: true);
        CompostHeap heap = PlaceHeap(manager, NewItem(manager, "compost"), CompostOf(weeds, 3));
        heap.EnableUI();
        heap.LockIn();
        heap.AddMaterial(Held(weeds));
        heap.AddMaterial(Held(weeds));

        heap.EjectMaterials();
        GameScene.Frames(2);
        Assert.Equal(2, GameScene.Dropped(weeds));
        Assert.Empty(heap.itemsAdded);
    }

    // ---- Job 11: tree tap ----

    static Manager.FarmTileData TreeTile(Item sap, bool fullGrown)
    {
        var tree = new GameObject("tree").AddComponent<SpriteRenderer>();
        var plant = new PlantData { output_Sap = ItemPrefab(sap) };
        return new Manager.FarmTileData { tilePos = new Vector2Int(4, 4), objectRef = tree, wasFullGrown = fullGrown, cropData = plant };
    }

    static BuildingData TreeTapData() => new BuildingData { buildingName = "Tree Tap", isObject = true, specialBuildingType = SpecialBuildingType.TreeTap };

    [Fact]
    public void TreeTapFillsWithItsTreesSapAndAWorkerHarvestsIt()
    {
        Manager manager = Farm();
        Item sap = NewItem(manager, "sap");
        TreeTapController tap = Place<TreeTapController>(manager, TreeTapData(), tile: TreeTile(sap, fullGrown: true));
        Assert.Equal(sap, tap.produceItemRef);

        tap.timer = TreeTapController.tapFillTime - 1f; // the last second of its fifteen minutes
        GameScene.RunUntil(() => Offer(manager, tap) != null, 100);
        Assert.True(tap.Filled);

        WorkerHarvests(Offer(manager, tap));
        Assert.Equal(1, GameScene.Dropped(sap));
        Assert.False(tap.Filled);
        Assert.Null(Offer(manager, tap));
    }

    /// <summary>A tap on a tree that has not grown up waits and does not fill.</summary>
    [Fact]
    public void TreeTapOnAYoungTreeWaits()
    {
        Manager manager = Farm();
        TreeTapController tap = Place<TreeTapController>(manager, TreeTapData(), tile: TreeTile(NewItem(manager, "sap"), fullGrown: false));
        Assert.True(tap.waitingForTreeToGrow);

        tap.timer = TreeTapController.tapFillTime - 1f;
        GameScene.Frames(100);
        Assert.False(tap.Filled);
        Assert.Null(Offer(manager, tap));
    }
}
