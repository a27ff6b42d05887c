/*
 * Collects the game's live state into two SaveObject records, one for the current save slot and
 * one for menu-wide settings and tutorial flags, and returns them as a two-element array without
 * writing any file. After early exits for disabled saving and for a session that never loaded an
 * existing slot, it adds elapsed play time, reads window, audio, settings and progress values, and
 * then walks every cell of the farm tilemap's bounds. That walk builds parallel per-cell lists
 * plus tile, plant, building and fertilizer records. Each section sits in its own try block, so a
 * failing section is logged, usually clears savingFullySucceeded, and the later sections still
 * run. Finally it reads the shared menu file from disk so that one-time and tutorial flags already
 * true there stay true in both records, and it resets timeSinceLastSave.
 */
using InappropriateNameSpace;
using MessagePack;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public partial class SaveManager : MonoBehaviour
{
    

/// <summary>
/// Element 0 of the result is the slot record and element 1 the menu record, and savedMain and
/// savedMenu report which ones were filled. When the manager has saving turned off, it returns null
/// and all three out flags stay false. On a full save, savingFullySucceeded starts true and most
/// catch blocks set it false. The pies, hat, required-item and outer per-tile catches only log, so
/// failures there leave it true.
/// </summary>
SaveObject[] NewSave(out bool savedMain, out bool savedMenu, out bool savingFullySucceeded)
{
    // All out parameters get a value before the first early return, as C# requires for out
    // arguments, and false is the answer for every exit that builds nothing.
    savingFullySucceeded = false;
    savedMain = false; savedMenu = false;
    // Both slots start null. The menu-only path fills only index 1, so callers must read savedMain
    // before they use index 0.
    SaveObject[] saveObjects = new SaveObject[2];
    
    Debug.Log("Started Save");
    
    // Runs before the first read of manager, because nearly every later step dereferences it
    // directly.
    ManagerNullCheck();

    // Either manager flag ends the save here with a null array rather than an empty one.
    if (manager.noSave || manager.noLoadNSave) {
        return null;
    }

    // Only logs. With slot 999 and the main save not loaded, the method still goes on to build and
    // return the records.
    if (currentSaveSlotSelected == 999 && !manager.mainLoaded) {
        Debug.LogError("Save file trying to be overridden");
    }

    // Slot 0 gets no prefix and any other slot gets its number and an underscore. For example,
    // slot 3 with a currentSaveTxt of "x.txt" gives the file name "3_xEn.dat" under
    // persistentDataPath, while slot 0 gives "xEn.dat".
    string slotPostFix = (currentSaveSlotSelected == 0) ? "" : $"{currentSaveSlotSelected}_";
    
    //check if the file exists, and save only the menu if a load was not performed at the start of the game.
    string mainSave = (Application.persistentDataPath + "/" + slotPostFix + currentSaveTxt).Replace(".txt", "En.dat");
    // Only existence is checked. The file is not opened, so a present but unreadable slot file
    // still counts as existing.
    bool saveExists = System.IO.File.Exists(mainSave);
    // The menu-only path runs when the slot file exists, this session did not load it, and the
    // session did not start without a load file. In that case only the menu record is built, so
    // the slot's farm data is not replaced by state that never came from it. If any of the three
    // conditions fails, the method goes on to a full save.
    if (!didntHaveLoadFileAtStart && !loaded && (saveExists)) {
        // savingFullySucceeded takes NewSaveMenuOnly's result here. The saving and
        // successfullySaved fields and the play-time counters are left untouched on this path.
        SaveObject menu = NewSaveMenuOnly(out savingFullySucceeded);
        savedMenu = true;
        Debug.Log("Only Menu Was Saved Since nothing was loaded. ");

        // Only logs when the main data isn't loaded. The menu record is still returned below.
        if (!manager.mainLoaded) {
            Debug.LogError("loading wasn't successful, can't save");
        }
        
        // Index 0 stays null and savedMain stays false, which is how the caller can tell that no
        // slot record was produced.
        saveObjects[1] = menu;
        return saveObjects;
    }

    //beginning of a new save
    setNewProgressVersion = true;

    // Play time grows by the time since the last load or save. For example, a marker of 100 s and
    // a Time.time of 160 s add 60 s to playTimeSeconds and move the marker to 160, so the next
    // save counts only from here. Time.time is a float, so the difference is computed in float
    // before it is widened to double.
    float newCurrentTime = Time.time;
    double timedif = newCurrentTime -  timeAtCurrentLoadORSave;
    playTimeSeconds += timedif;
    timeAtCurrentLoadORSave = newCurrentTime;


    //general save
    saving = true;
    // successfullySaved is cleared here and nothing in this method sets it back to true.
    successfullySaved = false;
    // This is the baseline for a full save. From here on, any catch block that clears it marks the
    // save as partial, and the flag is checked again just before the records are built.
    savingFullySucceeded = true;
    
    // The window mode, topmost flag, position, size and in-between strip type are written only to
    // the menu record, not to the slot record.
    bool windowed = manager.windowed;
    bool fullScreen = manager.fullScreen;
    bool topmost = manager.forcedTopMost;
    // The window position is rebuilt from the two static TransparentWindow fields rather than read
    // from the manager.
    Vector2Int windowPos = new Vector2Int(TransparentWindow.setPlaceWidth, TransparentWindow.setPlaceHeight);
    StripType inBetweenStrip = manager.previousStripType;
    Vector2Int windowSize = TransparentWindow.setRes;
    
    // The seed index goes only into the slot record.
    int seedIndex = manager.SetSeedIndex;

    bool plantModeSceondary = manager.ap_buySeedsAltered;
    bool plantModePrimary = manager.ap_buySeeds;
    bool areaPlantV2 = manager.areaPlant;
    // currentStripType is stored under both records' saveWindowStripType, while previousStripType
    // is stored only in the menu record.
    StripType setInitialStrip = manager.currentStripType;
    //task progress
    int progress = manager.GetProgressLevel;
    List<string> pdins = manager.progressDatasFinished;

    int gold = manager.GoldCurrency;
    int sell = manager.amountOfItemsToSell;
    int buy = manager.amountOfItemsToBuy;
    //Audio
    AudioManager audioManager = AudioManager.instance != null ? AudioManager.instance : FindAnyObjectByType<AudioManager>();
    // If AudioManager.instance is unset, a scene search is the fallback for audioManager. These
    // reads are not inside any try block, so if neither source finds one, the exception leaves
    // NewSave instead of clearing savingFullySucceeded.
    float masterVol = audioManager.masterVol;
    float musicVol = audioManager.musicVol;
    float sfxVol = audioManager.sfxVol;
    float weatherVol = audioManager.weatherVol;
    int purchasedTileAmount = manager.purchasedTileAmount;

    Vector2 position = manager.anchorPos;
    float width = manager.windowWidthPercent;
    float height = manager.windowHeightPercent;
    // Reads the current value of the UI scale control, which is written to both records as
    // saveUIScale.
    float uiScaleValue = manager.Settings_UiScale.value;

    int currentMonitor = manager.currentMonitor;
    int inventoryTab = manager.inventoryTabSelected;
    bool panCamera = manager.panCameraWithEdge;

    int shopTabSelected = manager.shopTabSelected;
    
    // The four mute-on-unfocus flags are written only to the menu record.
    bool muteMasterOnUnfocus = manager.muteMasterOnUnfocus;
    bool muteMusicOnUnfocus = manager.muteMusicOnUnfocus;
    bool muteSFXOnUnfocus = manager.muteSFXOnUnfocus;
    bool muteWeatherOnUnfocus = manager.muteWeatherOnUnfocus;

    string farmName = manager.currentSetFarmName;

    // The vsync, FPS index and FPS-enabled values go only into the menu record.
    bool enableVsync = manager.vsyncEnable;
    int fpsIndex = manager.saveFPSIndex;
    bool fpsEnabled = manager.savedFPS;

    SettingsHolder settingsHolderInstance = SettingsHolder.instance;
    // Uses the same singleton-then-scene-search fallback as the audio manager, and it is also
    // outside any try block.
    SettingsHolder settingsHolder = settingsHolderInstance != null ? settingsHolderInstance : FindAnyObjectByType<SettingsHolder>();
    bool windSetting = settingsHolder.wind;
    bool particleSetting = settingsHolder.particles;
    // The water quality enum is stored as its int value.
    int waterQualitySetting = (int) settingsHolder.waterQuality;
    float renderResolutionSetting = settingsHolder.renderResolutionScale;

    //Task Drag List Holder
    TaskDragListHolder dragListRef = TaskDragListHolder.instance != null ? TaskDragListHolder.instance : FindAnyObjectByType<TaskDragListHolder>();
    //go ahead and gather drag list
    List<int> dragListIndices = new List<int>();
    // With no TaskDragListHolder found, an empty list is saved. Otherwise the holder's own idList
    // is placed in the record.
    if (dragListRef != null) {
        dragListIndices = dragListRef.idList;
    }
    // The left edge offset of the tab holder rect, saved as saveMenuPopupSize.
    float menuButtonSliderAmount = manager.tabHolderObject.offsetMin.x;

    bool bellNotif = manager.normalNotificationsDisabled;

    //option 1
    List<int> farmTilemapFilledTiles = new List<int>();
    // These int lists run parallel to the filled-tile list above them. The tile walk appends one
    // entry to each of the five lists for every cell, in the same order, so a list position maps
    // back to a cell.
    List<int> farmTilemapCropTiles = new List<int>();
    List<int> farmTilemapMarkedTiles = new List<int>();
    List<int> farmTilemapRegrowthDatas = new List<int>();
    List<int> farmTilemapProducesCOunts = new List<int>();
    // A running count of saved plant records. The crop-tile list stores it 1-based, so 0 can mean
    // "no plant".
    int plantindx = 0;
    // Filled from the tutorials list in its own order. The loader pairs entries with tutorials by
    // index.
    List<bool> tutorialFins = new List<bool>();

    //option 2
    List<SavePlantInfo> savedPlantDatas = new List<SavePlantInfo>();
    
    //option 3
    List<SaveTileInfo> savedTilesDatas = new List<SaveTileInfo>();

    //option 4
    List<SaveBuildingInfo> saveBuildingInfos = new List<SaveBuildingInfo>();

    //option 5
    List<SaveLittleGuyInfo> saveLittleGuyInfos = new List<SaveLittleGuyInfo>();

    //option 6
    List<SaveAnimalInfo> saveAnimalInfos = new List<SaveAnimalInfo>();

    //option 7
    List<SaveDeliveryInfo> saveDeliveryInfos = new List<SaveDeliveryInfo>();
    
    //option 8
    List<SaveInventoryInfo> saveInventoryInfos = new List<SaveInventoryInfo>();
    
    //option 9
    List<SaveCarryItems> saveCarryItems = new List<SaveCarryItems>();
    
    //option 10
    List<SaveShopInteractedWith> saveShopButtonsInteracted = new List<SaveShopInteractedWith>();

    //option 11
    List<string> saveAvailableShopItemList = new List<string>();

    //option 12
    List<AchieveStat> saveAchievementStats = new List<AchieveStat>();

    //option 13
    List<SaveFertilizerInfo> saveFerts = new List<SaveFertilizerInfo>();
    
    //option 14 (Achievements)
    List<SaveAchievementsInfo> saveAchievements = new List<SaveAchievementsInfo>();
    
    //option 15 (cosmetics)
    List<int> saveCosmetics = new List<int>();

    //option 16 (allUnlockedItemList)
    List<string> allUnlockedItemsSave = new List<string>();

    //option 17 (PondObjects)
    List<SavePondObjects> savePondObjectList = new List<SavePondObjects>();

    // Builds one SavePondObjects per pond, even when the pond has no tiles or objects, so the
    // count always matches allPonds. A tile is added only when it holds at least one object. For
    // example, a pond of four water tiles where one tile has two objects gives a container with
    // one InternalPondObject carrying two PondObDetails.
    try
    {
        // If PondDetailManager.Instance is null this throws, and the catch below keeps whatever
        // ponds were already added.
        List<PondDetailManager.Pond> localPonds = PondDetailManager.Instance.allPonds;
        if (localPonds != null) {
            int count = localPonds.Count;
            if (count > 0) {
                for (int i = 0; i < count; i++)
                {
                    SavePondObjects container = new SavePondObjects();
                    List<PondDetailManager.InternalPondTile> allWaterTileStuff = localPonds[i].allTilesWithinPond;
                    if (allWaterTileStuff != null) {
                        int itCount = allWaterTileStuff.Count;
                        if (itCount > 0) {
                            for (int j = 0; j < itCount; j++) {
                                PondDetailManager.InternalPondTile tileInfo = allWaterTileStuff[j];
                                // Each saved tile keeps its grid position plus, for every object
                                // in it, the stored ID and start position.
                                InternalPondObject internalPO = new InternalPondObject(){ tilePos = tileInfo.tilePos };
                                List<PondDetailManager.PondObject> allObjectsInGridTile = tileInfo.allObjectsWithin;
                                if (allObjectsInGridTile != null) {
                                    int objectItCount = allObjectsInGridTile.Count;
                                    if (objectItCount > 0) {
                                        for (int k = 0; k < objectItCount; k++)
                                        {
                                            PondDetailManager.PondObject poInTile = allObjectsInGridTile[k];
                                            PondObDetails podDeets = new PondObDetails(){ obID = poInTile.storedID, obPlacement = poInTile.startPos };
                                            internalPO.obDetails.Add(podDeets);
                                        }
                                        container.pondObjects.Add(internalPO);
                                    }
                                }
                            }
                        }
                    }
                    savePondObjectList.Add(container);
                }
            }
        }
    }
    catch (Exception e)
    {
        var st = new System.Diagnostics.StackTrace(e, true);
        // StackTrace(e, true) lists frames from the throw point outward, so the last frame is the
        // one in this method that made the failing call. GetFileLineNumber returns 0 when debug
        // symbols are not available.
        int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
        Debug.LogError($"Save() : Error Saving PondObjects, (source:{sourceLine}) " + e.Message);
        savingFullySucceeded = false;
    }


    // Only each found creature's ID is kept. If no CreatureSearchManager exists, the null access
    // throws into the catch below and the list stays empty.
    List<SavedFoundCreatures> savedFoundCreats = new List<SavedFoundCreatures>();
    try
    {
        CreatureSearchManager instance = CreatureSearchManager.instance;
        CreatureSearchManager creatureSearchManager = instance != null ? instance : FindAnyObjectByType<CreatureSearchManager>();
        List<FoundCreatureData> creatureData = creatureSearchManager.allFoundCreatures;
        foreach (var creature in creatureData)
        {
            SavedFoundCreatures found_creat = new SavedFoundCreatures();
            found_creat.id = creature.ID;
            savedFoundCreats.Add(found_creat);
        }

    }
    catch (Exception e)
    {
        var st = new System.Diagnostics.StackTrace(e, true);
        int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
        Debug.LogError($"Save() : Error Saving Found Creatures, (source:{sourceLine}) " + e.Message);
        savingFullySucceeded = false;
    }

    bool saveAutoLevelType = manager.autoLevelDefault;

    //Fishing Caught Fish & HeldFish
    //required anyway
    List<FishingMinigame.CaughtFish> saveFishies = new List<FishingMinigame.CaughtFish>();
    // These defaults, two empty lists and a fresh upgrades object, are what get saved if the
    // fishing minigame can't be found or read.
    List<FishingMinigame.CaughtFish> saveFullFishiesInvetory = new List<FishingMinigame.CaughtFish>();
    FishingMinigame.FishingUpgrades saveFishUpg = new FishingMinigame.FishingUpgrades();
    try
    {
        FishingMinigame localFish = FishingMinigame.instance;
        FishingMinigame fish = localFish != null ? localFish : FindAnyObjectByType<FishingMinigame>();
        // The record receives the minigame's own caught-fish list, held inventory and upgrades
        // object, not copies built here.
        saveFishies = fish.caughtFishList;
        saveFullFishiesInvetory = fish.currentHeldInventory;
        saveFishUpg = fish.activeUpgrades;
    }
    catch (Exception e)
    {
        var st = new System.Diagnostics.StackTrace(e, true);
        int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
        Debug.LogError($"Save() : Error Saving All Caught Fish, (source:{sourceLine}) " + e.Message);
        savingFullySucceeded = false;
    }

    // unlockedItemSaveData
    try
    {
        // Stores unlocked items by Id. A null entry throws, and the catch stops the loop there,
        // keeping the IDs added before it.
        List<Item> allUnlocked = manager.allUnlockedItems;
        if (allUnlocked != null) {
            int count = allUnlocked.Count;
            if (count > 0) {
                for (int i = 0; i < count; i++)
                {
                    Item parsed = allUnlocked[i];
                    allUnlockedItemsSave.Add(parsed.Id);
                }
            }
        }
            
        
    }
    catch (Exception e)
    {
        var st = new System.Diagnostics.StackTrace(e, true);
        int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
        Debug.LogError($"Save() : Error Saving UnlockedItems, (source:{sourceLine}) " + e.Message);
        savingFullySucceeded = false;
    }

    int autoLevelSpd = manager.autoLevel_Speed;
    int autoLevelCarry = manager.autoLevel_Carry;
    int levelUpValue = manager.levelupUpgradeAddAmount;

    // Saves pie item IDs in list order. A failure here is only logged and does not clear
    // savingFullySucceeded.
    List<string> piesProducedByJandF = new List<string>();
    try
    {
        List<Item> pies = manager.piesProduced;
        int countIt = pies.Count;
        for (int i = 0; i < countIt; i++)
        {
            Item pie = pies[i];
            piesProducedByJandF.Add(pie.Id);
        }
    }
    catch (Exception e)
    { Debug.LogError("Error Saving PiesProduced: " + e.Message); }

    // If the tilemap read below throws, an empty BoundsInt is saved. hasSavedBounds is still set
    // to true in the slot record.
    BoundsInt saveBounds = new BoundsInt();

    try
    {
        // cellBounds includes its min corner and excludes its max corner, which is why both loops
        // below use < on xMax and yMax.
        BoundsInt cellCounts = manager.farmTilemap.cellBounds;
        saveBounds = cellCounts;

        int lowX = cellCounts.xMin;
        int lowY = cellCounts.yMin;

        int highY = cellCounts.yMax;
        int highX = cellCounts.xMax;

        // Walks x in the outer loop and y in the inner loop, so a cell's place in the per-cell
        // lists is (x − xMin) × height + (y − yMin). For example, with x from −2 to 1 and y from 0
        // to 3 there are 9 cells, and cell (−1, 2) lands at 1 × 3 + 2 = 5.
        for (int x = lowX; x < highX; x++)
        {
            for (int y = lowY; y < highY; y++)
            {
                // Each cell is in its own try block, so one bad cell doesn't stop the walk. Its
                // catch only logs, and a throw partway through a cell can leave that cell with
                // entries in some per-cell lists but not others.
                try
                {
                    Vector2Int vecPos = new Vector2Int(x, y);
                    // A cell can come back null or with valuesSet false. Both are saved as an
                    // empty cell.
                    Manager.FarmTileData tileData = manager.GetFarmTileAt(x, y);
                    // An empty cell gets a 0 in all five per-cell lists and a fertilizer record of
                    // type none. It then skips the rest of the cell, including the crop step that
                    // would otherwise add its crop entry.
                    if (tileData == null || !tileData.valuesSet)
                    {
                        try
                        {
                            //if you don't do this step, will cause issues for farm that don't have the dirt tiles hcanged
                            farmTilemapFilledTiles.Add(0);
                            farmTilemapCropTiles.Add(0);
                            farmTilemapMarkedTiles.Add(0);
                            farmTilemapProducesCOunts.Add(0);
                            farmTilemapRegrowthDatas.Add(0);

                            SaveFertilizerInfo fertilizerInfoHolder = new SaveFertilizerInfo
                            {
                                tilePos = vecPos,
                                fertilizerUseCount = 0,
                                type = Manager.FertilizerType.none // Default fallback value (make sure none is 0 at the start)
                            };

                            saveFerts.Add(fertilizerInfoHolder);
                        }
                        catch (Exception e)
                        {
                            var st = new System.Diagnostics.StackTrace(e, true);
                            int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                            Debug.LogError($"Save() : Error Saving Null fills; (source:{sourceLine}) " + e.Message);
                            savingFullySucceeded = false;
                        }

                        // The crop-tile entry was already added in this branch, so skipping the
                        // plant section keeps the lists aligned.
                        continue;
                    }

                    // Every cell with data gets exactly one fertilizer record, whether or not it
                    // has dirt or flooring. Its type is none unless fertilizerData and its data
                    // are both set.
                    try
                    {
                        // --- Saving Fertilizer Information ---
                        //keeps the current choice of fert off the shelf of a tile so if its flooring a tile with or without fert doesn't make a difference.

                        bool hasFertilizerData = tileData.fertilizerData != null &&
                                                 tileData.fertilizerData.data != null;

                        // The linked item's fertilizer type is read without a null check on
                        // linkedItem. If it throws, the catch logs it and the cell still gets its
                        // other entries, so saveFerts ends up one record short.
                        SaveFertilizerInfo fertilizerInfo = new SaveFertilizerInfo
                        {
                            tilePos = vecPos,
                            fertilizerUseCount = tileData.fertilizerUseCount,
                            type = hasFertilizerData ? tileData.fertilizerData.data.linkedItem.fertilizerType : Manager.FertilizerType.none // Default fallback value (make sure none is 0 at the start)
                        };

                        saveFerts.Add(fertilizerInfo);
                    }
                    catch (Exception e)
                    {
                        var st = new System.Diagnostics.StackTrace(e, true);
                        int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                        Debug.LogError($"Save() : Error Saving Null fills; (source:{sourceLine}) " + e.Message);
                        savingFullySucceeded = false;
                    }

                    // A locked cell with no dirt, detail or occupant only gets zeros in four
                    // per-cell lists. It gets no SaveTileInfo, and its crop entry is added later
                    // by the plant section. Every other cell takes the else branch and is marked
                    // as filled.
                    if (tileData.isDirt == false && !tileData.isDetailed && !tileData.isOccupied && tileData.locked)
                    {
                        //no dirt on it means it might be forest? but theres no info that shows that?
                        //bound to mess it up so check for it even though theres no info that would say it
                        try
                        {
                            farmTilemapFilledTiles.Add(0);
                            farmTilemapMarkedTiles.Add(0);
                            farmTilemapProducesCOunts.Add(0);
                            farmTilemapRegrowthDatas.Add(0);
                        }
                        catch (Exception e)
                        {
                            var st = new System.Diagnostics.StackTrace(e, true);
                            int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                            Debug.LogError($"Save() : Error Saving Null fills; (source:{sourceLine}) " + e.Message);
                            savingFullySucceeded = false;
                        }
                    }
                    else
                    {
                        //is dirt, therefore is to be saved
                        farmTilemapFilledTiles.Add(1);
                        // The marked-for-harvest flag is stored as 1 or 0 in the same position as
                        // the cell's filled entry.
                        if (tileData.isMarkedForHarvest)
                        { 
                            farmTilemapMarkedTiles.Add(1);
                        } else
                        {
                            farmTilemapMarkedTiles.Add(0);
                        }
                        // These two values are taken straight from the tile, even for cells with
                        // nothing planted. The plant record below zeroes them unless a crop is
                        // planted.
                        farmTilemapProducesCOunts.Add(tileData.producedXTimes);
                        farmTilemapRegrowthDatas.Add(tileData.regrowthsLeft);

                    try
                    {
                        //lets get bits about what tile it is
                        bool flooringPlaced = false;
                        bool buildPlaced = false;
                        // Starts from the tile's locked flag, which the forest check below may
                        // force to true.
                        SaveTileInfo currentTileInfo = new SaveTileInfo { tilePos = vecPos, locked = tileData.locked };

                        try
                        {
                            // Only detailed or occupied cells look for buildings or flooring.
                            // Other cells go straight to the farm-tile part and get −1 for both
                            // indices.
                            if (tileData.isDetailed || tileData.isOccupied)
                            {
                                try
                                {
                                    bool wasSpecialBuildingConversion = false;
                                    // An occupied cell counts as a building when it has no crop,
                                    // or when its building data is a TreeTap even if a crop is
                                    // present. Occupied cells that hold only a plant skip this
                                    // block, because plants also set isOccupied.
                                    if (tileData.isOccupied)
                                    {
                                        //this step is for special buildings only, if you find the id of a building but demand that it isnt just a plant
                                        //becauses plants go through here as well.
                                        if ((tileData.buildRef != null && tileData.buildingData != null && tileData.buildingData.data != null && tileData.buildingData.data.specialBuildingType == SpecialBuildingType.TreeTap)
                                            || tileData.cropData == null)
                                        {
                                          // With a live building object, its full state goes into
                                          // a SaveBuildingInfo. Without one, the else branch saves
                                          // only which tile is on the building tilemap.
                                          if (tileData.buildRef != null)
                                          {
                                            try
                                            {
                                                //one last step is gatherings all the inventoryitems within this building and some
                                                BuildingRef bRef = tileData.buildRef.GetComponent<BuildingRef>();
                                                // Items held in a PersonCreator's two requirement
                                                // slots, or in a CompostHeap, are added to
                                                // saveInventoryInfos. The player inventory step
                                                // later merges into the same list by item ID, so
                                                // these amounts are folded into the saved inventory
                                                // totals.
                                                GameObject buildObj = bRef.gameObject;
                                                //person creation
                                                if (buildObj.TryGetComponent(out PersonCreator crt))
                                                {
                                                    #region PersonCreaator
                                                    Manager.InventoryItem left = crt.leftSideRequirement;
                                                    if (left != null)
                                                    {
                                                        if (left.itemRef != null)
                                                        {
                                                            // A requirement slot is saved only when it has an
                                                            // item with a positive amount, so empty slots leave
                                                            // nothing.
                                                            if (left.amountInStack > 0)
                                                            {
                                                                SaveInventoryInfo lInv = new SaveInventoryInfo { id = left.itemRef.Id, amount = left.amountInStack };
                                                                saveInventoryInfos.Add(lInv);
                                                            }
                                                        }
                                                    }
                                                    Manager.InventoryItem right = crt.rightSideRequirement;
                                                    if (right != null)
                                                    {
                                                        if (right.itemRef != null)
                                                        {
                                                            if (right.amountInStack > 0)
                                                            {
                                                                SaveInventoryInfo rInv = new SaveInventoryInfo { id = right.itemRef.Id, amount = right.amountInStack };
                                                                saveInventoryInfos.Add(rInv);
                                                            }
                                                        }
                                                    }
                                                    #endregion

                                                } else if (buildObj.TryGetComponent(out CompostHeap cp))
                                                {
                                                    // Saves each compost entry whose amount is above 0.
                                                    // itemRef is not null-checked here, so a missing one
                                                    // throws into the building catch.
                                                    List<Manager.InventoryItem> composterItems = cp.itemsAdded;
                                                    int iT = composterItems.Count;
                                                    for (int i = 0; i < iT; i++)
                                                    {
                                                        Manager.InventoryItem item = composterItems[i];
                                                        if (item != null)
                                                        {
                                                            if (item.amountInStack > 0)
                                                            {
                                                                SaveInventoryInfo hoarderInv = new SaveInventoryInfo { id = item.itemRef.Id, amount = item.amountInStack };
                                                                saveInventoryInfos.Add(hoarderInv);
                                                            }
                                                        }
                                                    }
                                                }
                                                
                                                
                                                //all buildings - except for player tile placement metro (which is currently counted within the regular tile loop)

                                                try
                                                {
                                                    // Every live building gets a record from here on,
                                                    // whatever its type. The component checks below only
                                                    // add the extra fields that apply to it.
                                                    BuildingData buildingData = bRef.dataRef;
                                                    
                                                    //keeping older things working, new system adds buildings with "specialBuildingType" which replaces the old extra bools.  (old < 111 saves don' have it, then just gets converted upon loads);
                                                    SpecialBuildingType specialBuildingType = buildingData.specialBuildingType;
                                                    // Each flag shows whether the building object
                                                    // carries that component. The ternary chains below
                                                    // pick the first matching component in their own
                                                    // order, and 0, false, −1 or "" when none match.
                                                    bool containsTimer = buildObj.TryGetComponent(out TreeTapController tap);
                                                    bool containsAge = buildObj.TryGetComponent(out JuiceBarrel age);
                                                    bool containsHive = buildObj.TryGetComponent(out Beehive hive);
                                                    bool containsPot = buildObj.TryGetComponent(out CookingPot pot);
                                                    bool containsOven = buildObj.TryGetComponent(out Oven oven);
                                                    bool containsWindmill = buildObj.TryGetComponent(out Windmill windmill);
                                                    bool containsUsefulBarrel = buildObj.TryGetComponent(out UsefulBarrel useful);
                                                    bool containsFermentationRock = buildObj.TryGetComponent(out FermentationRock magic);
                                                    bool containsAutoSeeder = buildObj.TryGetComponent(out AutoSeeder auto_seeder);

                                                    // Both hive lists stay null for non-hives, and null
                                                    // is exactly what the hive-only fields below get for
                                                    // them.
                                                    List<string> allItemIDs = null;
                                                    List<SaveHoneyFrameData> allHoneyData = null;
                                                    if (containsHive) {
                                                        allItemIDs = new List<string>();
                                                        List<Item> beeItems = hive.honeyItemsReadyForHarvest;
                                                        if (beeItems != null) {
                                                            int count = beeItems.Count;
                                                            if (count > 0) {
                                                                for (int i = 0; i < count; i++)
                                                                {
                                                                    Item item = beeItems[i];
                                                                    allItemIDs.Add(item.Id);
                                                                }
                                                            }
                                                        }

                                                        allHoneyData = new List<SaveHoneyFrameData>();
                                                        // Only the frame set for the hive's current level is
                                                        // saved, picked by using Lvl as the index into
                                                        // honeyFrames.
                                                        Beehive.AllHoneyFrames displayFrames = hive.honeyFrames[hive.Lvl];
                                                        if (displayFrames != null) {
                                                            int count = displayFrames.frames.Count;
                                                            if (count > 0) {
                                                                for (int i = 0; i < count; i++)
                                                                {
                                                                    Beehive.HoneyFrame frame = displayFrames.frames[i];
                                                                    // A frame that is sliding back is saved as not in
                                                                    // use, even if its currentlyInUse flag is still set.
                                                                    SaveHoneyFrameData data = new SaveHoneyFrameData()
                                                                    {
                                                                        currentlyInUse = (!frame.slidebackInProgress) && frame.currentlyInUse,
                                                                        progress = frame.honeyProgress,
                                                                        pollenType = frame.honeyToProduce.type
                                                                    };

                                                                    allHoneyData.Add(data);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    
                                                    // This base record holds the data every building
                                                    // has: position, building data name, the hung flag
                                                    // and the BuildingRef production state.
                                                    SaveBuildingInfo currectBuildingInfo = new SaveBuildingInfo
                                                    {
                                                        tilePos = vecPos,
                                                        b_Name = buildingData.name,
                                                        isHung = tileData.isHung,
                                                        //special building progress timers
                                                        p_ST = bRef.productionStartTime,
                                                        isProducing = bRef.isProducing,
                                                        specialBuildingType = specialBuildingType
                                                    };

                                                    try
                                                    {
                                                        // The fill timer comes from the first matching
                                                        // producer component, in the order tap, juice
                                                        // barrel, pot, oven, fermentation rock, useful
                                                        // barrel, windmill. A building with none of them
                                                        // gets 0.
                                                        currectBuildingInfo.special_FillTimer = containsTimer ? tap.timer :
                                                        containsAge ? age.timer :
                                                        containsPot ? pot.timer :
                                                        containsOven ? oven.timer :
                                                        containsFermentationRock ? magic.timer :
                                                        containsUsefulBarrel ? useful.timer :
                                                        containsWindmill ? windmill.timer : 0;

                                                        currectBuildingInfo.special_Filled = containsTimer ? tap.Filled :
                                                        containsAge ? age.Filled :
                                                        containsPot ? pot.Filled :
                                                        containsOven ? oven.Filled :
                                                        containsUsefulBarrel ? useful.Filled :
                                                        containsFermentationRock ? magic.Filled :
                                                        containsWindmill ? windmill.Filled : false;

                                                        // Only a TreeTap sets these two fields. Its produced
                                                        // item ID stays in special_lockedItemHoldingRecipe
                                                        // because a tap never enters the recipe block below,
                                                        // which would otherwise overwrite that field.
                                                        currectBuildingInfo.special_tapWaitingForTree = containsTimer ? tap.waitingForTreeToGrow : false;
                                                        if (containsTimer && tap.produceItemRef != null)
                                                        {
                                                            currectBuildingInfo.special_lockedItemHoldingRecipe = tap.produceItemRef.Id;
                                                        }

                                                        // The recipe-based producers get their recipe
                                                        // indices, counts, timers and state flags. The
                                                        // selected and locked recipe indices are plain list
                                                        // positions, and −1 is the fallback.
                                                        if ((containsPot || containsAge || containsOven || containsUsefulBarrel || containsFermentationRock || containsWindmill))
                                                        {
                                                            currectBuildingInfo.special_ItemSelected = containsAge ? age.currentlySelectedRecipe :
                                                            containsPot ? pot.currentlySelectedRecipe :
                                                            containsOven ? oven.currentlySelectedRecipe :
                                                            containsUsefulBarrel ? useful.currentlySelectedRecipe :
                                                            containsFermentationRock ? magic.currentlySelectedRecipe :
                                                            containsWindmill ? windmill.currentlySelectedRecipe : -1;

                                                            currectBuildingInfo.special_ItemProducing = containsAge ? age.currentlyLockedRecipe :
                                                            containsPot ? pot.currentlyLockedRecipe :
                                                            containsOven ? oven.currentlyLockedRecipe :
                                                            containsUsefulBarrel ? useful.currentlySelectedRecipe :
                                                            containsFermentationRock ? magic.currentlyLockedRecipe :
                                                            containsWindmill ? windmill.currentlyLockedRecipe : -1;

                                                            currectBuildingInfo.special_PlayerSetProduceCount = containsAge ? age.playerSetItemProductionCount :
                                                            containsPot ? pot.playerSetItemProductionCount :
                                                            containsOven ? oven.playerSetItemProductionCount :
                                                            containsUsefulBarrel ? useful.playerSetItemProductionCount :
                                                            containsFermentationRock ? magic.playerSetItemProductionCount :
                                                            containsWindmill ? windmill.playerSetItemProductionCount : 0;

                                                            // UsefulBarrel contributes currentCapacity as its
                                                            // remaining count, where the other producers use
                                                            // amountOfItemsToProduce.
                                                            currectBuildingInfo.special_RemainingProduceCount = containsAge ? age.amountOfItemsToProduce :
                                                            containsPot ? pot.amountOfItemsToProduce :
                                                            containsOven ? oven.amountOfItemsToProduce :
                                                            containsUsefulBarrel ? useful.currentCapacity :
                                                            containsFermentationRock ? magic.amountOfItemsToProduce :
                                                            containsWindmill ? windmill.amountOfItemsToProduce : 0;

                                                            currectBuildingInfo.special_TargetFillTime = containsAge ? age.juiceTime :
                                                            containsPot ? pot.juiceTime :
                                                            containsOven ? oven.juiceTime :
                                                            containsUsefulBarrel ? useful.juiceTime :
                                                            containsFermentationRock ? magic.juiceTime :
                                                            containsWindmill ? windmill.juiceTime : 0f;

                                                            currectBuildingInfo.special_KegLockedForProduction = containsAge ? age.producing :
                                                            containsPot ? pot.producing :
                                                            containsOven ? oven.producing :
                                                            containsUsefulBarrel ? useful.producing :
                                                            containsFermentationRock ? magic.producing :
                                                            containsWindmill ? windmill.producing : false;

                                                            // The wasProducing and supplied chains have no
                                                            // UsefulBarrel case, so a UsefulBarrel building
                                                            // saves false for both.
                                                            currectBuildingInfo.special_WasProducing = containsAge ? age.wasProducing :
                                                            containsPot ? pot.wasProducing :
                                                            containsOven ? oven.wasProducing :
                                                            containsFermentationRock ? magic.wasProducing :
                                                            containsWindmill ? windmill.wasProducing : false;

                                                            currectBuildingInfo.special_wassupplied = containsAge ? age.supplied :
                                                            containsPot ? pot.supplied :
                                                            containsOven ? oven.supplied :
                                                            containsFermentationRock ? magic.supplied :
                                                            containsWindmill ? windmill.supplied : false;

                                                            //there was no support for this on J&f at all and didnt work so 
                                                            if ((containsPot && pot.allRequiredNonSuppliedItems != null && pot.allRequiredNonSuppliedItems.Count > 0)
                                                            || ((containsAge && age.allRequiredNonSuppliedItems != null && age.allRequiredNonSuppliedItems.Count > 0))
                                                            || ((containsOven && oven.allRequiredNonSuppliedItems != null && oven.allRequiredNonSuppliedItems.Count > 0))
                                                            || ((containsFermentationRock && magic.allRequiredNonSuppliedItems != null && magic.allRequiredNonSuppliedItems.Count > 0)
                                                            || ((containsWindmill && windmill.allRequiredNonSuppliedItems != null && windmill.allRequiredNonSuppliedItems.Count > 0))))
                                                            {
                                                                //DIFFERENT, PivotBarrel also has this, even though it uses the recipe thing instead it seems.
                                                                List<Item> reqItems = containsPot ? pot.allRequiredNonSuppliedItems :
                                                                    containsAge ? age.allRequiredNonSuppliedItems :
                                                                    containsOven ? oven.allRequiredNonSuppliedItems :
                                                                    containsFermentationRock ? magic.allRequiredNonSuppliedItems :
                                                                    windmill.allRequiredNonSuppliedItems;
                                                                // Saves the IDs of items the producer still needs,
                                                                // taken from the first matching component. The list
                                                                // on the record is created only if it is still null.
                                                                // A failure is logged but does not clear
                                                                // savingFullySucceeded.
                                                                try
                                                                {
                                                                    //DIFFERENT
                                                                    if (currectBuildingInfo.special_ItemsStillNeededToBeSupplied == null) {
                                                                        currectBuildingInfo.special_ItemsStillNeededToBeSupplied = new List<string>();
                                                                    }

                                                                    int count = reqItems.Count;
                                                                    for (int i = 0; i < count; i++)
                                                                    {
                                                                        string itemID = reqItems[i].Id;
                                                                        currectBuildingInfo.special_ItemsStillNeededToBeSupplied.Add(itemID);
                                                                    }
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    var st = new System.Diagnostics.StackTrace(e, true);
                                                                    int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                                                                    Debug.LogError($"Error in saving multiItemList of Required items; (source:{sourceLine}) " + e.Message);
                                                                }
                                                            }

                                                            // Turns the locked recipe index into the ID of the
                                                            // item that holds that recipe, and stays "" when the
                                                            // index is out of range or no item is set. A −1
                                                            // index passes the Count check and is clamped to 0,
                                                            // so the first recipe's item ID is stored.
                                                            // UsefulBarrel is not in this check, so it always
                                                            // gets "".
                                                            string lockedItemHoldingRecipe = "";
                                                            if ((containsPot && CookingPot.availableRecipes != null && CookingPot.availableRecipes.Count > 0 && CookingPot.availableRecipes.Count > pot.currentlyLockedRecipe)
                                                                || ((containsAge && JuiceBarrel.availableRecipes != null && JuiceBarrel.availableRecipes.Count > 0 && JuiceBarrel.availableRecipes.Count > age.currentlyLockedRecipe)
                                                                    || ((containsOven && Oven.availableRecipes != null && Oven.availableRecipes.Count > 0 && Oven.availableRecipes.Count > oven.currentlyLockedRecipe))
                                                                        || ((containsFermentationRock && FermentationRock.availableRecipes != null && FermentationRock.availableRecipes.Count > 0 && FermentationRock.availableRecipes.Count > magic.currentlyLockedRecipe)
                                                                            || ((containsWindmill && Windmill.availableRecipes != null && Windmill.availableRecipes.Count > 0 && Windmill.availableRecipes.Count > windmill.currentlyLockedRecipe)))))
                                                            {
                                                                int currentLocked = containsPot ? pot.currentlyLockedRecipe :
                                                                    containsAge ? age.currentlyLockedRecipe :
                                                                    containsOven ? oven.currentlyLockedRecipe :
                                                                    containsFermentationRock ? magic.currentlyLockedRecipe :
                                                                    windmill.currentlyLockedRecipe;
                                                                if (currentLocked < 0)
                                                                {
                                                                    currentLocked = 0;
                                                                }

                                                                StoredRecipe active = containsPot ? CookingPot.availableRecipes[currentLocked] :
                                                                    containsAge ? JuiceBarrel.availableRecipes[currentLocked] :
                                                                    containsOven ? Oven.availableRecipes[currentLocked] :
                                                                    containsFermentationRock ? FermentationRock.availableRecipes[currentLocked] :
                                                                    Windmill.availableRecipes[currentLocked];
                                                                if (active != null)
                                                                {
                                                                    if (active.itemHoldingRecipe != null)
                                                                    {
                                                                        lockedItemHoldingRecipe = active.itemHoldingRecipe.Id;
                                                                    }
                                                                }
                                                            }


                                                            // For recipe producers this replaces any earlier
                                                            // value. The TreeTap value set above is not reached
                                                            // by this assignment.
                                                            currectBuildingInfo.special_lockedItemHoldingRecipe = lockedItemHoldingRecipe;

                                                            // Works like the locked lookup, but uses the
                                                            // selected index and includes UsefulBarrel.
                                                            // UsefulBarrel's recipe list holds Item values
                                                            // directly, so its ID is read without going through
                                                            // a StoredRecipe.
                                                            string selectedItemHoldingRecipe = "";
                                                            if ((containsPot && CookingPot.availableRecipes != null && CookingPot.availableRecipes.Count > 0 && CookingPot.availableRecipes.Count > pot.currentlySelectedRecipe)
                                                               || ((containsAge && JuiceBarrel.availableRecipes != null && JuiceBarrel.availableRecipes.Count > 0 && JuiceBarrel.availableRecipes.Count > age.currentlySelectedRecipe)
                                                                   || ((containsOven && Oven.availableRecipes != null && Oven.availableRecipes.Count > 0 && Oven.availableRecipes.Count > oven.currentlySelectedRecipe))
                                                                   || ((containsUsefulBarrel && UsefulBarrel.availableRecipes != null && UsefulBarrel.availableRecipes.Count > 0 && UsefulBarrel.availableRecipes.Count > useful.currentlySelectedRecipe)
                                                                        || ((containsFermentationRock && FermentationRock.availableRecipes != null && FermentationRock.availableRecipes.Count > 0 && FermentationRock.availableRecipes.Count > magic.currentlySelectedRecipe)
                                                                       || ((containsWindmill && Windmill.availableRecipes != null && Windmill.availableRecipes.Count > 0 && Windmill.availableRecipes.Count > windmill.currentlySelectedRecipe))))))
                                                            {
                                                                int potSelected = containsPot ? pot.currentlySelectedRecipe :
                                                                        containsAge ? age.currentlySelectedRecipe :
                                                                        containsOven ? oven.currentlySelectedRecipe :
                                                                        containsUsefulBarrel ? useful.currentlySelectedRecipe :
                                                                        containsFermentationRock ? magic.currentlySelectedRecipe :
                                                                        windmill.currentlySelectedRecipe;
                                                                if (potSelected < 0)
                                                                {
                                                                    potSelected = 0;
                                                                }

                                                                if (containsUsefulBarrel)
                                                                {
                                                                    Item sRecipe = UsefulBarrel.availableRecipes[potSelected];
                                                                    selectedItemHoldingRecipe = sRecipe.Id;

                                                                } else
                                                                {
                                                                StoredRecipe active = containsPot ? CookingPot.availableRecipes[potSelected] :
                                                                    containsAge ? JuiceBarrel.availableRecipes[potSelected] :
                                                                    containsOven ? Oven.availableRecipes[potSelected] :
                                                                    containsFermentationRock ? FermentationRock.availableRecipes[potSelected] :
                                                                    Windmill.availableRecipes[potSelected];
                                                                if (active != null)
                                                                {
                                                                    if (active.itemHoldingRecipe != null)
                                                                    {
                                                                        selectedItemHoldingRecipe = active.itemHoldingRecipe.Id;
                                                                        }
                                                                    }
                                                                }
                                                            }


                                                            currectBuildingInfo.special_producingItemHoldingRecipe = selectedItemHoldingRecipe;
                                                        }

                                                        // The production start time is read from the
                                                        // component's own myRef, with hives included.
                                                        // Buildings with none of these components save 0
                                                        // here, and the BuildingRef start time is still kept
                                                        // in p_ST.
                                                        currectBuildingInfo.special_BuildRefStartTime = containsAge ? age.myRef.productionStartTime :
                                                        containsPot ? pot.myRef.productionStartTime :
                                                        containsOven ? oven.myRef.productionStartTime :
                                                        containsUsefulBarrel ? useful.myRef.productionStartTime :
                                                        containsFermentationRock ? magic.myRef.productionStartTime :
                                                        containsWindmill ? windmill.myRef.productionStartTime :
                                                        containsHive ? hive.myRef.productionStartTime :
                                                        0;

                                                        // The hive-only fields get neutral values for other
                                                        // buildings: 0, 0f or null.
                                                        currectBuildingInfo.special_Lvl = containsHive ? hive.Lvl : 0;
                                                        currectBuildingInfo.special_BoostPlantTimer = containsHive ? hive.boostNearbyPlants : 0f;
                                                        currectBuildingInfo.special_HoneyFramesActive = containsHive ? hive.honeyFramesActive : 0;
                                                        currectBuildingInfo.special_itemsWaitingForHarvest = containsHive ? allItemIDs : null;
                                                        currectBuildingInfo.special_SavedHoneyFrameData = containsHive ? allHoneyData : null;
                                                        currectBuildingInfo.special_StoredPollen = containsHive ? hive.pollenTypes : null;
                                                        // The internal item is taken from the first matching
                                                        // component. UsefulBarrel contributes its
                                                        // selectedItem and AutoSeeder its seedToPlant, and a
                                                        // missing item saves "".
                                                        currectBuildingInfo.internalItemID = containsAge ? (age.internalProduce != null ? age.internalProduce.Id : "") :
                                                        containsPot ? (pot.internalProduce != null ? pot.internalProduce.Id : "") :
                                                        containsOven ? (oven.internalProduce != null ? oven.internalProduce.Id : "") :
                                                        containsUsefulBarrel ? (useful.selectedItem != null ? useful.selectedItem.Id : "") :
                                                        containsFermentationRock ? (magic.internalProduce != null ? magic.internalProduce.Id : "") :
                                                        containsWindmill ? (windmill.internalProduce != null ? windmill.internalProduce.Id : "") :
                                                        containsAutoSeeder ? (auto_seeder.seedToPlant != null ? auto_seeder.seedToPlant.Id : "") : "";

                                                        currectBuildingInfo.autoSeederPaused = containsAutoSeeder ? auto_seeder.paused : false;

                                                        // Non-seeders get an empty tile list instead of
                                                        // null. The tilesUnlocked count is saved next to the
                                                        // seeder's selected tiles.
                                                        currectBuildingInfo.special_autoSeederSelectedTiles = containsAutoSeeder ? auto_seeder.CurrentlySelectedTiles : new List<Vector2Int>();
                                                        currectBuildingInfo.special_autoSeederTilesAvailable = containsAutoSeeder ? auto_seeder.tilesUnlocked : 0;

                                                        currectBuildingInfo.special_InfiniteProduce = containsAge ? age.produceInfinite :
                                                        containsPot ? pot.produceInfinite :
                                                        containsOven ? oven.produceInfinite :
                                                        containsUsefulBarrel ? useful.produceInfinite :
                                                        containsFermentationRock ? magic.produceInfinite :
                                                        containsWindmill ? windmill.produceInfinite : false;
                                                    } catch (Exception e)
                                                    {
                                                        var st = new System.Diagnostics.StackTrace(e, true);
                                                        int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                                                        Debug.LogError($"Save() : Error Saving Internal Special Building Data; (source:{sourceLine}) " + e.Message);
                                                        savingFullySucceeded = false;
                                                    }

                                                    // The record is added even if the special-data block
                                                    // above threw, so a building can be saved with only
                                                    // its base fields.
                                                    saveBuildingInfos.Add(currectBuildingInfo);
                                                } catch (Exception e)
                                                {
                                                    var st = new System.Diagnostics.StackTrace(e, true);
                                                    int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                                                    Debug.LogError($"Save() : Error Saving data from buildings; (source:{sourceLine}) " + e.Message);
                                                    savingFullySucceeded = false;
                                                }
                                            } catch (Exception e)
                                            {
                                                var st = new System.Diagnostics.StackTrace(e, true);
                                                int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                                                Debug.LogError($"Save() : Error Saving whole building; (source:{sourceLine}) " + e.Message);
                                                savingFullySucceeded = false;
                                            }
                                          }
                                          else
                                          {
                                            // A building with no live object is saved only as its
                                            // building-tilemap tile. Setting this flag also stops
                                            // the flooring lookup below for the same cell.
                                            wasSpecialBuildingConversion = true;
                                            //is building specifically
                                            TileBase buildTile = manager.buildingTilemap.GetTile(new Vector3Int(x, y, 0));
                                            // Saved as a position in allTiles. IndexOf gives −1
                                            // when the tile isn't in that list or the cell is
                                            // empty.
                                            int buildIndex = allTiles.IndexOf(buildTile);
                                            currentTileInfo.bu_I = buildIndex;
                                            buildPlaced = true;
                                          }
                                        }
                                    }
                                    // Flooring is saved for detailed cells unless the cell was
                                    // just saved as a tile-only building.
                                    if (!wasSpecialBuildingConversion && tileData.isDetailed)
                                    {
                                        TileBase flootTr = manager.flooringTilemap.GetTile(new Vector3Int(x, y, 0));
                                        int flootIndex = allTiles.IndexOf(flootTr);
                                        currentTileInfo.fl_I = flootIndex;
                                        flooringPlaced = true;
                                    }
                                } catch (Exception e)
                                {
                                    var st = new System.Diagnostics.StackTrace(e, true);
                                    int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                                    Debug.LogError($"Save() : Error Saving Building Issues; (source:{sourceLine}) " + e.Message);
                                    savingFullySucceeded = false;
                                }
                            }
                                #region TileSaving
                                // The farm tile is always saved as its position in allTiles, or −1
                                // when it isn't in that list.
                                TileBase farmTile = manager.farmTilemap.GetTile(new Vector3Int(x, y, 0));
                            //lets make sure if were on a foresttile, were locked... anyhow
                            if(!currentTileInfo.locked && farmTile == forestTile)
                            {
                                // A forest tile is forced to locked both in the saved record and
                                // on the live tileData, so this method changes game state as well
                                // as reading it.
                                tileData.locked = true;
                                currentTileInfo.locked = true;
                            }
                                int farmIndex = allTiles.IndexOf(farmTile);
                                currentTileInfo.fa_I = farmIndex;
                            // −1 is the "nothing placed" value for both the flooring and building
                            // indices.
                            if(!flooringPlaced)
                            {
                                currentTileInfo.fl_I = -1;
                            }
                            if(!buildPlaced)
                            {
                                currentTileInfo.bu_I = -1;
                            }
                            // The water amount and evaporation time are saved for every filled
                            // cell, whatever is placed on it.
                            currentTileInfo.wa_A = tileData.waterAmount;
                            currentTileInfo.wa_E = tileData.waterEvaporationTime;
                            savedTilesDatas.Add(currentTileInfo);
                            #endregion
                        }
                        catch (Exception e)
                        {
                            var st = new System.Diagnostics.StackTrace(e, true);
                            int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                            Debug.LogError($"Save() : Error Saving farm data; (source:{sourceLine}) " + e.Message);
                            savingFullySucceeded = false;
                        }
                    }
                    catch (Exception e)
                    {
                        var st = new System.Diagnostics.StackTrace(e, true);
                        int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                        Debug.LogError($"Save() : Error Saving farm data; (source:{sourceLine}) " + e.Message);
                        savingFullySucceeded = false;
                    }
                    }

                        // This runs for every cell that has data, including the locked bare cells
                        // above, and it adds that cell's single crop-tile entry.
                        try
                        {
                            //Gather the data of what plant was planted here
                            //Tile In question
                            bool plantedCheck = tileData.isPlanted;
                            //plant in question
                            PlantData crop = tileData.cropData;
                            bool plantDataCheck = crop != null;
                            //weed in question
                            bool weedCheck = tileData.weedData != null;
                            // Only dirt or water cells can keep a plant record. All other cells
                            // get 0.
                            if (tileData.isDirt || tileData.isWaterTile)
                            {
                                //make sure if the tile was planted, or has a weed, or has a plant that we go on and save all the data for it.
                                if (plantedCheck || tileData.isWeed || plantDataCheck || weedCheck)
                                {
                                    //if so save the plants name, how grown it is and so on.
                                    SavePlantInfo plntInfo = new SavePlantInfo
                                    {
                                        p_Name = plantDataCheck ? crop.name : null,
                                        plntd = plantedCheck,
                                        p_G = tileData.growthAmount,
                                        p_S = tileData.p_shakeAmount,
                                        p_T = tileData.produceTime,

                                        w_Name = weedCheck ? tileData.weedData.name : null,
                                        w_G = tileData.weedGrowth,
                                        w_T = tileData.timeSinceWeedCheck,
                                        w_S = tileData.w_shakeAmount,

                                        produces = (plantedCheck) ? plantDataCheck ? tileData.producedXTimes : 0 : 0,
                                        regrowths = (plantedCheck) ? plantDataCheck ? tileData.regrowthsLeft : 0 : 0
                                    };
                                    // The crop-tile entry is the 1-based position of the record
                                    // just added. For example, the first saved plant is written as
                                    // 1 and points to savedPlantDatas[0].
                                    savedPlantDatas.Add(plntInfo);
                                    plantindx++;
                                    farmTilemapCropTiles.Add(plantindx);
                                }
                                else
                                {
                                    //otherwise just say this things planted = 0;
                                    farmTilemapCropTiles.Add(0);
                                }
                            }
                            else
                            {
                                // Cells that are neither dirt nor water still need a 0 here so the
                                // crop list keeps one entry per cell.
                                farmTilemapCropTiles.Add(0);
                            }
                        }
                        catch (Exception e)
                        {
                            var st = new System.Diagnostics.StackTrace(e, true);
                            int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                            Debug.LogError($"Save() : Error Saving plant data; (source:{sourceLine}) " + e.Message);
                            savingFullySucceeded = false;
                        }
                    } catch (Exception e) {
                        var st = new System.Diagnostics.StackTrace(e, true);
                        int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                        Debug.LogError($"SaveManager.NewSave() Error saving tile (source:{sourceLine}) " + e.Message); 
                    }

                }
            }
        }
    catch (Exception e)
    {
        var st = new System.Diagnostics.StackTrace(e, true);
        int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
        Debug.LogError($"Save() : Error Saving Tiles; (source:{sourceLine}) " + e.Message);
        savingFullySucceeded = false;
    }

    // Saves every non-null little guy in list order, with name, type, world position, focus
    // settings, levelling, auto-level and fishing progress. Null entries are skipped, so saved
    // indices can differ from list indices.
    try 
    {
        //all of the little guys
        if (manager.littleGuys != null)
        {
            if (manager.littleGuys.Count > 0)
            {
                int lG = manager.littleGuys.Count;
                for (int i = 0; i < lG; i++)
                {
                    LittleGuy guy = manager.littleGuys[i];
                    if (guy != null)
                    {
                        SaveLittleGuyInfo infoSave = new SaveLittleGuyInfo
                        {
                            guyName = guy.playerSetName,
                            type = guy.type,
                            pos = guy.transform.position,

                            f_C = guy.focus_Carry,
                            f_H = guy.focus_Harvest,
                            f_P = guy.focus_Plant,
                            f_W = guy.focus_Water,

                            CurLvl = guy.levelup_CurrentLevel,
                            UsedLvl = guy.levelup_UsedLevels,
                            lu_CryUpLvl = guy.levelup_CarryUpgradeLevel,
                            lu_SpdUpLvl = guy.levelup_SpeedUpgradeLevel,
                            expVal = guy.levelup_ExpValue,

                            autoLevelEnabled = guy.autoLevelEnabled,
                            autoLevelType = guy.autoLevelType,
                            autoLevelCurrentAmount = guy.autoLevelCurrentAmount,

                            fishingExp = guy.fishing_ExpCurrent,
                            fishingLevel = guy.currentFishingLevel,
                        };

                        //hat information
                        try
                        {
                            // hatID is −1 unless a hat is equipped and CosmeticHat is set. A
                            // failure here only logs and still lets the guy be saved.
                            infoSave.hasHat = guy.equippedHat;
                            infoSave.hatID = (guy.equippedHat && guy.CosmeticHat)
                                ? guy.CosmeticHat.idNum
                                : -1;
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Error with peoples hats, " + e.Message);
                        }

                        //add this to the master list
                        saveLittleGuyInfos.Add(infoSave);
                    }
                }
            }

        }
    }
    catch (Exception e)
    {
        Debug.LogError("Save() : Error Saving Little Guys;" + e.Message);
        savingFullySucceeded = false;
    }

    try
    {
        //Save all of the animals if the player has any
        if (manager.animalSlots != null)
        {
            if (manager.animalSlots.Count > 0)
            {
                int slotCount = manager.animalSlots.Count;
                for (int i = 0; i < slotCount; i++)
                {
                    // Only slots that hold an animal are saved, so empty slots leave no gap in the
                    // saved list.
                    Manager.AnimalSlots slot = manager.animalSlots[i];
                    if (slot != null)
                    {
                        Animal animal = slot.animalRef;
                        if (animal != null)
                        {
                            // The animal's type is saved as its position in allAnimals, which is
                            // −1 if its data isn't in that list.
                            int id = allAnimals.IndexOf(animal.data);
                            SaveAnimalInfo anmlInfo = new SaveAnimalInfo
                            {
                                animalName = animal.playerSetName,
                                id = id,
                                pos = animal.transform.position,
                                growth = animal.Growth,
                                hunger = animal.HungerBar
                            };
                            saveAnimalInfos.Add(anmlInfo);
                        }
                    }
                }
            }
        }
    }
    catch (Exception e)
    {
        Debug.LogError("Save() : Error Saving Animals;" + e.Message);
        savingFullySucceeded = false;
    }

    try
    {
        //Deliveries are bassicaly animals but with a cooldown
        DeliveryHolder localHolder = DeliveryHolder.instance;
        // Finds DeliveryHolder the same way as the other managers, but here a missing holder or an
        // empty slot list just saves no deliveries.
        DeliveryHolder deliveries = localHolder != null ? localHolder : FindAnyObjectByType<DeliveryHolder>();
        if (deliveries != null && deliveries.deliverySlots != null && deliveries.deliverySlots.Count > 0)
        {
            int iT = deliveries.deliverySlots.Count;
            for (int i = 0; i < iT; i++)
            {
                DeliverUI slot = deliveries.deliverySlots[i];
                if (slot != null)
                {
                    // Each delivery keeps its remaining time and the position of its purchase data
                    // in animalPurchaseDatas. That position is −1 when the data isn't in the list.
                    saveDeliveryInfos.Add(new SaveDeliveryInfo
                    {
                        deliveryTimeRemaining = slot.holdProgressForSave,
                        animalIndex = animalPurchaseDatas.IndexOf(slot.purchaseDataSave)
                    });
                }
            }
        }
    }
    catch (Exception e)
    {
        Debug.LogError("Save() : Error Deliveries;" + e.Message);
        savingFullySucceeded = false;
    }

    try
    {
        //save whats in that green box :)
        if (manager.inventory != null && manager.inventory.Count > 0)
        {
            int iT = manager.inventory.Count;
            for (int i = 0; i < iT; i++)
            {
                Manager.InventoryItem curr = manager.inventory[i];
                if (curr != null && curr.itemRef != null)
                {
                    // Adds to an existing entry with the same ID instead of adding a duplicate.
                    // For example, 3 of an item already added from a compost heap plus 5 of it in
                    // the inventory gives one entry of 8. When several entries share an ID, only
                    // the first one found gets the amount.
                    SaveInventoryInfo matchRef = saveInventoryInfos.Find(x => x.id == curr.itemRef.Id);
                    if (matchRef == null)
                    {
                        SaveInventoryInfo saveInfo = new SaveInventoryInfo { id = curr.itemRef.Id, amount = curr.amountInStack };
                        saveInventoryInfos.Add(saveInfo);
                    }
                    else
                    {
                        matchRef.amount += curr.amountInStack;
                    }
                }
            }
        }
    }
    catch (Exception e)
    {
        Debug.LogError("Save() : Error Saving Inventory;" + e.Message);
        savingFullySucceeded = false;
    }

    //get all cosmetics
    try
    {
        List<Manager.CosmeticUnlock> allCosmetics = manager.unlockedCosmeticDatas;
        if (allCosmetics != null && allCosmetics.Count > 0)
        {
            int count = allCosmetics.Count;
            for (int i = 0; i < count; i++)
            {
                // Each unlocked cosmetic is saved by its data's idNum. A null dataRef throws and
                // stops the rest of the list.
                int hatId = allCosmetics[i].dataRef.idNum;
                saveCosmetics.Add(hatId);
            }
        }
    }
    catch (Exception e)
    {
        Debug.LogError("Save() : Error Saving Cosmetics;" + e.Message);
        savingFullySucceeded = false;
    }

    try
    {
        //Get all Achievement Data
        Journal journal = Journal.instance != null ? Journal.instance : FindAnyObjectByType<Journal>();
        if (journal != null)
        {
            // Collects the ID plus unlocked and finished flags from every achievement button in
            // the journal.
            List<SaveManager.SaveAchievementsInfo> allAchieveVals = new List<SaveManager.SaveAchievementsInfo>();
            List<Journal.AchieveHold> allAchievementsInUI = journal.allAchievementButtons;
            if (allAchievementsInUI != null && allAchievementsInUI.Count > 0)
            {
                int refJSize = allAchievementsInUI.Count;
                for (int C = 0; C < refJSize; C++)
                {
                    Journal.AchieveHold hld = allAchievementsInUI[C];
                    SaveAchievementsInfo container = new SaveAchievementsInfo
                    {
                        ID = hld.achieveRef.a_ID,
                        unlocked = hld.completedUnlock,
                        finished = hld.achievementFinished
                    };
                    allAchieveVals.Add(container);
                }

            }

            int SA_count = allAchieveVals.Count;
            // The achievements loaded earlier are kept when the journal gives none, or fewer than
            // were loaded. For example, 40 loaded and 35 in the journal keeps the 40 loaded ones.
            // With no journal at all, the empty list from above is saved.
            if (SA_count == 0 || SA_count < achievementInfosLoaded.Count)
            {
                saveAchievements = achievementInfosLoaded;
            } else
            {
                saveAchievements = allAchieveVals;
            }
        }
    }
    catch (Exception e)
    {
        Debug.LogError("Save() : Error Saving Achievements;" + e.Message);
        savingFullySucceeded = false;
    }

    try
    {
        //get currents tutorial status
        if (tutorials != null && tutorials.Count > 0)
        {
            for (int i = 0; i < tutorials.Count; i++)
            {
                // Only the finished flag is stored, in the same order as the tutorials list.
                tutorialFins.Add(tutorials[i].finished);
            }

        }
    }
    catch (Exception e)
    {
        Debug.LogError("Save() : Error Saving Tutorials;" + e.Message);
        savingFullySucceeded = false;
    }


    try
    {
        //Transfer all the items in your hand to the scene
        ItemRef[] refs = FindObjectsByType<ItemRef>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        // Finds every active ItemRef in the scene. Inactive ones are excluded, and the order is
        // unspecified because of FindObjectsSortMode.None.
        int loopcount = refs.Length;
        ItemTracker trackerRef = ItemTracker.Instance;
        bool nullCheck = (trackerRef == null);
        for (int i = 0; i < loopcount; i++)
        {
            ItemRef currRef = refs[i];
            Transform rT = currRef.transform;
            // An item lying directly under the tracker's itemHolder, or any item when there is no
            // tracker, saves its own position. Any other item saves its root object's position.
            // For example, an item nested under a carrying character is saved where that
            // character's root stands.
            Vector3 pos = (nullCheck) || (rT.parent == trackerRef.itemHolder) ? rT.position : rT.root.position;
            SaveCarryItems saveCarryItemInfo = new SaveCarryItems { id = currRef.itemRef.Id, pos = pos };
            saveCarryItems.Add(saveCarryItemInfo);
        }
    }
    catch (Exception e)
    {
        Debug.LogError("Save() : Error Saving Item Saving;" + e.Message);
        savingFullySucceeded = false;
    }

    try
    {
        //Remember which buttons you selected so show it was selected
        //Buildings

        if (manager.shopBuildingsInteractedWith != null)
        {
            if (manager.shopBuildingsInteractedWith.Count > 0)
            {
                int iT = manager.shopBuildingsInteractedWith.Count;
                for (int i = 0; i < iT; i++)
                {
                    BuildingData bld = manager.shopBuildingsInteractedWith[i];
                    // Buildings are saved by data name with item = false. The next block adds
                    // items by Id with item = true to the same list, and that flag tells the two
                    // kinds apart.
                    SaveShopInteractedWith saveShopBuilding = new SaveShopInteractedWith { id = bld.name, item = false };
                    saveShopButtonsInteracted.Add(saveShopBuilding);
                }
            }
        }
    }
    catch (Exception e)
    {
        Debug.LogError("Save() : Error Saving Shop Building Buttons Interacted;" + e.Message);
        savingFullySucceeded = false;
    }

    try
    {
        //and items

        if (manager.shopItemsInteractedWith != null)
        {
            if (manager.shopItemsInteractedWith.Count > 0)
            {
                int iT = manager.shopItemsInteractedWith.Count;
                for (int i = 0; i < iT; i++)
                {
                    Item bld = manager.shopItemsInteractedWith[i];
                    SaveShopInteractedWith saveShopItem = new SaveShopInteractedWith { id = bld.Id, item = true };
                    saveShopButtonsInteracted.Add(saveShopItem);
                }
            }
        }
    }
    catch (Exception e)
    {
        Debug.LogError("Save() : Error Saving Shop Item Buttons Interacted;" + e.Message);
        savingFullySucceeded = false;
    }

    try
    {
        //Save the list of available items in the shop
        if (manager.availableItemsForShop != null)
        {
            if (manager.availableItemsForShop.Count > 0)
            {
                int iT = manager.availableItemsForShop.Count;
                for (int i = 0; i < iT; i++)
                {
                    Item check = manager.availableItemsForShop[i];
                    if (check != null)
                    {
                        // Null shop entries are skipped, so the saved list can be shorter than
                        // availableItemsForShop.
                        saveAvailableShopItemList.Add(check.Id);
                    }
                }
            }
        }
    }
    catch (Exception e)
    {
        Debug.LogError("Save() : Error Saving Available Shop Items;" + e.Message);
        savingFullySucceeded = false;
    }

    try
    {
        //Save the achievement stats Data
        if (achievementStatsToTrack != null)
        {
            if (achievementStatsToTrack.Count > 0)
            {
                // The tracked stats list is placed in the record only when it has entries.
                // Otherwise the empty list from above is saved.
                saveAchievementStats = achievementStatsToTrack;
            }

        }
    }
    catch (Exception e)
    {
        Debug.LogError("Error in Saving @ Acheviement Stats: " + e.Message);
        savingFullySucceeded = false;
    }

    // Reports the overall result only in the log. The records below are built and returned either
    // way.
    if (savingFullySucceeded) {
        Debug.LogWarning("Save() : Made it through saving without exception");
    } else {
        Debug.LogError("Save() : FAILED TO SAVE SOMETHING!");
    }

    //Save the actual save for the save object
    //Save Main Pack
    SaveObject sharedMenu = null;
    try
    {
        string path = Application.persistentDataPath;
        // The shared menu file has the main_ prefix and no slot number. For example, a
        // currentSaveTxt of "x.txt" reads persistentDataPath + "/main_xEn.dat" for every slot.
        string manu = "/" + $"main_" + currentSaveTxt;
        string mainFilePath = path + (manu.Contains(".txt") ? manu.Replace(".txt", "En.dat") : manu);

        if (System.IO.File.Exists(mainFilePath))
        {
            // Reading the existing menu record lets its flags be combined with the live ones
            // below. A read failure is only logged and does not clear savingFullySucceeded.
            sharedMenu = SaveSystem.Load(mainFilePath);

            Debug.Log("found menu file: " + mainFilePath);
        }
    }
    catch (Exception e)
    {
        Debug.Log("Error loading MainMenu File for Tutorial CrossCheck: " + e.Message);
    }

    // Each flag below is true if it is already true in the shared menu file or true in the live
    // game. Once set, these flags stay set across slots and saves.
    bool checkTranseferMainMenu = (sharedMenu != null);

    //check the menu universal save item

    bool savingShimmerInventory = (sharedMenu != null && sharedMenu.saveShimmer_Inventory) || manager.hasEverOpenedInventoryButton;

    bool savingShimmerProgress = (checkTranseferMainMenu && sharedMenu.saveShimmer_Progress) || manager.hasEverOpenedProgressButton;

    //check the menu universal save item
    bool savingEggInteracted = (checkTranseferMainMenu && sharedMenu.saveAlreadyInteractedWithEgg) || manager.alreadyInteractedWithEgg;

    //check the menu universal save item
    bool savingEarlyDemoShown = (checkTranseferMainMenu && sharedMenu.earlyPopupHasBeenSeen) || manager.hasShownEarlyDemoPopup;

    //save farmNameTouched
    bool savingFarmNameTouched = (checkTranseferMainMenu && sharedMenu.saveFarmNameTouched) || manager.hasInteractedWithFarmNameUI;


    // The tutorial flags follow the same rule but read static Manager fields. The same values go
    // into both records.
    bool saveTutorial_BuildMove = (checkTranseferMainMenu && sharedMenu.saveTutorial_buildMoveDone) || Manager.tutorial_buildMoveDone;
    bool saveTutorial_buildDestruction = (checkTranseferMainMenu && sharedMenu.saveTutorial_buildDestructionDone) || Manager.tutorial_buildDestructionDone;
    bool saveTutorial_markForHarvet = (checkTranseferMainMenu && sharedMenu.saveTutorial_markForHarvestDone) || Manager.tutorial_markForHarvestDone;
    bool saveTutorial_axeExpandDone = (checkTranseferMainMenu && sharedMenu.saveTutorial_axeExpandDone) || Manager.tutorial_axeExpandDone;
    bool saveTutorial_sickleDone = (checkTranseferMainMenu && sharedMenu.saveTutorial_sickleHarvestDone) || Manager.tutorial_sickleHarvestDone;
    bool saveTutorial_AutoSeeder = (checkTranseferMainMenu && sharedMenu.saveTutorial_AutoSeederDone) || Manager.tutorial_autoSeederDone;

    //fishing tutorals
    bool saveFishingMinigamePart1Tut = (checkTranseferMainMenu && sharedMenu.saveFishingMinigamePart1Tut) || Manager.tutorial_fishingMinigamePart1Done;
    bool saveFishingMinigamePart2Tut = (checkTranseferMainMenu && sharedMenu.saveFishingMinigamePart2Tut) || Manager.tutorial_fishingMinigamePart2Done;
    bool saveWateringPlantTut = (checkTranseferMainMenu && sharedMenu.saveWaterPlantTut) || Manager.tutorial_waterPlantDone;

    //seed tutorials
    bool saveSeedTutorial1 = (checkTranseferMainMenu && sharedMenu.saveSeedTutorialPart1) || Manager.seedTutorialPart1;
    bool saveSeedTutorial2 = (checkTranseferMainMenu && sharedMenu.saveSeedTutorialPart2) || Manager.seedTutorialPart2;

    //fella, creator tutorial
    bool saveInteractWithFellaCreator = (checkTranseferMainMenu && sharedMenu.saveInteractedWithFellaCreator) || Manager.interactedWithFellaCreator;
    bool savestartedProdFellaCreator = (checkTranseferMainMenu && sharedMenu.saveStartedFellaCreatorProduction) || Manager.startedProductionOfFellaCreator;

    //seed list tutorials
    bool saveSeedListTutorialRight = (checkTranseferMainMenu && sharedMenu.saveRightClickTutorial) || Manager.saveRightClickTut;
    bool saveSeedListTutorialTooltip = (checkTranseferMainMenu && sharedMenu.saveShowListTutorial) || Manager.saveShowListTut;

    //general save
    //most are passthrough
    SaveObject mainMenuData = new SaveObject
    {
        saveShowListTutorial = saveSeedListTutorialTooltip,
        saveRightClickTutorial = saveSeedListTutorialRight,

        saveSeedTutorialPart1 = saveSeedTutorial1,
        saveSeedTutorialPart2 = saveSeedTutorial2,

        //fella, creator tutorial
        saveStartedFellaCreatorProduction = savestartedProdFellaCreator,
        saveInteractedWithFellaCreator = saveInteractWithFellaCreator,

        //buildMoveTutorial
        saveTutorial_axeExpandDone = saveTutorial_axeExpandDone,
        saveTutorial_sickleHarvestDone = saveTutorial_sickleDone,
        saveTutorial_markForHarvestDone = saveTutorial_markForHarvet,
        saveTutorial_buildDestructionDone = saveTutorial_buildDestruction,
        saveTutorial_buildMoveDone = saveTutorial_BuildMove,
        saveTutorial_AutoSeederDone = saveTutorial_AutoSeeder,

        //fishing
        saveFishingMinigamePart1Tut = saveFishingMinigamePart1Tut,
        saveFishingMinigamePart2Tut = saveFishingMinigamePart2Tut,
        saveWaterPlantTut = saveWateringPlantTut,

        saveShimmer_Inventory = savingShimmerInventory,
        saveShimmer_Progress = savingShimmerProgress,

        saveSeedIndex = seedIndex,

        saveAlreadyInteractedWithEgg = savingEggInteracted,
        earlyPopupHasBeenSeen = savingEarlyDemoShown,

        saveFarmNameTouched = savingFarmNameTouched,
        playerSetFarmName = farmName,

        savePlayTime = playTimeSeconds,
        saveWindowStripType = setInitialStrip,
        saveCurrentProgressLvl = progress,
        saveProgressIdsCompleted = pdins,
        convertedProgressGoalToNewSaveType = setNewProgressVersion,
        saveGoldAmount = gold,

        saveMasterVol = masterVol,
        saveMusicVol = musicVol,
        saveSFXVol = sfxVol,
        saveWeatherVol = weatherVol,
        savePurchasedTileAmount = purchasedTileAmount,

        saveAnchorPos = position,

        saveWidth = width,
        saveHeight = height,
        saveSellAmount = sell,
        saveBuyAmount = buy,

        //option 2a
        saveFilledTilesList = farmTilemapFilledTiles,
        saveCropTilesList = farmTilemapCropTiles,
        //option 2
        savePlantDatasList = savedPlantDatas,
        //option 3
        saveTileDatasList = savedTilesDatas,
        //option 4
        saveBuildingInfoDatasList = saveBuildingInfos,
        //option 5
        saveLittleGuysList = saveLittleGuyInfos,
        //option 6
        saveAnimalInfos = saveAnimalInfos,
        //option 7
        saveDeliveryInfos = saveDeliveryInfos,
        //option 17
        savePondObjects = savePondObjectList,
        //option 8
        saveInventoryInfoList = saveInventoryInfos,
        //option 9
        saveTutorialsCompleteList = tutorialFins,
        //option 10
        saveCarryItemsList = saveCarryItems,
        //option 11
        saveShopInteractedsList = saveShopButtonsInteracted,

        savekey_inventory = (int)key_inventory.keycode,
        savekey_littleGuy = (int)key_littleGuy.keycode,
        savekey_shop = (int)key_shop.keycode,
        savekey_plantingMethod = (int)key_plantingMethod.keycode,
        savekey_buildingMode = (int)key_buildingMode.keycode,
        savekey_destructionMode = (int)key_destructionMode.keycode,
        savekey_sortVisibilityToggle = (int)key_sortVisibilityToggle.keycode,
        savekey_progressGoal = (int)key_progressGoal.keycode,
        savekey_hideHud = (int)key_hideHud.keycode,
        savekey_highlightGuys = (int)key_highlightGuys.keycode,
        savekey_seedNext = (int)key_seedNext.keycode,
        savekey_seedPrevious = (int)key_seedPrevious.keycode,

        savekey_quickSort0 = (int)key_quickSort0.keycode,
        savekey_quickSort1 = (int)key_quickSort1.keycode,
        savekey_quickSort2 = (int)key_quickSort2.keycode,
        savekey_adjustMode = (int)key_adjustMode.keycode,
        savekey_animal = (int)key_animal.keycode,
        savekey_axetool = (int)key_axeTool.keycode,
        savekey_sickletool = (int)key_sickleTool.keycode,
        savekey_journal = (int)key_journal.keycode,

        saveAreaPlantMode = areaPlantV2,
        //option 12
        saveMarkedTiles = farmTilemapMarkedTiles,
        saveUIScale = uiScaleValue,
        //option 13
        saveRegrowthDataTiles = farmTilemapRegrowthDatas,
        saveProducerCountTiles = farmTilemapProducesCOunts,


        saveAP_BuySeeds = plantModePrimary,
        saveAP_buySeedsAltered = plantModeSceondary,
        saveCurrentMonitor = currentMonitor,
        inventoryTabSelected = inventoryTab,
        savePanCameraByEdge = panCamera,

        saveShopTabSelected = shopTabSelected,
        //option 15
        saveAvailableItemsInShop = saveAvailableShopItemList,
        //option 16
        saveAchievementStats = saveAchievementStats,
        //option 18
        saveCurrentBounds = saveBounds,
        hasSavedBounds = true,
        //option 19
        saveFertilizerInfo = saveFerts,
        //option 20
        saveAchievementInfosList = saveAchievements,
        //option 21
        saveCosmeticsUnlockedList = saveCosmetics,
        //option 22
        saveAllUnlockedItemsList = allUnlockedItemsSave,
        //option 23
        saveMenuPopupSize = menuButtonSliderAmount,

        //option 24
        //timeplayed saving for offline earnings
        timeWasSaved = true,
        timeSavedForOffline = DateTime.UtcNow,

        saveBellNotification = bellNotif,

        //option 25
        //piesforFreakasaurusCreator
        saveUnlockedPies = piesProducedByJandF,

        saveAutoLevel_Speed = autoLevelSpd,
        saveAutoLevel_Carry = autoLevelCarry,
        saveUpgradeLevelupAmount = levelUpValue,

        saveRenderResolution = renderResolutionSetting,

        saveDragListIDOrder = dragListIndices,

        //Fishing
        savedFoundCreatures = savedFoundCreats,
        savedCaughtFishFullList = saveFishies,
        savedCaughtFishInventory = saveFullFishiesInvetory,
        saveFishingUpgrades = saveFishUpg,

        //settingsmenu
        saveAutoLevelDefault = saveAutoLevelType
    };

    //Save Manu Pack
    SaveObject globalMenuData = new SaveObject
    {
        saveShowListTutorial = saveSeedListTutorialTooltip,
        saveRightClickTutorial = saveSeedListTutorialRight,

        saveSeedTutorialPart1 = saveSeedTutorial1,
        saveSeedTutorialPart2 = saveSeedTutorial2,

        //fella, creator tutorial
        saveStartedFellaCreatorProduction = savestartedProdFellaCreator,
        saveInteractedWithFellaCreator = saveInteractWithFellaCreator,

        //buildMoveTutorial
        saveTutorial_axeExpandDone = saveTutorial_axeExpandDone,
        saveTutorial_sickleHarvestDone = saveTutorial_sickleDone,
        saveTutorial_markForHarvestDone = saveTutorial_markForHarvet,
        saveTutorial_buildDestructionDone = saveTutorial_buildDestruction,
        saveTutorial_buildMoveDone = saveTutorial_BuildMove,
        saveTutorial_AutoSeederDone = saveTutorial_AutoSeeder,

        //fishing
        saveFishingMinigamePart1Tut = saveFishingMinigamePart1Tut,
        saveFishingMinigamePart2Tut = saveFishingMinigamePart2Tut,
        saveWaterPlantTut = saveWateringPlantTut,

        saveShimmer_Inventory = savingShimmerInventory,
        saveShimmer_Progress = savingShimmerProgress,

        saveFPSIndex = fpsIndex,
        saveVsync = enableVsync,
        savedFPS = fpsEnabled,

        saveWindowed = windowed,
        saveFullscreen = fullScreen,
        saveTopMost = topmost,
        saveWindowPos = windowPos,
        savePreviousStripType = inBetweenStrip,
        saveWindowSize = windowSize,

        saveMuteMasterOnUnfocus = muteMasterOnUnfocus,
        saveMuteMusicOnUnfocus = muteMusicOnUnfocus,
        saveMuteSFXOnUnfocus = muteSFXOnUnfocus,
        saveMuteWeatherOnUnfocus = muteWeatherOnUnfocus,

        earlyPopupHasBeenSeen = savingEarlyDemoShown,

        saveWindowStripType = setInitialStrip,

        saveMasterVol = masterVol,
        saveMusicVol = musicVol,
        saveSFXVol = sfxVol,
        saveWeatherVol = weatherVol,

        saveAnchorPos = position,
        saveWidth = width,
        saveHeight = height,
        savekey_inventory = (int)key_inventory.keycode,
        savekey_littleGuy = (int)key_littleGuy.keycode,
        savekey_shop = (int)key_shop.keycode,
        savekey_plantingMethod = (int)key_plantingMethod.keycode,
        savekey_buildingMode = (int)key_buildingMode.keycode,
        savekey_destructionMode = (int)key_destructionMode.keycode,
        savekey_sortVisibilityToggle = (int)key_sortVisibilityToggle.keycode,
        savekey_progressGoal = (int)key_progressGoal.keycode,
        savekey_hideHud = (int)key_hideHud.keycode,
        savekey_highlightGuys = (int)key_highlightGuys.keycode,
        savekey_seedNext = (int)key_seedNext.keycode,
        savekey_seedPrevious = (int)key_seedPrevious.keycode,

        savekey_quickSort0 = (int)key_quickSort0.keycode,
        savekey_quickSort1 = (int)key_quickSort1.keycode,
        savekey_quickSort2 = (int)key_quickSort2.keycode,
        savekey_adjustMode = (int)key_adjustMode.keycode,
        savekey_animal = (int)key_animal.keycode,
        savekey_axetool = (int)key_axeTool.keycode,
        savekey_sickletool = (int)key_sickleTool.keycode,
        savekey_journal = (int)key_journal.keycode,

        saveUIScale = uiScaleValue,
        saveCurrentMonitor = currentMonitor,
        savePanCameraByEdge = panCamera,

        saveWindSetting = windSetting,
        saveParticleSetting = particleSetting,
        saveWaterQualitySetting = waterQualitySetting,

        saveRenderResolution = renderResolutionSetting,
    };

    // The slot record gets farm, economy, entity, progress and key-binding data. The menu record
    // gets the same tutorial flags, audio, key bindings and UI values, plus the window,
    // frame-rate, mute and graphics settings that only it stores.
    Debug.LogWarning("Finished Gathering Data For Saving.");

    savedMain = true;
    savedMenu = true;

    // The order is fixed: index 0 is the slot record and index 1 the menu record. The menu-only
    // path also uses index 1.
    saveObjects[0] = mainMenuData;
    saveObjects[1] = globalMenuData;
    
    // Reset only on a full save. The menu-only path above leaves it unchanged.
    timeSinceLastSave = 0;

    return saveObjects;

}




}
