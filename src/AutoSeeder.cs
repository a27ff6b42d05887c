/*
 * Runs a farm building whose drone leaves its box and plants the chosen seed on seedable tiles in
 * a selected area around the building. It flies back when it has nothing left to plant or cannot
 * pay for a seed. Update drives a state machine built from flags (hasEmpty, backInBox,
 * droneOutOfBox, droneNeedsToPlant, droneAtPos). All of its movement goes through MoveDrone, which
 * also flips the box flags when the drone arrives. Planting goes through HandleSeedPlanting, which
 * spends a stacked seed or gold, and FixedUpdate periodically clears giveUpNoSeeds once a seed is
 * affordable again. Edit mode lets the player drag over farm cells to add or remove them from
 * selectedTiles and tilePositions, buying extra slots with gold, while copy and paste share a
 * layout between seeders through static fields.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;

public class AutoSeeder : MonoBehaviour
{
    [ReadOnly][SerializeField] int buildingLevel = 1;

    [SerializeField] Transform droneTransform;
    [SerializeField] SpriteRenderer droneRend;
    [SerializeField] SortingGroup droneGroup;
    /// <summary>
    /// Units per second for both the height change and the straight-line move in MoveDrone. At
    /// speedMult 1, a climb from height 0 to 2 takes 2 / 1.6 = 1.25 s, and at speedMult 0.65 it
    /// takes about 1.92 s.
    /// </summary>
    float droneSpeed = 1.6f;
    /// <summary>
    /// Farm tile data for the selected area, home tile included. This is the list the drone scans
    /// for seedable targets. AddTile, edit-mode removal, SetTilesFromLoadedOrMove and paste keep it
    /// in step with selectedTiles.
    /// </summary>
    [SerializeField] List<Manager.FarmTileData> tilePositions = new();
    /// <summary>
    /// True while the drone is docked. ExitTheBox or picking a target clears it; ReturnedToBox and
    /// a GoingIntoBox arrival in MoveDrone set it again.
    /// </summary>
    [ReadOnly][SerializeField] bool backInBox = true;

    public List<SpriteRenderer> droneParts = new();


    /// <summary>
    /// Springs that smooth the drone's x and y toward the straight-line move point and that drive
    /// its tilt. MoveDrone creates them lazily on its first call, with x and y starting at the
    /// building position.
    /// </summary>
    Manager.SpringValue droneXSpring;
    Manager.SpringValue droneYSpring;
    Manager.SpringValue droneRotaterSpring;
    /// <summary>
    /// Set when a GoingOutOfBox move arrives at height 2 over the building, and cleared only by a
    /// GoingIntoBox arrival. Update uses it to choose between leaving the box and working.
    /// </summary>
    bool droneOutOfBox;
    /// <summary>
    /// droneNeedsToPlant means a target cell has been picked. droneAtPos means the drone has
    /// reached hover height over that cell and may descend to plant.
    /// </summary>
    bool droneNeedsToPlant;
    bool droneDonePlanting;
    bool droneAtPos;
    float droneHeight;
    /// <summary>
    /// Current hover height above the move target, stepped toward the requested height by
    /// MoveDrone. The sorting layer, masking and front-wall thresholds in MoveDrone all read it.
    /// </summary>
    [ReadOnly][SerializeField] float springHeight;

    /// <summary>
    /// Move intent passed to MoveDrone. It decides which box-threshold effects may run and which
    /// arrival flags get set.
    /// </summary>
    enum DronePos
    {
        GoingOutOfBox,
        GoingIntoBox,
        MovingNormally
    }

    float moveTargetTimer = 0f;

    /// <summary>
    /// Seconds spent holding at 0.25 above the target cell; planting fires once this reaches 0.625.
    /// </summary>
    float plantingTime;
    /// <summary>
    /// World point the drone works over: the centre of the target cell (cell plus 0.5, 0.5), or the
    /// building position while leaving or docking.
    /// </summary>
    Vector3 droneTargetPos;
    Vector2Int currentTarget;

    [ReadOnly] public Item seedToPlant;

    /// <summary>
    /// Inventory entry for the chosen seed, taken from manager.AvailableSeeds. Its stack count and
    /// item cost decide whether a plant is paid from stock or with gold.
    /// </summary>
    [SerializeField] Manager.InventoryItem plantRef;


    /// <summary>
    /// Update calls ScanTiles whenever this is false. A scan after the first shifts the selected
    /// area by however far the home cell has moved.
    /// </summary>
    public bool scanned;
    /// <summary>
    /// Absolute farm cells of the selected area, home cell included. A cell with no farm data can
    /// stay here while being absent from tilePositions.
    /// </summary>
    [SerializeField] List<Vector2Int> selectedTiles = new();

    Journal journal;
    public Manager manager;
    /// <summary>
    /// Index into manager.AvailableSeeds of the chosen seed; SelectAnotherSeed wraps it.
    /// </summary>
    [ReadOnly] public int currentIndex;

    //Start Text
    public TMP_Text seedCostText;
    public Image seedDisplayImage;

    public GameObject UICanvas;

    /// <summary>
    /// While true, Update skips the scan that brings a docked drone out. Only
    /// CheckIfSeedsAvailable, run on a timer from FixedUpdate or after a seed change, clears it.
    /// </summary>
    [ReadOnly][SerializeField] bool giveUpNoSeeds;
    /// <summary>
    /// Set after a plant so that LateCheck clears manager.dontCheckSeeders again in the same
    /// frame's LateUpdate.
    /// </summary>
    [ReadOnly][SerializeField] bool dontCheckUsed;
    public bool currentlyUsingSeed;

    [ReadOnly][SerializeField] bool started;
    /// <summary>
    /// True while the drone has work. When false, Update brings the drone back and looks for a
    /// reason to exit again.
    /// </summary>
    [ReadOnly][SerializeField] bool hasEmpty;
    [ReadOnly][SerializeField] bool hasMoreEmpty = true;
    /// <summary>
    /// upInAir and aboveCenter are the stages of the return trip: climb to height 2 over the last
    /// target, glide to height 2 over the building, then descend into the box. Both reset when the
    /// drone reaches planting height.
    /// </summary>
    [ReadOnly][SerializeField] bool upInAir;
    [ReadOnly][SerializeField] bool aboveCenter;

    /// <summary>
    /// Invoked from Start after a random delay; Update returns early until it runs.
    /// </summary>
    void StartDrone()
    {
        started = true;
    }

    /// <summary>
    /// Slots for tiles besides the home tile. Edit mode lets tilePositions grow to tilesUnlocked +
    /// 1 entries before it starts charging for new slots.
    /// </summary>
    public int tilesUnlocked = 4;
    /// <summary>
    /// Static, so a single per-slot price applies to every seeder.
    /// </summary>
    public static int upgradeCost = 100;
    bool slidOutUI = true;

    public Sprite autoSeederInside;
    public Sprite autoSeederOutside;
    public SpriteRenderer thisRend;
    public GameObject coverObject;
    public SortingGroup frontWallGroup;

    /// <summary>
    /// True while the drone's sprites show only inside the box mask. MoveDrone flips it as
    /// springHeight crosses 0.33.
    /// </summary>
    bool inside = false;
    /// <summary>
    /// Records that the drone's sorting group was detached and the front wall lowered during a high
    /// GoingIntoBox move, so the swap and its undo each run only once.
    /// </summary>
    bool setWall = false;

    public AudioSource droneSource;
    public AudioFadeKeeper audioKeeper;
    AudioManager audioManager;

    [ReadOnly] public bool paused;
    public Image pauseButtonImage;

    [SerializeField] LineRenderer outlineLineRenderer;

    [ReadOnly][SerializeField] bool editMode;
    public GameObject mainUIHolder;
    public Image editModeButtonImage;
    public List<Sprite> editModeSprites = new();

    public Vector2Int homePos = new();

    /// <summary>
    /// Set by SetAutoSeederSelectedArea so that the first scan keeps the saved tiles instead of
    /// building the default plus shape.
    /// </summary>
    bool loaded;

    /// <summary>
    /// Fixed per seeder, between -0.5 and 0.5, and added to checkRate. Each seeder therefore
    /// retries every 3.5 to 4.5 s, so seeders do not all retry together.
    /// </summary>
    float randomizedCheckVariation = 0f;
    float checkRate = 4f; //seconds

    [SerializeField] RectTransform upgradeMenuRect;
    Coroutine slideUIRoutine;

    public TMP_Text tileNumberText;

    public GameObject allOtherUIOutsideOfEditModeUI;


    /// <summary>
    /// Building component whose move-selection state pauses this seeder; the UI uses its Interact
    /// and dataRef.
    /// </summary>
    BuildingRef myRef;
    bool pausedFromBuildRef = false;


    public Tilemap selectedTileTilemap;
    public GameObject selectedTilemapOb;
    public Transform selectedTilemapTransRef;
    bool ignoreManagerCheck;

    Transform tTransform;

    /// <summary>
    /// Resolves manager from the static instance or, failing that, a scene search. Returns true
    /// only when manager was null on entry. Once a manager is known, ignoreManagerCheck is set, so
    /// every later call returns false at once without looking again.
    /// </summary>
    bool ManagerNullCheck()
    {
        if (ignoreManagerCheck)
        {
            return false;
        }

        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();

            if (manager != null)
            {
                ignoreManagerCheck = true;
            }

            return true;
        }

        ignoreManagerCheck = true;
        return false;
    }

    /// <summary>
    /// Caches the transform and adds the drone's audio object to AudioManager.manualAddedFade, a
    /// static list, before any Start runs.
    /// </summary>
    private void Awake()
    {
        tTransform = transform;
        AudioManager.manualAddedFade.Add(droneSource.gameObject);
    }

    /// <summary>
    /// The order here matters: the manager must be resolved before CheckCopiedTiles and ScanTiles
    /// read it, and SetStartSeed sets plantRef before Update tests seedability. An exception logs
    /// and skips the rest of Start, including the StartDrone invoke.
    /// </summary>
    private void Start()
    {
        try
        {
            ManagerNullCheck();

            // Shows the paste buttons if a layout is already on the clipboard, so a newly placed
            // seeder can receive it.
            CheckCopiedTiles();

            // The drone starts docked: masked inside the box and on the Default sorting layer.
            inside = true;
            foreach (var item in droneParts)
            {
                item.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
            }
            droneGroup.sortingLayerName = "Default";

            backInBox = true;
            droneTargetPos = tTransform.position;

            SetStartSeed(seedToPlant);

            ScanTiles(true);

            //randomizes how random checks are
            randomizedCheckVariation = UnityEngine.Random.Range(-0.5f, 0.5f);

            // A random delay of 0.15 to 1 s before StartDrone staggers seeders created at the same
            // moment.
            var randomLeft = UnityEngine.Random.Range(0.15f, 1);

            myRef = GetComponent<BuildingRef>();

            CheckPause();

            Invoke(nameof(StartDrone), randomLeft);
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.Start() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Keeps the caller's list object itself as selectedTiles. It has to run before Start so that
    /// the first ScanTiles rebuilds tilePositions from it.
    /// </summary>
    public void SetAutoSeederSelectedArea(List<Vector2Int> savedTiles)
    {
        selectedTiles = savedTiles;
        loaded = true;
    }

    public bool GiveUpNoSeeds
    {
        get { return giveUpNoSeeds; }
    }

    public List<Vector2Int> CurrentlySelectedTiles
    {
        get { return selectedTiles; }
    }

    /// <summary>
    /// Each frame: wait until the manager has started and StartDrone has run, mirror move selection
    /// into the pause flag, then run either edit mode or the planting state machine. Both edit mode
    /// and pause first bring an out-of-box drone straight home.
    /// </summary>
    private void Update()
    {
        try
        {
            ManagerNullCheck();

            if (!manager.Started)
            {
                return;
            }

            if (!started) { return; }

            // pausedFromBuildRef records that this block did the pausing, so releasing the move
            // clears paused only after such a move-pause.
            if (myRef != null)
            {
                if (myRef.isSelectedForMove)
                {
                    //pause seeder
                    paused = true;
                    pausedFromBuildRef = true;
                }
                else
                {
                    if (pausedFromBuildRef)
                    {
                        pausedFromBuildRef = false;
                        paused = false;
                    }
                }
            }

            var delta = Time.deltaTime;

            if (editMode)
            {
                // checkedAllSeederTiles works as an edge detector. The first edit-mode frame calls
                // StartEditMode, and the first frame after edit mode ends calls StopEditMode.
                if (!checkedAllSeederTiles)
                {
                    checkedAllSeederTiles = true;

                    StartEditMode();
                }

                if (selectedTilemapOb.activeSelf == false)
                {
                    selectedTilemapOb.SetActive(true);
                }

                // While the button is held over the world, each newly entered cell is toggled
                // exactly once. tileLastChecked stops the same cell from flipping every frame
                // during a drag.
                if (Input.GetMouseButton(0) && !manager.mouseOverUI)
                {
                    var cellCheckChange = (Vector2Int)manager.farmTilemap.WorldToCell(manager.mousePos);
                    if (cellCheckChange != tileLastChecked)
                    {
                        tileLastChecked = cellCheckChange;

                        InternalEditTileCheck(cellCheckChange);
                    }
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    // Releasing the button ends the drag, so the next press decides afresh between
                    // adding and removing and may toggle the same cell again.
                    firstTileAutoSeederCheck = false;
                    tileLastChecked = Manager.outsideTheMapBase;
                }

                // Edit mode parks the drone: it descends into the box from wherever it is, at
                // speed 0.65.
                if (!backInBox)
                {
                    var togo = tTransform.position;
                    MoveDrone(togo, 0, delta, DronePos.GoingIntoBox, 0.65f);


                    if (droneTransform.position == togo)
                    {
                        ReturnedToBox();
                    }
                }
            }
            else
            {
                if (checkedAllSeederTiles)
                {
                    checkedAllSeederTiles = false;

                    StopEditMode();
                }

                // A paused seeder only finishes docking. It skips scanning and planting, and
                // FixedUpdate skips its retry timer.
                if (paused)
                {
                    if (!backInBox)
                    {
                        var togo = tTransform.position;
                        MoveDrone(togo, 0, delta, DronePos.GoingIntoBox, 0.65f);


                        if (droneTransform.position == togo)
                        {
                            ReturnedToBox();
                        }
                    }

                    return;
                }

                // A non-first scan rebuilds tilePositions and shifts selectedTiles by how far the
                // building's cell moved since homePos was stored.
                if (!scanned)
                {
                    ScanTiles();
                }

                var tileCount = tilePositions.Count;

                // The drone is docked or returning with no work. The first seedable, untargeted
                // cell other than the home cell triggers ExitTheBox, which sets hasEmpty so the
                // next frame runs the work branch.
                if (!hasEmpty)
                {
                    if (!giveUpNoSeeds)
                    {
                        var seedCost = plantRef.itemRef.cost;

                        // Go out only if a seed can be paid for, either from the stack or with
                        // gold that covers its cost.
                        if (plantRef.amountInStack > 0 || seedCost <= manager.GoldCurrency)
                        {
                            var tileIAmOn =
                                (Vector2Int)manager.farmTilemap.WorldToCell(tTransform.position);

                            for (int i = 0; i < tileCount; i++)
                            {
                                var theTile = tilePositions[i];

                                if (theTile == null)
                                {
                                    continue;
                                }

                                if (theTile.tilePos == tileIAmOn)
                                {
                                    continue;
                                }

                                if (theTile.currentlyTargeted)
                                {
                                    continue;
                                }

                                if (Manager.IsSeedable(theTile, plantRef))
                                {
                                    ExitTheBox();
                                    break;
                                }
                            }
                        }
                    }

                    // Return trip in three stages. Each stage is considered reached when the
                    // drone's sprung position compares equal to the goal, using Unity's
                    // approximate Vector3 equality.
                    if (!backInBox)
                    {
                        if (!hasEmpty)
                        {
                            if (!upInAir)
                            {
                                //move the drone up in the air
                                MoveDrone(droneTargetPos, 2, delta, DronePos.MovingNormally, 1.2f);

                                if (droneTransform.position == droneTargetPos + new Vector3(0f, 2f))
                                {
                                    upInAir = true;
                                }
                            }
                            else if (!aboveCenter)
                            {
                                //move the drone up in the air (but above empty space)
                                var togo = tTransform.position;

                                MoveDrone(togo, 2, delta, DronePos.MovingNormally, 1f);

                                if (droneTransform.position == togo + new Vector3(0f, 2f))
                                {
                                    aboveCenter = true;
                                }
                            }
                            else
                            {
                                //bring back into the box
                                var togo = tTransform.position;
                                MoveDrone(togo, 0f, delta, DronePos.GoingIntoBox, 0.65f);


                                if (droneTransform.position == togo)
                                {
                                    ReturnedToBox();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With work to do, a drone still in the box first climbs out; once out, it
                    // alternates between descending to plant and rising to pick the next cell.
                    if (droneOutOfBox)
                    {
                        if (droneNeedsToPlant)
                        {
                            //plant the damn seed

                            if (!droneAtPos)
                            {
                                //move the drone down
                                MoveDrone(droneTargetPos, 2, delta, DronePos.MovingNormally);

                                // Reaching height 2 over the target cell lets the next frames
                                // descend to planting height.
                                if (droneTransform.position == droneTargetPos + new Vector3(0f, 2f))
                                {
                                    droneAtPos = true;
                                }
                            }
                            else
                            {
                                //move it a bit towards the tile
                                MoveDrone(droneTargetPos, 0.25f, delta, DronePos.MovingNormally, 0.65f);

                                // At 0.25 above the cell centre, the drone holds for 0.625 s of
                                // accumulated frame time before planting. Resetting upInAir and
                                // aboveCenter here makes any later return trip start from its
                                // first stage.
                                if (droneTransform.position == droneTargetPos + new Vector3(0f, 0.25f))
                                {
                                    upInAir = false;
                                    aboveCenter = false;

                                    plantingTime += delta;

                                    if (plantingTime >= 0.625f)
                                    {
                                        droneNeedsToPlant = false;
                                        plantingTime = 0;

                                        ManagerNullCheck();

                                        // The target is looked up again because it may have been
                                        // planted, or dropped from tilePositions, while the drone
                                        // was flying. In that case its target mark is cleared and
                                        // the manager's tile at the same cell is planted, but only
                                        // if it is still empty.
                                        var tileData = tilePositions.Find(x => x.tilePos == currentTarget);

                                        if (tileData != null && tileData.cropData == null)
                                        {
                                            HandleSeedPlanting(tileData, delta);
                                        }
                                        else
                                        {
                                            if (tileData != null)
                                            {
                                                tileData.currentlyTargeted = false;
                                            }

                                            var planterData = manager.GetFarmTileAt(currentTarget.x, currentTarget.y);

                                            if (planterData != null)
                                            {
                                                if (planterData.cropData == null)
                                                {
                                                    HandleSeedPlanting(planterData, delta);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            //move the drone up in the air
                            MoveDrone(droneTargetPos, 2, delta, DronePos.MovingNormally, 1.2f);

                            // After planting, or after coming out, the drone rises to height 2
                            // over droneTargetPos. Only when it gets there does it choose the next
                            // cell.
                            var targetGoToCheck = droneTransform.position;

                            if (targetGoToCheck == droneTargetPos + new Vector3(0f, 2f))
                            {
                                //determine target position below the drone

                                var notFatiguedSeedableTiles = new List<Manager.FarmTileData>();

                                var tileIAmOn =
                                    (Vector2Int)manager.farmTilemap.WorldToCell(tTransform.position);

                                for (int i = 0; i < tileCount; i++)
                                {
                                    var theTile = tilePositions[i];

                                    if (theTile.tilePos == tileIAmOn)
                                    {
                                        continue;
                                    }

                                    // currentlyTargeted is set when a tile is picked and cleared
                                    // when a seed is planted, the tile is found planted or the
                                    // drone docks, so a tile is never picked twice while a plant
                                    // is pending.
                                    if (theTile.currentlyTargeted)
                                    {
                                        continue;
                                    }

                                    if (Manager.IsSeedable(theTile, plantRef))
                                    {
                                        notFatiguedSeedableTiles.Add(theTile);
                                    }
                                }

                                // Squared distance is measured from the drone's hover point to
                                // each cell centre. The hover point sits 2 above the ground, so
                                // cells higher on the map score closer. With <=, a later cell at
                                // equal distance wins. Example: from (3.5, 6.5), cell (4,4) scores
                                // 1 + 4 = 5 and cell (3,3) scores 0 + 9 = 9, so (4,4) is picked.
                                if (notFatiguedSeedableTiles != null && notFatiguedSeedableTiles.Count > 0)
                                {
                                    var notFatigueCount = notFatiguedSeedableTiles.Count;

                                    var closestTileIndex = -1;
                                    var currentClosestDistance = float.PositiveInfinity;
                                    int index = 0;
                                    for (int i = 0; i < notFatigueCount; i++)
                                    {
                                        Vector2 tilePos =
                                            (Vector2)notFatiguedSeedableTiles[i].tilePos + new Vector2(0.5f, 0.5f);

                                        var distance = ((Vector2)targetGoToCheck - tilePos).sqrMagnitude;

                                        if (distance <= currentClosestDistance)
                                        {
                                            currentClosestDistance = distance;

                                            closestTileIndex = index;
                                        }

                                        index++;
                                    }

                                    var closestTile = notFatiguedSeedableTiles[closestTileIndex];

                                    var newTargetVector2 = closestTile.tilePos;

                                    Vector3 newTarget = (Vector2)newTargetVector2 + new Vector2(0.5f, 0.5f);

                                    // targetedTile remembers the marked tile so that ReturnedToBox
                                    // can clear its mark if the drone docks before planting.
                                    closestTile.currentlyTargeted = true;
                                    setNewTarget = true;
                                    targetedTile = closestTile;

                                    droneTargetPos = newTarget;
                                    currentTarget = newTargetVector2;

                                    droneNeedsToPlant = true;
                                    droneAtPos = false;
                                }
                                else
                                {
                                    // No seedable cell is left, so hasEmpty turns false and the
                                    // next frames run the return trip.
                                    droneNeedsToPlant = false;
                                    hasEmpty = false;
                                }

                                // Setting giveUpNoSeeds after every pick keeps the box-exit scan
                                // off once the drone is back. Only the timed CheckIfSeedsAvailable
                                // reopens it.
                                giveUpNoSeeds = true;
                                backInBox = false;
                            }
                        }
                    }
                    else
                    {
                        // Leaving the box: ExitTheBox swaps sprites and starts the sound. The
                        // GoingOutOfBox move then sets droneOutOfBox once the drone reaches height
                        // 2 over the building.
                        if (backInBox)
                        {
                            ExitTheBox();
                        }

                        //go outside of box
                        MoveDrone(tTransform.position, 2, delta, DronePos.GoingOutOfBox);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The last frame of the exception's trace is the frame of Update itself, so this
            // reports the line in Update where the failing call sits; it is 0 when line info is
            // unavailable.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(ex, true);
            int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();

            Debug.LogError(
                $"AutoSeeder.Update() : Error, (source:{lineNumber}) " + ex.Message);
        }
    }

    float currentFade = 0f;
    /// <summary>
    /// Applies the drone volume from the last completed fade and runs the retry timer.
    /// Time.deltaTime read inside FixedUpdate is the fixed time step.
    /// </summary>
    private void FixedUpdate()
    {
        try
        {
            if (paused)
            {
                return;
            }

            if (droneSource != null && audioKeeper != null)
            {
                droneSource.volume = audioKeeper.volume * currentFade;
            }

            if (giveUpNoSeeds)
            {
                checkTimer += Time.deltaTime;
                if (checkTimer >= checkRate + randomizedCheckVariation)
                {
                    checkTimer = 0;

                    CheckIfSeedsAvailable();
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.FixedUpdate() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Toggles one farm cell in edit mode. Cells without farm data are ignored, and clicking the
    /// home cell leaves edit mode.
    /// </summary>
    void InternalEditTileCheck(Vector2Int tileSelected)
    {
        var tileData = manager.GetFarmTileAt(tileSelected.x, tileSelected.y);

        if (tileData != null)
        {
            if (tileSelected == homePos)
            {
                EditModeAutoSeeder();
                return;
            }

            var alreadyContainsIt = selectedTiles.Contains(tileSelected);

            // The first cell of a drag decides the mode for the whole drag: starting on an
            // unselected cell adds cells, starting on a selected one removes them.
            if (firstTileAutoSeederCheck == false)
            {
                firstTileAutoSeederCheck = true;
                forceBuy = !alreadyContainsIt;
            }

            if (!forceBuy)
            {
                if (alreadyContainsIt)
                {
                    // Removes the cell from both lists; tilePositions removes by reference to the
                    // same FarmTileData. The outline is cleared at the cell's offset from home,
                    // because selectedTileTilemap uses home-relative cells.
                    var indexRemove = selectedTiles.IndexOf(tileSelected);
                    selectedTiles.RemoveAt(indexRemove);

                    tilePositions.Remove(tileData);
                    var newTileVector = tileSelected - homePos;
                    selectedTileTilemap.SetTile((Vector3Int)newTileVector, null);
                }
            }
            else
            {
                if (!alreadyContainsIt)
                {
                    // tilePositions includes the home tile, so with tilesUnlocked 4 the fifth
                    // entry is free and a sixth needs a paid slot.
                    if (tilePositions.Count < tilesUnlocked + 1)
                    {
                        //ok you can get this tile

                        SelectTile(tileSelected, tileData);
                    }
                    else
                    {
                        // Gold is checked here for the popup and checked again in UpgradeSeeder,
                        // which deducts upgradeCost and adds a slot before the tile is added.
                        if (manager.GoldCurrency >= upgradeCost)
                        {
                            //ok you can get this tile but you gotta pay

                            SelectTile(tileSelected, tileData, true);
                        }
                        else
                        {
                            //you don't have enough money
                            manager.Popup_AutoSeedersNoTiles();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a cell if it is unlocked and passes CheckSelectedTile, buying a slot first when asked.
    /// A seedable new cell sets hasEmpty, so the drone goes to work without waiting for the retry
    /// timer.
    /// </summary>
    void SelectTile(Vector2Int tileSelected, Manager.FarmTileData tile, bool shouldBuyAdditional = false)
    {
        var selectedTileCheck = CheckSelectedTile(tileSelected, tile, out var targetedByAnother);

        if (!tile.locked && !selectedTileCheck)
        {
            if (shouldBuyAdditional)
            {
                UpgradeSeeder(); //buy an extra tile slot
            }

            AddTile(tileSelected, tile); //adds the tile pos and does the fancy outline
            CheckTilesRemaining();

            //and if seedable
            if (Manager.IsSeedable(tile, plantRef))
            {
                hasEmpty = true;
            }
        }
        else
        {
            // A locked tile shows the unowned popup; the other rejection shows the adjacency
            // popup.
            if (tile.locked)
            {
                //not owned yet
                //(popup fancies)
                manager.Popup_AutoSeedersUnOwned();
            }
            else
            {
                //adjacent only allowed
                //(popup fancies)
                manager.Popup_AutoSeedersAdjacent();
            }
        }
    }

    /// <summary>
    /// Flips the target side and restarts the slide, stopping any slide still running so two
    /// coroutines never fight over the menu position.
    /// </summary>
    public void SlideOutUI()
    {
        try
        {
            slidOutUI = !slidOutUI;

            if (slideUIRoutine != null)
            {
                StopCoroutine(slideUIRoutine);
            }

            slideUIRoutine = StartCoroutine(SlideUIMovement());
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.SlideOutUI() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Eases the menu's x between -30.9 and 31.5 over 0.16 s, which is 8 ticks of 0.02 s. It stops
    /// once the lerp returns exactly target, because Mathf.Lerp clamps its parameter to 0..1.
    /// </summary>
    IEnumerator SlideUIMovement()
    {
        var time = 0f;
        var duration = 0.16f;

        var start = (slidOutUI) ? -30.9f : 31.5f;
        var target = (slidOutUI) ? 31.5f : -30.9f;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            try
            {
                time += 0.02f; //0.02f steps of running

                var targetPos = upgradeMenuRect.anchoredPosition;
                var moveVal = Mathf.Lerp(start, target, Manager.EaseOutCubic(time / duration));
                targetPos = new Vector2(moveVal, targetPos.y);
                upgradeMenuRect.anchoredPosition = targetPos;

                if (moveVal == target)
                {
                    yield break;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("AutoSeeder.SlideUIMovement() Error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Spends upgradeCost gold for one more tile slot; with too little gold, it shows the popup and
    /// changes nothing.
    /// </summary>
    public void UpgradeSeeder()
    {
        try
        {
            if (manager.GoldCurrency >= upgradeCost)
            {
                manager.GoldCurrency -= upgradeCost;

                tilesUnlocked++;
                CheckTilesRemaining();
            }
            else
            {
                manager.Popup_NotEnoughMoney();
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.UpgradeSeeder() Error: " + ex.Message);
        }
    }

    void CheckTilesRemaining()
    {
        try
        {
            tileNumberText.SetText($"{tilesUnlocked}");
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.CheckTilesRemaining() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// The first call, when nothing has been loaded, builds the default area: the home cell plus
    /// its four orthogonal neighbours, skipping any cell without farm data. Every other case
    /// re-reads the selected cells through SetTilesFromLoadedOrMove.
    /// </summary>
    void ScanTiles(bool first = false)
    {
        try
        {
            if (first)
            {
                if (loaded == false || selectedTiles == null || selectedTiles.Count < 1)
                {
                    if (selectedTiles == null)
                    {
                        selectedTiles = new List<Vector2Int>();
                    }

                    scanned = true;
                    //start with the home tile and the 4 around it
                    Vector2Int homePos = (Vector2Int)manager.farmTilemap.WorldToCell(tTransform.position);
                    this.homePos = homePos;

                    Vector2Int up = new Vector2Int(homePos.x, homePos.y + 1);
                    Vector2Int right = new Vector2Int(homePos.x + 1, homePos.y);
                    Vector2Int down = new Vector2Int(homePos.x, homePos.y - 1);
                    Vector2Int left = new Vector2Int(homePos.x - 1, homePos.y);

                    AddTile(homePos);
                    AddTile(up);
                    AddTile(right);
                    AddTile(down);
                    AddTile(left);
                }
                else
                {
                    SetTilesFromLoadedOrMove(first);
                }
            }
            else
            {
                scanned = true;
                SetTilesFromLoadedOrMove(first);
            }

            CheckTilesRemaining();
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.ScanTiles() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Appends a cell to both lists and outlines it at its offset from home. Example: cell (6,5)
    /// with home (5,4) is drawn at (1,1). A missing tile adds nothing, and the home cell itself
    /// gets no outline.
    /// </summary>
    void AddTile(Vector2Int pos, Manager.FarmTileData tileData = null)
    {
        if (tileData == null)
        {
            tileData = manager.GetFarmTileAt(pos.x, pos.y);
        }

        if (tileData == null)
        {
            return;
        }

        selectedTiles.Add(pos);
        tilePositions.Add(tileData);

        var newTileVector = (Vector3Int)(pos - homePos);
        
        if ((Vector3)newTileVector == Vector3.zero)
        {
            return;
        }

        selectedTileTilemap.SetTile(newTileVector, outlineTile);
    }

    /// <summary>
    /// Recomputes the home cell from the building position. Unless this is the first scan, every
    /// selected cell moves with the building. tilePositions and the outlines are then rebuilt from
    /// selectedTiles.
    /// </summary>
    void SetTilesFromLoadedOrMove(bool first)
    {
        try
        {
            Vector2Int homePos = (Vector2Int)manager.farmTilemap.WorldToCell(tTransform.position);
            var oldHomePos = this.homePos;
            this.homePos = homePos;

            if (!first)
            {
                //if tiles already exist, then it's the same shared teleport location but need to update it

                var count = selectedTiles.Count;

                for (int i = 0; i < count; i++)
                {
                    // Example: old home (3,4) and new home (5,4) move cell (3,5) to (5,5), keeping
                    // the same offset from home.
                    selectedTiles[i] -= oldHomePos;
                    selectedTiles[i] += homePos;
                }
            }

            tilePositions.Clear();
            foreach (var tile in selectedTiles)
            {
                var tileData = manager.GetFarmTileAt(tile.x, tile.y);

                if (tileData != null)
                {
                    tilePositions.Add(tileData);

                    var newTileVector = (Vector3Int)(tile - homePos);
                    if ((Vector3)newTileVector == Vector3.zero)
                    {
                        continue;
                    }

                    selectedTileTilemap.SetTile(newTileVector, outlineTile);
                }
                else
                {
                    Debug.LogError("AutoSeeder.ScanTiles() Error finding tile using selected tile position [" + tile + "]");
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.SetTilesFromLoadedOrMove() Error: " + ex.Message);
        }
    }

    bool CheckSelectedTile(Vector2Int selectedTile, Manager.FarmTileData data, out bool targetedByAnother)
    {
        targetedByAnother = false;

        try
        {
            return false;
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.CheckSelectedTile() Error: " + ex.Message);
        }

        return true;
    }

    /// <summary>
    /// Docks the drone and resets its target to home. It sets giveUpNoSeeds, so the drone stays in
    /// until the timed CheckIfSeedsAvailable finds a seed affordable. It also clears the mark on
    /// the last picked tile so that tile can be picked again.
    /// </summary>
    void ReturnedToBox()
    {
        try
        {
            giveUpNoSeeds = true;
            backInBox = true;
            thisRend.sprite = autoSeederInside;
            coverObject.SetActive(true);
            droneTransform.gameObject.SetActive(false);

            if (audioManager == null)
            {
                audioManager = AudioManager.instance != null ? AudioManager.instance : FindAnyObjectByType<AudioManager>();
            }
            if (audioManager != null)
            {
                audioManager.PlayAudio_SoundEffect(audioManager.autoseeder_Close, 1.3f,
                    "autoseed_close", gameObject);
            }

            droneTargetPos = tTransform.position;
            currentTarget = homePos;
            droneNeedsToPlant = false;
            droneAtPos = false;

            if (targetedTile != null)
            {
                targetedTile.currentlyTargeted = false;
            }
            setNewTarget = false;
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.ReturnedToBox() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Opens the box, shows the drone and fades the drone sound from 0 to 0.55 over 0.8 s. Setting
    /// hasEmpty switches Update to the work branch, and the target is reset to the building so the
    /// drone first climbs straight up.
    /// </summary>
    void ExitTheBox()
    {
        try
        {
            backInBox = false;
            hasEmpty = true;
            currentlyUsingSeed = true;
            thisRend.sprite = autoSeederOutside;
            coverObject.SetActive(false);
            droneTransform.gameObject.SetActive(true);

            if (droneFadeRoutine != null)
            {
                StopCoroutine(droneFadeRoutine);
            }
            droneFadeRoutine = StartCoroutine(DroneFadeSound(0, 0.55f, 0.8f));

            if (audioManager == null)
            {
                audioManager = AudioManager.instance != null ? AudioManager.instance : FindAnyObjectByType<AudioManager>();
            }
            if (audioManager != null)
            {
                audioManager.PlayAudio_SoundEffect(audioManager.autoseeder_Open, 1.3f,
                    "autoseed_open", gameObject);
            }

            droneTargetPos = tTransform.position;
            currentTarget = homePos;
            droneNeedsToPlant = false;
            droneAtPos = false;
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.ExitTheBox() Error: " + ex.Message);
        }
    }

    Coroutine droneFadeRoutine;

    /// <summary>
    /// Eases the drone volume between two fractions of audioKeeper.volume in 0.02 s steps. For
    /// example, a 0.8 s fade takes about 40 steps. currentFade, which FixedUpdate uses, is updated
    /// only when the fade ends.
    /// </summary>
    IEnumerator DroneFadeSound(float start, float target, float fadeTime = 0.35f)
    {
        if (audioKeeper == null)
        {
            audioKeeper = droneSource.GetComponent<AudioFadeKeeper>();
        }

        var val = start;
        float step = 0.02f;
        float t = 0f;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            try
            {
                t += step;
                val = Mathf.Lerp(start, target, Manager.EaseInCubic(t / fadeTime));
                droneSource.volume = audioKeeper.volume * val;

                if (val == target)
                {
                    currentFade = val;
                    yield break;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("AutoSeeder.DroneFadeSound() Error: " + ex.Message);
            }
        }
    }


    bool setNewTarget;
    Manager.FarmTileData targetedTile;

    /// <summary>
    /// Counter-scales the outline tilemap, then clears the manager flag a plant set earlier this
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        AntiScale();

        LateCheck();
    }

    /// <summary>
    /// Keeps the outline tilemap at one world cell per tile when the building is scaled. Example:
    /// building scale 1.25 gives the tilemap 0.8.
    /// </summary>
    void AntiScale()
    {
        if (!selectedTilemapOb.activeSelf)
        {
            return;
        }

        var scale = tTransform.localScale;

        selectedTilemapTransRef.localScale = new Vector3(1 / scale.x, 1 / scale.y, 1);
    }

    /// <summary>
    /// dontCheckUsed is set by HandleSeedPlanting during Update. Because LateUpdate follows Update,
    /// manager.dontCheckSeeders stays true only for the rest of that frame.
    /// </summary>
    void LateCheck()
    {
        try
        {
            if (paused)
            {
                return;
            }

            if (dontCheckUsed)
            {
                dontCheckUsed = false;
                manager.dontCheckSeeders = false;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.LateUpdate() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Shows or hides the range outline. Hiding is ignored while this seeder's menu is open or the
    /// building is selected for moving.
    /// </summary>
    public void HoverShowRange(bool hovered)
    {
        try
        {
            if (hovered == false)
            {
                if (UICanvas.activeSelf || myRef.isSelectedForMove)
                {
                    return;
                }
            }

            selectedTilemapOb.SetActive(hovered);
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.HoverShowRange() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Toggles edit mode, then syncs the manager flag, button sprite and UI visibility to the new
    /// state.
    /// </summary>
    public void EditModeAutoSeeder()
    {
        try
        {
            InternalEditSwap();

            CheckEditMode();
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.EditModeAutoSeeder() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Entering edit mode closes the recipe grid and registers this seeder with the manager's edit
    /// top bar; leaving passes null to clear it.
    /// </summary>
    void InternalEditSwap()
    {
        editMode = !editMode;

        if (editMode)
        {
            var recipeGrid = RecipeGridSelector.instance != null ? RecipeGridSelector.instance : FindAnyObjectByType<RecipeGridSelector>();

            if (recipeGrid != null)
            {
                recipeGrid.DisableRecipeGrid();
            }

            manager.EnableAutoSeederEditTopUI(this, true);
        }
        else
        {
            manager.EnableAutoSeederEditTopUI(null, false);
        }
    }

    void CheckEditMode()
    {
        try
        {
            manager.editingAnAutoSeeder = editMode;
            editModeButtonImage.sprite = editModeSprites[editMode ? 1 : 0];

            allOtherUIOutsideOfEditModeUI.SetActive(!editMode);

            // The range outline is always shown on entering edit mode. On leaving, it is hidden
            // only if the menu is closed, so an open menu keeps the range visible.
            if (!UICanvas.activeSelf || editMode == true)
            {
                selectedTilemapOb.SetActive(editMode);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.CheckEditMode() Error: " + ex.Message);
        }
    }

    public void PauseAutoSeeder()
    {
        try
        {
            paused = !paused;

            CheckPause();
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.PauseAutoSeeder() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Button sprite index 1 is used when paused and index 0 when running.
    /// </summary>
    void CheckPause()
    {
        try
        {
            pauseButtonImage.sprite = manager.focusButtonCheckBoxes[paused ? 1 : 0];
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.CheckPause() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Paints a warning tile on the manager's shared tilemap over every other seeder's selected
    /// cells except their home cells. It uses absolute cells there, unlike this seeder's
    /// home-relative outline tilemap.
    /// </summary>
    void StartEditMode()
    {
        manager.autoSeederEditActive = true;

        firstTileAutoSeederCheck = false;
        tileLastChecked = Manager.outsideTheMapBase;

        ManagerNullCheck();
        var allAutoSeeders = manager.allAutoSeeders;

        var multiSelectTilemap = manager.multiSelectedProductionBuildingTilemap;

        var index = 0;
        foreach (var otherAutoseeder in allAutoSeeders)
        {
            if (otherAutoseeder == this)
            {
                continue;
            }

            foreach (var vectorPos in otherAutoseeder.selectedTiles)
            {
                var vectorPosNormal = (Vector3Int)vectorPos;

                if (vectorPosNormal == (Vector3Int)otherAutoseeder.homePos)
                {
                    continue;
                }

                multiSelectTilemap.SetTile(vectorPosNormal,
                    warningTile);
            }

            index++;
            continue;
        }
    }

    /// <summary>
    /// Clears all warning tiles from the shared tilemap, including those of other seeders.
    /// </summary>
    void StopEditMode()
    {
        ManagerNullCheck();
        manager.autoSeederEditActive = false;

        manager.multiSelectedProductionBuildingTilemap.ClearAllTiles();
    }

    /// <summary>
    /// Plants one seed on a tile, never on the home cell. Stacked seeds are used first; with an
    /// empty stack, gold pays the seed's cost. If neither is available, the seeder gives up and
    /// hasEmpty turns false so the drone returns.
    /// </summary>
    void HandleSeedPlanting(Manager.FarmTileData tile, float delta)
    {
        try
        {
            if (tile.tilePos == (Vector2Int)manager.farmTilemap.WorldToCell(tTransform.position))
            {
                return;
            }

            var seed = seedToPlant;
            if (seed != null)
            {
                var amountLeft = plantRef.amountInStack;

                if (amountLeft >= 0)
                {
                    var useMoney = false;
                    var seedCost = plantRef.itemRef.cost;

                    // With an empty stack, gold pays the cost while the manager's gold sound is
                    // suppressed. Example: stack 0, 120 gold, cost 50 leaves 70 gold.
                    if (amountLeft == 0 && manager.GoldCurrency >= seedCost)
                    {
                        useMoney = true;
                        manager.ignoreGoldSoundBecauseDrone = true;
                        manager.GoldCurrency -= seedCost;
                        manager.ignoreGoldSoundBecauseDrone = false;
                    }
                    else
                    {
                        if (amountLeft > 0)
                        {
                            useMoney = true;
                            plantRef.amountInStack--;
                        }
                        else
                        {
                            // out of seeds

                            giveUpNoSeeds = true;
                            currentlyUsingSeed = false;
                            hasMoreEmpty = false;
                        }
                    }

                    // useMoney is set in both paying paths and gates the actual planting.
                    if (useMoney)
                    {
                        //plant the seed
                        var plantDataArray = seed.linkedPlant;
                        // Each plant picks one of the seed's linked plant data entries at random.
                        var randomNextPlantData = plantDataArray[UnityEngine.Random.Range(0, plantDataArray.Length)]; //random currently

                        manager.CreateSeedObject(ref tile, randomNextPlantData, droneTargetPos, true, delta, false, null, true, false);

                        // Clearing the mark lets this tile be picked again later, once it is empty
                        // again.
                        tile.currentlyTargeted = false;
                        setNewTarget = false;
                        dontCheckUsed = true;

                        manager.dontCheckSeeders = true;

                        manager.UpdateItemDisplayInInventory(plantRef);

                        amountLeft = plantRef.amountInStack;

                        // Gives up immediately when the stock is gone and the next seed can't be
                        // afforded, so the drone heads home after this plant instead of scanning
                        // for more work. Example: stack 0 and 30 gold with cost 50.
                        if (manager.GoldCurrency < seedCost && amountLeft == 0) //last seed
                        {
                            //out of seeds

                            giveUpNoSeeds = true;
                            currentlyUsingSeed = false;
                            hasMoreEmpty = false;
                        }
                    }
                    else
                    {
                        // Nothing could be paid, so hasEmpty turns false and Update runs the
                        // return trip.
                        hasEmpty = false;
                    }
                }
                else
                {
                    giveUpNoSeeds = true;
                    currentlyUsingSeed = false;
                    hasMoreEmpty = false;
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.HandleSeedPlanting() Error: " + ex.Message);
        }
    }

    float checkTimer = 0f;
    /// <summary>
    /// Only ever clears giveUpNoSeeds, when the stack is positive or gold covers the seed cost; it
    /// never sets it.
    /// </summary>
    public void CheckIfSeedsAvailable()
    {
        try
        {
            if (seedToPlant != null)
            {
                var amountLeft = plantRef.amountInStack;

                if (amountLeft >= 0)
                {
                    if (amountLeft > 0)
                    {
                        giveUpNoSeeds = false;
                    }
                    else
                    {
                        var seedCost = plantRef.itemRef.cost;

                        if (manager.GoldCurrency >= seedCost)
                        {
                            //you have money to give to make a seed
                            //drone needs to check tiles again
                            giveUpNoSeeds = false;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.CheckIfSeedsAvailable() Error: " + ex.Message);
        }
    }
    /// <summary>
    /// Moves the drone toward a point plus a hover height. The height and the straight-line
    /// position both step at droneSpeed * speedMult * delta. Springs smooth the visible position
    /// and tilt, the sorting and masking are switched at height thresholds, and box flags are set
    /// on arrival.
    /// </summary>
    void MoveDrone(Vector3 targetPosition, float targetHeight, float delta, DronePos moveType, float speedMult = 1)
    {
        try
        {
            // Example: at speedMult 1 and a 0.02 s frame, the height moves by 1.6 * 0.02 = 0.032
            // toward the target height.
            springHeight = Mathf.MoveTowards(springHeight, targetHeight, droneSpeed * speedMult * delta);

            Vector3 currentTarget = targetPosition + new Vector3(0, springHeight);

            Vector3 newMiddlePosition = Vector3.MoveTowards(droneTransform.position, currentTarget, droneSpeed * speedMult * delta);
            Vector3 pos = tTransform.position;

            if (droneXSpring == null)
            {
                droneXSpring = new Manager.SpringValue
                {
                    stiffness = 1110,
                    damping = 7.2f,
                    currentValue = pos.x
                };
            }

            if (droneYSpring == null)
            {
                droneYSpring = new Manager.SpringValue
                {
                    stiffness = 2010f,
                    damping = 11.2f,
                    currentValue = pos.y
                };
            }

            if (droneRotaterSpring == null)
            {
                droneRotaterSpring = new Manager.SpringValue
                {
                    stiffness = 2510f,
                    damping = 17.2f,
                };
            }
            // The springs always step with a fixed 0.02 s, whatever the real frame time.
            Manager.SpringCalculation(droneXSpring, newMiddlePosition.x, 0.02f);
            Manager.SpringCalculation(droneYSpring, newMiddlePosition.y, 0.02f);

            // Tilt follows how far the sprung x lags behind the target, clamped to ±1 unit, which
            // gives at most ±8.5 degrees. Example: a target 0.4 to the right gives a target angle
            // of -3.4.
            float difference = Mathf.Clamp(currentTarget.x - droneXSpring.currentValue, -1, 1);

            Manager.SpringCalculation(droneRotaterSpring, difference * -8.5f, 0.02f);
            droneTransform.localEulerAngles = new Vector3(0, 0, droneRotaterSpring.currentValue);
            droneHeight = Mathf.Clamp((droneTransform.position - targetPosition).y, 0, 2);

            // Below 0.6 the drone draws on Default with the ground; at 0.6 and above it draws on
            // Hovering.
            if (springHeight < 0.6f)
            {
                droneGroup.sortingLayerName = "Default";
            }
            else
            {
                droneGroup.sortingLayerName = "Hovering";
            }

            // At or below 0.33 on a GoingIntoBox move, the sound fades out over 0.2 s and the
            // sprites become masked inside the box. Above 0.33 on any other move, the mask is
            // lifted.
            if (springHeight <= 0.33f)
            {
                if (!inside)
                {
                    //if heading into box
                    if (moveType == DronePos.GoingIntoBox)
                    {
                        if (droneFadeRoutine != null)
                        {
                            StopCoroutine(droneFadeRoutine);
                        }
                        droneFadeRoutine = StartCoroutine(DroneFadeSound(1, 0, 0.2f));
                        inside = true;

                        foreach (var rend in droneParts)
                        {
                            rend.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
                        }
                    }
                }
            }
            else if (springHeight > 0.33f)
            {
                if (inside)
                {
                    //if leaving the box
                    if (moveType == DronePos.GoingOutOfBox || moveType == DronePos.MovingNormally)
                    {
                        inside = false;

                        foreach (var rend in droneParts)
                        {
                            rend.maskInteraction = SpriteMaskInteraction.None;
                        }
                    }
                }

                // At 1.3 or more, a GoingIntoBox move detaches the drone's sorting group and drops
                // the front wall to order 0. Other moves undo this once the drone is outside the
                // box.
                if (springHeight >= 1.3f)
                {
                    if (moveType == DronePos.GoingIntoBox)
                    {
                        if (!setWall)
                        {
                            droneGroup.sortAtRoot = false;
                            frontWallGroup.sortingOrder = 0;
                            setWall = true;
                        }
                    }
                    else
                    {
                        if (!inside)
                        {
                            if (setWall)
                            {
                                droneGroup.sortAtRoot = true;
                                frontWallGroup.sortingOrder = 1;
                                setWall = false;
                            }
                        }
                    }
                }
            }

            // The drone body follows the springs, while its first child is placed at the ground
            // point under the straight-line position, springHeight below it.
            droneTransform.position = new Vector3(droneXSpring.currentValue, droneYSpring.currentValue);
            droneTransform.GetChild(0).position = newMiddlePosition - new Vector3(0, springHeight);

            //check if they are the same tile near the height top

            if (droneTransform.position == currentTarget && springHeight == targetHeight)
            {
                // Arrival requires both the sprung position and the height to reach the goal. Only
                // box moves change flags here; MovingNormally arrivals are detected by Update's
                // own comparisons.
                if (moveType == DronePos.GoingOutOfBox)
                {
                    //get off the highground

                    //if inside whats moving, the drone is off the ground

                    droneOutOfBox = true;
                    backInBox = false;
                }
                else if (moveType == DronePos.GoingIntoBox)
                {
                    backInBox = true;
                    droneOutOfBox = false;
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.MoveDrone() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Toggles this seeder's menu, shows its range and closes any other seeder's open menu, then
    /// reports the resulting open state to the manager.
    /// </summary>
    public void EnableUI()
    {
        try
        {
            HoverShowRange(true);

            EnableUINoNotif();

            DisableAllOtherSameUIs();

            manager.ProductionBuildingMenuOpen(this, UICanvas.activeSelf);
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.EnableUI() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// EnableUINoNotif toggles, so calling it on another seeder whose menu is open closes that
    /// menu; its range is then hidden.
    /// </summary>
    void DisableAllOtherSameUIs()
    {
        try
        {
            var allOtherAutoSeeders = manager.allAutoSeeders;
            foreach (var seeder in allOtherAutoSeeders)
            {
                if (seeder == this)
                {
                    continue;
                }

                if (seeder.UICanvas.activeSelf)
                {
                    seeder.EnableUINoNotif();
                    seeder.HoverShowRange(false);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.DisableAllOtherSameUIs() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Toggles the menu. Opening it shows the tutorial if it is not done yet, and closing it also
    /// closes the recipe grid.
    /// </summary>
    public void EnableUINoNotif()
    {
        try
        {
            UICanvas.SetActive(!UICanvas.activeSelf);

            if (UICanvas.activeSelf)
            {
                if (Manager.tutorial_autoSeederDone == false)
                {
                    manager.Enable_Tutorial_AutoSeeder(true);
                }
            }
            else
            {
                var recipeGrid = RecipeGridSelector.instance != null ? RecipeGridSelector.instance : FindAnyObjectByType<RecipeGridSelector>();
                if (recipeGrid != null)
                {
                    recipeGrid.DisableRecipeGrid();
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.EnableUINoNotif() Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Chooses the seed to plant: the passed item, or else the journal's seed at currentIndex. If
    /// that item is in manager.AvailableSeeds, its index there becomes currentIndex.
    /// SelectAnotherSeed(0) then applies the choice without stepping.
    /// </summary>
    public void SetStartSeed(Item seedPassedIn = null)
    {
        try
        {
            ManagerNullCheck();

            if (manager == null)
            {
                return;
            }

            if (journal == null)
            {
                journal = Journal.instance == null ? FindAnyObjectByType<Journal>(FindObjectsInactive.Include) : Journal.instance;
            }

            if (journal == null)
            {
                return;
            }

            //targeted one will be first
            var start = currentIndex;
            // The journal entry is read even when a seed is passed in. If the seed isn't found in
            // AvailableSeeds, currentIndex keeps its old value.
            var firstItem = journal.allPlantSeeds[start];

            //make the seed to plant
            seedToPlant = seedPassedIn == null ? firstItem : seedPassedIn;

            if (seedToPlant != null)
            {
                // Example: a passed seed at AvailableSeeds index 3 sets currentIndex to 3, and
                // SelectAnotherSeed(0) keeps it at 3.
                var foundRef = manager.AvailableSeeds.Find(x => x.itemRef == seedToPlant);

                if (foundRef != null)
                {
                    start = manager.AvailableSeeds.IndexOf(foundRef);
                }
            }

            currentIndex = start;




            SelectAnotherSeed(0);
        }
        catch (Exception ex)
        {
            Debug.LogError("AutoSeeder.SetStartSeed() Error: " + ex.Message);
        }
    }
    /// <summary>
    /// Opens the shared recipe grid at this building and highlights the current seed.
    /// </summary>
    public void OpenUpRecipeSelectGrid()
    {
        var recipeGrid = RecipeGridSelector.instance != null ? RecipeGridSelector.instance : FindAnyObjectByType<RecipeGridSelector>();
        recipeGrid.EnableRecipeGrid(this, myRef.dataRef, tTransform.position);
        recipeGrid.HighlightExternalSelectedSeed(this, seedToPlant);
    }
    /// <summary>
    /// Steps through manager.AvailableSeeds by indexAdd with wraparound, then updates plantRef,
    /// seedToPlant, the icon, the cost text and the translated name.
    /// </summary>
    public void SelectAnotherSeed(int indexAdd = 1)
    {
        try
        {
            ManagerNullCheck();

            if (manager == null)
            {
                return;
            }

            if (journal == null)
            {
                journal = Journal.instance == null ? FindAnyObjectByType<Journal>(FindObjectsInactive.Include) : Journal.instance;
            }

            if (journal == null)
            {
                return;
            }

            var seedsList = manager.AvailableSeeds;

            currentIndex += indexAdd;

            var allSeedsCount = seedsList.Count;

            // Example with 5 seeds: 4 + 1 becomes 0 and 0 - 1 becomes 4. An index above the end
            // always resets to 0. With no seeds, index 0 is read, and the exception is caught and
            // logged.
            if (currentIndex > allSeedsCount - 1)
            {
                currentIndex = 0;
            }
            else if (currentIndex < 0)
            {
                currentIndex = allSeedsCount - 1;
            }

            var plantRef = seedsList[currentIndex];
            this.plantRef = plantRef;
            seedToPlant = plantRef.itemRef;

            var randomIndex = 0;
            var plantDataArray = seedToPlant.linkedPlant;


            // The icon always comes from the first linked plant. When that plant has no display
            // sprite, the sprite of its main output's renderer is used.
            var randomNewPlantData = plantDataArray[randomIndex];

            var spriteWasNull = randomNewPlantData.displaySprite;

            seedDisplayImage.sprite = spriteWasNull != null ?
                    spriteWasNull :
                    randomNewPlantData.output_Main.GetComponent<SpriteRenderer>().sprite;

            seedCostText.SetText($"{seedToPlant.cost}G");

            var translateComp = seedDisplayImage.GetComponent<Translator>();
            translateComp.storeBaseKey = manager.ReturnItemBaseName(seedToPlant);
            translateComp.ReloadKey();

            var pickType = RecipeGridSelector.instance;
            if (pickType != null)
            {
                pickType.HighlightExternalSelectedRecipe(this, seedToPlant);
            }

            // Changing the seed changes both the stack and the cost, so an idle seeder re-checks
            // affordability at once instead of waiting for the timer.
            if (giveUpNoSeeds)
            {
                CheckIfSeedsAvailable(); //since we changed what we're looking for
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(ex, true);
            int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();

            Debug.LogError(
                $"AutoSeeder.SelectAnotherSeed() Error: (source:{lineNumber}) " + ex.Message);
        }
    }

    /// <summary>
    /// Static clipboard shared by every seeder: the selected cells and the home cell of the seeder
    /// they were copied from.
    /// </summary>
    public static List<Vector2Int> copiedSelectedTiles = null;
    public static Vector2Int copiedHomePos;
    public GameObject copyTilesButton;
    public GameObject pasteTilesButton;

    /// <summary>
    /// Stores this seeder's list object, not a copy, so edits made here afterwards appear in what
    /// gets pasted. Paste copies the list.
    /// </summary>
    public void CopyTargetedTiles()
    {
        copiedSelectedTiles = selectedTiles;
        copiedHomePos = homePos;

        CheckCopiedTiles();
    }

    /// <summary>
    /// Shows the paste button on every other seeder while the clipboard holds a layout, and hides
    /// it on all seeders otherwise.
    /// </summary>
    public void CheckCopiedTiles()
    {
        ManagerNullCheck();

        if (copiedSelectedTiles != null)
        {
            var allAutoSeeders = manager.allAutoSeeders;
            foreach (var item in allAutoSeeders)
            {
                if (item == this)
                {
                    continue;
                }

                item.pasteTilesButton.SetActive(true);
            }
        }
        else
        {
            var allAutoSeeders = manager.allAutoSeeders;
            foreach (var item in allAutoSeeders)
            {
                item.pasteTilesButton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Charges for any missing slots, then replaces this seeder's area with the copied cells
    /// shifted from the copied home to this home. Cells without farm data stay in selectedTiles but
    /// are left out of tilePositions and the outline.
    /// </summary>
    public void PasteTargetedTiles()
    {
        ManagerNullCheck();

        if ((copiedSelectedTiles == null || copiedSelectedTiles.Count <= 0))
        {
            return;
        }

        //paste in the tiles that were saved
        var seedCount = copiedSelectedTiles.Count;

        // Paste charges upgradeCost for each slot still missing, all at once. For example, with 4
        // unlocked, 7 copied tiles besides the home tile and a cost of 100, it costs 300 gold;
        // without enough gold nothing changes.
        var slotCount = copiedSelectedTiles.Contains(copiedHomePos) ? seedCount - 1 : seedCount;
        if (tilesUnlocked < slotCount)
        {
            //need to pay for the rest
            var needUnlock = slotCount - tilesUnlocked;
            if (manager.GoldCurrency >= upgradeCost * needUnlock)
            {
                manager.GoldCurrency -= (upgradeCost * needUnlock);
                tilesUnlocked += needUnlock;
                CheckTilesRemaining();
            }
            else
            {
                manager.Popup_NotEnoughMoney();
                return;
            }
        }

        // A fresh list, so shifting the cells below leaves the clipboard untouched.
        selectedTiles = new(copiedSelectedTiles);

        tilePositions.Clear();
        selectedTileTilemap.ClearAllTiles();

        // Example: copied home (2,2) and this home (10,5) give a shift of (8,3), so copied cell
        // (3,2) lands on (11,5) and is outlined at (1,0).
        var difference = homePos - copiedHomePos;

        if (seedCount > 0)
        {
            for (int i = 0; i < seedCount; i++)
            {
                selectedTiles[i] += difference;

                var vec2 = selectedTiles[i];

                var tileData = manager.GetFarmTileAt(vec2.x, vec2.y);

                if (tileData != null)
                {
                    tilePositions.Add(tileData);

                    if (vec2 != homePos)
                    {
                        selectedTileTilemap.SetTile((Vector3Int)(vec2 - homePos), outlineTile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the menu through EnableUI, which closes it when it is open, lets the building handle
    /// its interaction, then hides the range.
    /// </summary>
    public void ForceCloseUI()
    {
        EnableUI();
        myRef.Interact();
        HoverShowRange(false);
    }


    /// <summary>
    /// Last cell handled during a drag. A release or the start of edit mode resets it to
    /// Manager.outsideTheMapBase.
    /// </summary>
    Vector2Int tileLastChecked;

    /// <summary>
    /// False until the first cell of a drag fixes forceBuy for the rest of that drag.
    /// </summary>
    bool firstTileAutoSeederCheck;

    bool checkedAllSeederTiles;
    /// <summary>
    /// True when the current drag adds cells, and false when it removes them.
    /// </summary>
    bool forceBuy;

    /// <summary>
    /// outlineTile marks this seeder's cells, and warningTile marks other seeders' cells during
    /// edit mode.
    /// </summary>
    public TileBase outlineTile;
    public TileBase warningTile;
    public TileBase outlineWithWarningTile;
}
