/*
 * Declares the state of the Manager MonoBehaviour. It holds scene references assigned in the
 * Inspector, such as tilemaps, tiles, prefabs, UI rects, particle systems and building data, next
 * to runtime flags, timers, caches and lookup tables. Three kinds of storage behave differently.
 * Public or [SerializeField] fields are filled from the scene by Unity's serializer. Static fields
 * are shared by every Manager and are not stored with the scene. Private unserialized fields start
 * at their C# defaults or inline initializers on every run. The static instance field reaches the
 * Manager through the type rather than a scene lookup.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;
using System;
using Steamworks;
using UnityEngine.Audio;
using UnityEngine.Video;
using MessagePack;
using Pathfinding;
using System.Reflection;

public partial class Manager : MonoBehaviour
{
    #region Variables //

    /// <summary>
    /// Header only draws a label above playCount in the Inspector and has no effect on runtime
    /// values.
    /// </summary>
    [Header("Read Data")]
    [ReadOnly] public int playCount;
    /// <summary>
    /// buildCount is private yet serialized, so its value is saved with the scene and shown in the
    /// Inspector while no other class can touch it.
    /// </summary>
    [ReadOnly][SerializeField] int buildCount;
    [ReadOnly] public string currentSetFarmName;
    [ReadOnly] public bool disableInput;
    [ReadOnly] public bool animalInputDisable;
    [ReadOnly] public bool animalSideInputDisable;
    [ReadOnly] public bool animalSelected;
    [ReadOnly] public bool animalNeeded;
    [ReadOnly] public bool animalDeselected;
    /// <summary>
    /// undergroundEnabled has SerializeField but no ReadOnly, so each scene can set it in the
    /// Inspector, while access stays limited to Manager.
    /// </summary>
    [SerializeField] bool undergroundEnabled;



    public bool noLoadNSave;
    public bool noSave;
    public bool disableParticles;
    public Material litSprite;
    public Material unlitSprite;
    public TMP_Text versionText;
    public TMP_Text versionTextMainMenu;
    public TMP_Text versionTextPauseMenu;

    /// <summary>
    /// autoSaveFrequency has no inline value, so it reads 0 unless the scene sets one;
    /// autoSaveTimer is private but serialized, so it is shown in the Inspector.
    /// </summary>
    public bool autoSave;
    public float autoSaveFrequency;
    [ReadOnly][SerializeField] float autoSaveTimer;

    /// <summary>
    /// The three heights have no inline defaults and each reads 0 until the scene assigns it.
    /// </summary>
    public int aboveHeight;
    public int riverHeight;
    public int undergroundHeight;

    /// <summary>
    /// maxSortGroup comes from the scene, while wasSorting below it is plain runtime state that is
    /// not serialized and starts false on every run.
    /// </summary>
    [SerializeField] int maxSortGroup;
    [ReadOnly][SerializeField] bool sorting;
    [ReadOnly][SerializeField] int sortingGroup;
    [ReadOnly][SerializeField] int prevSortGroup;
    [ReadOnly][SerializeField] bool sorted;
    /// <summary>
    /// Private and unserialized, so it is never written to the scene and resets to false each time
    /// the component is created.
    /// </summary>
    bool wasSorting;

    [ReadOnly] public bool initialGraphScanStarted;
    [ReadOnly] public bool graphScannedAtStart;

    /// <summary>
    /// areaPlant is the one public, Inspector-editable switch among these fields; most of the ap_
    /// fields after it are marked ReadOnly, and ap_PopupRef and ap_butHover are unserialized.
    /// </summary>
    public bool areaPlant;
    [ReadOnly] public bool ap_buySeeds;
    [ReadOnly][SerializeField] public bool ap_startedDrag;
    /// <summary>
    /// Vector3Int holds whole-number coordinates only, and both ends start at (0,0,0), so that
    /// value alone can't tell an unset position from a real one at the origin.
    /// </summary>
    [ReadOnly][SerializeField] Vector3Int ap_startPos;
    [ReadOnly][SerializeField] Vector3Int ap_endPos;
    [ReadOnly][SerializeField] public bool ap_waitingForConfirm;
    /// <summary>
    /// ap_PopupRef has no serialization attribute and is private, so it is null until code assigns
    /// it.
    /// </summary>
    AreaPlantRefHolder ap_PopupRef;
    public LineRenderer ap_markedArea;
    public GameObject ap_confirmationPopup;
    [SerializeField] Button ap_areaPlantButton;
    [SerializeField] Image ap_areaPlantIcon;
    ButtonHover ap_butHover;
    /// <summary>
    /// The array's length is set in the Inspector, and any index used with it must stay below that
    /// length.
    /// </summary>
    [SerializeField] Sprite[] ap_ButtonSprites;
    [ReadOnly] public bool ap_markForHarvest;
    [ReadOnly] public bool ap_wasMarked;
    [ReadOnly] public bool ap_exitedArea;

    public RectTransform overlayCanvas;

    /// <summary>
    /// Color fields default to (0,0,0,0), fully transparent black, unless the Inspector sets them,
    /// so an unset colour makes whatever uses it invisible.
    /// </summary>
    public Color ui_baseColor;
    public Color ui_baseColor_Dark;
    public Color ui_baseColor_MuchDarker;
    public Color ui_shadowColor;
    public Color ui_highlightedColor;
    public Color ui_costColor;
    public Color ui_tabColor;
    public Color ui_tabSelectedColor;
    public Sprite ui_circleBase;

    /// <summary>
    /// Seven separate bools rather than one value, so their declarations allow any mix of them to
    /// be true at once; currentWeatherType further down is a distinct field that nothing here keeps
    /// in step with them.
    /// </summary>
    [Header("Weather variables")]
    public bool sunny;
    public bool rainy;
    public bool cloudy;
    public bool foggy;
    public bool thunder;
    public bool lightFog;
    public bool denseFog;

    /// <summary>
    /// weatherChangeCheckTimeInSeconds is private and serialized, so it is set per scene, while
    /// weatherChangeTimer is public for other classes to read.
    /// </summary>
    [SerializeField] float weatherChangeCheckTimeInSeconds;
    [ReadOnly] public float weatherChangeTimer;
    public GameObject RainParticles;

    [ReadOnly] public WeatherType currentWeatherType;
    /// <summary>
    /// HideInInspector combined with SerializeField keeps these floats saved with the scene but out
    /// of the Inspector, so their stored values can't be edited there.
    /// </summary>
    [HideInInspector][SerializeField] float thunderSoundTime;
    [HideInInspector][SerializeField] float thunderTimer;

    [HideInInspector][SerializeField] float rainWaterTime;
    [HideInInspector][SerializeField] float rainWetTimer;
    /// <summary>
    /// Light2D belongs to the Universal Render Pipeline's 2D renderer, which the
    /// UnityEngine.Rendering.Universal import brings in.
    /// </summary>
    public Light2D rainLightOverride;
    /// <summary>
    /// These rain floats are private and unserialized, so every run starts them at 0.
    /// </summary>
    float currentRainIntensity;
    float targetRainIntensity;
    float rainIntensityTimer;

    /// <summary>
    /// Like the rain values, the fog current and target floats start at 0 on every run.
    /// </summary>
    float currentFogIntensity;
    float targetFogIntensity;

    /// <summary>
    /// Space adds a 25-pixel gap above the Camera Controls header in the Inspector.
    /// </summary>
    [Space(25), Header("Camera Controls")]
    public float cameraMoveSpeed;
    public Transform cameraTransform;
    /// <summary>
    /// Both clamp values are Vector2s from the Inspector; left unset, each is (0,0).
    /// </summary>
    public Vector2 cameraClampX;
    public Vector2 cameraClampY;
    [ReadOnly] public bool isFading;
    [ReadOnly] public bool isFollowing;
    [ReadOnly] public bool runningFadeCR;
    [ReadOnly] public float currentFade;
    [ReadOnly] public float desiredFade;
    public Transform cameraFollowOb;
    Transform previousCameraFollowOb;
    public CanvasGroup fadeOutGroup;
    /// <summary>
    /// Unity does not serialize readonly fields, so fadeOutSpeed is always 1 regardless of scene
    /// data. fadeSpeed also starts at 1 but is a plain field that code may reassign.
    /// </summary>
    readonly float fadeOutSpeed = 1f;
    float fadeSpeed = 1;

    [Header("Other Stuff"), Space(25)]
    bool earlyPopupClosed;
    /// <summary>
    /// popupReleaseClickCheck, like earlyPopupClosed above it, is private and unserialized and
    /// starts false on each run.
    /// </summary>
    bool popupReleaseClickCheck;
    public RectTransform earlyPopupRect;

    public GameObject buildModeOverlayOutline;
    public GameObject buildModeGrid;
    [ReadOnly] public bool buildMode;
    [ReadOnly] public bool destructionMode;
    /// <summary>
    /// Private runtime copy that starts false; nothing in its declaration ties it to
    /// destructionMode.
    /// </summary>
    bool previousDestructionMode;

    [SerializeField] GameObject destructionOutline;
    [SerializeField] GameObject destructionSelectUI;
    /// <summary>
    /// All three are unserialized, so selectedBuilding and selectedTile begin null and
    /// selectedTilePos begins at (0,0,0), a position that alone can't signal that nothing is
    /// selected.
    /// </summary>
    BuildingRef selectedBuilding;
    TileBase selectedTile;
    Vector3Int selectedTilePos;

    public bool overrideUnlockShop;
    bool swapOverrideShop;
    bool currentShopOverride;
    /// <summary>
    /// A plain public int whose declaration sets no range, so any class can write any value to it,
    /// negative included.
    /// </summary>
    public int _gold;

    public int amountOfItemsToSell;
    [SerializeField] TMP_Text amountToSellText;
    /// <summary>
    /// Public List fields are serialized, so Unity supplies an empty list when the scene stores no
    /// buttons rather than leaving it null.
    /// </summary>
    public List<Button> sellValueButtons;

    public int amountOfItemsToBuy;
    [SerializeField] TMP_Text amountToBuyText;
    public List<Button> buyValueButtons;

    public bool ignoreGoldSoundBecauseDrone;
    /// <summary>
    /// Private, unserialized and false at the start of each run.
    /// </summary>
    bool goldSpend;
    [SerializeField] TMP_Text goldText;

    /// <summary>
    /// Twenty Tilemap references follow, from pergolaTilemap through markedPlantTilemap; any left
    /// unassigned in the Inspector read as null.
    /// </summary>
    [Space(25)]
    public Tilemap pergolaTilemap;
    public Tilemap overlayTilemap;
    public Tilemap farmTilemap;
    public Tilemap flooringTilemap;
    public Tilemap buildingTilemap;
    public Tilemap debugTilemap;
    public Tilemap fertilizerTilemap;
    public Tilemap mainMenuTilemap;
    public Tilemap underwaterTilemap;
    public Tilemap deepwaterTilemap;
    public Tilemap waterTilemap;
    public Tilemap waterFieldTilemap;
    public Tilemap mainMenuWaterTilemap;
    public Tilemap riverTilemap;
    public Tilemap riverWaterTilemap;
    public Tilemap pastureMarkerTilemap;
    public Tilemap decorationMarkerTilemap;
    public Tilemap undergroundTilemap;
    public Tilemap multiSelectedProductionBuildingTilemap;
    public Tilemap markedPlantTilemap;


    /// <summary>
    /// HideInInspector hides the list, but it stays public and serialized, so any contents saved
    /// with the scene come back when it loads.
    /// </summary>
    [HideInInspector] public List<FarmTileData> menuTreeData;
    [ReadOnly] public Vector3 treeMenuCenter;


    [Space(25)]
    bool checkedPurchasable;
    /// <summary>
    /// overPurchasable and checkedPurchasable are private runtime flags that start false.
    /// </summary>
    bool overPurchasable;

    public int purchasedTileAmount;

    /// <summary>
    /// plantsInForest, tran_plantsInForest and pos_plantsInForest are declared side by side with
    /// holder, Transform and Vector3 elements, but nothing in their declarations keeps their
    /// lengths or order in step.
    /// </summary>
    public List<PlantData> forestPlants;
    [HideInInspector] public List<PlantDataHolder> plantsInForest;
    [HideInInspector] public List<Transform> tran_plantsInForest;
    [HideInInspector] public List<Vector3> pos_plantsInForest;

    /// <summary>
    /// Unity does not serialize multi-dimensional arrays, so although tileData is public it is null
    /// until code allocates it, and its two bounds are fixed once it is allocated.
    /// </summary>
    [HideInInspector] public FarmTileData[,] tileData;
    /// <summary>
    /// riverData is public and hidden, so it is serialized and comes back with any contents saved
    /// in the scene.
    /// </summary>
    [HideInInspector] public List<FarmTileData> riverData;

    public List<LittleGuy> littleGuys;
    [ReadOnly] public List<LittleGuy> baseGuys;
    public List<CarryItem> itemsToCarry;
    public List<GameObject> allBuildings;
    public List<GameObject> markets;


    public GameObject highlighterObject;
    /// <summary>
    /// Private SpriteRenderer with no serialization, null until assigned at runtime.
    /// </summary>
    SpriteRenderer highlightRender;

    public InventoryItem plantToPlant;
    /// <summary>
    /// ReadOnlyAttribute is the same attribute that is written as [ReadOnly] elsewhere, because C#
    /// accepts an attribute name with or without the Attribute suffix.
    /// </summary>
    [ReadOnlyAttribute][SerializeField] int plantToPlant_CurrentInUseAmount;
    public BuildingData buildingToPlace;
    public InventoryItem buildingLinkedToInventorySlot;

    /// <summary>
    /// Private flag that starts false on each run.
    /// </summary>
    bool plantNullChecked;

    /// <summary>
    /// Space adds 20 pixels above xLeft; the four edge floats have no defaults, and nothing in
    /// their declarations keeps left below right or bottom below top.
    /// </summary>
    [Space(20)]
    public float xLeft;
    public float xRight;
    public float yBottom;
    public float yTop;

    [ReadOnly] public Vector3 mousePos;
    [ReadOnly] public Vector3 previousMousePos;
    [ReadOnly] public Vector3 mouse_SCRPos;
    [ReadOnly] public Vector3 mouse_PrevSCRPos;
    /// <summary>
    /// mouseMoved and mouseDelta are public and so serialized, but they carry no inline values;
    /// mouseDelta starts at (0,0,0).
    /// </summary>
    [ReadOnly] public bool mouseMoved;
    [ReadOnly] public Vector3 mouseDelta;
    [ReadOnly] public float baseCursorSize;
    [ReadOnly] public bool mouseOverUI;
    [ReadOnly] public bool mouseOverLanguageUI;
    [ReadOnly] public bool mouseOverTransparentUI;
    [ReadOnly] public bool mouseOverPersonCreateUI;
    [ReadOnly] public GameObject inWorldHoveredUI;
    /// <summary>
    /// mouseSpring is private and unserialized, so it holds its type's default until assigned.
    /// </summary>
    SpringValue mouseSpring;

    /// <summary>
    /// Both hover positions start at (0,0), so a real hover over that cell matches the initial
    /// value.
    /// </summary>
    [ReadOnly] public Vector2Int currentHover;
    [ReadOnly] public Vector2Int lastHoveredTile;
    [ReadOnly] public FarmTileData hoveredData;
    [ReadOnly] public bool building;
    [ReadOnly] public bool placable;
    [ReadOnly] public bool overOwnedLand;

    /// <summary>
    /// Target-typed new creates the list when the component is constructed; since it is private and
    /// unserialized, it starts empty on every run and never takes scene data.
    /// </summary>
    List<SpriteRenderer> highlightPieces = new();

    [ReadOnly] public float currentHighFade;
    [ReadOnly] public float targetHighFade;
    [ReadOnly] public float currentHighScale;
    [ReadOnly] public float targetHighScale;
    [ReadOnly] public float highScaleWaitTime;
    [ReadOnly] public float highScaleTimer;
    [ReadOnly] public Vector2 currentHighlightPos;
    [ReadOnly] public Vector2 targetHighlightPos;
    [ReadOnly] public float currentHeldPlacableScale;
    [ReadOnly] public float targetHeldPlacableScale;

    /// <summary>
    /// A static field is shared across all Manager instances, isn't saved with the scene, and
    /// starts null until code assigns it.
    /// </summary>
    public static Manager instance;

    /// <summary>
    /// Tile assets from the Inspector; an unassigned TileBase reads as null.
    /// </summary>
    public TileBase farm_Empty;
    public TileBase farm_Unwatered;
    public TileBase farm_Watered;

    public TileBase forestTile;
    public TileBase pondTile;
    public TileBase waterFieldTile;

    public TileBase highlightTile;
    public TileBase bridgeTile;

    /// <summary>
    /// Space adds a 25-pixel gap above pastures in the Inspector.
    /// </summary>
    [Space(25)]

    public List<Pasture> pastures;

    /// <summary>
    /// Public and serialized, so the scene can hold a starting inventory list.
    /// </summary>
    public List<InventoryItem> inventory;

    /// <summary>
    /// readonly and unserialized, so baseSlideSpeed is always 14. slideSpeed has no initializer and
    /// starts at 0.
    /// </summary>
    readonly float baseSlideSpeed = 14f;
    float slideSpeed;

    public GameObject buttonListObject;
    public RectTransform tabHolderObject;

    public RectTransform resizeUIMainHolder;
    public List<RectTransform> allUiElementsToCheckForBottomBarOverlap;

    public float scrollSpeed;

    public float zoomSpeed;

    public BuildingData marketRef;

    public GameObject speedButton;

    public Image inventoryButton;
    public RectTransform inventoryMain;

    public RectTransform inventoryScrollable;
    public GameObject inventoryEmptyText;

    public Scrollbar inventoryScrollSet;
    /// <summary>
    /// inventoryScrollbar is public and therefore serialized, even though the Inspector scrollbar
    /// input is inventoryScrollSet.
    /// </summary>
    [ReadOnly]public MenuScrollbar inventoryScrollbar;

    public Image littleGuyButton;
    public RectTransform littleGuyMenuMain;
    public RectTransform littleGuyMenuScrollable;
    public Scrollbar littleGuyMenuScrollSet;
    [ReadOnly]public MenuScrollbar littleGuyMenuScrollbar;

    public Image shopButton;
    public RectTransform shopMenuMain;
    public RectTransform shopMenuScrollable;

    public Scrollbar shopMenuScrollSet;
    [ReadOnly]public MenuScrollbar shopMenuScrollbar;

    public Image animalButton;
    public RectTransform animalMenuMain;

    public RectTransform animalMenuScrollable;
    public Scrollbar animalMenuScrollSet;
    [ReadOnly] public MenuScrollbar animalMenuScrollbar;
    /// <summary>
    /// TMP_InputField is TextMeshPro's text entry component, from the TMPro import.
    /// </summary>
    public TMP_InputField animalNameMenuField;

    public GameObject prefabItemSlotDisplay;
    public GameObject prefabLittleGuySlotObject;
    public GameObject prefabShopSlotObject;
    public GameObject prefabAnimalSlotObject;

    public Scrollbar recipeMenuScrollSet;
    [ReadOnlyAttribute] public MenuScrollbar recipeMenuScrollbar;
    public RectTransform recipeMenuScrollable;

    /// <summary>
    /// Five public bools that each start false; their declarations allow several to be true
    /// together.
    /// </summary>
    public bool sideBarOpen;
    public bool openInventory;
    public bool openLittleGuyMenu;
    public bool openShopMenu;
    public bool openAnimalMenu;
    public bool scrollHappened;

    /// <summary>
    /// These four shop lists and the weed list are serialized, so their contents come from the
    /// scene.
    /// </summary>
    public List<PlantData> allPossibleWeeds;
    public List<BuildingData> availableBuildingsForShop;
    public List<Item> availableItemsForShop;
    public List<BuildingData> allBuildingsForShop;
    public List<Item> allItemsForShop;

    /// <summary>
    /// allUnlockedItems is hidden but still serialized.
    /// </summary>
    [HideInInspector] public List<Item> allUnlockedItems;
    /// <summary>
    /// Unity does not serialize Dictionary fields, so this public one always starts as the empty
    /// dictionary from its initializer, and nothing in its declaration keeps it matched to
    /// allUnlockedItems.
    /// </summary>
    public Dictionary<Item, bool> allUnlockedItemDict = new();
    [SerializeField] List<GameObject> shopObsWithNotification;
    bool notificationChange;
    [SerializeField] RectTransform notificationParent;
    [SerializeField] TMP_Text notificationText;
    [SerializeField] List<Transform> cooroutines;
    [SerializeField] List<Coroutine> routines;
    [SerializeField] List<Transform> scaleBounceRoutines;

    public List<Sprite> focusButtonLabels;
    public Sprite[] focusButtonCheckBoxes;

    /// <summary>
    /// Nine ParticleSystem references assigned in the Inspector; any left empty read as null.
    /// </summary>
    public ParticleSystem particle_HarvestDust;
    public ParticleSystem particle_PollenDrop;
    public ParticleSystem particle_AnimalGrowUp;
    public ParticleSystem particle_FootDust;
    public ParticleSystem particle_FootWaterSplash;
    public ParticleSystem particle_Firefly;
    public ParticleSystem particle_GoldSpend;
    public ParticleSystem particle_PlantBoost;
    public ParticleSystem particle_Beehive;

    /// <summary>
    /// allPlants, tran_allPlants and pos_allPlants have holder, Transform and Vector3 element
    /// types, and their declarations don't keep the three lists the same length.
    /// </summary>
    public List<PlantDataHolder> allPlants;
    [HideInInspector] public List<Transform> tran_allPlants;
    [HideInInspector] public List<Vector3> pos_allPlants;
    /// <summary>
    /// public readonly lets other classes add to or clear these lists but not replace them, and
    /// because Unity skips readonly fields they always begin empty.
    /// </summary>
    public readonly List<GameObject> shopSlots = new();
    public readonly List<SlotCheck> shopItems = new();

    bool buildingPlaced;

    /// <summary>
    /// AstarPath is the Pathfinding library's scene component; this field is unserialized, so it is
    /// null until code finds or assigns it.
    /// </summary>
    AstarPath aStarController;

    /// <summary>
    /// Both are public with HideInInspector, so they are serialized but not shown.
    /// </summary>
    [HideInInspector] public MenuScrollbar activeScroll;
    [HideInInspector] public RectTransform activeMenu;

    [SerializeField] GameObject prefabHighlightObject;
    [SerializeField] Transform worldSpaceCanvas;
    /// <summary>
    /// The readonly list reference can't be swapped, though its contents can change; it starts
    /// empty each run.
    /// </summary>
    readonly List<HighlightObject> highlightObjects = new();

    bool guysHighlighted;

    public AnimalHome hoveredHome;
    public Animal heldAnimal;
    bool holdingMouse;

    /// <summary>
    /// bugTimer starts at 0. The readonly values 3, 1 and 0.75 below are unserialized, so only an
    /// edit to the code changes them.
    /// </summary>
    float bugTimer;
    readonly int baseSpaceBetweenBugTiles = 3;
    readonly int spaceBetweenBugTiles = 1;
    readonly float bugRate = 0.75f;
    [SerializeField] GameObject prefabBugFood;
    [HideInInspector] public List<AnimalBug> spawnedBugs;
    /// <summary>
    /// This list is private and lacks SerializeField, so unlike spawnedBugs above it is not
    /// serialized and stays null until assigned.
    /// </summary>
    [HideInInspector] List<GameObject> allBugs;

    public Transform progressDataMenu;
    public ProgressRefHolder progressRefHolder;
    [Obsolete]public List<ProgressLevelData> allProgressDatas;
    public List<ProgressLevelData> allProgressDatasNew;
    [Obsolete] int currentProgressLevel;

    /// <summary>
    /// A list of strings serialized with the scene; List allows duplicate entries, so the same
    /// string can appear more than once.
    /// </summary>
    public List<string> progressDatasFinished;

    public Transform progressRewardSpawnOb;

    /// <summary>
    /// Holding the Coroutine handle allows StopCoroutine to end that specific run; the field starts
    /// null.
    /// </summary>
    Coroutine progressRoutine;

    public Transform emptyItem;

    public Material reflectionMat;
    public Sprite reflectionMask;

    /// <summary>
    /// readonly and unserialized, so the value is always 0.5. butterflyTimer and
    /// spawnedButterflyAmount start at 0.
    /// </summary>
    readonly float butterflySpawnRate = 0.5f;
    float butterflyTimer;
    int spawnedButterflyAmount;

    public GameObject prefabButterfly;
    public List<GameObject> spawnedButterflies;
    /// <summary>
    /// Both bounds are public and hidden, so they are serialized but have no Inspector field.
    /// </summary>
    [HideInInspector] public Vector2 farmAreaXBounds;
    [HideInInspector] public Vector2 farmAreaYBounds;
    [SerializeField] TMP_Text sortingLayerText;
    [SerializeField] Image sortingButtonRef;
    [SerializeField] GameObject sortingChangeButtons;
    [SerializeField] Button sortingButtonUp;
    [SerializeField] Button sortingButtonDown;
    /// <summary>
    /// The array's length is set in the scene, and any index into it must stay below that length.
    /// </summary>
    [SerializeField] Sprite[] sortingVisibility;

    /// <summary>
    /// dp_timer starts at 0, and dp_set is public, hidden and serialized.
    /// </summary>
    float dp_timer;
    [HideInInspector] public bool dp_set;
    public bool dp_descriptionPopupActive;
    public GameObject dp_targettedObj;
    public string dp_currentDescription;
    public RectTransform dp_expansionBox;
    public RectTransform dp_positionBox;
    public TMP_Text dp_TextBox;
    public Vector3 dp_InWorldPos;
    /// <summary>
    /// The four dp_force flags are independent bools, so their declarations allow opposite sides
    /// such as left and right to be set together.
    /// </summary>
    [ReadOnly] public bool dp_forceLeft;
    [ReadOnly] public bool dp_forceRight;
    [ReadOnly] public bool dp_forceTop;
    [ReadOnly] public bool dp_forceBottom;

    public CanvasGroup dp_CanvasGroup;

    /// <summary>
    /// All the cs_ fields that aren't public are private runtime state: the bools start false, the
    /// floats start at 0, and cs_stringText starts null.
    /// </summary>
    bool cs_spriteChanged;
    bool cs_StartPopupTime;
    float cs_popupWaitTimer;
    float cs_Timer;
    float cs_SineTime;
    bool cs_Empty;
    string cs_stringText;
    public Transform cs_HolderOb;
    public Sprite cs_EmptyDisplaySprite;
    public Image cs_displayBox;
    public Image cs_EButton;
    public Image cs_QButton;
    /// <summary>
    /// cs_EHover and cs_QHover are unserialized, so they are null until assigned, unlike the public
    /// cs_DisplayHover below.
    /// </summary>
    ButtonHover cs_EHover;
    ButtonHover cs_QHover;
    public ButtonHover cs_DisplayHover;
    public RectTransform cs_displayHolder;
    bool cs_EPressed;
    bool cs_QPressed;

    bool adjustingSellNBuyValues;
    bool menuOpen;
    bool seedRanOut;

    bool cursorHeldSprWasHidden;

    [SerializeField] RectTransform mainCanvasTransform;
    [ReadOnly] public float currentZoom;

    public RectTransform multiBuyMenu;
    public RectTransform multiBuyCrossout;
    public RectTransform multi_buyButtonsMenu;
    /// <summary>
    /// multiBuyDockedPos starts at 0 on every run because it is private and unserialized.
    /// </summary>
    float multiBuyDockedPos;

    /// <summary>
    /// Private SpringValue fields without serialization hold their type's default until set.
    /// </summary>
    SpringValue multiBuySpring;
    SpringValue multiButtonsSpring;

    /// <summary>
    /// multi_HoverTimer is private and starts at 0 on each run.
    /// </summary>
    float multi_HoverTimer;
    public bool multi_HoveredShopObject;
    public bool multi_HoveringShop;
    public ShopSlotRefHolder multi_HoverRef;

    public TMP_Text multi_totalCostText;
    public float multi_buildingDelay;
    public bool multi_bottomAlreadySliding;

    /// <summary>
    /// Space adds 30 pixels before the header. Eighteen BuildingData references follow, with
    /// beehives and sprinklers each in three variants suffixed _0 to _2; any left unassigned read
    /// as null.
    /// </summary>
    [Space(30), Header("Building Datas")]
    public BuildingData storage;
    public BuildingData personCreator;
    public BuildingData compostHeap;
    public BuildingData feedingSpot;
    public BuildingData juiceBarrel;
    public BuildingData cookingPot;
    public BuildingData oven;
    public BuildingData windmill;
    public BuildingData usefulBarrel;
    public BuildingData fermentationRock;
    public BuildingData beehive_0;
    public BuildingData beehive_1;
    public BuildingData beehive_2;
    public BuildingData sprinkler_0;
    public BuildingData sprinkler_1;
    public BuildingData sprinkler_2;
    public BuildingData autoSeeder;
    public BuildingData fishTrap;

    /// <summary>
    /// The requested items and particle lists are public and serialized, so Unity gives empty lists
    /// when the scene holds none.
    /// </summary>
    public List<RequestedItem> itemsRequested;
    public GameObject prefab_Particle;
    public List<Particle> particlesToMove;

    /// <summary>
    /// started is private and resets to false each run, while mainLoaded is public and serialized.
    /// </summary>
    bool started;
    public bool mainLoaded;

    /// <summary>
    /// saveSeedIndex and buildEnableHoldTime are private and start at 0.
    /// </summary>
    int saveSeedIndex;
    float buildEnableHoldTime;
    public GameObject buildMoveUI_Ob;
    Image buildMoveUI_Image;
    [ReadOnly] public Transform buildMoveUI_Transform;
    [ReadOnly][SerializeField] Button buildMoveUI_Button;
    [ReadOnly] public BuildingRef buildMoveUI_Target;
    [ReadOnly][SerializeField] Vector3 buildMove_SnapbackPos;
    [ReadOnly] public bool buildMove_IsMoving;
    /// <summary>
    /// buildMove_OriginalData is private but serialized, so it is shown in the Inspector.
    /// </summary>
    [ReadOnly][SerializeField] FarmTileData buildMove_OriginalData;

    [ReadOnly] public List<BuildingData> shopBuildingsInteractedWith;
    [ReadOnly] public List<Item> shopItemsInteractedWith;
    [ReadOnly] public List<CosmeticData> shopCosmeticsInteractedWith;

    /// <summary>
    /// Space adds 40 pixels before the Settings Stuff header.
    /// </summary>
    [Space(40),Header("Settings Stuff")]
    [ReadOnly] public Vector2 anchorPos;
    [ReadOnly] public bool pauseMenuActive;
    [ReadOnly] public bool otherMenuActive;
    [ReadOnly] public bool creaturePopupActive;
    [ReadOnly] public bool saveResetConfirmMenuActive;
    [ReadOnly] public bool settingsMenuActive;
    [ReadOnly] public bool controlsMenuActive;
    [ReadOnly] public bool exitMenuActive;
    [ReadOnly] public bool journalMenuActive;
    [ReadOnly] public bool recipeMenuActive;
    [ReadOnly] public bool saveSlotsMenuActive;
    [ReadOnly] public bool deleteSavesMenuActive;
    [ReadOnly] public bool animalNameMenuActive;
    [ReadOnly] public bool creditsMenuActive;
    [ReadOnly] public bool windowedMode;
    [ReadOnly] public bool currentlyAlteringResolution;
    [ReadOnly] public float windowHeightPercent;
    [ReadOnly] public float windowWidthPercent;
    public Slider windowWidthSlider;
    public Slider windowHeightSlider;
    /// <summary>
    /// currentRes and windowPos are Vector2Int values that start at (0,0).
    /// </summary>
    [ReadOnly] public Vector2Int currentRes;
    [ReadOnly] public Vector2Int windowPos;
    /// <summary>
    /// anchorIndex is public but hidden, so it is serialized without an Inspector field.
    /// </summary>
    [HideInInspector] public int anchorIndex;
    public Button stripButton;
    TMP_Text stripButtonText;
    [ReadOnly] public StripType currentStripType;

    public RectTransform saveResetConfirmMenuMain;
    public RectTransform otherMenuMain;
    public RectTransform controlsMenuMain;
    public RectTransform settingsMenuMain;
    public RectTransform pauseMenuMain;
    public RectTransform exitMenuMain;
    public RectTransform journalMenuMain;
    public RectTransform recipeMenuMain;
    public RectTransform saveSlotsMenuMain;
    public RectTransform deleteSavesMenuMain;
    public RectTransform animalNameMenuMain;
    public RectTransform creditsMenuMain;
    public TMP_Text fullscreenWindowedButton;
    /// <summary>
    /// AudioMixer comes from UnityEngine.Audio; this public reference is assigned in the Inspector.
    /// </summary>
    public AudioMixer audioMixer;

    public CanvasGroup canvas_MainScreenMenu;
    public CanvasGroup canvas_PauseMenu;
    public CanvasGroup canvas_OtherMenu;
    public CanvasGroup canvas_MainMenu;
    public CanvasGroup canvas_SaveSlotsMenu;
    /// <summary>
    /// Keyed by the RectTransform itself, so each rect holds at most one MenuMover entry at a time.
    /// As a Dictionary it isn't serialized and always starts empty.
    /// </summary>
    public Dictionary<RectTransform, MenuMover> currentlyMoving = new();
    public RectTransform mainMenu;

    [ReadOnly] public bool continueCheckWindowPos;
    /// <summary>
    /// Both window-check timers are private floats that start at 0 on each run.
    /// </summary>
    float currentCheckWindowTimer;
    float totalCheckWindowTimer;

    bool destructionEnabledSorting;

    bool popup_sortChanged;
    bool popup_forceSortingDisplay;

    [SerializeField] Sprite[] sb_lockButtonSprites;
    [SerializeField] Image sb_lockButton;
    /// <summary>
    /// sb_locked is private, serialized and marked ReadOnly.
    /// </summary>
    [ReadOnly][SerializeField] bool sb_locked;

    /// <summary>
    /// mm_ForceSlideSidebar and mm_ForceSlideWaitingForConfirm are private runtime flags that start
    /// false.
    /// </summary>
    bool mm_ForceSlideSidebar;
    bool mm_ForceSlideWaitingForConfirm;
    [ReadOnly] public bool mm_SlideIn;
    [ReadOnly][SerializeField] bool mm_SelectedSeedFadeOverride;
    [ReadOnly][SerializeField] float mm_fadeTimer;
    [ReadOnly][SerializeField] float mm_slideTimer;

    public RectTransform lockButton;
    public RectTransform visibilityButton;
    /// <summary>
    /// Both origins are Vector2 values that start at (0,0) unless the scene stores others.
    /// </summary>
    [ReadOnly] public Vector2 lockButtonOrigin;
    [ReadOnly] public Vector2 visibilityButtonOrigin;

    public RectTransform mm_Main;
    [SerializeField] RectTransform mm_FullGroupToMove;
    [SerializeField] RectTransform mm_ToolSection;

    [SerializeField] CanvasGroup mm_SelectedSeedGroup;
    [SerializeField] CanvasGroup mm_Background;
    [SerializeField] CanvasGroup mm_QEFade;
    [SerializeField] TMP_Text mm_countOrCostText;
    [SerializeField] TMP_Text mm_countOrCostTextShadow;
    [ReadOnly] public bool wasAbovePersonCreatorUI;

    public SpriteRenderer alteredPlant;

    [ReadOnly] public GuyType lgh_currentSortGuyType;
    [SerializeField] TMP_Text lgh_guyAmountText;
    [SerializeField] RectTransform lgh_tabBar;
    [SerializeField] GameObject lgh_tabWithin;
    [SerializeField] Image lgh_guyfocusCarry;
    [SerializeField] Image lgh_guyfocusHarvest;
    [SerializeField] Image lgh_guyfocusPlant;
    [SerializeField] Image lgh_guyfocusWater;
    [SerializeField] Image lgh_guyEnableFishing;
    /// <summary>
    /// The tab list and the slot lists below are public, so the scene supplies their contents.
    /// </summary>
    public List<LittleGuyTab> lgh_guyTabs;

    [HideInInspector] public List<LittleGuySlots> littleGuySlots;
    public List<AnimalSlots> animalSlots;
    public Color selectedTabColor;
    public Color unselectedTabColor;
    /// <summary>
    /// Five private serialized bools that are independent of each other, so any combination can be
    /// stored.
    /// </summary>
    [ReadOnly][SerializeField] bool lgh_focusCarry;
    [ReadOnly][SerializeField] bool lgh_focusHarvest;
    [ReadOnly][SerializeField] bool lgh_focusPlant;
    [ReadOnly][SerializeField] bool lgh_focusWater;
    [ReadOnly][SerializeField] bool lgh_enableFishing;

    /// <summary>
    /// cursor is private and unserialized, so it stays null until assigned.
    /// </summary>
    CursorHandler cursor;

    [SerializeField] CanvasGroup middleMenuFade;
    [SerializeField] RectTransform controlsRect;
    [SerializeField] float controlsScrollMax;
    [SerializeField] MenuScrollbar controlScroll;
    public GameObject organicsItem;
    public GameObject harvestMarkPrefab;
    bool currencyTooLowCheck;
    bool middleMousePosCheck;
    bool mm_isOverSideBar;

    public RectTransform scalableRect;
    public Slider Settings_UiScale;

    public RectTransform mainCanvasRect;

    public Transform mainCursorCanvas;
    [HideInInspector] public bool windSystemSet;
    [ReadOnly] public WindSystem windSystem;
    /// <summary>
    /// Static like instance, so a single AudioManager reference is shared by all Managers, isn't
    /// saved with the scene, and starts null.
    /// </summary>
    public static AudioManager audioManager;

    public bool ap_buySeedsAltered;

    public GameObject goldHeader_Obj;
    public TMP_Text goldHeader_Text;

    bool sideBarSliding;

    public GameObject inventoryHeader_Obj;
    [ReadOnly] public int inventoryTabSelected;
    public bool forcedEmptyText;

    public List<Transform> inventoryTabs;

    /// <summary>
    /// currentMonitor starts at 0.
    /// </summary>
    [ReadOnly] public int currentMonitor;
    public TMP_Text displayText;
    bool changedDisplay;
    /// <summary>
    /// DisplayInfo is Unity's description of one monitor, including its name, size and work area,
    /// the type returned by Screen.GetDisplayLayout.
    /// </summary>
    [ReadOnly] public List<DisplayInfo> m_Displays;
    /// <summary>
    /// m_MoveWindowInProgress is a private flag that starts false.
    /// </summary>
    bool m_MoveWindowInProgress;
    [ReadOnly] public bool panCameraWithEdge;
    public Image panCameraImage;
    public GameObject shopHeader_Obj;
    [ReadOnly] public int shopTabSelected;
    public List<Transform> shopTabs;
    public List<ShopTabNotifs> shopTabNotifs;
    public Image cs_displayBoxDuplicate;
    public ButtonHover cs_DisplayHoverDuplicate;
    public RectTransform cs_displayHolderDuplicate;

    [SerializeField] TMP_Text mm_countOrCostTextDuplicate;

    /// <summary>
    /// brain_Timer is private and starts at 0 each run.
    /// </summary>
    float brain_Timer;

    LanguageHandler language;

    /// <summary>
    /// The three layer key strings have no initializer, so each is null until assigned.
    /// </summary>
    string layerKey2;
    string layerKey1;
    string layerKey0;

    /// <summary>
    /// The held-guy fields are private and unserialized: the bools start false, guyHoldTime starts
    /// at 0, and the object references start null.
    /// </summary>
    bool guySelected;
    LittleGuy currentGuy;
    float guyHoldTime;
    bool guyIsHeld;
    GameObject guyHolder;
    GameObject shadowHolder;
    LineRenderer guyRend;
    GameObject circleTip;

    [ReadOnly] public bool hasInteractedWithFarmNameUI;
    [ReadOnly] public bool hoveringFarmNameUI;
    public RectTransform farmNameUIMenu;
    public TMP_InputField farmNameChanger;
    /// <summary>
    /// farmNameTimer is public but hidden, so it is serialized without an Inspector field.
    /// </summary>
    [HideInInspector] public float farmNameTimer;


    [ReadOnly] public bool hasShownEarlyDemoPopup;

    [ReadOnly] public int currentGuysInProduction;

    // Delivery Men

    public GameObject prefabDeliveryMan;

    /// <summary>
    /// Created empty in its initializer; being private and unserialized, it never takes scene data.
    /// </summary>
    List<AnimalData> unlockedAnimals = new List<AnimalData>();

    [ReadOnly] public bool alreadyInteractedWithEgg;
    public GameObject eggPopup;

    public List<Image> audioMuteButtons;

    [ReadOnly] public bool muteMasterOnUnfocus;
    [ReadOnly] public bool muteMusicOnUnfocus;
    [ReadOnly] public bool muteSFXOnUnfocus;
    [ReadOnly] public bool muteWeatherOnUnfocus;

    /// <summary>
    /// Static fields don't appear in Unity's default Inspector and aren't stored with the scene;
    /// these two live in memory, shared by every Manager, and start false.
    /// </summary>
    [ReadOnly] public static bool interactedWithFellaCreator;
    [ReadOnly] public static bool startedProductionOfFellaCreator;


    // Windowing Updates
    [ReadOnly] public bool windowed;
    public bool forcedTopMost;
    [ReadOnly] public bool fullScreen;
    [ReadOnly] public StripType previousStripType;

    [ReadOnly] public bool mouseOverWindowBorder_Move;
    [ReadOnly] public bool mouseOverWindowBorder_Resize;

    bool forcedMove;
    bool forcedResize;

    /// <summary>
    /// SideGrabbed is a public serialized field; left unset it holds its type's zero value.
    /// </summary>
    public SideGrabbed resizeSideGrabbed;

    /// <summary>
    /// Both border vectors are private Vector2Int values that start at (0,0).
    /// </summary>
    Vector2Int windowBorder_Start;
    Vector2Int windowBorder_Delta;
    
    TransparentWindow transparentWindow;

    public Vector2 multiSCR;

    /// <summary>
    /// CursorLockMode is Unity's enum, and an unset field holds None, its zero value.
    /// </summary>
    CursorLockMode prevLockMode;

    public Image fullscreenCheckBox;
    public Image windowedCheckBox;
    public Image topMostCheckBox;
    public GameObject windowedHolder;
    bool noExcess;
    public GameObject anchorStuffToDisable;
    public RectTransform settingsToMoveUponDisable;
    public RectTransform settingsMoveUnderTopMost;
    public GameObject topMostStuffToDisable;

    // SeedTutorial
    public GameObject SeedTutorial_Popup;
    public Translator SeedTutorial_ShadowText;
    public Translator SeedTutorial_MainText;
    /// <summary>
    /// As with the other static bools, both tutorial parts start false and are not stored with the
    /// scene.
    /// </summary>
    [ReadOnly] public static bool seedTutorialPart1;
    [ReadOnly] public static bool seedTutorialPart2;

    public GameObject prefab_displayWithinSeedPopup;
    public RectTransform seedDisplayParent;
    public RectTransform buildingDisplayParent;

    public Transform seedScrollSection;
    public Transform buildingScrollSection;

    public List<GameObject> seedScrollButtons;
    public List<GameObject> buildingScrollButtons;

    /// <summary>
    /// Both popup lists are created empty on each run and are never serialized.
    /// </summary>
    List<Item> seedsWithinPopup = new();
    List<BuildingData> buildingsWithinPopup = new();

    public TMP_Text fpsText;
    public Image vsyncImage;
    public GameObject fpsSetting;

    public Transform selectedHighlighter;
    [ReadOnly] public bool holdingAnimalOrGuy;

    public RectTransform ap_pointer;
    public RectTransform ap_shadowPointer;

    /// <summary>
    /// Both tutorial flags are static, shared across all Managers and kept out of scene data.
    /// </summary>
    [ReadOnly] public static bool saveRightClickTut;
    public GameObject rightClickTutorialOb;

    [ReadOnly] public static bool saveShowListTut;
    public GameObject showListTutorialOb;

    public GameObject destructionListPrefab;
    public RectTransform destructionListUI;
    public RectTransform destructionListScrollableUI;

    public GameObject destructionListScrollbarOb;
    public Scrollbar destructionListScrollbar;

    public GameObject destructionListBackgroundPrefab;
    public GameObject destructionListRefundSection;
    public GameObject destructionListNoSelectText;
    public GameObject destructionListDestroyAllButton;
    public RectTransform destructionListLayerSelect;
    public List<Image> destructionLayerButtons;

    public bool movingCam;
    /// <summary>
    /// moveCamRoutine is public and hidden, and it starts null.
    /// </summary>
    [HideInInspector] public Coroutine moveCamRoutine;
    [ReadOnly] public bool dl_atHomePos;
    [ReadOnly] public Vector3 dl_snapbackCameraPos;

    #region Grids
    /// <summary>
    /// minX, minY, gridWidth and gridHeight are ints that start at 0, and nothing in their
    /// declarations ties them to tileData's bounds.
    /// </summary>
    [ReadOnly] public int minX;
    [ReadOnly] public int minY;

    [ReadOnly] public int gridWidth;
    [ReadOnly] public int gridHeight;
    #endregion

    #endregion

    #region Brain Variables

    public GameObject menuForestPlantPrefab;
    public bool menuForestSetup;
    bool spawnedMenuButterflies;
    /// <summary>
    /// activeProgressGoal is private and null until assigned.
    /// </summary>
    ProgressLevelData activeProgressGoal;

    RecipeBookHandler recipeBook;

    /// <summary>
    /// As a const, 32 is fixed at build time and can't change at runtime or from the Inspector.
    /// </summary>
    const float gravity = 32f;

    /// <summary>
    /// Twelve typed lists, one per building component type. Being public, they are serialized and
    /// Unity supplies an empty list when the scene has none.
    /// </summary>
    public List<Beehive> allBeehives;
    public List<TreeTapController> allTreetaps;
    public List<FishTrap> allFishtraps;
    public List<CookingPot> allCookingpots;
    public List<JuiceBarrel> allJuicebarrels;
    public List<Oven> allOvens;
    public List<Windmill> allWindmills;
    public List<AutoSeeder> allAutoSeeders;
    public List<PersonCreator> allPersonCreators;
    public List<FermentationRock> allFermentationRocks;
    public List<UsefulBarrel> allUsefulBarrels;
    public List<CompostHeap> allCompostHeaps;
    #endregion

    #region Normalizing Pixel Details //

    // Some Additional Variables for Normalizing to Pixels
    public float min;
    public float max;

    /// <summary>
    /// Both audio frame ints are private and start at 0.
    /// </summary>
    int audioUpdateFrameRate;
    int audioCurrentFrame;
    #endregion

    #region Percent Method 2 //

    /// <summary>
    /// Range turns the Inspector field into a slider from 4 to 64; a value assigned from code is
    /// not clamped by it.
    /// </summary>
    [Range(4, 64)]
    public int gutterPixels;

    /// <summary>
    /// The Inspector slider for gutterPercent runs from 0.005 to 0.05, with the same limit to
    /// Inspector edits only.
    /// </summary>
    [Range(0.005f, 0.05f)]
    public float gutterPercent;

    public bool usePercentInstead;
    #endregion

    #region AI/NatTile Calcs

    bool waitCamMove;

    /// <summary>
    /// An unset LayerMask has value 0, which includes no layers, so a physics query filtered by it
    /// matches nothing until a mask is assigned.
    /// </summary>
    LayerMask mask;

    bool startedMouseDownOnAGuy;

    float clickHoldHarvest;

    public bool sickleTool;
    public bool axeTool;

    #endregion

    /// <summary>
    /// storedHoverOb is private and null at start; the finger flags after it start false, and
    /// fingerInitialDownPos starts at (0,0).
    /// </summary>
    Collider2D storedHoverOb;
    bool fingerWasDownOnABuilding;
    Vector2 fingerInitialDownPos;

    /// <summary>
    /// tick is a private int counter that starts at 0.
    /// </summary>
    int tick;

    bool startedMinigame;

    bool scrollingViaScrollbarTouch;

    public PlantDataHolder prefabSeedRef;
    /// <summary>
    /// nameof gives the plain method name as a constant string, so these two fields follow any
    /// rename of CheckPersonCreatorsMissingItems and SeedPopupTutorial.
    /// </summary>
    string personCheckMissingItems = nameof(CheckPersonCreatorsMissingItems);
    string seedPopupTutorial = nameof(SeedPopupTutorial);

    /// <summary>
    /// Private but serialized, so the scene can store these water tiles.
    /// </summary>
    [SerializeField] List<FarmTileData> waterTiles;

    [SerializeField] List<ShorlineWaterTile> allShorelineWaterTiles;

    /// <summary>
    /// The readonly modifier fixes _availableBuffer's list object, which can only be refilled.
    /// _visitedSet is a HashSet, so adding the same cell twice keeps one entry and a membership
    /// check doesn't scan the whole set.
    /// </summary>
    readonly List<Vector2Int> _availableBuffer = new();
    HashSet<Vector2Int> _visitedSet = new();

    bool changedFarm;
    bool calcedFarmArea;
    bool firstTime;
    bool dirtyFarmBounds;
    bool sameFarmBounds;
    /// <summary>
    /// parametersForTask has no initializer, so it is null until an array is assigned.
    /// </summary>
    object[] parametersForTask;
    List<ItemCarryDistHolder> selectedItems = new();
    List<GameObject> obs = new();
    List<CarryItem> itemCarrys = new();
    /// <summary>
    /// Maps an integer cell coordinate to the carry items stored under it. It starts empty, and a
    /// cell absent from it has no list at all rather than an empty one.
    /// </summary>
    Dictionary<Vector2Int, List<CarryItem>> carryGrid = new();
    /// <summary>
    /// CARRY_CELL_SIZE (5) and MAX_SEARCH_RADIUS (40) are consts, fixed at build time and not
    /// adjustable from the Inspector.
    /// </summary>
    const float CARRY_CELL_SIZE = 5f;
    const int MAX_SEARCH_RADIUS = 40;
    List<CarryItem> _nearbyItemsBuffer = new();
    float lastTimeTilesWereChecked;
    List<Vector2Int> waterList = new();
    /// <summary>
    /// activeFishers and candidates have no initializers and aren't serialized, so both are null
    /// until assigned. candidates pairs each tile with a float named distSqr in a named tuple.
    /// </summary>
    List<Vector2> activeFishers;
    List<(FarmTileData tile, float distSqr)> candidates;

    #region Get Inventory Slot //
    /// <summary>
    /// creatorCheck and isCreator start false, and creator starts null.
    /// </summary>
    bool creatorCheck;
    bool isCreator;
    PersonCreator creator;
    /// <summary>
    /// Each Item key maps to at most one tracker. Reading an absent key through the indexer throws
    /// KeyNotFoundException, while TryGetValue returns false instead.
    /// </summary>
    public Dictionary<Item, InventoryInternalTracker> inventorySlotFinder = new();
    #endregion
    /// <summary>
    /// Five sets of CanvasGroup, CanvasRenderer and Canvas follow, one each for the gold header,
    /// inventory, little-guy, shop and animal panels. All are unserialized and null until assigned.
    /// </summary>
    CanvasGroup goldHeaderGroup;
    CanvasGroup inventoryGroup;
    CanvasGroup littleGuyGroup;
    CanvasGroup shopGroup;
    CanvasGroup animalGroup;
    CanvasRenderer goldHeaderRenderer;
    CanvasRenderer inventoryRenderer;
    CanvasRenderer littleGuyRenderer;
    CanvasRenderer shopRenderer;
    CanvasRenderer animalRenderer;
    Canvas goldHeaderCanvas;
    Canvas inventoryCanvas;
    Canvas littleGuyCanvas;
    Canvas shopCanvas;
    Canvas animalCanvas;

    bool notDoneWithFirstTut;
    bool isCurrentlyTypingFarmName;
    public bool activatedNameInputField;

    /// <summary>
    /// slideInMenu and slideOutMenu take their values from SlideInMenu and SlideOutMenu through
    /// nameof, while menuSlideOut and menuSlideIn have no initializer and start null.
    /// </summary>
    string slideInMenu = nameof(SlideInMenu);
    string slideOutMenu = nameof(SlideOutMenu);
    string menuSlideOut;
    string menuSlideIn;
    bool adjustedProgressGoalMobile;

    RectTransform buttonListRectTransform;
    RectTransform areaPlantButtonRectTransform;

    RectTransform preadjustedLocationKeeper;

    /// <summary>
    /// createdInternalList starts false, and allAdjustablePieces is created empty on each run.
    /// </summary>
    bool createdInternalList;
    List<AdjustableUIPiece> allAdjustablePieces = new();

    FontManager fontManager;

    bool fellasFocusPastRightSide;
    Vector2 pullTabStartPos;
    Vector2 pullTabOpenPos;
    bool pullTabOpen;

    int tabCountLastCheck;

    List<Image> selectedTools = new();
    Image ap_areaPlantButtonImage;

    /// <summary>
    /// A static Rect shared by all Managers; until assigned it is the zero-size rect at the origin.
    /// </summary>
    public static Rect safeArea;

    public float farmNameOffset;
    public float modeNameOffset;
    public float mainInventoryButtonOffsets;
    public float leftSideOffsets;

    bool adjustedButtons;
    bool adjustedTutorials;
    float slideTimer;
    bool cacheSlide;
    float cacheSlidePos;
    [HideInInspector] public float cachedSlidInPos;

    bool resizingTabHovered;
    SpringValue mainRot;
    SpringValue iconRot;
    bool endVibration;

    /// <summary>
    /// Each PlantData key owns a separate list of strings, so a key can exist with an empty list.
    /// </summary>
    Dictionary<PlantData, List<string>> plantNameHolder = new();

    /// <summary>
    /// freeTrunkShadows is a Stack, which hands back the most recently pushed item first;
    /// findTrunkOb is keyed by GameObject, so each object maps to at most one TrunkShadowOb.
    /// </summary>
    List<TrunkShadowOb> trunkShadowList = new();
    Stack<TrunkShadowOb> freeTrunkShadows = new();
    Dictionary<GameObject, TrunkShadowOb> findTrunkOb = new();

    public SpriteRenderer prefabTreeTrunkNShadowOb;
    List<InventoryItem> availableSeeds = new();
    /// <summary>
    /// emptyNum starts at -1, a value no zero-based list index can take.
    /// </summary>
    int emptyNum = -1;
    bool checkAvailable;


    #region Cosmetic Maker Update //
    /// <summary>
    /// An unset CosmeticType holds the enum's zero value, and lastGuyWhoOpenedCosmeticsMenu starts
    /// null.
    /// </summary>
    CosmeticType currentType;
    LittleGuy lastGuyWhoOpenedCosmeticsMenu;

    public bool autoLevelDefault;
    public Image autoLevelDefaultCheckBox;
    public Translator autoLevelDefaultTranslator;
    #endregion

    #region Upgrades //
    /// <summary>
    /// The three routine handles start null, and each one can stop a single run through
    /// StopCoroutine.
    /// </summary>
    RectTransform littleGuySelectedSlot;
    Coroutine littleGuyCheckForMoveCosmeticRoutine;
    Coroutine littleGuyCheckForMoveUpgradeRoutine;
    Coroutine littleGuyButtonCheckRoutine;
    List<RectTransform> littleGuyTabButtonsList = new();
    #endregion

    List<DestructionListItem> destructionList;
    float maxDestructionScrollHeight;
    List<GameObject> destructionBacksList;
    /// <summary>
    /// destructionLayers starts with exactly three entries, all true, so an index of 3 or more
    /// throws ArgumentOutOfRangeException. destructionList and destructionBacksList have no
    /// initializer and start null.
    /// </summary>
    List<bool> destructionLayers = new() { true, true, true };

    bool destroyHovering;

    Journal journal;
    /// <summary>
    /// seedHolders has no initializer and is null until assigned, unlike middleSlotHolders, which
    /// starts empty.
    /// </summary>
    List<SeedSlotClickHolder> seedHolders;
    List<MiddleSlotHolders> middleSlotHolders = new();

    public int saveSeedScroll;
    public int saveBuildingScroll;

    /// <summary>
    /// lerpTime, lerpTimeTarget and lerpTimer are private floats that start at 0.
    /// </summary>
    Transform highlighterSlotTarget;
    float lerpTime;
    float lerpTimeTarget;
    float lerpTimer;

    public bool fishingMiniGameOpen;
    public bool productionBuildingMenuOpen;
    MonoBehaviour productionBuildingOpen;

    Coroutine moveDisplayRoutine;

    bool checkingSaveTimer;
    bool previousSet;
    RectTransform previousRectTransform;
    MenuScrollbar previousMenuScrollbar;
    public bool fishingMenuOpen;
    /// <summary>
    /// vsyncEnable and saveFPSIndex are public but hidden, so both are serialized without Inspector
    /// fields.
    /// </summary>
    [HideInInspector] public bool vsyncEnable;
    public bool savedFPS;
    [HideInInspector] public int saveFPSIndex;

    /// <summary>
    /// Holds nine frame rates from 30 to 500 in ascending order, so any index into it must lie
    /// between 0 and 8.
    /// </summary>
    List<int> fpsAvailable = new List<int>() { 30, 40, 50, 60, 70, 120, 144, 240, 500 };

    /// <summary>
    /// Being nullable, m_PendingDisplayMove can hold no value at all, which is distinct from (0,0).
    /// </summary>
    Vector2Int? m_PendingDisplayMove;
    int m_PendingDisplayTarget;
    Vector2Int m_PendingDisplayPlacement;
    Coroutine movingScreen;

    #region Tutorial Cycles
    /// <summary>
    /// Nine static tutorial flags, all false at start, shared by every Manager and kept out of
    /// scene data.
    /// </summary>
    [ReadOnly] public static bool tutorial_buildMoveDone;
    [ReadOnly] public static bool tutorial_buildDestructionDone;
    [ReadOnly] public static bool tutorial_axeExpandDone;
    [ReadOnly] public static bool tutorial_sickleHarvestDone;
    [ReadOnly] public static bool tutorial_markForHarvestDone;
    [ReadOnly] public static bool tutorial_autoSeederDone;
    [ReadOnly] public static bool tutorial_fishingMinigamePart1Done;
    [ReadOnly] public static bool tutorial_fishingMinigamePart2Done;
    [ReadOnly] public static bool tutorial_waterPlantDone;

    public GameObject tut_BuildMoveOb;
    public GameObject tut_BuildDestructionOb;
    public GameObject tut_AxeExpandOb;
    public GameObject tut_SickleHarvestOb;
    public GameObject tut_MarkForHarvestOb;
    public GameObject tut_AutoSeederOb;
    public GameObject tut_WaterPlantOb;
    public GameObject tut_FishingMinigamePart1Ob;
    public GameObject tut_FishingMinigamePart2Ob;
    #endregion

    #region Auto Level Things
    public Image autoLevelToggleCheckbox;
    public Button autoLevelToggleButton;
    public RectTransform autoLevelToggledCover;

    bool upgradeSettingsOpen;
    public RectTransform autoLevelUpgradeSettingsMenu;
    public RectTransform autoLevelUpgradeSettingsMenuBackground;

    public TMP_Text levelupUpgradeText;
    /// <summary>
    /// levelupUpgradeAddAmount, autoLevel_Speed and autoLevel_Carry are public ints that start at 0
    /// unless the scene sets them.
    /// </summary>
    public int levelupUpgradeAddAmount;
    public int autoLevel_Speed;
    public int autoLevel_Carry;

    public TMP_Text autoLevel_SpeedText;
    public TMP_Text autoLevel_CarryText;


    // AutoSeeder Holder Repurpose
    public MonoBehaviour buildingTypeSelected;
    /// <summary>
    /// buildingTypeSelected and selectProductionBuildings are typed as MonoBehaviour, so they
    /// accept any component, and code must cast to reach a specific building's members.
    /// </summary>
    public List<MonoBehaviour> selectProductionBuildings;

    public GameObject autoseederEditingUI;
    public Button autoSeederXUIButton;

    /// <summary>
    /// seederRef is private and null until assigned.
    /// </summary>
    AutoSeeder seederRef;
    #endregion
    bool adjustedKofi;
    public GameObject clearSelectionButton;

    bool fishingDisabledAtStart;
    float fishingDisableTimer;

    public RectTransform fishingMenuButton;
    public RectTransform taskBrainButton;

    public TileBase markedForHarvestTile;
    RiverDetailManager riverManager;

    #region BRAINS
    /// <summary>
    /// A MethodInfo can only be called through Invoke with an object[] of arguments, while
    /// taskDelegates below stores Func&lt;LittleGuy, bool, bool&gt; values that are called
    /// directly. Both are keyed by PossibleTasks, with at most one entry per value.
    /// </summary>
    Dictionary<PossibleTasks, MethodInfo> LittleGuyTasksDict;


    [SerializeField] List<TaskHolder> taskList;
    [SerializeField] TaskHolder supplyTask;
    [SerializeField] TaskHolder interactTask;
    bool brainDictCreated;

    /// <summary>
    /// Seven of these tile lists are private but serialized, and brain_WaterableTiles is public, so
    /// all eight are saved with the scene.
    /// </summary>
    [SerializeField] List<FarmTileData> brain_DirtTiles;
    [SerializeField] List<FarmTileData> brain_MarkedTiles;
    public List<FarmTileData> brain_WaterableTiles;
    [SerializeField] List<FarmTileData> brain_PlantableTiles;
    [SerializeField] List<FarmTileData> brain_HarvestableTiles;
    [SerializeField] List<FarmTileData> brain_WeedableTiles;
    [SerializeField] List<FarmTileData> brain_PluckableTiles;
    [SerializeField] List<FarmTileData> brain_FishableTiles;
    public List<HarvestableObject> brain_HarvestableObjects;
    public Dictionary<GameObject, HarvestableObject> findHarvestableObject = new();
    [SerializeField] Dictionary<PossibleTasks, TaskHolder> findTask;
    bool unNulledLists;
    /// <summary>
    /// A Type array is the form that overload lookups such as Type.GetMethod take to choose between
    /// parameter lists; the field starts null.
    /// </summary>
    Type[] param;
    /// <summary>
    /// Created empty on each run; being a Dictionary, it is never serialized.
    /// </summary>
    Dictionary<PossibleTasks, Func<LittleGuy, bool, bool>> taskDelegates = new();
    #endregion

    #region Jobs
    /// <summary>
    /// jobFullDic is a public Dictionary with no initializer, and Unity doesn't serialize
    /// Dictionaries, so it is null until code creates it.
    /// </summary>
    public List<TrackingJob> trackedJobs;
    public Dictionary<Vector2Int, List<JobDicEntry>> jobFullDic;
    /// <summary>
    /// A const can't change at runtime or from the Inspector, so any branch on UseNewJobSelection
    /// always takes its false path.
    /// </summary>
    const bool UseNewJobSelection = false;
    #endregion

    /// <summary>
    /// guyTaskAssignCheckFrequency and guyTaskCheckTimer start at 0, and guysToGiveJobs starts
    /// empty.
    /// </summary>
    float guyTaskAssignCheckFrequency;
    float guyTaskCheckTimer;
    List<LittleGuy> guysToGiveJobs = new();

    public Material gridMaterial;
    public Material fadeAroundMouseMaterial;
    public RectTransform shadowBehindDestructNName;
    public TMP_Text buildModeText;
    public TMP_Text destructionModeText;
    bool checkShadowNextFrame;
    public SpriteRenderer hov_highlightRend;
    public Transform hov_highlightPointer;
    Vector2 hov_basePos;
    /// <summary>
    /// hov_basePos starts at (0,0), and hov_sinWaveAdd starts at 0.
    /// </summary>
    float hov_sinWaveAdd;
    public TMP_Text hov_highlightTextRef;
    public Transform hov_highlightTextBox;
    public bool hov_hoveringList;
    public MenuScrollbar hov_destructScrollbar;
    public bool dontCheckSeeders;
    /// <summary>
    /// A serialized list of enum values, which can hold the same PossibleTasks value more than
    /// once.
    /// </summary>
    public List<PossibleTasks> guy_OverworkedDrains;

    public BuildingData watertileRef;
    public BuildingData waterFieldTileRef;

    public RectTransform littleGuyCosmetic_MainMenu;
    public RectTransform littleGuyCosmetic_PopulatedMenu;
    public RectTransform littleGuyCosmetic_PrefabTile;
    public Sprite cosmeticHatSprite_Base;
    public RectTransform cosmeticSelector;
    public RectTransform littleGuyUpgradeMenu;
    public List<CosmeticData> allCosmeticDatas;
    public List<CosmeticUnlock> unlockedCosmeticDatas;
    public GameObject steamManagerOb;

    /// <summary>
    /// Created empty on each run and never serialized.
    /// </summary>
    List<LittleGuy> joblessGuys = new();

    [ReadOnly] public bool placingPergola;
    TileBase pergolaTile;
    public BuildingData pergolaData;

    /// <summary>
    /// Unlike the readonly spawn rates above, flowerPetalSpawnRate can be reassigned at runtime,
    /// though each run still starts it at 0.05.
    /// </summary>
    float flowerPetalSpawnRate = 0.05f;
    [ReadOnly] public float flowerPetalTime;
    float timeSinceLastPetal;
    public Item flowerPetalItem;

    public List<CanvasScaler> canvasesToScale;

    float achievementCheckTimer;


    #region //Seed Stuff

    #region Production Building Controls
    public Transform menuTreeHolder;
    public Transform mainGameTreeHolder;
    public GameObject splashScreenHolder;
    #endregion

    public TileBase decorationMarkerTile;
    public TileBase pastureMarkerTile;
    public LineRenderer subAreaDragMarkingRenderer;
    public GameObject subDragModeChildMenu;

    /// <summary>
    /// The subDrag flags start false, and subDragStart and subDragEnd start at (0,0,0).
    /// </summary>
    bool subAreaDragMode;
    bool subDragWait;
    bool subDragConfirm;
    bool subDragAbleToCheck;
    bool subDragInitialSet;
    Vector3Int subDragStart;
    Vector3Int subDragEnd;
    bool pastureDrawer;
    bool decorationDrawer;
    #endregion
    #region Click Harvest

    public GameObject clickHarvestHoldOb;
    public Image clickHarvestHoldImage;

    #endregion
    #region Line Renderer

    public LineRenderer baseLineRenderer;

    #endregion

    #region Keg Particle Systems

    public ParticleSystem particle_kegBubbles;
    public ParticleSystem particle_kegSplatter;
    public HoneyPercentDisplayer honeyDisplayerRef;
    #endregion

    #region Unlock Animals
    /// <summary>
    /// Private but serialized, so the list of animal purchase tiles comes from the scene.
    /// </summary>
    [SerializeField] List<UnlockAnimal> animalPurchaseTiles;
    #endregion

    #region Device Orientation
    public RectTransform progressHolderToMove;
    public RectTransform allToolHolder;

    /// <summary>
    /// _lastOrientation is private, serialized and ReadOnly-marked, so it is shown in the
    /// Inspector.
    /// </summary>
    [ReadOnly][SerializeField] ScreenOrientation _lastOrientation;
    public List<CanvasScaler> allMajorCanvasScalers;
    public RectTransform visibilityHolder;
    #endregion

    #region Multi Touch
    public Image buildingModeToolImage;
    public Image destructionToolImage;
    public Image sickleToolImage;
    public Image axeToolImage;

    public Image recipeMenuButton;
    public RectTransform recipeCloseButton;
    #endregion

    public GameObject jobTaskMenu;
    public TaskDragListHolder taskListHolder;

    public bool draggingList;

    public List<Sprite> menuGrassSprites;
    public List<Sprite> menuBushSprites;

    /// <summary>
    /// touchZoomDistance and heldMoveTime start at 0, and touchCameraMoveDelta starts at (0,0).
    /// </summary>
    float touchZoomDistance;
    bool touchMoveCamera;
    Vector2 touchCameraMoveDelta;
    float heldMoveTime;

    #region Cosmetic Auto Tile and Hat Selector
    /// <summary>
    /// allCosmeticTiles has no initializer and is null until assigned.
    /// </summary>
    List<CosmeticTile> allCosmeticTiles;
    #endregion

    public Image pauseMenuButton;
    public Image journalMenuButton;
    public RectTransform popupsMainHolder;

    public List<RectTransform> settingsThingsToDisable;
    public RectTransform languageSelectRect;
    public RectTransform internalSettingsMenuRect;

    public TMP_Text eTextToReplace;
    public TMP_Text qTextToReplace;
    public RectTransform journalCloseButton;
    public RectTransform menuLanguageSelect;

    public RectTransform safeAreaRect;
    public Canvas canvas;

    public List<RectTransform> slidersToAdjustForMobile;
    public List<RectTransform> sliderHandles;

    /// <summary>
    /// preOrthoAdjust is a private float that starts at 0.
    /// </summary>
    float preOrthoAdjust;

    public TMP_Text axeExpandTopText;
    public TMP_Text axeExpandBottomText;
    public GameObject axeExpandPopupOb;

    /// <summary>
    /// Static ints that start at 0 and can't be set from the Inspector. Sorting layer ID 0 is
    /// Unity's Default layer, so until assigned all three refer to it.
    /// </summary>
    public static int sortingLayerIdGround;
    public static int sortingLayerIdHovering;
    public static int sortingLayerIdDefault;

    public float singleTapTimeWindow;
    public float doubleTapTimeout;

    /// <summary>
    /// hiddenMode and waitingForRelease start false, and tripleTapTimer, tripleTapCount and
    /// timeSinceFirstTriple start at 0.
    /// </summary>
    bool hiddenMode;
    float tripleTapTimer;
    bool waitingForRelease;
    int tripleTapCount;
    float timeSinceFirstTriple;

    public RectTransform buildModeHeader;
    public RectTransform destructionModeHeader;

    public RectTransform bellNotificationMain;
    public GameObject bellNotificationDisabled;
    public Animator bellNotificationAnim;
    public bool normalNotificationsDisabled;
    public bool editingAnAutoSeeder;


    [ReadOnly] public bool hasEverOpenedInventoryButton;
    [ReadOnly] public bool hasEverOpenedProgressButton;

    public GameObject shimmerInventory;
    public GameObject shimmerProgress;

    public Transform cursorUIVersion;

    public Canvas transitionCanvas;
    /// <summary>
    /// mainCamera is static, so it isn't stored with the scene and is null until assigned.
    /// </summary>
    public static Camera mainCamera;

    public RectTransform cosmeticCanvasMainDuplicate;
    public RectTransform upgradeCanvasMainDuplicate;

    public TMP_Text saveButtonLastSaveText;
    public List<RectTransform> rightSideSettingRects;
    public List<RectTransform> belowUIScaleSettingRects;





    /// <summary>
    /// allpies and piesProduced are separate serialized lists, so an item can appear in one, both
    /// or neither.
    /// </summary>
    public List<Item> allpies;
    public List<Item> piesProduced;




    public GameObject kofiMenuBadge;
    public RectTransform socialBackingRect;

    public GameObject kofiEscapeBadge;
    public RectTransform sideMenuRect;


    /// <summary>
    /// width and height share one declaration, and both start at 0.
    /// </summary>
    float width, height;

    public bool autoSeederEditActive;

    #region Search Fields
    public TMP_InputField invenSearch;
    public TMP_InputField shopSearch;
    public TMP_InputField recipeSearch;
    #endregion

    #region Steam Deck Keyboard Input

    /// <summary>
    /// Steamworks Callback for the event Steam raises when the floating gamepad text input closes;
    /// storing it in a field keeps the registration object referenced.
    /// </summary>
    Callback<FloatingGamepadTextInputDismissed_t> dismissCallback;
    TMP_InputField selectedSteamDeckInputField;

    #endregion
    #region Mobile Controls
    bool wasTwoTouching;
    #endregion

    #region Mac Version
    SaveManager saveManager;
    /// <summary>
    /// A static flag shared by all Managers that starts false and isn't stored with the scene.
    /// </summary>
    public static bool macForcedTopFullscreen;
    #endregion

    #region Grid System Update
    bool runPlantGrowth;
    /// <summary>
    /// plantGrowthWaitCounter starts at 0, and runPlantGrowth starts false.
    /// </summary>
    int plantGrowthWaitCounter;

    /// <summary>
    /// recipeGrid and sortHandler are public and hidden, so they are serialized without Inspector
    /// fields.
    /// </summary>
    [HideInInspector] public RecipeGridSelector recipeGrid;
    [HideInInspector] public SortingHandler sortHandler;

    #endregion

    bool startedResizeAfterHovered;

    Coroutine mouseRoutine;

    public bool disableFromSearch;
    /// <summary>
    /// A plain string literal rather than nameof, so the language ties it to no member and a rename
    /// elsewhere won't change it.
    /// </summary>
    string dp_SizeExpansionBox = "DP_SizeExpansionBox";

    /// <summary>
    /// previousDisplayString starts null and previousDisplayColor starts at (0,0,0,0), so a first
    /// comparison against any non-null string or any visible colour finds a difference.
    /// </summary>
    string previousDisplayString;
    Color previousDisplayColor;

    Coroutine adjustRoutine;
    Vector2 lastMousePosMobile;
    bool within;
    bool mouseOutsideGame;
    bool mouseWasOutside;
    bool holdingDownSeedPlace;
    bool harvestedAPlantViaHolding;
    bool holdDraggingMobileMark;
    Vector2 startMarkDragPos;
    /// <summary>
    /// nameof ties this string to AP_MarkedAreaEnableLate, so renaming that method renames the
    /// string too.
    /// </summary>
    string ap_MarkedAreaEnableLate = nameof(AP_MarkedAreaEnableLate);
    bool lateMarkCall;
    public bool recipeGridActive;

    #region Animal Handling
    Animal currentAnimal;
    AnimalData currentAnimalData;
    string animalName;
    bool resetAnimalName;
    bool animalRequestingFood;
    Transform currentlyHeldHatchable;
    DeliveryMan currentDeliveryMan;

    /// <summary>
    /// Created empty on each run; a List keeps insertion order, so the first animal added sits at
    /// index 0.
    /// </summary>
    List<Animal> animalNameQueue = new();
    #endregion

    /// <summary>
    /// noMoneyCycler is a private int that starts at 0.
    /// </summary>
    int noMoneyCycler;

    #region Area Plant Upgrades
    /// <summary>
    /// lastCheckedPos starts at (0,0,0), the same value as a real check at the origin.
    /// </summary>
    Vector3Int lastCheckedPos;
    #endregion
}
