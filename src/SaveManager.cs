/*
 * Runs the save system's scene lifecycle. Awake empties the static recipe caches of six
 * crafting-station types, clears two flags on the shared Manager and loads every Item and
 * BuildingData asset from Resources. Start registers this object as the static instance, builds
 * the save-file name from the active scene and then runs the menu load. Each frame, Update
 * releases the post-load wait gate once enough frames and time have passed and any rot routine has
 * finished, shows the saving icon while the static saving flag is set, and counts time since the
 * last save while not saving.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using Pathfinding.RVO.Sampling;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using MessagePack;
using Object = UnityEngine.Object;
using TMPro;
using static UnityEngine.EventSystems.EventTrigger;
using UnityEngine.Rendering.Universal;

public partial class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Stored as a double so that sub-second precision holds over long play totals.
    /// </summary>
    [SerializeField, ReadOnly]
    double playTimeSeconds;
    double timeAtCurrentLoadORSave;
    [ReadOnly]
    float timeSinceLastSave;
    public double TotalPlaytimeInSeconds => playTimeSeconds;
    public float TimeSinceLastSave => timeSinceLastSave;
    public int CurrentSaveSlot => currentSaveSlotSelected;
    public TMP_Text deletionText;
    [ReadOnly]
    public static bool saving = false;
    [ReadOnly]
    public bool successfullySaved;
    public static bool loadedMainMenuFile;
    public Image savingIconOb;
    public GameObject prefabEmptyItem;
    private const float MaxMsPerFrame = 33;
    public static SaveManager instance;
    public TileBase forestTile, pondTile, waterFieldTile;
    public AnimalPurchaseData duckPurchase;
    public DeliveryHolder deliveryRef;
    protected bool loaded = false;
    bool waitCheck;
    int frameWait;
    float prevTime;

    private string str_filledTiles;
    private string str_littleguys;
    private string str_inventory;
    private string str_tutorials;
    private string str_carrys;
    private string str_shopInteracts;
    string currentSaveStr;
    bool startedRot;
    bool doneWithRot;
    Coroutine rotRoutine;
    public static bool doneWithInitialLoad;

    bool didntHaveLoadFileAtStart;

    public HotKey key_inventory;
    public HotKey key_littleGuy;
    public HotKey key_shop;
    public HotKey key_plantingMethod;
    public HotKey key_buildingMode;
    public HotKey key_destructionMode;
    public HotKey key_sortVisibilityToggle;
    public HotKey key_progressGoal;
    public HotKey key_hideHud;
    public HotKey key_highlightGuys;
    public HotKey key_seedNext;
    public HotKey key_seedPrevious;
    public HotKey key_quickSort0;
    public HotKey key_quickSort1;
    public HotKey key_quickSort2;
    public HotKey key_adjustMode;
    public HotKey key_animal;
    public HotKey key_sickleTool;
    public HotKey key_axeTool;
    public HotKey key_journal;
    public HotKey key_recipe;
    /// <summary>
    /// Filled in Awake and replaced with a new list on each Awake.
    /// </summary>
    public static List<Item> allLoadedItemsFromResources;
    public static List<BuildingData> allLoadedBuildingsFromResources;
    Manager manager;
    [SerializeField, ReadOnly]
    bool setNewProgressVersion;
    public Slider loadSlider;
    public Image backgroundSliderImage;

    /// <summary>
    /// Returns true only when the field was null and a lookup ran, even if that lookup found no
    /// Manager, and false when a cached Manager already existed.
    /// </summary>
    bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        else
        {
            return false;
        }
    }
    private void Awake()
    {
        #region Clear These
        // Static fields outlive a scene load, so recipes gathered in an earlier scene would remain
        // without this reset. Each clear checks for null first and skips lists that are already
        // empty.
        if (JuiceBarrel.availableRecipes != null && JuiceBarrel.availableRecipes.Count > 0)
            JuiceBarrel.availableRecipes.Clear();
        if (JuiceBarrel.availableRecipesDict != null && JuiceBarrel.availableRecipesDict.Count > 0)
            JuiceBarrel.availableRecipesDict.Clear();
        if (JuiceBarrel.checkedRecipesThisFrame)
            JuiceBarrel.checkedRecipesThisFrame = false;
        if (CookingPot.availableRecipes != null && CookingPot.availableRecipes.Count > 0)
            CookingPot.availableRecipes.Clear();
        if (CookingPot.availableRecipesDict != null && CookingPot.availableRecipesDict.Count > 0)
            CookingPot.availableRecipesDict.Clear();
        if (CookingPot.checkedRecipesThisFrame)
            CookingPot.checkedRecipesThisFrame = false;
        if (Oven.availableRecipes != null && Oven.availableRecipes.Count > 0)
            Oven.availableRecipes.Clear();
        if (Oven.availableRecipesDict != null && Oven.availableRecipesDict.Count > 0)
            Oven.availableRecipesDict.Clear();
        if (Oven.checkedRecipesThisFrame)
            Oven.checkedRecipesThisFrame = false;
        if (UsefulBarrel.availableRecipes != null && UsefulBarrel.availableRecipes.Count > 0)
            UsefulBarrel.availableRecipes.Clear();
        if (UsefulBarrel.availableRecipesDict != null && UsefulBarrel.availableRecipesDict.Count > 0)
            UsefulBarrel.availableRecipesDict.Clear();
        if (UsefulBarrel.checkedRecipesThisFrame)
            UsefulBarrel.checkedRecipesThisFrame = false;
        if (FermentationRock.availableRecipes != null && FermentationRock.availableRecipes.Count > 0)
            FermentationRock.availableRecipes.Clear();
        if (FermentationRock.availableRecipesDict != null && FermentationRock.availableRecipesDict.Count > 0)
            FermentationRock.availableRecipesDict.Clear();
        if (FermentationRock.checkedRecipesThisFrame)
            FermentationRock.checkedRecipesThisFrame = false;
        if (Windmill.availableRecipes != null && Windmill.availableRecipes.Count > 0)
            Windmill.availableRecipes.Clear();
        if (Windmill.availableRecipesDict != null && Windmill.availableRecipesDict.Count > 0)
            Windmill.availableRecipesDict.Clear();
        if (Windmill.checkedRecipesThisFrame)
            Windmill.checkedRecipesThisFrame = false;
        #endregion
        // Needs a Manager in the scene, because the next lines dereference it without a null
        // check.
        ManagerNullCheck();
        manager.noLoadNSave = false;
        manager.noSave = false;
        // Loads every asset of the given type under the Resources folders named "Items" and
        // "Buildings" and keeps them in static lists for lookup.
        allLoadedItemsFromResources = Resources.LoadAll<Item>("Items").ToList();
        allLoadedBuildingsFromResources = Resources.LoadAll<BuildingData>("Buildings").ToList();
    }
    // Start is called before the first frame update
    void Start()
    {
        // The instance is set here, not in Awake, so it is null until this Start has run.
        instance = this;

        string scene = SceneManager.GetActiveScene().name;
        // For example, a scene named "Farm" gives a save name that starts with "farm", so each
        // scene keeps its own file.
        currentSaveTxt = scene.ToLower() + baseSaveTxt;

        // Falls back to a scene search when the static instance has not been set yet.
        TransparentWindow tw = TransparentWindow.instance != null ? TransparentWindow.instance : FindAnyObjectByType<TransparentWindow>();
        tw.GetAllMonitors();

        LoadMenuStuff();
    }
    // Update is called once per frame
    void Update()
    {
        ManagerNullCheck();

        // If prevTime was set when waiting began, then at 60 fps the gate can open on frame 16,
        // about 0.27 s later, because both limits hold by then. While the rot routine is still
        // running, frameWait keeps counting and the gate stays closed.
        if (waitCheck)
        {
            frameWait++;

            if ((frameWait > 15) && ((Time.time - prevTime) > 0.2f))
            {
                // Simplifies to: rot never started, or it has finished.
                if (!startedRot || (startedRot && doneWithRot))
                {
                    frameWait = 0;
                    waitCheck = false;
                }
            }
        }

        // Comparing with the current enabled state means the icon is changed only when saving
        // flips, not on every frame.
        if (saving && savingIconOb.enabled == false)
        {
            savingIconOb.enabled = true;
            if (!savingIconOb.gameObject.activeSelf)
                savingIconOb.gameObject.SetActive(true);
        }
        else if (!saving && savingIconOb.enabled == true)
        {
            savingIconOb.enabled = false;

            // Needs a ButtonHover component on the icon's object. If the pointer was over the icon
            // as it hides, the manager's description-popup flag is cleared.
            if (savingIconOb.gameObject.GetComponent<ButtonHover>().hovered)
                manager.dp_descriptionPopupActive = false;
        }

        // Time.deltaTime is scaled, so this counter stops while timeScale is zero.
        if (!saving)
            timeSinceLastSave += Time.deltaTime;
    }
}
