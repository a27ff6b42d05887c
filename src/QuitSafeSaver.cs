/*
 * Holds the application's quit until a save has finished: the wantsToQuit handler cancels the
 * first quit and starts a save, and the quit is issued again once the save task completes.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;


public class QuitSafeSaver : MonoBehaviour
{
    public static QuitSafeSaver instance;

    /// <summary>
    /// saveStarted makes repeated quit requests during a save return false without starting another
    /// save.
    /// </summary>
    private static bool saveCompleted = false;
    private static bool saveStarted = false;
    private static bool readyToQuit = false;
    private static Task saveTask;


    private Coroutine saveWaitRoutine;

    private FullScreenMode lastMode;
    private bool currentlyBorderless;


    #pragma warning disable CS0414
        public static bool macForcedTopFullscreen = false;
        public static bool ignoreBorderChange = false;
    #pragma warning restore CS0414

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        // The quit is issued from Update on the main thread, and the handler is removed first so
        // this call is not cancelled again.
        if (readyToQuit)
        {
            readyToQuit = false;
            Application.wantsToQuit -= OnWantsToQuit;
            Application.Quit();
        }
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init()
    {
        // Removing before adding keeps a single subscription if Init runs more than once.
        Application.wantsToQuit -= OnWantsToQuit;
        Application.wantsToQuit += OnWantsToQuit;
    }

    static bool OnWantsToQuit()
    {
        Debug.Log("Called OnWantsToQuit");

        if (saveCompleted || Manager.steamForcedQuit)
        {

            Debug.LogError("Save Completed & full quit, or SteamForcedDeath");
            return true;
        }

        if (SaveManager.instance == null)
        {
            Debug.Log("Savemanager is null quitting without saving");
            return true;
        }

        if (!saveStarted)
        {
            Debug.Log("Quit requested, do save.");
            saveStarted = true;

            saveTask = SaveManager.DoSave(SaveManager.SaveType.Both, true);

            if (instance != null)
            {
                instance.saveWaitRoutine = instance.StartCoroutine(WaitForSaveToComplete());
            }
            else
            {
                // With no instance there is no coroutine, so the quit is resumed on the main thread
                // once the save task finishes.
                Debug.LogError("QuitSafeSaver.instance is null, quitting when the save task finishes.");
                saveTask.ContinueWith(_ =>
                {
                    saveCompleted = true;
                    Application.Quit();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        return false;
    }

    static IEnumerator WaitForSaveToComplete()
    {
        // IsCompleted is also true for a faulted or canceled task, so a failed save still leads to
        // the quit.
        while (!saveTask.IsCompleted)
        {
            Debug.Log("Waiting for Save To Complete");
            yield return null;
        }

        saveCompleted = true;
        Debug.Log("Save complete. Quitting now.");
        readyToQuit = true;
    }

    static bool OnEditorWantsToQuit()
    {
        return OnWantsToQuit();
    }

    /// <summary>
    /// Application.Quit raises wantsToQuit, so this goes through the same save-first path.
    /// </summary>
    public void QuitGame()
    {
        Application.Quit();
    }
}
