/*
 * Runs one timed production building: a recipe turns one required item, plus any additional items,
 * into a produced item. Recipes are gathered once into static lists shared by every JuiceBarrel,
 * and the per-frame flag that LateUpdate clears keeps them filtered by unlocked items. Starting
 * production locks the shown recipe, and StartProduce files item requests with Manager. Deliveries
 * arrive through AddedTheItemToTheBuilding; once nothing is awaited the barrel is supplied, Update
 * counts time until filled, and Harvest spawns the item and then either stops or requests the next
 * run. When this barrel is Manager's selected building type, starting it copies its settings to
 * the other selected barrels.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using static BuildingRef;

public class JuiceBarrel : MonoBehaviour
{
    /// <summary>
    /// Set while StartProductionOfItemViaButton forwards settings to other selected barrels.
    /// DisableAllOtherSameUIs reads it on those barrels before clearing the multi-selection.
    /// </summary>
    [ReadOnly] public bool currentlySendingInfoToOtherProduceBuildings;
    /// <summary>
    /// Set by the forwarding barrel around its calls into this one. While true, ProduceInfinitely
    /// ignores its producing guard and StartProductionOfItemViaButton does not call EnableUI.
    /// </summary>
    [ReadOnly] public bool recievingInfoFromBuilding;

    /// <summary>
    /// produceInfinite stops amountOfItemsToProduce from counting down. producing is the player's
    /// on/off toggle. wasProducing is set by StartProduce once items are requested and is cleared
    /// by Harvest when the runs end. supplied means every awaited item has arrived and is cleared
    /// on harvest.
    /// </summary>
    [ReadOnly] public bool produceInfinite;
    [ReadOnly] public bool producing;
    [ReadOnly] public bool wasProducing;
    [ReadOnly] public bool supplied;
    /// <summary>
    /// Cleared when supply completes. While it is true and the run is unsupplied, switching
    /// production back on does not file new requests.
    /// </summary>
    [ReadOnly] public bool personOnTheWayToSupplyRequestedItem;

    /// <summary>
    /// Last filled value that CheckFilled acted on, so the popup and harvest registration change
    /// only when filled flips.
    /// </summary>
    bool currentFill;

    /// <summary>
    /// Set by Update when timer reaches juiceTime and cleared by Harvest; while true, Update stops
    /// counting.
    /// </summary>
    [ReadOnly][SerializeField] bool filled;
    public bool Filled { get { return filled; } set { filled = value; } }

    [Space(20)]
    public GameObject recipeSelectUI;
    public Image requirementSlot;
    public Image outputSlot;

    public ButtonHover requirementHoverer;
    public Translator requirementTranslator;
    public Translator outputTranslator;

    /// <summary>
    /// Gets sprite 1 of manager.focusButtonCheckBoxes while production is shown as on, sprite 0
    /// otherwise.
    /// </summary>
    public Image lockInButton;

    public GameObject minusButton;
    public GameObject plusButton;
    public GameObject minus5Button;
    public GameObject plus5Button;
    public RectTransform producesAmountBackground;
    public Button nextButtonComp;
    public Button prevButtonComp;
    public Button recipeOpenButton;
    public GameObject nextButton;
    public GameObject prevButton;

    /// <summary>
    /// Shown only while ForceUIStuff is given true.
    /// </summary>
    public GameObject processingRotation;
    public Image arrowUI;

    public Color arrowColorNorm;
    public Color arrowColorDark;

    public TMP_Text produceText;
    public TMP_Text produceOverlayText;

    public GameObject multiSelectTabHolder;
    public TMP_Text multiSelectedBuildingAmountText;


    /// <summary>
    /// Built once by the first barrel whose CheckAllRecipes finds it null or empty, using that
    /// barrel's building data. It holds at most one entry per item: the first of the item's recipes
    /// that names this building.
    /// </summary>
    public static List<StoredRecipe> allItemsWithRecipesOfThisType;
    /// <summary>
    /// The subset of the list above whose required and additional items are all unlocked.
    /// CheckRecipes only appends to it, so indexes such as currentlySelectedRecipe stay valid
    /// across calls.
    /// </summary>
    public static List<StoredRecipe> availableRecipes;

    /// <summary>
    /// Pool of side-menu icons. Index 0 shows the main required item and index j+1 the j-th
    /// additional item. The pool grows when a recipe needs more icons, and unused icons are hidden
    /// rather than destroyed.
    /// </summary>
    List<Image> allSpawnedRequirementExtendedObs = new List<Image>(10);
    /// <summary>
    /// Sprites and translation keys that RequirementSpriteSwapper cycles through; SelectRecipe
    /// rebuilds it for recipes with additional items.
    /// </summary>
    List<SpriteWithTranslation> requirementSpritesBelongingToThisItem = new List<SpriteWithTranslation>(10);

    /// <summary>
    /// Index into availableRecipes; SelectRecipe wraps it into range. currentlyLockedRecipe is
    /// copied from it when a lock is made, and StartProductionOfItemAtStart treats -1 as unset.
    /// </summary>
    [ReadOnly] public int currentlySelectedRecipe;
    [ReadOnly] public int currentlyLockedRecipe;

    [ReadOnly] public string storedRecipeID;

    [ReadOnly] [SerializeField] private Sprite iconOfItemToProduce;
    [ReadOnly] public Item producedItemRef;
    [ReadOnly] public Item requiredItemRef;

    /// <summary>
    /// Runs left in the current order. StartProductionOfItemViaButton copies
    /// playerSetItemProductionCount into it, and each completed supply subtracts one unless
    /// production is infinite.
    /// </summary>
    public int amountOfItemsToProduce = 1;
    /// <summary>
    /// Order size picked in the UI; changeProduceAmount keeps it in 1..99.
    /// </summary>
    public int playerSetItemProductionCount = 1;

    [SerializeField] GameObject popupMain;
    [SerializeField] Image popupIcon;

    [SerializeField] RectTransform sideRecipeMenu;
    [SerializeField] RectTransform sideRecipePopoutButton;

    /// <summary>
    /// Items still awaited for the current run. A recipe that lists an item twice puts it in twice,
    /// and each delivery removes one occurrence.
    /// </summary>
    [ReadOnly] public List<Item> allRequiredNonSuppliedItems = new List<Item>();
    [SerializeField] GameObject recipeRequirementExtendedPrefab;
    /// <summary>
    /// When non-empty, StartProduce requests exactly these items instead of the recipe's, then
    /// empties the list.
    /// </summary>
    [ReadOnly] public List<Item> allPassedInRequiredItemsFromSave = new List<Item>();
    /// <summary>
    /// Sprites kept in the same order as allRequiredNonSuppliedItems, so the two lists share
    /// indexes; WaitingSpriteSwapper cycles them on the hover panel.
    /// </summary>
    List<Sprite> waitingItems = new List<Sprite>();

    /// <summary>
    /// Seconds since the last particle burst; a burst fires when this reaches targetParticleTime, a
    /// random value from 5 to 30 set by ParticleTimeSet.
    /// </summary>
    float particleTimer;
    float targetParticleTime;

    /// <summary>
    /// Seconds the current run has been counted. juiceTime is the run length, read from the recipe
    /// when supply completes.
    /// </summary>
    public float timer;
    [ReadOnly] public float juiceTime;

    public BuildingRef myRef;

    float currentProductionTimer;
    public float remainingTimeOnProduction { get { return currentProductionTimer; } set { currentProductionTimer = value; } }

    /// <summary>
    /// While its itemRef is non-null, Update pauses the run. AddedTheItemToTheBuilding replaces it
    /// with a fresh instance on each accepted delivery.
    /// </summary>
    [ReadOnly]
    public Manager.RequestedItem request;

    Manager manager;

    /// <summary>
    /// Item that Harvest spawns. It is set when supply completes and cleared on harvest, and it
    /// also gives the particle color.
    /// </summary>
    [ReadOnly] public Item internalProduce;
    /// <summary>
    /// Copy of recipe taken when production starts, so browsing recipes afterwards does not change
    /// the output until CreateLockedRecipe locks again.
    /// </summary>
    [ReadOnly] public StoredRecipe lockedRecipe;
    /// <summary>
    /// Recipe currently shown in the menu; SelectRecipe assigns it last.
    /// </summary>
    [ReadOnly] public StoredRecipe recipe;

    /// <summary>
    /// LateUpdate gives this the inverse of the barrel's x and y scale so its children keep their
    /// size. For example, a barrel scale of (2, 0.5) makes this (0.5, 2).
    /// </summary>
    public Transform antiScaleTransform;

    bool started;

    public GameObject hoverUI;
    public CurrentlyProducing hoverProducingTracker;

    public Button infiniteButton;
    public ButtonHover infiniteHover;

    [HideInInspector]
    public bool externStart;

    /// <summary>
    /// Transform cached in Awake so Start, Update and particle placement can read it without
    /// repeated lookups.
    /// </summary>
    public Transform tTransform;

    /// <summary>
    /// Returns true only when it had to look the manager up and false when one was already cached;
    /// no caller here uses the result. It falls back to a scene search when the singleton is not
    /// yet set.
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

    private void Awake()
    {
        // Cached in Awake, which runs before Start and ExternalStart, because both paths read
        // tTransform.
        tTransform = transform;

        if (hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }
    }

    void Start()
    {
        // Runs before the started check so the manager is cached even when ExternalStart already
        // did the setup and Start returns early.
        ManagerNullCheck();
        if (started)
        {
            return;
        }

        BaseStart();

        // A change of 0 only writes the current count into both amount labels.
        changeProduceAmount();

        CheckUIStuff();
        CheckFilled();
    }

    /// <summary>
    /// Second start-up path. It runs the recipe setup and then resumes production from whatever
    /// flags are already set on the instance, instead of only drawing the UI. It skips
    /// changeProduceAmount.
    /// </summary>
    public void ExternalStart()
    {
        BaseStart();

        CheckUIStuff();
        CheckFilled();

        StartProductionOfItemAtStart();

        // True only when a run is supplied, not yet filled, and active. For example, supplied with
        // wasProducing set and filled false gives true; filled true gives false.
        myRef.isProducing = supplied && !Filled && (producing || wasProducing);

        externStart = false;
    }

    public bool needsCheckRecipeOnGrid;
    RecipeGridSelector recipeGrid;
    /// <summary>
    /// Looks up the grid selector once, refreshes availableRecipes, opens the grid at the barrel's
    /// position and highlights the output item of the current recipe. recipe must already be set,
    /// which BaseStart ensures through SwapRecipe.
    /// </summary>
    public void OpenUpRecipeSelectGrid()
    {
        if (recipeGrid == null)
        {
            RecipeGridSelector grid = RecipeGridSelector.instance;
            recipeGrid = grid != null ? grid : FindAnyObjectByType<RecipeGridSelector>();
        }
        CheckRecipes();
        recipeGrid.EnableRecipeGrid(this, myRef.dataRef, tTransform.position);
        recipeGrid.HighlightExternalSelectedRecipe(this, recipe.itemHoldingRecipe);
    }
    /// <summary>
    /// Scans every loaded item and keeps the first recipe whose buildingUsedToCraft is this
    /// building's data. The scan runs only while the shared list is null or empty, and CheckRecipes
    /// then filters it by what is unlocked.
    /// </summary>
    public void CheckAllRecipes()
    {
        if (allItemsWithRecipesOfThisType == null || allItemsWithRecipesOfThisType.Count <= 0)
        {
            BuildingData currentBuilding = myRef.dataRef;

            allItemsWithRecipesOfThisType = new List<StoredRecipe>();
            foreach (Item pItem in SaveManager.allLoadedItemsFromResources)
            {
                List<Item.CraftingRecipe> recipe = pItem.recipes;

                if (recipe != null)
                {
                    if (recipe.Count > 0)
                    {
                        var found = recipe.Find((x) => x.buildingUsedToCraft == currentBuilding);
                        if (found != null)
                        {
                            StoredRecipe build = new StoredRecipe();
                            build.recipeRef = found;
                            build.itemHoldingRecipe = pItem;

                            allItemsWithRecipesOfThisType.Add(build);
                        }
                    }
                }
            }

        }

        CheckRecipes();
    }

    /// <summary>
    /// Recipes must be gathered before SwapRecipe, because SelectRecipe indexes availableRecipes.
    /// Setting started makes Start skip this setup afterwards.
    /// </summary>
    void BaseStart()
    {
        CheckAllRecipes();

        SwapRecipe();
        ParticleTimeSet();

        started = true;
    }

    /// <summary>
    /// Toggles infinite mode. The toggle is refused while producing unless another barrel or
    /// externStart drives it.
    /// </summary>
    public void ProduceInfinitely()
    {
        if(!externStart)
        {
            if(!recievingInfoFromBuilding && producing)
            {
                return;
            }
        }

        produceInfinite = !produceInfinite;
        // Subtracting 999 always drops the count below 1, so it wraps to 99. For example, a count
        // of 5 becomes -994, which changeProduceAmount turns into 99.
        changeProduceAmount(-999);
        CheckUIStuff();
    }

    /// <summary>
    /// Advances a run only while production is active. It does nothing while a request is still
    /// pending, and it stops once the barrel is filled or before supply is complete.
    /// </summary>
    void Update()
    {
        if (!producing && !wasProducing)
        {
            return;
        }

        if(request == null)
        {
            request = new();
        }

        if(request.itemRef != null)
        {
            return;
        }

        // Calling this before the filled check lets the frame after the run ends show the popup
        // and register the barrel for harvest.
        CheckFilled();
        if (filled || !supplied)
        {
            return;
        }

        float dt = Time.deltaTime;

        timer += dt;
        particleTimer += dt;

        // Completion only sets filled and clears myRef.isProducing; producing and wasProducing
        // stay set until Harvest.
        if (timer >= juiceTime)
        {
            timer = 0;
            filled = true;
            myRef.isProducing = false;
        }

        if (particleTimer >= targetParticleTime)
        {
            ManagerNullCheck();

            // Without a produce item, particleTimer is not reset, so the check repeats every frame
            // until one exists.
            if (internalProduce != null)
            {
                Color usableColor = internalProduce.usableColor;
                Vector3 pos = tTransform.position;

                particleTimer = 0;
                ParticleTimeSet();

                // Random.value splits bursts as follows: below 0.4 gives splatter only (40%), 0.4
                // to 0.8 gives bubbles only (40%), and the rest gives both (20%).
                float randomChance = Random.value;

                if (randomChance < 0.4f)
                {
                    KegSplatter(pos, usableColor);
                    return;
                }

                if (randomChance < 0.8f)
                {
                    KegBubbles(pos, usableColor);
                    return;
                }

                KegSplatter(pos, usableColor);
                KegBubbles(pos, usableColor);
            }

        }


    }

    void KegBubbles(Vector3 pos, Color usableColor)
    {

        // Emits 5 or 7 bubble particles, 0.35 units above the barrel, tinted with the produce
        // color.
        int amount = Random.value <= 0.5f ? 5 : 7;
        manager.EmitParticles(manager.particle_kegBubbles, amount, pos + new Vector3(0, 0.35f, 0), usableColor, usableColor);
    }
    void KegSplatter(Vector3 pos, Color usableColor)
    {
        // Emits 3 or 5 splatter particles, 0.35 units below the barrel.
        int amount = Random.value <= 0.5f ? 3 : 5;
        manager.EmitParticles(manager.particle_kegSplatter, amount, pos - new Vector3(0, 0.35f, 0), usableColor, usableColor);
    }

    private void LateUpdate()
    {
        // The flag is static, so the first barrel to reach LateUpdate re-arms CheckRecipes for the
        // next frame for every barrel.
        if(checkedRecipesThisFrame)
        {
            checkedRecipesThisFrame = false;
        }

        // The inverse scale is applied when producing and wasProducing are both set, or when the
        // barrel is filled or supplied; otherwise the method returns here.
        if (!producing || !wasProducing)
        {
            if (!Filled)
            {
                if (!supplied)
                {
                    return;
                }
            }
        }

        Vector3 scale = tTransform.localScale;
        antiScaleTransform.localScale = new Vector3(1 / scale.x, 1 / scale.y, 1);

    }

    void ParticleTimeSet()
    {
        // The float overload of Random.Range, so the interval is a value from 5 to 30 seconds.
        targetParticleTime = Random.Range(5f, 30);
    }

    /// <summary>
    /// Adds direction to the current index and lets SelectRecipe wrap it; a direction of 0
    /// re-applies the current selection. It then updates the grid highlight when a grid exists.
    /// </summary>
    public void SwapRecipe(int direction = 0)
    {
        CheckRecipes();
        SelectRecipe(currentlySelectedRecipe + direction);

        RecipeGridSelector grid = RecipeGridSelector.instance;
        if (grid != null)
        {
            grid.HighlightExternalSelectedRecipe(this, recipe.itemHoldingRecipe);
        }
    }

    Coroutine swapRoutine;
    Coroutine midProduceRoutine;
    Coroutine waitRoutine;
    /// <summary>
    /// Runs until StopCoroutine. Every 0.02-second wait adds 0.02 to timer, so it counts ticks, and
    /// after about 30 ticks (0.6) it shows the next requirement sprite. An empty list resets the
    /// index and timer. Exceptions are logged and the loop keeps going.
    /// </summary>
    IEnumerator RequirementSpriteSwapper(Image passInImageToUse, Translator translator = null, ButtonHover hoverer = null)
    {
        int index = 0;

        float timer = 0;
        float timerTarget = 0.6f;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            try
            {
                bool hasItems = requirementSpritesBelongingToThisItem != null;
                int count = hasItems ? requirementSpritesBelongingToThisItem.Count : 0;
                if (hasItems && count > 0)
                {
                    timer += 0.02f;
                    if (timer >= timerTarget)
                    {
                        timer = 0;


                        // The list can be rebuilt between ticks by SelectRecipe, so the index is
                        // clamped back to 0 before it is used.
                        if (index >= count)
                        {
                            index = 0;
                        }

                        Sprite spriteToUse = requirementSpritesBelongingToThisItem[index].sprite;
                        if (passInImageToUse != null)
                        {
                            passInImageToUse.sprite = spriteToUse;
                        }

                        if (translator != null)
                        {
                            translator.storeBaseKey = requirementSpritesBelongingToThisItem[index].baseID;
                            translator.partTwoKey = requirementSpritesBelongingToThisItem[index].secondID;

                            translator.ReloadKey();

                            // Re-runs the hover only when the slot is already hovered, so an open
                            // tooltip picks up the newly loaded translation.
                            if (hoverer != null)
                            {
                                if (hoverer.hovered)
                                {
                                    hoverer.Hover();
                                }
                            }
                        }

                        index++;
                        if (index < count)
                        {
                            continue;
                        }
                        index = 0;
                        continue;
                    }
                    continue;
                }

                index = 0;
                timer = 0.0f;
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.Log("RequirementSpriteSwapper error: " + ex.Message);
            }
        }
    }
    /// <summary>
    /// Same 0.6 cadence as RequirementSpriteSwapper, but over waitingItems and without
    /// translations. AddedTheItemToTheBuilding shrinks that list between ticks, which the index
    /// check below handles.
    /// </summary>
    IEnumerator WaitingSpriteSwapper(Image passInImageToUse)
    {
        int index = 0;

        float timer = 0;
        float timerTarget = 0.6f;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            try
            {
                bool hasItems = waitingItems != null;
                int count = hasItems ? waitingItems.Count : 0;
                if (hasItems && count > 0)
                {
                    timer += 0.02f;
                    if (timer >= timerTarget)
                    {
                        timer = 0;


                        if (index >= count)
                        {
                            index = 0;
                        }

                        Sprite spriteToUse = waitingItems[index];
                        if (passInImageToUse != null)
                        {
                            passInImageToUse.sprite = spriteToUse;
                        }

                        index++;
                        if (index < count)
                        {
                            continue;
                        }
                        index = 0;
                        continue;
                    }
                    continue;
                }

                index = 0;
                timer = 0.0f;
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.Log("WaitingSpriteSwapper error: " + ex.Message);
            }
        }
    }


    /// <summary>
    /// Wraps the index and then redraws the requirement and output slots, the side menu and the
    /// translations. For example, with 4 recipes, 4 becomes 0 and -1 becomes 3. With no recipes the
    /// index becomes -1 and the method returns, leaving recipe unchanged.
    /// </summary>
    public void SelectRecipe(int recipeIndex)
    {
        currentlySelectedRecipe = recipeIndex;

        int ingredientListCount = availableRecipes.Count;
        if (currentlySelectedRecipe >= ingredientListCount)
        {
            currentlySelectedRecipe = 0;
        }
        else if (currentlySelectedRecipe < 0)
        {
            currentlySelectedRecipe = ingredientListCount - 1;
        }

        if (availableRecipes.Count <= 0)
        {
            return;
        }


        StoredRecipe pRecipe = availableRecipes[currentlySelectedRecipe];
        Item.CraftingRecipe recipeRef = pRecipe.recipeRef;
        Item itemRequired = recipeRef.requiredItem;
        Item itemToProduce = pRecipe.itemHoldingRecipe;

        // Any previous cycling is stopped first. A recipe without additional items therefore keeps
        // the single sprite set on the next lines.
        if (swapRoutine != null)
        {
            StopCoroutine(swapRoutine);
        }

        requirementSlot.sprite = itemRequired.displaySpriteUI != null ? itemRequired.displaySpriteUI : itemRequired.displaySprite;
        outputSlot.sprite = itemToProduce.displaySpriteUI != null ? itemToProduce.displaySpriteUI : itemToProduce.displaySprite;

        List<Item> requiredItemsExtended = recipeRef.requiredItems_Additional;

        if (requiredItemsExtended != null && requiredItemsExtended.Count > 0)
        {
            requirementSpritesBelongingToThisItem.Clear();

            // Rows are laid out downward from startYPos = -(1.5 + height) / 2, each row one prefab
            // height lower. For example, a height of 10 gives -5.75, then -15.75 and -25.75.
            float offsetYAxis = 1.5f;

            Vector2 boundsOfOb = recipeRequirementExtendedPrefab.GetComponent<RectTransform>().sizeDelta;
            float startYPos = -((offsetYAxis + boundsOfOb.y) / 2);

            // Ends as the pool index of the last icon used, which equals the number of additional
            // items, because the main item is at 0. Icons above it are hidden below.
            int count = -1;

            // Reuses pooled icon 0 when it exists; otherwise the branch below instantiates one and
            // adds it to the pool.
            if (allSpawnedRequirementExtendedObs.Count > 0)
            {

                count = 0;

                Item itemRequiredUsed = itemRequired;
                Image ob = allSpawnedRequirementExtendedObs[0];

                ob.gameObject.SetActive(true);

                ob.sprite = itemRequiredUsed.displaySpriteUI != null ? itemRequiredUsed.displaySpriteUI : itemRequiredUsed.displaySprite;
                ob.rectTransform.anchoredPosition = new Vector2(0, startYPos);

                Translator translator = ob.GetComponent<Translator>();

                Manager.ReturnBaseNSecondaryTranslateKeys(itemRequiredUsed, out string baseID, out string scondKey);

                translator.storeBaseKey = baseID;
                translator.partTwoKey = scondKey;
                translator.ReloadKey();

                SpriteWithTranslation ReqWithInfo = new SpriteWithTranslation();
                ReqWithInfo.sprite = itemRequiredUsed.displaySpriteUI != null ? itemRequiredUsed.displaySpriteUI : itemRequiredUsed.displaySprite;

                ReqWithInfo.baseID = baseID;
                ReqWithInfo.secondID = scondKey;

                requirementSpritesBelongingToThisItem.Add(ReqWithInfo);
            }
            else
            {
                count = 0;

                Item itemRequiredUsed = itemRequired;

                GameObject requirementDisplayOb = Instantiate(recipeRequirementExtendedPrefab, sideRecipeMenu);
                requirementDisplayOb.SetActive(true);

                Image ob = requirementDisplayOb.GetComponent<Image>();
                ob.sprite = itemRequiredUsed.displaySpriteUI != null ? itemRequiredUsed.displaySpriteUI : itemRequiredUsed.displaySprite;
                ob.rectTransform.anchoredPosition = new Vector2(0, startYPos);

                Translator translator = requirementDisplayOb.GetComponent<Translator>();

                Manager.ReturnBaseNSecondaryTranslateKeys(itemRequiredUsed, out string baseID, out string scondKey);

                translator.storeBaseKey = baseID;
                translator.partTwoKey = scondKey;
                translator.ReloadKey();

                SpriteWithTranslation ReqWithInfo = new SpriteWithTranslation();
                ReqWithInfo.sprite = itemRequiredUsed.displaySpriteUI != null ? itemRequiredUsed.displaySpriteUI : itemRequiredUsed.displaySprite;

                ReqWithInfo.baseID = baseID;
                ReqWithInfo.secondID = scondKey;

                requirementSpritesBelongingToThisItem.Add(ReqWithInfo);
                allSpawnedRequirementExtendedObs.Add(ob);
            }


            {
                int countExtended = requiredItemsExtended.Count;
                
                for (int j = 0; j < countExtended; j++)
                {
                    Item itemExtendedRequirement = requiredItemsExtended[j];
                    
                    count = j + 1;

                    // Reuses pooled icon j+1 when the pool is large enough, otherwise instantiates
                    // one and appends it. This keeps the pool index equal to j+1.
                    if (allSpawnedRequirementExtendedObs.Count > j + 1)
                    {
                        Image ob = allSpawnedRequirementExtendedObs[j + 1];

                        ob.gameObject.SetActive(true);

                        ob.sprite = itemExtendedRequirement.displaySpriteUI != null ? itemExtendedRequirement.displaySpriteUI : itemExtendedRequirement.displaySprite;
                        ob.rectTransform.anchoredPosition = new Vector2(0, startYPos - boundsOfOb.y * (j + 1));

                        Translator translator = ob.GetComponent<Translator>();

                        Manager.ReturnBaseNSecondaryTranslateKeys(itemExtendedRequirement, out string baseID, out string scondKey);

                        translator.storeBaseKey = baseID;
                        translator.partTwoKey = scondKey;
                        translator.ReloadKey();

                        SpriteWithTranslation ReqWithInfo = new SpriteWithTranslation();
                        ReqWithInfo.sprite = itemExtendedRequirement.displaySpriteUI != null ? itemExtendedRequirement.displaySpriteUI : itemExtendedRequirement.displaySprite;

                        ReqWithInfo.baseID = baseID;
                        ReqWithInfo.secondID = scondKey;

                        requirementSpritesBelongingToThisItem.Add(ReqWithInfo);
                    }
                    else
                    {

                        GameObject requirementDisplayOb = Instantiate(recipeRequirementExtendedPrefab, sideRecipeMenu);
                        requirementDisplayOb.SetActive(true);

                        Image ob = requirementDisplayOb.GetComponent<Image>();

                        ob.sprite = itemExtendedRequirement.displaySpriteUI != null ? itemExtendedRequirement.displaySpriteUI : itemExtendedRequirement.displaySprite;
                        ob.rectTransform.anchoredPosition = new Vector2(0, startYPos - boundsOfOb.y * (j + 1));

                        Translator translator = requirementDisplayOb.GetComponent<Translator>();

                        Manager.ReturnBaseNSecondaryTranslateKeys(itemExtendedRequirement, out string baseID, out string scondKey);

                        translator.storeBaseKey = baseID;
                        translator.partTwoKey = scondKey;
                        translator.ReloadKey();

                        SpriteWithTranslation ReqWithInfo = new SpriteWithTranslation();
                        ReqWithInfo.sprite = itemExtendedRequirement.displaySpriteUI != null ? itemExtendedRequirement.displaySpriteUI : itemExtendedRequirement.displaySprite;

                        ReqWithInfo.baseID = baseID;
                        ReqWithInfo.secondID = scondKey;

                        requirementSpritesBelongingToThisItem.Add(ReqWithInfo);
                        allSpawnedRequirementExtendedObs.Add(ob);
                    }
                }
            }


            {
                int iconAmount = allSpawnedRequirementExtendedObs.Count;
                for (int i = 0; i < iconAmount; i++)
                {
                    Image ob = allSpawnedRequirementExtendedObs[i];
                    if (i > count)
                    {
                        ob.gameObject.SetActive(false);
                    }
                }
            }

            int totalObjectAmount = count + 1;

            Vector2 changeSize = sideRecipeMenu.sizeDelta;
            // Height is 6 plus one prefab height per shown icon plus 1.5. For example, two
            // additional items with a height of 10 give count 2, three icons and 6 + 30 + 1.5 =
            // 37.5.
            sideRecipeMenu.sizeDelta = new Vector2(changeSize.x, 6.0f + (boundsOfOb.y * (totalObjectAmount)) + offsetYAxis);

            sideRecipeMenu.gameObject.SetActive(true);
            sideRecipePopoutButton.gameObject.SetActive(true);


            if (requirementHoverer == null)
            {
                requirementHoverer = requirementSlot.GetComponent<ButtonHover>();
            }

            // The main requirement slot cycles through every requirement and keeps its tooltip
            // translation in step.
            swapRoutine = StartCoroutine(RequirementSpriteSwapper(requirementSlot, requirementTranslator, requirementHoverer));
        }
        else
        {
            sideRecipeMenu.gameObject.SetActive(false);
            sideRecipePopoutButton.gameObject.SetActive(false);
        }

        if (requirementTranslator != null)
        {
            Manager.ReturnBaseNSecondaryTranslateKeys(itemRequired, out string baseID, out string scondKey);

            requirementTranslator.storeBaseKey = baseID;
            requirementTranslator.partTwoKey = scondKey;
            requirementTranslator.ReloadKey();
        }

        if (outputTranslator != null)
        {
            Manager.ReturnBaseNSecondaryTranslateKeys(itemToProduce, out string baseID, out string scondKey);

            outputTranslator.storeBaseKey = baseID;
            outputTranslator.partTwoKey = scondKey;
            outputTranslator.ReloadKey();
        }

        recipe = pRecipe; // This needs to stay at the end
    }

    /// <summary>
    /// Pairs a sprite with its two translation keys so the swapper can change the image and the
    /// Translator together.
    /// </summary>
    public class SpriteWithTranslation
    {
        public UnityEngine.Sprite sprite;
        public string baseID;
        public string secondID;
    }

    /// <summary>
    /// Membership set that keeps each StoredRecipe from being appended to availableRecipes twice;
    /// shared by all barrels.
    /// </summary>
    static public Dictionary<StoredRecipe, bool> availableRecipesDict = new();
    static public bool checkedRecipesThisFrame = false;
    /// <summary>
    /// Does nothing on a second call within a frame once the list exists. Otherwise it keeps each
    /// gathered recipe whose required item and every additional item are keys in
    /// manager.allUnlockedItemDict; the stored bool is ignored. It needs CheckAllRecipes to have
    /// built allItemsWithRecipesOfThisType.
    /// </summary>
    void CheckRecipes()
    {
        ManagerNullCheck();

        if (checkedRecipesThisFrame)
        {
            if (availableRecipes != null)
            {
                return;
            }
        }

        if (availableRecipes == null)
        {
            availableRecipes = new List<StoredRecipe>();
        }

        Dictionary<Item, bool> itemsAvailableDict = manager.allUnlockedItemDict;


        foreach (StoredRecipe pRecipe in allItemsWithRecipesOfThisType)
        {
            Item.CraftingRecipe recipe = pRecipe.recipeRef;
            Item requiredTargetItem = recipe.requiredItem;

            if (!itemsAvailableDict.TryGetValue(requiredTargetItem, out _))
            {
                continue;
            }

            var requiredItemsExtended = recipe.requiredItems_Additional;
            if (requiredItemsExtended != null && requiredItemsExtended.Count > 0)
            {
                bool fail = false;
                foreach (var requiredExtended in requiredItemsExtended)
                {
                    if (!itemsAvailableDict.TryGetValue(requiredExtended, out _))
                    {
                        fail = true;
                        break;
                    }
                }

                if (fail)
                {
                    continue;
                }
            }

            if (!availableRecipesDict.TryGetValue(pRecipe, out _))
            {
                availableRecipes.Add(pRecipe);
                availableRecipesDict.TryAdd(pRecipe, true);
            }
        }


        checkedRecipesThisFrame = true;
    }

    /// <summary>
    /// Wraps the order size into 1..99 rather than clamping it. For example, 99 + 1 gives 1, 1 - 1
    /// gives 99, and 97 + 5 gives 102, which becomes 1.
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

        string str = string.Format("x{0}", playerSetItemProductionCount);
        produceText.SetText(str);
        produceOverlayText.SetText(str);
    }

    /// <summary>
    /// The argument only decides whether a lock is made first. The produced and required items are
    /// always read from lockedRecipe, and the method returns when there is none. Exceptions are
    /// logged with the line of the last stack frame.
    /// </summary>
    void SetProduceItem(StoredRecipe pRecipe)
    {
        try
        {
            if(pRecipe == null || pRecipe.itemHoldingRecipe == null || pRecipe.recipeRef.requiredItem == null)
            {
                CreateLockedRecipe();
            }

            if(lockedRecipe != null)
            {
                pRecipe = lockedRecipe;
            }
            else
            {
                return;
            }

            producedItemRef = pRecipe.itemHoldingRecipe;
            requiredItemRef = pRecipe.recipeRef.requiredItem;

            iconOfItemToProduce = producedItemRef.displaySpriteUI != null ? producedItemRef.displaySpriteUI : producedItemRef.displaySprite;
            popupIcon.sprite = iconOfItemToProduce;
        }
        catch (System.Exception ex)
        {
            var stackTrace = new System.Diagnostics.StackTrace(ex, true);
            int line = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetFileLineNumber();

            UnityEngine.Debug.LogError($"Error SetProduceItem in Ferment : Error, (source:{line}) " + ex.Message);
        }
    }

    /// <summary>
    /// Toggles production. Switching off leaves a run already in flight alone, because Harvest will
    /// see producing false and stop. Switching on copies the order size, closes the recipe grid,
    /// locks the recipe and requests items unless a run is already waiting on a person or already
    /// supplied.
    /// </summary>
    public void StartProductionOfItemViaButton()
    {
        producing = !producing;

        if (!producing)
        {
            if (!wasProducing)
            {
                // No run was requested, so the pending output is dropped.
                internalProduce = null;
            }
            CheckUIStuff();
            return;
        }

        amountOfItemsToProduce = playerSetItemProductionCount;
        CheckUIStuff();

        RecipeGridSelector recipeGridObj = RecipeGridSelector.instance != null ? RecipeGridSelector.instance : FindAnyObjectByType<RecipeGridSelector>();
        if (recipeGridObj != null)
        {
            recipeGridObj.DisableRecipeGrid();
        }

        if (!wasProducing || (wasProducing && !personOnTheWayToSupplyRequestedItem && !supplied))
        {
            CreateLockedRecipe();
            SetProduceItem(lockedRecipe);
            StartProduce();
        }


        // Only the barrel that is Manager's selected building type forwards its settings. The
        // barrels it calls are not that type, so the calls do not recurse.
        JuiceBarrel barrelCheck = manager.buildingTypeSelected as JuiceBarrel;
        if (barrelCheck != null && barrelCheck == this)
        {
            currentlySendingInfoToOtherProduceBuildings = true;
            foreach (MonoBehaviour building in manager.selectProductionBuildings)
            {
                JuiceBarrel barrel = building as JuiceBarrel;
                if (barrel != null && barrel != this)
                {
                    barrel.recievingInfoFromBuilding = true;

                    // A producing target is switched off first, so the call at the end of the loop
                    // switches it back on with the copied recipe and count.
                    if (barrel.producing)
                    {
                        barrel.StartProductionOfItemViaButton();
                    }

                    // When the infinite flags differ, the target's infinite button is set active
                    // to match this barrel's flag and its click handlers are invoked. When the
                    // flags already match, only the button's hover fade is brought in line.
                    if (barrel.produceInfinite != produceInfinite)
                    {
                        barrel.infiniteButton.gameObject.SetActive(produceInfinite);
                        barrel.infiniteButton.onClick.Invoke();
                    }
                    else
                    {
                        if(barrel.infiniteHover == null)
                        {
                            barrel.infiniteHover = barrel.infiniteButton.GetComponent<ButtonHover>();
                        }

                        if(barrel.infiniteHover.fadeToggled != produceInfinite)
                        {
                            barrel.infiniteHover.ignoreFadeIgnore = true;
                            barrel.infiniteHover.ToggleFadeForce();
                            barrel.infiniteHover.ignoreFadeIgnore = false;
                        }
                    }

                    // The copied index is applied by SwapRecipe. It indexes the shared
                    // availableRecipes, so it selects the same recipe on the target.
                    barrel.currentlySelectedRecipe = currentlySelectedRecipe;
                    barrel.playerSetItemProductionCount = playerSetItemProductionCount;

                    barrel.SwapRecipe();
                    barrel.StartProductionOfItemViaButton();
                    barrel.recievingInfoFromBuilding = false;
                }
            }
            currentlySendingInfoToOtherProduceBuildings = false;
        }


        // EnableUI toggles this barrel's menu and plays a sound. Barrels that only receive
        // settings skip it, so their menus are left as they are.
        if (!recievingInfoFromBuilding)
        {
            EnableUI();
        }

    }

    /// <summary>
    /// Makes a new lock when there is none, when it has no output item, or when its output differs
    /// from the shown recipe's. The same output keeps the existing lock and its index. recipe must
    /// be non-null.
    /// </summary>
    void CreateLockedRecipe()
    {
        if (lockedRecipe == null || (lockedRecipe != null && (lockedRecipe.itemHoldingRecipe == null || lockedRecipe.itemHoldingRecipe != recipe.itemHoldingRecipe)))
        {
            lockedRecipe = new StoredRecipe();
            lockedRecipe.itemHoldingRecipe = recipe.itemHoldingRecipe;
            lockedRecipe.recipeRef = recipe.recipeRef;

            currentlyLockedRecipe = currentlySelectedRecipe;
        }
    }

    /// <summary>
    /// Resumes production after ExternalStart. It first matches the infinite button's fade to
    /// produceInfinite, and a failure there is only logged. It returns when nothing is active, and
    /// otherwise fills in any missing output, recipe or lock before deciding whether to request
    /// items.
    /// </summary>
    void StartProductionOfItemAtStart()
    {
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

        if (!producing && !wasProducing && !supplied)
        {
            return;
        }

        if (internalProduce == null && (object)internalProduce == null)
        {
            // Fallback order for the output: producedItemRef, then the locked recipe's item, then
            // the shown recipe's item, else null.
            internalProduce = producedItemRef != null ? producedItemRef : (lockedRecipe != null && lockedRecipe.itemHoldingRecipe != null) ? lockedRecipe.itemHoldingRecipe : (recipe != null && recipe.itemHoldingRecipe != null) ? recipe.itemHoldingRecipe : null;
        }

        if (recipe == null || recipe.itemHoldingRecipe == null)
        {
            if (currentlySelectedRecipe == -1)
            {
                currentlySelectedRecipe = 0;
            }

            recipe = availableRecipes[currentlySelectedRecipe];
        }

        if (lockedRecipe == null || lockedRecipe.itemHoldingRecipe == null)
        {
            // Takes the locked index when one is recorded. Otherwise it builds a lock around
            // internalProduce and keeps the old recipeRef when a lock object existed.
            lockedRecipe = currentlyLockedRecipe != -1 ? availableRecipes[currentlyLockedRecipe] : new StoredRecipe() { itemHoldingRecipe = internalProduce, recipeRef = lockedRecipe?.recipeRef };
        }

        // With no output found, production is switched off and the idle UI is shown.
        if (internalProduce == null)
        {
            producing = false;
            CheckUIStuff();
            return;
        }

        SetProduceItem(lockedRecipe);

        iconOfItemToProduce = lockedRecipe.itemHoldingRecipe.displaySpriteUI != null ? lockedRecipe.itemHoldingRecipe.displaySpriteUI : lockedRecipe.itemHoldingRecipe.displaySprite;
        popupIcon.sprite = iconOfItemToProduce;

        // Requests items when no run was recorded or when a run is active but unsupplied; a
        // supplied run just continues timing in Update.
        if (!wasProducing || ((producing || wasProducing) && !supplied))
        {
            StartProduce();
        }
    }

    /// <summary>
    /// Files the item requests for one run and records what is awaited. One path uses a list handed
    /// in before start and appends to the awaited list. The other path clears this building's old
    /// requests and requests the recipe's items. Both then restart the waiting-sprite cycle and set
    /// wasProducing.
    /// </summary>
    void StartProduce()
    {

        if (allPassedInRequiredItemsFromSave != null && allPassedInRequiredItemsFromSave.Count > 0)
        {
            waitingItems.Clear();

            int totalItemRequired = allPassedInRequiredItemsFromSave.Count;
            for (int i = 0; i < totalItemRequired; i++)
            {
                Item requiredExtended = allPassedInRequiredItemsFromSave[i];
                manager.RequestItemAtBuilding(requiredExtended, myRef, out Manager.RequestedItem _);

                allRequiredNonSuppliedItems.Add(requiredExtended);

                Sprite sprite = requiredExtended.displaySpriteUI != null ? requiredExtended.displaySpriteUI : requiredExtended.displaySprite;
                waitingItems.Add(sprite);
            }

            allPassedInRequiredItemsFromSave.Clear();
        }
        else
        {
            if (allRequiredNonSuppliedItems != null)
            {
                allRequiredNonSuppliedItems.Clear();

                bool goingThrough = true;
                // Each removal breaks out of the foreach, because changing the list invalidates
                // the enumerator, and the scan starts over. For example, three of this building's
                // requests take four passes, the last finding none.
                while (goingThrough)
                {
                    List<Manager.RequestedItem> items = manager.itemsRequested;

                    goingThrough = false;

                    foreach (var item in items)
                    {
                        if (item != null)
                        {
                            if (item.buildingWhoRequested == myRef)
                            {
                                manager.itemsRequested.Remove(item);

                                goingThrough = true;
                                break;
                            }
                        }
                    }
                }
            }

            waitingItems.Clear();

            // The main item comes from requiredItemRef, which SetProduceItem sets from the lock.
            // The additional items are read from the recipe at currentlySelectedRecipe.
            manager.RequestItemAtBuilding(requiredItemRef, myRef, out Manager.RequestedItem _);

            allRequiredNonSuppliedItems.Add(requiredItemRef);

            Sprite sprite = requiredItemRef.displaySpriteUI != null ? requiredItemRef.displaySpriteUI : requiredItemRef.displaySprite;
            waitingItems.Add(sprite);

            var passedInRecipe = availableRecipes[currentlySelectedRecipe];
            var requiredExtendedList = passedInRecipe.recipeRef.requiredItems_Additional;

            int totalItemsExtended = requiredExtendedList.Count;
            if (totalItemsExtended > 0)
            {
                for (int i = 0; i < totalItemsExtended; i++)
                {
                    Item requiredExtended = requiredExtendedList[i];
                    manager.RequestItemAtBuilding(requiredExtended, myRef, out Manager.RequestedItem _);

                    allRequiredNonSuppliedItems.Add(requiredExtended);

                    Sprite spriteExtended = requiredExtended.displaySpriteUI != null ? requiredExtended.displaySpriteUI : requiredExtended.displaySprite;
                    waitingItems.Add(spriteExtended);
                }
            }
        }

        if (hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }

        // Any earlier cycle is stopped so only one coroutine drives requirementImage2.
        if (waitRoutine != null) { StopCoroutine(waitRoutine); waitRoutine = null; }
        if (waitingItems != null && waitingItems.Count >= 1)
        {
            waitRoutine = StartCoroutine(WaitingSpriteSwapper(hoverProducingTracker.requirementImage2));
        }

        wasProducing = true;
    }

    /// <summary>
    /// Takes delivered items. Items the keg does not need are dropped back as carryable, and then
    /// the rest of the delivery is not processed unless no needed item remains.
    /// </summary>
    public void AddedTheItemToTheBuilding(List<LittleGuy.ItemHeld> itemList)
    {
        bool alreadyHaveItem = false;
        int count = itemList.Count;
        for (int i = 0; i < count; i++)
        {
            Item item = itemList[i].item;
            // An item that is not awaited is spawned 0.5 units below the barrel and tagged
            // carryable so it can be picked up again.
            if (!allRequiredNonSuppliedItems.Contains(item))
            {
                GameObject createdItemOb = manager.SpawnItem(tTransform.position - new Vector3(0, 0.5f, 0), null, item, false);
                createdItemOb.tag = Manager.tag_Carry;

                alreadyHaveItem = true;
                continue;
            }
            else
            {
                // The index is looked up before Remove, so the sprite removed matches the item
                // removed. Once only one sprite is left it is kept on screen. For example,
                // awaiting [A, B, A] and receiving A removes sprite 0 and leaves [B, A].
                if (waitingItems.Count > 1)
                {
                    var index = allRequiredNonSuppliedItems.IndexOf(item);
                    waitingItems.RemoveAt(index);
                }


                allRequiredNonSuppliedItems.Remove(item);
            }
        }

        // A delivery with a rejected item stops here while items are still awaited; otherwise the
        // request is reset so Update stops pausing.
        if (alreadyHaveItem && allRequiredNonSuppliedItems.Count > 0)
        {
            return;
        }

        request = new Manager.RequestedItem();

        if (allRequiredNonSuppliedItems.Count <= 0)
        {
            supplied = true;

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

            // The hover requirement image cycles only when the recipe at currentlySelectedRecipe
            // has additional items.
            List<Item> requiredItemsExtended = availableRecipes[currentlySelectedRecipe].recipeRef.requiredItems_Additional;
            if (requiredItemsExtended != null && requiredItemsExtended.Count > 0)
            {
                midProduceRoutine = StartCoroutine(RequirementSpriteSwapper(hoverProducingTracker.requirementImage));
            }

            SetProduceItem(lockedRecipe);

            myRef.StartProduction();

            // Run length is taken from recipe, the recipe currently shown.
            juiceTime = recipe.recipeRef.productionTime;

            // For example, an order of 3 reads x2, x1 and x0 across three supplies, and Harvest
            // stops after the run that reached 0.
            if (!produceInfinite)
            {
                amountOfItemsToProduce--;
            }

            string str = string.Format("x{0}", amountOfItemsToProduce);

            produceOverlayText.SetText(str);

            hoverProducingTracker.SetType(false);

            internalProduce = producedItemRef;
            personOnTheWayToSupplyRequestedItem = false;
        }
    }

    [ReadOnly] public bool hovered;
    /// <summary>
    /// Records the hover state and redraws the hover panel to match.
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
    /// <summary>
    /// Chooses the waiting view while a run is unsupplied and the production view otherwise. It
    /// fills the panel only when hovered, with the menu closed and the barrel not filled; in any
    /// other case it returns before the panel's active state is changed. Disabling stops the
    /// tracker and hides the panel.
    /// </summary>
    void InternalHoverUI(bool enable)
    {
        if (hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }

        if (enable)
        {
            if (!producing && !wasProducing && !supplied && !Filled)
            {
                return;
            }

            if ((producing || wasProducing) && !supplied && !Filled)
            {
                hoverProducingTracker.SetType(true);
            }
            else
            {
                hoverProducingTracker.SetType(false);
            }

            if (!hovered || (hovered && (recipeSelectUI.activeSelf || filled)))
            {
                return;
            }

            Sprite requiredItemSprite = (requiredItemRef?.displaySpriteUI != null) ? requiredItemRef?.displaySpriteUI : requiredItemRef?.displaySprite;

            hoverProducingTracker.producedImage.sprite = (producedItemRef?.displaySpriteUI != null) ? producedItemRef?.displaySpriteUI : producedItemRef?.displaySprite;


            hoverProducingTracker.requirementImage.sprite = requiredItemSprite;
            hoverProducingTracker.requirementImage2.sprite = requiredItemSprite;
            hoverProducingTracker.Production(true, amountOfItemsToProduce, timer, juiceTime, this, produceInfinite);
        }
        else
        {
            hoverProducingTracker.Production(false);
        }
        hoverUI.SetActive(enable);
        hoverProducingTracker.StartProductionRoutine(enable);
    }

    void CheckUIStuff()
    {
        ForceUIStuff(producing);
    }
    /// <summary>
    /// value is the production state to show. The amount buttons appear only when production is
    /// neither on nor infinite, and the overlay shows the runs left while production is on and not
    /// infinite.
    /// </summary>
    void ForceUIStuff(bool value)
    {
        processingRotation.SetActive(value);
        arrowUI.color = value ? arrowColorDark : arrowColorNorm;
        produceText.color = value ? arrowColorDark : arrowColorNorm;


        bool enabled = !produceInfinite && !value;

        produceText.SetText(string.Format("x{0}", playerSetItemProductionCount));
        produceText.gameObject.SetActive(enabled);

        produceOverlayText.SetText(string.Format("x{0}", value ? amountOfItemsToProduce : playerSetItemProductionCount));
        produceOverlayText.gameObject.SetActive(produceInfinite ? false : value);

        plusButton.gameObject.SetActive(enabled);
        minusButton.gameObject.SetActive(enabled);
        plus5Button.gameObject.SetActive(enabled);
        minus5Button.gameObject.SetActive(enabled);

        // The infinite button is visible except while production is on in finite mode.
        infiniteButton.gameObject.SetActive(produceInfinite || (!produceInfinite && !producing) ? true : producing || wasProducing ? false : true);

        var producesAmountRect = producesAmountBackground;

        Vector2 mi = producesAmountRect.offsetMin;
        Vector2 ma = producesAmountRect.offsetMax;

        // The amount background is wide (1.7 inset) while the buttons are shown and narrow (20
        // inset) while they are hidden.
        mi.x = enabled ? 1.7f : 20;
        ma.x = enabled ? -1.7f : -20;

        producesAmountRect.offsetMin = mi;
        producesAmountRect.offsetMax = ma;

        nextButtonComp.interactable = !value;
        prevButtonComp.interactable = !value;
        recipeOpenButton.interactable = !value;

        // Needs manager to be cached, which Start and BaseStart ensure before the first call.
        lockInButton.sprite = manager.focusButtonCheckBoxes[value ? 1 : 0];
    }

    /// <summary>
    /// Spawns the finished item with a bounce, raises the juicing stat and clears the run state. It
    /// then ends the order when no runs are left or production was switched off; otherwise it locks
    /// again and requests the next run's items. CheckFilled at the end hides the popup and updates
    /// harvest availability.
    /// </summary>
    public void Harvest()
    {
        bool getBack = false;
        if (internalProduce == null)
        {
            getBack = true;
        }
        Item produce = (!getBack || internalProduce != producedItemRef) ? internalProduce : producedItemRef;
        if (getBack)
        {
            Debug.LogWarning("Internal Item to produce was Null in Juice Barrel, falling back to whatever the selected one is.");
        }

        Journal.UpAchievementStat(AchievementStat.juicing);

        // An item is spawned only when produce is non-null; the stat is raised either way.
        if (produce != null)
        {
            manager.SpawnItemWithBounce(0, tTransform.position - new Vector3(0, 0.35f, 0), Random.Range(0.15f, 0.25f), null, produce);
        }

        filled = false;

        internalProduce = null;

        supplied = false;

        if ((amountOfItemsToProduce <= 0 && !produceInfinite) || !producing)
        {
            wasProducing = false;
            producing = false;
        }
        else
        {
            CreateLockedRecipe();

            // The next run starts only when the lock has a required item; otherwise wasProducing
            // is cleared and the idle UI is shown.
            bool canStart = lockedRecipe != null && lockedRecipe.recipeRef != null && lockedRecipe.recipeRef.requiredItem != null;
            if (canStart)
            {
                SetProduceItem(lockedRecipe);
            }

            if (canStart)
            {
                StartProduce();
            }
            else
            {
                wasProducing = false;
                CheckUIStuff();
            }
        }

        CheckFilled();
    }

    /// <summary>
    /// Toggles the recipe menu, plays a full or empty sound and, while producing, a splatter in the
    /// produce color. Closing the menu of the selected building type clears the multi-selection.
    /// The hover panel shows only while the menu is closed. Opening the menu closes the menus of
    /// the other barrels and the other production buildings.
    /// </summary>
    public void EnableUI()
    {
        AudioManager audMan = AudioManager.instance;
        if (producing || filled)
        {
            audMan.PlayAudio_SoundEffect(audMan.keg_Sloshy, 1f, "keg_Sloshy", gameObject, minDistOverride: 2);

            if (myRef.isProducing)
            {
                Color usableColor = internalProduce.usableColor;
                Vector3 pos = tTransform.position;
                KegSplatter(pos, usableColor);
            }
        }
        else
        {
            audMan.PlayAudio_SoundEffect(audMan.keg_Empty, 1f, "keg_Empty", gameObject, minDistOverride: 2);
        }

        bool open = recipeSelectUI.activeSelf;
        recipeSelectUI.SetActive(!open);

        manager.ProductionBuildingMenuOpen(this, !open);

        if (open && manager.buildingTypeSelected == this)
        {
            multiSelectTabHolder.SetActive(false);
            manager.ClearSelectedProductionBuildings();
        }

        InternalHoverUI(!recipeSelectUI.activeSelf && hovered);

        if (recipeGrid == null)
        {
            RecipeGridSelector grid = RecipeGridSelector.instance;
            recipeGrid = grid != null ? grid : FindAnyObjectByType<RecipeGridSelector>();
        }

        if (recipeGrid != null)
        {
            recipeGrid.DisableRecipeGrid();
        }

        if (recipeSelectUI.activeSelf)
        {
            DisableAllOtherSameUIs();
        }

    }

    /// <summary>
    /// Hides hover panels and closes menus on every other barrel. Clearing the selection also hides
    /// this barrel's multi-select tab. It is skipped for a barrel that is forwarding settings, so
    /// forwarding is not cut short.
    /// </summary>
    void DisableAllOtherSameUIs()
    {
        List<JuiceBarrel> allJuicebarrels = manager.allJuicebarrels;
        if (allJuicebarrels != null && allJuicebarrels.Count > 0)
        {
            foreach (var data in allJuicebarrels)
            {
                if (data == this)
                {
                    continue;
                }

                if (data.hovered)
                {
                    data.DisableThisHoverUI();
                }
                GameObject recipeSelect = data.recipeSelectUI;
                if (recipeSelect.activeSelf)
                {
                    recipeSelect.SetActive(false);

                    if (!data.currentlySendingInfoToOtherProduceBuildings && manager.buildingTypeSelected == data)
                    {
                        multiSelectTabHolder.SetActive(false);
                        manager.ClearSelectedProductionBuildings();
                    }
                }
            }
        }

        DisableOtherConflictingUIs();
    }

    /// <summary>
    /// Applies the same hover and menu closing to the cooking pots, ovens, windmills, fermentation
    /// rocks and useful barrels that Manager tracks.
    /// </summary>
    void DisableOtherConflictingUIs()
    {
        List<CookingPot> allCookingpots = manager.allCookingpots;
        if (allCookingpots != null && allCookingpots.Count > 0)
        {
            foreach (var data in allCookingpots)
            {
                if (data == this)
                {
                    continue;
                }

                if (data.hovered)
                {
                    data.DisableThisHoverUI();
                }
                
                GameObject recipeSelect = data.recipeSelectUI;
                if (recipeSelect.activeSelf)
                {
                    recipeSelect.SetActive(false);
                }
            }
        }

        List<Oven> allOvens = manager.allOvens;
        if (allOvens != null && allOvens.Count > 0)
        {
            foreach (var data in allOvens)
            {
                if (data == this)
                {
                    continue;
                }

                if (data.hovered)
                {
                    data.DisableThisHoverUI();
                }

                GameObject recipeSelect = data.recipeSelectUI;
                if (recipeSelect.activeSelf)
                {
                    recipeSelect.SetActive(false);
                }
            }
        }

        List<Windmill> windmillS = manager.allWindmills;
        if (windmillS != null && windmillS.Count > 0)
        {
            foreach (var data in windmillS)
            {
                if (data == this)
                {
                    continue;
                }


                if (data.hovered)
                {
                    data.DisableThisHoverUI();
                }

                GameObject recipeSelect = data.recipeSelectUI;
                if (recipeSelect.activeSelf)
                {
                    recipeSelect.SetActive(false);
                }
            }
        }

        List<FermentationRock> allRocks = manager.allFermentationRocks;
        if (allRocks != null && allRocks.Count > 0)
        {
            foreach (var data in allRocks)
            {
                if (data == this)
                {
                    continue;
                }

                if (data.hovered)
                {
                    data.DisableThisHoverUI();
                }

                GameObject recipeSelect = data.recipeSelectUI;
                if (recipeSelect.activeSelf)
                {
                    recipeSelect.SetActive(false);
                }
            }
        }

        List<UsefulBarrel> allUsefulBarrels = manager.allUsefulBarrels;
        if (allUsefulBarrels != null && allUsefulBarrels.Count > 0)
        {
            foreach (var data in allUsefulBarrels)
            {
                if (data == this)
                {
                    continue;
                }

                if (data.hovered)
                {
                    data.DisableThisHoverUI();
                }

                GameObject recipeSelect = data.recipeSelectUI;
                if (recipeSelect.activeSelf)
                {
                    recipeSelect.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Acts only when filled has changed since the last call. Becoming filled shows the popup,
    /// hides the hover panel and, after the last finite run, shows the idle UI and switches
    /// production off. Becoming empty hides the popup and restores the hover panel when a run is
    /// active and the barrel is hovered.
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

                if (amountOfItemsToProduce <= 0 && !produceInfinite)
                {
                    ForceUIStuff(false);
                    producing = false;
                }
            }
            else
            {
                popupMain.SetActive(false);
                InternalHoverUI((producing || wasProducing) && hovered);
            }

            CheckHarvestableObject();
        }
    }

    /// <summary>
    /// Registers this barrel with Manager's harvest lookup, keyed by its GameObject. The first call
    /// creates the entry in both the list and the dictionary; later calls only update
    /// availableForHarvest from filled. Both collections are created when missing.
    /// </summary>
    public void CheckHarvestableObject()
    {

        ManagerNullCheck();
        GameObject storeRef = gameObject;

        if (manager.findHarvestableObject == null)
        {
            manager.findHarvestableObject = new();
        }
        if (manager.brain_HarvestableObjects == null)
        {
            manager.brain_HarvestableObjects = new();
        }


        if (!manager.findHarvestableObject.TryGetValue(storeRef, out Manager.HarvestableObject harvestableRef))
        {
            harvestableRef = new Manager.HarvestableObject()
            {
                scriptToAccess = this,
                objectRef = storeRef,
                transformRef = tTransform,
                availableForHarvest = filled,
                currentlyTargeted = false
            };

            manager.brain_HarvestableObjects.Add(harvestableRef);
            manager.findHarvestableObject.Add(storeRef, manager.brain_HarvestableObjects[manager.brain_HarvestableObjects.Count - 1]);
        }
        else
        {
            harvestableRef.availableForHarvest = filled;
        }
    }

    /// <summary>
    /// Clears the selection, asks Manager to select every production building matching this one and
    /// shows how many were selected.
    /// </summary>
    public void SelectAllOfType()
    {
        ManagerNullCheck();
        multiSelectTabHolder.SetActive(true);

        manager.ClearSelectedProductionBuildings();
        manager.SelectAllProductionBuildings(this);
        multiSelectedBuildingAmountText.SetText(manager.selectProductionBuildings.Count.ToString());
    }
    public void SelectConnectedOfType()
    {
        ManagerNullCheck();
        multiSelectTabHolder.SetActive(true);

        Vector3 pos = myRef.currentPos;

        manager.ClearSelectedProductionBuildings();
        // The world position becomes a farm tilemap cell, and the cast to Vector2Int drops its z.
        manager.SelectConnectedProductionBuildings((Vector2Int)manager.farmTilemap.WorldToCell(pos), this);
        multiSelectedBuildingAmountText.SetText(manager.selectProductionBuildings.Count.ToString());
    }

    /// <summary>
    /// Toggles the menu through EnableUI, which closes it when it is open, then passes on to
    /// myRef.Interact.
    /// </summary>
    public void ForceCloseUI()
    {
        EnableUI();
        myRef.Interact();
    }
}
