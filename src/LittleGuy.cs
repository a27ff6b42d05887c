/*
 * Drives one farm worker through a task cycle. SetTask stores a target tile, a task kind and
 * optional objects, and Update then calls GrabPath, which asks the Seeker for a route.
 * OnPathComplete stores that route and decides whether the target can be reached. FixedUpdate
 * moves the rigidbody along the waypoints through PathMovement, which hands each step to TaskStuff
 * for facing and for the arrival check. On arrival, StartAnim sets the animator and repeats
 * AnimationTime every fixed step until animTime runs out, and CompleteTask then applies the result
 * through Manager, grants experience, releases held items and may chain a follow-up task. The same
 * component also runs the level and fishing experience curves, meetups with a partner, and the
 * squish, emotion and drag-and-drop visuals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;
using UnityEngine.Rendering;
using TMPro;
using System.Linq;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;

using Pathfinding;

/// <summary>
/// Awake and Start look up SortingGroup, Rigidbody2D and Seeker on this object. Awake also
/// dereferences hatRender, emotionRender and voiceBox straight away, so those must be assigned
/// before the object wakes.
/// </summary>
public class LittleGuy : MonoBehaviour
{
    /// <summary>
    /// Source pool that GetFishItemsCatchable filters when a fish is caught. Every entry must carry
    /// linkedFishData, because the filter and the weighted pick read it without a null check.
    /// </summary>
    public List<Item> catchableFishItemList = new List<Item>();

    /// <summary>
    /// One carried object: its ItemRef component, the Item data read from that component, and the
    /// scene object. A Supply pickup also builds a stub with only item set, just to tell
    /// Manager.RemoveItems what to take out of storage.
    /// </summary>
    [System.Serializable]
    public class ItemHeld
    {
        public ItemRef itemRefComp;
        public Item item;
        public GameObject obRef;
    }

    /// <summary>
    /// Base stack size for a Supply pickup, which grows with the carry level as capacity +
    /// floor(level * LevelUpCarryAdd * capacity). For example, capacity 2, carry level 3 and add
    /// 0.2 give 2 + floor(1.2) = 3 items.
    /// </summary>
    public int carryCapacity = 1;
    /// <summary>
    /// World objects queued for a Carry task. AnimationTime picks them up from index 0, one per
    /// animation cycle, and removes each entry as it is taken.
    /// </summary>
    [SerializeField] protected List<GameObject> carryList = new List<GameObject>();
    /// <summary>
    /// Items currently stacked on the worker. The count sets each new item's stack height and the
    /// lettuce slowdown. CompleteTask empties it after releasing each item's tracker.
    /// </summary>
    [SerializeField] List<ItemHeld> objectsHeld = new List<ItemHeld>();
    /// <summary>
    /// Gate for the automatic path request in Update. GrabPath clears it, and finishing or
    /// advancing a task sets it again so the next target gets a path.
    /// </summary>
    [ReadOnlyAttribute][SerializeField] private bool taskCompleted = true;


    #region Animator Hashes
    /// <summary>
    /// Parameter names hashed once, so per-frame animator calls skip hashing strings. Each string
    /// must match a parameter in the animator controller, or the matching Set and Get calls do
    /// nothing.
    /// </summary>
    private static class AnimParams
    {
        public static readonly int Move = Animator.StringToHash("move");
        public static readonly int Pickup = Animator.StringToHash("pickup");
        public static readonly int Harvest = Animator.StringToHash("harvest");
        public static readonly int Watering = Animator.StringToHash("watering");
        public static readonly int Carry = Animator.StringToHash("carry");
        public static readonly int Fishin = Animator.StringToHash("fishin");
        public static readonly int Casting = Animator.StringToHash("casting");
        public static readonly int PullOutRod = Animator.StringToHash("pulloutRod");
        public static readonly int Reeling = Animator.StringToHash("reeling");
        public static readonly int ReelType = Animator.StringToHash("reelType");
        public static readonly int FillCan = Animator.StringToHash("fillCan");
        public static readonly int ActivelySitting = Animator.StringToHash("activelySitting");
        public static readonly int Sitting = Animator.StringToHash("sitting");
        public static readonly int SatDown = Animator.StringToHash("satDown");
        public static readonly int Talking = Animator.StringToHash("talking");
        public static readonly int Highfive = Animator.StringToHash("highfive");
        public static readonly int Waving = Animator.StringToHash("waving");
        public static readonly int ShowEmotion = Animator.StringToHash("showEmotion");
        public static readonly int EmotionType = Animator.StringToHash("emotionType");
        public static readonly int IdleType = Animator.StringToHash("idleType");
        public static readonly int Grabbed = Animator.StringToHash("grabbed");
        public static readonly int Shrug = Animator.StringToHash("shrug");
        public static readonly int InWater = Animator.StringToHash("inWater");
    }
    #endregion

    /// <summary>
    /// When set, StopThinkingCheck freezes the animator and shows the base sprite, and FixedUpdate
    /// stops moving the worker.
    /// </summary>
    public bool pauseAbilityToThink = false;
    /// <summary>
    /// Sprite captured in Awake and shown while thinking is paused.
    /// </summary>
    Sprite baseSprite;
    private bool animPaused = false;


    [Space(40)]
    public bool highlighted = false;
    public Manager.HighlightObject highlightObject;

    [ReadOnlyAttribute]
    public bool tookStep = false;
    [ReadOnlyAttribute]
    public bool playedStep = false;

    public string playerSetName;

    /// <summary>
    /// Organics workers boost crops they walk over (see ProcessTile). The four lettuce types set
    /// letucceMan in SetLittleGuyType.
    /// </summary>
    public GuyType type;
    /// <summary>
    /// When set, the next Supply pickup spawns carryRequested items instead of the capacity-based
    /// amount. The Supply step clears it again.
    /// </summary>
    [ReadOnlyAttribute]
    public bool carryLimit;
    [ReadOnlyAttribute]
    public int carryRequested;
    public bool able_Water;
    public bool able_Plant;
    public bool able_Carry;
    public bool able_Harvest;
    /// <summary>
    /// Focus flags steer the follow-up chaining at the end of CompleteTask and are toggled by
    /// SetFocus. enable_Fishing is toggled there too.
    /// </summary>
    public bool focus_Water;
    public bool focus_Plant;
    public bool focus_Carry;
    public bool focus_Harvest;
    public bool enable_Fishing;

    #region Level Up Stuff
    /// <summary>
    /// Each speed level adds levelup_SpeedAdd times walkSpeed to the base speed in
    /// WalkSpeedBaseCheck.
    /// </summary>
    [HideInInspector]
    public int levelup_SpeedUpgradeLevel = 0;
    [HideInInspector]
    public int levelup_CarryUpgradeLevel = 0;
    /// <summary>
    /// Fraction of walkSpeed added per speed level.
    /// </summary>
    private float levelup_SpeedAdd = 0.06f;
    /// <summary>
    /// Fraction of carryCapacity added per carry level. The sum is floored when the Supply count is
    /// taken.
    /// </summary>
    private float levelup_CarryAdd = 0.2f;
    /// <summary>
    /// Experience needed for the next level, rewritten by RecalcLevelupTargetExp.
    /// </summary>
    private int levelup_TargetExpMax = 0;
    /// <summary>
    /// Seconds since LevelUpExp was last assigned. The experience bar eases toward the new value
    /// during the first 0.45 s.
    /// </summary>
    [ReadOnlyAttribute][SerializeField]
    private float levelup_ExpTimer = 0f;
    /// <summary>
    /// Start value of the eased experience bar, recorded in CompleteTask just before experience is
    /// added.
    /// </summary>
    [ReadOnlyAttribute][SerializeField]
    private int levelup_PreviousExpValue = 0;
    /// <summary>
    /// Displayed experience, eased from the previous value to the current one in Update and reset
    /// to 0 on a level up.
    /// </summary>
    [ReadOnlyAttribute][SerializeField]
    private float levelup_ExpSlowValue = 0f;
    [ReadOnlyAttribute]
    public int levelup_ExpValue = 0;

    [ReadOnlyAttribute]
    public int levelup_CurrentLevel = 0;

    [ReadOnlyAttribute]
    public int levelup_UsedLevels = 0;
    /// <summary>
    /// Assigning through the setter restarts the bar easing by zeroing the timer.
    /// </summary>
    public int LevelUpExp
    {
        get => levelup_ExpValue;
        set
        {
            levelup_ExpTimer = 0;
            levelup_ExpValue = value;
        }
    }
    public int LevelUpTargetExp
    {
        get => levelup_TargetExpMax;
    }
    public float LevelUpSlowExp
    {
        get => levelup_ExpSlowValue;
    }
    public int LevelUpCurrentLevel
    {
        get => levelup_CurrentLevel;
        set => levelup_CurrentLevel = value;
    }
    /// <summary>
    /// Levels already spent on upgrades. FixedUpdate spends the gap to levelup_CurrentLevel, one
    /// level per step while auto level is on.
    /// </summary>
    public int LevelUpUsedLevels
    {
        get => levelup_UsedLevels;
        set => levelup_UsedLevels = value;
    }
    public int LevelUpSpeedLevel
    {
        get => levelup_SpeedUpgradeLevel;
        set
        {
            levelup_SpeedUpgradeLevel = value;
        }
    }
    public int LevelUpCarryLevel
    {
        get => levelup_CarryUpgradeLevel;
        set => levelup_CarryUpgradeLevel = value;
    }
    public float LevelUpCarryAdd
    {
        get => levelup_CarryAdd;
        set => levelup_CarryAdd = value;
    }
    public float LevelUpSpeedAdd
    {
        get => levelup_SpeedAdd;
        set => levelup_SpeedAdd = value;
    }

    #endregion

    public SpriteRenderer spriteRenderer;
    public SpriteRenderer bucketRenderer;
    public AnimationClip putdownClip;
    /// <summary>
    /// Throttle for the harvest particles in Update. It only advances while the worker stands near
    /// a plant's tile centre and fires once it passes 0.2 s.
    /// </summary>
    private float timer = 0;


    /// <summary>
    /// Base walking speed set per type. EnableMove also writes it to the animator speed until
    /// PathMovement replaces that with the actual speed.
    /// </summary>
    public float walkSpeed;

    /// <summary>
    /// Extra speed fraction, 0.1 while the current tile has flooring and 0 otherwise.
    /// </summary>
    [ReadOnlyAttribute][SerializeField]
    private float speedAdd = 0f;

    /// <summary>
    /// Target tile corner. Most path and facing targets add 0.5 on each axis to reach the tile
    /// centre.
    /// </summary>
    [SerializeField]
    protected Vector2 targetPos;
    /// <summary>
    /// Floored copies of targetPos, rewritten only by SetFlooredTilePos, so they go stale if
    /// targetPos is assigned without that call.
    /// </summary>
    [SerializeField]
    protected Vector2Int targetPosFlooredInt;
    [SerializeField]
    protected int targetPosFlooredX;
    [SerializeField]
    protected int targetPosFlooredY;
    /// <summary>
    /// Single object tied to the task, such as a seed bed or a carry item. Carry uses it before the
    /// carryList queue.
    /// </summary>
    [SerializeField]
    protected GameObject objectRef;
    public bool doingTask = false;
    [SerializeField]
    protected TasksToAccomplish taskToAccomplish;
    /// <summary>
    /// Request whose count of items waiting to be retrieved drops by the Supply amount.
    /// </summary>
    [ReadOnlyAttribute]
    public Manager.RequestedItem requestRef;
    [SerializeField]
    private Rigidbody2D rb2D;
    public Animator anim;
    
    public TMP_Text actionTextRef;
    public TMP_InputField nameTextRef;
    /// <summary>
    /// Mirrors the animator's move bool so EnableMove only fires on a change.
    /// </summary>
    bool move = false;
    [SerializeField]
    bool grabItem = false;
    /// <summary>
    /// Seconds of task animation left. AnimationTime counts it down each fixed step and finishes
    /// the task when it reaches zero.
    /// </summary>
    float animTime;

    /// <summary>
    /// Tile flags chosen in ProcessTile, used by FootStepPlay to pick water, dirt or concrete
    /// footsteps.
    /// </summary>
    bool onWaterTile = false;
    bool onDirt = false;

    /// <summary>
    /// Tile last handed to ProcessTile. Tile effects run only when the floored position moves to a
    /// different tile.
    /// </summary>
    Vector2Int lastTile;

    Seeker seeker;
    [ReadOnlyAttribute][SerializeField]
    private bool searchingForPath = false;
    [ReadOnlyAttribute][SerializeField]
    private bool reachedEndOfPath = false;
    /// <summary>
    /// Radius within which a waypoint counts as reached. Awake squares it into
    /// sqrNextWaypointDistance, so a runtime change also needs that value recomputed.
    /// </summary>
    public float nextWaypointDistance = 0.2f;
    public Path path;
    public float sqrNextWaypointDistance;
    int currentWaypoint = 0;
    Vector2 directionOfMovement;

    /// <summary>
    /// While set, PathMovement does not clear reachedEndOfPath at the start of a step.
    /// </summary>
    [SerializeField]
    private bool forcedPathGrab = false;

    BuildingRef buildingToInteractWith;
    /// <summary>
    /// Building a Supply task walks to and takes items from. A storage drop-off may replace it with
    /// the nearest market.
    /// </summary>
    BuildingRef marketRef;
    Item itemTypeToGrab;

    #region Squish Spring Calculation
    /// <summary>
    /// Spring pair for the squish effect. Squishing creates it lazily on its first tick, and Squish
    /// only resets it once it exists.
    /// </summary>
    bool setSquishSpring = false;
    float squishTime = 0f;
    Manager.SpringValue squishSpringX;
    Manager.SpringValue squishSpringY;
    bool s_Squish = false;
    #endregion

    #region UI Button Logic
    public ButtonHover buthover;
    #endregion

    Manager manager;
    
    int childCount;

    /// <summary>
    /// Set by code outside this class while the player drags the worker. Update compares it with
    /// internalHold so HoldCheck runs once per change.
    /// </summary>
    public bool currentlyHeld = false;
    private bool internalHold = false;
    /// <summary>
    /// Running GrabMove coroutine, kept so HoldCheck can stop it before starting another.
    /// </summary>
    Coroutine routine;

    /// <summary>
    /// Resting local position of the shadow, captured in Awake and used as the drop target in
    /// GrabMove.
    /// </summary>
    Vector2 localShadowPos;
    public Transform shadowObject;
    /// <summary>
    /// True while the drop animation in GrabMove runs. Update and FixedUpdate both skip their work
    /// until it clears.
    /// </summary>
    bool shadowAdjusting = false;
    public SortingGroup sortingGroup;
    public float shadowHeight;

    /// <summary>
    /// Tile data from the last ProcessTile, used by Update to decide whether walking should shake a
    /// plant.
    /// </summary>
    private Manager.FarmTileData currentData;

    /// <summary>
    /// Cleared at the start of every Update and set again while a task has a path or a pending
    /// request. FixedUpdate moves the worker only when it is set.
    /// </summary>
    public bool calcPath = false;
    public bool needsOverworkedDrain = false;

    public bool lineSnapped = false;

    /// <summary>
    /// Fishing progress. reelinTime is the total reel length, reelFullTimer the time reeled so far,
    /// reelsnapTimer the 5 s window for the snap roll, and reelTimer the 0.8333 s window for
    /// changing the reel animation. CompleteTask resets them all.
    /// </summary>
    public float reelinTime = 0;
    public float reelFullTimer = 0;
    public float reelsnapTimer = 0;
    public float reelTimer = 0;
    public bool pulledOutRod = false;
    public bool casted = false;
    public bool reeling = false;
    public bool pickedFish = false;
    public bool fishingDone = false;
    public float fishHoldTimer = 0f;
    public float rodCastTime = 0f;

    public Sprite fishSprite;
    public GameObject spawnedFishObj;

    /// <summary>
    /// Tile a Fishing task targets. AnimationTime uses it to abort on non-water tiles, and
    /// CompleteTask clears its targeted flag.
    /// </summary>
    Manager.FarmTileData targettedTileData;

    /// <summary>
    /// Vertical lift applied while on a bridge. PathMovement adds it before MovePosition, and the
    /// next FixedUpdate removes it first so it never stacks.
    /// </summary>
    public static Vector2 yAdjust = new Vector2(0, 0.125f);
    /// <summary>
    /// Shore placement for a FillCan task. bottomSideShore shifts the target upward, and
    /// shoreSideSet makes StartAnim face wateringCanForceFlipDirection and then clear both flags.
    /// </summary>
    public bool shoreSideSet = false;
    public bool wateringCanForceFlipDirection = false;
    public bool bottomSideShore = false;
    /// <summary>
    /// Successful waterings since the last refill. When it reaches wateringCanFillAmount (30),
    /// CompleteTask sends the worker to the nearest shore tile.
    /// </summary>
    public int waterCanFillUses = 0;
    int wateringCanFillAmount = 30;

    /// <summary>
    /// Receives the same mirror scale as the root in Flipped. Carried items are parented to it
    /// during Carry pickups.
    /// </summary>
    public Transform antiFlipper;

    bool flipped = false;
    /// <summary>
    /// The setter always writes both scales, even when the value is unchanged. Squishing also
    /// writes localScale, which is why Squish reads the facing sign back from localScale.x.
    /// </summary>
    bool Flipped
    {
        get => flipped;
        set
        {
            flipped = value;
            if (value)
            {
                var flip = new Vector3(-1f, 1f, 1f);
                tTransform.localScale = flip;
                antiFlipper.localScale = flip;
            }
            else
            {
                var flip = Vector3.one;
                tTransform.localScale = flip;
                antiFlipper.localScale = flip;
            }
        }
    }

    /// <summary>
    /// Fishing level and experience. Update raises the level when the current amount reaches the
    /// target and keeps the overflow.
    /// </summary>
    public int currentFishingLevel = 0;
    public int fishing_ExpTarget = 0;
    public int fishing_ExpCurrent = 0;

    public Transform hatHolder;
    public SpriteRenderer hatRender;
    #region Emotion Render Vars
    public SpriteRenderer emotionRender;
    private GameObject emotionRenderOb;
    private Transform emotionRenderTrans;
    Coroutine emotionMoveRoutine;
    Coroutine emotionAnimationTracker;
    #endregion

    [SerializeField]
    private Transform hatChild;

    #region Hangout Queue
    /// <summary>
    /// Meetup state shared with a partner. Partners write each other's guyInteractionTimeSet,
    /// guyInteractionTime, passedBackInteractionFinish, waitForOthersSpeech and otherTalkingTime
    /// fields directly.
    /// </summary>
    public MeetupInteractionTypes meetupType;
    public bool forceFlippedAtMeetup = false;
    public LittleGuy fellaToMeet;
    public Animal animalToMeet;
    public bool atMeetupLocation = false;
    public bool passedBackInteractionFinish = false;
    public bool nonTalkingInteractionDone = false;
    public bool guyInteractionTimeSet = false;
    public float guyInteractionTime = 0f;
    bool wasSitting = false;
    bool guyReactionTimeSet;
    float guyReactionTime;
    bool currentlyTalking = false;
    /// <summary>
    /// Turn-taking while talking. A speaking partner sets waitForOthersSpeech and otherTalkingTime
    /// here so this worker holds its own reaction until the time runs out.
    /// </summary>
    bool forceVocalResponse;
    bool waitForOthersSpeech;
    float otherTalkingTime;

    public bool waitingForPossibleMeetup = false;
    public float waitingTime = 0f;

    public AudioFadeKeeper audioKeeper;
    public AudioSource voiceBox;

    /// <summary>
    /// Randomised in Awake to give each worker its own voice. The speed is the gap between
    /// syllables in TalkForSeconds, and the pitch scales every syllable.
    /// </summary>
    [ReadOnlyAttribute][SerializeField]
    private float talkingSpeed;
    [ReadOnlyAttribute][SerializeField]
    private float talkingPitch;
    #endregion

    #region OrganicsTimer
    /// <summary>
    /// Grows by one frame's delta each time ProcessTile runs, which happens only when the worker
    /// enters a new tile. It builds up with tile changes, not elapsed time, before the 8 s
    /// threshold.
    /// </summary>
    float organicsBoostTime = 0;
    #endregion

    public bool equippedHat = false;
    /// <summary>
    /// Set for the Romaine, Kale, Cabbage and Radicchio types. Each held item then slows the worker
    /// by a factor of 0.7.
    /// </summary>
    bool letucceMan = false;
    CosmeticData cosmetic_Hat;
    /// <summary>
    /// Assigning a hat immediately updates the hat renderer through HandleEquip, and null hides it.
    /// </summary>
    public CosmeticData CosmeticHat { get { return cosmetic_Hat; } set { cosmetic_Hat = value; HandleEquip(); } }
    /// <summary>
    /// Returns the height offset for the next stacked item: 0 when carrying is true, otherwise 0.4
    /// per item already held. For example, three held items and false give 1.2.
    /// </summary>
    private float GetHeightOfHeldItemStack(bool carrying)
    {
        //conventionHeight Offset = 0.4f 
        int i = carrying ? 0 : objectsHeld.Count;
        return i * 0.4f;
    }

    Coroutine harvestParticleRoutine;
    public Transform tTransform;


    /// <summary>
    /// Auto-level alternates upgrades. autoLevelType 0 buys speed and 1 buys carry, and
    /// autoLevelCurrentAmount counts purchases in the current run against the Manager targets.
    /// </summary>
    public bool autoLevelEnabled = false;
    [ReadOnlyAttribute]
    public bool inWater = false;
    [ReadOnlyAttribute]
    public bool onBridge = false;
    [ReadOnlyAttribute]
    public int autoLevelType = 0;
    [ReadOnlyAttribute]
    public int autoLevelCurrentAmount = 0;
    /// <summary>
    /// Facing sign (+1 or -1) that the squish springs return to.
    /// </summary>
    float targetXSquish;


    /// <summary>
    /// Read-only views of the task, target, remaining animation time and waypoint index for code
    /// outside this class.
    /// </summary>
    public TasksToAccomplish GetTask { get { return taskToAccomplish; } }
    public Vector2 GetTarget { get { return targetPos; } }
    public float GetStall { get { return animTime; } }
    public int CurrentWaypoint { get { return currentWaypoint; } }

    /// <summary>
    /// Any non-zero value sets satDown true and zero sets it false, following Convert.ToBoolean on
    /// an int.
    /// </summary>
    public void SitDown(int value)
    {
        anim.SetBool(AnimParams.SatDown, System.Convert.ToBoolean(value));
    }

    /// <summary>
    /// Spends one level on the current auto-level branch. CheckForPassed runs before the purchase,
    /// in case the Manager targets dropped, and after it, to switch branches once a run is
    /// complete. For example, speed target 3, carry target 1, type 0 and amount 2: speed rises, the
    /// amount becomes 3, and the type switches to carry with the amount reset. Any exception is
    /// logged and swallowed, and the experience target is recomputed either way.
    /// </summary>
    public void AutoLevel()
    {
        try
        {
            RecalcLevelupTargetExp();
            if (!autoLevelEnabled) { return; }
            ManagerNullCheck();
            var speedTarget = manager.autoLevel_Speed;
            var carryTarget = manager.autoLevel_Carry;
            CheckForPassed(autoLevelType, speedTarget, carryTarget);
            if (autoLevelType == 0)
            {
                LevelUpSpeedLevel++;
            }
            else
            {
                LevelUpCarryLevel++;
            }

            autoLevelCurrentAmount++;
            LevelUpUsedLevels++;
            CheckForPassed(autoLevelType, speedTarget, carryTarget);
            WalkSpeedBaseCheck();
        }
        catch (Exception)
        {
            Debug.Log("Error in autolevel LittleGuy");
        }
        RecalcLevelupTargetExp();
    }

    /// <summary>
    /// Used to Reset the Current Auto Level Increment
    /// </summary>
    /// <param name="type">Type of Autolevel being done (0=speedLevel, 1=carryLevel)</param>
    /// <param name="speed">Lvl Up Target for Speed Level</param>
    /// <param name="carry">Lvl Up Target for Carry Level</param>
    private void CheckForPassed(int type, int speed, int carry)
    {

        if (type == 0)
        {
            if (autoLevelCurrentAmount >= speed)
            {
                autoLevelCurrentAmount = 0;
                autoLevelType = 1;
            }
        }
        else
        {
            if (autoLevelCurrentAmount >= carry)
            {
                autoLevelCurrentAmount = 0;
                autoLevelType = 0;
            }
        }
    }

    /// <summary>
    /// Returns true only on the call that had to look the manager up. Update and FixedUpdate skip
    /// that one frame, and the lookup can still leave manager null if none exists.
    /// </summary>
    bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        return false;
    }

    

    /// <summary>
    /// tTransform is cached first because everything below uses it. The shadow is found by the
    /// child name "Shadow", and the voice gets a random speed and pitch. voiceBox is added to
    /// AudioManager.manualAddedFade, and the waypoint radius is squared for the distance tests.
    /// Speed and both experience targets are computed so they are valid before the first Update.
    /// </summary>
    private void Awake()
    {
        tTransform = transform;
        ManagerNullCheck();
        if (baseSprite == null)
        {
            if (spriteRenderer == null)
            {
                spriteRenderer = GetComponent<SpriteRenderer>();
            }
            baseSprite = spriteRenderer.sprite;
        }
        if (shadowObject == null)
        {
            shadowObject = tTransform.Find("Shadow");
        }
        localShadowPos = shadowObject.transform.localPosition;
        sortingGroup = GetComponent<SortingGroup>();
        rb2D = GetComponent<Rigidbody2D>();


        // Hat and Emotion
        hatChild = hatRender.transform;
        emotionRenderOb = emotionRender.gameObject;
        emotionRenderTrans = emotionRender.transform;


        talkingSpeed = UnityEngine.Random.Range(0.2f, 0.3f);
        talkingPitch = UnityEngine.Random.Range(0.55f, 1.4f);
        AudioManager.manualAddedFade.Add(voiceBox.gameObject);

        sqrNextWaypointDistance = nextWaypointDistance * nextWaypointDistance;
        WalkSpeedBaseCheck();
        RecalcFishingExpTarget();
        RecalcLevelupTargetExp();
    }

    /// <summary>
    /// The Seeker is fetched here, not in Awake. On the first enable OnEnable runs before Start and
    /// finds seeker null, so this subscription covers the first path result.
    /// </summary>
    void Start()
    {
        ManagerNullCheck();
        seeker = GetComponent<Seeker>();
        // This handler is removed in OnDisable and added again in OnEnable once the seeker is
        // known, so a worker that is disabled and re-enabled still receives path results.
        seeker.pathCallback += OnPathComplete;
    }
    /// <summary>
    /// Base speed = (walkSpeed + speed level * SpeedAdd * walkSpeed) * (1 + speedAdd). For example,
    /// walkSpeed 1, speed level 2, add 0.06 and standing on flooring give 1.12 * 1.1 = 1.232. It
    /// must be called again whenever one of those inputs changes.
    /// </summary>
    public void WalkSpeedBaseCheck()
    {
        walkSpeedBase = (walkSpeed + levelup_SpeedUpgradeLevel * levelup_SpeedAdd * walkSpeed) * (1f + speedAdd);
    }
    /// <summary>
    /// Shows the hat's main sprite when one is set, and clears and hides the renderer otherwise.
    /// </summary>
    void HandleEquip()
    {
        if (cosmetic_Hat != null)
        {
            hatRender.sprite = cosmetic_Hat.mainSprite;
            hatRender.gameObject.SetActive(true);
            equippedHat = true;
        }
        else
        {
            hatRender.sprite = null;
            equippedHat = false;
            hatRender.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Plays a random squeak if audio is ready, snaps the scale back to the facing sign, and
    /// restarts the spring animation. Any running Squishing repeat is cancelled first, so rapid
    /// squishes restart the animation instead of stacking.
    /// </summary>
    public void Squish()
    {
        if (Manager.audioManagerSet)
        {
            var audManag = Manager.audioManager;
            var sounds = audManag.personSqueek;
            Manager.audioManager.PlayAudio_SoundEffect(sounds[UnityEngine.Random.Range(0, sounds.Length)],
                0.7f, "guy_squish", null, null, false, false, 2);
        }
        targetXSquish = tTransform.localScale.x < 0 ? -1f : 1f;
        tTransform.localScale = new Vector3(targetXSquish, 1, 1);

        if (IsInvoking("Squishing")) { CancelInvoke("Squishing"); }
        s_Squish = true;
        squishTime = 0f;

        #region Squish Calc
        if (setSquishSpring)
        {
            squishSpringX.currentValue = targetXSquish;
            squishSpringX.targetValue = targetXSquish;
            squishSpringY.currentValue = 1f;
            squishSpringY.targetValue = 1f;
        }

        #endregion

        InvokeRepeating("Squishing", 0f, Time.fixedDeltaTime);
        Journal.UpAchievementStat(AchievementStat.squeaks, wantPopup:false);

    }
    /// <summary>
    /// Runs every fixed step. For the first 0.12 s the springs aim at a wide, flat shape (x * 1.15,
    /// y 0.7), and after that at the rest scale. The repeat cancels itself once the scale equals
    /// the rest values and both spring velocities are at or below a tiny threshold.
    /// </summary>
    private void Squishing()
    {
        ManagerNullCheck();

        if (!setSquishSpring || squishSpringX == null || squishSpringY == null)
        {
            setSquishSpring = true;
            squishSpringX = new Manager.SpringValue
            {
                stiffness = 2510,
                damping = 17.2f,
                currentValue = targetXSquish
            };
            squishSpringY = new Manager.SpringValue
            {
                stiffness = 2510,
                damping = 17.2f,
                currentValue = 1f
            };
        }

        if (s_Squish)
        {
            squishTime += Time.fixedDeltaTime;
            squishSpringX.targetValue = 1.15f * targetXSquish;
            squishSpringY.targetValue = 0.7f;
            if (squishTime >= 0.12f)
            {
                s_Squish = false;
            }
        }
        else
        {
            squishSpringX.targetValue = targetXSquish;
            squishSpringY.targetValue = 1f;
            var currentScale = tTransform.localScale;
            if (currentScale.x == targetXSquish && squishSpringX.currentVelocity <= 0.00000001f
                && currentScale.y == 1f && squishSpringY.currentVelocity <= 0.00000001f)
            {
                squishTime = 0f;
                CancelInvoke("Squishing");
            }

        }

        // Both springs advance with a fixed 0.02 s step, so the squish timing does not follow
        // frame rate.
        Manager.SpringCalculation(squishSpringX, squishSpringX.targetValue, 0.02f);
        Manager.SpringCalculation(squishSpringY, squishSpringY.targetValue, 0.02f);

        tTransform.localScale =
            new Vector3(squishSpringX.currentValue, squishSpringY.currentValue, 0f);

    }

    /// <summary>
    /// Slides the emotion bubble up from 1.35 to 1.5 while growing it from 0.925 to 1. The Lerp
    /// factor is elapsed time over duration, so it reaches exactly 1 once time passes 0.15 s for
    /// position and 0.12 s for scale. With 0.02 s ticks the loop ends after about eight ticks.
    /// </summary>
    IEnumerator MoveInEmotion()
    {
        float target = 1.5f;
        float current = 1.35f;
        float timer = 0f;

        float currentScale = 0.925f;
        float targetScale = 1;

        emotionRenderTrans.localScale = Vector3.one * currentScale;
        emotionRenderTrans.localPosition = new Vector3(0, current, 0);
        emotionRenderOb.SetActive(true);
        do
        {
            yield return YieldCache._waitForSeconds0_02;
            timer += Time.fixedDeltaTime;
            current = Mathf.Lerp(current, target, timer / 0.15f);

            currentScale = Mathf.Lerp(currentScale, targetScale, timer / 0.12f);

            emotionRenderTrans.localPosition = new Vector3(0, current, 0);
            emotionRenderTrans.localScale = Vector3.one * currentScale;
        } while (!(current == target && currentScale == targetScale));
    }
    /// <summary>
    /// Reverse of MoveInEmotion. It drops the bubble from 1.5 to 1.2 and shrinks it to 0.8 over
    /// about 0.1 s, then hides the bubble object.
    /// </summary>
    IEnumerator MoveOutEmotion()
    {
        float target = 1.2f;
        float current = 1.5f;
        float timer = 0f;

        float currentScale = 1;
        float targetScale = 0.8f;

        emotionRenderTrans.localScale = Vector3.one * currentScale;
        emotionRenderTrans.localPosition = new Vector3(0, current, 0);
        do
        {
            yield return YieldCache._waitForSeconds0_02;
            timer += Time.fixedDeltaTime;
            current = Mathf.Lerp(current, target, timer / 0.1f);


            currentScale = Mathf.Lerp(currentScale, targetScale, timer / 0.1f);

            emotionRenderTrans.localPosition = new Vector3(0, current, 0);
            emotionRenderTrans.localScale = Vector3.one * currentScale;
        } while (!(current == target && currentScale == targetScale));
        emotionRenderOb.SetActive(false);
    }

    void ShowEmotion()
    {
        ShowEmotion(Emotions.Null);
    }
    /// <summary>
    /// Null picks a random value from 0 up to, but not including, the largest defined Emotions
    /// value. Nothing is shown unless ReactionManager has data for the chosen value. Otherwise the
    /// sprite and animator are set, both tracking coroutines restart, and DisableEmotion is
    /// scheduled 4 to 5 s later.
    /// </summary>
    void ShowEmotion(Emotions emotion = Emotions.Null)
    {
        ReactionManager.EmotionData data;
        if (emotion == Emotions.Null)
        {
            var temp = Enum.GetValues(typeof(Emotions)).Cast<Emotions>().Max();
            emotion = (Emotions)UnityEngine.Random.Range(0, (int)temp);
        }
        if (ReactionManager.instance.emotionHolder.TryGetValue(emotion, out data))
        {
            emotionRender.sprite = data.spriteRef;
            anim.SetTrigger(AnimParams.ShowEmotion);
            anim.SetInteger(AnimParams.EmotionType, data.emotionAnimNumber);
            
            if (emotionMoveRoutine != null) { StopCoroutine(emotionMoveRoutine); }
            emotionMoveRoutine = StartCoroutine(MoveInEmotion());
            if (emotionAnimationTracker != null) { StopCoroutine(emotionAnimationTracker); }
            emotionAnimationTracker = StartCoroutine(CheckFinishEmotion());


            float time = UnityEngine.Random.Range(4f,5f);
            Invoke("DisableEmotion", time);
            
        }
    }
    /// <summary>
    /// Polls every 0.02 s until the showEmotion parameter reads false and the current state has
    /// played through (normalized time 1 or more), then resets the emotion type to -1.
    /// </summary>
    IEnumerator CheckFinishEmotion()
    {
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            if (!anim.GetBool(AnimParams.ShowEmotion))
            {
                if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) { break; }
                else { continue; }
            }
            else
            {
                continue;
            }
        }
        anim.SetInteger(AnimParams.EmotionType, -1);
    }
    /// <summary>
    /// Clears the emotion type and slides the bubble out, replacing any slide still running.
    /// </summary>
    void DisableEmotion()
    {
        anim.SetInteger(AnimParams.EmotionType, -1);

        if (emotionMoveRoutine != null) { StopCoroutine(emotionMoveRoutine); }
        emotionMoveRoutine = StartCoroutine(MoveOutEmotion());
    }


    public void StartPathExternal()
    {
        GrabPath();
    }


    /// <summary>
    /// Stores the requested target in targetPosCheck, which OnPathComplete and TaskStuff later use
    /// for reachability tests. The result arrives later through OnPathComplete.
    /// </summary>
    void StartPath(Vector3 targetLocation)
    {
        searchingForPath = true;
        targetPosCheck = targetLocation;
        seeker.StartPath(tTransform.position, targetLocation);
    }

    #region Path Cooldowns
    [ReadOnlyAttribute]
    public float maxTimeWithoutProgress = 1.5f; // seconds before we intervene
    [ReadOnlyAttribute]
    public Vector3 lastPathCheckPos = Vector3.zero;
    /// <summary>
    /// Seconds a stuck worker waits before TaskStuff clears the unreachable flag and asks for a new
    /// path.
    /// </summary>
    [ReadOnlyAttribute]
    public float unreachableRecheckCooldown = 3f; // check every 3 seconds instead of every frame
    /// <summary>
    /// Target of the most recent path request. The reachability checks compare the worker's
    /// position against it.
    /// </summary>
    [ReadOnlyAttribute]
    public Vector3 targetPosCheck;
    [ReadOnlyAttribute]
    public bool atEndOfWalkablePath;
    /// <summary>
    /// Set by OnPathComplete when no walkable connection exists and the target is more than 1 unit
    /// away. While it holds along with the two end flags, TaskStuff runs its stuck handling.
    /// </summary>
    [ReadOnlyAttribute]
    public bool taskPositionUnreachable;
    /// <summary>
    /// Set once stuck handling has stopped the worker. It keeps the first-stop setup from
    /// repeating, and a new path result clears it.
    /// </summary>
    [ReadOnlyAttribute]
    public bool checkedStuckWaitForMovementOrSomethingToChange;
    [ReadOnlyAttribute]
    public bool hasReachedEndOfWalkablePath;
    [ReadOnlyAttribute]
    public float pathProgressTimer;
    [ReadOnlyAttribute]
    public float unreachableRecheckTimer;
    [ReadOnlyAttribute]
    public bool madeItThroguhEnd;
    #endregion

    /// <summary>
    /// Empty or missing paths just clear the search flags and return. Otherwise the walkable nodes
    /// nearest the worker and the target are compared with PathUtilities.IsPathPossible, which
    /// reports whether they share a connected area. For example, a worker at (0,0) with an
    /// unconnected target at (0.6,0.7) has a squared distance of 0.85, which is within 1, so the
    /// target is not marked unreachable.
    /// </summary>
    void OnPathComplete(Path p)
    {
        #region Path Variables

        if (p.error)
        {
            Debug.Log("! PATH ERROR !");
        }
        else if (p != null)
        {
            var vPath = p.vectorPath;

            if (p.path != null || vPath != null || vPath.Count > 0)
            {
                path = p;
                currentWaypoint = 0;
                checkedStuckWaitForMovementOrSomethingToChange = false;
            }
        }
        if (p == null || p.path == null || p.vectorPath == null || p.vectorPath.Count <= 0)
        {
            searchingForPath = false;
            forcedPathGrab = false;
            Debug.Log("Returned Completely Empty Path");
            return;
        }

        // Restricts the nearest-node lookups to walkable nodes, so a blocked tile under the worker
        // or the target does not count as a start or end.
        var nn = NNConstraint.Default;
        nn.constrainWalkability = true;
        nn.walkable = true;
        if (tTransform == null) { tTransform = transform; }
        var startPos = tTransform.position;

        AstarPath api = AstarPath.active;
        var startNode = api.GetNearest(startPos, nn).node;
        var endNode = api.GetNearest(targetPosCheck, nn).node;

        if (startNode == null || endNode == null || !PathUtilities.IsPathPossible(startNode, endNode))
        {
            // A Carry target whose object lies outside the grid bounds is never flagged
            // unreachable, because the object can still be approached from the graph's edge.
            bool carryOutsideGraph = false;
            if (taskToAccomplish == TasksToAccomplish.Carry)
            {
                if (carryList != null && carryList.Count > 0 && (carryList[0] != null && !IsInsideGraph(carryList[0].transform.position))
                    || objectRef != null && !IsInsideGraph(objectRef.transform.position))
                {
                    taskPositionUnreachable = false;
                    carryOutsideGraph = true;
                }
            }

            if (!carryOutsideGraph)
            {
                float checkFloat = 1f * 1f;
                if ((startPos - targetPosCheck).sqrMagnitude > checkFloat)
                {
                    taskPositionUnreachable = true;
                }
                else
                {
                    taskPositionUnreachable = false;
                }
            }
        }
        else
        {
            taskPositionUnreachable = false;
        }

        #endregion
        searchingForPath = false;
        forcedPathGrab = false;
    }

    /// <summary>
    /// Tests x and z against the grid's axis-aligned extent around its centre, ignoring y. For
    /// example, width 100, depth 80, node size 1 and centre (50,0,40) accept x from 0 to 100 and z
    /// from 0 to 80.
    /// </summary>
    private bool IsInsideGraph(Vector3 worldPos)
    {
        GridGraph grid = AstarPath.active.data.gridGraph;
        Vector3 graphSize = new Vector3(grid.width * grid.nodeSize, 0, grid.depth * grid.nodeSize);
        Vector3 graphMin = grid.center - (graphSize * 0.5f);
        Vector3 graphMax = graphMin + graphSize;

        return (worldPos.x >= graphMin.x && worldPos.x <= graphMax.x &&
                worldPos.z >= graphMin.z && worldPos.z <= graphMax.z);
    }

    /// <summary>
    /// Skips the frame in which the manager was first found, and does nothing while moving is not
    /// allowed. The bridge lift from the last step is removed before movement so PathMovement
    /// starts from the ground position. Levels gained but not yet spent are handed to AutoLevel, or
    /// only refresh the experience target when auto level is off.
    /// </summary>
    private void FixedUpdate()
    {
        if (ManagerNullCheck()) { return; }
        if (!calcPath || pauseAbilityToThink || currentlyHeld || internalHold || shadowAdjusting) { return; }
        if (!manager.Started) { return; }
        if (movedUp) { rb2D.position -= yAdjust; movedUp = false; }
        PathMovement(rb2D.position);

        if (LevelUpUsedLevels < levelup_CurrentLevel)
        {
            if (autoLevelEnabled)
            {
                AutoLevel();
            }
            else
            {
                RecalcLevelupTargetExp();
            }
        }
    }
    bool movedUp = false;
    float walkingSpeedActual;
    float walkSpeedBase;
    float idleTime;
    bool picked;
    /// <summary>
    /// Advances through every waypoint already within the radius in one step. At the last one it
    /// flags the end, resets the index and calls TaskStuff, which starts the task animation. The
    /// rigidbody then moves toward the current waypoint, and the path is dropped at the end so
    /// Update can request the next one.
    /// </summary>
    void PathMovement(Vector3 pos)
    {
        #region Path Movement
        if (path == null)
        {
            return;
        }
        if (!forcedPathGrab)
        {
            reachedEndOfPath = false;
        }
        var vectorPath = path.vectorPath;
        float sqrDistanceToWaypoint;

        while (true)
        {
            // Check if we are close enough to the next waypoint
            // If we are, proceed to follow the next waypoint

            sqrDistanceToWaypoint = (pos - vectorPath[currentWaypoint]).sqrMagnitude;
            if (sqrDistanceToWaypoint < sqrNextWaypointDistance)
            {
                // Check if there is another waypoint or if we have reached the end of the path
                if (currentWaypoint + 1 < vectorPath.Count)
                {
                    currentWaypoint++;
                    continue;
                }
                else
                {
                    // Set a status variable to indicate that the agent has reached the end of the path.
                    reachedEndOfPath = true;
                    currentWaypoint = 0;
                    TaskStuff(pos);
                    break;
                }
            }
            else
            {
                break;
            }
        }

        // Slow down smoothly upon approaching the end of the path
        // This value will smoothly go from 1 to 0 as the agent approaches the last waypoint in the path.
        var speedFactor = reachedEndOfPath ? Mathf.Sqrt(sqrDistanceToWaypoint / sqrNextWaypointDistance) : 1f;

        // Direction to the next waypoint
        // Normalize it so that it has a length of 1 world unit
        Vector3 dir = (vectorPath[currentWaypoint] - pos).normalized;



        // Wading caps speed at 65 % of base and never above 2. For example, base 4 gives 2 and
        // base 2 gives 1.3.
        float waterSpeed = inWater ? Mathf.Min(2f, walkSpeedBase * 0.65f) : walkSpeedBase;

        // Each held item multiplies base speed by 0.7, clamped between 0.55 and the water-adjusted
        // speed. For example, base 1.5 with two items gives 0.735.
        if (letucceMan && objectsHeld.Count > 0)
        {
            walkingSpeedActual = Mathf.Clamp(walkSpeedBase * Mathf.Pow(0.7f,objectsHeld.Count), 0.55f, waterSpeed);
        }
        else
        {
            walkingSpeedActual = waterSpeed;
        }
        
        // The animator plays at the walking speed, so step animations and foot events match the
        // movement.
        if (anim.speed != walkingSpeedActual)
        {
            anim.speed = walkingSpeedActual;
        }
        directionOfMovement = dir;

        pos += speedFactor * walkingSpeedActual * dir * Time.fixedDeltaTime;
        // Before the end, TaskStuff runs every step to keep the sprite facing the direction of
        // travel and to keep the walk animation on.
        if (!reachedEndOfPath)
        {
            TaskStuff(pos);
        }
        if (onBridge && !movedUp)
        {
            movedUp = true;
            pos += (Vector3)yAdjust;
        }
        rb2D.MovePosition(pos);

        if (reachedEndOfPath)
        {

            path = null;
        }
        #endregion
    }

    #region Unreachable Position Thing

    Vector3 lastTargetPos;

    /// <summary>
    /// Runs the stuck handling first when its three flags are set, and otherwise handles facing and
    /// arrival. Facing compares the worker's x with the current waypoint's x. When that waypoint
    /// shares its x with the final one, the task's own target x is used instead, so the worker ends
    /// up facing the thing it works on.
    /// </summary>
    void TaskStuff(Vector3 pos)
    {
        #region Stuck Checking
        // The block runs only when madeItThroguhEnd, taskPositionUnreachable and
        // hasReachedEndOfWalkablePath are all true. It repeats the connectivity test from the
        // worker's current position.
        if (madeItThroguhEnd && taskPositionUnreachable && hasReachedEndOfWalkablePath)
        {
            #region Look for Walkable Path Command
            madeItThroguhEnd = true;
            var nn = NNConstraint.Default;
            nn.constrainWalkability = true;
            nn.walkable = true;

            AstarPath gridGraph = AstarPath.active;
            var startNode = gridGraph.GetNearest(pos, nn).node;
            var endNode = gridGraph.GetNearest(targetPosCheck, nn).node;
            bool pathPossible = startNode != null && endNode != null && PathUtilities.IsPathPossible(startNode, endNode);
            #endregion

            if (!pathPossible)
            {
                if (taskToAccomplish == TasksToAccomplish.Carry)
                {
                    // As in OnPathComplete, a Carry object outside the grid bounds clears the flag
                    // and requests a fresh path at once.
                    if (carryList != null && carryList.Count > 0 && !IsInsideGraph(carryList[0].transform.position)
                        || objectRef != null && !IsInsideGraph(objectRef.transform.position))
                    {
                        taskPositionUnreachable = false;
                        GrabPath();
                        return;
                    }
                }


                float checkFloat = 1f * 1f;
                // Within 1 unit of the target, the worker is close enough to work, so the flag
                // clears and a new path is requested.
                if ((pos - targetPosCheck).sqrMagnitude <= checkFloat)
                {
                    taskPositionUnreachable = false;
                    GrabPath();
                    return;
                }
                else
                {
                    // On the first stuck step the worker stops without clearing calcPath. That
                    // keeps FixedUpdate calling PathMovement, and so this countdown, on later
                    // steps.
                    if (!checkedStuckWaitForMovementOrSomethingToChange)
                    {
                        checkedStuckWaitForMovementOrSomethingToChange = true;
                        unreachableRecheckTimer = unreachableRecheckCooldown;
                        DisableMove(true);
                        idleTime = UnityEngine.Random.Range(3f, 6f);
                        anim.SetInteger(AnimParams.IdleType, UnityEngine.Random.Range(0, 3));
                    }
                    else
                    {
                        // This runs inside FixedUpdate, where Time.deltaTime equals the fixed
                        // step. After unreachableRecheckCooldown seconds a new path is tried, and
                        // every 4 to 8 s an idle reaction plays meanwhile.
                        unreachableRecheckTimer -= Time.deltaTime;
                        if (unreachableRecheckTimer <= 0f)
                        {
                            unreachableRecheckTimer = unreachableRecheckCooldown;
                            taskPositionUnreachable = false;
                            checkedStuckWaitForMovementOrSomethingToChange = false;
                            GrabPath();
                            return;
                        }

                        idleTime -= Time.deltaTime;
                        if (idleTime <= 0f)
                        {
                            DoUnreachableAnimationCycle();
                            idleTime = UnityEngine.Random.Range(4f, 8f);
                        }

                    }
                    return;

                }
            }
            taskPositionUnreachable = false;
        }

        #endregion

        #region Animation Requests + Flipping the Sprite

        // Facing targets per task: building fronts use a 0.2 y offset, FillCan adds 0.3125 when
        // the shore is below, and the rest use the tile centre. GrabPath's FillCan path target
        // adds 0.375 instead.
        if (taskToAccomplish != TasksToAccomplish.Carry)
        {
            Vector3 targetCoord;
            switch (taskToAccomplish)
            {
                case TasksToAccomplish.GoToBuilding:
                    targetCoord = targetPos + new Vector2(0.5f, 0.2f);
                    break;
                case TasksToAccomplish.FillCan:
                    targetCoord = targetPos + new Vector2(.5f, 0.5f + (bottomSideShore ? 0.3125f : 0));
                    break;
                default:
                    targetCoord = targetPos + new Vector2(0.5f, 0.5f);
                    break;
            }
            if (reachedEndOfPath)
            {
                // The arrival check runs only while no AnimationTime repeat is active, so a task
                // animation is never started twice.
                if (!IsInvoking("AnimationTime"))
                {
                    StartAnim();
                }
            }
            else
            {
                var endCheck = path.vectorPath;
                var newXValue = endCheck[currentWaypoint].x;
                var compareX = (newXValue == endCheck[endCheck.Count - 1].x) ? targetCoord.x : newXValue;
                if (pos.x > compareX && !Flipped) { Flipped = true; }
                else if (pos.x < compareX && Flipped) { Flipped = false; }
                if (!move) { EnableMove(); }
            }
        }
        else
        {
            Vector3 target;
            // A Carry worker heads for the next object while any remain or nothing is held yet,
            // and otherwise toward the drop-off building.
            if (carryList.Count > 0 || objectsHeld.Count == 0)
            {
                target = objectRef != null ? objectRef.transform.position : carryList[0].transform.position;
            }
            else
            {
                target = targetPos + new Vector2(0.5f, 0.2f);
            }
            
            var endCheck = path.vectorPath;
            var newXValue = endCheck[currentWaypoint].x;
            var compareX = (newXValue == endCheck[endCheck.Count - 1].x) ? target.x : newXValue;

            if (pos.x > compareX && !Flipped) { Flipped = true; }
            else if (pos.x < compareX && Flipped) { Flipped = false; }

            // During a pickup grabItem keeps the walk animation from restarting.
            if (!grabItem && !move) { EnableMove(); }
            if (reachedEndOfPath)
            {
                if (carryList.Count > 0 || objectsHeld.Count == 0)
                {
                    if (!IsInvoking("AnimationTime"))
                    {
                        // The pickup starts only when there is really an object to take.
                        if (objectRef != null || (carryList.Count > 0 && carryList[0] != null))
                        {
                            StartAnim();
                        }
                    }
                }
            }
        }
        #endregion
    }



    /// <summary>
    /// Picks either a wave or emotion type 3 with equal odds, then clears both after a fixed delay.
    /// </summary>
    private void DoUnreachableAnimationCycle()
    {
        // 50% chance to do either animation
        if (UnityEngine.Random.value < 0.5f)
        {
            anim.SetBool(AnimParams.Waving, true);
            anim.SetBool(AnimParams.ShowEmotion, false);
        }
        else
        {
            anim.SetBool(AnimParams.Waving, false);
            anim.SetInteger(AnimParams.EmotionType, 3);
            anim.SetBool(AnimParams.ShowEmotion, true);
        }

        // Schedule reset after animation completes
        StartCoroutine(ResetUnreachableReaction());
    }

    private IEnumerator ResetUnreachableReaction()
    {
        yield return YieldCache._waitForSeconds2;
        anim.SetBool(AnimParams.Waving, false);
        anim.SetBool(AnimParams.ShowEmotion, false);
        anim.SetInteger(AnimParams.EmotionType, -1);
    }
    #endregion

    /// <summary>
    /// Re-subscribes after a disable. On the first enable the seeker is still null, and Start
    /// subscribes instead.
    /// </summary>
    private void OnEnable()
    {
        if (seeker != null)
        {
            seeker.pathCallback += OnPathComplete;
        }
    }

    private void OnDisable()
    {
        if (seeker != null)
        {
            seeker.pathCallback -= OnPathComplete;
        }
    }

    /// <summary>
    /// The level check runs each frame and subtracts the target so overflow carries over. For
    /// example, at level 1 the target is 60 * 1.07^2 ≈ 68.69, which rounds to 69. With 75
    /// experience the worker reaches level 2 with 6 left. At most one level is gained per frame, so
    /// a larger surplus takes more frames.
    /// </summary>
    void Update()
    {
        if (ManagerNullCheck()) { return; }
        if (!manager.Started) { return; }
        RecalcLevelupTargetExp();
        RecalcFishingExpTarget();
        var delta = Time.deltaTime;
        levelup_ExpTimer += delta;
        if (levelup_ExpTimer < 0.45f)
        {
            levelup_ExpSlowValue = Mathf.Lerp(levelup_PreviousExpValue, levelup_ExpValue, Manager.EaseOutCubic(Mathf.Clamp01(levelup_ExpTimer / 0.45f)));
        }
        if (levelup_ExpValue >= levelup_TargetExpMax)
        {
            levelup_ExpValue -= levelup_TargetExpMax;
            levelup_ExpSlowValue = 0;
            levelup_CurrentLevel++;
            AutoLevel();
        }

        // Same carry-over scheme for fishing levels, with the target recomputed right after the
        // level rises.
        if (fishing_ExpCurrent >= fishing_ExpTarget)
        {
            fishing_ExpCurrent -= fishing_ExpTarget;
            currentFishingLevel++;
            RecalcFishingExpTarget();
        }

        #region Path Calculations when holding or frozen etc

        // calcPath starts false every frame. While the worker is held, frozen or dropping,
        // FixedUpdate stays idle, and HoldCheck runs only when the held state changes.
        calcPath = false;
        if (currentlyHeld || internalHold || shadowAdjusting)
        {
            if (currentlyHeld != internalHold)
            {
                internalHold = currentlyHeld;
                HoldCheck();
            }
            return;
        }

        if (StopThinkingCheck())
        {
            return;
        }
        if (!manager.graphScannedAtStart)
        {
            return;
        }

        Vector2 position = rb2D.position;
        

        if (doingTask)
        {
            // A path is requested only when none exists, none is pending and the last task step is
            // done. Otherwise the existing or pending path is allowed to move the worker.
            if (!forcedPathGrab && path == null && !searchingForPath && taskCompleted) { GrabPath(); }
            else { calcPath = true; }




            // Floor keeps negative coordinates on the right tile, for example -0.5 maps to -1
            // rather than 0.
            int xTile = (int)Mathf.Floor(position.x);
            int yTile = (int)Mathf.Floor(position.y);

            if (xTile != lastTile.x || yTile != lastTile.y)
            {
                lastTile = new Vector2Int(xTile, yTile);
                ProcessTile(delta, position);
            }
        }

        #region Harvesting Particles
        if (move)
        {
            if (currentData != null)
            {
                if (currentData.isPlanted || currentData.isWeed)
                {
                    // Walking within 0.33 of a planted or weed tile's centre shakes the plant at
                    // most every 0.2 s. The tile being harvested by this task is skipped, because
                    // the harvest animation drives its own effects.
                    if (Mathf.Abs((position - ((Vector2)lastTile + new Vector2(0.5f, 0.5f))).x) <= 0.33f
                        && Mathf.Abs((position - ((Vector2)lastTile + new Vector2(0.5f, 0.5f))).y) <= 0.33f)
                    {
                        if (timer > 0.2f)
                        {
                            timer = 0f;
                            if (taskToAccomplish != TasksToAccomplish.Harvest || lastTile != targetPosFlooredInt)
                            {
                                manager.HitPlant(currentData.isWeed ? currentData.weedObjectRef.transform : currentData.objectRef.transform, 
                                    tTransform, SettingsHolder.Particles, walkingSpeedActual <= 0.75f, false, false);
                            }
                        }
                        else { timer += delta; }
                    }
                }
            }
        }

        #endregion
        #endregion
        Highlight();

    }

    /// <summary>
    /// Remembers whether the previous tile had flooring, so the speed bonus changes only at floor
    /// edges.
    /// </summary>
    bool wasOnFloor;

    /// <summary>
    /// Updates the wading state, bridge lift, crop effects, floor speed bonus and footstep flags
    /// for the tile just entered. A tile with no farm data only ends wading.
    /// </summary>
    void ProcessTile(float delta, Vector2 currentTilePosition)
    {
        var data = manager.GetFarmTileAt(lastTile.x, lastTile.y);
        if (data != null)
        {
            bool isPond = data.isPond;
            // Wading covers water tiles except ponds. Pond tiles and every other tile clear
            // inWater and the bridge flag.
            if (data.isWaterTile && !isPond)
            {
                
                if (!inWater)
                {
                    anim.SetBool(AnimParams.InWater, true);
                    inWater = true;
                }
            }
            else
            {
                onBridge = false;
                if (inWater)
                {
                    anim.SetBool(AnimParams.InWater,false);
                    inWater = false;
                }
            }

            if (inWater || isPond)
            {
                // Flooring on a water or pond tile means a bridge. It sets the visual lift, and
                // the lift is cleared on any tile that is not wading water.
                if (manager.flooringTilemap.GetTile((Vector3Int)data.tilePos) != null)
                {
                    onBridge = true;
                }
            }
            #region Process of Tile Stuff for Buffs Etc
            var data_IsCrop = data.cropData != null;
            if (type == GuyType.Organics)
            {
                organicsBoostTime += delta;
                // Every 8 accumulated seconds, an Organics worker stepping onto a crop tile boosts
                // that plant.
                if (data_IsCrop && organicsBoostTime >= 8f)
                {
                    organicsBoostTime = 0;
                    manager.BoostPlant(data.tilePos);
                }
            }
            if (data_IsCrop && data.cropData.pollenType == Manager.PollenType.Wildflower) { manager.AddFlowerPetalTime(delta, currentTilePosition); }

            // Road, Speed++

            var data_HasFloor = data.floorData != null;

            // The 0.1 bonus is applied or removed only on the transition, followed by a speed
            // recompute.
            if (!wasOnFloor && data_HasFloor)
            {
                wasOnFloor = true;
                speedAdd = 0.1f;
                WalkSpeedBaseCheck();
            }
            else if (wasOnFloor && !data_HasFloor)
            {
                wasOnFloor = false;
                speedAdd = 0f;
                WalkSpeedBaseCheck();
            }

            if (data.isWaterTile || data.riverTile)
            {
                onWaterTile = true;
            }
            else { onWaterTile = false; }

            if (data.isDirt || data.locked)
            {
                onDirt = true;
            }
            else { onDirt = false; }

            #endregion
            currentData = data;
        }
        else
        {
            if (inWater)
            {
                anim.SetBool(AnimParams.InWater, false);
                inWater = false;
            }
        }
    }

    /// <summary>
    /// Target = (40 + 12n) * 1.08^n with n = level + 1, rounded to the nearest whole number. For
    /// example, level 0 gives 52 * 1.08 = 56.16, so 56.
    /// </summary>
    public void RecalcFishingExpTarget()
    {
        var addition = currentFishingLevel + 1;
        fishing_ExpTarget = (int)Math.Round((40 + addition * 12) * Math.Exp(addition * Math.Log(1.08)));
    }
    /// <summary>
    /// Target = (40 + 10n) * 1.07^n with n = level + 1, computed through exp and log and rounded to
    /// the nearest whole number.
    /// </summary>
    public void RecalcLevelupTargetExp()
    {
        int addition = levelup_CurrentLevel + 1;
        levelup_TargetExpMax = (int)Math.Round((40 + addition * 10) * Math.Exp(addition * Math.Log(1.07)));

    }

    /// <summary>
    /// Works out the world target for the current task in the same way as the facing targets.
    /// Supply uses marketRef's position, so that must be set. If the target moved less than 0.1 and
    /// a path still exists, no new request is made, but the step is still marked as not done so
    /// Update will not ask again.
    /// </summary>
    private void GrabPath()
    {
        Vector3 target;
        if (taskToAccomplish != TasksToAccomplish.Carry)
        {
            switch (taskToAccomplish)
            {
                case TasksToAccomplish.GoToBuilding:
                    target = targetPos - new Vector2(0, 0.3f);         
                    break;
                case TasksToAccomplish.Supply:
                    target = marketRef.transform.position - new Vector3(0, 0.3f, 0);
                    break;
                case TasksToAccomplish.FillCan:
                    target = targetPos + new Vector2(0.5f, 0.5f + (bottomSideShore ? 0.375f : 0));
                    break;
                default:
                    target = targetPos + new Vector2(0.5f, 0.5f);
                    break;
            }
        }
        else
        {
            if (carryList.Count > 0 || objectsHeld.Count == 0)
            {
                target = objectRef != null ? objectRef.transform.position : carryList[0].transform.position;
            }
            else
            {
                target = targetPos + new Vector2(0.5f, 0.2f);
            }
        }

        if (Vector3.Distance(target, lastTargetPos) < 0.1f && path != null)
        {
            taskCompleted = false;
            return;
        }
        lastTargetPos = target;
        StartPath(target);
        taskCompleted = false;
    }

    public void FootDust(float xPos)
    {
        if (!SettingsHolder.Particles)
        {
            return;
        }
        // Rain also switches to splash particles. A splash emits one particle, and dust emits one
        // or two.
        var isWater = inWater || manager.rainy;
        var particle = isWater ? manager.particle_FootWaterSplash : manager.particle_FootDust;
        int amount = isWater ? 1 : UnityEngine.Random.Range(1, 3);
        // The horizontal offset is mirrored so the effect stays under the correct foot when the
        // sprite faces left.
        if (Flipped) { xPos *= -1; }
        var current = tTransform.position;
        manager.EmitParticles(particle, amount,
            new Vector2(current.x + xPos, current.y + 0.1f));
    }
    public void FootStepPlay()
    {
        if (!Manager.audioManagerSet)
        {
            return;
        }
        var aud = Manager.audioManager;

        // Water takes priority over dirt, and any other tile uses the concrete steps.
        AudioClip[] source = onWaterTile ? aud.footstep_Water : onDirt ? aud.footstep_Dirt : aud.footstep_Concrete;
        aud.PlayAudio_SoundEffect(source[UnityEngine.Random.Range(0, source.Length)], 0.5f, "guy_step", gameObject, null, false, true, 1.5f);
    }
    public void CastSoundPlay()
    {
        if (!Manager.audioManagerSet)
        {
            return;
        }
        var aud = Manager.audioManager;
        AudioClip[] source = aud.fella_fishing_cast;
        aud.PlayAudio_SoundEffect(source[UnityEngine.Random.Range(0, source.Length)], 3f, "fella_fishing_cast", gameObject, null, false, true, 1.5f);
    }

    #region Highlighting
    /// <summary>
    /// Shows or hides the hover panel to match highlighted and refreshes the name and task labels.
    /// Every write is guarded by an equality check, so unchanged values are not reassigned each
    /// frame.
    /// </summary>
    void Highlight()
    {
        if (highlightObject == null) { return; }
        if (highlighted)
        {
            var obj = highlightObject.obj;
            if (obj != null)
            {
                if (!obj.activeSelf)
                {
                    obj.SetActive(true);
                }
            }
            var name = highlightObject.nameText;
            if (name != null)
            {
                if (name.text != playerSetName)
                {
                    name.text = playerSetName;
                }
            }
            var task = highlightObject.taskText;
            if (task != null)
            {
                string setText = taskToAccomplish.ToString();
                if (task.text != setText)
                {
                    task.text = setText;
                }
            }
        }
        else
        {
            var obj = highlightObject.obj;
            if (obj != null)
            {
                if (obj.activeSelf)
                {
                    obj.SetActive(false);
                }
            }

        }
    }

    #endregion
    void TaskCarryCheck()
    {
        if (taskToAccomplish == TasksToAccomplish.Carry)
        {
            if (grabItem)
            {
                Debug.Log("grab item still happening, check for pickup for: " + gameObject.name);
                if (anim.GetBool(AnimParams.Pickup))
                {

                    if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.95f)
                    {
                        anim.SetBool(AnimParams.Pickup, false);
                        anim.SetBool(AnimParams.Carry, true);
                        grabItem = false;
                        EnableMove();
                        Debug.LogError("Finished pickup animation, time to go back to market.");
                    }
                }
            }
        }
    }
    /// <summary>
    /// For example, (-0.3, 2.7) floors to (-1, 2).
    /// </summary>
    void SetFlooredTilePos()
    {
        var floored = Math.Floor(targetPos.x);
        var flooredY = Math.Floor(targetPos.y);
        targetPosFlooredX = (int)floored;
        targetPosFlooredY = (int)flooredY;
        targetPosFlooredInt = new Vector2Int(targetPosFlooredX, targetPosFlooredY);
    }
    /// <summary>
    /// Stores every task input and marks the worker busy. For Carry, the target object and a copy
    /// of itemCarryList are tagged Untagged, the same tag the fish hand-off and
    /// NullBuildingInteract test before turning a dropped object back into a Carry item. A Carry
    /// call needs a non-null itemCarryList, because the list constructor throws on null.
    /// </summary>
    public void SetTask(Vector2 target, TasksToAccomplish task, float stallTime, GameObject ob = null,
        BuildingRef buildingToInteract = null, Item itemToGrab = null, BuildingRef market = null, List<GameObject> itemCarryList = null,
        Manager.FarmTileData dataRef = null)
    {

        targetPos = target;
        SetFlooredTilePos();
        taskToAccomplish = task;
        objectRef = ob;
        if (taskToAccomplish == TasksToAccomplish.Carry)
        {
            if (objectRef != null) { objectRef.tag = Manager.tag_Untagged; }
            carryList = new List<GameObject>(itemCarryList);
            for (int i= carryList.Count, j = 0; j < i; j++)
            {
                carryList[j].tag = Manager.tag_Untagged;
            }
        }
        doingTask = true;
        animTime = stallTime;
        buildingToInteractWith = buildingToInteract;
        marketRef = market;
        itemTypeToGrab = itemToGrab;

        childCount = tTransform.childCount;
        targettedTileData = dataRef;
        SetCurrentTask();
    }

    #region Levels And Boosts

    /// <summary>
    /// Every type gets all abilities. Starter gets fixed stats and is not recalculated here. Other
    /// types take stats from the given holder, or else from SaveManager's type list. A missing
    /// entry is only logged and leaves the current stats as they are.
    /// </summary>
    public void SetLittleGuyType(GuyType setType, LittleGuyRequirements guyStatHolder = null)
    {
        type = setType;
        able_Carry = true;
        able_Plant = true;
        able_Water = true;
        able_Harvest = true;
        enable_Fishing = true;
        if (setType == GuyType.Starter)
        {
            walkSpeed = 1f;
            carryCapacity = 2;
        }
        else
        {
            if (setType == GuyType.Romaine || setType == GuyType.Kale
                || setType == GuyType.Cabbage || setType == GuyType.Radicchio)
            { letucceMan = true; }

            if (guyStatHolder == null)
            {
                SaveManager sm = SaveManager.instance != null ? SaveManager.instance : FindAnyObjectByType<SaveManager>();
                var check = sm.allLittleGuyTypes.Find(x => x.littleGuyType == setType);
                if (check != null)
                {
                    SetGuyStats(check);
                }
                else
                {
                    Debug.Log("NoPassedInGuyStats, for type:" + setType.ToString());
                }
            }
            else
            {
                SetGuyStats(guyStatHolder);
            }
        }
    }
    /// <summary>
    /// Copies speed, capacity and tint, then recomputes the base speed.
    /// </summary>
    private void SetGuyStats(LittleGuyRequirements stats)
    {
        walkSpeed = stats.walkSpeed;
        carryCapacity = stats.carryAmount;
        spriteRenderer.color = stats.littleGuyColor;
        WalkSpeedBaseCheck();
    }
    #endregion


    private void EnableMove()
    {
        move = true;
        anim.SetBool(AnimParams.Move, true);
        anim.speed = walkSpeed;
    }
    /// <summary>
    /// becauseStuck keeps calcPath set, so FixedUpdate keeps calling PathMovement and TaskStuff can
    /// count down the stuck timers. A random idle variant from 0 to 2 is picked.
    /// </summary>
    private void DisableMove(bool becauseStuck = false)
    {
        if (!becauseStuck)
        {
            calcPath = false;
        }
        move = false;
        anim.SetBool(AnimParams.Move, false);
        anim.SetInteger(AnimParams.IdleType, UnityEngine.Random.Range(0, 3));
        anim.speed = 1f;

    }



    /// <summary>
    /// Stops walking and sets the animator for the task. A Harvest whose tile is no longer ready,
    /// or has no crop, ends at once as NoTask without experience. Every other case starts
    /// AnimationTime on each fixed step.
    /// </summary>
    void StartAnim()
    {
        DisableMove();
        bool skipAnim = false;
        if (taskToAccomplish == TasksToAccomplish.Water)
        {
            if (Manager.audioManagerSet)
            {
                Manager.audioManager.PlayAudio_SoundEffect(Manager.audioManager.wateringSounds[UnityEngine.Random.Range(0, Manager.audioManager.wateringSounds.Length)], 0.3f, "guy_water", gameObject, null, false, false, 2);
            }
            anim.SetBool(AnimParams.Watering, true);
        }
        else if (taskToAccomplish == TasksToAccomplish.Plant)
        {
            anim.SetBool(AnimParams.Pickup, true);
        }
        else if (taskToAccomplish == TasksToAccomplish.Harvest || taskToAccomplish == TasksToAccomplish.Weed)
        {
            if (taskToAccomplish == TasksToAccomplish.Harvest)
            {
                Manager.FarmTileData check = manager.GetFarmTileAt(targetPosFlooredX, targetPosFlooredY);
                if (check != null)
                {
                    if (check.cropData != null)
                    {
                        // A tile is ready when it is marked for harvest, or when it is a producer
                        // that can produce, or a non-producer that is harvestable.
                        if (check.isMarkedForHarvest || (check.cropData.producer && check.isProducable) || (!check.cropData.producer && check.isHarvestable))
                        {
                            anim.SetBool(AnimParams.Harvest, true);
                            harvestParticleRoutine = StartCoroutine(KeepSpawningParticlesForPlant(check, 0.41f));
                        }
                        else
                        {
                            skipAnim = true;
                            taskToAccomplish = TasksToAccomplish.NoTask;
                            check.currentlyTargeted = false;
                            CompleteTask();
                        }
                    }
                    else
                    {
                        skipAnim = true;
                        taskToAccomplish = TasksToAccomplish.NoTask;
                        check.currentlyTargeted = false;
                        CompleteTask();
                    }
                }
            }
            else
            {
                anim.SetBool(AnimParams.Harvest, true);
            }
        }
        else if (taskToAccomplish == TasksToAccomplish.Carry || taskToAccomplish == TasksToAccomplish.GoToBuilding)
        {
            anim.SetBool(AnimParams.Pickup, true);
        }
        else if (taskToAccomplish == TasksToAccomplish.Fishing)
        {
            anim.SetBool(AnimParams.Fishin, true);
            // The worker waits 8 to 15 s after casting before a fish bites, and then holds the
            // catch for 3 s.
            rodCastTime = UnityEngine.Random.Range(8f, 15f);
            fishHoldTimer = 3f;
            anim.SetBool(AnimParams.PullOutRod, true);
            fishingDone = false;
        }
        else if (taskToAccomplish == TasksToAccomplish.FillCan)
        {
            anim.SetBool(AnimParams.FillCan, true);
            // A FillCan task that came with a shore side faces the water as required and then
            // consumes the shore flags.
            if (shoreSideSet)
            {
                if (Flipped != wateringCanForceFlipDirection)
                {
                    Flipped = wateringCanForceFlipDirection;
                }
                shoreSideSet = false;
                bottomSideShore = false;
            }
        }
        else if (taskToAccomplish == TasksToAccomplish.Interact)
        {
            anim.SetBool(AnimParams.Harvest, true);
        }
        else if (taskToAccomplish == TasksToAccomplish.Sit)
        {
            anim.SetBool(AnimParams.ActivelySitting, true);
            anim.SetBool(AnimParams.Sitting, true);
        }
        else if (taskToAccomplish == TasksToAccomplish.Meetup)
        {
            // Faces the side chosen for the meetup. For talking, a worker who arrives first sits
            // 30 % of the time, and otherwise talks and waves.
            atMeetupLocation = true;
            if (forceFlippedAtMeetup)
            {
                if (!Flipped) { Flipped = true; }
            }
            else
            {
                if (Flipped) { Flipped = false; }
            }

            if (meetupType == MeetupInteractionTypes.Talking)
            {
                float rand = UnityEngine.Random.Range(0f, 1f);
                bool partnerNotArrived = fellaToMeet != null ? !fellaToMeet.atMeetupLocation
                    : animalToMeet != null && !animalToMeet.atMeetupLocation;
                if (partnerNotArrived && rand < 0.3f)
                {
                    anim.SetBool(AnimParams.ActivelySitting, true);
                    anim.SetBool(AnimParams.Sitting, true);
                }
                else
                {
                    anim.SetBool(AnimParams.Talking, true);
                    DoWave();
                }
                // The first arrival chooses a 10 to 28 s duration and copies it to the partner so
                // both finish together. It needs fellaToMeet or animalToMeet to be set.
                if (guyInteractionTimeSet == false)
                {
                    float time = UnityEngine.Random.Range(10f, 28f);
                    guyInteractionTime = time;
                    if (fellaToMeet != null)
                    {
                        fellaToMeet.guyInteractionTimeSet = true;
                        fellaToMeet.guyInteractionTime = time;
                    }
                    else
                    {
                        animalToMeet.guyInteractionTimeSet = true;
                        animalToMeet.guyInteractionTime = time;
                    }
                    guyInteractionTimeSet = true;
                }
            }
            else if (meetupType == MeetupInteractionTypes.Highfive)
            {
                // Needs fellaToMeet. Both partners' set flags are raised so the second arrival
                // skips this block, and the lines appear only as debug drawing.
                if (guyInteractionTimeSet == false)
                {
                    var color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                    Debug.DrawLine(fellaToMeet.GetTarget, tTransform.position, color, 5f);
                    Debug.DrawLine(fellaToMeet.transform.position, tTransform.position, color, 5f);

                    fellaToMeet.guyInteractionTimeSet = true;
                    guyInteractionTimeSet = true;
                }
            }

        }

        if (!skipAnim)
        {
            InvokeRepeating("AnimationTime", 0f, Time.fixedDeltaTime);
        }
    }
    /// <summary>
    /// Runs every fixed step while a task animation plays. An early return keeps the task waiting,
    /// and animTime counts down only once the meetup and fishing blocks let execution through. On
    /// expiry the worker either stands up, finishes a Carry or Supply pickup, or calls
    /// CompleteTask, and the repeat is then cancelled.
    /// </summary>
    void AnimationTime()
    {
        ManagerNullCheck();
        var fixedDelta = Time.fixedDeltaTime;

        if (anim.speed != 1)
        {
            anim.speed = 1;
        }
        if (taskToAccomplish == TasksToAccomplish.Meetup && !passedBackInteractionFinish)
        {
            // Nothing happens until the partner arrives. If the partner already finished, this
            // worker ends 0.3 s later.
            if (fellaToMeet != null && !fellaToMeet.atMeetupLocation || animalToMeet != null && !animalToMeet.atMeetupLocation)
            {
                return;
            }
            else if (fellaToMeet != null && passedBackInteractionFinish == false && fellaToMeet.passedBackInteractionFinish == true)
            {
                passedBackInteractionFinish = true;
                guyInteractionTime = 0;
                animTime = 0.3f;
                return;
            }
            else
            {

                if (meetupType == MeetupInteractionTypes.Talking)
                {
                    // If we sat down, accomodate that
                    if (anim.GetBool(AnimParams.Sitting))
                    {
                        wasSitting = true;
                        anim.SetBool(AnimParams.Sitting, false);
                    }
                    else if (wasSitting)
                    {
                        if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.99f)
                        {
                            anim.SetBool(AnimParams.ActivelySitting, false);
                            anim.SetBool(AnimParams.SatDown, false);

                            anim.SetBool(AnimParams.Talking, true);
                            DoWave();

                            wasSitting = false;
                        }
                    }

                    // Ending Time and Reaction Gesture

                    guyInteractionTime -= fixedDelta;
                    // While the partner is speaking, both this worker's reaction timer and the
                    // partner's talking time run down, and the rest of the step is skipped.
                    if (waitForOthersSpeech && otherTalkingTime > 0f)
                    {
                        otherTalkingTime -= fixedDelta;
                        guyReactionTime -= fixedDelta;
                        return;
                    }
                    else
                    {
                        waitForOthersSpeech = false;
                    }
                    if (!wasSitting)
                    {
                        if (!passedBackInteractionFinish)
                        {
                            if (guyReactionTimeSet == false)
                            {
                                float time = UnityEngine.Random.Range(6f, 9f);
                                guyReactionTimeSet = true;
                                guyReactionTime = time;
                            }
                            else
                            {
                                guyReactionTime -= fixedDelta;
                                // Every 6 to 9 s, unless it is already speaking, the worker speaks
                                // gibberish and tells the partner to wait for roughly 1.6 to 2.9
                                // s.
                                if (guyReactionTime <= 0f)
                                {
                                    if (currentlyTalking) { return; }
                                    if (forceVocalResponse || UnityEngine.Random.value < 1f)
                                    {
                                        forceVocalResponse = false;
                                        var dur = UnityEngine.Random.Range(1.8f, 2.6f);
                                        StartCoroutine(TalkForSeconds(
                                                AudioManager.instance.gibberishSounds, 3, new Vector2(0.85f, 1.35f), talkingSpeed, 0.2f));
                                        fellaToMeet.waitForOthersSpeech = true;
                                        fellaToMeet.otherTalkingTime = dur + UnityEngine.Random.Range(-0.2f, 0.3f);
                                    }
                                    else
                                    {
                                        ShowEmotion();
                                    }
                                    guyReactionTimeSet = false;
                                }
                            }

                        }
                        else
                        {
                            guyInteractionTime = 0;
                        }
                    }



                    // When the shared time runs out, both partners are marked finished and
                    // animTime is zeroed, so the countdown below completes the meetup.
                    if (guyInteractionTime > 0)
                    {
                        return;
                    }
                    else
                    {
                        animTime = 0;
                        fellaToMeet.passedBackInteractionFinish = true;
                        passedBackInteractionFinish = true;
                    }

                }
                else if (meetupType == MeetupInteractionTypes.Highfive)
                {
                    
                    // Sequence: raise the highfive bool, wait for the Highfive clip to play
                    // through, then lower it. Once both partners are done, a short 0.05 s tail
                    // finishes the task.
                    var stateInfo = anim.GetCurrentAnimatorStateInfo(0);
                    // anim.GetBool(AnimParams.Highfive) is bool for whether the fellas can commit to high fiving
                    if (nonTalkingInteractionDone == false && anim.GetBool(AnimParams.Highfive) == false)
                    {
                        anim.SetBool(AnimParams.Highfive, true);
                    }
                    else if (nonTalkingInteractionDone == false
                        && IsPlayingAnimationClip(anim, "Highfive", 0) && stateInfo.normalizedTime >= 0.99f)
                    {
                        nonTalkingInteractionDone = true;
                        anim.SetBool(AnimParams.Highfive, false);
                    }
                    else if (nonTalkingInteractionDone == true)
                    {
                        if ((fellaToMeet != null && fellaToMeet.nonTalkingInteractionDone == true) || passedBackInteractionFinish == true)
                        {
                            if (guyInteractionTimeSet == true)
                            {
                                animTime = 0.05f;
                                guyInteractionTimeSet = false;
                                fellaToMeet.passedBackInteractionFinish = true;
                                passedBackInteractionFinish = true;
                            }
                        }
                    }
                    // Holds until this worker is done and, unless already released, until the
                    // partner is done as well.
                    if (nonTalkingInteractionDone == false || (fellaToMeet != null &&
                        fellaToMeet.nonTalkingInteractionDone == false && passedBackInteractionFinish == false))
                    {
                        return;
                    }

                }
            }
        }

        if (taskToAccomplish == TasksToAccomplish.Fishing && fishingDone == false)
        {
            // A target that is dirt or neither water nor river ends fishing as a snapped line,
            // which gives no experience.
            if (targettedTileData != null)
            {
                if (targettedTileData.isDirt || (!targettedTileData.isWaterTile && !targettedTileData.riverTile))
                {
                    fishingDone = true;
                    lineSnapped = true;
                    return;
                }
            }

            
            var stateInfo = anim.GetCurrentAnimatorStateInfo(0);

            // The cast bool is raised only after the rod-out state plays through, and lowered
            // after the cast state plays through.
            if (pulledOutRod == false && stateInfo.IsName("Base Layer.FishinRodOut")
                    && stateInfo.normalizedTime >= 0.99f)
            {

                pulledOutRod = true;
                anim.SetBool(AnimParams.Casting, true);
                anim.SetBool(AnimParams.PullOutRod, false);
            }
            else if (casted == false && stateInfo.IsName("Base Layer.FishinRodCast")
                && stateInfo.normalizedTime >= 0.99f)
            {
                casted = true;
                anim.SetBool(AnimParams.Casting, false);
            }

            rodCastTime -= fixedDelta;
            if (rodCastTime > 0)
            {
                return;
            }
            if (reeling == false)
            {
                if (Manager.audioManagerSet)
                {
                    var aud = Manager.audioManager;
                    var hookSounds = aud.fella_fishing_hooked;
                    aud.PlayAudio_SoundEffect(hookSounds[UnityEngine.Random.Range(0, hookSounds.Length)], 1.5f, "fella_fishing_reel", gameObject, null, false, true, 1.5f);
                }

                reeling = true;
                anim.SetBool(AnimParams.Reeling, true);
                anim.SetInteger(AnimParams.ReelType, UnityEngine.Random.Range(0, 3));
                // Reel length = 20 to 24 s * 1.1^max(10 - level, 0). For example, level 0 gives
                // about 52 to 62 s, level 5 about 32 to 39 s, and level 10 or above 20 to 24 s.
                var multiplier = Mathf.Pow(1.1f, Mathf.Max(10-currentFishingLevel,0));
                reelinTime = UnityEngine.Random.Range(20f, 24f) * multiplier;

            }
            else
            {
                reelsnapTimer += fixedDelta;
                // Every 5 s of reeling before the catch there is a 1 % chance the line snaps,
                // which ends fishing without experience.
                if (reelsnapTimer >= 5 && reelFullTimer < reelinTime && pickedFish == false)
                {
                    reelsnapTimer = 0;
                    if (UnityEngine.Random.value <= 0.01f)
                    {
                        if (Manager.audioManagerSet)
                        {
                            var aud = Manager.audioManager;
                            var hookSounds = aud.fella_fishing_lineSnap;
                            aud.PlayAudio_SoundEffect(hookSounds[UnityEngine.Random.Range(0, hookSounds.Length)],
                                1.5f, "fella_fishing_linesnap", gameObject, null, false, true, 1.5f);
                        }
                        fishingDone = true;
                        lineSnapped = true;
                        return;
                    }
                }
            }


            reelTimer += fixedDelta;
            
            // The reel animation variant changes about every 0.83 s.
            if (reelTimer >= 0.8333f)
            {
                reelTimer = 0;
                anim.SetInteger(AnimParams.ReelType, UnityEngine.Random.Range(0, 3));
            }

            reelFullTimer += fixedDelta;

            if (reelFullTimer < reelinTime)
            {
                return;
            }
            else
            {
                if (pickedFish == false)
                {
                    if (Manager.audioManagerSet)
                    {
                        var aud = Manager.audioManager;
                        AudioClip[] source = aud.fella_fishing_catch;
                        voiceBox.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                        if(audioKeeper == null)
                        {
                            audioKeeper = voiceBox.GetComponent<AudioFadeKeeper>();
                        }
                        if (audioKeeper != null)
                        {
                            voiceBox.volume = audioKeeper.volume;
                        }
                        aud.PlayAudio_SoundEffect(source[UnityEngine.Random.Range(0, source.Length)], 0.95f, "fella_fishing_catch", gameObject, voiceBox, true, false, 1.5f);
                    }

                    anim.SetBool(AnimParams.Fishin, false);
                    anim.SetBool(AnimParams.Reeling, false);
                    anim.SetBool(AnimParams.Carry, true);

                    // The fish is spawned and held above the head at height 1.2 as a child of the
                    // root.
                    var pickFish = PickFishToCatch(targettedTileData);
                    spawnedFishObj = manager.SpawnItem(tTransform.position, default, pickFish);
                    Transform fishTransform = spawnedFishObj.transform;
                    fishTransform.SetParent(tTransform);
                    fishTransform.localPosition = new Vector3(0f, 1.2f, 0f);
                    fishTransform.localScale = Vector2.one;

                    pickedFish = true;
                }

                fishHoldTimer -= fixedDelta;

                // After the 3 s hold, an Untagged fish is unparented at the worker's feet and
                // handed to Manager as a Carry item. Zeroing animTime lets the countdown below
                // complete the task in this same step.
                if (fishHoldTimer <= 0f)
                {
                    if (spawnedFishObj.CompareTag(Manager.tag_Untagged))
                    {
                        Transform t2 = spawnedFishObj.transform;
                        t2.parent = null;
                        t2.position = tTransform.position;
                        spawnedFishObj.tag = Manager.tag_Carry;
                        var add = new Manager.CarryItem
                        {
                            transRef = t2,
                            obToCarry = spawnedFishObj,
                            lastKnownPosition = t2.position,
                            setPos = true
                        };
                        manager.AddCarryItem(add);
                        t2.localScale = Vector3.one;
                        spawnedFishObj = null;
                    }
                    fishingDone = true;
                    animTime = 0f;
                }
                else { return; }



            }
        }

        animTime -= fixedDelta;
        if (animTime <= 0)
        {
            // When time runs out while sitting, the stand-up clip plays first. Its length plus
            // 0.02 s becomes the new animTime, and the next expiry completes the task.
            if (taskToAccomplish == TasksToAccomplish.Sit)
            {
                if (anim.GetBool(AnimParams.Sitting))
                {
                    anim.SetBool(AnimParams.Sitting, false);

                    var whichStandUp = 0;
                    var standUpClip = "StandUp_" + whichStandUp;
                    animTime = GetAnimationClipLength(anim, standUpClip) + 0.02f;   // adding a little more time to let it blend into Idle
                    return;
                }
            }



            // Picks up one object per cycle, objectRef first and otherwise the queue head. Each is
            // parented to antiFlipper and stacked on the head. A queued item goes at 1.2 + 0.4 per
            // held item, so two held items place it at 2.0. The object must carry an ItemRef.
            if (taskToAccomplish == TasksToAccomplish.Carry && buildingToInteractWith != null)
            {
                if (Manager.audioManagerSet)
                {
                    Manager.audioManager.PlayAudio_SoundEffect(Manager.audioManager.pickupItemsSound, 1f, "guy_pickup", gameObject, null, false, false, 2);
                }

                var subject = objectRef != null ? objectRef : carryList[0];
                var subjectTransform = subject.transform;

                subjectTransform.SetParent(antiFlipper);
                subjectTransform.localPosition = new Vector3(0, 1.2f + GetHeightOfHeldItemStack(objectRef != null), 0f);
                subjectTransform.localScale = Vector2.one;

                ItemRef itemRef = subject.GetComponent<ItemRef>();
                
                Item item = itemRef.itemRef;
                ItemHeld temp = new ItemHeld
                {
                    itemRefComp = itemRef,
                    item = item,
                    obRef = subject
                };
                objectsHeld.Add(temp);
                if (objectRef != null)
                {
                    objectRef = null;
                }
                else
                {
                    carryList.RemoveAt(0);
                }
                anim.SetBool(AnimParams.Pickup, false);
                anim.SetBool(AnimParams.Carry, true);
                grabItem = false;
                // With nothing left to pick up, the worker heads for the building. A storage
                // destination is replaced by the market nearest in straight-line distance, so
                // manager.markets must not be empty.
                if (objectRef == null && carryList.Count <= 0)
                {
                    EnableMove();
                    animTime = 0f;
                    doingTask = false;
                    taskToAccomplish = TasksToAccomplish.NoTask;
                    objectRef = null;
                    taskCompleted = true;
                    forcedPathGrab = false;
                    if (buildingToInteractWith.dataRef == manager.storage)
                    {
                        float minDist = -1;
                        int num = 0;
                        List<GameObject> toCheck = manager.markets;
                        for (int j = toCheck.Count, i = 0; i < j; i++)
                        {
                            var distance = Vector2.Distance(toCheck[i].transform.position, tTransform.position);
                            if (minDist == -1 || distance < minDist)
                            {
                                minDist = distance;
                                num = i;
                            }
                        }
                        var changeCheck = toCheck[num];
                        var tryBuildingRef = changeCheck.GetComponent<BuildingRef>();
                        if (tryBuildingRef != null)
                        {
                            marketRef = tryBuildingRef;
                            buildingToInteractWith = tryBuildingRef;
                            targetPos = changeCheck.transform.position;
                            SetFlooredTilePos();
                        }
                    }
                    SetTask(targetPos, TasksToAccomplish.GoToBuilding, 0.58f, null, buildingToInteractWith);
                }
                else
                {
                    // More objects remain. The next cycle waits 0.62 s, and the done flag lets
                    // Update path to the next object.
                    animTime = 0.62f;
                    forcedPathGrab = false;
                    taskCompleted = true;
                    forcedPathGrab = false;
                    reachedEndOfPath = false;
                }
            }
            else if (taskToAccomplish == TasksToAccomplish.Supply && buildingToInteractWith != null)
            {
                var itemHeld = objectsHeld != null;
                int counter = carryLimit ? carryRequested : carryCapacity + Mathf.FloorToInt(LevelUpCarryLevel * (LevelUpCarryAdd * carryCapacity));

                for (int i = 0; i < counter; i++)
                {
                    GameObject subject = manager.SpawnItem(tTransform.position, default, itemTypeToGrab);
                    var subjectTransform = subject.transform;
                    subjectTransform.SetParent(tTransform);
                    subjectTransform.localPosition = new Vector3(0, 1.2f + GetHeightOfHeldItemStack(itemHeld && objectsHeld.Count == 0), 0f);
                    subjectTransform.localScale = Vector2.one;

                    ItemRef itemRef = subject.GetComponent<ItemRef>();

                    Item item = itemRef.itemRef;
                    ItemHeld temp = new ItemHeld
                    {
                        itemRefComp = itemRef,
                        item = item,
                        obRef = subject,
                    };
                    objectsHeld.Add(temp);
                    List<ItemHeld> temporaryRemoval = new List<ItemHeld>();
                    temporaryRemoval.Add(new ItemHeld { item = itemTypeToGrab });
                    manager.RemoveItems(temporaryRemoval);
                }
                if (requestRef != null) { requestRef.currentItemsWaitingToBeRetrieved -= counter; }
                carryLimit = false;
                anim.SetBool(AnimParams.Pickup, false);
                anim.SetBool(AnimParams.Carry, true);
                grabItem = false;
                EnableMove();
                animTime = 0f;
                doingTask = false;
                taskToAccomplish = TasksToAccomplish.NoTask;

                objectRef = null;
                taskCompleted = true;
                forcedPathGrab = false;
                SetTask(targetPos, TasksToAccomplish.GoToBuilding, 0.58f, null, buildingToInteractWith);
            }
            else
            {
                CompleteTask();
            }

            CancelInvoke("AnimationTime");
        }
    }

    /// <summary>
    /// Every spawnrate seconds while the harvest animation runs, spawns zero to two pollen
    /// particles above the plant and shakes it. The timer starts full, so the first burst fires on
    /// the first tick. Taller sprites raise the spawn point: a 2-unit-tall plant adds 0.25 to 0.65.
    /// The routine ends once the tile loses its object or crop, or when CompleteTask stops it.
    /// </summary>
    IEnumerator KeepSpawningParticlesForPlant(Manager.FarmTileData data, float spawnrate = 0.2f)
    {
        float timer = spawnrate;

        // Cache refs/data once
        var rend = data.objectRef;
        var crop = data != null ? data.cropData : null;
        var plantTransform = data != null && rend != null ? rend.transform : null;

        // Get once
        var handler = ParticleHandler.instance != null
            ? ParticleHandler.instance
            : FindAnyObjectByType<ParticleHandler>();

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            // Quick sanity check before doing any heavy work
            if (data == null || data.objectRef == null || data.cropData == null)
            {
                yield break;
            }

            timer += 0.02f;
            if (timer >= spawnrate)
            {
                timer = 0f;

                int amount = UnityEngine.Random.Range(0, 3);
                if (amount > 0)
                {
                    float extra =
                        rend != null
                        ? (rend.bounds.size.y - 1f) * UnityEngine.Random.Range(0.25f, 0.65f)
                        : 0f;

                    float y = 0.85f + extra;

                    handler.MassSpawnParticles(
                        amount,
                        (Vector3)(Vector2)data.tilePos + new Vector3(0.5f, y, 0f),
                        y - 0.5f,
                        crop != null && crop.pollenType == Manager.PollenType.Tree ? 1.5f : 0.4f,
                        false,
                        UnityEngine.Random.Range(0.85f, 1.5f),
                        crop
                    );
                }
                ManagerNullCheck();
                manager.HitPlant(plantTransform, tTransform, false, true, true, true);
            }
        }
    }

    public void DoWave()
    {
        if (UnityEngine.Random.value <= 1f)
        {
            anim.SetTrigger(AnimParams.Waving);
        }
    }
    /// <summary>
    /// Checks only the first clip on the layer, with an ordinal prefix match. It returns false when
    /// no clip is playing.
    /// </summary>
    public bool IsPlayingAnimationClip(Animator animator, string clipNamePrefix, int layer = 0)
    {
        // Get the currently playing animation clips from the given layer
        AnimatorClipInfo[] clips = animator.GetCurrentAnimatorClipInfo(layer);

        if (clips.Length == 0)
        {
            return false; // No clips are currently playing
        }

        // Check if the current clip name starts with the specified prefix
        return clips[0].clip.name.StartsWith(clipNamePrefix, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Alternates syllables and pauses until the nominal duration has passed. Each pause (20 %
    /// chance, 0.1 to 0.4 s) also extends the partner's wait, and it stops early if there is no
    /// partner. Each syllable's pitch is talkingPitch times a factor in pitchRange, and the talk
    /// ends with an emotion.
    /// </summary>
    IEnumerator TalkForSeconds(AudioClip[] clips, float duration, Vector2 pitchRange, float interval = 0.05f, float pauseChance = 0.2f)
    {
        currentlyTalking = true;
        AudioManager audioManager = AudioManager.instance;
        string fellasName = "fella_talking_" + playerSetName;

        float timer = 0f;
        WaitForSeconds _waitForSecondsInterval = new WaitForSeconds(interval);
        void PlayRandomSound()
        {
            AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];

            voiceBox.pitch = talkingPitch * UnityEngine.Random.Range(pitchRange.x, pitchRange.y);
            if(audioKeeper == null)
            {
                audioKeeper = voiceBox.GetComponent<AudioFadeKeeper>();
            }
            if (audioKeeper != null)
            {
                voiceBox.volume = audioKeeper.volume;
            }
            audioManager.PlayAudio_SoundEffect(clip, 0.85f + UnityEngine.Random.Range(-0.2f, 0.1f), fellasName, gameObject, voiceBox, true, false, 2f);
        }

        while (timer < duration)
        {
            if (UnityEngine.Random.value < pauseChance)
            {
                float pauseLength = UnityEngine.Random.Range(0.1f, 0.4f);
                yield return new WaitForSeconds(pauseLength);
                timer += pauseLength;
                if (fellaToMeet == null) { break; }
                fellaToMeet.otherTalkingTime += pauseLength;
            }
            else
            {
                PlayRandomSound();
                yield return _waitForSecondsInterval;
                timer += interval;
            }
        }
        currentlyTalking = false;
        ShowEmotion();

    }
    /// <summary>
    /// Exact-name linear search over the controller's clips. A missing clip logs a warning and
    /// returns 0, which leaves only the 0.02 s tail.
    /// </summary>
    float GetAnimationClipLength(Animator animator, string clipName)
    {
        var clips = animator.runtimeAnimatorController.animationClips;
        foreach (var clip in clips)
        {
            if (clip.name == clipName)
            {
                return clip.length;
            }
        }

        Debug.LogWarning($"Animation clip '{clipName}' not found.");
        return 0f;
    }
    /// <summary>
    /// Used when the target building is gone. Every held object still Untagged is dropped at the
    /// worker's feet as a free Carry item, and the list is then emptied.
    /// </summary>
    void NullBuildingInteract()
    {
        if (objectsHeld != null && objectsHeld.Count > 0)
        {
            for (int i = objectsHeld.Count, j = 0; j < i; j++)
            {
                ItemHeld th = objectsHeld[j];
                if (th != null)
                {
                    GameObject ob = th.obRef;
                    if (th.obRef.CompareTag(Manager.tag_Untagged))
                    {
                        Transform t2 = ob.transform;
                        t2.parent = null;
                        t2.position = tTransform.position;
                        ob.tag = Manager.tag_Carry;
                        var add = new Manager.CarryItem
                        {
                            obToCarry = th.obRef,
                            transRef = t2,
                            lastKnownPosition = t2.position,
                            setPos = true
                        };
                        manager.AddCarryItem(add);
                        t2.localScale = Vector3.one;
                        th.obRef = null;
                    }
                }
            }
        }
        objectsHeld.Clear();
        Debug.Log("NullBuildingInteract()  :  Building was Gone on Interacte");
    }

    void ErrorCall()
    {
        Debug.LogError("SOMETHING IN LITTLEGUY NOT YET IMPLEMENTED");
    }

    /// <summary>
    /// Set by ForceCompleteTask so the next CompleteTask grants no experience. It is cleared again
    /// straight after.
    /// </summary>
    bool forcedCompleteAvoidExp;

    /// <summary>
    /// Stops any running task animation first so AnimationTime cannot complete the task a second
    /// time.
    /// </summary>
    public void ForceCompleteTask()
    {
        forcedCompleteAvoidExp = true;
        if (IsInvoking("AnimationTime")) { CancelInvoke("AnimationTime"); }
        CompleteTask();
    }
    /// <summary>
    /// Resets every animator, fishing and meetup flag, applies the task's effect through Manager,
    /// and grants experience: water 3, plant 1, harvest 7, building 5, weed 2, refill 12, interact
    /// 9, meetup 10, fishing 4. Experience is given only when the Manager call reports success. It
    /// then clears the task, releases held items and may chain a follow-up.
    /// </summary>
    void CompleteTask()
    {
        ManagerNullCheck();
        #region Reset All Boolean Animators
        anim.speed = 1f;
        anim.SetBool(AnimParams.Pickup, false);
        anim.SetBool(AnimParams.Harvest, false);
        anim.SetBool(AnimParams.Watering, false);
        anim.SetBool(AnimParams.Carry, false);
        anim.SetBool(AnimParams.Fishin, false);
        anim.SetBool(AnimParams.Casting, false);
        anim.SetBool(AnimParams.Reeling, false);
        anim.SetBool(AnimParams.PullOutRod, false);
        anim.SetBool(AnimParams.FillCan, false);
        anim.SetBool(AnimParams.ActivelySitting, false);
        anim.SetBool(AnimParams.SatDown, false);
        anim.SetBool(AnimParams.Talking, false);
        anim.SetBool(AnimParams.Highfive, false);
        anim.SetInteger(AnimParams.EmotionType, -1);
        anim.SetBool(AnimParams.Shrug, false);
        anim.SetBool(AnimParams.Waving, false);

        rodCastTime = 0f;
        fishHoldTimer = 0f;
        pickedFish = false;
        casted = false;
        pulledOutRod = false;
        reeling = false;
        reelTimer = 0f;
        reelFullTimer = 0f;
        reelsnapTimer = 0;
        if (harvestParticleRoutine != null) { StopCoroutine(harvestParticleRoutine); }
        wasSitting = false;
        atMeetupLocation = false;
        guyInteractionTimeSet = false;
        guyReactionTimeSet = false;
        nonTalkingInteractionDone = false;
        forceFlippedAtMeetup = false;
        passedBackInteractionFinish = false;
        fellaToMeet = null;
        animalToMeet = null;
        anim.SetBool(AnimParams.Talking, false);
        anim.SetBool(AnimParams.Sitting, false);
        anim.SetBool(AnimParams.ActivelySitting, false);
        anim.SetBool(AnimParams.Highfive, false);
        atMeetupLocation = false;
        guyInteractionTimeSet = false;
        guyReactionTimeSet = false;
        forceVocalResponse = false;
        passedBackInteractionFinish = false;
        fellaToMeet = null;
        animalToMeet = null;
        nonTalkingInteractionDone = false;
        // A pending bubble removal is run immediately instead of waiting for its timer.
        if (IsInvoking("DisableEmotion")) { CancelInvoke("DisableEmotion"); DisableEmotion(); }
        #endregion

        #region End Of Task Actions (water, plant, harvest, weed) + (buildng, ui/more, carry)
        int xpAddition = 0;
        switch (taskToAccomplish)
        {
            case TasksToAccomplish.Water:
                if (manager.WaterTile(targetPosFlooredInt))
                {
                    xpAddition = 3;
                    waterCanFillUses++;
                    // At the refill limit the worker goes to the nearest shore tile. The early
                    // return skips experience, the held-item release and the achievement counter.
                    if (waterCanFillUses >= wateringCanFillAmount)
                    {
                        carryLimit = false;

                        grabItem = false;
                        EnableMove();
                        animTime = 0f;
                        doingTask = false;
                        taskToAccomplish = TasksToAccomplish.NoTask;

                        objectRef = null;
                        taskCompleted = true;
                        forcedPathGrab = false;

                        var getVectorInt = manager.GetClosestShoreWaterTile(new Vector3Int(lastTile.x, lastTile.y), this);

                        SetTask((Vector2Int)getVectorInt, TasksToAccomplish.FillCan, 1.6f, null, null);
                        return;

                    }
                }
                break;
            case TasksToAccomplish.Plant:
                if (manager.PlantSeed(targetPosFlooredInt, null))
                {
                    xpAddition = 1;
                }
                break;
            case TasksToAccomplish.Harvest:
                if (manager.HarvestPlant(targetPosFlooredInt, this))
                {
                    xpAddition = 7; // bonus for harvesting

                }
                break;
            case TasksToAccomplish.GoToBuilding:
                if (buildingToInteractWith != null && Manager.audioManagerSet)
                {
                    manager.InteractWithBuilding(buildingToInteractWith, Manager.audioManager.storeItemSound, 1f);
                }
                // If the building disappeared, held items are dropped instead of delivered, and no
                // experience is given.
                if (buildingToInteractWith == null)
                {
                    NullBuildingInteract();
                    break;
                }

                BuildingData check = buildingToInteractWith.dataRef;
                AddMaterials(check);
                xpAddition = 5;
                break;
            case TasksToAccomplish.Weed:
                if (manager.HarvestWeed(targetPosFlooredInt))
                {
                    xpAddition = 2;
                }
                break;
            case TasksToAccomplish.FillCan:
                waterCanFillUses = 0;
                xpAddition = 12;
                break;
            case TasksToAccomplish.Interact:
                {
                    if (manager.brain_HarvestableObjects == null)
                    {
                        manager.brain_HarvestableObjects = new List<Manager.HarvestableObject>();
                    }

                    // The harvestable entry is matched by objectRef. Each known building type
                    // harvests through its own method, and errors are logged with a line number
                    // taken from the exception's stack trace, so one bad building does not stop
                    // the task from completing.
                    var checkFor = manager.brain_HarvestableObjects.Find(x => x.objectRef == objectRef);
                    if (checkFor != null)
                    {
                        var sref = checkFor.scriptToAccess;
                        try
                        {
                            if (sref is TreeTapController treeTap)
                            {
                                treeTap.HarvestTap();
                            }
                            else if (sref is JuiceBarrel juiceBarrel)
                            {
                                juiceBarrel.Harvest();
                            }
                            else if (sref is Animal animal)
                            {
                                animal.Harvest();
                            }
                            else if (sref is FishTrap fishTrap)
                            {
                                fishTrap.HarvestTrap();
                            }
                            else if (sref is Beehive beehive)
                            {
                                beehive.Harvest();
                            }
                            else if (sref is CookingPot cookingPot)
                            {
                                cookingPot.Harvest();
                            }
                            else if (sref is Oven oven)
                            {
                                oven.Harvest();
                            }
                            else if (sref is Windmill windmill)
                            {
                                windmill.Harvest();
                            }
                            else if (sref is FermentationRock fermentationRock)
                            {
                                fermentationRock.Harvest();
                            }
                            else if (sref is UsefulBarrel usefulBarrel)
                            {
                                usefulBarrel.Harvest();
                            }
                            else
                            {
                                Debug.LogError("Missing Type of Building To Interact with of type: " + sref.name);
                            }
                        }
                        catch (Exception er)
                        {
                            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(er, true);
                            int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
                            Debug.LogError(string.Format("LittleGuy.CompleteTask() : Error Harvesting from a building, (source:{0}) ", lineNumber) + er.Message);
                        }
                        checkFor.currentlyTargeted = false;
                        xpAddition = 9;
                    }
                    else
                    {
                        Debug.Log("Error with Interact Object");
                    }
                    break;
                }
            case TasksToAccomplish.Meetup:
                xpAddition = 10;
                break;
            case TasksToAccomplish.Fishing:
                // Needs targettedTileData. Only a line that did not snap adds fishing experience
                // and the achievement count.
                targettedTileData.currentlyTargeted = false;
                if (lineSnapped == false)
                {
                    xpAddition = 4;
                    fishing_ExpCurrent += xpAddition;
                    Journal.UpAchievementStat(AchievementStat.fishingfella, wantPopup: false);
                }
                lineSnapped = false; // Make it False for the next SetTask(Fishing) && animation completion
                break;
        }
        // The previous value is recorded first so the bar eases from it, and the setter restarts
        // the easing.
        if (forcedCompleteAvoidExp == false)
        {
            levelup_PreviousExpValue = LevelUpExp;
            LevelUpExp += xpAddition;
        }
        forcedCompleteAvoidExp = false;

        #endregion

        #region Complete Task Stuff and Check for Growth Case
        // waterTaskDone is true after a Plant task and plantTaskDone after a Harvest task. Either
        // one enables the follow-up below.
        bool waterTaskDone = taskToAccomplish == TasksToAccomplish.Plant;
        bool plantTaskDone = taskToAccomplish == TasksToAccomplish.Harvest;
        animTime = 0f;
        doingTask = false;
        taskToAccomplish = TasksToAccomplish.NoTask;

        objectRef = null;
        // The target is cleared to the origin and the floored copies are updated. Read
        // targetPosFlooredX and Y before this line if the completed tile is needed; the follow-up
        // below uses copies taken here.
        int completedTileX = targetPosFlooredX;
        int completedTileY = targetPosFlooredY;
        targetPos = Vector2Int.zero;
        SetFlooredTilePos();
        taskCompleted = true;
        forcedPathGrab = false;

        // Each held item still linked to an object has its tracker released before the list is
        // cleared.
        if (objectsHeld != null)
        {
            if (objectsHeld.Count > 0)
            {
                for (int i = objectsHeld.Count, j = 0; j < i; j++)
                {
                    ItemHeld heldItem = objectsHeld[j];
                    if (heldItem != null)
                    {
                        if (heldItem.obRef != null)
                        {
                            ItemTracker.ReleaseItem(heldItem.itemRefComp.trackedItemForRelease);
                        }
                    }
                }
                objectsHeld.Clear();
            }
        }
        bool AllowProducing = false;
        // Entered when focus_Plant is on, or focus_Water is on and it is not raining. It then
        // waters the completed tile if focus_Water is on and the tile can be watered, or else
        // plants it if focus_Plant is on and an unplanted seed is there. Planting needs the tile's
        // objectRef.
        if (waterTaskDone || plantTaskDone)
        {
            if (focus_Plant || (focus_Water && !manager.rainy))
            {
                Manager.FarmTileData getCurrentData = manager.GetFarmTileAt(completedTileX, completedTileY);

                if (getCurrentData != null)
                {
                    if (focus_Water && manager.IsWaterableCheck(getCurrentData, false))
                    {
                        SetTask(getCurrentData.tilePos, TasksToAccomplish.Water, 1.5f, null, null);
                        AllowProducing = true;
                    }
                    else if (focus_Plant && manager.HasUnplantedSeedCheck(getCurrentData))
                    {
                        SetTask(getCurrentData.tilePos, TasksToAccomplish.Plant, 0.2f, getCurrentData.objectRef.gameObject, null, null, null);
                        AllowProducing = true;
                    }
                }
            }
        }
        if (!AllowProducing)
        {
            SetCurrentTask();
        }

        Journal.UpAchievementStat(AchievementStat.taskCompleted, wantPopup: false);
        #endregion
    }

    /// <summary>
    /// Hands the whole held stack to whichever building matches the data, found through
    /// TryGetComponent on the target building. Storage goes to Manager.AddItems, while null data
    /// and the feeding spot only log an error.
    /// </summary>
    void AddMaterials(BuildingData data)
    {
        if (data == null)
        {
            ErrorCall();
            return;
        }
        if (data == manager.storage)
        {
            manager.AddItems(objectsHeld, false);
        }
        else if (data == manager.personCreator)
        {
            buildingToInteractWith.TryGetComponent(out PersonCreator tempFinder);
            tempFinder.AddMaterial(objectsHeld);
        }
        else if (data == manager.compostHeap)
        {
            buildingToInteractWith.TryGetComponent(out CompostHeap tempFinder);
            tempFinder.AddMaterial(objectsHeld);
        }
        else if (data == manager.juiceBarrel)
        {
            buildingToInteractWith.TryGetComponent(out JuiceBarrel tempFinder);
            tempFinder.AddedTheItemToTheBuilding(objectsHeld);
        }
        else if (data == manager.cookingPot)
        {
            buildingToInteractWith.TryGetComponent(out CookingPot tempFinder);
            tempFinder.AddedTheItemToTheBuilding(objectsHeld);
        }
        else if (data == manager.oven)
        {
            buildingToInteractWith.TryGetComponent(out Oven tempFinder);
            tempFinder.AddedTheItemToTheBuilding(objectsHeld);
        }
        else if (data == manager.windmill)
        {
            buildingToInteractWith.TryGetComponent(out Windmill tempFinder);
            tempFinder.AddedTheItemToTheBuilding(objectsHeld);
        }
        else if (data == manager.usefulBarrel)
        {
            buildingToInteractWith.TryGetComponent(out UsefulBarrel tempFinder);
            tempFinder.AddedTheItemToTheBuilding(objectsHeld);
        }
        else if (data == manager.fermentationRock)
        {
            buildingToInteractWith.TryGetComponent(out FermentationRock tempFinder);
            tempFinder.AddedTheItemToTheBuilding(objectsHeld);
        }
        else if (data == manager.feedingSpot)
        {
            ErrorCall();
        }
    }

    LanguageHandler language;
    /// <summary>
    /// Builds the label from the action prefix plus the translation key "guy.task." + the task name
    /// in lower case with spaces removed. For example, GoToBuilding uses "guy.task.gotobuilding".
    /// It returns without a change when no language handler or label exists.
    /// </summary>
    public void SetCurrentTask()
    {
        if (language == null)
        {
            language = LanguageHandler.Instance == null ? FindFirstObjectByType<LanguageHandler>() : LanguageHandler.Instance;
        }
        if (language == null)
        {
            return;
        }

        if (actionTextRef == null)
        {
            Debug.Log("SetCurrentTask() : actionTextRef == null");
            return;
        }
        string taskActionText = taskToAccomplish.ToString().ToLower().Replace(" ", "");

        actionTextRef.text = language.GetTranslation("ui.guylabel.action") + (!string.IsNullOrEmpty(taskActionText) ? language.GetTranslation("guy.task." + taskActionText) : "");
    }

    #region Name changing

    /// <summary>
    /// Copies the input field's text as the worker's name and updates the follow button's hover
    /// text.
    /// </summary>
    public void SetName()
    {
        playerSetName = nameTextRef.text;
        if (buthover != null)
        {
            buthover.hoverText = "Follow " + playerSetName;
        }
    }

    public void DoWobble()
    {
        Journal.UpAchievementStat(AchievementStat.timesWobbled, wantPopup: false);
    }

    #endregion

    #region Picking Task Focus
    /// <summary>
    /// Toggles the flag named by the button string and shows checkbox sprite 1 for on and 0 for
    /// off. An unknown string toggles nothing, but the manager's buttons are still refreshed.
    /// </summary>
    public void SetFocus(string buttonType, UnityEngine.UI.Image imagRef)
    {
        if (buttonType == "carry")
        {
            focus_Carry = !focus_Carry;
            if (focus_Carry)
            {
                imagRef.sprite = manager.focusButtonCheckBoxes[1];
            }
            else
            {
                imagRef.sprite = manager.focusButtonCheckBoxes[0];
            }
        }
        else if (buttonType == "harvest")
        {
            focus_Harvest = !focus_Harvest;
            if (focus_Harvest)
            {
                imagRef.sprite = manager.focusButtonCheckBoxes[1];
            }
            else
            {
                imagRef.sprite = manager.focusButtonCheckBoxes[0];
            }
        }
        else if (buttonType == "plant")
        {
            focus_Plant = !focus_Plant;
            if (focus_Plant)
            {
                imagRef.sprite = manager.focusButtonCheckBoxes[1];
            }
            else
            {
                imagRef.sprite = manager.focusButtonCheckBoxes[0];
            }
        }
        else if (buttonType == "water")
        {
            focus_Water = !focus_Water;
            if (focus_Water)
            {
                imagRef.sprite = manager.focusButtonCheckBoxes[1];
            }
            else
            {
                imagRef.sprite = manager.focusButtonCheckBoxes[0];
            }
        }
        else if (buttonType == "fishing")
        {
            enable_Fishing = !enable_Fishing;
            if (enable_Fishing)
            {
                imagRef.sprite = manager.focusButtonCheckBoxes[1];
            }
            else
            {
                imagRef.sprite = manager.focusButtonCheckBoxes[0];
            }
        }
        manager.LGH_CheckButtonStuff(manager.lgh_currentSortGuyType);
    }

    #endregion

    #region Stop/Resume Thought Process
    /// <summary>
    /// Acts only on transitions. Pausing shows the base sprite and hides the bucket, and resuming
    /// re-enables the animator so it takes over the sprite again. It returns true while paused, so
    /// Update stops early.
    /// </summary>
    bool StopThinkingCheck()
    {
        if (pauseAbilityToThink)
        {
            if (!animPaused)
            {
                spriteRenderer.sprite = baseSprite;
                bucketRenderer.enabled = false;
                anim.enabled = false;
                animPaused = true;
            }
            return true;
        }
        else
        {
            if (animPaused)
            {
                bucketRenderer.enabled = true;
                anim.enabled = true;
                animPaused = false;
            }

            return false;
        }
    }

    #endregion

    #region Holding Currently (Fully Handled)
    /// <summary>
    /// Grabbed: the hover panel shows and animation runs at normal speed. Released: the panel hides
    /// and shadowAdjusting blocks Update and FixedUpdate until GrabMove lowers the worker. Any
    /// running GrabMove is replaced.
    /// </summary>
    void HoldCheck()
    {
        if (internalHold)
        {
            anim.SetBool(AnimParams.Grabbed, true);
            highlighted = true;
            Highlight();
            anim.speed = 1f;
        }
        else
        {
            anim.SetBool(AnimParams.Grabbed, false);
            highlighted = false;
            Highlight();
            shadowAdjusting = true;
            anim.speed = walkSpeed;
        }

        if (routine != null)
        {
            StopCoroutine(routine);
        }
        routine = StartCoroutine(GrabMove(internalHold));
    }

    /// <summary>
    /// While held, only shadowHeight eases toward 1 below the rest position. On release, the worker
    /// drops 1.25 units and the shadow returns to rest at 14.8 units/s, about 0.3 per 0.02 s tick,
    /// so roughly five ticks. The loop ends when both are exactly at their targets, after which the
    /// worker requests a path again.
    /// </summary>
    IEnumerator GrabMove(bool check)
    {
        float moveSpeed = 14.8f;

        Vector2 targetPosMain = check ? (Vector2)tTransform.position
            : (Vector2)tTransform.position - new Vector2(0, 1.25f);

        Vector2 targetPosShadow = check ? localShadowPos - new Vector2(0, 1f)
            : localShadowPos;
        if (shadowObject == null) { shadowObject = tTransform.Find("Shadow"); }

        do
        {
            float delta = 0.02f;
            yield return YieldCache._waitForSeconds0_02;
            if (check)
            {
                shadowHeight = Mathf.MoveTowards(shadowHeight, targetPosShadow.y, moveSpeed * delta);
            }
            else
            {
                tTransform.position = Vector3.MoveTowards(tTransform.position, targetPosMain, moveSpeed * delta);
                shadowHeight = Mathf.MoveTowards(shadowHeight, targetPosShadow.y, moveSpeed * delta);

                var a = Mathf.MoveTowards(shadowObject.localPosition.x, targetPosShadow.x, moveSpeed * delta);
                Vector2 b = new Vector2(a, shadowHeight);
                shadowObject.localPosition = b;
            }

        } while ((Vector2)shadowObject.localPosition != targetPosShadow || (Vector2)tTransform.position != targetPosMain);

        shadowAdjusting = false;
        GrabPath();
        StopCoroutine(routine);
        routine = null;
    }

    /// <summary>
    /// Picks from 0 up to, but not including, the largest Names value and returns its name.
    /// </summary>
    public string GetRandomName()
    {
        Names temp = Enum.GetValues(typeof(Names)).Cast<Names>().Max();
        int randomNum = UnityEngine.Random.Range(0, (int)temp);
        Debug.Log(string.Format("GetRandomName, returned:{0}", (Names)randomNum));
        return ((Names)randomNum).ToString();
    }

    #endregion

    #region Fishing
    /// <summary>
    /// River tiles use River fish with size limit 999. Ponds use Pond fish limited by the pond's
    /// tile count, with a minimum of 4, so a 10-tile pond allows fish with catchableWaterSize up to
    /// 10. A PondDetailManager must exist.
    /// </summary>
    public Item PickFishToCatch(Manager.FarmTileData data)
    {
        FishingAreaType type = FishingAreaType.Pond;
        if (data.riverTile) { type = FishingAreaType.River; }

        int addsize = 4;
        if (type == FishingAreaType.Pond)
        {
            PondDetailManager pond = PondDetailManager.Instance;
            if (pond == null)
            {
                pond = FindAnyObjectByType<PondDetailManager>();
            }
            if (pond.GetPond(new Vector3Int(data.tilePos.x, data.tilePos.y), out PondDetailManager.Pond gotPond))
            {
                var c = gotPond.allTilesWithinPond.Count;
                addsize = c > addsize ? c : addsize;
            }
        }

        int size = type == FishingAreaType.River ? 999 : addsize;
        var catchableList = GetFishItemsCatchable(type, size);
        return GetFishFromRarity(catchableList);

    }

    /// <summary>
    /// Grabs the Possible Fish to Catch at Some point in conditions that match what little guys criteria needed, and the cath type (to cancel the river fishes)
    /// </summary>
    /// <param name="type">Zone to check fishing collider</param>
    /// <param name="size">Collider size of the fishing collider (not the fishes)</param>
    /// <returns></returns>
    public List<Item> GetFishItemsCatchable(FishingAreaType type, int size)
    {
        var returning = new List<Item>();
        foreach (var item in catchableFishItemList)
        {
            var fishData = item.linkedFishData;
            if (fishData.fellaAreaType == type &&
                fishData.catchableWaterSize <= size &&
                currentFishingLevel >= fishData.fellaLevelRequiredToCatch)
            {
                returning.Add(item);
            }
        }
        return returning;
    }

    /// <summary>
    /// Grabs a random fish from some catchable list (already combed through parameters you want)
    /// </summary>
    /// <param name="catchableList">Already Checked list of the widest range for the littleguys to PICK and catch given their conditions</param>
    /// <returns></returns>
    public Item GetFishFromRarity(List<Item> catchableList)
    {
        float totalWeight = 0;
        foreach (var item in catchableList)
        {
            totalWeight += item.linkedFishData.rarity;
        }

        float randomPoint = UnityEngine.Random.value * totalWeight;
        for (int i = 0; i < catchableList.Count; i++)
        {
            var item = catchableList[i];
            var checkRarity = item.linkedFishData;
            if (randomPoint < checkRarity.rarity)
            {
                return item;
            }
            randomPoint -= checkRarity.rarity;
        }

        //backup just to end it
        return catchableList[0];
    }

    #endregion
}
