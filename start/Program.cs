// The start: does Unity's part and no more. It runs the [RuntimeInitializeOnLoadMethod] methods in their load
// order, creates the scene's objects from the game's classes on the engine stand-in (stubs/), runs the frame loop,
// and after the number of frames given on the command line quits through Application.Quit, Unity's own quit path.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
    /// <summary>The game's scene-level classes: those the code finds by instance or FindAnyObjectByType.</summary>
    public static readonly Type[] SceneTypes =
    {
        typeof(Manager), typeof(SaveManager), typeof(AudioManager), typeof(CloudTransitions), typeof(CursorHandler),
        typeof(DayNightHandler), typeof(Journal), typeof(FishingMinigame), typeof(ParticleHandler), typeof(PopupController),
        typeof(ProgressUnlockManager), typeof(RecipeBookHandler), typeof(KeyBoardRebind), typeof(QuitSafeSaver),
        typeof(DeliveryHolder), typeof(SpriteOverseer), typeof(SettingsHolder), typeof(BuildControlManager),
        typeof(VineSwayManager), typeof(ReactionManager), typeof(TutorialHandler), typeof(WindSystem),
        typeof(WeatherFogController), typeof(CloudManager), typeof(AOTDummySerializer), typeof(AstarPath),
        typeof(MobileOfflineManager), typeof(TransparentWindow), typeof(RecipeGridSelector),
        typeof(SortingHandler), typeof(PondDetailManager), typeof(RiverDetailManager), typeof(CreatureSearchManager),
        typeof(TaskDragListHolder), typeof(PlantShakeRunner), typeof(FontManager), typeof(ManageTime),
        typeof(TreeAnimalHandler), typeof(ItemTracker),
    };

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        Run(frames);
        return 0;
    }

    /// <summary>Starts the game, runs the given number of frames, then quits as Unity does (which saves).</summary>
    public static void Run(int frames)
    {
        Start();
        for (int i = 0; i < frames && !PlayerLoopRunner.QuitRequested; i++)
            PlayerLoopRunner.RunFrame();
        Debug.Log($"Ran {Time.frameCount} frames; quitting.");

        Application.Quit();
        // A wantsToQuit handler may hold the quit back while it saves (on another thread); it quits again from its
        // own Update. Frames go on, a millisecond apart, for at most 30 seconds.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (; !PlayerLoopRunner.QuitRequested && clock.Elapsed.TotalSeconds < 30; System.Threading.Thread.Sleep(1))
            PlayerLoopRunner.RunFrame();
        Debug.Log(PlayerLoopRunner.QuitRequested ? "Quit." : "Quit was refused.");
    }

    /// <summary>What Unity does before the first frame: the load-time methods and the scene.</summary>
    public static void Start()
    {
        RunInitializers(RuntimeInitializeLoadType.AfterAssembliesLoaded);
        RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
        PlayerLoopRunner.SceneReload = _ => LoadScene();
        LoadScene();
        RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
    }

    /// <summary>The scene: the main camera and the event system, then one object for each scene-level class, laid out by StartScene.</summary>
    static void LoadScene()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        SceneBuilder.Create(SceneTypes, StartScene.Layout);
        Debug.Log($"Scene loaded: {SceneTypes.Length} scene objects.");
    }

    static void RunInitializers(RuntimeInitializeLoadType loadType)
    {
        var methods = typeof(Manager).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == loadType);
        foreach (var m in methods)
        {
            Debug.Log($"{loadType}: {m.DeclaringType.Name}.{m.Name}");
            m.Invoke(null, null);
        }
    }
}
