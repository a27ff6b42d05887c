/*
 * Runs a vinegar barrel: the player picks an unlocked ingredient (any loaded item flagged
 * usableForVinegar) and sets an amount or infinite mode, and the barrel asks the manager for
 * deliveries through RequestItemAtBuilding. Delivered items raise currentCapacity in
 * AddedTheItemToTheBuilding. FixedUpdate then counts timer up to juiceTime, and each finished
 * cycle calls Harvest, which spends one unit of capacity, spawns one vinegar item and restarts
 * production while capacity remains. The recipe lists and the once-per-frame check flag are
 * static, so every barrel shares them, and LateUpdate resets the flag. When this barrel leads a
 * multi-selection, starting production replays its recipe, amount and infinite setting onto the
 * other selected barrels.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using static Manager;
using static LittleGuy;
using MessagePack;

#pragma warning disable 0219, 0414

public class UsefulBarrel : MonoBehaviour
{
    /// <summary>
    /// True only while the loop in StartProductionOfItemViaButton pushes this barrel's settings to
    /// other selected barrels. DisableAllOtherSameUIs checks it so that the shared selection is not
    /// cleared partway through that loop.
    /// </summary>
    [ReadOnly] public bool currentlySendingInfoToOtherProduceBuildings;
    /// <summary>
    /// Set on a follower barrel while the leading barrel drives it. It lifts the producing guard in
    /// ProduceInfinitely and stops the follower from toggling its own menu through EnableUI.
    /// </summary>
    [ReadOnly] public bool recievingInfoFromBuilding;
    [ReadOnly] public bool produceInfinite;
    [ReadOnly] public bool producing;
    /// <summary>
    /// Cleared when a delivery arrives. While it is true, pressing start on an empty barrel places
    /// the request but does not begin production at once.
    /// </summary>
    [ReadOnly] public bool personOnTheWayToSupplyRequestedItem;

    /// <summary>
    /// The filled value that CheckFilled last acted on, so the popup, hover and harvest
    /// registration only change when filled flips.
    /// </summary>
    bool currentFill;
    [ReadOnly][SerializeField] bool filled;
    public bool Filled
    {
        get => filled;
        set => filled = value;
    }

    [Space(20)]
    public GameObject recipeSelectUI;
    public Image requirementSlot;
    public Image outputSlot;

    public ButtonHover requirementHoverer;
    public Translator requirementTranslator;
    public Translator outputTranslator;

    public Image lockInButton;
    public RectTransform producesAmountBackground;

    public Button nextButtonComp;
    public Button prevButtonComp;
    public GameObject nextButton;
    public GameObject prevButton;

    public GameObject processingRotation;
    public Image arrowUI;
    public Color arrowColorNorm;
    public Color arrowColorDark;

    public TMP_Text produceText;
    public TMP_Text produceOverlayText;

    public GameObject multiSelectTabHolder;
    public TMP_Text multiSelectedBuildingAmountText;

    /// <summary>
    /// Static and shared by all barrels. The ingredient list is built once, and availableRecipes
    /// only grows as items unlock, so an index such as currentlySelectedRecipe names the same item
    /// on every barrel.
    /// </summary>
    public static List<Item> allItemsWithRecipesOfThisType;
    public static List<Item> availableRecipes;
    /// <summary>
    /// Index into the shared availableRecipes, which SelectRecipe wraps into range.
    /// currentlyLockedRecipe holds the index that CreateLockedRecipe last committed to.
    /// </summary>
    [ReadOnly] public int currentlySelectedRecipe;
    [ReadOnly] public int currentlyLockedRecipe;
    [ReadOnly] public string storedRecipeID;
    [ReadOnly] [SerializeField] Sprite iconOfItemToProduce;
    [ReadOnly] public Item producedItemRef;
    [ReadOnly] public Item requiredItemRef;
    [SerializeField] GameObject popupMain;
    [SerializeField] Image popupIcon;
    [ReadOnly] public List<Item> allRequiredNonSuppliedItems = new List<Item>();
    /// <summary>
    /// Items handed in by a restore. StartProduce requests each one separately with an amount of 1
    /// and then empties the list, so they are requested only once.
    /// </summary>
    [ReadOnly] public List<Item> allPassedInRequiredItemsFromSave = new List<Item>(); //save stuff
    private List<Sprite> waitingItems = new List<Sprite>();

    /// <summary>
    /// amountOfItemsToProduce is copied from playerSetItemProductionCount when a request starts.
    /// The player count is kept between 1 and 99 by changeProduceAmount, and Harvest and deliveries
    /// lower it to the remaining free space.
    /// </summary>
    public int amountOfItemsToProduce = 1;
    public int playerSetItemProductionCount = 1;

    /// <summary>
    /// particleTimer counts up toward targetParticleTime, a random value between 5 and 30 seconds
    /// that ParticleTimeSet picks anew after each burst.
    /// </summary>
    float particleTimer;
    float targetParticleTime;
    public float timer;
    /// <summary>
    /// Length of one production cycle. AddedTheItemToTheBuilding copies it from vinegarProduceTime
    /// (30 by default) on every delivery.
    /// </summary>
    [ReadOnly] public float juiceTime;
    [ReadOnly][SerializeField] float vinegarProduceTime = 30;

    public BuildingRef myRef; // this is set by whatever spawns the building

    float currentProductionTimer;
    public float remainingTimeOnProduction
    {
        get => currentProductionTimer;
        set => currentProductionTimer = value;
    }
    /// <summary>
    /// The manager's record of the outstanding delivery. After it is removed from
    /// manager.itemsRequested it is replaced by an empty RequestedItem, so the code tests itemRef
    /// != null to tell whether a request is live.
    /// </summary>
    [ReadOnly] public RequestedItem request;

    Manager manager;
    public Item vinegar;

    [ReadOnly] public Item selectedItem;

    public static Dictionary<Item, bool> availableRecipesDict = new Dictionary<Item, bool>();

    public Transform antiScaleTransform;

    bool started;

    public GameObject hoverUI;
    public CurrentlyProducing hoverProducingTracker;
    /// <summary>
    /// Set by CheckRecipes and cleared in the first LateUpdate of any barrel, so the
    /// unlocked-recipe scan runs at most once per frame across all barrels.
    /// </summary>
    public static bool checkedRecipesThisFrame = false;

    public Button infiniteButton;
    public ButtonHover infiniteHover;

    /// <summary>
    /// Resolves manager lazily, preferring the singleton over a scene search. It returns true only
    /// when it had to perform the lookup, and every caller here ignores the result.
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
    /// While set, ProduceInfinitely skips its producing guard. ExternalStart clears it at the end.
    /// </summary>
    [HideInInspector] public bool externStart;

    public Transform tTransform;

    private void Awake()
    {
        // Caches the transform for the per-frame position and scale reads below.
        tTransform = transform;

        if (hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // If ExternalStart already ran, started is true and Start stops after resolving the
        // manager, so restored state is not overwritten by the default setup.
        ManagerNullCheck();
        if (started)
        {
            return;
        }

        BaseStart();
        // A direction of 0 only clamps the count into 1..99 and writes the amount texts.
        changeProduceAmount();
        CheckUIStuff();
        CheckFilled();
    }

    /// <summary>
    /// Restore path: it runs the same setup as Start but skips changeProduceAmount, then
    /// StartProductionOfItemAtStart re-requests items for the saved production state.
    /// </summary>
    public void ExternalStart()
    {
        BaseStart();
        CheckUIStuff();
        CheckFilled();
        StartProductionOfItemAtStart();
        externStart = false;
    }

    RecipeGridSelector recipeGrid;
    public void OpenUpRecipeSelectGrid()
    {
        if (recipeGrid == null)
        {
            RecipeGridSelector instance = RecipeGridSelector.instance;
            recipeGrid = instance != null ? instance : FindAnyObjectByType<RecipeGridSelector>();
        }

        // Refreshes the shared recipe list first so that newly unlocked ingredients appear in the
        // grid that opens at this barrel.
        CheckRecipes();

        recipeGrid.EnableRecipeGrid(this, myRef.dataRef, tTransform.position);
        recipeGrid.HighlightExternalSelectedRecipe(this, selectedItem);
    }

    /// <summary>
    /// Called via button.
    /// </summary>
    public void CheckAllRecipes()
    {
        // Builds the shared ingredient list lazily from every loaded item flagged
        // usableForVinegar. An empty list triggers a rebuild on the next call.
        if (allItemsWithRecipesOfThisType == null || allItemsWithRecipesOfThisType.Count <= 0)
        {
            allItemsWithRecipesOfThisType = new List<Item>();

            foreach (Item item in SaveManager.allLoadedItemsFromResources)
            {
                if (item.usableForVinegar)
                {
                    allItemsWithRecipesOfThisType.Add(item);
                }
            }
        }
        CheckRecipes();
    }

    /// <summary>
    /// Order matters here. CheckAllRecipes must fill the recipe lists before SwapRecipe indexes
    /// availableRecipes, and started is set so that a later Start returns early.
    /// </summary>
    void BaseStart()
    {
        CheckAllRecipes();

        SwapRecipe();

        ParticleTimeSet();
        started = true;
        CheckRequestSlider(true);
    }

    public void ProduceInfinitely()
    {
        // Toggling is refused while producing, unless a leading barrel is driving this one or a
        // restore is running.
        if (!externStart)
        {
            if (!recievingInfoFromBuilding && producing)
            {
                return;
            }
        }
        produceInfinite = !produceInfinite;
        // -999 always lands below 1, so the count wraps to 99. For example, 5 - 999 = -994, which
        // becomes 99.
        changeProduceAmount(-999);
        CheckUIStuff();
    }

    void FixedUpdate()
    {
        // An empty barrel does no work, so the timer and particles pause until a delivery raises
        // currentCapacity.
        if (currentCapacity <= 0)
        {
            return;
        }

        if (request == null)
        {
            request = new RequestedItem();
        }

        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so the timers advance in
        // fixed steps.
        float deltaTime = Time.deltaTime;

        CheckFilled();

        if (!produceInfinite && requestActive)
        {
            // A finite request is complete once nothing is left to request and nothing is waiting
            // to be collected. At that point production and the request UI are switched off.
            if (request != null && request.amountRequested <= 0 && request.currentItemsWaitingToBeRetrieved <= 0)
            {
                producing = false;
                requestActive = false;
                CheckUIStuff();
            }
        }

        if (!filled)
        {
            if (!myRef.isProducing)
            {
                myRef.StartProduction();
            }

            // producing logic
            timer += deltaTime;
            particleTimer += deltaTime;

            // One cycle is finished, so Harvest runs at once and sets filled back to false in the
            // same step.
            if (timer >= juiceTime)
            {
                timer = 0;
                filled = true;
                myRef.isProducing = false;

                Harvest();
            }

            if (particleTimer >= targetParticleTime)
            {
                ManagerNullCheck();

                if (vinegar != null)
                {
                    Color color = vinegar.usableColor;
                    Vector3 position = tTransform.position;
                    particleTimer = 0;
                    ParticleTimeSet();

                    // Picks the effect: below 0.4 gives splatter only (40%), below 0.8 gives
                    // bubbles only (40%), and otherwise both (20%). All use the vinegar's colour.
                    float random = Random.value;

                    if (random < 0.4f)
                    {
                        KegSplatter(position, color);
                    }
                    else if (random < 0.8f)
                    {
                        KegBubbles(position, color);
                    }
                    else
                    {
                        KegSplatter(position, color);
                        KegBubbles(position, color);
                    }
                }
            }
        }
    }

    void KegBubbles(Vector3 pos, Color usableColor)
    {
        // Emits 5 or 7 bubble particles with equal odds, 0.35 units above the barrel's centre.
        manager.EmitParticles(manager.particle_kegBubbles, Random.value <= 0.5f ? 5 : 7, 
            pos + new Vector3(0, 0.35f, 0), usableColor, usableColor);
    }
    
    void KegSplatter(Vector3 pos, Color usableColor)
    {
        // Emits 3 or 5 splatter particles with equal odds, 0.35 units below the barrel's centre.
        manager.EmitParticles(manager.particle_kegSplatter, Random.value <= 0.5f ? 3 : 5,
            pos - new Vector3(0, 0.35f, 0), usableColor, usableColor);
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // The first barrel to reach LateUpdate reopens the shared once-per-frame recipe scan for
        // the next frame.
        if (checkedRecipesThisFrame)
        {
            checkedRecipesThisFrame = false;
        }

        if (currentCapacity == 0 && !producing && !Filled)
        {
            return;
        }

        Vector3 scale = tTransform.localScale;
        // Counter-scales the child so it keeps its size while the barrel is scaled. For example, a
        // barrel scale of (2, 0.5) gives the child a scale of (0.5, 2).
        antiScaleTransform.localScale = new Vector3(1f / scale.x, 1f / scale.y, 1);
    }

    private void ParticleTimeSet()
    {
        // Random.Range with floats can return any value from 5 to 30 seconds.
        targetParticleTime = Random.Range(5f, 30f);
    }

    /// <summary>
    /// A direction of +1 or -1 steps through recipes, and 0 reapplies the current index. The open
    /// recipe grid, if any, is then told which item is highlighted.
    /// </summary>
    public void SwapRecipe(int direction = 0)
    {
        CheckRecipes();

        SelectRecipe(currentlySelectedRecipe + direction);

        RecipeGridSelector instance = RecipeGridSelector.instance;
        if (instance != null)
        {
            instance.HighlightExternalSelectedRecipe(this, selectedItem);
        }
    }

    public void SelectRecipe(int recipeIndex)
    {
        currentlySelectedRecipe = recipeIndex;
        int availableRecipeCount = availableRecipes.Count;

        // Wraps both ends. With 3 recipes, index 3 becomes 0 and index -1 becomes 2.
        if (currentlySelectedRecipe >= availableRecipeCount)
        {
            currentlySelectedRecipe = 0;
        }
        else if (currentlySelectedRecipe < 0)
        {
            currentlySelectedRecipe = availableRecipeCount - 1;
        }

        // With no recipes the index is left wrapped (a negative input becomes -1) and no slot or
        // translator is touched.
        if (availableRecipes.Count <= 0)
        {
            return;
        }

        Item itemSelected = availableRecipes[currentlySelectedRecipe];
        Item reqItem = itemSelected;
        Item popItem = vinegar;

        // The requirement slot shows the chosen ingredient and the output slot shows vinegar. Each
        // prefers the UI sprite and falls back to the world sprite.
        requirementSlot.sprite = reqItem.displaySpriteUI != null ? reqItem.displaySpriteUI : reqItem.displaySprite;
        outputSlot.sprite = popItem.displaySpriteUI != null ? popItem.displaySpriteUI : popItem.displaySprite;
        requiredItemRef = reqItem;

        if (requirementTranslator != null)
        {
            // Both translators receive the item's base and secondary keys and reload, so their
            // labels follow the selection.
            Manager.ReturnBaseNSecondaryTranslateKeys(reqItem, out string baseKey, out string secondaryKey);
            requirementTranslator.storeBaseKey = baseKey;
            requirementTranslator.partTwoKey = secondaryKey;
            requirementTranslator.ReloadKey();
        }

        if (outputTranslator != null)
        {
            Manager.ReturnBaseNSecondaryTranslateKeys(popItem, out string baseKey, out string secondaryKey);
            outputTranslator.storeBaseKey = baseKey;
            outputTranslator.partTwoKey = secondaryKey;
            outputTranslator.ReloadKey();
        }

        selectedItem = itemSelected;
    }

    //Identify recipes from the recipe tab on the machine
    void CheckRecipes()
    {
        ManagerNullCheck();

        // Skipped when another barrel has already scanned this frame, but only if the shared list
        // exists.
        if (checkedRecipesThisFrame && availableRecipes != null)
        {
            return;
        }

        if (availableRecipes == null)
        {
            availableRecipes = new List<Item>();
        }

        // Only the presence of a key in allUnlockedItemDict is used as the unlock test. Its stored
        // value is ignored.
        Dictionary<Item, bool> dict = manager.allUnlockedItemDict;

        foreach (Item item in allItemsWithRecipesOfThisType)
        {
            bool unused;

            if (dict.TryGetValue(item, out unused))
            {
                // Check if item not already in allAvailableRecipes
                if (!availableRecipesDict.TryGetValue(item, out unused))
                {
                    availableRecipes.Add(item);
                    availableRecipesDict.TryAdd(item, true);
                }
            }
        }

        checkedRecipesThisFrame = true;
    }

    /// <summary>
    /// Wraps the count within 1..99. For example, 1 - 1 = 0 becomes 99, and 99 + 1 = 100 becomes 1.
    /// </summary>
    public void changeProduceAmount(int direction = 0)
    {
        playerSetItemProductionCount += direction;

        if (playerSetItemProductionCount < 1)
        {
            playerSetItemProductionCount = 99;
        }
        else if (playerSetItemProductionCount > 99)
        {
            playerSetItemProductionCount = 1;
        }

        SetProduceAmount(playerSetItemProductionCount);
    }

    public void SetProduceAmount(int value)
    {
        // The same "xN" text goes to the panel and to the overlay.
        string text = $"x{value}";
        produceText.SetText(text);
        produceOverlayText.SetText(text);
    }

    void SetProduceItem(Item item)
    {
        producedItemRef = item;
        // Sets the item to produce and shows its icon in the popup, preferring the UI sprite.
        iconOfItemToProduce = producedItemRef.displaySpriteUI != null
            ? producedItemRef.displaySpriteUI
            : producedItemRef.displaySprite;

        popupIcon.sprite = iconOfItemToProduce;
    }

    public void StartProductionOfItemViaButton()
    {
        // The same button both starts and cancels. Cancelling turns off the request state,
        // withdraws the request from the manager's list and returns.
        producing = !producing;

        if (!producing)
        {
            requestActive = false;
            ManagerNullCheck();
            if (request != null && request.itemRef != null)
            {
                // Withdraws the pending request from the manager before dropping it, so the
                // building stops being served.
                manager.itemsRequested.Remove(request);
                request = new RequestedItem();
            }
            CheckUIStuff();
            return;
        }
        else
        {
            // Locks in the amount from the slider or stepper at the moment the request starts.
            amountOfItemsToProduce = playerSetItemProductionCount;

            requestActive = true;
            CheckUIStuff();
        }

        RecipeGridSelector recipeGrid = RecipeGridSelector.instance != null ? RecipeGridSelector.instance : FindAnyObjectByType<RecipeGridSelector>();
        if (recipeGrid != null)
        {
            recipeGrid.DisableRecipeGrid();
        }

        // Any earlier request is withdrawn first, so each barrel has only one live request with
        // the manager.
        if (request != null && request.itemRef != null)
        {
            manager.itemsRequested.Remove(request);
            request = new RequestedItem();
        }

        int full = maxCapacity - currentCapacity;
        // Requests the lesser of what is still wanted and the free space, both net of items on the
        // way, clamped to 0..maxCapacity. For example, max 10, current 3, on the way 2 and amount
        // 5 give min(3, 5) = 3.
        int amountOfRequests = Mathf.Clamp(Mathf.Min(amountOfItemsToProduce - itemsOnTheWay, full - itemsOnTheWay), 0, maxCapacity);
        manager.RequestItemAtBuilding(requiredItemRef, myRef, out request, amountOfRequests);

        // Production starts immediately only for an empty barrel with no carrier already bringing
        // an ingredient. Otherwise delivery or the running cycle continues it.
        if (currentCapacity == 0)
        {
            if (personOnTheWayToSupplyRequestedItem == false)
            {
                CreateLockedRecipe();
                SetProduceItem(selectedItem);
                StartProduce();
            }
        }

        // Propagation runs only on the barrel the manager marks as the selected building type.
        // Followers are never that barrel, so their own calls do not propagate again.
        UsefulBarrel barrelTester = manager.buildingTypeSelected as UsefulBarrel;

        if (barrelTester != null)
        {
            if (barrelTester == this)
            {
                currentlySendingInfoToOtherProduceBuildings = true;

                foreach (MonoBehaviour building in manager.selectProductionBuildings)
                {
                    UsefulBarrel secondBarrelTester = building as UsefulBarrel;

                    if (secondBarrelTester != null)
                    {
                        if (secondBarrelTester != this)
                        {
                            secondBarrelTester.recievingInfoFromBuilding = true;

                            // A producing follower is toggled off first, so the second call below
                            // starts it fresh with the copied settings.
                            if (secondBarrelTester.producing)
                            {
                                secondBarrelTester.StartProductionOfItemViaButton();
                            }

                            if (secondBarrelTester.produceInfinite != this.produceInfinite)
                            {
                                // When the infinite modes differ, the follower's button is shown
                                // or hidden to match this barrel's mode and then clicked, which
                                // runs whatever listeners that button has.
                                secondBarrelTester.infiniteButton.gameObject.SetActive(this.produceInfinite);
                                secondBarrelTester.infiniteButton.onClick.Invoke();
                            }
                            else
                            {
                                if (secondBarrelTester.infiniteHover == null)
                                {
                                    secondBarrelTester.infiniteHover = secondBarrelTester.infiniteButton.GetComponent<ButtonHover>();
                                }
                                // When the modes already match, only the button's faded look is
                                // forced to agree. ignoreFadeIgnore is raised just around
                                // ToggleFadeForce.
                                if (secondBarrelTester.infiniteHover.fadeToggled != this.produceInfinite)
                                {
                                    secondBarrelTester.infiniteHover.ignoreFadeIgnore = true;
                                    secondBarrelTester.infiniteHover.ToggleFadeForce();
                                    secondBarrelTester.infiniteHover.ignoreFadeIgnore = false;
                                }
                            }

                            // The recipe index can be copied directly because availableRecipes is
                            // shared. SwapRecipe with 0 then applies it to the follower's slots.
                            secondBarrelTester.currentlySelectedRecipe = currentlySelectedRecipe;
                            secondBarrelTester.playerSetItemProductionCount = playerSetItemProductionCount;
                            secondBarrelTester.SwapRecipe();

                            secondBarrelTester.StartProductionOfItemViaButton();
                            secondBarrelTester.recievingInfoFromBuilding = false;
                        }
                    }
                }

                currentlySendingInfoToOtherProduceBuildings = false;
            }
        }

        // Only the barrel the player pressed toggles its menu, so followers keep their UI closed.
        if (recievingInfoFromBuilding == false)
        {
            EnableUI();
        }
    }

    void CreateLockedRecipe()
    {
        // Commits the selected recipe as the ingredient to request and remembers its index.
        requiredItemRef = availableRecipes[currentlySelectedRecipe];
        currentlyLockedRecipe = currentlySelectedRecipe;
    }

    void StartProductionOfItemAtStart()
    {
        // Syncs the infinite button's faded look with the restored produceInfinite. A missing
        // button or hover component is only logged.
        try
        {
            if (infiniteHover == null)
            { 
                infiniteHover = infiniteButton.GetComponent<ButtonHover>(); 
            }

            if (infiniteHover.fadeToggled != produceInfinite)
            {
                infiniteHover.ignoreFadeIgnore = true;
                infiniteHover.ToggleFadeForce();
                infiniteHover.ignoreFadeIgnore = false;
            }
        }
        catch (System.Exception)
        {
            Debug.Log("Error forcing hover of infinite button.");
        }

        // An idle, empty barrel has nothing to restore.
        if (producing == false && currentCapacity == 0)
        {
            return;
        }

        if (request != null && request.itemRef != null)
        {
            manager.itemsRequested.Remove(request);
            request = new RequestedItem();
        }

        int full = maxCapacity - currentCapacity;
        // Same request size as the button path. For example, max 8, current 2, on the way 0 and
        // amount 4 give min(4, 6) = 4.
        int amountOfRequests = Mathf.Clamp(Mathf.Min(amountOfItemsToProduce - itemsOnTheWay, full - itemsOnTheWay), 0, maxCapacity);
        manager.RequestItemAtBuilding(requiredItemRef, myRef, out request, amountOfRequests);

        CreateLockedRecipe();

        if (selectedItem == null)
        {
            // A restored index of -1 falls back to the first recipe before it is used to index
            // availableRecipes.
            if (currentlySelectedRecipe == -1)
            {
                currentlySelectedRecipe = 0;
            }

            selectedItem = availableRecipes[currentlySelectedRecipe];
        }

        SetProduceItem(selectedItem);

        iconOfItemToProduce = selectedItem.displaySpriteUI != null ? selectedItem.displaySpriteUI : selectedItem.displaySprite;
        popupIcon.sprite = iconOfItemToProduce;

        // Production starts only when restored items are already inside. Otherwise the request
        // just placed will supply it.
        if (currentCapacity > 0)
        {
            StartProduce();
        }
    }

    void StartProduce()
    {
        // The restore path re-requests each saved ingredient one at a time and records it as not
        // yet supplied.
        if (allPassedInRequiredItemsFromSave != null && allPassedInRequiredItemsFromSave.Count > 0)
        {
            waitingItems.Clear();

            for (int i = allPassedInRequiredItemsFromSave.Count, added = 0; added < i; added++)
            {
                Item allRequiredItems = allPassedInRequiredItemsFromSave[added];

                manager.RequestItemAtBuilding(allRequiredItems, myRef, out var newRequest, 1);

                allRequiredNonSuppliedItems.Add(allRequiredItems);
                waitingItems.Add(allRequiredItems.displaySpriteUI != null ? allRequiredItems.displaySpriteUI : allRequiredItems.displaySprite);
            }

            allPassedInRequiredItemsFromSave.Clear();
        }
        else
        {
            waitingItems.Clear();

            // Free space net of deliveries already heading here. For example, max 10, current 4
            // and on the way 1 give 5, which infinite mode requests in one go after withdrawing
            // the old request.
            int full = maxCapacity - currentCapacity  - itemsOnTheWay;

            if (produceInfinite && full > 0)
            {
                if (request != null && request.itemRef != null)
                {
                    manager.itemsRequested.Remove(request);
                    request = new RequestedItem();
                }

                manager.RequestItemAtBuilding(requiredItemRef, myRef, out request, full);
            }

            // Records the locked ingredient as awaited and shows its sprite among the waiting
            // icons.
            allRequiredNonSuppliedItems.Add(requiredItemRef);
            waitingItems.Add(requiredItemRef.displaySpriteUI != null ? requiredItemRef.displaySpriteUI : requiredItemRef.displaySprite);
        }

        if (hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }

        producing = true;
    }

    /// <summary>
    /// Subtracted for each item delivered, and counted against free space in every request-size
    /// calculation.
    /// </summary>
    public int itemsOnTheWay;

    public bool needsCheckRecipeOnGrid;

    /// <summary>
    /// Delivery handler: it adds the handed-over items to capacity, switches the product to vinegar
    /// and restarts the cycle length from vinegarProduceTime.
    /// </summary>
    public void AddedTheItemToTheBuilding(List<ItemHeld> itemList)
    {
        // Runs the same completion test as FixedUpdate, so a finished finite request ends as soon
        // as its last item lands.
        if (!produceInfinite && requestActive)
        {
            if (request != null && request.amountRequested <= 0 && request.currentItemsWaitingToBeRetrieved <= 0)
            {
                producing = false;
                requestActive = false;
            }
        }

        if (waitRoutine != null)
        {
            StopCoroutine(waitRoutine);
        }

        if (hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }

        if (midProduceRoutine != null)
        {
            StopCoroutine(midProduceRoutine);
        }

        Item requiredVar = availableRecipes[currentlySelectedRecipe];
        SetProduceItem(vinegar);
        juiceTime = vinegarProduceTime;

        // Negative capacity is reset to 0 before the delivery is added, so the count does not
        // start below empty.
        if (currentCapacity < 0)
        {
            currentCapacity = 0;
        }

        currentCapacity += itemList.Count;
        itemsOnTheWay -= itemList.Count;

        int full = maxCapacity - currentCapacity;

        // Shrinks the player count to the space left. For example, max 10 and 8 inside leave 2, so
        // a count of 5 becomes 2 and the slider is moved to match.
        if (playerSetItemProductionCount > full)
        {
            playerSetItemProductionCount = full;
            requestSlider.value = full;
        }

        CheckUIStuff();

        // Switches the hover panel to its non-waiting view, and clears the flag that was holding
        // back immediate production.
        hoverProducingTracker.SetType(false);
        personOnTheWayToSupplyRequestedItem = false;
    }

    [ReadOnly] public bool hovered;
    /// <summary>
    /// hovered records the pointer state. InternalHoverUI decides whether anything is actually
    /// shown.
    /// </summary>
    public void EnableHoverUI(bool enable)
    {
        hovered = enable;
        InternalHoverUI(enable);
    }

    public void DisableThisHoverUI()
    {
        EnableHoverUI(false);
    }

    void InternalHoverUI(bool enable)
    {
        if (hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }

        if (enable)
        {
            // An idle, empty barrel ignores hover changes and leaves the panel as it is.
            if (producing == false && currentCapacity == 0)
            {
                return;
            }

            // Producing with nothing inside means the barrel is waiting for an ingredient, which
            // selects the panel's waiting view.
            if (producing && currentCapacity <= 0)
            {
                hoverProducingTracker.SetType(true);

                //Used for player hover checks by OnMouseEnter
                if (!hovered || recipeSelectUI.activeSelf)
                {
                    return;
                }
            }
            else
            {
                hoverProducingTracker.SetType(false);

                //Used for player hover checks by OnMouseEnter
                if (!hovered || recipeSelectUI.activeSelf)
                {
                    return;
                }
            }

            // The null-conditional reads tolerate a missing required or produced item, leaving the
            // sprite null.
            Sprite sprite = requiredItemRef?.displaySpriteUI != null ? requiredItemRef?.displaySpriteUI : requiredItemRef?.displaySprite;
            hoverProducingTracker.producedImage.sprite = producedItemRef?.displaySpriteUI != null ? producedItemRef?.displaySpriteUI : producedItemRef?.displaySprite;
            hoverProducingTracker.requirementImage.sprite = sprite;
            hoverProducingTracker.requirementImage2.sprite = sprite;
            
            // Passes capacity, cycle progress and cycle length so the panel can show progress. The
            // disable path passes zeros and null.
            hoverProducingTracker.Production(true, currentCapacity, timer, juiceTime, this, produceInfinite);
        }
        else
        {
            hoverProducingTracker.Production(false, 0, 0, 0, null, false);
        }

        hoverUI.SetActive(enable);
        hoverProducingTracker.StartProductionRoutine(enable);
    }

    private void CheckUIStuff()
    {
        // Redraws the panel for the current request state.
        ForceUIStuff(requestActive);
    }

    public bool requestActive;

    /// <summary>
    /// currentCapacity counts ingredient units inside, and each Harvest spends one. maxCapacity
    /// bounds the slider and every request size.
    /// </summary>
    public int maxCapacity;
    public int currentCapacity;

    public Slider requestSlider;
    public TMP_Text requestButtonText;
    public GameObject maxedOverBarrelText;
    public GameObject noRequestGroup;
    public GameObject activeRequestGroup;
    public Image barrelFillImage;

    private void ForceUIStuff(bool value)
    {
        processingRotation.SetActive(value);
        // While a request is active the rotating indicator shows and the arrow uses the darker
        // colour.
        arrowUI.color = value ? arrowColorDark : arrowColorNorm;

        produceText.SetText(produceInfinite ? "infinite" : "x" + playerSetItemProductionCount.ToString());

        if (currentCapacity >= maxCapacity)
        {
            maxedOverBarrelText.SetActive(true);
        }
        else
        {
            maxedOverBarrelText.SetActive(false);
        }

        // The float casts avoid integer division. For example, 3 of 10 fills 0.3, where integer
        // division would give 0.
        barrelFillImage.fillAmount = ((float)currentCapacity / (float)maxCapacity);

        produceOverlayText.SetText($"x{(produceInfinite ? "infinite" : playerSetItemProductionCount)}");
        // The amount slider and its background show only when no request is active and infinite
        // mode is off.
        bool updatedValue = (!value && !produceInfinite);
        requestSlider.gameObject.SetActive(updatedValue);
        producesAmountBackground.gameObject.SetActive(updatedValue);

        activeRequestGroup.gameObject.SetActive(produceInfinite | value);

        // While a request is active, the infinite toggle is hidden and recipe stepping is
        // disabled, so the running order cannot be changed without cancelling.
        infiniteButton.gameObject.SetActive(!value);
        nextButtonComp.interactable = !value;
        prevButtonComp.interactable = !value;

        requestButtonText.text = value ? "Cancel Request" : "Request Add";
    }

    public void Harvest()
    {
        Item itemRef = vinegar;
        // One ingredient unit is spent for each vinegar produced.
        currentCapacity--;

        int full = maxCapacity - currentCapacity;
        
        // Spending a unit frees space, but a count larger than the space left is still trimmed,
        // with the slider kept in step.
        if (playerSetItemProductionCount > full)
        {
            playerSetItemProductionCount = full;
            requestSlider.value = full;
        }

        if (itemRef != null)
        {
            // Drops the vinegar just below the barrel with a small random bounce value.
            manager.SpawnItemWithBounce(0, tTransform.position + new Vector3(0, -0.24f, 0),
                    Random.Range(0.24f, 0.3f), null, itemRef, false);
        }

        filled = false;

        // Empty means production stops. Otherwise the locked recipe is recommitted and
        // StartProduce queues the next cycle, while negative capacity only refreshes the UI.
        if (currentCapacity == 0)
        {
            producing = false;
            CheckUIStuff();
        }
        else
        {
            CreateLockedRecipe();

            if (currentCapacity > 0)
            {
                StartProduce();
                CheckUIStuff();
            }
            else
            {
                CheckUIStuff();
            }
        }

        CheckFilled();
    }

    /// <summary>
    /// Edge-triggered: it acts only when filled differs from the last value it saw.
    /// </summary>
    void CheckFilled()
    {
        if (currentFill != filled)
        {
            currentFill = filled;

            if (filled)
            {
                popupMain.SetActive(true);
                InternalHoverUI(false);

                // A full barrel that is empty and not infinite is drawn as having no active
                // request.
                if (currentCapacity <= 0 && !produceInfinite)
                {
                    ForceUIStuff(false);
                }
            }
            else
            {
                popupMain.SetActive(false);
                InternalHoverUI((producing || currentCapacity > 0) && hovered);
            }

            CheckHarvestableObject();
        }
    }

    /// <summary>
    /// Registers this barrel once with the manager's harvestable lookup, keyed by its GameObject,
    /// and afterwards only updates availableForHarvest to mirror filled.
    /// </summary>
    public void CheckHarvestableObject()
    {
        ManagerNullCheck();

        GameObject targetObject = this.gameObject;
        
        // The manager's lookup and list are created on first use, so the first barrel to register
        // can do so.
        if (manager.findHarvestableObject == null)
        {
            manager.findHarvestableObject = new Dictionary<GameObject, HarvestableObject>();
        }

        if (manager.brain_HarvestableObjects == null)
        {
            manager.brain_HarvestableObjects = new List<HarvestableObject>();
        }

        if (manager.findHarvestableObject.TryGetValue(targetObject, out HarvestableObject harvestableReference))
        {
            harvestableReference.availableForHarvest = filled;
        }
        else
        {
            HarvestableObject newHarvestable = new HarvestableObject();
            newHarvestable.scriptToAccess = this;
            newHarvestable.objectRef = targetObject;
            newHarvestable.transformRef = tTransform;
            newHarvestable.availableForHarvest = filled;
            newHarvestable.currentlyTargeted = false;

            manager.brain_HarvestableObjects.Add(newHarvestable);
            manager.findHarvestableObject.Add(targetObject, manager.brain_HarvestableObjects[manager.brain_HarvestableObjects.Count - 1]);
        }
    }

    public void EnableUI()
    {
        //Turns on the individual machine per buildings
        bool changeToHover = false;
        if (changeToHover && recipeSelectUI.activeSelf == false && hovered == false && currentCapacity > 0)
        {
            //Used for player hover checks by OnMouseEnter
            bool previousHover = hovered;
            hovered = !previousHover;
            EnableHoverUI(hovered);

            DisableAllOtherSameUIs();

            if (previousHover == false)
            {
                return;
            }
        }

        // The sound is chosen before the toggle: the close sound if the menu is open now, the open
        // sound otherwise.
        AudioManager instance = AudioManager.instance;

        if (recipeSelectUI.activeSelf)
        {
            instance.PlayAudio_SoundEffect(instance.windmill_close, 0.8f, "windmill_close", this.gameObject, null, false, false, 2f);
        }
        else
        {
            instance.PlayAudio_SoundEffect(instance.windmill_open, 1.5f, "windmill_open", this.gameObject, null, false, false, 2f);
        }

        bool activeCheck = recipeSelectUI.activeSelf;
        recipeSelectUI.SetActive(!activeCheck);

        // Tells the manager this building's menu is opening or closing.
        manager.ProductionBuildingMenuOpen(this, !activeCheck);

        // Closing the menu of the leading barrel hides the multi-select tab and empties the
        // manager's selection.
        if (activeCheck && manager.buildingTypeSelected == this)
        {
            multiSelectTabHolder.SetActive(false);
            manager.ClearSelectedProductionBuildings();
        }

        // Hover shows only while the recipe menu is closed.
        InternalHoverUI(recipeSelectUI.activeSelf ? false : hovered);

        if (recipeGrid == null)
        {
            RecipeGridSelector instance2 = RecipeGridSelector.instance;
            recipeGrid = instance2 != null ? instance2 : FindAnyObjectByType<RecipeGridSelector>();
        }

        if (recipeGrid != null)
        {
            recipeGrid.DisableRecipeGrid();
        }

        // Opening this menu closes hover and menus on all other barrels and on the other
        // production building types.
        if (recipeSelectUI.activeSelf)
        {
            DisableAllOtherSameUIs();
        }

        if (changeToHover && activeCheck)
        {
            hovered = false;
            EnableHoverUI(hovered);
        }
    }

    /// <summary>
    /// Closes hover and recipe menus on every other barrel. A closed barrel that led a selection
    /// also clears that selection, unless it is currently propagating settings.
    /// </summary>
    private void DisableAllOtherSameUIs()
    {
        List<UsefulBarrel> barrels = manager.allUsefulBarrels;
        if (barrels != null && barrels.Count > 0)
        {
            foreach (UsefulBarrel barrel in barrels)
            {
                if (barrel == this)
                {
                    continue;
                }

                if (barrel.hovered)
                {
                    barrel.DisableThisHoverUI();
                }

                GameObject recipeUi = barrel.recipeSelectUI;
                if (recipeUi.activeSelf)
                {
                    recipeUi.SetActive(false);

                    if (barrel.currentlySendingInfoToOtherProduceBuildings == false)
                    {
                        if (manager.buildingTypeSelected == barrel)
                        {
                            multiSelectTabHolder.SetActive(false);
                            manager.ClearSelectedProductionBuildings();
                        }
                    }
                }
            }
        }

        DisableOtherConflictingUIs();
    }

    /// <summary>
    /// Closes hover and recipe menus on cooking pots, ovens, juice barrels, fermentation rocks and
    /// windmills, so only one production menu stays open.
    /// </summary>
    private void DisableOtherConflictingUIs()
    {
        List<CookingPot> cookingpots = manager.allCookingpots;
        if (cookingpots != null && cookingpots.Count > 0)
        {
            foreach (CookingPot cookingpot in cookingpots)
            {
                if (cookingpot == this)
                {
                    continue;
                }

                if (cookingpot.hovered)
                {
                    cookingpot.DisableThisHoverUI();
                }

                GameObject recipeUi = cookingpot.recipeSelectUI;
                if (recipeUi.activeSelf)
                {
                    recipeUi.SetActive(false);
                }
            }
        }

        List<Oven> ovens = manager.allOvens;
        if (ovens != null && ovens.Count > 0)
        {
            foreach (Oven oven in ovens)
            {
                if (oven == this)
                {
                    continue;
                }

                if (oven.hovered)
                {
                    oven.DisableThisHoverUI();
                }

                GameObject recipeUi = oven.recipeSelectUI;
                if (recipeUi.activeSelf)
                {
                    recipeUi.SetActive(false);
                }
            }
        }

        List<JuiceBarrel> juicebarrels = manager.allJuicebarrels;
        if (juicebarrels != null && juicebarrels.Count > 0)
        {
            foreach (JuiceBarrel barrel in juicebarrels)
            {
                if (barrel == this)
                {
                    continue;
                }

                if (barrel.hovered)
                {
                    barrel.DisableThisHoverUI();
                }

                GameObject recipeUi = barrel.recipeSelectUI;
                if (recipeUi.activeSelf)
                {
                    recipeUi.SetActive(false);
                }
            }
        }

        List<FermentationRock> fermentationrocks = manager.allFermentationRocks;
        if (fermentationrocks != null && fermentationrocks.Count > 0)
        {
            foreach (FermentationRock rock in fermentationrocks)
            {
                if (rock == this)
                {
                    continue;
                }

                if (rock.hovered)
                {
                    rock.DisableThisHoverUI();
                }

                GameObject recipeUi = rock.recipeSelectUI;
                if (recipeUi.activeSelf)
                {
                    recipeUi.SetActive(false);
                }
            }
        }

        List<Windmill> windmills = manager.allWindmills;
        if (windmills != null && windmills.Count > 0)
        {
            foreach (Windmill windmill in windmills)
            {
                if (windmill == this)
                {
                    continue;
                }

                if (windmill.hovered)
                {
                    windmill.DisableThisHoverUI();
                }

                GameObject recipeUi = windmill.recipeSelectUI;
                if (recipeUi.activeSelf)
                {
                    recipeUi.SetActive(false);
                }
            }
        }
    }

    //Used by multi select building control panel
    public void SelectAllOfType()
    {
        ManagerNullCheck();
        multiSelectTabHolder.SetActive(true);

        manager.ClearSelectedProductionBuildings();
        manager.SelectAllProductionBuildings(this);

        multiSelectedBuildingAmountText.SetText(manager.selectProductionBuildings.Count.ToString());
    }

    //Used by multi select building control panel
    public void SelectConnectedOfType()
    {
        ManagerNullCheck();
        multiSelectTabHolder.SetActive(true);

        Vector3 pos = myRef.currentPos;
        Vector2Int newPos = (Vector2Int)manager.farmTilemap.WorldToCell(pos);

        manager.ClearSelectedProductionBuildings();
        manager.SelectConnectedProductionBuildings(newPos, this);
        multiSelectedBuildingAmountText.SetText(manager.selectProductionBuildings.Count.ToString());
    }

    public void ForceCloseUI()
    {
        // Toggles the recipe menu through EnableUI, then calls the building reference's Interact.
        EnableUI();
        myRef.Interact();
    }

    /// <summary>
    /// The slider's range runs from 1 up to the free space. For example, max 10 with 4 inside gives
    /// 1..6, and setSLider pushes the current count into the slider.
    /// </summary>
    public void CheckRequestSlider(bool setSLider = false)
    {
        requestSlider.maxValue = maxCapacity - currentCapacity;
        requestSlider.minValue = 1;

        if (setSLider)
        {
            requestSlider.value = playerSetItemProductionCount;
        }
    }

    /// <summary>
    /// Slider callback: it refreshes the bounds, truncates the float value to a whole count, and
    /// redraws the texts and the panel.
    /// </summary>
    public void SetSliderDetails(float value)
    {
        CheckRequestSlider();
        playerSetItemProductionCount = (int)value;
        SetProduceAmount((int)value);
        CheckUIStuff();
    }

    Coroutine swapRoutine;
    Coroutine midProduceRoutine;
    Coroutine waitRoutine;
}
