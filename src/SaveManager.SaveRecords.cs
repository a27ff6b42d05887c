/*
 * Defines the plain data records a save is made of. SaveObject is the root: it holds settings,
 * flags and counters directly, and lists of the smaller records below for buildings, plants,
 * tiles, workers, animals, ponds and achievements. Every record is marked both [Serializable] and
 * [MessagePackObject], so the same class is read by either path and a field's name and key both
 * matter. Nothing here has behaviour; loading and saving code fills these fields and reads them
 * back. Tutorials and SaveType are the only types kept outside the stored format.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using UnityEngine;

// The save records. Each one is written and read by its formatter in
// MessagePack/GeneratedMessagePackResolver.cs as a positional array, so the keys below are the
// stored format: fields are only appended, never reordered. They are also the JSON of the old
// ".txt" saves read through JsonUtility.
public partial class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Root record of one save. JsonUtility matches fields by name while the MessagePack path
    /// matches by key, so renaming a field leaves binary saves intact but drops that value from old
    /// JSON saves, and changing a key breaks binary saves.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class SaveObject
    {
        [Key(0)] public bool saveShowListTutorial;
        [Key(1)] public bool saveRightClickTutorial;
        [Key(2)] public bool savedFPS;
        [Key(3)] public bool saveVsync;
        [Key(4)] public int saveFPSIndex;
        [Key(5)] public bool saveSeedTutorialPart1;
        [Key(6)] public bool saveSeedTutorialPart2;
        [Key(7)] public bool saveWindowed;
        [Key(8)] public bool saveFullscreen;
        [Key(9)] public bool saveTopMost;
        /// <summary>
        /// Unity structs such as Vector2Int, Vector2, Vector3 and BoundsInt are stored by value, so
        /// a missing entry reads back as all-zero components, not null.
        /// </summary>
        [Key(10)] public Vector2Int saveWindowPos;
        /// <summary>
        /// JsonUtility stores enums as their numeric value, so inserting or reordering members of
        /// StripType changes which member an old save restores.
        /// </summary>
        [Key(11)] public StripType savePreviousStripType;
        [Key(12)] public Vector2Int saveWindowSize;
        [Key(13)] public bool saveInteractedWithFellaCreator;
        [Key(14)] public bool saveStartedFellaCreatorProduction;
        [Key(15)] public int saveSeedIndex;
        [Key(16)] public bool saveMuteMasterOnUnfocus;
        [Key(17)] public bool saveMuteMusicOnUnfocus;
        [Key(18)] public bool saveMuteSFXOnUnfocus;
        [Key(19)] public bool saveMuteWeatherOnUnfocus;
        [Key(20)] public bool saveAlreadyInteractedWithEgg;
        [Key(21)] public bool earlyPopupHasBeenSeen;
        [Key(22)] public bool saveFarmNameTouched;
        [Key(23)] public string playerSetFarmName;
        /// <summary>
        /// The only double in the record; play time is kept at double precision while the volume
        /// and size fields use float.
        /// </summary>
        [Key(24)] public double savePlayTime;
        [Key(25)] public StripType saveWindowStripType;
        [Key(26)] public int saveCurrentProgressLvl;
        /// <summary>
        /// Keys 27 to 37 hold arrays and keys 48 to 59 hold lists of the same record types and
        /// element types. Each is its own key, so both are always written. Code that reads one
        /// group does not see data placed only in the other.
        /// </summary>
        [Key(27)] public bool[] saveTutorialsComplete;
        [Key(28)] public int saveGoldAmount;
        [Key(29)] public int[] saveFilledTiles;
        [Key(30)] public int[] saveCropTiles;
        [Key(31)] public SavePlantInfo[] savePlantDatas;
        [Key(32)] public SaveTileInfo[] saveTileDatas;
        [Key(33)] public SaveBuildingInfo[] saveBuildingInfoDatas;
        [Key(34)] public SaveLittleGuyInfo[] saveLittleGuys;
        [Key(35)] public SaveInventoryInfo[] saveInventoryInfo;
        [Key(36)] public SaveCarryItems[] saveCarryItems;
        [Key(37)] public SaveShopInteractedWith[] saveShopInteracteds;
        [Key(38)] public float saveMasterVol;
        [Key(39)] public float saveMusicVol;
        [Key(40)] public float saveSFXVol;
        [Key(41)] public float saveWeatherVol;
        [Key(42)] public int savePurchasedTileAmount;
        /// <summary>
        /// The savekey_ ints are split across keys 60 to 75 and 102 to 105; a new one goes at the
        /// end of the record, not beside these.
        /// </summary>
        [Key(43)] public Vector2 saveAnchorPos;
        [Key(44)] public float saveWidth;
        [Key(45)] public float saveHeight;
        [Key(46)] public int saveSellAmount;
        [Key(47)] public int saveBuyAmount;
        [Key(48)] public List<bool> saveTutorialsCompleteList;
        [Key(49)] public List<int> saveFilledTilesList;
        [Key(50)] public List<int> saveCropTilesList;
        [Key(51)] public List<SavePlantInfo> savePlantDatasList;
        [Key(52)] public List<SaveTileInfo> saveTileDatasList;
        [Key(53)] public List<SaveBuildingInfo> saveBuildingInfoDatasList;
        [Key(54)] public List<SaveLittleGuyInfo> saveLittleGuysList;
        [Key(55)] public List<SaveAnimalInfo> saveAnimalInfos;
        [Key(56)] public List<float> saveDeliveryTimes;
        [Key(57)] public List<SaveInventoryInfo> saveInventoryInfoList;
        [Key(58)] public List<SaveCarryItems> saveCarryItemsList;
        [Key(59)] public List<SaveShopInteractedWith> saveShopInteractedsList;
        [Key(60)] public int savekey_inventory;
        [Key(61)] public int savekey_littleGuy;
        [Key(62)] public int savekey_shop;
        [Key(63)] public int savekey_plantingMethod;
        [Key(64)] public int savekey_buildingMode;
        [Key(65)] public int savekey_destructionMode;
        [Key(66)] public int savekey_sortVisibilityToggle;
        [Key(67)] public int savekey_progressGoal;
        [Key(68)] public int savekey_hideHud;
        [Key(69)] public int savekey_highlightGuys;
        [Key(70)] public int savekey_seedNext;
        [Key(71)] public int savekey_seedPrevious;
        /// <summary>
        /// BoundsInt has no null state, so an unset saveCurrentBounds looks like a zero-sized box
        /// at the origin; this flag tells a real saved box apart from that default.
        /// </summary>
        [Key(72)] public int savekey_quickSort0;
        [Key(73)] public int savekey_quickSort1;
        [Key(74)] public int savekey_quickSort2;
        [Key(75)] public int savekey_adjustMode;
        [Key(76)] public bool saveAreaPlantMode;
        [Key(77)] public List<int> saveMarkedTiles;
        [Key(78)] public float saveUIScale;
        [Key(79)] public List<int> saveRegrowthDataTiles;
        [Key(80)] public List<int> saveProducerCountTiles;
        [Key(81)] public bool saveAP_buySeedsAltered;
        [Key(82)] public bool saveAP_BuySeeds;
        [Key(83)] public int saveCurrentMonitor;
        [Key(84)] public int inventoryTabSelected;
        [Key(85)] public bool savePanCameraByEdge;
        [Key(86)] public int saveShopTabSelected;
        [Key(87)] public List<string> saveAvailableItemsInShop;
        [Key(88)] public List<AchieveStat> saveAchievementStats;
        [Key(89)] public bool hasSavedBounds;
        /// <summary>
        /// DateTime is a struct whose default is DateTime.MinValue, so this field alone cannot show
        /// whether a time was stored; timeWasSaved at key 108 is the flag kept for that.
        /// </summary>
        [Key(90)] public BoundsInt saveCurrentBounds;
        [Key(91)] public List<SaveFertilizerInfo> saveFertilizerInfo;
        [Key(92)] public List<int> saveCosmeticsUnlockedList;
        [Key(93)] public List<SaveAchievementsInfo> saveAchievementInfosList;
        [Key(94)] public List<string> saveAllUnlockedItemsList;
        [Key(95)] public bool saveTutorial_buildMoveDone;
        [Key(96)] public bool saveTutorial_buildDestructionDone;
        [Key(97)] public bool saveTutorial_axeExpandDone;
        [Key(98)] public bool saveTutorial_sickleHarvestDone;
        [Key(99)] public bool saveTutorial_markForHarvestDone;
        [Key(100)] public List<SaveDeliveryInfo> saveDeliveryInfos;
        /// <summary>
        /// Kept as plain ints here; saveAutoLevelDefault at key 131 is a separate bool appended at
        /// the very end.
        /// </summary>
        [Key(101)] public List<SavePondObjects> savePondObjects;
        [Key(102)] public int savekey_animal;
        [Key(103)] public int savekey_axetool;
        [Key(104)] public int savekey_sickletool;
        [Key(105)] public int savekey_journal;
        [Key(106)] public float saveMenuPopupSize;
        [Key(107)] public DateTime timeSavedForOffline;
        /// <summary>
        /// The FishingMinigame types are declared elsewhere, but their field layout is stored
        /// inside this record, so changing them changes the save format too.
        /// </summary>
        [Key(108)] public bool timeWasSaved;
        [Key(109)] public bool saveBellNotification;
        [Key(110)] public bool saveTutorial_AutoSeederDone;
        [Key(111)] public bool saveShimmer_Inventory;
        [Key(112)] public bool saveShimmer_Progress;
        [Key(113)] public bool saveWindSetting;
        [Key(114)] public bool saveParticleSetting;
        [Key(115)] public int saveWaterQualitySetting;
        [Key(116)] public List<string> saveUnlockedPies;
        [Key(117)] public int saveAutoLevel_Speed;
        [Key(118)] public int saveAutoLevel_Carry;
        [Key(119)] public int saveUpgradeLevelupAmount;
        [Key(120)] public float saveRenderResolution;
        [Key(121)] public List<int> saveDragListIDOrder;
        [Key(122)] public bool convertedProgressGoalToNewSaveType;
        [Key(123)] public List<string> saveProgressIdsCompleted;
        [Key(124)] public List<SavedFoundCreatures> savedFoundCreatures;
        [Key(125)] public List<FishingMinigame.CaughtFish> savedCaughtFishFullList;
        [Key(126)] public List<FishingMinigame.CaughtFish> savedCaughtFishInventory;
        [Key(127)] public FishingMinigame.FishingUpgrades saveFishingUpgrades;
        [Key(128)] public bool saveFishingMinigamePart1Tut;
        [Key(129)] public bool saveFishingMinigamePart2Tut;
        [Key(130)] public bool saveWaterPlantTut;
        [Key(131)] public bool saveAutoLevelDefault;
    }

    /// <summary>
    /// One flat record for every building. Because the format is a positional array, every special_
    /// field is written for each building whatever its specialBuildingType, and a reader must
    /// consult key 5 to know which fields apply.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class SaveBuildingInfo
    {
        [Key(0)] public Vector2Int tilePos;
        [Key(1)] public string b_Name;
        [Key(2)] public bool isHung;
        [Key(3)] public bool isProducing;
        [Key(4)] public float p_ST;
        [Key(5)] public SpecialBuildingType specialBuildingType;
        [Key(6)] public float special_FillTimer;
        [Key(7)] public bool special_Filled;
        [Key(8)] public bool special_KegLockedForProduction;
        [Key(9)] public int special_ItemSelected;
        [Key(10)] public int special_PlayerSetProduceCount;
        [Key(11)] public int special_RemainingProduceCount;
        [Key(12)] public bool special_WasProducing;
        [Key(13)] public float special_TargetFillTime;
        [Key(14)] public float special_BuildRefStartTime;
        [Key(15)] public int special_Lvl;
        [Key(16)] public float special_BoostPlantTimer;
        [Key(17)] public int special_HoneyFramesActive;
        [Key(18)] public List<string> special_itemsWaitingForHarvest;
        /// <summary>
        /// Beehive.Pollen and SaveHoneyFrameData are nested record types; their own layouts are
        /// part of this building record's stored format.
        /// </summary>
        [Key(19)] public List<Beehive.Pollen> special_StoredPollen;
        [Key(20)] public List<SaveHoneyFrameData> special_SavedHoneyFrameData;
        [Key(21)] public string internalItemID;
        [Key(22)] public int special_ItemProducing;
        [Key(23)] public int autoSeederSeedIndex;
        [Key(24)] public bool autoSeederPaused;
        [Key(25)] public string special_lockedItemHoldingRecipe;
        [Key(26)] public string special_producingItemHoldingRecipe;
        [Key(27)] public bool special_wassupplied;
        [Key(28)] public bool special_tapWaitingForTree;
        /// <summary>
        /// Stored as a list of positions; an empty list and a null list are distinct values on the
        /// MessagePack path.
        /// </summary>
        [Key(29)] public List<Vector2Int> special_autoSeederSelectedTiles;
        [Key(30)] public int special_autoSeederTilesAvailable;
        [Key(31)] public bool special_InfiniteProduce;
        [Key(32)] public List<string> special_ItemsStillNeededToBeSupplied;
    }

    /// <summary>
    /// State of one worker. The names f_W, f_P, f_C and f_H are stored keys as they stand and must
    /// not be renamed, because old JSON saves match them by name.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class SaveLittleGuyInfo
    {
        [Key(0)] public string guyName;
        [Key(1)] public GuyType type;
        [Key(2)] public Vector3 pos;
        [Key(3)] public bool f_W;
        [Key(4)] public bool f_P;
        [Key(5)] public bool f_C;
        [Key(6)] public bool f_H;
        [Key(7)] public bool hasHat;
        [Key(8)] public int hatID;
        /// <summary>
        /// Level data is spread across several int keys (9 to 13, 15 to 18) with no grouping type;
        /// all are written together in one array.
        /// </summary>
        [Key(9)] public int lu_SpdUpLvl;
        [Key(10)] public int lu_CryUpLvl;
        [Key(11)] public int expVal;
        [Key(12)] public int CurLvl;
        [Key(13)] public int UsedLvl;
        [Key(14)] public bool autoLevelEnabled;
        [Key(15)] public int autoLevelType;
        [Key(16)] public int autoLevelCurrentAmount;
        [Key(17)] public int fishingExp;
        [Key(18)] public int fishingLevel;
    }

    /// <summary>
    /// Per-tile plant state. Keys 0 to 4 and 5 to 8 share one shape, a name string followed by
    /// float values, under the p_ and w_ prefixes.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class SavePlantInfo
    {
        [Key(0)] public string p_Name;
        [Key(1)] public bool plntd;
        [Key(2)] public float p_G;
        [Key(3)] public float p_T;
        [Key(4)] public float p_S;
        [Key(5)] public string w_Name;
        [Key(6)] public float w_G;
        [Key(7)] public float w_T;
        [Key(8)] public float w_S;
        [Key(9)] public int regrowths;
        [Key(10)] public int produces;
    }

    [Serializable]
    [MessagePackObject]
    public class SaveTileInfo
    {
        /// <summary>
        /// Per-tile record keyed by its grid position in tilePos; the remaining ints, float and
        /// bool are stored as they stand.
        /// </summary>
        [Key(0)] public Vector2Int tilePos;
        [Key(1)] public int fa_I;
        [Key(2)] public int fl_I;
        [Key(3)] public int bu_I;
        [Key(4)] public float wa_E;
        [Key(5)] public int wa_A;
        [Key(6)] public bool locked;
    }

    /// <summary>
    /// Animal record; pos is a full Vector3, so a reload restores the z value as saved.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class SaveAnimalInfo
    {
        [Key(0)] public string animalName;
        [Key(1)] public int id;
        [Key(2)] public Vector3 pos;
        [Key(3)] public float growth;
        [Key(4)] public float hunger;
    }

    /// <summary>
    /// Matched to achievements by the ID string, so an ID that no longer exists has nothing to
    /// attach to on load.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class SaveAchievementsInfo
    {
        [Key(0)] public string ID;
        [Key(1)] public bool unlocked;
        [Key(2)] public bool finished;
    }

    [Serializable]
    [MessagePackObject]
    public class SaveFertilizerInfo
    {
        [Key(0)] public Vector2Int tilePos;
        /// <summary>
        /// Manager.FertilizerType is an enum nested in Manager; its member order is part of the
        /// stored format.
        /// </summary>
        [Key(1)] public Manager.FertilizerType type;
        [Key(2)] public int fertilizerUseCount;
    }

    [Serializable]
    [MessagePackObject]
    public class SaveHoneyFrameData
    {
        [Key(0)] public float progress;
        [Key(1)] public bool currentlyInUse;
        [Key(2)] public Manager.PollenType pollenType;
    }

    /// <summary>
    /// AchievementStat is an enum; reordering its members changes which counter each stored
    /// currentStat belongs to.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class AchieveStat
    {
        [Key(0)] public AchievementStat statToTrack;
        [Key(1)] public int currentStat;
    }

    [Serializable]
    [MessagePackObject]
    public class InternalPondObject
    {
        [Key(0)] public Vector3Int tilePos;
        /// <summary>
        /// Initialized so an object created with new starts with an empty list rather than null.
        /// </summary>
        [Key(1)] public List<PondObDetails> obDetails = new List<PondObDetails>();
    }

    [Serializable]
    [MessagePackObject]
    public class PondObDetails
    {
        [Key(0)] public string obID;
        [Key(1)] public Vector3 obPlacement;
    }

    [Serializable]
    [MessagePackObject]
    public class SaveCarryItems
    {
        /// <summary>
        /// Item ids are strings, so a renamed item id leaves these entries pointing at nothing.
        /// </summary>
        [Key(0)] public string id;
        [Key(1)] public Vector3 pos;
    }

    [Serializable]
    [MessagePackObject]
    public class SaveDeliveryInfo
    {
        /// <summary>
        /// Pairs a remaining time with an animalIndex; the index refers to a position in another
        /// list, so that list's order matters on reload.
        /// </summary>
        [Key(0)] public float deliveryTimeRemaining;
        [Key(1)] public int animalIndex;
    }

    [Serializable]
    [MessagePackObject]
    public class SaveInventoryInfo
    {
        /// <summary>
        /// Inventory entries are keyed by string id with a count; duplicate ids are not merged
        /// here.
        /// </summary>
        [Key(0)] public string id;
        [Key(1)] public int amount;
    }

    [Serializable]
    [MessagePackObject]
    public class SaveShopInteractedWith
    {
        [Key(0)] public string id;
        [Key(1)] public bool item;
    }

    /// <summary>
    /// Wraps a list so that SaveObject's List&lt;SavePondObjects&gt; nests three levels of lists,
    /// each behind a class. Unity's serializer does not serialize a list of lists directly, so this
    /// shape is what it needs.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class SavePondObjects
    {
        [Key(0)] public List<InternalPondObject> pondObjects = new List<InternalPondObject>();
    }

    /// <summary>
    /// A single int in a class. Because it is a keyed record, fields can be appended later without
    /// changing the element type stored at SaveObject key 124.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class SavedFoundCreatures
    {
        [Key(0)] public int id;
    }

    // Not serialized: one entry per tutorial, set up in the scene. Only "finished" is kept, in list
    // order, through SaveObject.saveTutorialsCompleteList.
    [Serializable]
    public class Tutorials
    {
        /// <summary>
        /// TutorialDetails is scene data; only the finished flag below reaches a save, by position
        /// in the tutorial list, so reordering tutorials in the scene shifts which flag each one
        /// gets.
        /// </summary>
        public TutorialDetails data;
        public bool finished;
        public bool currentlyActive;
    }

    // Which of the two save files a save writes: the farm file, the shared menu file, or both.
    public enum SaveType { Both, Main, Menu }
}
