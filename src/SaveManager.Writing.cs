/*
 * Builds and writes save data for the game and its main menu, and resets or reloads the scene.
 * NewSaveMenuOnly merges tutorial and shimmer flags from any menu file already on disk with the
 * live flags. It also copies the current audio, window and hotkey settings into a SaveObject.
 * DoSave gets the main and menu objects from NewSave and runs a SaveCoroutine for each one that is
 * enabled and succeeded. Each coroutine is wrapped by RunCoroutineAsTask so both can be awaited
 * together. SaveCoroutine writes to a ".tmp" file first and swaps it over the real file only after
 * the write finished and the result is non-empty. The static saving flag blocks a second DoSave
 * from overlapping the first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using System.IO;
using MessagePack;


using System.Linq;
using System.Threading.Tasks;
using Steamworks;
using UnityEngine.Scripting;
using UnityEngine.Tilemaps;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;
using Stopwatch = System.Diagnostics.Stopwatch;
using UnityEngine.Rendering;

public partial class SaveManager : MonoBehaviour {

    /// <summary>
    /// Builds a menu-only SaveObject holding settings, hotkeys and tutorial progress, and returns
    /// null when saving is switched off on the manager. The out flag is false on that null return
    /// and true on every path that reaches the end.
    /// </summary>
    private SaveObject NewSaveMenuOnly(out bool savingFullySucceeded) {

        savingFullySucceeded = false;
        ManagerNullCheck();

        if (manager.noSave || manager.noLoadNSave) {

            return null;
        }

        // Adds the seconds since the last load or save to the running play time. For example, if
        // the last load was at Time.time 100 and now it is 160, 60 seconds are added.
        var endTime = Time.time - timeAtCurrentLoadORSave;
        playTimeSeconds += endTime;

        saving = true;
        successfullySaved = false;

        savingFullySucceeded = true; // starting assumption

        //Cache
        StripType cacheStripType = manager.currentStripType;
        // Prefers the static instance and only searches the scene when it is unset.
        AudioManager audioManager =  AudioManager.instance != null ? AudioManager.instance :FindAnyObjectByType<AudioManager>();
        float cacheMaster = audioManager.masterVol;
        float cacheMusic = audioManager.musicVol;
        float cacheSfx = audioManager.sfxVol;
        float cacheWeather = audioManager.weatherVol;
        Vector2 cacheAnchorPos = manager.anchorPos;
        float cacheWindowWidthPercent = manager.windowWidthPercent;
        float cacheWindowHeightPercent = manager.windowHeightPercent;
        float cacheUIScale = manager.Settings_UiScale.value;
        int cacheCurrentMonitor = manager.currentMonitor;
        bool cachePanCameraWithEdge = manager.panCameraWithEdge;
        
        //Cache Mutes
        bool cacheMuteMaster = manager.muteMasterOnUnfocus;
        bool cacheMuteMusic = manager.muteMusicOnUnfocus;
        bool cacheMuteSFX = manager.muteSFXOnUnfocus;
        bool cacheMuteWeather = manager.muteWeatherOnUnfocus;
        bool cachedPopupSeen0 = manager.hasShownEarlyDemoPopup;
        
        bool cacheWindowed = manager.windowed;
        bool cacheFullScreen = manager.fullScreen;
        bool cacheForceTopMost = manager.forcedTopMost;
        Vector2Int cacheWindowPos = new Vector2Int(TransparentWindow.setPlaceWidth, TransparentWindow.setPlaceHeight);
        StripType cachePreviousStripType = manager.previousStripType;
        Vector2Int cacheWindowRes = TransparentWindow.setRes;
        bool cacheVsync = manager.vsyncEnable;
        int cacheFPSIndex = manager.saveFPSIndex;
        bool cacheSavedFPS = manager.savedFPS;
        
      
        
        
        SaveObject menuSaveData = null;

        try {
            // Builds the menu file name the same way DoSave does. A currentSaveTxt of "save.txt"
            // becomes "/main_saveEn.dat" under persistentDataPath, and a name without ".txt" is
            // used unchanged.
            var path = "/" + "main_" + currentSaveTxt;

            var saveFilePath = Application.persistentDataPath + (path.Contains(".txt") ? path.Replace(".txt", "En.dat") : path);
            if (File.Exists(saveFilePath)) {
                menuSaveData = SaveSystem.Load(saveFilePath);
                Debug.Log("found menu file: " + saveFilePath);
            }
        }
        catch (Exception hm) {
            // A missing or unreadable menu file is not fatal. menuSaveData stays null and only the
            // live flags are used below.
            Debug.Log("Error loading MainMenu File for Tutorial CrossCheck: " + hm.Message);
        }

        bool menuHasData = menuSaveData != null;


        // && binds tighter than ||, so each flag reads as (file flag, if the file exists) OR live
        // flag. A step completed in either place stays completed. With no file, the result is just
        // the live value, and nothing here turns a true flag back to false.
        var hasShimmerInventory = menuHasData
                                  && menuSaveData.saveShimmer_Inventory
                                  || manager.hasEverOpenedInventoryButton;
        var hasShimmerProgress = menuHasData &&
                                 menuSaveData.saveShimmer_Progress || manager.hasEverOpenedProgressButton;

        var buildingMoveComplete = menuHasData
                                   && menuSaveData.saveTutorial_buildMoveDone
                                   || Manager.tutorial_buildMoveDone;


        var buildingDestroyComplete = menuHasData
                                      && menuSaveData.saveTutorial_buildDestructionDone
                                      || Manager.tutorial_buildDestructionDone;


        var harvestTutComplete = menuHasData
                                 && menuSaveData.saveTutorial_markForHarvestDone
                                 || Manager.tutorial_markForHarvestDone;

        var axeComplete = menuHasData
                          && menuSaveData.saveTutorial_axeExpandDone
                          || Manager.tutorial_axeExpandDone;

        var sickleComplete = menuHasData
                             && menuSaveData.saveTutorial_sickleHarvestDone
                             || Manager.tutorial_sickleHarvestDone;

        var autoSeederComplete = menuHasData
                                 && menuSaveData.saveTutorial_AutoSeederDone
                                 || Manager.tutorial_autoSeederDone;

        var fishMiniComplete = menuHasData
                               && menuSaveData.saveFishingMinigamePart1Tut
                               || Manager.tutorial_fishingMinigamePart1Done;


        var fishMini2Complete = menuHasData
                                && menuSaveData.saveFishingMinigamePart2Tut
                                || Manager.tutorial_fishingMinigamePart2Done;

        var waterPlantTutComplete = menuHasData
                                    && menuSaveData.saveWaterPlantTut
                                    || Manager.tutorial_waterPlantDone;

        var seedTutorialPart1Bool = menuHasData
                                    && menuSaveData.saveSeedTutorialPart1
                                    || Manager.seedTutorialPart1;

        var seedTutorialPart2Bool = menuHasData
                                    && menuSaveData.saveSeedTutorialPart2
                                    || Manager.seedTutorialPart2;

        var interactedWithFellaCreatorBool = menuHasData
                                             && menuSaveData.saveInteractedWithFellaCreator
                                             || Manager.interactedWithFellaCreator;

        var startedProductionOfFellaCreatorBool = menuHasData
                                                  && menuSaveData.saveStartedFellaCreatorProduction
                                                  || Manager.startedProductionOfFellaCreator;

        var rightClickTutBool = menuHasData
                                && menuSaveData.saveRightClickTutorial
                                || Manager.saveRightClickTut;


        var showListTutBool = menuHasData
                              && menuSaveData.saveShowListTutorial
                              || Manager.saveShowListTut;

        // Same lookup order as the AudioManager: the static instance first, then a scene search.
        var settingsHolder = SettingsHolder.instance != null 
                ? SettingsHolder.instance 
                : FindAnyObjectByType<SettingsHolder>();

        var windOption = settingsHolder.wind;
        var particleOption = settingsHolder.particles;
        // Stored as an int so the SaveObject does not hold the enum type directly.
        var waterQualityOption = (int) settingsHolder.waterQuality;
        var resolutionScaleOption = settingsHolder.renderResolutionScale;
        
        // savingFullySucceeded was set true above and nothing clears it, so this warning is logged
        // whenever execution reaches here without an exception.
        if(savingFullySucceeded) UnityEngine.Debug.LogWarning("Save() : Made it through saving without exception");
        
        
        // Hotkeys are stored as the integer value of their keycode, so loading has to cast them
        // back to the same enum.
        return new SaveObject {
            saveShowListTutorial = showListTutBool,
            saveRightClickTutorial = rightClickTutBool,
            saveSeedTutorialPart1 = seedTutorialPart1Bool,
            saveSeedTutorialPart2 = seedTutorialPart2Bool,
            saveStartedFellaCreatorProduction = startedProductionOfFellaCreatorBool,
            saveInteractedWithFellaCreator = interactedWithFellaCreatorBool,

            saveTutorial_axeExpandDone = axeComplete,
            saveTutorial_sickleHarvestDone = sickleComplete,
            saveTutorial_markForHarvestDone = harvestTutComplete,
            saveTutorial_buildDestructionDone = buildingDestroyComplete,
            saveTutorial_buildMoveDone = buildingMoveComplete,
            saveTutorial_AutoSeederDone = autoSeederComplete,
            saveFishingMinigamePart1Tut = fishMiniComplete,
            saveFishingMinigamePart2Tut = fishMini2Complete,
            saveWaterPlantTut = waterPlantTutComplete,


            saveShimmer_Inventory = hasShimmerInventory,
            saveShimmer_Progress = hasShimmerProgress,

            // OPTIONS
            saveFPSIndex = cacheFPSIndex,
            saveVsync = cacheVsync,
            savedFPS = cacheSavedFPS,
            // WINDOW POS, TOP_MOST, RESOLUTION, FULLSCREEN/WINDOWED, LAST STRIP
            saveWindowed = cacheWindowed,
            saveFullscreen = cacheFullScreen,
            saveTopMost = cacheForceTopMost,
            saveWindowPos = cacheWindowPos,
            savePreviousStripType = cachePreviousStripType,
            saveWindowSize = cacheWindowRes,
            // MUTE
            saveMuteMasterOnUnfocus = cacheMuteMaster,
            saveMuteMusicOnUnfocus = cacheMuteMusic,
            saveMuteSFXOnUnfocus = cacheMuteSFX,
            saveMuteWeatherOnUnfocus = cacheMuteWeather,

            earlyPopupHasBeenSeen = cachedPopupSeen0,

            saveWindowStripType = cacheStripType,

            // Audio
            saveMasterVol = cacheMaster,
            saveMusicVol = cacheMusic,
            saveSFXVol = cacheSfx,
            saveWeatherVol = cacheWeather,

            saveAnchorPos = cacheAnchorPos,
            saveWidth = cacheWindowWidthPercent,
            saveHeight = cacheWindowHeightPercent,

            // Hotkeys
            savekey_inventory = (int) key_inventory.keycode,
            savekey_littleGuy = (int) key_littleGuy.keycode,
            savekey_shop = (int) key_shop.keycode,
            savekey_plantingMethod = (int) key_plantingMethod.keycode,
            savekey_buildingMode = (int) key_buildingMode.keycode,
            savekey_destructionMode = (int) key_destructionMode.keycode,
            savekey_sortVisibilityToggle = (int) key_sortVisibilityToggle.keycode,
            savekey_progressGoal = (int) key_progressGoal.keycode,
            savekey_hideHud = (int) key_hideHud.keycode,
            savekey_highlightGuys = (int) key_highlightGuys.keycode,
            savekey_seedNext = (int) key_seedNext.keycode,
            savekey_seedPrevious = (int) key_seedPrevious.keycode,
            savekey_quickSort0 = (int) key_quickSort0.keycode,
            savekey_quickSort1 = (int) key_quickSort1.keycode,
            savekey_quickSort2 = (int) key_quickSort2.keycode,
            savekey_adjustMode = (int) key_adjustMode.keycode,
            savekey_animal = (int) key_animal.keycode,
            savekey_axetool = (int) key_axeTool.keycode,
            savekey_sickletool = (int) key_sickleTool.keycode,
            savekey_journal = (int) key_journal.keycode,

            // beginning options
            saveUIScale = cacheUIScale,
            saveCurrentMonitor = cacheCurrentMonitor,
            savePanCameraByEdge = cachePanCameraWithEdge,
            
            // SETTINGS HOLDER, THOSE IN NON-AUTO SAVE RIGHT SIDE OPTIONS
            saveWindSetting = windOption,
            saveParticleSetting = particleOption,
            saveWaterQualitySetting = waterQualityOption,
            saveRenderResolution = resolutionScaleOption
        };
    }

    /// <summary>
    /// Writes saveData to savePath through a temp file, so a failed or empty write never replaces
    /// the existing save. Failures are logged and end the coroutine with yield break rather than an
    /// exception. Through CoroutineWrapper, those failures still complete the task normally. Only
    /// an exception escaping the final File.Move faults it.
    /// </summary>
    IEnumerator
        SaveCoroutine(SaveType typeSaving, SaveObject saveData, string savePath, bool runSynchronously = false) {
        // The temp file sits next to the target, so for "xEn.dat" it is "xEn.dat.tmp".
        string tempPath = savePath + ".tmp";

        if (File.Exists(tempPath)) {
            // we clean up temp files incase it failed previously
            try {
                File.Delete(tempPath);
            }
            catch (Exception ex) {
                Debug.LogError("Could not delete old temp file: " + ex.Message);
            }
        }

        Debug.Log(
            $"coroutine with type {typeSaving} started");
        // SaveSystem.SaveAsync writes to the temp path, never the real one. The loop polls the
        // task once per frame, so the main thread is not blocked while it runs.
        Task saveTask = SaveSystem.SaveAsync(typeSaving, saveData, tempPath, runSynchronously);
        while (!saveTask.IsCompleted) {
            yield return null;
        }

        bool failedSaving = false;
        if (saveTask.IsFaulted) {
            Debug.LogError("Save task failed: " + (saveTask.Exception?.InnerException?.Message ??
                           saveTask.Exception?.Message));
            failedSaving = true;
            // Optional: Delete temp file if failed
            if (File.Exists(tempPath)) {
                try {
                    File.Delete(tempPath);
                }
                catch {
                }
            }
        }

        // Stops before the swap, so the previous save file stays untouched.
        if (failedSaving) {
            yield break;
        }

        Debug.Log($"Coroutine of type, {typeSaving}, finished");

        // --- ATOMIC SWAP ---
        // We check the directory one last time to make sure it exists before the Move
        string directoryPath = Path.GetDirectoryName(savePath);
        // Path.GetDirectoryName can return null or empty for a bare file name, and CreateDirectory
        // is skipped in that case.
        if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath)) {
            Directory.CreateDirectory(directoryPath);
        }

        // Check if temp file exists (It should, SaveSystem wrote it)
        if (!File.Exists(tempPath)) {
            Debug.Log($"SaveCoroutine ({typeSaving}) temp missing at '{tempPath}'");
            yield break;
        }

        // 2. SANITY CHECK: Validate the Temp File before overwrite
        try {
            // Reads the whole file only to check its length. A zero-byte temp is deleted and the
            // old save is kept.
            var bytes = File.ReadAllBytes(tempPath);
            if (bytes.Length == 0) {
                Debug.LogError("Temp file is empty, aborting replace.");
                File.Delete(tempPath);
                yield break;
            }
        }
        catch (Exception ex) {
            Debug.LogError("Temp file validation failed: " + ex.Message);
            yield break;
        }


        // Perform the Atomic Replace
        if (File.Exists(savePath)) {
            // File.Replace is given no backup path, so the old contents are not kept anywhere once
            // the swap succeeds.
            try {
                // Replace() is safer because it keeps the file open on disk level (on Windows), avoiding other processes stealing it
                File.Replace(tempPath, savePath, null);
            }
            catch (Exception ex) {
                Debug.LogError(
                    $"Replace failed ({typeSaving}): {ex.Message}. Fallback to Move.");
                // Fallback if Replace fails (common on cross-volume mounts or network drives)
                try {
                    // If the Move fails after the Delete, the old save is already gone and the
                    // data exists only in the temp file, which the next call's cleanup at the top
                    // deletes.
                    File.Delete(savePath);
                    File.Move(tempPath, savePath);
                }
                catch (Exception ex2) {
                    Debug.LogError(
                        $"Fallback move failed ({typeSaving}): " + ex2.Message);
                }
            }
        }
        else {
            // No previous file, simple move
            File.Move(tempPath, savePath);
        }
    }

    /// <summary>
    /// Lets a coroutine be awaited. The coroutine runs on the singleton's Unity coroutine
    /// scheduler, and the returned task completes when it ends. Requires instance to be non-null.
    /// </summary>
    public static Task RunCoroutineAsTask(IEnumerator coroutine) {
        var tcs = new TaskCompletionSource<object>();

        instance.StartCoroutine(CoroutineWrapper(coroutine, tcs));
        return tcs.Task;
    }

    /// <summary>
    /// Steps the inner coroutine by hand, because an exception thrown inside StartCoroutine would
    /// otherwise only be logged by Unity and never reach the task.
    /// </summary>
    private static IEnumerator CoroutineWrapper(IEnumerator coroutine, TaskCompletionSource<object> tcs) {
        while (true) {
            // If an exception occurred, propagate it through the Task before yielding
            try {
                // MoveNext sits inside the try because C# does not allow yield return inside a try
                // that has a catch. Only the step is guarded, and the yield happens outside it.
                if (!coroutine.MoveNext()) break;
            }
            catch (Exception exception) {
                tcs.SetException(exception);
                yield break;
            }

            // Passes the inner yield value on to Unity, so a null waits one frame and nested yield
            // instructions keep their meaning.
            yield return coroutine.Current;
        }

        tcs.SetResult(null);
    }

    /// <summary>
    /// Builds fresh save data and writes the main file, the menu file or both at once, depending on
    /// typeToSave. Returns without doing anything if there is no instance or a save is already
    /// running.
    /// </summary>
    public static async Task DoSave(SaveType typeToSave, bool runSynchronously = false) {
        // method does both the Main and MainMenu save so we'll have both still the same.
        bool localChangesEnable = typeToSave == SaveType.Both;
        bool localChangesMenuEnable = typeToSave == SaveType.Main;
        bool localChangesMainMenuEnable = typeToSave == SaveType.Menu;

        if (instance == null) {
            Debug.LogError("SaveManager instance is null.");
            return;
        }

        // These early returns sit outside the try, so the finally below does not run for them and
        // leaves saving and timeSinceLastSave as they were.
        if (saving) {
            Debug.LogWarning("Save already in progress.");
            return;
        }

        saving = true;

        try {
            // Slot 0 uses the plain file name, and any other slot gets a prefix. With slot 2 and
            // "save.txt", the main file is ".../2_saveEn.dat" and the menu file is
            // ".../main_saveEn.dat".
            string iterationText = instance.currentSaveSlotSelected == 0
                ? ""
                : $"{instance.currentSaveSlotSelected}_";

            string mainSaveGamePath =
                Application.persistentDataPath + "/" + iterationText + instance.currentSaveTxt;
            string mainMenuSaveGamePath = Application.persistentDataPath + "/" + "main_" + instance.currentSaveTxt;

            var saveFilePath =
                mainSaveGamePath.Contains(".txt") ? mainSaveGamePath.Replace(".txt", "En.dat") : mainSaveGamePath;
            var menuSaveFilePath =
                mainMenuSaveGamePath.Contains(".txt") ? mainMenuSaveGamePath.Replace(".txt", "En.dat") : mainMenuSaveGamePath;

            // transfer to new asyncing method
            SaveObject[] outputs =
                instance.NewSave(out bool savedSuccessfullyMain, out bool savedSuccessfullyMOMain, out bool successfullyMenu);

            var listOfConcurrentTasks = new List<Task>();
            if ((localChangesEnable || localChangesMenuEnable) && savedSuccessfullyMain) {
                listOfConcurrentTasks.Add(RunCoroutineAsTask(instance.SaveCoroutine(SaveType.Main, outputs[0],
                    saveFilePath, runSynchronously)));
            }

            if ((localChangesEnable || localChangesMainMenuEnable) && savedSuccessfullyMOMain) {
                listOfConcurrentTasks.Add(RunCoroutineAsTask(instance.SaveCoroutine(SaveType.Menu, outputs[1],
                    menuSaveFilePath, runSynchronously)));
            }



            // Both writes run interleaved on the main thread as coroutines. With an empty list,
            // for example when neither part succeeded, this completes at once. A faulted write
            // surfaces here and is logged by the catch.
            await Task.WhenAll(listOfConcurrentTasks);

            Debug.Log("Save fully complete for all types.");
            
        }
        catch (Exception ex) {
            Debug.LogError("DoSave error: " + ex.Message);
        }
        finally {
            // Runs after any failure inside the try, so a failed save never leaves saving stuck at
            // true.
            saving = false;
            instance.timeSinceLastSave = 0;
        }
    }

    /// <summary>
    /// Reloads the active scene by its build index and sets resetingMap first, so the flag is
    /// already set before the reload starts.
    /// </summary>
    public void ResetMap() {
        resetingMap = true;

        Scene scene = SceneManager.GetActiveScene();
        SceneManager.LoadScene(scene.buildIndex);
        Debug.Log("Load Scene Again: " + scene.name);
    }

    /// <summary>
    /// Spawns the first count saved carry items, spreading the work across frames. count must not
    /// exceed items.Count, or indexing throws.
    /// </summary>
    async Awaitable SpawnCarryItemsInChunks(Dictionary<string, Item> allItemDict, List<SaveCarryItems> items,
        int count) {
        for (int i = 0; i < count; i++) {
            // An unknown id gives no item, and SpawnItem then spawns nothing. Loaded items land
            // tagged Carry; AllStartStuff adds them to the carry lists.
            allItemDict.TryGetValue(items[i].id, out var item);
            manager.SpawnItemWithBounce(0f, items[i].pos, 0f, null, item, true);

            // The check is true at i = 0, so a frame passes right after the first item and then
            // after every 60 more. For count = 150, the loop waits after items 0, 60 and 120.
            if (i % 60 == 0) {
                await Awaitable.NextFrameAsync();
            }
        }
    }

    /// <summary>Sets the load percentage global and then sets the display slider with that information.</summary>
    /// <param name="addAmount">How much additional progress was made</param>
    public static void CheckLoadProgress(int addAmount = 0) {
        // The total is updated even when there is no instance, so progress reported before the UI
        // exists is still counted once the slider appears.
        loadPercentage += addAmount;

        if (instance == null) {
            return;
        }

        // loading slider
        instance.loadSlider.maxValue = loadMax;

        // Two values are written in a row, and 0.28 is the one left in place.
        instance.backgroundSliderImage.pixelsPerUnitMultiplier = 0.27f;
        instance.backgroundSliderImage.pixelsPerUnitMultiplier = 0.28f;
        instance.loadSlider.value = loadPercentage;
    }
}
