/*
 * Runs the game scene through xUnit tests of gameplay parts that react to clicks, placement,
 * timers and input. Each test builds a scene through GameScene, sets objects, fields or input
 * directly, and then advances frames so the components' per-frame updates run. It then checks
 * scene objects, manager state or the save file. The creatures registered in the static
 * constructor are shared by every test. Tests that save run the save routine to its end and read
 * the main file back from the scene's save folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// Job 31: the parts the team added for jobs the first commit calls but does not hold: creature collection, pond
// decorations, sprinklers, fish traps, egg hatching, camera pan and zoom, farm renaming.
public class OutOfTreeTests
{
    /// <summary>
    /// Instance fields of any visibility; used below to read Manager's currentAnimal, which has no
    /// public access.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // The game's creatures (Resources/Creatures), registered once for the run, before the first test.
    static readonly FoundCreatureData[] creatures = { new FoundCreatureData { name = "Snail", ID = 7 }, new FoundCreatureData { name = "Frog", ID = 8 } };
    static OutOfTreeTests()
    {
        foreach (var c in creatures) Resources.Register("Creatures", c);
    }

    // A 4x4 farm of dry dirt.
    static Manager Farm(System.Action<SaveManager.SaveObject> fill = null) => GameScene.StartFarm(save =>
    {
        // The 4x4 grid is painted before the caller's fill runs, so fill can change what was
        // painted.
        GameScene.PaintFarm(save, 4);
        // fill is optional; with none, the painted farm is used as is.
        fill?.Invoke(save);
    });

    /// <summary>
    /// Simulates a left click at a world point: it aims, holds the button for two frames, then
    /// releases and runs two more, so the press and the release each span whole frames.
    /// </summary>
    static void Click(Vector2 world)
    {
        GameScene.PointAt(world);
        Input.SetKey(KeyCode.Mouse0, true);
        GameScene.Frames(2);
        Input.SetKey(KeyCode.Mouse0, false);
        GameScene.Frames(2);
    }

    [Fact]
    public void ACreatureFoundInAShakenPlantIsCaughtByAClickAndSaved()
    {
        Manager manager = Farm();
        CreatureSearchManager search = CreatureSearchManager.instance;

        search.SpawnFindableCreature(new PlantData(), new Vector2(1.5f, 1.5f)); // a hand shake's 1% find
        GameObject found = Assert.Single(GameObject.FindGameObjectsWithTag("Creature"));
        Assert.Equal(new Vector3(1.5f, 1.5f, 0), found.transform.position);

        // Clicking the creature's spot catches it: it joins allFoundCreatures and its object is
        // destroyed.
        Click(new Vector2(1.5f, 1.5f));
        FoundCreatureData caught = Assert.Single(search.allFoundCreatures);
        // Which registered creature is caught is not fixed, only that it is one of them.
        Assert.Contains(caught, creatures);
        // Unity's == reports a destroyed object as equal to null, so this checks that the object
        // was destroyed.
        Assert.True(found == null);

        // RunUntil drives the save routine to its end; then the main save file is read back from
        // disk.
        GameScene.RunUntil(SaveManager.DoSave(SaveManager.SaveType.Main));
        var saved = SaveSystem.Load(Path.Combine(GameScene.SaveFolder, "gamesavefileEn.dat"));
        // The save holds one entry per found creature, matched by ID.
        Assert.Equal(caught.ID, Assert.Single(saved.savedFoundCreatures).id);
    }

    [Fact]
    public void OnlyCreaturesNotYetFoundAppearAndNoneOnceAllAreFound()
    {
        GameScene.Start();
        CreatureSearchManager search = CreatureSearchManager.instance;
        // With the snail marked found, the frog is the only creature that can appear.
        search.allFoundCreatures.Add(creatures[0]);

        search.SpawnFindableCreature(new PlantData(), Vector2.zero);
        GameObject frog = Assert.Single(GameObject.FindGameObjectsWithTag("Creature"));
        // Catching directly, without a click, adds the frog after the snail, so the list equals
        // creatures in order.
        search.CatchCreature(frog);
        Assert.Equal(creatures, search.allFoundCreatures);

        // A frame passes so the caught frog's object is gone before the tag search below.
        GameScene.Frames(1);
        search.SpawnFindableCreature(new PlantData(), Vector2.zero);
        // Once every creature is found, a spawn call creates nothing.
        Assert.Empty(GameObject.FindGameObjectsWithTag("Creature"));
    }

    [Fact]
    public void PondTilesGroupIntoPondsThatMergeAndSplitWithTheirDecorations()
    {
        GameScene.Start();
        PondDetailManager ponds = PondDetailManager.Instance;
        GameScene.SetField(ponds, "objectChancePerTile", 1f); // a decoration on each tile, not the scene's chance

        ponds.CheckPondTile(new Vector3Int(0, 0, 0)); // what placing a pond tile calls
        ponds.CheckPondTile(new Vector3Int(2, 0, 0));
        // Tiles 0 and 2 are not adjacent, so they form two separate ponds.
        Assert.Equal(2, ponds.allPonds.Count);
        ponds.CheckPondTile(new Vector3Int(1, 0, 0)); // joins both
        PondDetailManager.Pond pond = Assert.Single(ponds.allPonds);
        Assert.Equal(3, pond.allTilesWithinPond.Count);
        // Takes the middle tile's first decoration; with the chance at 1, each tile has one.
        GameObject middleLily = pond.allTilesWithinPond.Find(t => t.tilePos.x == 1).allObjectsWithin[0].obRef;
        // Decorations are parented under the manager, which the child count at the end relies on.
        Assert.Equal(ponds.transform, middleLily.transform.parent);

        ponds.RemovePondTile(new Vector3Int(1, 0, 0)); // splits them again and takes its decoration away
        // One frame lets the destroyed decoration go away before the counts are checked.
        GameScene.Frames(1);
        Assert.Equal(2, ponds.allPonds.Count);
        Assert.False(ponds.HasPond(new Vector3Int(1, 0, 0)));
        Assert.True(middleLily == null);
        // GetComponentsInChildren includes the manager's own transform, so minus one leaves the
        // two decorations of the outer tiles.
        Assert.Equal(2, ponds.GetComponentsInChildren<Transform>().Length - 1);
    }

    [Fact]
    public void SavedPondDecorationsComeBackByNameAndPlace()
    {
        GameScene.Start();
        PondDetailManager ponds = PondDetailManager.Instance;
        // One saved tile with two decorations; the checks at the end expect only the "Lily pad"
        // entry to come back, and the "Gone" entry is not restored.
        var saved = new SaveManager.InternalPondObject
        {
            tilePos = new Vector3Int(3, 1, 0),
            obDetails = new List<SaveManager.PondObDetails>
            {
                new SaveManager.PondObDetails { obID = "Lily pad", obPlacement = new Vector3(3.4f, 1.6f, 0) },
                new SaveManager.PondObDetails { obID = "Gone", obPlacement = new Vector3(3.2f, 1.2f, 0) },
            },
        };
        // The saved decorations are loaded first; they appear only when the tile is checked
        // afterwards.
        ponds.LoadPondData(new List<SaveManager.SavePondObjects>
        {
            new SaveManager.SavePondObjects { pondObjects = new List<SaveManager.InternalPondObject> { saved } },
        });

        ponds.CheckPondTile(new Vector3Int(3, 1, 0), false, true); // the tile comes back with the farm
        ponds.GetPond(new Vector3Int(3, 1, 0), out PondDetailManager.Pond pond);
        // The restored decoration keeps its saved name in storedID and its saved position.
        PondDetailManager.PondObject restored = Assert.Single(pond.allTilesWithinPond[0].allObjectsWithin);
        Assert.Equal("Lily pad", restored.storedID);
        Assert.Equal(new Vector3(3.4f, 1.6f, 0), restored.obRef.transform.position);
    }

    [Fact]
    public void ASprinklerWatersTheDryTilesAroundItButNotWhileMoved()
    {
        Manager manager = Farm();
        var go = new GameObject("Sprinkler");
        go.transform.position = new Vector3(1.5f, 1.5f, 0);
        var placed = go.AddComponent<BuildingRef>();
        placed.isPlaced = false; // still held by the pointer
        var sprinkler = go.AddComponent<Sprinkler>();
        // 80 frames run for 1.6 s at the 0.02 s per frame the camera test shows, more than a
        // watering interval, yet the held sprinkler waters nothing.
        GameScene.Frames(80);
        Assert.False(manager.GetFarmTileAt(1, 1).isWatered);

        placed.isPlaced = true;
        GameScene.Frames(60); // waters once a second
        // From (1.5, 1.5), tiles 0 to 2 on each axis are watered, the 3x3 square around tile (1,
        // 1); row 3 and column 3 stay dry.
        for (int x = 0; x < 4; x++)
            for (int y = 0; y < 4; y++)
                Assert.Equal(x <= 2 && y <= 2, manager.GetFarmTileAt(x, y).isWatered);

        // Moved to the far corner it covers its new place.
        go.transform.position = new Vector3(3.5f, 3.5f, 0);
        // The sprinkler is moved without going through placement; clearing scanned makes it pick
        // up the tiles at its new position.
        sprinkler.scanned = false;
        GameScene.Frames(60);
        Assert.True(manager.GetFarmTileAt(3, 3).isWatered);
    }

    [Fact]
    public void AFullFishTrapIsOfferedForHarvestAndGivesTheLikelierFish()
    {
        Manager manager = Farm();
        // Builds a catchable fish whose FishData rarity sets its chance; rarity 0 is never caught
        // and 1 always, as the last two checks expect.
        Item Fish(string id, float rarity)
        {
            Item fish = GameScene.NewItem(id);
            fish.linkedFishData = new FishData { rarity = rarity };
            return fish;
        }
        Item never = Fish("Carp", 0f), always = Fish("Trout", 1f);
        var go = new GameObject("FishTrap");
        go.transform.position = new Vector3(2, 2, 0);
        var trap = go.AddComponent<FishTrap>();
        var popup = new GameObject("Popup");
        // The popup starts hidden so that showing it can be seen, and it is put into the private
        // popupMain field.
        popup.SetActive(false);
        GameScene.SetField(trap, "popupMain", popup);
        trap.catchableFish.Add(never);
        trap.catchableFish.Add(always);

        trap.timer = FishTrap.trapFillTime - 0.05f; // it has been filling for ten minutes
        // Five frames carry the timer past trapFillTime, which offers the trap for harvest and
        // shows the popup.
        GameScene.Frames(5);
        // The manager keys harvestable objects by their GameObject; the trap is registered under
        // its own.
        Manager.HarvestableObject offer = manager.findHarvestableObject[go];
        Assert.True(offer.availableForHarvest);
        Assert.True(popup.activeSelf);

        trap.HarvestTrap(); // a little guy empties it
        Assert.False(offer.availableForHarvest);
        Assert.False(popup.activeSelf);
        // Two frames let the harvested fish appear in the scene as ItemRef objects.
        GameScene.Frames(2);
        Assert.Contains(Object.FindObjectsByType<ItemRef>(FindObjectsSortMode.None), i => i.itemRef == always);
        Assert.DoesNotContain(Object.FindObjectsByType<ItemRef>(FindObjectsSortMode.None), i => i.itemRef == never);
    }

    [Fact]
    public void APlacedEggHatchesIntoItsAnimalAfterItsTimeAndAsksForAName()
    {
        Manager manager = Farm();
        // The duck gets two growth-stage controllers and the Animator, renderer, shadow child,
        // Seeker and collider that the hatched Animal uses.
        var data = new AnimalData { name = "a_Duck" };
        data.growthStages_0 = new[] { new RuntimeAnimatorController(), new RuntimeAnimatorController() };
        GameObject duck = GameScene.Prefab("Duck");
        var animal = duck.AddComponent<Animal>();
        animal.data = data;
        animal.anim = duck.AddComponent<Animator>();
        animal.spriteRenderer = duck.AddComponent<SpriteRenderer>();
        animal.shadowObject = new GameObject("Shadow").transform;
        animal.shadowObject.SetParent(duck.transform);
        duck.AddComponent<Pathfinding.Seeker>();
        duck.AddComponent<CircleCollider2D>();
        var egg = new GameObject("Egg");
        egg.transform.position = new Vector3(2, 1, 0);
        var hatching = egg.AddComponent<HatchingScript>();
        hatching.SetStart(1f, duck); // as the delivery sets it up

        GameScene.Frames(100); // not placed yet: it waits
        Assert.True(egg != null);

        hatching.PlaceEgg();
        // 60 frames are 1.2 s at 0.02 s per frame, past the one second passed to SetStart.
        GameScene.Frames(60);
        Assert.True(egg == null);
        Animal hatched = Assert.Single(Object.FindObjectsByType<Animal>(FindObjectsSortMode.None));
        Assert.True(Vector3.Distance(new Vector3(2, 1, 0), hatched.transform.position) < 0.5f); // where the egg was
        Assert.Same(hatched, typeof(Manager).GetField("currentAnimal", Any).GetValue(manager)); // the naming popup is for it
    }

    [Fact]
    public void MoveKeysPanTheCameraWithinItsBoundsAndTheWheelZoomsWithinItsRange()
    {
        Manager manager = Farm();
        Transform camera = manager.cameraTransform;
        // Starting at the origin makes x equal the distance moved.
        camera.position = new Vector3(0, 0, -10);

        Input.SetAxisRaw("Horizontal", 1f);
        GameScene.Frames(10); // 0.2 s
        // Movement scales with frame time: after 0.2 s, x is cameraMoveSpeed × 0.2, checked to
        // three decimals.
        Assert.Equal(manager.cameraMoveSpeed * 0.2f, camera.position.x, 3);
        GameScene.Frames(50);
        // Holding the key another second ends at cameraClampX.y, the right bound, instead of
        // moving on.
        Assert.Equal(manager.cameraClampX.y, camera.position.x, 3); // held at the edge
        Input.SetAxisRaw("Horizontal", 0f);

        Manager.mainCamera.orthographicSize = 6f;
        // The scroll is set for one frame only and then cleared, so exactly one zoom step applies:
        // size 6 becomes 5, and currentZoom reads 0.1.
        Input.mouseScrollDelta = new Vector2(0, 1f);
        GameScene.Frames(1);
        Input.mouseScrollDelta = Vector2.zero;
        Assert.Equal(5f, Manager.mainCamera.orthographicSize);
        Assert.Equal(0.1f, manager.currentZoom, 4);

        // A −30 step goes far past the range; the size stops at 14, and currentZoom stops at its
        // top value of 1.
        Input.mouseScrollDelta = new Vector2(0, -30f);
        GameScene.Frames(1);
        Input.mouseScrollDelta = Vector2.zero;
        Assert.Equal(14f, Manager.mainCamera.orthographicSize);
        Assert.Equal(1f, manager.currentZoom);
    }

    [Fact]
    public void ARenamedFarmIsSavedUnderItsNewName()
    {
        // The saved playerSetFarmName fills the name field when the farm loads.
        Manager manager = Farm(save => save.playerSetFarmName = "Old Acres");
        Assert.Equal("Old Acres", manager.farmNameChanger.text);

        manager.farmNameChanger.text = "Sunny Hill"; // typed into the name field
        // Two frames let the manager copy the field's text into currentSetFarmName.
        GameScene.Frames(2);
        Assert.Equal("Sunny Hill", manager.currentSetFarmName);

        GameScene.RunUntil(SaveManager.DoSave(SaveManager.SaveType.Main));
        var saved = SaveSystem.Load(Path.Combine(GameScene.SaveFolder, "gamesavefileEn.dat"));
        Assert.Equal("Sunny Hill", saved.playerSetFarmName);
    }
}
