using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using MessagePack;
using Unity.Collections;
using Pathfinding;
using UnityEngine.Tilemaps;
public partial class Manager : MonoBehaviour
{
    [Header("Controlling Stuff")]

    public static bool applicationFocused = true;
    public static bool audioManagerSet = false;
    public static bool steamForcedQuit = false;
    public static bool ignoreBorderChange = false;

    /// <summary>
    /// A sentinel cell position used to mean "not on the map". It lies far outside any valid tile
    /// coordinate.
    /// </summary>
    public static readonly Vector2Int outsideTheMapBase = new Vector2Int(-999, -999);

    private static int butterflyTotalCap = 200;

    public static WeatherType currentWeather = WeatherType.Sunny;

    public class CarryItem {
        public Transform transRef; //reference
        public GameObject obToCarry;
        public bool addedToDict; //has it been added to the dict?
        public bool setPos; //is it in position. once setPos is true, add it to the dictionary

        public Vector3 lastKnownPosition; //position in case it is deleted, add to despositList
    }

    public class SlotCheck {
        public string translatedStringForSearching = "";
        public GameObject slotRef;
        public RectTransform slotRectRef;
        public BuildingData buildRef;
        public Item itemRef;
        public CosmeticData cosmeticRef;
        public int cost;
        public bool isVisible = true;
        public bool inVisibleRange;
        public bool isActive;
    }

    private static bool newForestGen = false;

    public class AnimalBug {
        public GameObject obj;
        public Food foodRef;
        public int assignedAmount;
    }

    [Serializable]
    public class ShopTabNotifs {
        public RectTransform notifRef;
        public TMP_Text notifTextAmount;
        [ReadOnly] public int amount;
    }
    [Serializable] public class CosmeticUnlock {
        public CosmeticData dataRef;
        public bool unlocked;
    }
    [Serializable] public class UnlockAnimal {
        public AnimalData animalToCheck;
        public GameObject animalPurchaseTileToEnable;
    }
    //YOU CAN CHANGE THESE, NO NEED TO CHANGE IN ALL THE COPIES
    private static Vector2 perl1ForestOffset = new Vector2(20000, 90000); //Generate the same map repeatedly through different offsets. TOP drags the y, BOTTOM drags the x | weird value to make sure noises do not align
    private static float perl1Scale = 0.05f; //Make sure the end results arent too noisy or too spread apart aka. generic               | .15 seems nice | (center piecey)
    private static float perl1Amp = 2f; //Increases the amplitude of the sample and increases the fluctuations

    private static Vector2 perl2ForestOffset = new Vector2(6000, 200); //Generate the same map repeatedly through different offsets. TOP drags the y, BOTTOM drags the x | weird value to make sure noises do not align
    private static float perl2Scale = 0.1f; //Make sure the end results arent too noisy or too spread apart aka. generic               | .15 seems nice | (spread out peices)
    private static float perl2Amp = 1.5f; //Increases the amplitude of the sample and increases the fluctuations

    private static Vector2 perl3ForestOffset = new Vector2(100, 9.999999e+6f); //Generate the same map repeatedly through different offsets. TOP drags the y, BOTTOM drags the x | weird value to make sure noises do not align
    private static float perl3Scale = 0.2f; //Make sure the end results arent too noisy or too spread apart aka. generic               | .15 seems nice | (spread out peices)
    private static float perl3Amp = 1; //Increases the amplitude of the sample and increases the fluctuations

    private static Vector2 perl4ForestOffset = new Vector2(500000f, 12340005); //Generate the same map repeatedly through different offsets. TOP drags the y, BOTTOM drags the x | weird value to make sure noises do not align
    private static float perl4Scale = 0.3f; //Make sure the end results arent too noisy or too spread apart aka. generic               | .15 seems nice | (spread out peices)
    private static float perl4Amp = .45f; //Increases the amplitude of the sample and increases the fluctuations


    private static Vector2 perlEmptyForestOffset = new Vector2(888888, 888888); //Generate the same map repeatedly through different offsets. TOP drags the y, BOTTOM drags the x | weird value to make sure noises do not align
    private static float perlEmptyForestScale = 0.5f; //Make sure the end results arent too noisy or too spread apart aka. generic               | .15 seems nice | (spread out peices)
    private static float perlEmptyForestAmp = .25f; //Increases the amplitude of the sample and increases the fluctuations

