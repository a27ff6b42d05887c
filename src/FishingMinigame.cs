/*
 * Runs a Unity UI fishing minigame and its upgrade shop and inventory. Update walks through a
 * chain of gates: the Manager has started, progress has unlocked fishing, the game has been opened
 * once, and the inventory has room. Then it casts, bobs the hook, and counts a catch timer until a
 * fish bites. A bite picks a fish from the current area and starts ReelinCatch, which lowers a
 * click count on a fixed interval while ReelOnce calls from elsewhere add boost. The round ends in
 * CatchFish, which records the fish and shows a popup, or in CloseCatchUI on timeout. Held fish
 * can be sold for gold, and gold buys upgrade levels in FishingUpgrades, from which the live stats
 * are derived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MessagePack;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Unity.VisualScripting;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;


/// <summary>
/// Singleton MonoBehaviour. The flags casted, minigameActive and waitingForFishingFinish form the
/// round's state machine, shared between Update, the coroutines and CloseCatchUI.
/// </summary>
public class FishingMinigame : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so whichever instance wakes last is the one other code reaches.
    /// </summary>
    public static FishingMinigame instance;
    public GameObject prefabFish;

    public RectTransform hookTransform;

    public UILineRenderer lineRenderer;

    public List<FishData> allUnlockedFish = new List<FishData>();
    public List<FishData> allCatchableFish = new List<FishData>();

    public RectTransform waterAreaMask;
    public RectTransform waterLineOb;
    public RectTransform waterDetailHolder;

    public List<FishingLevelDetails> allLevelDetails = new List<FishingLevelDetails>();

    private float hookDropRate = 0.7f;
    private float waterHeight = 3.3f;
    /// <summary>
    /// Holds the negated floorHeight of the current area, written in SetDetails.
    /// </summary>
    private float floorHeight;
    [SerializeField] [ReadOnly] private float lineLength;

    /// <summary>
    /// Becomes true only when BobberMove finishes and is cleared in CloseCatchUI. While it is
    /// false, Update skips EXP, the catch timer and bobbing.
    /// </summary>
    [SerializeField] [ReadOnly] private bool minigameActive; //The state of the minigame
    [SerializeField] [ReadOnly] private bool reeling; //If the player is reeling a fish in
    [SerializeField] [ReadOnly] private bool hookedFish; //If a fish has been successfully hooked
    [SerializeField] [ReadOnly] private bool caughtFish;
    /// <summary>
    /// Set by Update when auto or manual fishing starts a cast, and cleared in CloseCatchUI. While
    /// it is true, Update draws the line between the hook and the rod tip.
    /// </summary>
    [SerializeField] [ReadOnly] private bool casted;
    [SerializeField] [ReadOnly] private float autoReelSpeed = 0.2f;

    public float bobbingAmount = 0.1f; // Height of bobbing
    public float bobbingSpeed = 1f; // Speed of bobbing
    public float horizontalDrift = 0.5f; // Max sideways movement
    public float driftSpeed = 0.2f; // Speed of horizontal movement
    /// <summary>
    /// Hook positions are rounded to multiples of this, so with 1 the hook moves in whole-unit
    /// steps.
    /// </summary>
    private float snapGridSize = 1f;

    /// <summary>
    /// Points at the current area's allPossibleFish list, as assigned by SetDetails; it is not a
    /// copy.
    /// </summary>
    private List<FishData> fishAbleToSpawn; //The fish possible to catch from this area
    private List<Fish> allSpawnedFishToUse = new(); //The pool of fish ready to use

    /// <summary>
    /// GetCatchTimer divides baitStrength by this to turn a percentage into a multiplier, for
    /// example 140 becomes 1.4.
    /// </summary>
    public const float uiScaleMult = 100f;
    public int fishActive = 0; //How many fish are active this round
    public GameObject minigameVisualHolder;
    public Transform miniTransform;

    private FishData fishOnLine;
    [SerializeField] [ReadOnly] private float fishSize;
    [SerializeField] [ReadOnly] private FishRating fishRating;
    [SerializeField] [ReadOnly] private int fishSellValue;

    /// <summary>
    /// catchTime is the wait in seconds before a bite; timerForCatch adds up frame time toward it
    /// and resets to 0 on each bite.
    /// </summary>
    private float catchTime;
    private float timerForCatch = 0;

    /// <summary>
    /// Set when a fish bites and cleared only in CloseCatchUI. Until then Update returns before the
    /// catch timer and bobbing, so a second bite cannot start during a reel.
    /// </summary>
    private bool waitingForFishingFinish = false;

    public Image backgroundImage, waterImage; //Water Color Mask - Can change depending on type; Internal area background sprite - Can change depending on where they're fishing

    [Header("Caught Fish")]
    public GameObject fishCatchHolder;
    public Image fishMainImage;
    public RectTransform behindFishShine;
    public Animator catchAnim;
    public RectTransform fishTextHolder; //Move the text holder with fish title and description to the middle position
    public TMP_Text titleText, descriptionText; //Title is fish name, description is description
    public GameObject closeCatchButton; //Close the popup

    //Bobbing
    private Vector3 startPosition;
    /// <summary>
    /// timer is the phase of the vertical sine bob. perlinOffset is a random seed between 0 and
    /// 100, so each session samples a different drift path.
    /// </summary>
    private float timer = 0.0f;
    private float perlinOffset;

    public GameObject boostGameOb;
    public List<GameObject> boostGameObs = new List<GameObject>();
    private GameObject boostGameSelected;
    public Slider minigameTimerSlider;
    public Slider reelAmountSlider;

    private int inventorySize = 10;
    public RectTransform inventoryMenu; //Main holder object for the inventory
    public RectTransform shopMenu;

    public bool firstStart = false;

    //Reeling Fella
    private FishingFella fella;
    public TMP_Text reelCounter;
    public Transform fellaHolderInternal, fellaHolderOutside;
    public RectTransform rodTip;
    public Animator fellaAnim;
    public Image fellaImag;

    //Upgrades
    public GameObject inventorySlotPrefab;
    /// <summary>
    /// CaughtFish does not override equality, so keys match by reference: two fish with identical
    /// fields still get separate slots.
    /// </summary>
    public Dictionary<CaughtFish, InventorySlot> inventorySlots = new Dictionary<CaughtFish, InventorySlot>();
    public List<Translator> upgradeTranslators = new List<Translator>();
    public List<TMP_Text> upgradeCostTexts = new List<TMP_Text>();

    public FishingUpgrades activeUpgrades;

    public class InventorySlot
    {
        public GameObject slotRef;
        public CaughtFish fishToSell;
    }
    
    public RectTransform inventoryScrollable;
    public RectTransform shopScrollable;
    public Manager.MenuScrollbar inventoryScrollbar;
    public Manager.MenuScrollbar shopScrollbar;
    public RectTransform inventoryButton;
    public RectTransform shopButton;

    /// <summary>
    /// The order of this list sets the vertical layout in SortInventory, and SellFish removes
    /// entries from it.
    /// </summary>
    public List<GameObject> allInventorySlotRefs = new List<GameObject>();
    
    //Upgrade Costs
    private int reelSpeedCost = 200;
    private int reelPowerCost = 100;
    private int boostPowerCost = 150;
    private int inventorySpaceCost = 300;
    private int autoFishCost = 2500;
    private int baitStrengthCost = 400;

    //Upgrade Amounts
    private float reelSpeed = 1.5f;
    private int reelPower = 1;
    private int boostPower = 1;
    private int inventorySpace = 10;
    private int baitStrength = 100;
    
    //Max Vals
    private int baitLevelMax = 15;
    private int inventoryLevelMax = 10;
    private int reelSpeedLevelMax = 7;
    private int reelPowerLevelMax = 2;
    private int boostPowerLevelMax = 2;


    /// <summary>
    /// Holds levels and flags rather than derived values, and SetActiveUpgrades rebuilds the live
    /// stats from them. The MessagePack Key indices fix the serialized positions, so changing them
    /// changes how saved data maps onto fields.
    /// </summary>
    [MessagePack.MessagePackObject()]
    [System.Serializable]
    public class FishingUpgrades
    {
        [Key(0)] public int reelSpeed;

        [Key(1)] public int reelPower;
        [Key(2)] public int inventorySpace;
        [Key(3)] public int boostPower;

        [Key(4)] public bool fishingFirstStarted;
        [Key(5)] public bool autoFishing;
        [Key(6)] public int baitLevel;
        [Key(7)] public int fishingLevel;
        [Key(8)] public int fishingEXP;
    }

    /// <summary>
    /// Turns true in Update once manager.progressDatasFinished contains "two". StartFishingGame
    /// does nothing while it is false.
    /// </summary>
    public bool fishingAllowed; //If fishing can be done or not - checks progress datas
    public GameObject fishingMinigameOpenButton;
    public GameObject fishingManualCastButton;
    /// <summary>
    /// Update compares its count with inventorySpace and stops all rod and catch logic once it is
    /// full, until fish are sold.
    /// </summary>
    public List<CaughtFish> currentHeldInventory;
    public List<CaughtFish> caughtFishList; //All fish that have been caught - for book purposes

    /// <summary>
    /// A snapshot of one catch. The same object goes into both caughtFishList and
    /// currentHeldInventory, and it is the key into inventorySlots.
    /// </summary>
    [MessagePack.MessagePackObject()]
    [System.Serializable]
    public class CaughtFish
    {
        [Key(0)] public string fishName;
        [Key(1)] public float fishSize;

        [Key(2)] public FishRating rating;
        [Key(3)] public int sellValue;
    }

    public GameObject outsideGameNotification;
    public GameObject internalInventoryNotification;
    public List<GameObject> notificationsForCaughtFish = new List<GameObject>();

    private bool fishingManually;
    
    private Manager manager;
    
    /// <summary>
    /// Caches the visual holder's transform and the FishingFella component on the animator's object
    /// for later use.
    /// </summary>
    private void Awake()
    {
        instance = this;

        miniTransform = minigameVisualHolder.transform;

        fella = fellaAnim.GetComponent<FishingFella>();
    }

    /// <summary>
    /// Records the hook's rest position, which bobbing and BobberMove aim for, and seeds the drift.
    /// It then flattens every area's fish into allCatchableFish, which OpenInventory searches by
    /// name; null areas are skipped, and a fish listed in two areas is added twice.
    /// </summary>
    private void Start()
    {
        startPosition = hookTransform.position;
        perlinOffset = UnityEngine.Random.Range(0f, 100f);

        for (int i = 0; i < allLevelDetails.Count; i++)
        {
            if (allLevelDetails[i] != null)
            {
                for (int j = 0; j < allLevelDetails[i].allPossibleFish.Count; j++)
                {
                    allCatchableFish.Add(allLevelDetails[i].allPossibleFish[j]);
                }
            }
        }

        // Also rolls the first catch time, through SetDetails calling GetCatchTimer.
        SetDetails(FishingAreaType.Pond);
    }

    private void LateStart()
    {
        StartCoroutine("DisplayCaughtFishStuff");
    }

    /// <summary>
    /// Divides a random 110–135 by the bait multiplier. At baitStrength 100 the wait is 110–135 s;
    /// at the bait cap of 15 levels (400) it is 27.5–33.75 s.
    /// </summary>
    private void GetCatchTimer()
    {
        catchTime = Random.Range(110f, 135f) / (baitStrength / uiScaleMult);
    }

    /// <summary>
    /// Sets a flag only; the next Update casts if nothing is cast yet. The button stays hidden
    /// until CloseCatchUI shows it again, and then only when auto fishing is off.
    /// </summary>
    public void StartFishingManually()
    {
        fishingManually = true;
        fishingManualCastButton.SetActive(false);
    }

    private void Update()
    {
        // Looks the Manager up lazily and keeps retrying each frame until one exists.
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
        }

        if (manager == null)
        {
            return;
        }
        // If no save supplied upgrades by the time the Manager starts, a default level-0 set is
        // created and manual casting is offered.
        if (manager.Started && activeUpgrades == null)
        {
            activeUpgrades = new FishingUpgrades();
            fishingManualCastButton.SetActive(true);
        }

        if (!manager.Started)
        {
            return;
        }

        // Refreshes upgrade costs and colours every 0.5 s while the shop is open, so affordability
        // follows gold changes.
        if (shopMenu.gameObject.activeSelf)
        {
            shopTimer += Time.deltaTime;
            if (shopTimer >= 0.5f)
            {
                shopTimer = 0;
                CheckCosts();
            }
        }

        // This is a one-time unlock. On a later frame the else branch reveals the open button, and
        // it keeps re-showing it if the button is ever hidden.
        if (!fishingAllowed && manager.progressDatasFinished.Contains("two"))
        {
            fishingAllowed = true;

            if (!Manager.tutorial_fishingMinigamePart1Done)
                manager.Enable_Tutorial_FishingMinigamePart1(true);

        }
        else if (fishingAllowed && !fishingMinigameOpenButton.activeSelf)
        {
            fishingMinigameOpenButton.SetActive(true);
        }
        
        if (!fishingAllowed)
        {
            return;
        }

        // firstStart is set by StartFishingGame or by a loaded save; until then nothing below
        // runs.
        if (!firstStart)
        {
            return;
        }

        if (!Manager.tutorial_fishingMinigamePart2Done && minigameVisualHolder.activeSelf)
            manager.Enable_Tutorial_FishingMinigamePart2(true);
        
        // Written every frame so the next save records that fishing has started.
        activeUpgrades.fishingFirstStarted = true;
        
        //Don't bother with what to do if it's full, don't need a bobbing line or anything if they can't collect the fish
        if (currentHeldInventory.Count >= inventorySpace)
        {
            return;
        }

        //Rod and line logic
        if (casted)
        {
            var hookObActive = hookTransform.gameObject.activeInHierarchy;
            
            if (!hookObActive && lineRenderer.gameObject.activeSelf)
            {
                lineRenderer.gameObject.SetActive(false);
            }
            else if(hookObActive)
            {
                if(!lineRenderer.gameObject.activeSelf)
                    lineRenderer.gameObject.SetActive(true);
                
                lineRenderer.SetPoint(0, hookTransform.position + new Vector3(-2.7f, 14.9f, 0));
                lineRenderer.SetPoint(1, rodTip.position + new Vector3(0.7f, 1.5f, 0));   
            }
        }

        //Only this logic when the minigame is active from here on

        if (!minigameActive)
        {
            if (activeUpgrades.autoFishing || fishingManually)
            {
                if (!casted)
                {
                    if (activeUpgrades.autoFishing && !fellaAnim.gameObject.activeInHierarchy)
                        MoveFella(true);
                    
                    casted = true;
                    fellaAnim.SetBool("cast", true);    
                }
            }
            return;
        }

        //Gaining EXP and Level
        int nextLevel = activeUpgrades.fishingLevel + 1;
        int EXPUntilNextLevel = Mathf.RoundToInt((40 + nextLevel * 12) * Mathf.Pow(1.08f, nextLevel));

        if (activeUpgrades.fishingEXP >= EXPUntilNextLevel)
        {
            activeUpgrades.fishingEXP -= EXPUntilNextLevel;
            activeUpgrades.fishingLevel++;
        }
        
        //Bobbing logic
        if (waitingForFishingFinish)
        {
            return;
        }
        
        float deltaTime = Time.deltaTime;

        float time = Time.time;

        // The catch timer only runs while the hook is in the water and no reel is in progress.
        timerForCatch += deltaTime;
        if (timerForCatch >= catchTime)
        {
            timerForCatch = 0;
            
            List<FishData> fishCanCatch = new List<FishData>();
            // Only fish whose fellaLevelRequiredToCatch is at or below the current fishing level
            // can bite.
            foreach(FishData data in fishAbleToSpawn)
            {
                if (data.fellaLevelRequiredToCatch <= activeUpgrades.fishingLevel)
                {
                    fishCanCatch.Add(data);
                }
            }

            // Picks uniformly among area fish whose level requirement is met; if none qualify,
            // nothing bites this cycle and the timer starts again.
            if (fishCanCatch.Count == 0)
            {
                return;
            }
            fishOnLine = fishCanCatch[Random.Range(0, fishCanCatch.Count)];
            fishSize = fishOnLine.GetSize(out fishRating);
            float minFishSize = fishOnLine.minSize;
            // Fish without a linked item are priced from a base of 5.
            int basePrice = fishOnLine.linkedItem != null ? fishOnLine.linkedItem.value : 5;

            // Value = base × (1 + mapped size) × (3 if the fish is above average, else 1),
            // floored. With base 10, min 10, average 20, max 40: size 30 maps to 0.5, giving 10 ×
            // 1.5 × 3 = 45. Size 15 maps to −0.4, giving 6. Size 20 gives 10.
            fishSellValue = Mathf.FloorToInt(basePrice *
                                             (1 + GetMappedValue(fishSize, minFishSize, fishOnLine.maxSize,
                                                 fishOnLine.averageSize)) * (fishSize > fishOnLine.averageSize
                                                 ? 3
                                                 : 1));
            
            // Clicks = 4 × floor(size / minSize) × max(1, floor(levelRequired / 3)). For size 30,
            // min 10 and level 7: 4 × 3 × 2 = 24. Fish needing level 5 or less use a factor of 1.
            reelClicks = 4 * Mathf.FloorToInt(fishSize / minFishSize) *  Mathf.Max(1, Mathf.FloorToInt(fishOnLine.fellaLevelRequiredToCatch / 3f));
            ReelCounter();
            
            outsideGameNotification.SetActive(true);
            // Any earlier reel coroutine is stopped so only one ReelinCatch counts down
            // reelClicks.
            if (reelRoutine != null)
            {
                StopCoroutine(reelRoutine);
            }
            reelRoutine = StartCoroutine(ReelinCatch());
            
            fellaAnim.SetBool("reel", true);
            // Hides every boost game and then shows one picked at random, so only one is visible
            // during a reel.
            foreach (var ob in boostGameObs)
            {
                if (ob.activeSelf)
                {
                    ob.SetActive(false);
                }
            }

            boostGameSelected = boostGameObs[Random.Range(0, boostGameObs.Count)];
            boostGameSelected.SetActive(true);
            boostGameOb.SetActive(true);
            
            waitingForFishingFinish = true;
        }

        // The vertical offset follows a sine scaled by bobbingAmount. The drift samples Perlin
        // noise along two different paths and maps each from 0..1 to −1..1, times horizontalDrift,
        // so x and y wander independently.
        timer += deltaTime * bobbingSpeed;

        // Sine wave for gentle bobbing
        float bobOffset = Mathf.Sin(timer);

        // Apply movement
        Vector3 offset = new Vector3(0, bobOffset * bobbingAmount, 0);

        //Calculate the horizontal Drift so it can move across without the perlin noise screwing it all up
        float noiseX = Mathf.PerlinNoise(time * driftSpeed, perlinOffset) * 2 - 1;
        float noiseY = Mathf.PerlinNoise(perlinOffset + 100f, time * driftSpeed) * 2 - 1;
        Vector3 randomDrift = new Vector3(noiseX * horizontalDrift, noiseY * horizontalDrift);

        //Set it all
        hookTransform.position = SnapPosition(startPosition + offset + randomDrift);
    }

    /// <summary>
    /// Maps a size to a reward modifier. Below average it runs from −0.8 at minSize up to 0; from
    /// the average up it runs from 0 to 1 at maxSize. InverseLerp clamps, so sizes outside min..max
    /// hit those limits.
    /// </summary>
    float GetMappedValue(float size, float minSize, float maxSize, float avgSize)
    {
        if (size < avgSize)
        {
            float t = Mathf.InverseLerp(minSize, avgSize, size);
            return Mathf.Lerp(-0.8f, 0f, t); // From min reward up to 0
        }
        else
        {
            return Mathf.InverseLerp(avgSize, maxSize, size); // From 0 up to max reward
        }
    }

    /// <summary>
    /// Rounds each axis to the nearest multiple of snapGridSize. With a grid of 1, 3.4 becomes 3
    /// and 3.6 becomes 4.
    /// </summary>
    private Vector3 SnapPosition(Vector3 pos)
    {
        pos.x = Mathf.Round(pos.x / snapGridSize) * snapGridSize;
        pos.y = Mathf.Round(pos.y / snapGridSize) * snapGridSize;
        pos.z = Mathf.Round(pos.z / snapGridSize) * snapGridSize; // Snap Z if needed
        return pos;
    }

    /// <summary>
    /// Ends the round and resets it so a new cast can begin. It runs on reel timeout, from
    /// CatchFish when the minigame is hidden, from DisplayCaughtFishStuff when hidden, and from
    /// outside through this public entry. Its flag resets let Update recast, automatically or
    /// through the manual button.
    /// </summary>
    public void CloseCatchUI()
    {
        if (routine != null)
        {
            StopCoroutine(routine);
        }

        waitingForFishingFinish = false;

        // Puts the text holder back at the start point that DisplayCaughtFishStuff slides up from.
        fishTextHolder.anchoredPosition = new Vector2(0, -107);
        catchAnim.enabled = false;
        closeCatchButton.SetActive(false);
        fishCatchHolder.SetActive(false);

        // Applies an area change that StartFishingGame requested mid-round; this also rolls a new
        // catch time.
        if (waitingToSwapLevelDetails)
        {
            waitingToSwapLevelDetails = false;
            SetDetails(nextType);
        }
        
        lineRenderer.gameObject.SetActive(false);
        hookTransform.gameObject.SetActive(false);
        
        fellaAnim.SetBool("reel", false);
        
        casted = false;
        minigameActive = false;

        fishingManually = false;
        if (!activeUpgrades.autoFishing)
        {
            fishingManualCastButton.SetActive(true);
        }
    }

    /// <summary>
    /// ignoreDisable stops OpenInventory and OpenShop from calling each other back endlessly when
    /// one closes the other.
    /// </summary>
    private float shopTimer = 0;
    private bool ignoreDisable;

    /// <summary>
    /// Toggles the inventory. Opening it while the shop is open makes one nested OpenShop call,
    /// with ignoreDisable set, that closes the shop, so at most one menu is open at a time. Closing
    /// it with the shop already closed tells the Manager that no fishing menu is open.
    /// </summary>
    public void OpenInventory()
    {
        bool active = inventoryMenu.gameObject.activeSelf; //Opening Inventory
        if (!active)
        {
            manager.SetFishingMenusScrollable(inventoryScrollbar, inventoryScrollable);
            
        }
        else if(!shopMenu.gameObject.activeSelf) //Closing Both Inventory And Shop - Tell the manager re scrolling
        {
            manager.fishingMenuOpen = false;
        }

        inventoryMenu.gameObject.SetActive(!active);

        if (!ignoreDisable && shopMenu.gameObject.activeSelf) //So the other menu isn't disabled first
        {
            ignoreDisable = true;
            OpenShop();
        }

        ignoreDisable = false;

        //Add all the new caught fish that aren't already listed in the inventory
        if (!active)
        {
            foreach (CaughtFish fish in currentHeldInventory)
            {
                if (inventorySlots.TryGetValue(fish, out var value))
                {
                    continue;
                }
                
                FishData foundFishData = allCatchableFish.Find(x => x.fishName == fish.fishName);
                var newObj = Instantiate(inventorySlotPrefab, inventoryScrollable);
                Transform obTransform = newObj.transform;

                Image fishImage = obTransform.GetChild(0).GetComponent<Image>();
                fishImage.sprite = foundFishData.fishSprite;

                TMP_Text fishName = obTransform.GetChild(1).GetComponent<TMP_Text>();
                fishName.SetText(foundFishData.fishName);

                TMP_Text fishInfoText = obTransform.GetChild(2).GetComponent<TMP_Text>();
                fishInfoText.SetText("<color=#ECE9D9>" + fish.fishSize.ToString() + "cm</color>  " +
                                     fish.sellValue.ToString() + "g");

                Button sellButton = obTransform.GetChild(3).GetComponent<Button>();
                // The foreach variable is captured once per iteration, so each button sells its
                // own fish.
                sellButton.onClick.AddListener(() =>
                {
                    SellFish(fish);
                });

                InventorySlot slot = new InventorySlot()
                {
                    fishToSell = fish,
                    slotRef = newObj
                };
                
                inventorySlots.Add(fish, slot);
                allInventorySlotRefs.Add(newObj);
                newObj.SetActive(true);
            }

            // Lays out all slots again, so new slots take their place in list order.
            SortInventory();
        }

        MoveOpenMenuTabs();

        //Remove Notification For New Fish
        if (inventoryMenu.gameObject.activeSelf)
        {
            EnableNotificationForCaughtFish(false);
        }
    }

    /// <summary>
    /// Does nothing for a fish that has no slot yet, meaning it has not appeared in an opened
    /// inventory. Otherwise it drops the fish from the slot map, the slot list and the held
    /// inventory, adds its sellValue to gold, and re-lays the remaining slots before destroying the
    /// sold one. caughtFishList keeps the record.
    /// </summary>
    public void SellFish(CaughtFish fishToSell)
    {
        if (inventorySlots.TryGetValue(fishToSell, out var slot))
        {
            Manager man = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            if (man == null)
            {
                return;
            }

            GameObject obToDelete = slot.slotRef;

            allInventorySlotRefs.Remove(obToDelete);
            inventorySlots.Remove(fishToSell);
            currentHeldInventory.Remove(fishToSell);
            
            man.GoldCurrency += fishToSell.sellValue;
            
            SortInventory();
            
            Destroy(obToDelete);
        }
    }

    //Should work If we're Scrollable
    private void SortInventory()
    {
        int iteration = 0;
        foreach(var fish in allInventorySlotRefs)
        {
            fish.transform.localPosition = new Vector3(-20.8f, 130 - 90 * iteration, 0);
            iteration++;
        }
    }

    /// <summary>
    /// Mirrors OpenInventory with the roles swapped; opening the shop while the inventory is open
    /// closes the inventory through one nested call.
    /// </summary>
    public void OpenShop()
    {
        bool active = shopMenu.gameObject.activeSelf;
        if (!active)
        {
            manager.SetFishingMenusScrollable(shopScrollbar, shopScrollable);
        }
        else if(!inventoryMenu.gameObject.activeSelf) //Closing Both Inventory And Shop - Tell the manager re scrolling
        {
            manager.fishingMenuOpen = false;
        }

        shopMenu.gameObject.SetActive(!active);

        if (!ignoreDisable && inventoryMenu.gameObject.activeSelf) //So the other menu isn't disabled first
        {
            ignoreDisable = true;
            OpenInventory();
        }

        ignoreDisable = false;

        MoveOpenMenuTabs();
    }

    /// <summary>
    /// The tab of the open menu drops to y 230 and the other rests at 261; with no menu open, both
    /// sit at 261.
    /// </summary>
    private void MoveOpenMenuTabs()
    {
        if (shopMenu.gameObject.activeSelf)
        {
            Vector3 obPos = shopButton.localPosition;
            obPos.y = 230;

            shopButton.localPosition = obPos;

            Vector3 obPos2 = inventoryButton.localPosition;
            obPos2.y = 261;

            inventoryButton.localPosition = obPos2;
        }
        else if(inventoryMenu.gameObject.activeSelf)
        {
            Vector3 obPos = inventoryButton.localPosition;
            obPos.y = 230;

            inventoryButton.localPosition = obPos;

            Vector3 obPos2 = shopButton.localPosition;
            obPos2.y = 261;

            shopButton.localPosition = obPos2;
        }
        else
        {
            Vector3 obPos = inventoryButton.localPosition;
            obPos.y = 261;

            inventoryButton.localPosition = obPos;
            
            Vector3 obPos2 = shopButton.localPosition;
            obPos2.y = 261;

            shopButton.localPosition = obPos2;
        }
    }

    //Used For Loading
    public void SetActiveUpgrades(FishingUpgrades upgrades)
    {
        try
        {
            if (upgrades != null)
            {
                activeUpgrades = upgrades;

                reelSpeed = ReelSpeedAtLevel(upgrades.reelSpeed);
                reelPower = ReelPowerAtLevel(upgrades.reelPower);
                boostPower = BoostPowerAtLevel(upgrades.boostPower);
                inventorySpace = InventorySpaceAtLevel(upgrades.inventorySpace);
                baitStrength = BaitStrengthAtLevel(upgrades.baitLevel);

                if (upgrades.fishingFirstStarted)
                {
                    firstStart = true;
                }

                if (!upgrades.autoFishing)
                {
                    fishingManualCastButton.SetActive(true);
                }
            }

            CheckCosts();
        }
        catch (Exception ex)
        {
            // Logs the line number from the last frame of the exception's stack trace together
            // with the message, instead of rethrowing.
            var st = new StackTrace(ex, true);
            var frame = st.GetFrame(st.FrameCount - 1);
            var line = frame.GetFileLineNumber();
            Debug.LogError("SetActiveUpgrades() : Error; (source:" + line + ") " + ex.Message);
        }

    }

    /// <summary>
    /// Reopens the minigame on the area last applied by SetDetails.
    /// </summary>
    public void FishingMinigameOpenButton()
    {
        StartFishingGame(currentType);
    }

    private void EnableNotificationForCaughtFish(bool notificationActive)
    {
        internalInventoryNotification.SetActive(notificationActive);
    }

    /// <summary>
    /// Rebuilds the shop text. Translator slots are indexed 0 reel speed, 1 reel power, 2 boost
    /// power, 3 bait, 4 auto fishing, 5 inventory. Each shows the current value, then either the
    /// next level's value or the maxed text, and a cost coloured by affordability.
    /// </summary>
    private void CheckCosts()
    {
        try
        {
            if (manager == null)
            {
                manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            }

            int upgradesAmount = upgradeTranslators.Count;
            // Fills missing cost-text entries from child 2 of each translator, so the list matches
            // the translators by index.
            for (int i = 0; i < upgradesAmount; i++)
            {
                if (upgradeCostTexts == null || upgradeCostTexts.Count < i +1)
                {
                    if (upgradeCostTexts == null)
                        upgradeCostTexts = new List<TMP_Text>();

                    upgradeCostTexts.Add(upgradeTranslators[i].transform.GetChild(2).GetComponent<TMP_Text>());
                }
            }
            
            // Each cost is its base × (1 + current level). For example, reel speed at level 2
            // costs 200 × 3 = 600.
            reelSpeedCost = 200 * (1 + activeUpgrades.reelSpeed);
            reelPowerCost = 100 * (1 + activeUpgrades.reelPower);
            boostPowerCost = 150 * (1 + activeUpgrades.boostPower);
            inventorySpaceCost = 300 * (1 + activeUpgrades.inventorySpace);
            baitStrengthCost = 400 * (1 + activeUpgrades.baitLevel);

            // Fixed gold colour for entries that are already maxed.
            Color color = new Color(1, 0.77f, 0, 1);

            string maxed = LanguageHandler.Instance != null ? LanguageHandler.Instance.GetTranslation("fishing.upgrades.maxed") : FindAnyObjectByType<LanguageHandler>().GetTranslation("fishing.upgrades.maxed");
            
            // A level counts as maxed once the next one would exceed the cap. Reel speed at level
            // 7 is maxed because 8 > 7.
            bool maxReel = activeUpgrades.reelSpeed + 1 > reelSpeedLevelMax;
            
            upgradeTranslators[0].appendedString = ": <br>" + ReelSpeedAtLevel(activeUpgrades.reelSpeed).ToString() +
                                                   "s -> " +
                                                   (maxReel
                                                       ? maxed
                                                       : ReelSpeedAtLevel(activeUpgrades.reelSpeed + 1).ToString() + "s");
            upgradeTranslators[0].ReloadKey();
            upgradeCostTexts[0].SetText(maxReel ? maxed : reelSpeedCost.ToString() + "g");
            upgradeCostTexts[0].color = maxReel ? color : SetColor(reelSpeedCost);

            bool maxReelPower = activeUpgrades.reelPower + 1 > reelPowerLevelMax;
            upgradeTranslators[1].appendedString = ": <br>" + ReelPowerAtLevel(activeUpgrades.reelPower).ToString() +
                                                   " -> " +
                                                   (maxReelPower
                                                       ? maxed
                                                       : ReelPowerAtLevel(activeUpgrades.reelPower + 1).ToString());
            upgradeTranslators[1].ReloadKey();
            upgradeCostTexts[1].SetText(maxReelPower ? maxed : reelPowerCost.ToString() + "g");
            upgradeCostTexts[1].color = maxReelPower ? color : SetColor(reelPowerCost);

            bool maxBoost = activeUpgrades.boostPower + 1 > boostPowerLevelMax;
            upgradeTranslators[2].appendedString = ": <br>" + BoostPowerAtLevel(activeUpgrades.boostPower) + " -> " +
                                                   (maxBoost ? maxed : BoostPowerAtLevel(activeUpgrades.boostPower + 1).ToString());
            upgradeTranslators[2].ReloadKey();
            upgradeCostTexts[2].SetText(maxBoost ? maxed : boostPowerCost.ToString() + "g");
            upgradeCostTexts[2].color = maxBoost ? color : SetColor(boostPowerCost);

            bool maxInventory = activeUpgrades.inventorySpace + 1 > inventoryLevelMax;
            upgradeTranslators[5].appendedString = ": <br>" + InventorySpaceAtLevel(activeUpgrades.inventorySpace) +
                                                   " -> " +
                                                   (maxInventory
                                                       ? maxed
                                                       : InventorySpaceAtLevel(activeUpgrades.inventorySpace + 1).ToString());
            upgradeTranslators[5].ReloadKey();
            upgradeCostTexts[5].SetText(maxInventory ? maxed : inventorySpaceCost.ToString() + "g");
            upgradeCostTexts[5].color = maxInventory ? color : SetColor(inventorySpaceCost);

            bool autoFish = activeUpgrades.autoFishing;
            upgradeTranslators[4].appendedString = "";
            upgradeTranslators[4].ReloadKey();
            upgradeCostTexts[4].SetText(autoFish ? maxed : autoFishCost.ToString() + "g");
            upgradeCostTexts[4].color = autoFish ? color : SetColor(autoFishCost);

            bool maxBait = activeUpgrades.baitLevel + 1 > baitLevelMax;
            upgradeTranslators[3].appendedString = ": <br>" + BaitStrengthAtLevel(activeUpgrades.baitLevel) +
                                                   "% -> " + (maxBait
                                                       ? maxed
                                                       : BaitStrengthAtLevel(activeUpgrades.baitLevel + 1) + "%");
            upgradeTranslators[3].ReloadKey();
            upgradeCostTexts[3].SetText(maxBait ? maxed : baitStrengthCost.ToString() + "g");
            upgradeCostTexts[3].color = maxBait ? color : SetColor(baitStrengthCost);
        }
        catch (Exception ex)
        {
            var st = new StackTrace(ex, true);
            var frame = st.GetFrame(st.FrameCount - 1);
            var line = frame.GetFileLineNumber();
            Debug.LogError("CheckCosts() : Error; (source:" + line + ") " + ex.Message);
        }
    }

    /// <summary>
    /// Green when current gold covers the cost, red otherwise.
    /// </summary>
    private Color SetColor(int cost)
    {
        return cost <= manager.GoldCurrency ? Color.green : Color.red;
    }

    #region Levels/Formulas
    
    /// <summary>
    /// Each bait level adds 2 slots, so level 10 holds 30 fish.
    /// </summary>
    private int InventorySpaceAtLevel(int level)
    {
        return 10 + (level * 2);
    }

    /// <summary>
    /// Each level adds 20%, so level 15 gives 400%.
    /// </summary>
    private int BaitStrengthAtLevel(int level)
    {
        return 100 + (level * 20);
    }

    /// <summary>
    /// Each level cuts 0.1 s from the 1.5 s reel interval, so the cap of 7 gives about 0.8 s.
    /// </summary>
    private float ReelSpeedAtLevel(int level)
    {
        return 1.5f - (level * 0.1f);
    }
    
    /// <summary>
    /// Reel power and boost power each add 1 click per level starting from 1, so their caps of 2
    /// give 3 clicks.
    /// </summary>
    private int ReelPowerAtLevel(int level)
    {
        return 1 + level;
    }
    
    private int BoostPowerAtLevel(int level)
    {
        return 1 + level;
    }
    #endregion

    /// <summary>
    /// Every Upgrade* method follows the same order. It refreshes costs first so the cost is
    /// current, then checks gold and the cap, deducts gold, raises the level, updates the derived
    /// stat, refreshes the text and hands the entry's hover text to the Manager. On failure it
    /// plays a random deny sound, but only while the minigame is visible.
    /// </summary>
    public void UpgradeAutoFishing()
    {
        CheckCosts();
        
        if (manager.GoldCurrency >= autoFishCost && !activeUpgrades.autoFishing)
        {
            manager.GoldCurrency -= autoFishCost;

            activeUpgrades.autoFishing = true;
            CheckCosts();
            manager.dp_currentDescription = upgradeTranslators[4].hover.hoverText;
            manager.dp_set = false;
        }
        else if (Manager.audioManagerSet && minigameVisualHolder.activeSelf)
        {
            AudioClip[] denySounds = Manager.audioManager.denySounds;
            Manager.audioManager.PlayAudio_SoundEffect(denySounds[UnityEngine.Random.Range(0,denySounds.Length)],0.95f, "deny", null, null, false, false, 2f);
        }
    }

    public void UpgradeBaitStrength()
    {
        CheckCosts();
        
        if (manager.GoldCurrency >= baitStrengthCost && activeUpgrades.baitLevel + 1 <= baitLevelMax)
        {
            manager.GoldCurrency -= baitStrengthCost;

            activeUpgrades.baitLevel++;
            baitStrength = BaitStrengthAtLevel(activeUpgrades.baitLevel);
            CheckCosts();
            manager.dp_currentDescription = upgradeTranslators[3].hover.hoverText;
            manager.dp_set = false;
        }
        else if (Manager.audioManagerSet && minigameVisualHolder.activeSelf)
        {
            AudioClip[] denySounds = Manager.audioManager.denySounds;
            Manager.audioManager.PlayAudio_SoundEffect(denySounds[UnityEngine.Random.Range(0,denySounds.Length)],0.95f, "deny", null, null, false, false, 2f);
        }
    }

    public void UpgradeReelSpeed()
    {
        CheckCosts();
        
        if (manager.GoldCurrency >= reelSpeedCost && activeUpgrades.reelSpeed + 1 <= reelSpeedLevelMax)
        {
            manager.GoldCurrency -= reelSpeedCost;

            activeUpgrades.reelSpeed++;
            reelSpeed = ReelSpeedAtLevel(activeUpgrades.reelSpeed);
            CheckCosts();
            manager.dp_currentDescription = upgradeTranslators[0].hover.hoverText;
            manager.dp_set = false;
        }
        else if (Manager.audioManagerSet && minigameVisualHolder.activeSelf)
        {
            AudioClip[] denySounds = Manager.audioManager.denySounds;
            Manager.audioManager.PlayAudio_SoundEffect(denySounds[UnityEngine.Random.Range(0,denySounds.Length)],0.95f, "deny", null, null, false, false, 2f);
        }
    }
    public void UpgradeReelPower()
    {
        CheckCosts();
        
        if (manager.GoldCurrency >= reelPowerCost && activeUpgrades.reelPower + 1 <= reelPowerLevelMax)
        {
            manager.GoldCurrency -= reelPowerCost;

            activeUpgrades.reelPower++;
            reelPower = ReelPowerAtLevel(activeUpgrades.reelPower);
            CheckCosts();
            manager.dp_currentDescription = upgradeTranslators[1].hover.hoverText;
            manager.dp_set = false;
        }
        else if (Manager.audioManagerSet && minigameVisualHolder.activeSelf)
        {
            AudioClip[] denySounds = Manager.audioManager.denySounds;
            Manager.audioManager.PlayAudio_SoundEffect(denySounds[UnityEngine.Random.Range(0,denySounds.Length)],0.95f, "deny", null, null, false, false, 2f);
        }
    }
    public void UpgradeInventorySpace()
    {
        CheckCosts();
        
        if (manager.GoldCurrency >= inventorySpaceCost && activeUpgrades.inventorySpace + 1 <= inventoryLevelMax)
        {
            manager.GoldCurrency -= inventorySpaceCost;

            activeUpgrades.inventorySpace++;
            inventorySpace = InventorySpaceAtLevel(activeUpgrades.inventorySpace);
            CheckCosts();
            manager.dp_currentDescription = upgradeTranslators[5].hover.hoverText;
            manager.dp_set = false;
        }
        else if (Manager.audioManagerSet && minigameVisualHolder.activeSelf)
        {
            AudioClip[] denySounds = Manager.audioManager.denySounds;
            Manager.audioManager.PlayAudio_SoundEffect(denySounds[UnityEngine.Random.Range(0,denySounds.Length)],0.95f, "deny", null, null, false, false, 2f);
        }
    }
    public void UpgradeBoostPower()
    {
        CheckCosts();
        
        if (manager.GoldCurrency >= boostPowerCost && activeUpgrades.boostPower + 1 <= boostPowerLevelMax)
        {
            manager.GoldCurrency -= boostPowerCost;

            activeUpgrades.boostPower++;
            boostPower = BoostPowerAtLevel(activeUpgrades.boostPower);
            CheckCosts();
            manager.dp_currentDescription = upgradeTranslators[2].hover.hoverText;
            manager.dp_set = false;
        }
        else if (Manager.audioManagerSet && minigameVisualHolder.activeSelf)
        {
            AudioClip[] denySounds = Manager.audioManager.denySounds;
            Manager.audioManager.PlayAudio_SoundEffect(denySounds[UnityEngine.Random.Range(0,denySounds.Length)],0.95f, "deny", null, null, false, false, 2f);
        }
    }

    /// <summary>
    /// Sets the fish on the line and the hooked flag.
    /// </summary>
    public void HookedFish(FishData fish)
    {
        fishOnLine = fish;
        hookedFish = true;
    }

    /// <summary>
    /// Does nothing until fishing is unlocked. Otherwise it marks the game as started, which opens
    /// the later gates in Update, and hides the seed and building displays. A different area
    /// requested mid-round is held in nextType until CloseCatchUI; the same area mid-round changes
    /// nothing.
    /// </summary>
    public void StartFishingGame(FishingAreaType typeToStart)
    {
        if (!fishingAllowed)
        {
            return;
        }
        firstStart = true;
        manager.Enable_Tutorial_FishingMinigamePart1(false);
        manager.fishingMiniGameOpen = true;
        
        if (manager.seedDisplayParent.gameObject.activeSelf || manager.buildingDisplayParent.gameObject.activeSelf)
        {
            manager.seedDisplayParent.gameObject.SetActive(false);
            manager.buildingDisplayParent.gameObject.SetActive(false);
        }

        if (!minigameActive)
        {
            SetDetails(typeToStart);
        }
        else if(currentType != typeToStart)
        {
            //cancel, wait until the current fishing round is over
            waitingToSwapLevelDetails = true;
            nextType = typeToStart;
        }
        
        minigameVisualHolder.SetActive(true);
        MoveFella(false);
    }

    private FishingAreaType currentType;
    private FishingAreaType nextType;
    private bool waitingToSwapLevelDetails;
    /// <summary>
    /// Also rolls a new catch time. currentType is set before the lookup, so a missing area logs an
    /// error while keeping the previous sprites and fish list.
    /// </summary>
    private void SetDetails(FishingAreaType type)
    {
        GetCatchTimer();
        currentType = type;
        FishingLevelDetails foundData = allLevelDetails.Find(x => x.areaType == type);
        
        if (foundData == null)
        {
            Debug.LogError("Can't Find Fishing level details for " + type.ToString());
            return;
        }

        backgroundImage.sprite = foundData.background;
        waterImage.sprite = foundData.water;
        
        floorHeight = -foundData.floorHeight;
    
        fishAbleToSpawn = foundData.allPossibleFish;
    }

    private Coroutine bobberRoutine; //Bobbing
    /// <summary>
    /// Plays a random cast sound when available, places the hook at the rod tip, and restarts
    /// BobberMove so only one landing animation runs.
    /// </summary>
    public void CastEnd()
    {
        if (Manager.audioManagerSet && minigameVisualHolder.activeSelf)
        {
            AudioManager man = Manager.audioManager;
            AudioClip music = man.fishingMinigame_Cast[UnityEngine.Random.Range(0,man.fishingMinigame_Cast.Length)];
            man.PlayAudio_SoundEffect(music,1,"minigame_Cast",null,null,false, false, 2f);
        }


        hookTransform.position = rodTip.position;
        
        hookTransform.gameObject.SetActive(true);
        
        if(bobberRoutine != null)
            StopCoroutine(bobberRoutine);
        
        bobberRoutine = StartCoroutine(BobberMove());
    }

    /// <summary>
    /// Moves the hook from the rod tip to the rest position over 0.75 s in 0.02 s steps, about 38
    /// ticks. x moves linearly, and y follows Manager.EaseInOutBounce. Landing clears the cast
    /// animation and sets minigameActive, which lets Update start the catch timer.
    /// </summary>
    private IEnumerator BobberMove()
    {
        Vector3 startPos = rodTip.position;

        float timer = 0;
        float percentageFromEnd;
        
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            timer += 0.02f;
            
            percentageFromEnd = timer / 0.75f;

            float height = startPos.y + (startPosition.y - startPos.y) * Manager.EaseInOutBounce(percentageFromEnd);
            Vector3 objPos = new Vector3(Mathf.Lerp(startPos.x, startPosition.x, percentageFromEnd), height, 0);

            hookTransform.position = objPos;

            if (percentageFromEnd >= 1)
            {
                break;
            }
        }

        fellaAnim.SetBool("cast", false);
        minigameActive = true;
    }

    /// <summary>
    /// Records a snapshot of the current bite's name, value, size and rating, then grows the
    /// inventory scroll height. Six held fish give 90 + 2 × 90 = 270; four or fewer give 90. Each
    /// catch is worth 4 EXP.
    /// </summary>
    public void AddCaughtFish()
    {
        CaughtFish newFish = new CaughtFish()
        {
            fishName = fishOnLine.fishName,
            sellValue = fishSellValue,
            fishSize = fishSize,
            rating = fishRating
        };

        caughtFishList.Add(newFish);
        currentHeldInventory.Add(newFish);

        int origScrollbarHeight = currentHeldInventory.Count;
        inventoryScrollbar.maxHeight = origScrollbarHeight > 4 ? 90f + (origScrollbarHeight - 4) * 90f : 90f;
        
        activeUpgrades.fishingEXP += 4; //Nice, ez exp
    }

    /// <summary>
    /// Hides the minigame but leaves any round running. An open menu is toggled closed; since only
    /// one can be open, finding the inventory open is enough.
    /// </summary>
    public void StopFishingMinigame()
    {
        MoveFella(true);
        minigameVisualHolder.SetActive(false);
        manager.fishingMiniGameOpen = false;

        if (inventoryMenu.gameObject.activeSelf)
        {
            OpenInventory();

            return;
        }

        if (shopMenu.gameObject.activeSelf)
        {
            OpenShop();
        }
    }

    /// <summary>
    /// Reparents the fella between the outside and inside holders and shows its image only when it
    /// is inside.
    /// </summary>
    private void MoveFella(bool outside)
    {
        if (fellaImag == null)
        {
            fellaImag = fellaAnim.GetComponent<Image>();
        }

        fellaAnim.transform.SetParent(outside ? fellaHolderOutside : fellaHolderInternal);
        fellaImag.enabled = !outside;
    }

    /// <summary>
    /// A pool entry tying a spawned fish object to its transform and controller.
    /// </summary>
    class Fish
    {
        public GameObject ob;

        public Transform transform;

        public FishController controller;
    }

    /// <summary>
    /// Every active pooled fish except the given one has its attraction stopped.
    /// </summary>
    public void StopAllOtherFish(FishController thisFish)
    {
        foreach (Fish fish in allSpawnedFishToUse)
        {
            if (fish.ob.activeSelf && fish.controller != thisFish)
            {
                fish.controller.StopAttraction();
            }
        }
    }

    /// <summary>
    /// Decrements the active fish count.
    /// </summary>
    public void FishSetInactive()
    {
        fishActive--;
    }

    /// <summary>
    /// Rolls the next catch time first. If the minigame is hidden, the fish is banked with a
    /// notification and the round closes at once. Otherwise the popup is shown, with the sprite
    /// scaled to 10× its texture size and a title and description looked up by the fish's
    /// translation key.
    /// </summary>
    public void CatchFish(FishData fish)
    {
        GetCatchTimer();
        if (!miniTransform.gameObject.activeSelf) //Minigame Closed So Just Put Notification For New Fish ^_^
        {
            AddCaughtFish();
            EnableNotificationForCaughtFish(true);

            CloseCatchUI();

            return;
        }
        
        caughtFish = true;
        
        fishCatchHolder.SetActive(true);
        fishCatchHolder.transform.SetAsLastSibling();
        
        Sprite fishSprite = fish.fishSprite;
        fishMainImage.sprite = fishSprite;
        fishMainImage.rectTransform.sizeDelta = fishSprite.textureRect.size * 10f;

        LanguageHandler langHandler = LanguageHandler.Instance != null
            ? LanguageHandler.Instance
            : FindAnyObjectByType<LanguageHandler>();

        string titleKey = langHandler.GetKey(fish.fishName);
        string title = langHandler.GetTranslation(titleKey);
        string descriptionKey = titleKey + ".description";
        string description = langHandler.GetTranslation(descriptionKey);
        
        titleText.SetText(title);
        // An empty FishData description blanks the text, which makes DisplayCaughtFishStuff skip
        // its second slide.
        descriptionText.SetText(fish.fishDescription == "" ? "" : description);
        
        if (routine != null)
        {
            StopCoroutine(routine);
        }

        // Started by name; the returned handle still lets CloseCatchUI and later catches stop it.
        routine = StartCoroutine("DisplayCaughtFishStuff");

        AddCaughtFish();
    }

    private Coroutine routine;
    private Coroutine reelRoutine;
    private int reelClicks;
    private float reelClickTimer;

    private float reelMaxTimer = 10;

    /// <summary>
    /// Gives the player 10 s. Every 0.02 s tick lowers the time and, each reelSpeed seconds, reels
    /// reelPower clicks automatically. Other ReelOnce calls subtract boostPower. For example, 12
    /// clicks at 1 power every 1.5 s would take 18 s, so boosts are needed; at 2 power every 0.8 s
    /// it takes 6 ticks, or 4.8 s.
    /// </summary>
    private IEnumerator ReelinCatch()
    {
        
        reelMaxTimer = 10f;
        minigameTimerSlider.maxValue = 10f;
        minigameTimerSlider.minValue = 0;

        reelAmountSlider.maxValue = 1f;
        reelAmountSlider.minValue = 0;
        float reelMax = reelClicks;
        
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            reelMaxTimer -= 0.02f;
            reelClickTimer += 0.02f;
            minigameTimerSlider.value = reelMaxTimer;
            // Progress fraction: 6 of 24 clicks left shows 0.75.
            reelAmountSlider.value = 1 - (reelClicks / reelMax);
            
            if(reelClickTimer >= reelSpeed)
            {
                reelInternal = true;
                ReelOnce();
                reelClickTimer = 0f;
                
            }
            
            if(reelClicks <= 0 || reelMaxTimer <= 0)
                break;
        }

        // Timeout is checked first, so running out of time on the same tick as the last click
        // still counts as a loss.
        if (reelMaxTimer <= 0)
        {
            CloseCatchUI();
        }
        else
        {
            CatchFish(fishOnLine);
        }

        // Hides the outside alert and the boost game whichever way the reel ended.
        outsideGameNotification.SetActive(false);
        
        boostGameOb.SetActive(false);
        boostGameSelected.SetActive(false);
    }

    /// <summary>
    /// Marks the automatic tick from ReelinCatch. It is cleared after every ReelOnce, so any other
    /// caller counts as a boost.
    /// </summary>
    private bool reelInternal = false;
    
    public void ReelOnce()
    {
        if(reelInternal)
            reelClicks -= reelPower;
        else
            reelClicks -= boostPower;
        
        reelInternal = false;
        ReelCounter();
    }

    private void ReelCounter()
    {
        reelCounter.SetText(reelClicks.ToString());
    }
    

    /// <summary>
    /// Plays the catch popup. First it waits until the animator's current state reaches 99%
    /// normalized time. Part 0 then slides the text from y −107 to −6.7 in about 9 ticks; with no
    /// description, the close button appears. Otherwise part 1 waits 0.85 s, slides the text to
    /// 91.335 and then shows the button. Hiding the minigame closes the round.
    /// </summary>
    private IEnumerator DisplayCaughtFishStuff()
    {
        int part = 0;
        float timer = 0;

        float lerpTimer = 0;

        bool animDone = false;
        
        RectTransform fishRect = fishMainImage.rectTransform;
        
        catchAnim.enabled = true;
        
        
        catchAnim.SetTrigger("ShowDisplay");
        

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            
            float time = Time.time;

            // The shine turns 1.2° per tick.
            behindFishShine.Rotate(new Vector3(0f, 0f, 1.2f));
            float pulse = 1f + Mathf.Sin(time * 1.8f) * 0.15f; // Scale between 0.85-1.15
            behindFishShine.transform.localScale = new Vector3(pulse, pulse, 0f);

            if (!miniTransform.gameObject.activeSelf)
            {
                CloseCatchUI();
                break;
            }
            
            if(!animDone)
            {
                animDone = catchAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.99f;
                if (animDone)
                {
                    catchAnim.enabled = false;
                }
            }
            else
            {
                // Once the intro animation is done, the fish rocks ±2.5° and the slide timers
                // start counting.
                fishRect.eulerAngles = new Vector3(0, 0, Mathf.Cos(time * 1.3f) * 2.5f);
                timer += 0.02f;

                if (part == 0)
                {
                    // The step of 0.12 per tick reaches 1 after 9 ticks. lerpTimer can pass 1, and
                    // the easing then exceeds 1, but Vector2.Lerp clamps t, so the text stays at
                    // its end point.
                    lerpTimer += 0.12f;

                    // Apply the easing to the t value
                    fishTextHolder.anchoredPosition = Vector2.Lerp(new Vector2(0, -107), new Vector2(0, -6.7f), EaseOutQuint(lerpTimer));

                    if (lerpTimer >= 1)
                    {
                        if (descriptionText.text != "")
                        {
                            timer = 0;
                            lerpTimer = 0;

                            part++;
                        }
                        else
                        {
                            closeCatchButton.SetActive(true);
                        }
                    }
                }
                else if (part == 1)
                {
                    if (timer >= 0.85f)
                    {
                        lerpTimer += 0.12f;

                        // Apply the easing to the t value
                        fishTextHolder.anchoredPosition = Vector2.Lerp(new Vector2(0, -6.7f), new Vector2(0, 91.335f), EaseOutQuint(lerpTimer));

                        if (lerpTimer >= 1)
                        {
                            part++;
                            timer = 0;
                            lerpTimer = 0;
                            closeCatchButton.SetActive(true);
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Quintic ease-out: fast at first, then settling. x = 0.5 gives 1 − 0.5⁵ = 0.96875.
    /// </summary>
    private float EaseOutQuint(float x)
    {
        return 1 - (1 - x)*(1 - x)*(1 - x)*(1 - x)*(1 - x);
    }

}
