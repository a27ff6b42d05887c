using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Starts the game's scene through the start program, on a fresh frame loop and an empty save folder.</summary>
public static class GameScene
{
    public static string SaveFolder { get; private set; }

    /// <summary>The start's own scene (load-time methods and scene objects), then the given frames.</summary>
    public static Manager Start(int frames = 5)
    {
        FreshProcess();
        SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveFolder);
        Program.Start();
        Frames(frames);
        return Manager.instance;
    }

    /// <summary>
    /// No objects and the game's statics as a fresh process has them, where an earlier test's scene leaves them set: no
    /// save running, no quit under way, the initial load not done, sunshine.
    /// </summary>
    public static void FreshProcess()
    {
        PlayerLoopRunner.Reset();
        SaveManager.saving = false;
        SaveManager.doneWithInitialLoad = false;
        foreach (string name in new[] { "saveCompleted", "saveStarted", "readyToQuit" })
            SetStatic(typeof(QuitSafeSaver), name, false);
        Manager.currentWeather = Manager.WeatherType.Sunny;
    }

    static void SetStatic(Type type, string name, object value) =>
        type.GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, value);

    /// <summary>The start's scene until its main menu has loaded and its camera has come to rest on the menu forest.</summary>
    public static Manager StartMenu()
    {
        Manager manager = Start();
        RunUntil(() => SaveManager.doneWithInitialLoad, 300);
        Frames(60);
        return manager;
    }

    /// <summary>
    /// The scene with a farm loaded from a save in slot 0, as CloudTransitions.CloseMainMenu loads one once the menu is
    /// up, until the game has started. The save's lists are empty unless fill sets them.
    /// </summary>
    public static Manager StartFarm(Action<SaveManager.SaveObject> fill = null) => LoadFarm(0, () => SaveLoadTests.WriteSave(0, fill));

    /// <summary>
    /// The start's scene up to its main menu; then write puts the slot's file(s) in the save folder, the player opens
    /// the slot list and picks the slot (its card's pick is wired in the scene file), and the slide's event
    /// CloudTransitions.CloseMainMenu closes the menu and loads the farm. The load puts the camera at a random point near
    /// the market; the player then looks at the farm from (4, 4).
    /// </summary>
    public static Manager LoadFarm(int slot, Action write)
    {
        Manager manager = SlideToFarm(slot, write);
        RunUntil(() => CloudTransitions.instance.anim.speed == 1f && manager.Started); // the slide resumes once the load is done
        manager.cameraTransform.position = new Vector3(4, 4, -10);
        return manager;
    }

    /// <summary>LoadFarm's steps up to the slide's CloseMainMenu, which starts the load.</summary>
    public static Manager SlideToFarm(int slot, Action write)
    {
        Manager manager = StartMenu();
        write();
        manager.Settings_CloseSaveSlots();
        SetField(SaveManager.instance, "currentSaveSlotSelected", slot);
        CloudTransitions.instance.CloseMainMenu();
        return manager;
    }

    /// <summary>
    /// Paints the save's farm over the scene's map, as the game saves it: size x size owned tiles from (0, 0), each the
    /// save's tile list entry at index tile (0 dry dirt), with no crop, floor or building; the rest locked forest.
    /// </summary>
    public static void PaintFarm(SaveManager.SaveObject save, int size, int tile = 0) =>
        PaintMap(save, (x, y) => x < size && y < size
            ? new SaveManager.SaveTileInfo { fa_I = tile, fl_I = -1, bu_I = -1 }
            : new SaveManager.SaveTileInfo { fa_I = 3, fl_I = -1, bu_I = -1, locked = true });

    /// <summary>Fills the save's tile lists over the scene's map (its farm tilemap's cells, column by column), each tile as tileAt gives it.</summary>
    public static void PaintMap(SaveManager.SaveObject save, Func<int, int, SaveManager.SaveTileInfo> tileAt, Func<int, int, int> cropAt = null)
    {
        BoundsInt map = Manager.instance.farmTilemap.cellBounds;
        save.hasSavedBounds = true;
        save.saveCurrentBounds = map;
        for (int x = map.xMin; x < map.xMax; x++)
            for (int y = map.yMin; y < map.yMax; y++)
            {
                SaveManager.SaveTileInfo info = x >= 0 && y >= 0 ? tileAt(x, y) : new SaveManager.SaveTileInfo { fa_I = 3, fl_I = -1, bu_I = -1, locked = true };
                info.tilePos = new Vector2Int(x, y);
                save.saveFilledTilesList.Add(1);
                save.saveCropTilesList.Add(cropAt?.Invoke(x, y) ?? 0);
                save.saveTileDatasList.Add(info);
            }
    }

    /// <summary>How many objects carrying the item are in the world: on the ground or carried.</summary>
    public static int Dropped(Item item)
    {
        int count = 0;
        foreach (ItemRef r in UnityEngine.Object.FindObjectsByType<ItemRef>(FindObjectsSortMode.None))
            if (r.itemRef == item && r.gameObject.activeInHierarchy) count++;
        return count;
    }

    /// <summary>An item asset with the given id, name and cost.</summary>
    public static Item NewItem(string id, int cost = 0)
    {
        var item = new Item { name = id, itemName = id, cost = cost };
        typeof(Item).GetField("<Id>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(item, id);
        return item;
    }

    /// <summary>The pointer over the middle of tile (x, y), for two frames.</summary>
    public static void Point(int x, int y) => PointAt(new Vector2(x + 0.5f, y + 0.5f));

    /// <summary>
    /// The pointer over the world point, for two frames, once no worker stands there: a worker under the pointer takes
    /// the click, so a player waits until it has walked off.
    /// </summary>
    public static void PointAt(Vector2 world)
    {
        RunUntil(() => !Array.Exists(UnityEngine.Object.FindObjectsByType<LittleGuy>(FindObjectsSortMode.None), g => g.GetComponent<Collider2D>() is Collider2D c && c.OverlapPoint(world)));
        Input.mousePosition = Manager.mainCamera.WorldToScreenPoint(world);
        Frames(2);
    }

    /// <summary>The pointer moves onto the tile, then the button is held for the given frames and released.</summary>
    public static void Click(int x, int y, int button = 0, int holdFrames = 2)
    {
        Point(x, y);
        Input.SetKey(KeyCode.Mouse0 + button, true);
        Frames(holdFrames);
        Input.SetKey(KeyCode.Mouse0 + button, false);
        Frames(2);
    }

    /// <summary>The key pressed for a frame, then released.</summary>
    public static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Frames(1);
        Input.SetKey(key, false);
        Frames(1);
    }

    /// <summary>A prefab as the scene's assets hold it: an active object on an inactive shelf, so it runs only in its copies.</summary>
    public static GameObject Prefab(string name)
    {
        var shelf = new GameObject("prefabs");
        shelf.SetActive(false);
        var prefab = new GameObject(name);
        prefab.transform.SetParent(shelf.transform);
        return prefab;
    }

    /// <summary>Sets a field the scene would hold, public or private, as its file sets it.</summary>
    public static void SetField(object target, string name, object value) =>
        target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>A scene object holding a T (a placeholder, as the start's own scene objects are).</summary>
    public static T SceneObject<T>() where T : Component => SceneBuilder.Add<T>(typeof(T).Name);

    public static void Frames(int count) => PlayerLoopRunner.RunFrames(count);

    /// <summary>Runs frames until the task is done (the loop carries its continuations), at most the given number.</summary>
    public static void RunUntil(Task task, int maxFrames = 2000)
    {
        for (int i = 0; i < maxFrames && !task.IsCompleted; i++) PlayerLoopRunner.RunFrame();
        if (task.IsFaulted) throw task.Exception;
        if (!task.IsCompleted) throw new TimeoutException("task did not complete within " + maxFrames + " frames");
    }

    public static void RunUntil(Func<bool> done, int maxFrames = 2000)
    {
        for (int i = 0; i < maxFrames && !done(); i++) PlayerLoopRunner.RunFrame();
        if (!done()) throw new TimeoutException("condition not met within " + maxFrames + " frames");
    }
}