    public static string tag_Untagged = "Untagged";
    public static string tag_Carry = "Carry";
    public static string tag_Wiggler = "Wiggler";
    public static float progressGoalHeightAdjust = 0;
    private void SortLittleGuysDefault() { sortHandler.LGH_SortLittleGuys(0); }



    public class LittleGuySlots {
        public GameObject slotRef;
        public RectTransform slotRect;
        public LittleGuy guyRef;
        public RectTransform pullTabRef;
        public RectTransform focusGroupRef;
        public bool inVisibleRange;
        public bool isActive;
        public bool isVisible = true;
    }

    public class AnimalSlots {
        public TMP_InputField nameField;
        public GameObject slotRef;
        public RectTransform slotRect;
        public Animal animalRef;
        public bool inVisibleRange;
        public bool isActive;
        public bool isVisible = true;
    }

    [Serializable]
    public class LittleGuyTab {
        public GameObject tabRef;
        public TMP_Text textRef;
        public Image tabBackground;
        public GuyType type;
    }

    public class HighlightObject {
        public GameObject obj;
        public LittleGuy guyRef;
        public TMP_Text nameText;
        public TMP_Text taskText;
    }

    [Serializable] 
    public class MenuScrollbar {
        public Scrollbar scrollbar;
        public float minHeight;
        public float maxHeight;
        public float amountOfSteps = 10;
    }

    [Serializable] 
    public class InventoryItem {
        public string translatedStringForSearching = ""; //the strings below get generated after text is looked up I call this the outter lookup,
        public Item itemRef;
        public int amountInStack;
        public int amountWaitingToBeRecieved;
        public CanvasGroup canvasRef;

        public GameObject slotRef;
        public RectTransform slotRectRef;
        public InventorySlotRefHolder hold;

        public bool isVisible = true;
        public bool inVisibleRange;
        public bool isActive;
    }
    [Serializable] 
    public class RequestedItem {
        public Item itemRef;
        public int amountRequested;
        public int currentItemsWaitingToBeRetrieved;
        public BuildingRef buildingWhoRequested;
        public bool addedToDict;
    }


    [Serializable]
    public class FarmTileData {
        [ReadOnly] public float p_shakeAmount = 1;
        [ReadOnly] public float w_shakeAmount = 1;
        public bool valuesSet; //have you set the variables for this tile?
        public bool currentlyClouded;
        public bool underground;
        public bool riverTile;
        public bool purchasable;
        public bool locked; //is it locked if you havent completed the tutorial
        public bool currentlyTargeted; //check if an animal is currently trying to poop on this tile
        public bool isHung; //is it a hanging planter?
        public bool isOccupied; //is this tilled? has a building on it?

        [Space(25)]
        public Vector2Int tilePos;

        public bool isDetailed; //when a flower bush is planted you detail it with a bush, this also affects properly shadows with new add offset
        public bool isDirt; //is turning a planter box into regular dirt.

        //Plants        
        public bool isPlanted; //is a tree, bush or flower planted on it. a little sprout is planted until it is replaced with a full thing when the time is up
        public bool isWatered; //yep this one is self-explanatory
        public bool isHarvestable;
        public bool isMarkedForHarvest;
        public bool isProducable;
        public bool isWeed;

        public bool isSprinkled; //yep this one is self-explanatory too.
        public bool isWaterTile; //kind of self-explanatory
        public bool isPond;
        public bool isFertilized;
        public bool isCovered; //is it covered up via scarecrow or tarp or w/e in the future

        public bool isMarkedDecoration;

        /// <summary>
        /// Starts at 2 so that a new tile is probably allowed to run its first weed check at once.
        /// </summary>
        public float timeSinceWeedCheck = 2; //need at least 2 seconds between each weed distance determine check or massive lag spike

        [Space(15)]
        //keep track of time left for watering & growing
        public float waterEvaporationTime;
        public float growthAmount;
        public float produceTime;
        public int waterAmount;

        //Oboject refs
        public SpriteRenderer objectRef;
        public Transform objectTrans;
        public GameObject gameObRef; //if you ever need to delete the sprite
        /// <summary>
        /// A value of -1 means no crop sprite has been picked yet, so the first sprite update
        /// always applies.
        /// </summary>
        public int lastCropSpriteIndex = -1;


