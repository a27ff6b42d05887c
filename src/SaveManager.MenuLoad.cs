/*
 * Loads the main menu at startup from whatever save files sit in Application.persistentDataPath.
 * LoadMenuStuff checks four candidate file names. When one exists and noLoadNSave is off, it
 * frames the menu camera, fills the save-slot cards through CheckNSetSaveFileSlots and applies
 * stored settings through LoadMainMenuStuff. Otherwise it picks a language from the operating
 * system and builds the first-run menu in StartStuffNoSave. MoveCamera is the coroutine both paths
 * use to ease the camera onto the menu tree. State is shared through the manager instance,
 * Manager's static fields, and the flags doneWithInitialLoad and loadedMainMenuFile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SaveManager;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;


public partial class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Decides between the saved-game menu and the first-run menu, and on both paths ends by
    /// setting doneWithInitialLoad and clearing SplashScreenHandler.firstLoadHold. Being async
    /// void, it can't be awaited by callers; the first-run branch yields frames before those flags
    /// change.
    /// </summary>
    public async void LoadMenuStuff()
    {
        // Vsync is switched off so the 240 target frame rate can apply, since Unity ignores
        // targetFrameRate while vSyncCount is non-zero.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 240;
        // Captured once here and passed on, so SetupMenuForest and StartStuffNoSave use this
        // frame's delta rather than that of the frame they later run in.
        float delta = Time.deltaTime;
        ManagerNullCheck();
        //check for save files in the users files
        string testString = "/main_" + currentSaveTxt;
        string testS = testString.Contains(".txt") ? testString.Replace(".txt", "En.dat") : testString;
        string testString2 = "/" + currentSaveTxt;
        string testS2 = testString2.Contains(".txt") ? testString2.Replace(".txt", "En.dat") : testString2;
        string testString3 = "/1_" + currentSaveTxt;
        string testS3 = testString3.Contains(".txt") ? testString3.Replace(".txt", "En.dat") : testString3;
        string testString4 = "/2_" + currentSaveTxt;
        string testS4 = testString4.Contains(".txt") ? testString4.Replace(".txt", "En.dat") : testString4;
        string path = Application.persistentDataPath;

        // The main_ file is checked on its own, while the slot files are checked separately so
        // newTest can record which slot was found.
        bool savefileExists = File.Exists(path + testS);

        bool check1 = File.Exists(path + testS2);
        bool check2 = File.Exists(path + testS3);
        bool check3 = File.Exists(path + testS4);
        string newTest = "";
        bool foundFileSlot = false;
        // Order matters here. The plain name wins over 1_, and 1_ wins over 2_, so newTest holds
        // the lowest-numbered slot whose En.dat file exists.
        if (check1)
        {
            newTest = testString2;
            foundFileSlot = true;
        }
        else if (check2)
        {
            newTest = testString3;
            foundFileSlot = true;
        }
        else if (check3)
        {
            newTest = testString4;
            foundFileSlot = true;
        }

        // noLoadNSave sends the load to the first-run path even when save files exist.
        if ((savefileExists || foundFileSlot) && !manager.noLoadNSave)
        {
            manager.SetupMenuForest(delta);
            CloudTransitions cloudTransitions = CloudTransitions.instance;
            bool foundCloud = false;
            // foundCloud is true whenever the singleton was not set, whether or not the scene
            // search then finds an object; it picks the camera's start side below.
            if (cloudTransitions == null)
            {
                foundCloud = true;
                cloudTransitions = FindAnyObjectByType<CloudTransitions>();
            }


            //camera move
            Vector3 modifiedPos = new Vector3(manager.treeMenuCenter.x, manager.treeMenuCenter.y, manager.cameraTransform.position.z);
            // The camera starts 4 units to one side and MoveCamera eases it back. The same
            // position and offset are handed to the cloud transitions.
            Vector3 cloudMoveOffset = new Vector3(4, 0, 0);
            if (cloudTransitions != null)
            {
                cloudTransitions.middleMainMenuPos = modifiedPos;
                cloudTransitions.mainMenuPosAdjustment = cloudMoveOffset;
            }
            manager.buttonListObject.transform.parent.parent.gameObject.SetActive(false);
            // The camera starts left of the tree (-4 on x), except when the singleton existed and
            // reports comingBack, in which case it starts right (+4). Short-circuiting means
            // cloudTransitions is never read when foundCloud is true.
            manager.cameraTransform.position = modifiedPos + ((foundCloud || (!foundCloud && !cloudTransitions.comingBack)) ? -cloudMoveOffset : cloudMoveOffset);
            // fixedDeltaTime is the step interval here; MoveCamera explains how the step sets the
            // easing speed.
            StartCoroutine(MoveCamera(manager.cameraTransform, modifiedPos, Time.fixedDeltaTime));

            // This call is not awaited because the method is async void. Slot cards keep filling
            // after LoadMenuStuff moves on, finishing as their SaveSystem.LoadAsync calls return.
            CheckNSetSaveFileSlots(manager);


            string pathM = Application.persistentDataPath + (savefileExists ? testString : newTest);
            bool isThisModified = File.Exists(pathM.Contains(".txt") ? pathM.Replace(".txt", "En.dat") : pathM);

            if (!isThisModified)
            {
                File.ReadAllText(pathM);
            }

            bool useAutoSaveForPrelim = false;

            try
            {
                if (useAutoSaveForPrelim)
                {
                    string lpath = newTest;
                    string testString2b = lpath.Remove(0, 1);
                    Debug.LogWarning($"New string for checking auto save is {testString2b}");
                    File.ReadAllText(Application.persistentDataPath + "/autosave_" + testString2b);
                }

            }
            catch (Exception e)
            {
                Debug.LogError($"Failed To Load, issue with Auto Save File, {e.Message}");
            }

            // Tries the same four names as the checks above, with main_ first. This branch runs
            // only after one of those same En.dat paths was found, so at least one existed when
            // checked.
            string[] paths = new string[] { "/main_" + currentSaveTxt, "/" + currentSaveTxt, "/1_" + currentSaveTxt, "/2_" + currentSaveTxt };
            SaveObject saveObject = null;

            foreach (var p in paths)
            {
                string full = path + (p.Contains(".txt") ? p.Replace(".txt", "En.dat") : p);
                if (File.Exists(full))
                {
                    // Only the first match is loaded; later names are ignored even when present.
                    saveObject = SaveSystem.Load(path: full);
                    Debug.Log($"[SaveSystem] Loaded tutorial-related data from fallback: {full}");
                    break;
                }
            }

            // Applies window, audio, keybind and tutorial settings from that save before any slot
            // is chosen.
            LoadMainMenuStuff(manager, saveObject);






            // Access audio manager
            if (!Manager.audioManagerSet)
            {
                // Manager.audioManager and audioManagerSet are static, so the lookup is cached
                // across calls. The singleton is preferred over a scene search.
                if (AudioManager.instance == null)
                {
                    Manager.audioManager = FindAnyObjectByType<AudioManager>();
                }
                else
                {
                    Manager.audioManager = AudioManager.instance;
                }
                if (Manager.audioManager != null)
                {
                    Manager.audioManagerSet = true;
                }
            }
            else if (Manager.audioManager == null)
            {
                // A destroyed AudioManager compares equal to null in Unity, so the flag is cleared
                // and the next call searches again.
                Manager.audioManagerSet = false;
            }

            if (Manager.audioManagerSet)
            {
                Manager.audioManager.FadeAudioSources();
            }
        }
        else
        {

            // Keeps the splash screen held while the first-run menu is built; the hold is released
            // at the end of the method.
            SplashScreenHandler.firstLoadHold = true;
            // The language is taken from the operating system only on this path, when no usable
            // save was found.
            CheckForAutoLanguage();

            // Slot 0 is the slot whose file name has no numeric prefix in CheckNSetSaveFileSlots.
            currentSaveSlotSelected = 0;
            manager.mainMenu.gameObject.SetActive(false);
            manager.RemoveAllMenuObjects();
            // Waits one frame after hiding and removing the menu objects before the first-run
            // setup starts.
            await Awaitable.NextFrameAsync();
            // With fastLoad set to true, StartStuffNoSave takes the cloud-cover path unless a
            // return-to-menu transition is in progress.
            await StartStuffNoSave(true, delta);

           

            // These run after StartStuffNoSave returns, so they take effect after anything set
            // during it, including its LoadSettings call.
            manager.saveFPSIndex = 2;
            manager.ChangeFPS(0);


        }

        // Reached on both paths. On the save path, slot cards may still be loading at this point.
        doneWithInitialLoad = true;
        SplashScreenHandler.firstLoadHold = false;
    }



    public static async Awaitable WatchCheckWait(Stopwatch watch)
    {
        watch.Stop();
    }

    /// <summary>
    /// Builds the menu when there is no save, or when coming back from a game. With fastLoad set
    /// and no return in progress, it runs the cloud-cover intro and the camera slide. Otherwise the
    /// cloud return is stopped and the camera stays where the return placed it.
    /// </summary>
    public async Awaitable StartStuffNoSave(bool fastLoad, float delta)
    {
        CloudTransitions cloudTransitions = CloudTransitions.instance;
        if (cloudTransitions == null)
        {
            cloudTransitions = FindAnyObjectByType<CloudTransitions>();
        }
        // Resets every sickle and axe tool object to unit scale and hides both tool parents before
        // the menu shows.
        for (int i = 0; i < this.manager.sickleToolObjectList.Count; i++)
        {
            this.manager.sickleToolObjectList[i].transform.localScale = new Vector3(1f, 1f, 1f);
        }
        for (int i = 0; i < this.manager.axeToolObjectList.Count; i++)
        {
            this.manager.axeToolObjectList[i].transform.localScale = new Vector3(1f, 1f, 1f);
        }
        this.manager.sickleToolParentObject.SetActive(false);
        this.manager.axeToolParentObject.SetActive(false);


        this.manager.CheckShowListTut();


        // The greeting runs only on a fresh start, not while the clouds report a return to the
        // menu.
        if (cloudTransitions == null || !cloudTransitions.comingBack)
        {


            this.manager.CallShowMainMenu();
            // Despite its name, this flag becomes true only when no voice could be played: either
            // the scene has no AudioManager, or the AudioManager has no "MainMenu" child.
            bool hasNotBeenCalledBefore = false;
            if (FindAnyObjectByType<AudioManager>() != null)
            {
                Transform mainmenuStuff = FindAnyObjectByType<AudioManager>().transform.Find("MainMenu");
                if (mainmenuStuff != null)
                {
                    // Each child with an AudioSource is stopped and then plays the voice clip for
                    // the current language once. Children without an AudioSource are skipped.
                    foreach (Transform transform in mainmenuStuff)
                    {
                        if (transform.GetComponent<AudioSource>() != null)
                        {
                            transform.GetComponent<AudioSource>().Stop();
                            AudioClip audioChosen = null;
                            AudioSource audio = transform.GetComponent<AudioSource>();
                            // These numbers follow LanguageHandler.currentLanguageNum, the same
                            // numbering CheckForAutoLanguage passes to ChangeLanguage.
                            int index = manager.GetComponent<LanguageHandler>().currentLanguageNum;
                            // Language number 5 has no case of its own and so falls to the English
                            // voice, along with every other number not listed.
                            switch (index)
                            {
                                case 0:
                                    audioChosen = transform.GetComponent<VoiceOverLanguageHolder>().voiceEnglish;
                                    break;
                                case 1:
                                    audioChosen = transform.GetComponent<VoiceOverLanguageHolder>().voiceChineseTrad;
                                    break;

                                case 2:
                                    audioChosen = transform.GetComponent<VoiceOverLanguageHolder>().voiceChineseSimpl;
                                    break;

                                case 3:
                                    audioChosen = transform.GetComponent<VoiceOverLanguageHolder>().voiceGerman;
                                    break;
                                case 4:
                                    audioChosen = transform.GetComponent<VoiceOverLanguageHolder>().voiceSpanish;
                                    break;
                                default:
                                    audioChosen = transform.GetComponent<VoiceOverLanguageHolder>().voiceEnglish;
                                    break;
                            }

                            // PlayOneShot leaves the source's own assigned clip untouched.
                            audio.PlayOneShot(audioChosen);
                        }
                    }

                }
                else
                {
                    hasNotBeenCalledBefore = true;
                }
            }
            else
            {
                hasNotBeenCalledBefore = true;
            }
            // When no voice was played, the intro waits 2 seconds before MainMenuHolder.Intro
            // runs.
            if (hasNotBeenCalledBefore)
            {
                await Awaitable.WaitForSecondsAsync(2f);
                this.manager.mainMenu.GetComponent<MainMenuHolder>().Intro();
            }
        }

        this.manager.displayingMainMenu = true;

        this.manager.anchorObject.SetActive(false);
        this.manager.displayingOnBoardWindow = false;

        // During a return to the menu, this polls once per frame until the shadow transition
        // closes. It then snaps the camera to the stored middle position, keeping the camera's z.
        if (cloudTransitions != null && cloudTransitions.comingBack && cloudTransitions.menuTransitionState == ETransitionNMenu.ReturningToMenu)
        {
            while (cloudTransitions.shadowTransitionIsOpen)
            {
                await Awaitable.NextFrameAsync();
            }

            this.manager.cameraTransform.position = new Vector3(cloudTransitions.middleMainMenuPos.x, cloudTransitions.middleMainMenuPos.y, manager.cameraTransform.position.z);
        }


        // z comes from the camera's current position, so only x and y move toward the tree centre.
        Vector3 targetPos = new Vector3(this.manager.treeMenuCenter.x, this.manager.treeMenuCenter.y, manager.cameraTransform.position.z);


        // A slow load or an active return ends the cloud return here and skips the intro. The else
        // branch is the first-run fast path.
        if (!fastLoad || (cloudTransitions != null && cloudTransitions.comingBack && cloudTransitions.menuTransitionState == ETransitionNMenu.ReturningToMenu))
        {
            cloudTransitions.StopReturnToMenu();
        }
        else
        {
            manager.SetupMenuForest(delta);
            manager.buttonListObject.transform.parent.parent.gameObject.SetActive(false);
            // DefaultCloudParent is looked up only when a cloud transitions object exists.
            Transform test = cloudTransitions != null ? cloudTransitions.transform.Find("DefaultCloudParent") : null;

            if (cloudTransitions)
            {
                // The cloud parent is lifted one unit while the clouds cover the screen, after a
                // 0.8 second pause. It is set back to the origin once the clouds have left.
                test.gameObject.transform.position = Vector3.up;
                await Awaitable.WaitForSecondsAsync(0.8f);
                cloudTransitions.CloudsCoverScreen();
                cloudTransitions.touchingMiddle = false;
                cloudTransitions.middleMainMenuPos = targetPos;
                // Waits at the end of each frame for as long as the check reports clouds within
                // the screen bounds.
                while (cloudTransitions.CheckIfCloudsOnScreenBounds())
                {
                    await Awaitable.EndOfFrameAsync();
                }
                if (cloudTransitions != null)
                {

                    test.gameObject.transform.position = Vector3.zero;
                }

                var watch = Stopwatch.StartNew();

                _ = WatchCheckWait(watch);
                // On this path the camera starts 4 units right of the target. MoveCamera slides it
                // back, stepping with the delta captured when the load began.
                manager.cameraTransform.position = targetPos + new Vector3(4, 0, 0);
                StartCoroutine(MoveCamera(manager.cameraTransform, targetPos, delta));

                // The object hidden here is the grandparent of littleGuyHolder's parent, taken
                // through two parent hops.
                var holder = manager.littleGuyHolder.parent.gameObject.transform.parent.gameObject;
                if (holder != null)
                {
                    holder.SetActive(false);
                }


                // Settings are loaded only on this fast path; the other branch leaves them as they
                // were.
                manager.LoadSettings();

                // Zoom is reset and every display type deselected, so the menu opens unzoomed with
                // nothing selected.
                this.manager.zoomOutPercent = 0;
                this.manager.zoomOutPercentFromShift = 0;
                this.manager.ClickDeselectDisplayType(DisplayType.all);
                if (!this.manager.hasNotDisplayedFirstPopup)
                    this.manager.hasNotDisplayedFirstPopup = true;
                this.manager.CheckDefaultOpenWindows();
                this.manager.CheckTeleportInstantAfterXTime();
            }
        }
    }

    /// <summary>
    /// Each step waits delta seconds, adds delta / 0.7 to timer, eases timer with
    /// Manager.EaseOutSine, and lerps from the camera's current spot toward targetPos. With delta =
    /// 0.02, timer grows by about 0.0286 per step and reaches 1 after 35 steps, close to 0.7
    /// seconds. Because each lerp starts from the already moved position, most of the gap closes
    /// early. Vector3.Lerp clamps t to the range 0 to 1, so once the eased value reaches 1, the
    /// camera lands exactly on targetPos and the loop ends.
    /// </summary>
    public System.Collections.IEnumerator MoveCamera(Transform camera, Vector3 targetPos, float delta)
    {
        float timer = 0f;
        // One WaitForSeconds is reused for every step instead of allocating a new one each time.
        WaitForSeconds _waitForSecondsDelta = new WaitForSeconds(delta);
        while (true)
        {
            yield return _waitForSecondsDelta;
            if (camera.position != targetPos)
            {
                timer += (delta / 0.7f);
                float t = Manager.EaseOutSine(timer);
                camera.position = Vector3.Lerp(camera.position, targetPos, t);

                if (camera.position == targetPos)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Maps the operating system's language to a fixed language number for
    /// LanguageHandler.Instance.ChangeLanguage, returning on the first match. Any system language
    /// not listed leaves the current language unchanged. Errors are logged rather than thrown, so a
    /// failing switch does not stop the first-run load.
    /// </summary>
    void CheckForAutoLanguage()
    {
        try
        {
            var lang = Application.systemLanguage;


            if (lang == SystemLanguage.ChineseSimplified)
            {
                LanguageHandler.Instance.ChangeLanguage(2);
                return;
            }
            if (lang == SystemLanguage.Russian)
            {
                LanguageHandler.Instance.ChangeLanguage(10);
                return;
            }
            if (lang == SystemLanguage.Ukrainian)
            {
                LanguageHandler.Instance.ChangeLanguage(12);
                return;
            }
            if (lang == SystemLanguage.French)
            {
                LanguageHandler.Instance.ChangeLanguage(5);
                return;
            }
            if (lang == SystemLanguage.Spanish)
            {
                LanguageHandler.Instance.ChangeLanguage(4);
                return;
            }
            if (lang == SystemLanguage.Portuguese)
            {
                // Portuguese is split by the machine's standard UTC offset, which ignores daylight
                // saving. An offset of -2 hours or lower, such as -3, picks 8; anything else, such
                // as 0 or +1, picks 7. Hours truncates, so -2:30 counts as -2.
                if (System.TimeZoneInfo.Local.BaseUtcOffset.Hours <= -2)
                {
                    LanguageHandler.Instance.ChangeLanguage(8);
                    return;
                }
                LanguageHandler.Instance.ChangeLanguage(7);
                return;
            }
            if (lang == SystemLanguage.German)
            {
                LanguageHandler.Instance.ChangeLanguage(3);
                return;
            }
            if (lang == SystemLanguage.Italian)
            {
                LanguageHandler.Instance.ChangeLanguage(14);
                return;
            }
            if (lang == SystemLanguage.Korean)
            {
                LanguageHandler.Instance.ChangeLanguage(9);
                return;
            }
            if (lang == SystemLanguage.Polish)
            {
                LanguageHandler.Instance.ChangeLanguage(11);
                return;
            }
            if (lang == SystemLanguage.Turkish)
            {
                LanguageHandler.Instance.ChangeLanguage(13);
                return;
            }
            if (lang == SystemLanguage.Japanese)
            {
                LanguageHandler.Instance.ChangeLanguage(6);
                return;
            }
            if (lang == SystemLanguage.Hungarian)
            {
                LanguageHandler.Instance.ChangeLanguage(15);
            }
            return;

        }
        catch (Exception e)
        {
            Debug.LogError($"CheckForAutoLanguage() Error, message={e.Message}");
        }
    }

    /// <summary>
    /// Fills one card per entry in saveSlotsRef from the matching save file, preferring the En.dat
    /// form. A found file turns on the filled layout, showing farm name, creation date, file size,
    /// little guy count, playtime and progress. A missing file shows the empty layout. Any
    /// section's catch that breaks stops the loop, so later cards are left as they were.
    /// </summary>
    async void CheckNSetSaveFileSlots(Manager manager)
    {
        for (int i = 0; i < saveSlotsRef.Count; i++)
        {
            var slot = saveSlotsRef[i];
            // Each lookup yields null when its parent is null or the named child is absent.
            var mainSection = slot != null ? slot.transform.Find("MainSection") : null;
            Transform innerBack = mainSection != null ? mainSection.transform.Find("InnerBack") : null;
            Transform trackCan = slot != null ? slot.transform.Find("Trashcan") : null;
            Transform holderOfSlotDet = innerBack != null ? innerBack.transform.Find("HolderOfFilledSlot") : null;
            Transform emptyDetails = innerBack != null ? innerBack.transform.Find("EmptySlotText") : null;
            Transform infoPanel = holderOfSlotDet != null ? holderOfSlotDet.transform.Find("InfoPanel") : null;

            // With currentSaveTxt = "save.txt", slot 0 reads "/save.txt" and slot 2 reads
            // "/2_save.txt". Their En.dat forms are "/saveEn.dat" and "/2_saveEn.dat".
            string testString = i == 0 ? "" : $"{i}_";
            testString += currentSaveTxt;
            string path = Application.persistentDataPath + "/" + testString;
            // Replace runs here without a Contains check. When there is no ".txt", it returns the
            // path unchanged and both paths are equal.
            string modifiedPath = path.Replace(".txt", "En.dat");
            bool modifiedExists = File.Exists(modifiedPath);
            if ((modifiedExists || File.Exists(path)) && !manager.noLoadNSave)
            {
                // The text file is read only when no En.dat file exists; otherwise the loaders
                // below read the En.dat path.
                string readText = !modifiedExists ? File.ReadAllText(path) : "";
                bool shouldNotUse = false;
                string altStringToConvert = "";
                bool isThisHex = false;
                try
                {
                    if (!modifiedExists)
                    {
                        // Text accepted by IsValidHexForHexToBase64 goes through the chain of
                        // conversions below, and the result is parsed as JSON. Other text is left
                        // to SaveSystem.LoadAsync.
                        isThisHex = IsValidHexForHexToBase64(readText);
                        if (isThisHex)
                        {
                            string str1 = HexToBase64(readText), str2 = Base64Decode(str1), str3 = Rot13(str2), str4 = Rot47(str3), final = Rot39(str4);
                            altStringToConvert = final;
                        }

                    }
                }
                catch (Exception e)
                {
                    // A throw from the conversion chain comes after isThisHex was set to true, so
                    // the autosave_ text read below is what gets parsed as JSON.
                    Debug.LogError($"Failed To Load, issue with Encoded Save File, {e.Message}");
                    shouldNotUse = true;
                }

                try
                {
                    // If IsValidHexForHexToBase64 itself threw, isThisHex stays false. The
                    // autosave text read here is then unused, and LoadAsync reads the original
                    // path.
                    if (shouldNotUse)
                    {
                        altStringToConvert = File.ReadAllText(Application.persistentDataPath + "/autosave_" + testString);
                    }

                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed To Load, issue with Auto Save File, {e.Message}");
                }

                SaveObject saveObject = null;
                // JsonUtility.FromJson builds the SaveObject from the converted or autosave text.
                // For an En.dat file or non-hex text, SaveSystem.LoadAsync reads the chosen file
                // instead.
                if (isThisHex)
                {
                    saveObject = JsonUtility.FromJson<SaveObject>(altStringToConvert);
                }
                if (!isThisHex && saveObject == null)
                {
                    saveObject = await SaveSystem.LoadAsync(path: modifiedExists ? modifiedPath : path);
                }

                holderOfSlotDet.gameObject.SetActive(true);
                emptyDetails.gameObject.SetActive(false);
                trackCan.gameObject.SetActive(true);

                var saveSlotText = holderOfSlotDet != null ? holderOfSlotDet.transform.Find("SaveslotText") : null;
                if (saveSlotText != null)
                {
                    var t = saveSlotText.GetComponent<TMP_Text>();
                    if (t != null)
                    {
                        t.SetText(saveObject.playerSetFarmName);
                    }
                }


                //Date goes here [B]
                DateTime creationTime = File.GetCreationTime(!modifiedExists ? path : modifiedPath);
                // Creation time and size come from whichever file was read, with the En.dat file
                // taking precedence.
                long fileSize = new FileInfo(!modifiedExists ? path : modifiedPath).Length;


                var dateText = infoPanel.Find("DateText").GetComponent<TMP_Text>();
                if (dateText != null)
                {
                    dateText.SetText(creationTime.ToShortDateString());
                }

                try
                {
                    var sizeText = infoPanel.Find("SizeText").GetComponent<TMP_Text>();
                    // Above 1 MB, the size is rounded up to one decimal in MB; otherwise it is
                    // rounded up to whole KB. For example, 2,500,000 bytes is 2441.4 KB, or 2.384
                    // MB, which shows as "2.4 MB". 300,000 bytes is 292.97 KB, which shows as "293
                    // KB".
                    float sizeKB = fileSize / 1024f, sizeMB = sizeKB / 1024f;
                    bool bigFile = sizeMB > 1;
                    float finalFloat = bigFile ? Mathf.Ceil(sizeMB * 10) / 10f : Mathf.Ceil(sizeKB);

                    if (sizeText != null) sizeText.SetText(finalFloat.ToString() + " " + (bigFile ? "MB" : "KB"));
                }
                catch (Exception e)
                {
                    Debug.LogError("LoadMenuStuff() : Error, message=" + e.Message);
                }



                //Guy Number Section[B]
                if (saveObject == null)
                {
                    Debug.LogError("SaveObject is Still null when needed to be used");
                }

                try
                {
                    if (manager.littleGuys.Count > 0)
                    {
                        manager.littleGuys.Clear();
                    }
                    // Prefers saveLittleGuysList when it has entries, else the saveLittleGuys
                    // array as a list. With both missing, newWay is null and the count text is
                    // left unchanged; c's fallback of 1 is never displayed.
                    List<SaveLittleGuyInfo> newWay = saveObject.saveLittleGuysList != null && saveObject.saveLittleGuysList.Count > 0 ? saveObject.saveLittleGuysList : (saveObject.saveLittleGuys != null ? saveObject.saveLittleGuys.ToList() : null);
                    int c = newWay != null ? newWay.Count : 1;

                    if (newWay != null && c > 0)
                    {
                        Transform guyNumberSection = holderOfSlotDet.transform.Find("GuyNumberSection");
                        // GetChild(1) takes the section's second child as the count text; the same
                        // layout is used for the time and progress sections.
                        if (guyNumberSection != null) guyNumberSection.GetChild(1).GetComponent<TMP_Text>().SetText(c.ToString());
                    }

                }
                catch (Exception e)
                {
                    // Reports the line of the last frame in the exception's trace, which is the
                    // frame in this method. GetFileLineNumber returns 0 when no debug symbols are
                    // available.
                    var st = new StackTrace(e, true);
                    var frame = st.GetFrame(st.FrameCount - 1);
                    int p = frame.GetFileLineNumber();

                    Debug.LogError($@"Error in MENU loading @ (TilesLoad): Error, (source:{p}) " + e.Message);
                    // break leaves the whole slot loop, so slots after a failing one keep whatever
                    // they showed before.
                    break;
                }

                //Playtime[B]
                try
                {
                    // Math.Min keeps TimeSpan.FromSeconds from overflowing on a huge stored value.
                    var playtime = TimeSpan.FromSeconds(Math.Min(saveObject.savePlayTime, TimeSpan.MaxValue.TotalSeconds));
                    string playtimeString;

                    // From one day up, only days and hours are shown. For example, 93,600 s shows
                    // "1d:2h" and 86,400 s shows "1d"; minutes and seconds are dropped.
                    if (playtime.Days >= 1)
                    {
                        var parts = new List<string> { $"{playtime.Days}d" };
                        if (playtime.Hours > 0) parts.Add($"{playtime.Hours}h");
                        playtimeString = string.Join(":", parts);
                    }
                    else if (playtime.TotalHours >= 1)
                    {
                        // Under a day, whole total hours plus minutes are shown. For example,
                        // 5,400 s shows "1h:30m" and 3,600 s shows "1h".
                        var parts = new List<string> { $"{(int)playtime.TotalHours}h" };
                        if (playtime.Minutes > 0) parts.Add($"{playtime.Minutes}m");
                        playtimeString = string.Join(":", parts);
                    }
                    else
                    {
                        // Under an hour, minutes and seconds are shown, skipping zero parts. For
                        // example, 75 s shows "1m:15s", 60 s shows "1m", and 0 s falls back to
                        // "0s".
                        var parts = new List<string>();
                        if (playtime.Minutes > 0) parts.Add($"{playtime.Minutes}m");
                        if (playtime.Seconds > 0) parts.Add($"{playtime.Seconds}s");
                        playtimeString = parts.Count > 0 ? string.Join(":", parts) : "0s";
                    }

                    var holder = holderOfSlotDet.transform.Find("TimeSection");
                    if (holder) holder.GetChild(1).GetComponent<TMP_Text>().SetText(playtimeString);

                }
                catch (Exception e)
                {
                    Debug.LogError("Error in MENU loading @ (Playtime): " + e.Message);
                    break;
                }


                //Progress [B]
                try
                {
                    // Progress counts achievements marked finished or unlocked in the save. It
                    // adds journal plant seeds whose Id appears in the saved shop list.
                    var allAchievements = Resources.LoadAll<Achievement>("Achievements").ToList();
                    int total = allAchievements.Count, complete = 0, tempComplete = 0;
                    if (total > 0)
                    {
                        List<SaveAchievementsInfo> saveAchievementsInfo = saveObject.saveAchievementInfosList;
                        foreach (Achievement achievement in allAchievements)
                        {
                            // Achievements with no saved entry count as not done. A null saved
                            // list makes Find throw, and the catch then ends the slot loop.
                            SaveAchievementsInfo info = saveAchievementsInfo.Find(x => x.ID == achievement.a_ID);
                            if (info != null)
                            {
                                if (info.finished || info.unlocked)
                                {
                                    tempComplete += 1;
                                }
                            }
                        }
                    }

                    complete += tempComplete;

                    // tempTotal2 starts at 1, so the seed part still adds 1 to the denominator
                    // when there is no shop list or no Journal.
                    int tempComplete2 = 0, tempTotal2 = 1;
                    List<string> savedAllAvailableItemInShop = saveObject.saveAvailableItemsInShop;
                    if (savedAllAvailableItemInShop != null && savedAllAvailableItemInShop.Count > 0)
                    {
                        Journal journal = Journal.instance != null ? Journal.instance : FindAnyObjectByType<Journal>(FindObjectsInactive.Include);
                        if (journal != null)
                        {
                            List<Item> currentItems = journal.allPlantSeeds;
                            int currentItemsCount = currentItems.Count;
                            for (int i1 = 0; i1 < currentItemsCount; i1++)
                            {
                                string a = currentItems[i1].Id;
                                if (savedAllAvailableItemInShop.Contains(a))
                                {
                                    tempComplete2 += 1;
                                }
                            }
                            tempTotal2 = currentItemsCount;
                        }
                    }
                    complete += tempComplete2;
                    // For example, 20 achievements with 5 done and 10 seeds with 4 in the shop
                    // give floor(9 / 30 * 100) = 30%. With no shop list, the result is floor(5 /
                    // 21 * 100) = 23%.
                    var per = Mathf.Floor((float)complete / (float)(total + tempTotal2) * 100f).ToString();
                    var holder = holderOfSlotDet.transform.Find("ProgressSection");
                    if (holder != null) holder.GetChild(1).GetComponent<TMP_Text>().SetText(per + "%");

                }
                catch (Exception e)
                {
                    Debug.LogError("Error in MENU loading @ (Available Shop Items): " + e.Message);
                    break;
                }
            }
            else
            {
                // When there is no file, or noLoadNSave is set, the card shows the empty text and
                // the trash can is hidden.
                holderOfSlotDet.gameObject.SetActive(false);
                emptyDetails.gameObject.SetActive(true);
                trackCan.gameObject.SetActive(false);
            }

        }

    }

    /// <summary>
    /// Copies display, window, tutorial, keybind and audio settings from saveObject into manager,
    /// Manager's statics, TransparentWindow, SettingsHolder and AudioManager, then runs manager's
    /// checks. Each try block returns early on error, which leaves loadedMainMenuFile false and
    /// skips every later section.
    /// </summary>
    void LoadMainMenuStuff(Manager manager, SaveObject saveObject)
    {


        // saveFPSIndex is taken only when savedFPS is set; otherwise the current index is kept.
        manager.savedFPS = saveObject.savedFPS;
        if (manager.savedFPS)
        {
            manager.saveFPSIndex = saveObject.saveFPSIndex;
        }
        manager.vsyncEnable = saveObject.saveVsync;
        manager.windowed = saveObject.saveWindowed;
        manager.fullScreen = saveObject.saveFullscreen;
        manager.forcedTopMost = saveObject.saveTopMost;
        manager.previousStripType = saveObject.savePreviousStripType;

        // Window position and size go into TransparentWindow's static fields rather than into an
        // instance.
        TransparentWindow.setPlaceWidth = saveObject.saveWindowPos.x;
        TransparentWindow.setPlaceHeight = saveObject.saveWindowPos.y;
        TransparentWindow.setRes = saveObject.saveWindowSize;
        Manager.interactedWithFellaCreator = saveObject.saveInteractedWithFellaCreator;
        Manager.startedProductionOfFellaCreator = saveObject.saveStartedFellaCreatorProduction;

        Manager.seedTutorialPart1 = saveObject.saveSeedTutorialPart1;
        Manager.seedTutorialPart2 = saveObject.saveSeedTutorialPart2;

        Manager.saveShowListTut = saveObject.saveShowListTutorial;
        Manager.saveRightClickTut = saveObject.saveRightClickTutorial;

        manager.muteMasterOnUnfocus = saveObject.saveMuteMasterOnUnfocus;
        manager.muteMusicOnUnfocus = saveObject.saveMuteMusicOnUnfocus;
        manager.muteSFXOnUnfocus = saveObject.saveMuteSFXOnUnfocus;
        manager.muteWeatherOnUnfocus = saveObject.saveMuteWeatherOnUnfocus;
        manager.currentStripType = saveObject.saveWindowStripType;
        manager.anchorPos = saveObject.saveAnchorPos;

        manager.currentMonitor = saveObject.saveCurrentMonitor;

        manager.panCameraWithEdge = saveObject.savePanCameraByEdge;


        manager.hasShownEarlyDemoPopup = saveObject.earlyPopupHasBeenSeen;

        Manager.tutorial_buildMoveDone = saveObject.saveTutorial_buildMoveDone;
        Manager.tutorial_buildDestructionDone = saveObject.saveTutorial_buildDestructionDone;
        Manager.tutorial_axeExpandDone = saveObject.saveTutorial_axeExpandDone;
        Manager.tutorial_sickleHarvestDone = saveObject.saveTutorial_sickleHarvestDone;
        Manager.tutorial_markForHarvestDone = saveObject.saveTutorial_markForHarvestDone;

        Manager.tutorial_autoSeederDone = saveObject.saveTutorial_AutoSeederDone;

        Manager.tutorial_fishingMinigamePart1Done = saveObject.saveFishingMinigamePart1Tut;
        Manager.tutorial_fishingMinigamePart2Done = saveObject.saveFishingMinigamePart2Tut;
        Manager.tutorial_waterPlantDone = saveObject.saveWaterPlantTut;

        manager.hasEverOpenedInventoryButton = saveObject.saveShimmer_Inventory;
        manager.hasEverOpenedProgressButton = saveObject.saveShimmer_Progress;




        // Uses the singleton when it is set, otherwise a scene search. CheckSettings then runs
        // once all four values are assigned.
        SettingsHolder settingsHolder = SettingsHolder.instance != null ? SettingsHolder.instance : FindAnyObjectByType<SettingsHolder>();
        settingsHolder.wind = saveObject.saveWindSetting;
        settingsHolder.particles = saveObject.saveParticleSetting;
        // The stored int is cast straight to the QualityLevel enum.
        settingsHolder.waterQuality = (SettingsHolder.QualityLevel)saveObject.saveWaterQualitySetting;
        settingsHolder.renderResolutionScale = saveObject.saveRenderResolution;
        settingsHolder.CheckSettings();


        try
        {

            // The saved width and height are assigned before Settings_CheckWindowWidthNHeight and
            // the other checks run.
            manager.mainLoaded = true;
            manager.windowWidthPercent = saveObject.saveWidth;
            manager.windowHeightPercent = saveObject.saveHeight;
            manager.CheckVsync();
            manager.CheckFPS();
            manager.RefreshDisplays();
            manager.CheckMainDisplayName();
            manager.Settings_CheckWindowWidthNHeight();

            manager.CheckEdgeScroll();
            manager.CheckFullScreen();
            manager.CheckWindowed();
            manager.CheckTopMost();
            manager.CallStrip();
            manager.CheckAllMutesAtStart();
        }
        catch (Exception e)
        {
            Debug.LogError("Error in loading @ (Window Width & Height Set): " + e.Message);
            return;
        }

        // The UI scale is applied only when the window block above finished without error.
        manager.Settings_UiScale.value = saveObject.saveUIScale;

        try
        {
            // A stored 0 equals KeyCode.None. Such entries are skipped and that key keeps its
            // current binding. Non-zero values are cast to KeyCode, and the shown key name is
            // refreshed.
            if (saveObject.savekey_inventory != 0)
            {
                key_inventory.keycode = (KeyCode)saveObject.savekey_inventory;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_inventory);
            }
            if (saveObject.savekey_littleGuy != 0)
            {
                key_littleGuy.keycode = (KeyCode)saveObject.savekey_littleGuy;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_littleGuy);
            }
            if (saveObject.savekey_shop != 0)
            {
                key_shop.keycode = (KeyCode)saveObject.savekey_shop;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_shop);
            }

            if (saveObject.savekey_plantingMethod != 0)
            {
                key_plantingMethod.keycode = (KeyCode)saveObject.savekey_plantingMethod;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_plantingMethod);
            }
            if (saveObject.savekey_buildingMode != 0)
            {
                key_buildingMode.keycode = (KeyCode)saveObject.savekey_buildingMode;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_buildingMode);
            }
            if (saveObject.savekey_destructionMode != 0)
            {
                key_destructionMode.keycode = (KeyCode)saveObject.savekey_destructionMode;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_destructionMode);
            }
            if (saveObject.savekey_sortVisibilityToggle != 0)
            {
                key_sortVisibilityToggle.keycode = (KeyCode)saveObject.savekey_sortVisibilityToggle;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_sortVisibilityToggle);
            }
            if (saveObject.savekey_progressGoal != 0)
            {
                key_progressGoal.keycode = (KeyCode)saveObject.savekey_progressGoal;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_progressGoal);
            }
            if (saveObject.savekey_hideHud != 0)
            {
                key_hideHud.keycode = (KeyCode)saveObject.savekey_hideHud;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_hideHud);
            }
            if (saveObject.savekey_highlightGuys != 0)
            {
                key_highlightGuys.keycode = (KeyCode)saveObject.savekey_highlightGuys;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_highlightGuys);
            }

            //seeds
            if (saveObject.savekey_seedNext != 0)
            {
                key_seedNext.keycode = (KeyCode)saveObject.savekey_seedNext;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_seedNext);
            }
            if (saveObject.savekey_seedPrevious != 0)
            {
                key_seedPrevious.keycode = (KeyCode)saveObject.savekey_seedPrevious;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_seedPrevious);
            }

            if (saveObject.savekey_quickSort0 != 0)
            {
                key_quickSort0.keycode = (KeyCode)saveObject.savekey_quickSort0;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_quickSort0);
            }
            if (saveObject.savekey_quickSort1 != 0)
            {
                key_quickSort1.keycode = (KeyCode)saveObject.savekey_quickSort1;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_quickSort1);
            }
            if (saveObject.savekey_quickSort2 != 0)
            {
                key_quickSort2.keycode = (KeyCode)saveObject.savekey_quickSort2;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_quickSort2);
            }
            if (saveObject.savekey_adjustMode != 0)
            {
                key_adjustMode.keycode = (KeyCode)saveObject.savekey_adjustMode;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_adjustMode);
            }
            if (saveObject.savekey_animal != 0)
            {
                key_animal.keycode = (KeyCode)saveObject.savekey_animal;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_animal);
            }
            if (saveObject.savekey_axetool != 0)
            {
                key_axeTool.keycode = (KeyCode)saveObject.savekey_axetool;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_axeTool);
            }
            if (saveObject.savekey_sickletool != 0)
            {
                key_sickleTool.keycode = (KeyCode)saveObject.savekey_sickletool;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_sickleTool);
            }

            if (saveObject.savekey_journal != 0)
            {
                key_journal.keycode = (KeyCode)saveObject.savekey_journal;
                KeyBoardRebind.SetKeyNameBasedOnKeyCode(key_journal);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error in loading @ (Keybinds): " + e.Message);
            return;
        }

        try
        {
            //audio
            AudioManager audio = AudioManager.instance != null ? AudioManager.instance : FindAnyObjectByType<AudioManager>();

            float m1 = saveObject.saveMasterVol, 
                m2 = saveObject.saveMusicVol, 
                m3 = saveObject.saveSFXVol, 
                m4 = saveObject.saveWeatherVol;

            // Values at or below 0 are read as decibels and turned into a linear level with
            // 10^(dB/20). For example, -6 dB gives about 0.501, -20 dB gives 0.1, -80 dB gives
            // 0.0001, and 0 dB gives 1. Values between 0 and 1 pass through unchanged as linear
            // levels.
            if (m1 <= 0f)
            {
                float dB1 = m1;
                m1 = Mathf.Pow(10f, dB1 / 20f);
                Debug.LogError($"master vol = {m1}, original:{saveObject.saveMasterVol}");
            }
            // Anything at or above 1, including a converted 0 dB, ends up as exactly 1.
            if (m1 >= 1.0f)
            {
                m1 = 1.0f;
            }

            // Music, SFX and weather volumes go through the same decibel conversion and clamp;
            // their log lines reuse the "master vol" label.
            if (m2 <= 0f)
            {
                float dB1 = m2;
                m2 = Mathf.Pow(10f, dB1 / 20f);
                Debug.LogError($"master vol = {m2}, original:{saveObject.saveMusicVol}");
            }
            if (m2 >= 1.0f)
            {
                m2 = 1.0f;
            }
            if (m3 <= 0f)
            {
                float dB1 = m3;
                m3 = Mathf.Pow(10f, dB1 / 20f);
                Debug.LogError($"master vol = {m3}, original:{saveObject.saveSFXVol}");
            }
            if (m3 >= 1.0f)
            {
                m3 = 1.0f;
            }
            if (m4 <= 0f)
            {
                float dB1 = m4;
                m4 = Mathf.Pow(10f, dB1 / 20f);
                Debug.LogError($"master vol = {m4}, original:{saveObject.saveWeatherVol}");
            }
            if (m4 >= 1.0f)
            {
                m4 = 1.0f;
            }


            audio.masterVol = m1;
            audio.musicVol = m2;
            audio.sfxVol = m3;
            audio.weatherVol = m4;



        }
        catch (Exception e)
        {
            // Reports the failing line the same way as CheckNSetSaveFileSlots, then returns before
            // loadedMainMenuFile is set.
            var st = new StackTrace(e, true);
            var frame = st.GetFrame(st.FrameCount - 1);
            int i = frame.GetFileLineNumber();

            Debug.LogError($"Error in loading @ (AudioLoad) : Error, (source:{i}) " + e.Message);
            return;
        }


        // Reached only when the window, keybind and audio sections all finished without error.
        loadedMainMenuFile = true;
    }
}
