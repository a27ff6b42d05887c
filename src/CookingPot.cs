/*
 * Runs one cooking building: the player picks a recipe from lists shared by all pots, locks it in
 * with a count or infinite mode, and the pot asks the manager to have each ingredient delivered.
 * Deliveries arrive through AddedTheItemToTheBuilding, which ticks items off
 * allRequiredNonSuppliedItems; once that list is empty the pot is supplied, and Update advances
 * timer until juiceTime and then sets filled. CheckFilled turns that change into the harvest
 * popup, stops effects and flags the pot as harvestable in the manager; Harvest spawns the product
 * and either requests the next cycle or ends the run. Three flags carry the state: producing is
 * the player's on/off toggle, wasProducing marks a cycle underway, and supplied marks all
 * ingredients delivered. The static recipe lists are rescanned at most once per frame, and
 * LateUpdate clears the throttle flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.U2D;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

public class CookingPot : MonoBehaviour
{
    /// <summary>
    /// Set on the pot that pushes a production start out to the other multi-selected pots while it
    /// does so; DisableAllOtherSameUIs checks it to leave the manager's selection in place during
    /// that broadcast.
    /// </summary>
    [ReadOnly] public bool currentlySendingInfoToOtherProduceBuildings = false;
    /// <summary>
    /// Set on a pot while another pot pushes its settings into it; it lets ProduceInfinitely toggle
    /// even while producing and stops StartProductionOfItemViaButton from toggling this pot's menu.
    /// </summary>
    [ReadOnly] public bool recievingInfoFromBuilding = false; 
    public List<ParticleSystem> particles = new();
    public ParticleSystem steamParticle = new();
    /// <summary>
    /// When true the run count is not decremented on supply, and Harvest keeps starting new cycles
    /// while producing stays on.
    /// </summary>
    [ReadOnly] public bool produceInfinite;
    /// <summary>
    /// The player's on/off toggle from the lock-in button; a cycle already underway can carry on
    /// after it is switched off, and Harvest then ends the run.
    /// </summary>
    [ReadOnly] public bool producing;
    /// <summary>
    /// True from StartProduce until a harvest ends the run; marks that a cycle exists, whether it
    /// is waiting for ingredients or cooking.
    /// </summary>
    [ReadOnly] public bool wasProducing;
    /// <summary>
    /// Set when every requested ingredient has arrived; only then does Update advance timer.
    /// </summary>
    [ReadOnly] public bool supplied;
    [ReadOnly] public bool personOnTheWayToSupplyRequestedItem;
    /// <summary>
    /// The last filled value CheckFilled acted on, so it reacts once per change instead of every
    /// frame.
    /// </summary>
    bool currentFill;
    [SerializeField, ReadOnly] private bool filled = false;
    /// <summary>
    /// Pool of side-menu slot images reused across SelectRecipe calls; entries are hidden rather
    /// than destroyed when a recipe needs fewer slots.
    /// </summary>
    private List<Image> allSpawnedRequirementExtendedObs = new (10);
    /// <summary>
    /// Sprites and translation keys cycled by RequirementSpriteSwapper: the main requirement first,
    /// then each additional one. SelectRecipe rebuilds it.
    /// </summary>
    private List<SpriteWithTranslation> requirementSpritesBelongingToThisItem = new(10);
    [Space(20)]
    public GameObject recipeSelectUI;
    public Image requirementSlot;
    public Image outputSlot;
    public ButtonHover requirementHoverer;
    public Translator requirementTranslator;
    public Translator outputTranslator;
    public Image lockInButton;
    public GameObject minusButton;
    public GameObject plusButton;
    public GameObject minus5Button;
    public GameObject plus5Button;
    public RectTransform producesAmountBackground;
    public Button nextButtonComp, prevButtonComp, recipeOpenButton;
    public GameObject nextButton, prevButton, processingRotation;
    public Image arrowUI;
    public Color arrowColorNorm, arrowColorDark;
    public TMP_Text produceText, produceOverlayText;
    public GameObject multiSelectTabHolder;
    public TMP_Text multiSelectedBuildingAmountText;
    public UnityEngine.Rendering.Universal.Light2D lightWhileProducing;
    public Animator anim;

    /// <summary>
    /// Every recipe whose crafting building matches this pot's building data. It is static and
    /// shared by all pots, and CheckAllRecipes builds it once.
    /// </summary>
    public static List<StoredRecipe> allItemsWithRecipesOfThisType;
    /// <summary>
    /// The subset whose ingredients are all unlocked, in the order found; currentlySelectedRecipe
    /// and currentlyLockedRecipe index into it, and those indices stay valid because CheckRecipes
    /// only appends.
    /// </summary>
    public static List<StoredRecipe> availableRecipes;
    [ReadOnly] public int currentlySelectedRecipe;
    /// <summary>
    /// Index into availableRecipes captured when CreateLockedRecipe makes a new lock; a value of -1
    /// is treated as no index when a loaded pot is restored.
    /// </summary>
    [ReadOnly] public int currentlyLockedRecipe;
    [ReadOnly] public string storedRecipeID;

    [SerializeField, ReadOnly] private Sprite iconOfItemToProduce;
    [ReadOnly] public Item producedItemRef;
    [ReadOnly] public Item requiredItemRef;
    [SerializeField] private GameObject popupMain;
    [SerializeField] private Image popupIcon;
    [SerializeField] private RectTransform sideRecipeMenu;
    [SerializeField] private RectTransform sideRecipePopoutButton;
    [SerializeField] private GameObject recipeRequirementExtendedPrefab;
    public bool Filled
    {
        get 
        {
            return filled;
        }
        set
        {
            filled = value;
        }
    }

    private float particleTimer;
    private float targetParticleTime;

    /// <summary>
    /// Seconds cooked in the current cycle; Update resets it to 0 when it reaches juiceTime.
    /// </summary>
    public float timer = 0f;

    /// <summary>
    /// Cooking time of the current cycle, copied from the shown recipe's productionTime when the
    /// pot becomes supplied.
    /// </summary>
    [ReadOnly] public float juiceTime;

    public BuildingRef myRef;

    private float currentProductionTimer;
    public float remainingTimeOnProduction 
    {
        get
        {
            return currentProductionTimer;
        }
        set
        {
            currentProductionTimer = value;
        }
    }

    /// <summary>
    /// Ingredients still owed, one entry per requested item, so duplicates count separately. It is
    /// kept index-aligned with waitingItems for the removals in AddedTheItemToTheBuilding.
    /// </summary>
    [ReadOnly] public List<Item> allRequiredNonSuppliedItems = new ();
    /// <summary>
    /// Ingredients to request again after a load; StartProduce consumes and clears it, so it is
    /// used for a single cycle.
    /// </summary>
    [ReadOnly] public List<Item> allPassedInRequiredItemsFromSave = new ();
    /// <summary>
    /// While its itemRef is set, Update skips the cooking step.
    /// </summary>
    [ReadOnly] public Manager.RequestedItem request;
    private Manager manager;
    /// <summary>
    /// Item being produced in this cycle; Harvest spawns it and clears it, and falls back to
    /// producedItemRef when it is null.
    /// </summary>
    [ReadOnly] public Item internalProduce;
    /// <summary>
    /// Snapshot of the recipe at lock-in; production reads it, so browsing with SwapRecipe while
    /// cooking leaves the output unchanged. The recipe field is whatever the menu currently shows.
    /// </summary>
    [ReadOnly] public StoredRecipe lockedRecipe;
    [ReadOnly] public StoredRecipe recipe;
    /// <summary>
    /// LateUpdate scales this by the inverse of the pot's scale so its children keep a constant
    /// size.
    /// </summary>
    public Transform antiScaleTransform;
    bool started = false;
    public GameObject hoverUI;
    public CurrentlyProducing hoverProducingTracker;
    public Button infiniteButton;
    public ButtonHover infiniteHover;
    /// <summary>
    /// Set while a pot is being restored; it lets ProduceInfinitely toggle during that restore, and
    /// ExternalStart clears it at the end.
    /// </summary>
    [HideInInspector] public bool externStart;
    public Transform tTransform;
    /// <summary>
    /// Cycles left in the current run; it starts at playerSetItemProductionCount and drops by one
    /// on each supply unless the run is infinite.
    /// </summary>
    public int amountOfItemsToProduce = 1;
    /// <summary>
    /// Count chosen with the plus and minus buttons; changeProduceAmount keeps it between 1 and 99.
    /// </summary>
    public int playerSetItemProductionCount = 1;
    public bool needsCheckRecipeOnGrid = false;

    /// <summary>
    /// Pairs a requirement sprite with its two translation keys, so the cycling image and its label
    /// stay in step.
    /// </summary>
    public class SpriteWithTranslation
    {
        public Sprite sprite;
        public string baseID;
        public string secondID;
    }

    /// <summary>
    /// Resolves the manager lazily from the singleton or a scene search; returns true only when it
    /// had to look it up.
    /// </summary>
    bool ManagerNullCheck()
    {
        if(manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Handles of the looping sprite coroutines; each is stopped before it is started again, so a
    /// pot runs at most one of each loop.
    /// </summary>
    Coroutine swapRoutine, midProduceRoutine, waitRoutine;

    /// <summary>
    /// Caches the transform and the hover tracker before any Start or ExternalStart call needs
    /// them.
    /// </summary>
    void Awake()
    {
        tTransform = transform;
        if(hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }
    }

    /// <summary>
    /// ExternalStart may already have run BaseStart for a restored pot; started then skips the
    /// default setup, so it does not run a second time.
    /// </summary>
    void Start()
    {
        ManagerNullCheck();
        if(started)
        {
            return;
        }
        BaseStart();
        // A zero step only clamps the count and writes it to both labels.
        changeProduceAmount(0);
        CheckUIStuff();
        CheckFilled();
    }

    // derived from base Building Start
    public void ExternalStart()
    {
        // Setup path for a restored pot: recipes and UI are prepared first, then
        // StartProductionOfItemAtStart rebuilds the cycle from the loaded flags.
        BaseStart();
        CheckUIStuff();
        CheckFilled();
        StartProductionOfItemAtStart();
        // The building counts as producing only while it is cooking: ingredients are in, the pot
        // is not yet filled, and a run is active. The ternary only passes the same bool through.
        myRef.isProducing = supplied && !Filled && (producing || wasProducing) ? true : false;
        externStart = false;
    }

    RecipeGridSelector recipeGrid;
    /// <summary>
    /// Refreshes availableRecipes before opening the grid at the pot, so newly unlocked recipes
    /// appear, then marks the item of the recipe now shown.
    /// </summary>
    public void OpenUpRecipeSelectGrid()
    {
        if(recipeGrid == null)
        {
            var fallback = RecipeGridSelector.instance;
            recipeGrid = fallback != null ? fallback : FindAnyObjectByType<RecipeGridSelector>();
        }
        CheckRecipes();
        recipeGrid.EnableRecipeGrid(this, myRef.dataRef, tTransform.position);
        recipeGrid.HighlightExternalSelectedRecipe(this, recipe.itemHoldingRecipe);
    }

    /// <summary>
    /// The static list is rebuilt only when it is null or empty, so the first pot to call this does
    /// the scan for all pots. Each item contributes at most its first recipe made in this building,
    /// found with List.Find.
    /// </summary>
    public void CheckAllRecipes()
    {
        if(allItemsWithRecipesOfThisType == null || (allItemsWithRecipesOfThisType != null && allItemsWithRecipesOfThisType.Count <= 0))
        {
            BuildingData currentBuilding = myRef.dataRef;
            allItemsWithRecipesOfThisType = new List<StoredRecipe>();
            List<Item> allItemsInGame = SaveManager.allLoadedItemsFromResources;
            foreach (Item curItem in allItemsInGame)
            {
                var items = curItem.recipes;
                if(items != null && items.Count > 0)
                {
                    Item.CraftingRecipe recipe = items.Find(x => x.buildingUsedToCraft == currentBuilding);    
                    if(recipe != null)
                    {
                        StoredRecipe recipeStore = new StoredRecipe()
                        {
                            recipeRef = recipe,
                            itemHoldingRecipe = curItem,
                        };
                        allItemsWithRecipesOfThisType.Add(recipeStore);
                    }
                }
            }
        }
        CheckRecipes();
    }

    /// <summary>
    /// Order matters: recipes must be loaded before SwapRecipe(0) indexes availableRecipes, and
    /// started is set last.
    /// </summary>
    void BaseStart()
    {
        CheckAllRecipes();
        SwapRecipe(0);
        ParticleTimeSet();
        started = true;
    }

    /// <summary>
    /// The player can switch infinite mode only while the pot is not producing; an external start
    /// or a broadcast from another pot skips that guard.
    /// </summary>
    public void ProduceInfinitely()
    {
       if(externStart == false && recievingInfoFromBuilding == false)
        {
            if(producing == true)
            {
                return;
            }
        }
        produceInfinite = !produceInfinite;
        // Subtracting 999 drives any count in 1..99 below 1, so changeProduceAmount resets it to
        // 99. For example, 5 - 999 = -994, which becomes 99.
        changeProduceAmount(-999);
        CheckUIStuff();
    }

    // Update is called once per frame
    void Update()
    {
        // Idle pots do nothing; a pot keeps ticking while a cycle runs, even after the player has
        // switched producing off.
        if(producing == false && wasProducing == false)
        {
            return;
        }
        // The request is created lazily so the itemRef check below always has an object to read.
        if(request == null)
        {
            request = new Manager.RequestedItem();
        }
        if (request.itemRef != null)
        {
            return;
        }
        // This runs before the timer, so a fill set in this frame is handled by CheckFilled on the
        // next frame.
        CheckFilled();
        if (Filled == false && supplied == true)
        {
            float t = Time.deltaTime;
            timer += t;
            // Example: with juiceTime 12 at 60 frames a second, the threshold is reached after
            // about 720 frames. Filled is written to the field directly.
            if(timer >= juiceTime)
            {
                timer = 0;
                filled = true;
                // done producing
                myRef.isProducing = false; 
            }
        }
    }

    void KegBubbles(Vector3 pos, Color usableColor)
    {
        // A 50/50 pick of 5 or 7 bubbles, emitted 0.35 units above the given position in the item
        // colour.
        var value = Random.value <= 0.5f ? 5 : 7;
        manager.EmitParticles(manager.particle_kegBubbles, value, pos + new Vector3(0, 0.35f, 0), usableColor, usableColor);
    }

    void KegSplatter(Vector3 pos, Color usableColor)
    {
        // Same pattern with 3 or 5 splatter particles, emitted 0.35 units below the position.
        var value = Random.value <= 0.5f ? 3 : 5;
        manager.EmitParticles(manager.particle_kegSplatter, value, pos - new Vector3(0, 0.35f, 0), usableColor, usableColor);
    }

    /// <summary>
    /// This runs after every pot's Update, so clearing the static flag here lets the first
    /// CheckRecipes call of the next frame rescan.
    /// </summary>
    void LateUpdate()
    {
        if (checkedRecipesThisFrame == true)
        {
            checkedRecipesThisFrame = false;
        }
        // Because && binds tighter than ||, this reads as (producing and wasProducing) or Filled
        // or supplied. Example: a pot scaled (2, 0.5) gives the child a scale of (0.5, 2).
        if (producing == true && wasProducing == true || Filled == true || supplied == true)
        {
            var scale = tTransform.localScale;
            antiScaleTransform.localScale = new Vector3(1f / scale.x, 1f / scale.y, 1f);
        }
    }

    void ParticleTimeSet()
    {
        // Stores a random target between 5 and 30 seconds in targetParticleTime.
        targetParticleTime = Random.Range(5f, 30f);
    }

    /// <summary>
    /// The direction is added to the stored index before SelectRecipe wraps it, so +1 from the last
    /// recipe goes to 0 and -1 from 0 goes to the last. The grid, when present, then highlights the
    /// result.
    /// </summary>
    public void SwapRecipe(int direction = 0)
    {
        CheckRecipes();
        SelectRecipe(currentlySelectedRecipe += direction);
        var recipeSelector = RecipeGridSelector.instance;
        if (recipeSelector != null)
        {
            recipeSelector.HighlightExternalSelectedRecipe(this, recipe.itemHoldingRecipe);
        }
    }

    /// <summary>
    /// Endless loop that shows each entry of requirementSpritesBelongingToThisItem in turn on the
    /// given image and label until its coroutine is stopped. It counts 0.02 s ticks instead of
    /// reading real time, so a step happens roughly every 30 ticks, or about 0.6 s. The list is
    /// re-read on each tick, so changes made by SelectRecipe take effect without a restart.
    /// </summary>
    IEnumerator RequirementSpriteSwapper(Image passInImageToUse, Translator translator = null, ButtonHover hoverer = null)
    {
        int index = 0;
        float timer = 0f;
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            try
            {
                bool addedItems = requirementSpritesBelongingToThisItem != null;
                int countOfRequirements = addedItems == true ? requirementSpritesBelongingToThisItem.Count : 0;
                if (addedItems == true && countOfRequirements > 0)
                {
                    timer += 0.02f;
                    if (timer >= 0.6f)
                    {
                        timer = 0f;
                        // Guards against the list having shrunk since the last step.
                        if (index >= countOfRequirements)
                        {
                            index = 0;
                        }

                        var obj = requirementSpritesBelongingToThisItem[index];
                        if (passInImageToUse != null)
                        {
                            passInImageToUse.sprite = obj.sprite;
                        }
                        if (translator != null)
                        {
                            translator.storeBaseKey = obj.baseID;
                            translator.partTwoKey = obj.secondID;
                            translator.ReloadKey();
                            // Triggering the hover again refreshes an open tooltip so it shows the
                            // new label.
                            if (hoverer != null && hoverer.hovered == true)
                            {
                                hoverer.Hover();
                            }
                        }
                        // Advance and wrap: with 3 entries the index goes 0, 1, 2, 0.
                        if (++index < countOfRequirements)
                        {
                            continue;
                        }
                        index = 0;
                    }
                }
                else
                {
                    index = 0;
                    timer = 0f;
                }
            }
            catch (System.Exception ex)
            {
                Debug.Log("RequirementSpriteSwapper error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Sprites of the ingredients still awaited, index-aligned with allRequiredNonSuppliedItems;
    /// WaitingSpriteSwapper shows them in turn.
    /// </summary>
    List<UnityEngine.Sprite> waitingItems = new();

    /// <summary>
    /// Same stepping as RequirementSpriteSwapper, but over waitingItems and with only an image to
    /// update.
    /// </summary>
    IEnumerator WaitingSpriteSwapper(Image passInImageToUse)
    {
        int index = 0;
        float timer = 0f;
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            try
            {
                bool waitingCollectionMade = waitingItems != null;
                int countOfWaitingItems = waitingCollectionMade == true ? waitingItems.Count : 0;
                if (waitingCollectionMade == true && countOfWaitingItems > 0)
                {
                    timer += 0.02f;
                    if (timer >= 0.6f)
                    {
                        timer = 0f;
                        if (index >= countOfWaitingItems)
                        {
                            index = 0;
                        }
                        if (passInImageToUse != null)
                        {
                            passInImageToUse.sprite = waitingItems[index];
                        }
                        if (++index < countOfWaitingItems)
                        {
                            continue;
                        }
                        index = 0;
                    }
                }
                else
                {
                    index = 0;
                    timer = 0f;
                }
            }
            catch (System.Exception ex)
            {
                Debug.Log("WaitingSpriteSwapper error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Wraps the index, then fills the main slots, the side menu of all requirements and the
    /// translators for the chosen recipe. The recipe field is assigned only at the end.
    /// </summary>
    public void SelectRecipe(int recipeIndex)
    {
        currentlySelectedRecipe = recipeIndex;
        int countOfRecipes = availableRecipes.Count;
        // The wrap covers a one-step overshoot: with 4 recipes, 4 becomes 0 and -1 becomes 3.
        if (currentlySelectedRecipe >= countOfRecipes)
        {
            currentlySelectedRecipe = 0;
        }
        else if (currentlySelectedRecipe < 0)
        {
            currentlySelectedRecipe = countOfRecipes - 1;
        }
        // With no recipes, the index is left at 0 or -1 and nothing is shown.
        if(availableRecipes.Count <= 0)
        {
            return;
        }
        StoredRecipe localRecipe = availableRecipes[currentlySelectedRecipe];
        Item.CraftingRecipe craftingRecipeToUse = localRecipe.recipeRef;
        Item itemToShow = craftingRecipeToUse.requiredItem;
        Item holderOfRecipe = localRecipe.itemHoldingRecipe;
        // Otherwise the old cycling loop would keep writing sprites of the previous recipe into
        // requirementSlot.
        if (swapRoutine != null)
        {
            StopCoroutine(swapRoutine);
        }
        // main input
        requirementSlot.sprite = itemToShow.displaySpriteUI != null ? itemToShow.displaySpriteUI : itemToShow.displaySprite;
        outputSlot.sprite = holderOfRecipe.displaySpriteUI != null ? holderOfRecipe.displaySpriteUI : holderOfRecipe.displaySprite;
        var itemRefRequirementList = craftingRecipeToUse.requiredItems_Additional;
        // The side menu appears only for recipes with additional requirements; slot 0 holds the
        // main requirement and slots 1 to n hold the additional ones.
        if (itemRefRequirementList != null && itemRefRequirementList.Count > 0)
        {
            List<Item> itemRequirements = itemRefRequirementList;
            requirementSpritesBelongingToThisItem.Clear();
            float heightOffset = 1.5f;
            Vector2 reqUISizeDelta = recipeRequirementExtendedPrefab.GetComponent<RectTransform>().sizeDelta;
            // This is the first slot's centre offset, and each later slot sits one prefab height
            // lower. Example: a height of 10 gives -5.75, then -15.75, then -25.75.
            float spawnPos = -((heightOffset + reqUISizeDelta.y) / 2f);
            int countThisTime = -1;
            // Slot 0 reuses pool entry 0 when it exists; otherwise a new slot is created and added
            // to the pool.
            if (allSpawnedRequirementExtendedObs.Count > 0)
            {
                countThisTime = 0;
                Item refItem = itemToShow;
                Image firstObj = allSpawnedRequirementExtendedObs[0];
                firstObj.gameObject.SetActive(true);
                firstObj.sprite = refItem.displaySpriteUI != null ? refItem.displaySpriteUI : refItem.displaySprite;
                firstObj.rectTransform.anchoredPosition = new Vector2(0, spawnPos);
                var translatorToUse = firstObj.GetComponent<Translator>();
                Manager.ReturnBaseNSecondaryTranslateKeys(refItem, out string baseKey, out string secondaryKey);
                translatorToUse.storeBaseKey = baseKey;
                translatorToUse.partTwoKey = secondaryKey;
                translatorToUse.ReloadKey();

                SpriteWithTranslation swt = new ()
                {
                    sprite = refItem.displaySpriteUI != null ? refItem.displaySpriteUI : refItem.displaySprite,
                    baseID = baseKey,
                    secondID = secondaryKey
                };
                requirementSpritesBelongingToThisItem.Add(swt);
            }
            else
            {
                countThisTime = 0;
                Item refItem = itemToShow;
                GameObject newReqSelect = Instantiate(recipeRequirementExtendedPrefab, sideRecipeMenu);
                newReqSelect.SetActive(true);
                Image newReqSelectImage = newReqSelect.GetComponent<Image>();
                newReqSelectImage.sprite = refItem.displaySpriteUI != null ? refItem.displaySpriteUI : refItem.displaySprite;
                newReqSelectImage.rectTransform.anchoredPosition = new Vector2(0, spawnPos);

                var translatorToUse = newReqSelect.GetComponent<Translator>();
                Manager.ReturnBaseNSecondaryTranslateKeys(refItem, out string baseKey, out string secondaryKey);
                translatorToUse.storeBaseKey = baseKey;
                translatorToUse.partTwoKey = secondaryKey;
                translatorToUse.ReloadKey();

                SpriteWithTranslation swt = new()
                {
                    sprite = refItem.displaySpriteUI != null ? refItem.displaySpriteUI : refItem.displaySprite,
                    baseID = baseKey,
                    secondID = secondaryKey
                };
                requirementSpritesBelongingToThisItem.Add(swt);

                allSpawnedRequirementExtendedObs.Add(newReqSelectImage);
            }
            for (int i = 0; i < itemRequirements.Count; i++)
            {
                var obj = itemRequirements[i];
                // Ends as the last used slot index, which is n for n additional requirements.
                countThisTime = i + 1;

                // The pool index is i + 1 because index 0 belongs to the main requirement.
                if (allSpawnedRequirementExtendedObs.Count > i + 1)
                {
                    Image foundImage = allSpawnedRequirementExtendedObs[i + 1];
                    foundImage.gameObject.SetActive(true);
                    foundImage.sprite = obj.displaySpriteUI != null ? obj.displaySpriteUI : obj.displaySprite;
                    foundImage.rectTransform.anchoredPosition = new Vector2(0, spawnPos - (reqUISizeDelta.y * (i + 1)));
                    
                    var translatorToUse = foundImage.GetComponent<Translator>();
                    Manager.ReturnBaseNSecondaryTranslateKeys(obj, out string baseKey, out string secondaryKey);
                    translatorToUse.storeBaseKey = baseKey;
                    translatorToUse.partTwoKey = secondaryKey;
                    translatorToUse.ReloadKey();
                    SpriteWithTranslation swt = new()
                    {
                        sprite = obj.displaySpriteUI != null ? obj.displaySpriteUI : obj.displaySprite,
                        baseID = baseKey,
                        secondID = secondaryKey
                    };
                    requirementSpritesBelongingToThisItem.Add(swt);
                }
                else
                {
                    GameObject newReqSelect = Instantiate(recipeRequirementExtendedPrefab, sideRecipeMenu);
                    newReqSelect.SetActive(true);
                    Image newReqSelectImage = newReqSelect.GetComponent<Image>();
                    newReqSelectImage.sprite = obj.displaySpriteUI != null ? obj.displaySpriteUI : obj.displaySprite;
                    newReqSelectImage.rectTransform.anchoredPosition = new Vector2(0, spawnPos - (reqUISizeDelta.y * (i + 1)));
                    
                    var translatorToUse = newReqSelect.GetComponent<Translator>();
                    Manager.ReturnBaseNSecondaryTranslateKeys(obj, out string baseKey, out string secondaryKey);
                    translatorToUse.storeBaseKey = baseKey;
                    translatorToUse.partTwoKey = secondaryKey;
                    translatorToUse.ReloadKey();

                    SpriteWithTranslation swt = new()
                    {
                        sprite = obj.displaySpriteUI != null ? obj.displaySpriteUI : obj.displaySprite,
                        baseID = baseKey,
                        secondID = secondaryKey
                    };
                    requirementSpritesBelongingToThisItem.Add(swt);

                    allSpawnedRequirementExtendedObs.Add(newReqSelectImage);
                }
            }

            for (int i = 0; i < allSpawnedRequirementExtendedObs.Count; i++)
            {
                Image obj = allSpawnedRequirementExtendedObs[i];
                // Hides pooled slots left over from a recipe with more requirements.
                if (i > countThisTime)
                {
                    obj.gameObject.SetActive(false);
                }
            }

            // The menu height is 6 + prefab height × slots + offset. Example: two additional items
            // at height 10 give 6 + 30 + 1.5 = 37.5.
            int totalSize = countThisTime + 1;
            // update
            Vector2 canvas = sideRecipeMenu.sizeDelta;
            sideRecipeMenu.sizeDelta = new Vector2(canvas.x, 6 + (reqUISizeDelta.y * totalSize) + heightOffset);
            sideRecipeMenu.gameObject.SetActive(true);
            sideRecipePopoutButton.gameObject.SetActive(true);
            if (requirementHoverer == null)
            {
                requirementHoverer = requirementSlot.GetComponent<ButtonHover>();
            }
            // The requirement slot now cycles through the main and additional requirements instead
            // of showing only the main sprite set above.
            swapRoutine = StartCoroutine(RequirementSpriteSwapper(requirementSlot, requirementTranslator, requirementHoverer));
            
        }
        else
        {
            // Without additional requirements, the slot keeps the static main sprite set above,
            // because the previous loop was already stopped.
            sideRecipeMenu.gameObject.SetActive(false);
            sideRecipePopoutButton.gameObject.SetActive(false);
        }
        // main input / requirement
        if (requirementTranslator != null)
        {
            Manager.ReturnBaseNSecondaryTranslateKeys(itemToShow, out string baseKey, out string secondaryKey);
            requirementTranslator.storeBaseKey = baseKey;
            requirementTranslator.partTwoKey = secondaryKey;
            requirementTranslator.ReloadKey();
        }
        // output
        if (outputTranslator != null)
        {
            Manager.ReturnBaseNSecondaryTranslateKeys(holderOfRecipe, out string baseKey, out string secondaryKey);
            outputTranslator.storeBaseKey = baseKey;
            outputTranslator.partTwoKey = secondaryKey;
            outputTranslator.ReloadKey();
        }


        // Assigned last, so nothing above sees the new recipe; CreateLockedRecipe reads this
        // field.
        recipe = localRecipe;
    }

    /// <summary>
    /// Membership set for availableRecipes, so a recipe is added once even though every pot rescans
    /// the same static list.
    /// </summary>
    public static Dictionary<StoredRecipe, bool> availableRecipesDict = new();
    /// <summary>
    /// Throttles CheckRecipes to one scan per frame across all pots; LateUpdate resets it.
    /// </summary>
    public static bool checkedRecipesThisFrame = false;
    /// <summary>
    /// Adds each recipe whose required item and all additional items are keys in the manager's
    /// unlocked dictionary. Only presence as a key is checked, and the stored bool is ignored. The
    /// method does not remove entries.
    /// </summary>
    void CheckRecipes()
    {
        ManagerNullCheck();
        if (checkedRecipesThisFrame == true && availableRecipes != null)
        {
            return;
        }
        if(availableRecipes == null)
        {
            availableRecipes = new List<StoredRecipe>();
        }
        var allUnlockedItems = manager.allUnlockedItemDict;
        foreach (StoredRecipe recipe in allItemsWithRecipesOfThisType)
        {
            var craftingRecipe = recipe.recipeRef;
            if (allUnlockedItems.TryGetValue(craftingRecipe.requiredItem, out bool found))
            {
                // we need to check if it requires sub ingredients 
                var subItemsToVerify = craftingRecipe.requiredItems_Additional;
                if(subItemsToVerify != null && subItemsToVerify.Count > 0)
                {
                    bool broke = false;
                    foreach (Item subItem in subItemsToVerify)
                    {
                        // despit having the main item that initiates the craft, we have an additional requiremnt that hasnt been unlocked
                        if(!allUnlockedItems.TryGetValue(subItem, out bool foundSubItem))
                        { 
                            broke = true; 
                            break; 
                        }
                    }
                    // additional requirement hasnt been unlocked, do not add it.
                    if(broke == true)
                    {
                        continue;
                    }
                }
                // unlocked to show
                // if we dont have it already
                if(availableRecipesDict.TryGetValue(recipe, out bool recipeFound) == false)
                {
                    availableRecipes.Add(recipe);
                    availableRecipesDict.TryAdd(recipe, true);
                }
            }
        }

        checkedRecipesThisFrame = true;
    }

    /// <summary>
    /// Steps the count and wraps it inside 1..99: 2 - 5 = -3 becomes 99, and 97 + 5 = 102 becomes
    /// 1. Both labels show the result as x followed by the number.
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
        string num = $"x{playerSetItemProductionCount}";
        produceText.SetText(num);
        produceOverlayText.SetText(num);
    }

    /// <summary>
    /// Whatever recipe is passed in, the produced and required items come from lockedRecipe; the
    /// argument only decides whether a lock must be created first. Without a lock, the method
    /// returns and leaves the items unchanged.
    /// </summary>
    void SetProduceItem(StoredRecipe pRecipe)
    {
        try
        {
            if (pRecipe == null || pRecipe.itemHoldingRecipe == null || pRecipe.recipeRef.requiredItem == null)
            {
                CreateLockedRecipe();
            }
            if (lockedRecipe != null)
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

            // On failure, the line number is read from the last frame of the exception's trace;
            // GetFileLineNumber returns 0 when no file information is available.
            System.Diagnostics.StackTrace st = new(ex, true);
            System.Diagnostics.StackFrame offendingLine = st.GetFrame(st.FrameCount - 1);
            int lineNumber = offendingLine.GetFileLineNumber();

            Debug.LogError($"Error SetProduceItem in Ferment : Error, (source:{lineNumber}) " + ex.Message);
        }

    }

    /// <summary>
    /// Toggles producing. Switching on copies the chosen count, closes the recipe grid and starts
    /// or resumes a cycle. For the pot the manager treats as selected, it then repeats the same
    /// start on each other selected cooking pot.
    /// </summary>
    public void StartProductionOfItemViaButton()
    {
        producing = !producing;
        if (producing == false)
        {
            if (wasProducing == false)
            {
                internalProduce = null;
            }
            // Switching off leaves any running cycle alone; Update and Harvest finish it.
            CheckUIStuff();

            return;
        }
        // The run length is fixed here; later plus or minus changes affect only the next start.
        amountOfItemsToProduce = playerSetItemProductionCount;
        CheckUIStuff();
        var localReference = RecipeGridSelector.instance != null ? RecipeGridSelector.instance : FindAnyObjectByType<RecipeGridSelector>();
        if (localReference != null)
        {
            localReference.DisableRecipeGrid();
        }
        // A new cycle starts unless one is already supplied or has an ingredient on the way; in
        // those cases only the effects are resumed.
        if (wasProducing == false || (wasProducing == true && (personOnTheWayToSupplyRequestedItem == false && supplied == false)))
        {
            CreateLockedRecipe();
            SetProduceItem(lockedRecipe);
            StartProduce();
        }
        else
        {
            EnableParticles();
        }
        
        var resultent = manager.buildingTypeSelected as CookingPot;
        // Only the selected pot broadcasts; the other pots are not the selected one, so their own
        // calls below do not broadcast again.
        if (resultent != null && ReferenceEquals(resultent, this))
        {
            currentlySendingInfoToOtherProduceBuildings = true;
            foreach (var obj in manager.selectProductionBuildings)
            {
                var val = obj as CookingPot;
                if (val != null && !ReferenceEquals(val, this))
                {
                    val.recievingInfoFromBuilding = true;
                    // A producing pot is switched off first, so the call at the end toggles it
                    // back on; a stopped pot is switched on by that single call.
                    if(val.producing == true)
                    {
                        val.StartProductionOfItemViaButton();
                    }
                    // Infinite mode is matched by clicking that pot's button; if the mode already
                    // matches, only its hover fade is forced to agree.
                    if(val.produceInfinite != produceInfinite)
                    {
                        val.infiniteButton.gameObject.SetActive(produceInfinite);
                        val.infiniteButton.onClick.Invoke();
                    }
                    else
                    {
                        if(val.infiniteHover == null)
                        {
                            val.infiniteHover = val.infiniteButton.GetComponent<ButtonHover>();
                        }
                        if(val.infiniteHover.fadeToggled != produceInfinite)
                        {
                            val.infiniteHover.ignoreFadeIgnore = true;
                            val.infiniteHover.ToggleFadeForce();
                            val.infiniteHover.ignoreFadeIgnore = false;
                        }
                    }
                    // Copying the index and count, then calling SwapRecipe(0), makes the other pot
                    // show and lock the same recipe.
                    val.currentlySelectedRecipe = currentlySelectedRecipe;
                    val.playerSetItemProductionCount = playerSetItemProductionCount;
                    val.SwapRecipe(0);
                    val.StartProductionOfItemViaButton();
                    val.recievingInfoFromBuilding = false;
                }
            }
            currentlySendingInfoToOtherProduceBuildings = false;
        }
        // Pots receiving the broadcast do not toggle their own menu.
        if (recievingInfoFromBuilding == false)
        {
            EnableUI();
        }
    }

    /// <summary>
    /// Snapshots the recipe into a new lockedRecipe when there is no lock or the lock's produced
    /// item differs from the one shown; otherwise the old lock and currentlyLockedRecipe are kept.
    /// </summary>
    private void CreateLockedRecipe()
    {
        if(lockedRecipe == null || (lockedRecipe != null && (lockedRecipe.itemHoldingRecipe == null || lockedRecipe.itemHoldingRecipe != recipe.itemHoldingRecipe)))
        {
            lockedRecipe = new()
            {
                itemHoldingRecipe = recipe.itemHoldingRecipe,
                recipeRef = recipe.recipeRef,
            };
            currentlyLockedRecipe = currentlySelectedRecipe;
        }
    }

    /// <summary>
    /// Rebuilds a cycle for a restored pot from its loaded flags and recipe fields, falling back
    /// step by step when a field is missing. It then either requests the ingredients again or, if
    /// the pot was already supplied, resumes the cooking effects.
    /// </summary>
    private void StartProductionOfItemAtStart()
    {
        try
        {
            // Brings the infinite button's hover fade in line with the loaded produceInfinite; a
            // failure here is only logged.
            if(infiniteHover == null)
            {
                infiniteHover = infiniteButton.GetComponent<ButtonHover>();
            }
            if(infiniteHover.fadeToggled != produceInfinite)
            {
                infiniteHover.ignoreFadeIgnore = true;
                infiniteHover.ToggleFadeForce();
                infiniteHover.ignoreFadeIgnore = false;
            }
        }
        catch
        {
            Debug.Log("Error forcing hover of infinite button.");
        }

        if (producing == false && wasProducing == false && supplied == false)
        {
           return;
        }
        
        // get whatever was the last recorded item we were producing
        if (internalProduce == null && internalProduce == null)
        {
            // Picks the first non-null item among producedItemRef, the locked recipe's item and
            // the shown recipe's item.
            internalProduce = producedItemRef != null ? producedItemRef : 
                              (lockedRecipe != null && lockedRecipe.itemHoldingRecipe != null) ? lockedRecipe.itemHoldingRecipe : 
                              (recipe != null && recipe.itemHoldingRecipe != null) ? recipe.itemHoldingRecipe : null;
        }

        // if last recorded item is null, fall back to last accessed recipe (most recently selected one)
        if (recipe == null || recipe.itemHoldingRecipe == null)
        {
            // A value of -1 means no selection was stored, so 0 picks the first available recipe.
            if(currentlySelectedRecipe == -1)
            {
                currentlySelectedRecipe = 0;
            }
            recipe = availableRecipes[currentlySelectedRecipe];
        }

        // this for if we havent locked it in, meaning starting production w/o hitting production start UI button - OR loading game with it producing
        if (lockedRecipe == null || lockedRecipe.itemHoldingRecipe == null)
        {
            // fallback to what we last selected
            lockedRecipe = currentlyLockedRecipe != -1 ? 
                            availableRecipes[currentlyLockedRecipe] : 
                            new StoredRecipe() { itemHoldingRecipe = internalProduce, recipeRef = lockedRecipe?.recipeRef, };
        }

        // if the locked recipe is null still somehow then we can just free return nothing can be done, 
        // cooking pot is corrupted or something went wrong, whatever give up
        if(internalProduce == null)
        {
            wasProducing = false;
            supplied = false;
            producing = false;

            CheckUIStuff();
            return;
        }

        SetProduceItem(lockedRecipe);

        iconOfItemToProduce = lockedRecipe.itemHoldingRecipe.displaySpriteUI != null ? lockedRecipe.itemHoldingRecipe.displaySpriteUI : lockedRecipe.itemHoldingRecipe.displaySprite;
        popupIcon.sprite = iconOfItemToProduce;
        // A cycle that was running but not yet supplied requests its ingredients again; a supplied
        // one only restarts particles, light and animation while Update continues the timer.
        if (wasProducing == false || ((producing == true || wasProducing == true) && supplied == false))
        {
            StartProduce();
        } 
        else
        {
            EnableParticles();
        }
    }

    /// <summary>
    /// Registers ingredient requests with the manager and fills allRequiredNonSuppliedItems and
    /// waitingItems in the same order. It then shows the waiting sprites on the hover panel and
    /// marks a cycle as underway.
    /// </summary>
    void StartProduce()
    {
        // After a load, the saved list of still-missing items is requested instead of the full
        // recipe.
        if(allPassedInRequiredItemsFromSave != null && allPassedInRequiredItemsFromSave.Count > 0)
        {
            waitingItems.Clear();

            var count = allPassedInRequiredItemsFromSave.Count;
            for (int i = 0; i < count; i++)
            {
                Item refItem = allPassedInRequiredItemsFromSave[i];
                manager.RequestItemAtBuilding(refItem, myRef, out Manager.RequestedItem lRequest);
                allRequiredNonSuppliedItems.Add(refItem);
                waitingItems.Add(refItem.displaySpriteUI != null ? refItem.displaySpriteUI : refItem.displaySprite);
            }
            allPassedInRequiredItemsFromSave.Clear();
        }
        else
        {
            if(allRequiredNonSuppliedItems != null)
            {
                allRequiredNonSuppliedItems.Clear();
                // remove all from pack
                bool removedSomething = true;
                // Removes this building's old requests one per pass; the foreach restarts after
                // each removal because changing a List while enumerating it throws.
                while (removedSomething == true)
                {
                    var allRequests = manager.itemsRequested;
                    removedSomething = false;
                    foreach (var i in allRequests)
                    {
                        if (i != null && i.buildingWhoRequested == myRef)
                        {
                            manager.itemsRequested.Remove(i);
                            removedSomething = true;
                            break;
                        }
                    }
                }
            }

            waitingItems.Clear();
            manager.RequestItemAtBuilding(requiredItemRef, myRef, out Manager.RequestedItem lRequest);
            allRequiredNonSuppliedItems.Add(requiredItemRef);
            waitingItems.Add(requiredItemRef.displaySpriteUI != null ? requiredItemRef.displaySpriteUI : requiredItemRef.displaySprite);
            // Additional ingredients are read from the recipe at currentlySelectedRecipe in
            // availableRecipes.
            var itemRefRequirementList = availableRecipes[currentlySelectedRecipe].recipeRef.requiredItems_Additional;
            if (itemRefRequirementList.Count > 0)
            {
                foreach (Item refItem in itemRefRequirementList)
                {
                    manager.RequestItemAtBuilding(refItem, myRef, out Manager.RequestedItem RequestItem);
                    allRequiredNonSuppliedItems.Add(refItem);
                    waitingItems.Add(refItem.displaySpriteUI != null ? refItem.displaySpriteUI : refItem.displaySprite);
                }
            }
        }

        if (hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }

        if (waitRoutine != null) { StopCoroutine(waitRoutine); waitRoutine = null; }
        // The waiting loop writes to requirementImage2; the loop started on supply uses
        // requirementImage.
        if(waitingItems != null && waitingItems.Count >= 1)
        {
            waitRoutine = StartCoroutine(WaitingSpriteSwapper(hoverProducingTracker.requirementImage2));
        } 


        // Set last, after the requests exist, so Update starts watching this cycle.
        wasProducing = true;
    }

    /// <summary>
    /// Handles a delivery: each owed item is ticked off once, and anything not owed is dropped
    /// below the pot as a carriable item. When nothing is owed any more, the pot becomes supplied
    /// and cooking starts.
    /// </summary>
    public void AddedTheItemToTheBuilding(List<LittleGuy.ItemHeld> itemList)
    {
        bool foundAdditional = false;
        int countOfItems = itemList.Count;
        for (int i = 0; i < countOfItems; i++)
        {
            Item itemFromThereItemHired = itemList[i].item;
            var elligibleItem = allRequiredNonSuppliedItems.Contains(itemFromThereItemHired);
            if (elligibleItem == false)
            {
                manager.SpawnItem(tTransform.position - new Vector3(0, 0.5f, 0), null, itemFromThereItemHired).tag = Manager.tag_Carry;
                foundAdditional = true;
            }
            else
            {
                // The last waiting sprite is kept so the hover panel still has one to show, and
                // removal uses the same index because the two lists are aligned. Example: with
                // owed [A, B] and sprites [a, b], delivering B removes index 1 and leaves [A] and
                // [a].
                if (waitingItems.Count > 1)
                {
                    int index = allRequiredNonSuppliedItems.IndexOf(itemFromThereItemHired);
                    if (index != -1)
                    {
                        waitingItems.RemoveAt(index);
                    }
                }
                // Removes a single occurrence, so two owed copies of one item need two deliveries.
                allRequiredNonSuppliedItems.Remove(itemFromThereItemHired);
            }
        }

        // One delivery with any unrequested item stops here while requested items are still
        // missing, so the pot does not start cooking on that delivery.
        if (foundAdditional == true && allRequiredNonSuppliedItems.Count > 0)
        {
            return;
        }

        request = new Manager.RequestedItem();
        if (allRequiredNonSuppliedItems.Count <= 0)
        {
            supplied = true;

            if(waitRoutine != null)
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
            // The hover requirement image cycles only when the recipe has additional ingredients.
            var itemRefRequirementList = availableRecipes[currentlySelectedRecipe].recipeRef.requiredItems_Additional;
            if (itemRefRequirementList != null && itemRefRequirementList.Count > 0)
            {
                midProduceRoutine = StartCoroutine(RequirementSpriteSwapper(hoverProducingTracker.requirementImage));
            }

            SetProduceItem(lockedRecipe);
            myRef.StartProduction();
            // The cooking time comes from the recipe field, which is the recipe currently shown.
            juiceTime = recipe.recipeRef.productionTime;
            // Example: a run of 3 becomes 2 here, so the overlay counts down on each supply rather
            // than on each harvest.
            if(produceInfinite == false)
            {
                amountOfItemsToProduce--;
            }
            produceOverlayText.SetText($"x{amountOfItemsToProduce}");
            hoverProducingTracker.SetType(false);
            EnableParticles();
            internalProduce = producedItemRef;
            personOnTheWayToSupplyRequestedItem = false;
        }
    }

    /// <summary>
    /// Starts every effect of an active cycle: the particles (if enabled in settings), the
    /// animator's Producing flag and the light.
    /// </summary>
    void EnableParticles()
    {
        StartAllParticles();
        anim.SetBool("Producing", true);
        if (lightWhileProducing.gameObject.activeSelf == false)
        {
            lightWhileProducing.gameObject.SetActive(true);
        }
        lightWhileProducing.enabled = true;
    }

    [ReadOnly] public bool hovered;

    /// <summary>
    /// Records the hover state before refreshing, because InternalHoverUI reads hovered.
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
    /// Chooses the panel type from the cycle state and fills the panel from the produced and
    /// required items. When enabling, it returns early and leaves hoverUI as it was if the pot is
    /// idle, not hovered, filled, or has its menu open. Disabling always clears and hides the
    /// panel.
    /// </summary>
    void InternalHoverUI(bool enable)
    {
        // safety, random cases this reference can be null
        if (hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }
        if (enable == true)
        {
            if (producing == false && wasProducing == false && supplied == false && Filled == false)
            {
                return;
            }
            // A pot waiting for ingredients passes true as the type; a supplied or filled pot
            // passes false.
            if ((producing == true || wasProducing == true) && supplied == false && Filled == false)
            {
                hoverProducingTracker.SetType(true);
                if ((hovered == true && (recipeSelectUI.activeSelf == false && filled == false)) == false)
                {
                    return;
                }
            }
            else
            {
                hoverProducingTracker.SetType(false);
                if ((hovered == true && (recipeSelectUI.activeSelf == false && filled == false)) == false)
                {
                    return;
                }
            }

            Sprite requirementSprite = requiredItemRef?.displaySpriteUI != null ? requiredItemRef?.displaySpriteUI : requiredItemRef?.displaySprite;
            hoverProducingTracker.producedImage.sprite = producedItemRef?.displaySpriteUI != null ? producedItemRef?.displaySpriteUI : producedItemRef?.displaySprite;
            hoverProducingTracker.requirementImage.sprite = requirementSprite;
            hoverProducingTracker.requirementImage2.sprite = requirementSprite;

            // Timer and juiceTime give the tracker the cooking progress, for example 3 of 12
            // seconds.
            hoverProducingTracker.Production(true, amountOfItemsToProduce, timer, juiceTime, this, produceInfinite);
            
        }
        else
        {
            hoverProducingTracker.Production(false, 0, 0f, 0f, null);
        }
        hoverUI.SetActive(enable);
        hoverProducingTracker.StartProductionRoutine(enable);
    }

    /// <summary>
    /// The UI follows the producing toggle, not whether a cycle is running.
    /// </summary>
    private void CheckUIStuff()
    {
        ForceUIStuff(producing);
    }

    /// <summary>
    /// Sets the whole menu to a producing or stopped look; the count buttons and the editable label
    /// show only when the pot is neither producing nor infinite.
    /// </summary>
    private void ForceUIStuff(bool value)
    {
        processingRotation.SetActive(value);
        arrowUI.color = value == true ? arrowColorDark : arrowColorNorm;
        produceText.color = value == true ? arrowColorDark : arrowColorNorm;
        bool finalStateToggle = !produceInfinite && !value;
        produceText.SetText($"x{playerSetItemProductionCount}");
        produceText.gameObject.SetActive(finalStateToggle);
        // While producing, the overlay shows the cycles left; otherwise it shows the chosen count.
        produceOverlayText.SetText($"x{(value == true ? amountOfItemsToProduce : playerSetItemProductionCount)}");
        produceOverlayText.gameObject.SetActive(produceInfinite == true ? false : value);
        plusButton.gameObject.SetActive(finalStateToggle);
        minusButton.gameObject.SetActive(finalStateToggle);
        plus5Button.gameObject.SetActive(finalStateToggle);
        minus5Button.gameObject.SetActive(finalStateToggle);

        // This works out to hidden only when the run is not infinite and the pot is producing;
        // wasProducing does not change the result, because the first test already covers the
        // not-producing case.
        infiniteButton.gameObject.SetActive((!produceInfinite && !producing) ? true : (!produceInfinite && (producing || wasProducing) ? false : true));
        var offsetMin = producesAmountBackground.offsetMin;
        var offsetMax = producesAmountBackground.offsetMax;
        // The background spans nearly the full width while the buttons show, and is inset by 20 on
        // each side when they are hidden.
        offsetMin.x = finalStateToggle ? 1.7f : 20f;
        offsetMax.x = finalStateToggle ? -1.7f : -20f;
        producesAmountBackground.offsetMin = offsetMin;
        producesAmountBackground.offsetMax = offsetMax;
        nextButtonComp.interactable = !value;
        prevButtonComp.interactable = !value;
        recipeOpenButton.interactable = !value;
        // Uses index 1 of the manager's checkbox sprites while producing, and index 0 otherwise.
        lockInButton.sprite = manager.focusButtonCheckBoxes[value == true ? 1 : 0];
    }


    // HARVEST

    public void Harvest()
    {
        // Spawns the product, clears the filled state, then either ends the run or locks the
        // recipe and requests the next cycle.
        bool haveNull = internalProduce == null;
        // Uses internalProduce when it is set, and producedItemRef otherwise.
        Item finalItem = haveNull == false || internalProduce == producedItemRef ? internalProduce : producedItemRef;
        if (haveNull)
        {
            Debug.LogError("Internal Item to produce was Null in Cooking Pot, falling back to whatever the selected one is.");
        }
        
        // The cooking stat goes up by one on each call.
        Journal.UpAchievementStat(AchievementStat.cooking, 1, false);
        
        // spawn
        if (finalItem != null)
        {  
            manager.SpawnItemWithBounce(0f, tTransform.position - new Vector3(0, 0.35f, 0), Random.Range(0.15f, 0.25f), null, finalItem);
        }

        filled = false;
        internalProduce = null;
        supplied = false;

        // should finish production cycle, go next cycle if enabled or not
        if ((amountOfItemsToProduce <= 0 && !produceInfinite) || !producing)
        {
            wasProducing = false;  
        }
        else
        {
            CreateLockedRecipe();
            // The next cycle starts only if the lock names a required item; otherwise the run
            // ends.
            bool hitCheck = lockedRecipe != null && lockedRecipe.recipeRef != null && lockedRecipe.recipeRef.requiredItem != null;
            if(hitCheck)
            {
                SetProduceItem(lockedRecipe);
            }
            if (hitCheck)
            {
                StartProduce();
            }
            else
            {
                wasProducing = false;
            }
        }
        // Steam goes off right away instead of waiting for the 8 seconds scheduled when the pot
        // filled.
        TurnOffSteam();
        // Filled is now false, so CheckFilled hides the popup and marks the pot as not
        // harvestable.
        CheckFilled(); 
    }

    /// <summary>
    /// Toggles this pot's recipe menu with the matching sound and informs the manager. Closing the
    /// selected pot's menu also clears the multi-selection, and opening a menu closes the menus and
    /// hover panels of other production buildings.
    /// </summary>
    public void EnableUI()
    {
        // Shows a splash in the product colour while the building reports that it is cooking.
        if (producing == true || filled == true)
        {
            if (myRef.isProducing == true)
            {
                Color usableColor = internalProduce.usableColor;
                KegSplatter(tTransform.position, usableColor);
            }
        }

        var audioManager = AudioManager.instance; 
        // The sound is chosen from the menu state before the toggle.
        if (recipeSelectUI.activeSelf == false)
        {
            
            audioManager.PlayAudio_SoundEffect(audioManager.cookingpot_open, 1.2f, "cookingpot_open", gameObject);
        }
        else
        {
            audioManager.PlayAudio_SoundEffect(audioManager.cookingpot_close, 1.2f, "cookingpot_close", gameObject);
        }
        
        // enable / disable the buttons for the player
        recipeSelectUI.SetActive(!recipeSelectUI.activeSelf);
        manager.ProductionBuildingMenuOpen(this, recipeSelectUI.activeSelf);
        bool wasActive = recipeSelectUI.activeSelf;
        if (wasActive == false && ReferenceEquals(manager.buildingTypeSelected, this))
        {
            multiSelectTabHolder.SetActive(false);
            manager.ClearSelectedProductionBuildings();
        }
        // The hover panel returns once the menu is closed and the pointer is still on the pot.
        InternalHoverUI(!recipeSelectUI.activeSelf && hovered == true);

        if(recipeGrid == null)
        {
            var fallback = RecipeGridSelector.instance;
            recipeGrid = fallback != null ? fallback : FindAnyObjectByType<RecipeGridSelector>();
        }
        if (recipeGrid != null)
        {
            recipeGrid.DisableRecipeGrid();
        }

        // no barrels or other building types at once
        if (recipeSelectUI.activeSelf == true)
        {
            DisableAllOtherSameUIs();
        }
    }
    /// <summary>
    /// Closes other pots' menus and hover panels; a pot that is mid-broadcast keeps the manager's
    /// selection intact.
    /// </summary>
    void DisableAllOtherSameUIs()
    {
        var listAll = manager.allCookingpots;
        if(listAll != null && listAll.Count > 0)
        {
            foreach (var obj in listAll)
            {
                if (ReferenceEquals(obj, this))
                {
                    continue;
                }
                if (obj.hovered == true)
                {
                    obj.DisableThisHoverUI();
                }
                var recSelect = obj.recipeSelectUI;
                if (recSelect.activeSelf == true)
                {
                    recSelect.SetActive(false);
                    if (obj.currentlySendingInfoToOtherProduceBuildings == false)
                    {
                        if (ReferenceEquals(manager.buildingTypeSelected, obj))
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
    /// Repeats the same closing of hover panels and menus for the five other building lists the
    /// manager holds.
    /// </summary>
    void DisableOtherConflictingUIs()
    {
        var listJuiceB = manager.allJuicebarrels;
        if(listJuiceB != null && listJuiceB.Count > 0)
        {
            foreach (var obj in listJuiceB)
            {
                if (ReferenceEquals(obj, this))
                {
                    continue;
                }
                if (obj.hovered == true)
                {
                    obj.DisableThisHoverUI();
                }
                var recSelect = obj.recipeSelectUI;
                if (recSelect.activeSelf == true)
                {
                    recSelect.SetActive(false);
                }
            }
        }
        var listOven = manager.allOvens;
        if (listOven != null && listOven.Count > 0)
        {
            foreach (var obj in listOven)
            {
                if (ReferenceEquals(obj, this))
                {
                    continue;
                }
                if (obj.hovered == true)
                {
                    obj.DisableThisHoverUI();
                }
                var recSelect = obj.recipeSelectUI;
                if (recSelect.activeSelf == true)
                {
                    recSelect.SetActive(false);
                }
            }
        }
        var windList = manager.allWindmills;
        if (windList != null && windList.Count > 0)
        {
            foreach (var obj in windList)
            {
                if (ReferenceEquals(obj, this))
                {
                    continue;
                }
                if (obj.hovered == true)
                {
                    obj.DisableThisHoverUI();
                }
                var recSelect = obj.recipeSelectUI;
                if (recSelect.activeSelf == true)
                {
                    recSelect.SetActive(false);
                }
            }
        }

        var fermentRock = manager.allFermentationRocks;
        if (fermentRock != null && fermentRock.Count > 0)
        {
            foreach (var obj in fermentRock)
            {
                if (ReferenceEquals(obj, this))
                {
                    continue;
                }
                if (obj.hovered == true)
                {
                    obj.DisableThisHoverUI();
                }
                var recSelect = obj.recipeSelectUI;
                if (recSelect.activeSelf == true)
                {
                    recSelect.SetActive(false);
                }
            }
        }
        var updList = manager.allUsefulBarrels;
        if (updList != null && updList.Count > 0)
        {
            foreach (var obj in updList)
            {
                if (ReferenceEquals(obj, this))
                {
                    continue;
                }
                if (obj.hovered == true)
                {
                    obj.DisableThisHoverUI();
                }
                var recSelect = obj.recipeSelectUI;
                if (recSelect.activeSelf == true)
                {
                    recSelect.SetActive(false);
                }
            }
        }
    }

    
    /// <summary>
    /// Acts only when filled changes. On fill, it shows the popup, hides the hover panel and stops
    /// the effects, and it switches producing off if the run is used up and not infinite. On empty,
    /// it hides the popup and brings the hover panel back if a run is active. In both cases the
    /// harvest registry is updated.
    /// </summary>
    void CheckFilled()
    {
        if (currentFill != filled)
        {
            currentFill = filled;

            if (filled == true)
            {
                popupMain.SetActive(true);
                InternalHoverUI(false);
                StopAllParticles();
                anim.SetBool("Producing", false);

                // Example: a run of 1 dropped to 0 on supply, so this fill ends production.
                if (amountOfItemsToProduce <= 0)
                {
                    if (!produceInfinite)
                    {
                        ForceUIStuff(false);
                        producing = false;
                    }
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
    /// Particles are skipped when they are disabled in settings; steam is resumed together with
    /// them.
    /// </summary>
    void StartAllParticles()
    {
        if(SettingsHolder.Particles == false)
        {
            return;
        }
        foreach (var particle in particles)
        {
            if (particle != null)
            {
                ResumeEmission(particle);
            }
        }
        ResumeEmission(steamParticle);
    }

    /// <summary>
    /// Existing particles are left to fade, and TurnOffSteam stops the steam 8 seconds later.
    /// </summary>
    void StopAllParticles()
    {
        if(lightWhileProducing.gameObject.activeSelf == false)
        {
            lightWhileProducing.gameObject.SetActive(false);
        }
        lightWhileProducing.enabled = false;

        foreach (var particle in particles)
        {
            if (particle != null)
            {
                StopEmittingOnly(particle);
            }
        }
        Invoke(nameof(TurnOffSteam), 8);
    }

    void TurnOffSteam()
    {
        StopEmittingOnly(steamParticle);
    }

    void StopEmittingOnly(ParticleSystem ps)
    {
        if (ps != null)
        {
            // StopEmitting lets live particles finish instead of clearing them; passing true
            // includes child systems.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    /// <summary>
    /// Cancels a pending TurnOffSteam, so steam scheduled to stop after the last fill keeps running
    /// in a new cycle.
    /// </summary>
    public void ResumeEmission(ParticleSystem ps)
    {
        if (IsInvoking(nameof(TurnOffSteam)))
        {
            CancelInvoke(nameof(TurnOffSteam));
        }

        if (ps.gameObject.activeSelf == false)
        {
            ps.gameObject.SetActive(true);
        }
        ps.Play();
    }

    /// <summary>
    /// Registers this pot once in the manager's harvestable list and dictionary, keyed by its
    /// GameObject; later calls only set availableForHarvest from filled.
    /// </summary>
    public void CheckHarvestableObject()
    {
        ManagerNullCheck();
        var gameObject = this.gameObject;
        if(manager.findHarvestableObject == null)
        {
            manager.findHarvestableObject = new();
        }
        if(manager.brain_HarvestableObjects == null)
        {
            manager.brain_HarvestableObjects = new();
        }
        bool found = manager.findHarvestableObject.TryGetValue(gameObject, out Manager.HarvestableObject cOpy);
        if (found == true)
        {
            cOpy.availableForHarvest = filled;
            return;
        }
        Manager.HarvestableObject obj = new()
        {
            scriptToAccess = this,
            objectRef = gameObject,
            transformRef = tTransform,
            availableForHarvest = filled,
            currentlyTargeted = false
        };
        manager.brain_HarvestableObjects.Add(obj);
        // The dictionary gets the entry that was just appended to the list.
        manager.findHarvestableObject.Add(gameObject, manager.brain_HarvestableObjects[manager.brain_HarvestableObjects.Count - 1]);
    }

    /// <summary>
    /// Replaces the manager's selection with all pots of this type and shows the count.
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
        // The pot's position is converted to a farm tilemap cell for the connected-building
        // search.
        manager.SelectConnectedProductionBuildings((Vector2Int)manager.farmTilemap.WorldToCell(pos), this);
        multiSelectedBuildingAmountText.SetText(manager.selectProductionBuildings.Count.ToString());
    }

    /// <summary>
    /// EnableUI toggles, so this closes the menu when it is open, then interacts with the building
    /// reference.
    /// </summary>
    public void ForceCloseUI()
    {
        EnableUI();
        myRef.Interact();
    }
}