        //TREES ONLY!
        public bool hasTreeTrunk;
        public bool hasTreeShadow;
        public SpriteRenderer treeTrunk;
        public Transform trunkTrans;
        public SpriteRenderer treeShadow;
        public Transform shadowTrans;
        public PlantData cropData;

        [Space(25)]
        //WEED ONLY STUFF
        public SpriteRenderer weedObjectRef;
        public float weedGrowth; //works a bit like cropGrowth but weeds. keep in mind you must remove these to get the tile working again, so make sure they arent super costly to destroy
        public PlantData weedData; //save the weed type so is can be summoned again if split
        
        public Transform buildRef; //just used for the transition so we know were on differnt layers 

        public bool hasHarvestMark;
        public int producedXTimes; //keep track of harvests so you can get multiple things. loss in value.
        public int regrowthsLeft;

        public BuildingRefInTile farmData;
        public BuildingRefInTile floorData;
        public BuildingRefInTile buildingData;
        public BuildingRefInTile fertilizerData;

        public int fertilizerUseCount; //bigger fertilizer means this is gonna go down faster, hows that for an example.

        /// <summary>
        /// These flags stop a tile from being checked twice within one manual pass.
        /// </summary>
        public bool checkedFarm, checkedFloor, checkedBuilding; //whenever i go to check if its on this tile manually i need to see if its already been checekd

        public float plantRandomOffset;

        public bool wasFullGrown; //used for the regrowth bonus, only works on still in tile plants and not seeds in your hand

        /// <summary>
        /// The list starts with a capacity of 5 to avoid regrowing it for the usual few jobs per
        /// tile.
        /// </summary>
        public List<TrackingJob> jobsOnThisTile = new List<TrackingJob>(5);

        public bool pluckableJobSet;
    }

    [Serializable] public class BuildingRefInTile {
        public BuildingData data;
        public string titleKey;
        public string destructionKey;
    }

    /// <summary>
    /// Plain state for a damped spring that moves currentValue toward targetValue. The thresholds
    /// decide when the value and velocity count as settled.
    /// </summary>
    public class SpringValue
    {
        public float currentValue;
        public float currentVelocity;
        public float targetValue;

        public float stiffness = 1f;
        public float damping = 0.1f;
        public float valueThreshold = 0.01f;
        public float velocityThreshold = 0.01f;
    }

    [Serializable]
    public class MenuMover
    {
        public bool moverDone;
        public bool setStats;
        public bool anchored;
        public bool stretchy;
        public bool moveOntoScreen;
        public bool targetSet;
        public bool background;


        public Vector2 sizeDelta;
        public Vector2 targetPos;
        public RectTransform transform;
        public List<CanvasGroup> groupsToFade = new List<CanvasGroup>();

        //SPRING STUFF

        public Vector2 setCurrent, setTarget;

        public bool setUp;
        public SpringValue setWidth, setHeight;
        public float setTimer;
        public bool setTargetSize;
        public Vector2 targetSize;
    }


    public static class CameraUtil
    {
        /// <summary>
        /// Converts a screen position to a world point and returns false whenever the result can't
        /// be relied on. On false, world is left at default (all zeros), so callers must check the
        /// return value rather than use world directly.
        /// </summary>
        public static bool TryScreenToWorldPoint(Camera cam, Vector3 screenPosIn, float depthIfNeeded, out Vector3 world)
        {
            world = default;
            if (cam == null) return false;

            Vector3 sp = screenPosIn;

            // Defensive: Input can produce NaN in bizarre cases (alt-tab, resume, mouse teleports, driver quirks)
            if (!float.IsFinite(sp.x) || !float.IsFinite(sp.y) || !float.IsFinite(sp.z))
            {
                return false;
            }

            // Perspective cameras require z > 0. Orthographic can accept whatever, but we still normalize to a plane distance.
            if (!cam.orthographic)
            {
                // ScreenToWorldPoint on a perspective camera needs a positive distance, so a zero
                // or negative z is replaced by depthIfNeeded. That value is floored at 0.001, so a
                // zero or negative depthIfNeeded still gives a usable plane.
                if (sp.z <= 0f) sp.z = Mathf.Max(0.001f, depthIfNeeded);
            }

            // If the pointer is outside the camera's rendering area, the camera math becomes wildly unstable.
            if (!cam.pixelRect.Contains(new Vector2(sp.x, sp.y)))
            {
                return false;
            }

            world = cam.ScreenToWorldPoint(sp);

            // Final sanity check (catches FOV/near-plane edge cases)
            if (!float.IsFinite(world.x) || !float.IsFinite(world.y) || !float.IsFinite(world.z))
            {
                return false;
            }

            return true;
        }
    }
    public static class UIHitTest
    {
        /// <summary>
        /// A shared buffer kept at class level, presumably so raycast results can be reused without
        /// allocating each call.
        /// </summary>
        private static readonly List<RaycastResult> _results = new List<RaycastResult>(16);

