// The start's scene: the settings and layout that the game's code reads from its scene, in their plainest working
// form, set as a scene file sets them, before any Awake. Everything else a scene object references stays a blank
// placeholder (stubs/UnityEngine/SceneBuilder.cs). Game data (items, plants, buildings, fish, ...) is not here.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public static class StartScene
{
    /// <summary>The map: the cells from (-MapRadius, -MapRadius) to (MapRadius - 1, MapRadius - 1), the new farm's market in its middle.</summary>
    public const int MapRadius = 8;

    /// <summary>The default key of each of SaveManager's hot keys (its field name without "key_").</summary>
    public static readonly Dictionary<string, KeyCode> Keys = new Dictionary<string, KeyCode>
    {
        ["inventory"] = KeyCode.I, ["littleGuy"] = KeyCode.L, ["shop"] = KeyCode.P, ["plantingMethod"] = KeyCode.G,
        ["buildingMode"] = KeyCode.B, ["destructionMode"] = KeyCode.X, ["sortVisibilityToggle"] = KeyCode.V,
        ["progressGoal"] = KeyCode.O, ["hideHud"] = KeyCode.H, ["highlightGuys"] = KeyCode.Tab,
        ["seedNext"] = KeyCode.E, ["seedPrevious"] = KeyCode.Q, ["quickSort0"] = KeyCode.Alpha1,
        ["quickSort1"] = KeyCode.Alpha2, ["quickSort2"] = KeyCode.Alpha3, ["adjustMode"] = KeyCode.LeftShift,
        ["animal"] = KeyCode.N, ["sickleTool"] = KeyCode.R, ["axeTool"] = KeyCode.T, ["journal"] = KeyCode.J,
        ["recipe"] = KeyCode.K,
    };

    // The weed asset, under Resources "Weeds" as the save's loader finds weeds by name.
    static readonly PlantData weed = NewPlant("Weed", false);

    static StartScene() => Resources.Register("Weeds", weed);

    static PlantData NewPlant(string name, bool forest) => new PlantData
    {
        name = name, growthTimeInSeconds = 10, growthSprites = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() },
        growthSpriteLength = 4, forest = forest,
    };

    /// <summary>Sets the content of the scene's objects (those of Program.SceneTypes, in order).</summary>
    public static void Layout(GameObject[] objects)
    {
        Manager manager = Of<Manager>(objects);
        SaveManager saveManager = Of<SaveManager>(objects);
        manager.gameObject.AddComponent<LanguageHandler>();

        // Timers and ranges.
        manager.autoSaveFrequency = 300f;
        Set(manager, "weatherChangeCheckTimeInSeconds", 120f);
        Set(manager, "maxSortGroup", 2);
        manager.cameraTransform = Camera.main.transform;
        manager.cameraMoveSpeed = 10f;
        manager.cameraClampX = manager.cameraClampY = new Vector2(-MapRadius, MapRadius);
        AudioManager audio = Of<AudioManager>(objects);
        audio.masterVol = audio.musicVol = audio.sfxVol = audio.weatherVol = 1f;

        // The main menu: its forest strip (6 x 3 cells left of the map) and the six tree kinds it draws from (the
        // farm's forest too, each with its details), the menu itself (the one the cloud slide closes), the mute
        // buttons, the save-slot cards, and the menu panels, hidden until opened.
        for (int x = -20; x < -14; x++)
            for (int y = 0; y < 3; y++)
                manager.mainMenuTilemap.SetTile(new Vector3Int(x, y, 0), manager.forestTile);
        manager.forestPlants = new List<PlantData>();
        for (int i = 0; i < 6; i++)
        {
            PlantData tree = NewPlant("Forest tree " + i, true);
            tree.treeName = i == 0 ? "TreeStar" : tree.name; // the star tree, whose holder the new farm's market takes
            manager.forestPlants.Add(tree);
            TreeWalkingDetails details = SceneBuilder.New<TreeWalkingDetails>();
            details.data = tree;
            manager.treeDetFromDataList.Add(details);
        }
        Of<CloudTransitions>(objects).mainMenu = manager.mainMenu; // the menu the slide closes for the load
        for (int i = 0; i < 4; i++) manager.audioMuteButtons.Add(SceneBuilder.Add<Image>("Mute button " + i));
        for (int i = 0; i < 3; i++) saveManager.saveSlotsRef.Add(SceneBuilder.Add<Image>("Save slot " + i).gameObject);
        foreach (RectTransform panel in new[]
        {
            manager.controlsMenuMain, manager.settingsMenuMain, manager.exitMenuMain, manager.saveResetConfirmMenuMain,
            manager.otherMenuMain, manager.deleteSavesMenuMain, manager.saveSlotsMenuMain, manager.pauseMenuMain,
            manager.creditsMenuMain, manager.journalMenuMain, manager.recipeMenuMain, manager.animalNameMenuMain,
        })
            panel.gameObject.SetActive(false);

        // Key bindings.
        foreach (var key in Keys)
        {
            var hotKey = (HotKey)typeof(SaveManager).GetField("key_" + key.Key).GetValue(saveManager);
            hotKey.keycode = key.Value;
            hotKey.KeyName = key.Value.ToString();
        }

        // The farm: the starter worker the load clones, the shop's amount buttons and tab badges, the notices' slots,
        // the farm, pond and water-field tiles of the save's tile list, the first tutorial (the start tutorial), the
        // map (forest, which a new farm clears around its market) with its area on the debug tilemap, the weeds.
        LittleGuy starter = SceneBuilder.Add<LittleGuy>("Starter");
        starter.type = GuyType.Starter;
        starter.anim.runtimeAnimatorController = new RuntimeAnimatorController();
        starter.walkSpeed = 1f; // a Starter's stats (LittleGuy.SetLittleGuyType)
        starter.carryCapacity = 2;
        Clickable(starter.gameObject).tag = "Guy";
        // The worker's slot: 0 its background, 1 its tabs (cosmetics, upgrades), 2 its pull tab and five focus buttons.
        GameObject slot = manager.prefabLittleGuySlotObject = SceneBuilder.Prefab("Little guy slot");
        slot.transform.Find("Background");
        slot.transform.GetChild(1).GetChild(1);
        Transform focusGroup = slot.transform.GetChild(2).Find("FocusGroup");
        var focusButtons = new Button[5];
        for (int i = 0; i < 5; i++) focusButtons[i] = focusGroup.GetChild(i).GetComponent<Button>();
        slot.GetComponent<LittleGuySlotHandler>().focusButtons = focusButtons;
        manager.littleGuyCosmetic_MainMenu.Find("overlay").GetChild((int)Manager.CosmeticType.Hat).GetComponent<Button>(); // the type tabs
        foreach (string detail in new[] { "Name", "Carry", "Speed" }) Of<Journal>(objects).guySideDetails.Add(SceneBuilder.Add<TMPro.TMP_Text>("Guy " + detail));
        for (int i = 0; i < 4; i++)
        {
            manager.sellValueButtons.Add(SceneBuilder.Add<Button>("Sell amount " + i));
            manager.buyValueButtons.Add(SceneBuilder.Add<Button>("Buy amount " + i));
            manager.shopTabNotifs.Add(SceneBuilder.New<Manager.ShopTabNotifs>());
        }
        // The farm's market: a storage building that a loaded farm keeps (a new farm builds its own in the middle).
        manager.storage.buildingName = "Storage";
        BuildingRef market = SceneBuilder.Add<BuildingRef>("Storage");
        market.dataRef = manager.storage;
        market.transform.position = new Vector3(-4f, 0f, 0f);
        manager.marketPrefab = SceneBuilder.Prefab("Market"); // the one a new farm builds
        manager.marketPrefab.GetComponent<BuildingRef>().dataRef = manager.storage;
        manager.lgh_guyTabs.Add(SceneBuilder.New<Manager.LittleGuyTab>()); // the workers' first tab: all of them
        Of<PopupController>(objects).spawnedPopups.AddRange(new PopupController.Popup[4]);
        manager.eggPopup.SetActive(false);
        manager.tut_BuildMoveOb.SetActive(false);
        saveManager.allTiles[0] = manager.farm_Unwatered;
        saveManager.allTiles[1] = manager.farm_Watered;
        saveManager.allTiles[3] = saveManager.forestTile = manager.forestTile;
        // The pond and the water field: each ground tile one asset under its names, and its water (the pond's has a
        // collider, which the pond water's click collider holds).
        saveManager.allTiles[10] = saveManager.pondTile = manager.watertileRef.buildingTile = manager.pondTile;
        saveManager.allTiles[13] = manager.watertileRef.waterLayerTile = new Tile();
        saveManager.allTiles[25] = saveManager.waterFieldTile = manager.waterFieldTileRef.buildingTile = manager.waterFieldTile;
        saveManager.allTiles[26] = manager.waterFieldTileRef.waterLayerTile;
        saveManager.tutorials.Add(new SaveManager.Tutorials { data = Of<TutorialHandler>(objects).startTutorial });
        var cell = new Tile();
        for (int x = -MapRadius; x < MapRadius; x++)
            for (int y = -MapRadius; y < MapRadius; y++)
            {
                manager.farmTilemap.SetTile(new Vector3Int(x, y, 0), manager.forestTile);
                manager.forestTilemap.SetTile(new Vector3Int(x, y, 0), cell);
                manager.debugTilemap.SetTile(new Vector3Int(x, y, 0), cell);
            }
        manager.allPossibleWeeds.Add(weed);
        // The tile tooltip's seven detail texts (title, details, growth, regrowths, production, fertilizer, tree tap),
        // the organics drop (the item it carries is game data), the wheel's zoom step, the overlays hidden until shown,
        // the creature a shaken plant may hide, the pond's decoration (its chance per tile the code's own), and a fresh
        // game's settings.
        Transform tooltip = Of<CursorHandler>(objects).textParent.GetChild(0);
        for (int i = 0; i < 7; i++) tooltip.GetChild(i).GetComponent<TMPro.TMP_Text>();
        manager.organicsItem = SceneBuilder.Prefab("Organics");
        OwnParts(manager.organicsItem.GetComponent<ItemRef>());
        manager.zoomSpeed = 1f;
        Of<TutorialHandler>(objects).scr_TransparentBackground.SetActive(false);
        ((GameObject)Get(manager, "destructionSelectUI")).SetActive(false);
        Set(Of<CreatureSearchManager>(objects), "creaturePrefab", Clickable(SceneBuilder.Prefab("Creature")));
        Set(Of<PondDetailManager>(objects), "pondObjectPrefabs", new List<GameObject> { SceneBuilder.Prefab("Lily pad") });
        SettingsHolder settings = Of<SettingsHolder>(objects);
        settings.particles = settings.wind = true;
        // The pool dropped items come from: its item prefab.
        OwnParts((ItemRef)Get(Of<ItemTracker>(objects), "emptyItemRef"));

        // The progress panel's two requirement and two reward slots.
        for (int i = 0; i < 2; i++)
        {
            manager.progressRefHolder.requirements.Add(SceneBuilder.New<ProgressRefHolder.Slot>());
            manager.progressRefHolder.rewards.Add(SceneBuilder.New<ProgressRefHolder.Slot>());
        }

        // The journal: its tabs, the helper tab it clones, and the stats the achievements track, each with its panel.
        Journal journal = Of<Journal>(objects);
        foreach (Journal.tabNames name in new[] { Journal.tabNames.Plant, Journal.tabNames.Achievement, Journal.tabNames.Info, Journal.tabNames.Stats })
        {
            Journal.JournalTab tab = SceneBuilder.New<Journal.JournalTab>();
            tab.tabName = name;
            journal.tabs.Add(tab);
        }
        journal.guySelectorObs.Add(SceneBuilder.New<Journal.GuyInfo>());
        foreach (AchievementStat stat in System.Enum.GetValues(typeof(AchievementStat)))
            if (stat != AchievementStat.forceUnlockOnly)
            {
                saveManager.achievementStatsToTrack.Add(new SaveManager.AchieveStat { statToTrack = stat });
                journal.allStatPanels.Add(new Journal.StatInfoHolder { textRef = SceneBuilder.Add<TMPro.TMP_Text>(stat + " panel"), statToUse = stat });
            }

        // Fishing: the pond's and the river's levels (their fish are game data), the six upgrade labels, one boost
        // game, and the bite notice, inventory and shop, hidden until opened.
        FishingMinigame fishing = Of<FishingMinigame>(objects);
        foreach (FishingAreaType area in new[] { FishingAreaType.Pond, FishingAreaType.River })
            fishing.allLevelDetails.Add(new FishingLevelDetails { name = area + " fishing", areaType = area });
        for (int i = 0; i < 6; i++) fishing.upgradeTranslators.Add(SceneBuilder.Add<Translator>("Fishing upgrade " + i));
        fishing.boostGameObs.Add(SceneBuilder.Add<Image>("Boost game").gameObject);
        fishing.outsideGameNotification.SetActive(false);
        fishing.inventoryMenu.gameObject.SetActive(false);
        fishing.shopMenu.gameObject.SetActive(false);

        FishingAndDelivery(manager, objects);
        WindowAndAmbientLife(manager, objects);
    }

    // The river, the pond water a click fishes in, and the delivery panel.
    static void FishingAndDelivery(Manager manager, GameObject[] objects)
    {
        // The river: a 16 x 2 strip of river cells below the map, off the farm, where a click opens river fishing (and
        // idle workers go fishing).
        var river = new Tile();
        for (int x = -MapRadius; x < MapRadius; x++)
            for (int y = -MapRadius - 2; y < -MapRadius; y++)
                manager.riverTilemap.SetTile(new Vector3Int(x, y, 0), river);

        // The pond tiles' tilemap takes a click: tagged "PondWater", on the interactibles layer, with its collider.
        GameObject pondWater = manager.waterTilemap.gameObject;
        pondWater.tag = "PondWater";
        pondWater.layer = LayerMask.NameToLayer("Interactibles");
        pondWater.AddComponent<TilemapCollider2D>();

        // The delivery panel: three rows (the third under way locks the purchases) and one animal button; the rows,
        // their ready notices and the panel's notice hidden until a delivery shows them.
        DeliveryHolder delivery = Of<DeliveryHolder>(objects);
        for (int i = 0; i < 3; i++)
        {
            DeliverUI row = SceneBuilder.Add<DeliverUI>("Delivery " + i);
            row.notification.SetActive(false);
            row.gameObject.SetActive(false);
            delivery.deliverySlots.Add(row);
        }
        ((List<Button>)Get(delivery, "allAnimalButtons")).Add(SceneBuilder.Add<Button>("Animal button"));
        delivery.notifRef.SetActive(false);
    }

    // The window's borders, and the ambient life: the butterflies, the clouds, and one ladybug, worm and vine.
    static void WindowAndAmbientLife(Manager manager, GameObject[] objects)
    {
        // The window's borders: one that moves the window and one resizer for each side.
        SceneBuilder.Add<WindowBorderHandler>("Window mover").windowMover = true;
        foreach (SideGrabbed side in new[] { SideGrabbed.Top, SideGrabbed.Left, SideGrabbed.Right, SideGrabbed.Bottom })
        {
            WindowBorderHandler border = SceneBuilder.Add<WindowBorderHandler>("Window border " + side);
            border.windowResizer = true;
            border.sideOfResize = side;
        }

        // The butterfly the farm and the menu forest clone: a prefab with its Butterfly, animator and sprite.
        GameObject butterfly = manager.prefabButterfly = SceneBuilder.Prefab("Butterfly");
        Set(butterfly.GetComponent<Butterfly>(), "anim", butterfly.GetComponent<Animator>());
        butterfly.GetComponent<SpriteRenderer>();

        // The clouds' two sprites.
        Of<CloudManager>(objects).cloudSprites.AddRange(new[] { new Sprite(), new Sprite() });

        // A ladybug (its body a child), a worm with its three frames, and a vine of three segments, on the map.
        LadyBug ladyBug = SceneBuilder.Add<LadyBug>("LadyBug");
        ladyBug.transform.position = new Vector3(3f, -5f, 0f);
        Set(ladyBug, "anim", ladyBug.gameObject.AddComponent<Animator>());
        Transform body = new GameObject("Bug").transform;
        body.SetParent(ladyBug.transform);
        Set(ladyBug, "bugTransform", body);
        Worm worm = SceneBuilder.Add<Worm>("Worm");
        worm.transform.position = new Vector3(-3f, -5f, 0f);
        Set(worm, "wormRender", worm.gameObject.AddComponent<SpriteRenderer>());
        worm.wormSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
        VineChainSway vine = SceneBuilder.Add<VineChainSway>("Vine");
        vine.transform.position = new Vector3(-6f, 6f, 0f);
        Transform parent = vine.transform;
        for (int i = 0; i < 3; i++)
        {
            Transform segment = new GameObject("Segment " + i).transform;
            segment.SetParent(parent);
            parent = segment;
        }
    }

    // An item prefab's references to its own object, transform and sprite (as the editor's OnValidate and Autofill fill them).
    static void OwnParts(ItemRef item)
    {
        item.obRef = item.gameObject;
        item.transRef = item.transform;
        item.renderRef = item.GetComponent<SpriteRenderer>();
    }

    // A click finds it: a box on the Interactibles layer (one of Manager's mask).
    static GameObject Clickable(GameObject ob)
    {
        ob.AddComponent<BoxCollider2D>();
        ob.layer = LayerMask.NameToLayer("Interactibles");
        return ob;
    }

    static T Of<T>(GameObject[] objects) where T : Component =>
        System.Array.Find(objects, o => o.TryGetComponent(out T _)).GetComponent<T>();

    static object Get(object target, string field) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
}