        /// <summary>
        /// The fallbackScreenPos argument is ignored. The answer comes only from
        /// EventSystem.current, and it is false whenever no EventSystem exists.
        /// </summary>
        public static bool IsPointerOverUI(Vector2? fallbackScreenPos = null)
        {
            //the screen pos fallback is not used

            var es = EventSystem.current;
            if (es == null) return false;

            // simplest path:
            return es.IsPointerOverGameObject();

        }
    }

    public static class InputHelper {
        /// <summary>
        /// Maps a raw axis through a 0.2 dead zone and stretches the rest back to 0..1, keeping the
        /// sign. Example: raw 0.6 gives (0.6 - 0.2) / 0.8 = 0.5, raw -1 gives -1, and any raw value
        /// below 0.2 in size gives 0.
        /// </summary>
        public static float GetAxisRawRescaled(string axisName) {
            var raw = Input.GetAxisRaw(axisName);
            if (Mathf.Abs(raw) < .2f) return 0;
            var sign = Mathf.Sign(raw);
            // Without this rescale the output would jump from 0 straight to 0.2 at the edge of the
            // dead zone. Clamp01 keeps the result at most 1 if the raw value goes past 1.
            var rescaled = (Mathf.Abs(raw) - .2f) / (1f - .2f);
            return sign * Mathf.Clamp01(rescaled);
        }
    }

    [Serializable]
    public class Particle
    {
        public Transform trans;
        public Transform shadowTrans;
        public SpriteRenderer rend;

        public SpringValue leafRotate;

        public float extraSpeedAddX;
        public float extraSpeedAddY;
        public bool swapLayer;
        public bool stopDrop;
        public float height;

        public float baseRot;
        public float velocity;
        public bool active = true;
    }

    public class CosmeticTile {
        public RectTransform rect;
        public CosmeticUnlock unlockDataLink;
        public bool placeholder;

        public TMP_Text amountText;
    }

    #region JOB TRACKING

    [Serializable]
    public class ShorlineWaterTile {
        public FarmTileData dataRef;
        public SideOfShore shoreSide;
        public bool bottomShore;
    }

    #endregion

    public class InventoryInternalTracker {
        public Manager.InventoryItem inventorySlotRef;
    }

    private class AdjustableUIPiece {
        public bool adjusted;
        public RectTransform rectTransformRef;
    }

    private class TrunkShadowOb {
        public Transform transform;
        public SpriteRenderer renderer;
        public GameObject ob;
    }

    #region PLANT SHAKING STUFFS

    [Serializable] 
    public sealed class PlantShaker {
        public Transform plant;
        private PlantDataHolder holder;
        private bool particlesEnabled;
        private bool quick;
        private int dirOverride;
        private Quaternion targetQuat;
        private float baseRot;
        private float baseShakeSigned;
        private float shakeAmount;
        private float startVolume;
        private SpringValue spring;
        public float t;
        private AudioManager audioManager;
        private bool audioManagerSet;

        public void Init(Transform plantToShake, PlantDataHolder cachedHolder, int dir, bool particleEnabled, bool quickShake, AudioManager audioMgr, bool audioMgrSet) {

            plant = plantToShake;
            holder = cachedHolder;
            particlesEnabled = particleEnabled;
            quick = quickShake;
            dirOverride = dir;

            // A quick shake uses a stiffer spring with more damping, so it settles faster than a
            // normal one.
            spring = new SpringValue { stiffness = quickShake ? 1560 : 1360, damping = quickShake ? 24.2f : 20.2f }; // tune: 180, 10 -snap back: 1000, 15 // 260, 12 - whip
            audioManager = audioMgr;
            audioManagerSet = audioMgrSet;

            // The shake rotation is added on top of the plant's current z angle, and the plant is
            // restored to that angle when it settles.
            baseRot = plantToShake != null ? plantToShake.localEulerAngles.z : 0f;
            targetQuat = Quaternion.AngleAxis(baseRot, Vector3.forward);

            float shakeAmountLocal = 1f;

            if (holder != null && holder.dataRef != null) {
                FarmTileData data = holder.dataRef;
                PlantData pd = data.cropData;
                bool isWeed = holder.isWeed;

                if (data != null && pd != null) {
                    float growth = isWeed ? data.weedGrowth : data.growthAmount;
                    // Weed timing, strength and rustle come from weedData, but this whole block
                    // only runs when cropData is non-null, even for weeds.
                    float total = isWeed ? data.weedData.growthTimeInSeconds : pd.growthTimeInSeconds;

                    // Growth is a 0..1 fraction. A zero or negative total growth time gives 0,
                    // which avoids dividing by zero.
                    float growthPerc = total > 0f ? Mathf.Clamp01(growth / total) : 0f;

                    float shakeGoal = isWeed ? data.weedData.shakeAmount : pd.shakeAmount;
                    // The shake strength scales from 1 for a fresh plant up to the plant data's
                    // shakeAmount when fully grown. Example: shakeAmount 3 at half growth gives 2.
                    shakeAmountLocal = FastLerp(1, shakeGoal, growthPerc);

                    // The computed strength is cached on the tile, with weed and plant kept
                    // separately.
                    if (isWeed) data.w_shakeAmount = shakeAmountLocal;
                    else data.p_shakeAmount = shakeAmountLocal;

                    if (audioManagerSet)
                    {
                        var rustleArr = (isWeed ? data.weedData.rustleType : pd.rustleType) == RustleType.Grass ? audioManager.rustle_Grass : audioManager.rustle_Bush;
                        if (rustleArr != null && rustleArr.Length > 0)
                        {
                            float sfx = quickShake ? 0.28f : 0.45f;
                            audioManager.PlayAudio_SoundEffect(rustleArr[UnityEngine.Random.Range(0, rustleArr.Length)], sfx, "plant_shake", plantToShake.gameObject, null, false, true, 2.5f);
                        }
                    }

                    if (particlesEnabled)
                    {
                        // Random.Range with ints excludes the upper bound, so this gives 0, 1 or 2
                        // particles, and zero means nothing spawns.
                        int spawnAmount = UnityEngine.Random.Range(0, 3);
                        if (spawnAmount > 0)
                        {
                            // The spawn height rises with both the sprite's height above one unit
                            // and the growth fraction. A plant with no growth spawns at the base.
                            float tileHeightVal = data.objectRef != null ? (data.objectRef.bounds.size.y - 1f) * UnityEngine.Random.Range(0.15f, 0.55f) : 0f;
                            float mixHeightVal = (0.15f + tileHeightVal) * Mathf.Clamp01(growthPerc); // best height option
                            // Falls back to a scene search when the singleton isn't set yet.
                            var ph = ParticleHandler.instance != null ? ParticleHandler.instance : UnityEngine.Object.FindAnyObjectByType<ParticleHandler>();
                            if (plantToShake != null && ph != null)
                            {
                                // Tree pollen uses a larger surface value than other pollen types.
                                float surf = pd.pollenType == PollenType.Tree ? 1.5f : 0.2f;
                                ph.MassSpawnParticles(spawnAmount, plantToShake.position + new Vector3(0f, mixHeightVal, 0f), mixHeightVal - .5f, surf, false, 0f, pd);
                            }
                        }
                    }
                }
            }
            shakeAmount = shakeAmountLocal;
            startVolume = quickShake ? 6f : 9f;
            // The peak swing in degrees is startVolume times shakeAmount times the direction.
            // Example: a normal shake with strength 2 and direction -1 gives -18. A direction of 0
            // gives no swing.
            baseShakeSigned = startVolume * shakeAmount * dirOverride;

            t = 0f;
        }

        /// <summary>
        /// Returns true once the shake is finished and holder.shaking has been cleared. It also
        /// returns true at once if the plant or holder is gone.
        /// </summary>
        public bool Tick(float dt)
        {
            if (plant == null || holder == null)
            {
                if (holder != null) holder.shaking = false;
                return true;
            }

            t += dt;

            float goal;
            // The goal follows three phases. For a normal shake it holds the peak until 0.10s,
            // then the opposite peak until 0.20s, then rest. The quick-shake timings are 0.06s and
            // 0.10s.
            if (t >= (quick ? 0.10f : 0.20f)) goal = 0f;
            else if (t >= (quick ? 0.06f : 0.10f)) goal = -baseShakeSigned;
            else goal = baseShakeSigned;

            SpringCalculation(spring, goal, dt);

            float rot = spring.currentValue + baseRot;
            // This sets the world rotation, while baseRot came from the local angle. The two only
            // match when the parent has no z rotation.
            plant.rotation = Quaternion.AngleAxis(rot, Vector3.forward);

            // Convergence is only checked just after the rest phase begins. The test is on signed
            // velocity, so any negative velocity counts as settled.
            if (t > (quick ? 0.11f : 0.21f))
            {
                // same-frame convergence logic as GetShakeRadianWeight
                if (spring.currentVelocity <= (quick ? 0.01f : 0.000001f))
                {
                    // Snaps exactly back to the starting angle so no leftover spring offset stays
                    // on the plant.
                    plant.rotation = targetQuat;
                    holder.shaking = false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the state so this shaker can be reused. The spring object is kept and zeroed, so
        /// Init must run again before the next Tick.
        /// </summary>
        public void Reset()
        {
            plant = null;
            holder = null;
            quick = false;
            particlesEnabled = false;
            dirOverride = 0;
            targetQuat = Quaternion.identity;
            baseRot = 0f;
            baseShakeSigned = 0f;
            shakeAmount = 0f;
            startVolume = 0f;
            spring.currentValue = 0f;
            spring.currentVelocity = 0f;
            spring.stiffness = 0f;
            spring.damping = 0f;
            t = 0f;
        }
    }

    #endregion

    public class DestructionListItem {
        public RectTransform slotRef;
        public int refundAmount;
        public Vector2 position;
        public FarmTileData data;
        public LayerToDestroy layerOfTarget;
        /// <summary>
        /// A value of -1 means the item has not been counted yet.
        /// </summary>
        public int checkedAmount = -1; //if checkAmount is -1 and recursion is endless we have a problem
    }

    #region HARVESTABLE STUFF
    public class SeedSlotClickHolder {
        public Item item;
        public TMP_Text mainText;
        public TMP_Text shadowText;
    }
    public class MiddleSlotHolders {
        public BuildingData data;
        public Item item;
        public Transform slotRef;
    }


    //HAVEST JOBS
    [Serializable] 
    public class HarvestableObject {
        public MonoBehaviour scriptToAccess; //gonna know what it is
        public GameObject objectRef;
        public Transform transformRef;
        public bool availableForHarvest; //can someone go harvest this?
        public bool currentlyTargeted; //check if someone is currently trying to target this to work on it
        public bool addedToDict; //you cant add to dictionary in a nested event such as starting from the gameobject > setting status > then doing the manager stuff :) | just add to harvestable then add that to dict
    }

    public class TrackingJob {
        public PossibleTasks task;
        public FarmTileData tileRef;
        public Vector2Int positionOfJob;

        public bool jobAddedToDic = false;
    }

    #endregion

    /// <summary>
    /// One job entry. Which of the reference fields is filled depends on the task.
    /// </summary>
    public class JobDicEntry {
        public PossibleTasks task;
        public Vector2 simplePos;
        public Vector2Int sectionPos;
        public TrackingJob trackedJob;
        public GameObject carryJob;
        public HarvestableObject harvestJob;
        public RequestedItem requestJob;
    }

    [Serializable]
    private class TaskHolder //i make this because json is being difficult with dictionaries and lists dictionaries
    {
        public PossibleTasks task;

        public int bias_current;

        public int bias_base;
    }
}
