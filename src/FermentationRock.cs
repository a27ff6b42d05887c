/*
 * Runs a fermentation building that takes a recipe, has the manager deliver its ingredients, times
 * production once all have arrived, and yields the product when harvested. Recipes whose crafting
 * building matches this building's data are gathered into static lists shared by every instance.
 * CheckRecipes filters those lists against the manager's unlocked items; a static flag makes later
 * calls skip the work until a LateUpdate clears it. Starting locks the shown recipe, StartProduce
 * files requests, AddedTheItemToTheBuilding ticks deliveries off, Update sets Filled when the
 * timer reaches juiceTime, and Harvest spawns the item and restarts while the count allows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using MessagePack;
using TMPro;

public class FermentationRock : MonoBehaviour
{
    /// <summary>
    /// True while this building pushes its settings to the other buildings in the multi-selection.
    /// DisableAllOtherSameUIs checks it so that closing menus during that push does not clear the
    /// selection.
    /// </summary>
    [ReadOnlyAttribute] public bool currentlySendingInfoToOtherProduceBuildings;
    /// <summary>
    /// True while another building is pushing its settings into this one. It lets ProduceInfinitely
    /// toggle even while producing, and stops StartProductionOfItemViaButton from toggling this
    /// building's menu.
    /// </summary>
    [ReadOnlyAttribute] public bool recievingInfoFromBuilding;
    [ReadOnlyAttribute] public bool produceInfinite;
    /// <summary>
    /// The player's on/off switch. wasProducing marks that a cycle has been started and its item
    /// requests filed, and it stays set after producing is switched off until Harvest ends the run.
    /// </summary>
    [ReadOnlyAttribute] public bool producing;
    [ReadOnlyAttribute] public bool wasProducing;
    /// <summary>
    /// Set once every requested ingredient has arrived and cleared on harvest. Update only advances
    /// the timer while this is set and Filled is not.
    /// </summary>
    [ReadOnlyAttribute] public bool supplied;
    [ReadOnlyAttribute] public bool personOnTheWayToSupplyRequestedItem;
    /// <summary>
    /// Holds the last value of filled that CheckFilled acted on, so the popup and harvest
    /// registration change only when filled actually changes.
    /// </summary>
    private bool currentFill;
    [ReadOnlyAttribute, SerializeField] private bool filled;
    public bool Filled { get { return filled; } set { filled = value; } }
    public float remainingTimeOnProduction { get { return currentProductionTimer; } set { currentProductionTimer = value; } }
    /// <summary>
    /// Returns true only when the manager had to be looked up, preferring the static instance over
    /// a scene search.
    /// </summary>
    private bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        return false;
    }

    [Space(20)]
    public GameObject recipeSelectUI;
    public Image requirementSlot;
    public Image outputSlot;
    public ButtonHover requirementHoverer;
    public Translator requirementTranslator;
    public Translator outputTranslator;
    /// <summary>
    /// Pool of side-menu rows reused across recipe selections. Rows beyond the ones a recipe needs
    /// are hidden, never destroyed.
    /// </summary>
    private List<Image> allSpawnedRequirementExtendedObs = new List<Image>(10);
    /// <summary>
    /// Entries that RequirementSpriteSwapper cycles through: the main required item first, then
    /// each additional item in recipe order.
    /// </summary>
    private List<SpriteWithTranslation> requirementSpritesBelongingToThisItem = new List<SpriteWithTranslation>(10);
    /// <summary>
    /// Filled in the same order as waitingItems, so index i in one list matches index i in the
    /// other. AddedTheItemToTheBuilding relies on this to drop the matching sprite.
    /// </summary>
    [ReadOnlyAttribute] public List<Item> allRequiredNonSuppliedItems = new List<Item>();
    /// <summary>
    /// Items still owed when a save was loaded. StartProduce re-requests exactly these instead of
    /// the recipe's list, then empties this list.
    /// </summary>
    [ReadOnlyAttribute] public List<Item> allPassedInRequiredItemsFromSave = new List<Item>();
    private List<Sprite> waitingItems = new List<Sprite>();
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
    public GameObject processingRotation;
    public Image arrowUI;
    public Color arrowColorNorm;
    public Color arrowColorDark;
    public TMP_Text produceText;
    public TMP_Text produceOverlayText;
    public GameObject multiSelectTabHolder;
    public TMP_Text multiSelectedBuildingAmountText;

    /// <summary>
    /// Pairs a sprite with the two translation keys that are loaded into a Translator whenever that
    /// sprite is shown.
    /// </summary>
    public class SpriteWithTranslation
    {
        public Sprite sprite;
        public string baseID;
        public string secondID;
    }

    /// <summary>
    /// Seconds accumulated toward juiceTime, which AddedTheItemToTheBuilding sets from the recipe's
    /// productionTime once the building is supplied.
    /// </summary>
    public float timer;
    [ReadOnlyAttribute] public float juiceTime;
    public BuildingRef myRef;
    private float currentProductionTimer;
    /// <summary>
    /// While this request carries an itemRef, Update does nothing at all.
    /// </summary>
    [ReadOnlyAttribute] public Manager.RequestedItem request;
    private Manager manager;
    /// <summary>
    /// Remaining count for the current run. It is copied from playerSetItemProductionCount when the
    /// player starts production and lowered by one on each full delivery unless production is
    /// infinite.
    /// </summary>
    public int amountOfItemsToProduce = 1;
    public int playerSetItemProductionCount = 1;

    /// <summary>
    /// Static, so every FermentationRock shares one candidate list and one filtered list, and an
    /// index into availableRecipes means the same recipe on every instance.
    /// </summary>
    public static List<StoredRecipe> allItemsWithRecipesOfThisType;
    public static List<StoredRecipe> availableRecipes;
    /// <summary>
    /// Index into availableRecipes of the recipe shown in the menu. currentlyLockedRecipe records
    /// the index at the moment the recipe was locked, and -1 there makes
    /// StartProductionOfItemAtStart build a locked recipe from internalProduce.
    /// </summary>
    [ReadOnlyAttribute] public int currentlySelectedRecipe;
    [ReadOnlyAttribute] public int currentlyLockedRecipe;
    [ReadOnlyAttribute] public string storedRecipeID;

    [ReadOnlyAttribute, SerializeField] private Sprite iconOfItemToProduce;
    [ReadOnlyAttribute] public Item internalProduce;
    [ReadOnlyAttribute] public Item producedItemRef;
    [ReadOnlyAttribute] public Item requiredItemRef;
    /// <summary>
    /// lockedRecipe is a snapshot taken when production starts, so browsing recipes mid-run does
    /// not change what is being made. recipe is whatever SelectRecipe last displayed.
    /// </summary>
    [ReadOnlyAttribute] public StoredRecipe lockedRecipe;
    [ReadOnlyAttribute] public StoredRecipe recipe;
    [SerializeField] private GameObject popupMain;
    [SerializeField] private Image popupIcon;
    [SerializeField] private RectTransform sideRecipeMenu;
    [SerializeField] private RectTransform sideRecipePopoutButton;
    [SerializeField] private GameObject recipeRequirementExtendedPrefab;
    public Transform antiScaleTransform;
    private float particleTimer;
    private float targetParticleTime;
    private bool started;
    public GameObject hoverUI;
    public CurrentlyProducing hoverProducingTracker;
    public Button infiniteButton;
    public ButtonHover infiniteHover;
    /// <summary>
    /// Set around a load so that ProduceInfinitely can toggle even while producing; ExternalStart
    /// clears it.
    /// </summary>
    [HideInInspector] public bool externStart;
    public Transform tTransform;
    public Item vinegar;
    /// <summary>
    /// Marks recipes already added to availableRecipes, so repeated checks append each recipe once.
    /// </summary>
    public static Dictionary<StoredRecipe, bool> availableRecipesDict = new Dictionary<StoredRecipe, bool>();
    /// <summary>
    /// Once set, later CheckRecipes calls skip their work until a LateUpdate on any instance clears
    /// the flag.
    /// </summary>
    public static bool checkedRecipesThisFrame = false;
    public bool needsCheckRecipeOnGrid;
    /// <summary>
    /// swapRoutine cycles the menu's requirement slot, midProduceRoutine cycles the hover
    /// requirement image during production, and waitRoutine cycles the sprites of items still
    /// awaited.
    /// </summary>
    private Coroutine swapRoutine;
    private Coroutine midProduceRoutine;
    private Coroutine waitRoutine;
    private void Awake()
    {
        // Caches the transform that Update, LateUpdate and the particle and spawn calls read.
        tTransform = transform;
        if (hoverProducingTracker == null) { hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>(); }
    }
    private void Start()
    {
        // The manager is resolved before the started guard, so it is set even when ExternalStart
        // has already run BaseStart.
        ManagerNullCheck();
        if (started) return;
        BaseStart();

        // Passing zero leaves the count unchanged but wraps it into 1 to 99 and writes it to both
        // amount texts.
        changeProduceAmount();
        CheckUIStuff(); 
        CheckFilled();
    }
    /// <summary>
    /// Startup path for a building restored with saved state. Unlike Start, it also resumes
    /// production. myRef.isProducing ends up true only when the building is supplied, not yet
    /// filled, and has an active cycle.
    /// </summary>
    public void ExternalStart()
    {
        BaseStart();
        CheckUIStuff();
        CheckFilled();
        StartProductionOfItemAtStart();
        myRef.isProducing = (supplied && !Filled) && (producing || wasProducing);
        externStart = false;
    }

    [ReadOnlyAttribute] public bool hovered =false;
    private RecipeGridSelector recipeGrid;
    /// <summary>
    /// Resolves the recipe grid lazily, refreshes the available recipes, then opens the grid for
    /// this building's data at its position with the current recipe's item highlighted.
    /// </summary>
    public void OpenUpRecipeSelectGrid()
    {
        if (recipeGrid == null)
        {
            RecipeGridSelector recipeChecker = RecipeGridSelector.instance;
            recipeGrid = recipeChecker != null ? recipeChecker : FindAnyObjectByType<RecipeGridSelector>();
        }
        CheckRecipes();
        recipeGrid.EnableRecipeGrid(this, myRef.dataRef, tTransform.position);
        recipeGrid.HighlightExternalSelectedRecipe(this, recipe.itemHoldingRecipe);
    }

    /// <summary>
    /// The candidate list is built only by the first instance to find it empty and is then reused
    /// by every instance. For each loaded item, List.Find keeps only the first recipe whose
    /// buildingUsedToCraft equals this building's data.
    /// </summary>
    public void CheckAllRecipes()
    {
        if (allItemsWithRecipesOfThisType == null || allItemsWithRecipesOfThisType.Count <= 0)
        {
            //get any item with a recipe that uses this building and store them here - do this here because resources will have loaded in by now
            BuildingData currentBuilding = myRef.dataRef;
            allItemsWithRecipesOfThisType = new List<StoredRecipe>();
            foreach (Item itm in SaveManager.allLoadedItemsFromResources)
            {
                List<Item.CraftingRecipe> recipes = itm.recipes;
                if (recipes != null && recipes.Count > 0)
                {
                    Item.CraftingRecipe rcp = recipes.Find(x => x.buildingUsedToCraft == currentBuilding);
                    if (rcp != null)
                    {
                        StoredRecipe storedRec = new StoredRecipe();
                        storedRec.recipeRef = rcp;
                        storedRec.itemHoldingRecipe = itm;
                        allItemsWithRecipesOfThisType.Add(storedRec);
                    }
                }
            }
        }
        CheckRecipes();
    }
    /// <summary>
    /// Order matters: recipes must be gathered before SwapRecipe indexes availableRecipes. started
    /// stops Start from running this a second time.
    /// </summary>
    private void BaseStart()
    {
        CheckAllRecipes();
        SwapRecipe();
        ParticleTimeSet();
        started = true;
    }

    /// <summary>
    /// While producing, the toggle is refused unless a load or a multi-selection push is in
    /// progress. The -999 step always drops below 1, so turning infinite on or off resets the
    /// chosen count to 99.
    /// </summary>
    public void ProduceInfinitely()
    {
        if (!externStart && !recievingInfoFromBuilding && producing) { return; }
        produceInfinite = !produceInfinite;
        changeProduceAmount(-999);
        CheckUIStuff();
    }

    private void Update()
    {
        // Idle buildings skip all work; a pending request also pauses the timer.
        if (!producing && !wasProducing) { return; }
        if (request == null) { request = new Manager.RequestedItem(); }
        if (request.itemRef != null) { return; }
        // Runs before the timer check so a fill from the previous frame is reflected in the popup
        // and the harvest registry.
        CheckFilled();
      
        if (Filled == false && supplied)
        {
            float dt = Time.deltaTime;
            timer += dt;
            particleTimer += dt;
            // Example: with juiceTime 12, roughly 12 seconds of supplied frames set Filled and
            // clear myRef.isProducing. The building then waits for Harvest.
            if (timer >= juiceTime)
            {
                timer = 0;
                Filled = true;
                myRef.isProducing = false;
            }
            // Particles fire at a random interval of 5 to 30 seconds: 40% splatter, 40% bubbles,
            // 20% both. particleTimer resets only when internalProduce is set.
            if (particleTimer >= targetParticleTime)
            {
                ManagerNullCheck();
                if (internalProduce != null)
                {
                    Color col = internalProduce.usableColor;
                    Vector3 pos = tTransform.position;
                    particleTimer = 0;
                    ParticleTimeSet();
                    float rand = UnityEngine.Random.value;
                    if (rand < 0.4f) KegSplatter(pos, col);
                    else if (rand < 0.8f) KegBubbles(pos, col);
                    else
                    {
                        KegSplatter(pos, col);
                        KegBubbles(pos, col);
                    }
                }
            }
        }
    }
    private void KegBubbles(Vector3 pos, Color usableColor)
    {
        // Emits 5 or 7 bubble particles, chosen evenly, 0.35 units above the building, tinted with
        // the product's colour.
        manager.EmitParticles(manager.particle_kegBubbles, UnityEngine.Random.value <= 0.5f ? 5 : 7, pos + new Vector3(0, 0.35f, 0), usableColor, usableColor);
    }
    private void KegSplatter(Vector3 pos, Color usableColor)
    {
        // Emits 3 or 5 splatter particles, chosen evenly, 0.35 units below the building.
        manager.EmitParticles(manager.particle_kegSplatter, UnityEngine.Random.value <= 0.5f ? 3 : 5, pos - new Vector3(0, 0.35f, 0), usableColor, usableColor);
    }
    private void LateUpdate()
    {
        if (checkedRecipesThisFrame)
        {
            // Clearing the shared flag here lets the next frame's first CheckRecipes call rescan
            // the unlock state.
            checkedRecipesThisFrame = false;
        }
        //Checking for changes to scale
        if (!producing || !wasProducing)
        {
            // The counter-scale is skipped only when the building is neither actively in a started
            // run nor holding supplies or a finished product.
            if (!Filled && !supplied) { return; }
        }
        Vector3 currentScale = tTransform.localScale;
        // Inverts the building's x and y scale on the child so its contents keep a constant size;
        // for example a scale of (2, 0.5) gives the child (0.5, 2, 1).
        antiScaleTransform.localScale = new Vector3(1 / currentScale.x, 1 / currentScale.y, 1);
    }
    private void ParticleTimeSet()
    {
        targetParticleTime = UnityEngine.Random.Range(5f, 30f);
    }
    /// <summary>
    /// direction is added to the current index and SelectRecipe wraps the result, so -1 and 1 step
    /// through recipes and 0 just refreshes the display.
    /// </summary>
    public void SwapRecipe(int direction = 0)
    {
        CheckRecipes();
        SelectRecipe(currentlySelectedRecipe + direction);
        RecipeGridSelector rgs = RecipeGridSelector.instance;
        if (rgs != null) {
            rgs.HighlightExternalSelectedRecipe(this, recipe.itemHoldingRecipe);
        }
    }

    /// <summary>
    /// Cycles the requirement image and its translation through the current SpriteWithTranslation
    /// list, advancing once every 0.6 seconds counted as 0.02-second ticks. The list field is read
    /// afresh on every tick, so a new selection takes effect without a restart. Errors are logged
    /// and the loop keeps running.
    /// </summary>
    private IEnumerator RequirementSpriteSwapper(Image passInImageToUse, Translator translator = null, ButtonHover hoverer = null)
    {
        int count;
        int index = 0;
        float timer = 0;
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            try
            {
                var listRef = requirementSpritesBelongingToThisItem;
                count = listRef != null ? listRef.Count : 0;
                if (listRef != null && count > 0)
                {
                    timer += 0.02f;
                    if (timer >= 0.6f)
                    {
                        timer = 0;
                        // The list may have shrunk since the last tick, so the index is wrapped
                        // before use.
                        if (index >= count) { index = 0; }

                        SpriteWithTranslation sprw = requirementSpritesBelongingToThisItem[index];
                        if (passInImageToUse != null)
                        {
                            passInImageToUse.sprite = sprw.sprite;
                        }
                        if (translator != null)
                        {
                            translator.storeBaseKey = sprw.baseID;
                            translator.partTwoKey = sprw.secondID;
                            translator.ReloadKey();
                            // Re-triggers the hover so an open tooltip shows the new item's text.
                            if (hoverer != null && hoverer.hovered)
                            {
                                hoverer.Hover();
                            }
                        }
                        index++;
                        if (index >= count) { index = 0; continue; }
                    }
                }
                else { index = 0; timer = 0; }
            }
            catch (System.Exception e)
            {
                Debug.Log("RequirementSpriteSwapper error: " + e.Message);
            }
        }
    }
    /// <summary>
    /// Same timing as RequirementSpriteSwapper, but it swaps only sprites, taken from waitingItems,
    /// the items not yet delivered.
    /// </summary>
    private IEnumerator WaitingSpriteSwapper(Image passInImageToUse)
    {
        int count;
        int index = 0;
        float timer = 0;
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            try
            {
                var listRef = waitingItems;
                count = listRef != null ? listRef.Count : 0;
                if (listRef != null && count > 0)
                {
                    timer += 0.02f;
                    if (timer >= 0.6f)
                    {
                        timer = 0;
                        if (index >= count) { index = 0; }

                        if (passInImageToUse != null)
                        {
                            passInImageToUse.sprite = waitingItems[index];
                        }
                        index++;
                        if (index >= count) { index = 0; continue; }
                    }
                }
                else { index = 0; timer = 0; }
            }
            catch (System.Exception e)
            {
                Debug.Log("WaitingSpriteSwapper error: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Any index at or past the end becomes 0 and any negative index becomes the last one; for
    /// example, with 3 recipes, 3 gives 0 and -1 gives 2. With no recipes, nothing changes except
    /// the stored index.
    /// </summary>
    public void SelectRecipe(int recipeIndex)
    {
        currentlySelectedRecipe = recipeIndex;
        int count = availableRecipes.Count;
        if (currentlySelectedRecipe >= count) { currentlySelectedRecipe = 0; }
        else if (currentlySelectedRecipe < 0) { currentlySelectedRecipe = count - 1; }

        if (availableRecipes.Count <= 0) { return; }

        StoredRecipe recipeToUse = availableRecipes[currentlySelectedRecipe];
        Item.CraftingRecipe rcRef = recipeToUse.recipeRef;
        Item itemForRequirement = rcRef.requiredItem;
        Item itemForOutput = recipeToUse.itemHoldingRecipe;
        // Stops the previous cycler so that only one coroutine drives requirementSlot.
        if (swapRoutine != null) { StopCoroutine(swapRoutine); }

        // Each item uses its UI sprite when one exists and otherwise its plain display sprite.
        requirementSlot.sprite = itemForRequirement.displaySpriteUI != null ? itemForRequirement.displaySpriteUI : itemForRequirement.displaySprite;
        outputSlot.sprite = itemForOutput.displaySpriteUI != null ? itemForOutput.displaySpriteUI : itemForOutput.displaySprite;

        List<Item> createrRequiredItems = rcRef.requiredItems_Additional;
        // Only recipes with additional requirements get the side menu and the cycling requirement
        // slot; otherwise the menu and its popout button are hidden.
        if (createrRequiredItems != null && createrRequiredItems.Count > 0)
        {
            requirementSpritesBelongingToThisItem.Clear();
            float spacingFixer = 1.5f;
            Vector2 rectAmount = recipeRequirementExtendedPrefab.GetComponent<RectTransform>().sizeDelta;
            // Rows are stacked downward from half a row below the top. Example: with a row height
            // of 20, rows sit at -10.75, -30.75, -50.75.
            float startingYOffset = -((spacingFixer + rectAmount.y) / 2f);
            int allActiveReqs = -1;

            #region First requirement item spawning
            // Row 0 always shows the main required item, reusing the pooled row when one exists
            // and instantiating it otherwise.
            if (allSpawnedRequirementExtendedObs.Count > 0)
            {
                allActiveReqs = 0;
                Item itmRef = itemForRequirement;
                var extendedRequirementImage = allSpawnedRequirementExtendedObs[0];
                extendedRequirementImage.gameObject.SetActive(true);
                extendedRequirementImage.sprite = itmRef.displaySpriteUI != null ? itmRef.displaySpriteUI : itmRef.displaySprite;
                extendedRequirementImage.rectTransform.anchoredPosition = new Vector2(0, startingYOffset);
                Translator translatorFrom = extendedRequirementImage.GetComponent<Translator>();
                Manager.ReturnBaseNSecondaryTranslateKeys(itmRef, out string itmRef_baseKey, out string itmRef_secKey);
                translatorFrom.storeBaseKey = itmRef_baseKey;
                translatorFrom.partTwoKey = itmRef_secKey;
                translatorFrom.ReloadKey();
                SpriteWithTranslation sprs = new SpriteWithTranslation();
                sprs.sprite = itmRef.displaySpriteUI != null ? itmRef.displaySpriteUI : itmRef.displaySprite;
                sprs.baseID = itmRef_baseKey;
                sprs.secondID = itmRef_secKey;
                requirementSpritesBelongingToThisItem.Add(sprs);
            }
            else
            {
                allActiveReqs = 0;
                Item itmRef = itemForRequirement;
                GameObject obj = Instantiate(recipeRequirementExtendedPrefab, sideRecipeMenu);
                obj.SetActive(true);
                Image objImage = obj.GetComponent<Image>();
                objImage.sprite = itmRef.displaySpriteUI != null ? itmRef.displaySpriteUI : itmRef.displaySprite;
                objImage.rectTransform.anchoredPosition = new Vector2(0, startingYOffset);
                Translator translatorFrom = obj.GetComponent<Translator>();
                Manager.ReturnBaseNSecondaryTranslateKeys(itmRef, out string itmRef_baseKey, out string itmRef_secKey);
                translatorFrom.storeBaseKey = itmRef_baseKey;
                translatorFrom.partTwoKey = itmRef_secKey;
                translatorFrom.ReloadKey();
                SpriteWithTranslation sprs = new SpriteWithTranslation();
                sprs.sprite = itmRef.displaySpriteUI != null ? itmRef.displaySpriteUI : itmRef.displaySprite;
                sprs.baseID = itmRef_baseKey;
                sprs.secondID = itmRef_secKey;
                requirementSpritesBelongingToThisItem.Add(sprs);
                allSpawnedRequirementExtendedObs.Add(objImage);
            }
            #endregion
            #region Selecting the items needed
            {
                int ctCreatorReqLimit = createrRequiredItems.Count;
                for (int i = 0; i < ctCreatorReqLimit; i++)
                {
                    Item ctCreatorReqItm = createrRequiredItems[i];
                    // After the loop this holds the number of additional items, which is also the
                    // index of the last used row.
                    allActiveReqs = i + 1;
                    if (allSpawnedRequirementExtendedObs.Count > i + 1)
                    {
                        var extendedRequirementImage = allSpawnedRequirementExtendedObs[i + 1];
                        extendedRequirementImage.gameObject.SetActive(true);
                        extendedRequirementImage.sprite = ctCreatorReqItm.displaySpriteUI != null ? ctCreatorReqItm.displaySpriteUI : ctCreatorReqItm.displaySprite;
                        extendedRequirementImage.rectTransform.anchoredPosition = new Vector2(0, startingYOffset - (rectAmount.y * (i + 1)));
                        Translator translatorFrom = extendedRequirementImage.GetComponent<Translator>();
                        Manager.ReturnBaseNSecondaryTranslateKeys(ctCreatorReqItm, out string itmRef_baseKey, out string itmRef_secKey);
                        translatorFrom.storeBaseKey = itmRef_baseKey;
                        translatorFrom.partTwoKey = itmRef_secKey;
                        translatorFrom.ReloadKey();
                        SpriteWithTranslation sprs = new SpriteWithTranslation();
                        sprs.sprite = ctCreatorReqItm.displaySpriteUI != null ? ctCreatorReqItm.displaySpriteUI : ctCreatorReqItm.displaySprite;
                        sprs.baseID = itmRef_baseKey;
                        sprs.secondID = itmRef_secKey;
                        requirementSpritesBelongingToThisItem.Add(sprs);
                    }
                    else
                    {
                        GameObject obj = Instantiate(recipeRequirementExtendedPrefab, sideRecipeMenu);
                        obj.SetActive(true);
                        Image objImage = obj.GetComponent<Image>();
                        objImage.sprite = ctCreatorReqItm.displaySpriteUI != null ? ctCreatorReqItm.displaySpriteUI : ctCreatorReqItm.displaySprite;
                        objImage.rectTransform.anchoredPosition = new Vector2(0, startingYOffset - (rectAmount.y * (i + 1)));
                        Translator translatorFrom = obj.GetComponent<Translator>();
                        Manager.ReturnBaseNSecondaryTranslateKeys(ctCreatorReqItm, out string itmRef_baseKey, out string itmRef_secKey);
                        translatorFrom.storeBaseKey = itmRef_baseKey;
                        translatorFrom.partTwoKey = itmRef_secKey;
                        translatorFrom.ReloadKey();
                        SpriteWithTranslation sprs = new SpriteWithTranslation();
                        sprs.sprite = ctCreatorReqItm.displaySpriteUI != null ? ctCreatorReqItm.displaySpriteUI : ctCreatorReqItm.displaySprite;
                        sprs.baseID = itmRef_baseKey;
                        sprs.secondID = itmRef_secKey;
                        requirementSpritesBelongingToThisItem.Add(sprs);
                        allSpawnedRequirementExtendedObs.Add(objImage);
                    }
                }
            }
            #endregion
            #region Check if any images are unused
            {
                int extRecListCount = allSpawnedRequirementExtendedObs.Count;
                for (int i = 0; i < extRecListCount; i++)
                {
                    Image img = allSpawnedRequirementExtendedObs[i];
                    // Hides leftover pooled rows from a previous recipe that had more
                    // requirements.
                    if (i > allActiveReqs)
                    {
                        img.gameObject.SetActive(false);
                    }
                }
            }
            #endregion

            int totalRequiredItemCount = allActiveReqs + 1;

            Vector2 sideSize = sideRecipeMenu.sizeDelta;
            // Example: row height 20 and two additional items give 3 rows, so the height is 6 + 60
            // + 1.5 = 67.5.
            sideRecipeMenu.sizeDelta = new Vector2(sideSize.x, (6 + (rectAmount.y * totalRequiredItemCount) + (spacingFixer)));
            sideRecipeMenu.gameObject.SetActive(true);
            sideRecipePopoutButton.gameObject.SetActive(true);
            if (requirementHoverer == null) { requirementHoverer = requirementSlot.GetComponent<ButtonHover>(); }
            // Cycles the main requirement slot through all required items, since it can show only
            // one at a time.
            swapRoutine = StartCoroutine(RequirementSpriteSwapper(requirementSlot, requirementTranslator, requirementHoverer));
        }
        else
        {
            sideRecipeMenu.gameObject.SetActive(false);
            sideRecipePopoutButton.gameObject.SetActive(false);
        }

        // Sets the slot texts to the main required item and the output item, after any side-menu
        // rows have been filled.
        if (requirementTranslator != null)
        {
            Manager.ReturnBaseNSecondaryTranslateKeys(itemForRequirement, out string itmRef_baseKey, out string itmRef_secKey);
            Translator translatorFrom = requirementTranslator;
            translatorFrom.storeBaseKey = itmRef_baseKey;
            translatorFrom.partTwoKey = itmRef_secKey;
            translatorFrom.ReloadKey();
        }
        if (outputTranslator != null)
        {
            Manager.ReturnBaseNSecondaryTranslateKeys(itemForOutput, out string itmRef_baseKey, out string itmRef_secKey);
            Translator translatorTo = outputTranslator;
            translatorTo.storeBaseKey = itmRef_baseKey;
            translatorTo.partTwoKey = itmRef_secKey;
            translatorTo.ReloadKey();
        }

        // Assigned last, so recipe is only replaced once every display step above has run.
        recipe = recipeToUse;
    }
    private void CheckRecipes()
    {
        ManagerNullCheck();
        // Rescans only when the shared flag is clear or the list does not exist yet.
        if (checkedRecipesThisFrame && availableRecipes != null) { return; }
        if (availableRecipes == null) { availableRecipes = new List<StoredRecipe>(); }
        Dictionary<Item, bool> manager_allUnlockedItemDict = manager.allUnlockedItemDict;
        foreach (StoredRecipe ss in allItemsWithRecipesOfThisType)
        {
            Item.CraftingRecipe rs = ss.recipeRef;
            // A recipe counts as available when its main required item is a key in the unlocked
            // dictionary and every additional item except the vinegar reference is too; the stored
            // bool is ignored. Recipes are only ever appended, never removed.
            if (manager_allUnlockedItemDict.TryGetValue(rs.requiredItem, out bool found))
            {
                var additionalItems = rs.requiredItems_Additional;
                if (additionalItems != null && additionalItems.Count > 0)
                {
                    bool cont = false;
                    foreach (Item additionalItem in additionalItems)
                    {
                        if(additionalItem == vinegar) { continue; }
                        if (!manager_allUnlockedItemDict.TryGetValue(additionalItem, out found))
                        {
                            cont = true;
                            break;
                        }
                    }
                    if (cont) { continue; }
                }
                if (!availableRecipesDict.TryGetValue(ss, out found))
                {
                    availableRecipes.Add(ss);
                    availableRecipesDict.TryAdd(ss, true);
                }
            }
        }
        checkedRecipesThisFrame = true;
    }

    /// <summary>
    /// Wraps in both directions instead of clamping. Example: 3 with -5 gives -2, which becomes 99;
    /// 97 with +5 gives 102, which becomes 1.
    /// </summary>
    public void changeProduceAmount(int direction = 0)
    {
        playerSetItemProductionCount += direction;
        if (playerSetItemProductionCount < 1) { playerSetItemProductionCount = 99; }
        else if (playerSetItemProductionCount > 99) { playerSetItemProductionCount = 1; }
        string str = "x" + playerSetItemProductionCount;
        produceText.SetText(str);
        produceOverlayText.SetText(str);
    }

    /// <summary>
    /// The argument is only checked for completeness; the item actually used is always
    /// lockedRecipe, and nothing happens when no locked recipe exists. Errors are logged with the
    /// line number from the last stack frame.
    /// </summary>
    private void SetProduceItem(StoredRecipe pRecipe)
    {
        try
        {
            if (pRecipe == null || pRecipe.itemHoldingRecipe == null || pRecipe.recipeRef.requiredItem == null) { CreateLockedRecipe(); }
            if (lockedRecipe != null) { pRecipe = lockedRecipe; } else return;

            producedItemRef = pRecipe.itemHoldingRecipe;
            requiredItemRef = pRecipe.recipeRef.requiredItem;
            iconOfItemToProduce = producedItemRef.displaySpriteUI != null ? producedItemRef.displaySpriteUI : producedItemRef.displaySprite;
            popupIcon.sprite = iconOfItemToProduce;
        }
        catch (System.Exception ex)
        {
            var st = new System.Diagnostics.StackTrace(ex, true);
            var fileNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError(string.Format("Error SetProduceItem in Ferment : Error, (source:{0}) ", fileNumber) + ex.Message);
        }
    }

    public void StartProductionOfItemViaButton()
    {
        try
        {
            // Each call flips the switch. Turning it off leaves any started cycle running, and
            // internalProduce is cleared only when no cycle had begun.
            producing = !producing;
            if (producing == false)
            {
                if (!wasProducing) { internalProduce = null; }
                CheckUIStuff();
                return;
            }
            amountOfItemsToProduce = playerSetItemProductionCount;
            CheckUIStuff();

            RecipeGridSelector recipeChecker = RecipeGridSelector.instance != null ? RecipeGridSelector.instance : FindAnyObjectByType<RecipeGridSelector>();
            if (recipeChecker != null) { recipeChecker.DisableRecipeGrid(); }
            // A new cycle is started only when none exists, or when one exists but nothing is
            // supplied and nobody is bringing items; otherwise the existing requests stand.
            if (wasProducing == false || (wasProducing && !personOnTheWayToSupplyRequestedItem && !supplied)) {
                CreateLockedRecipe();

                SetProduceItem(lockedRecipe);
                StartProduce();
            }


            // Only the building the manager has selected as the source pushes its state; the
            // receivers do not, because each one is not the selected building.
            if (manager.buildingTypeSelected is FermentationRock fer && fer == this)
            {
                currentlySendingInfoToOtherProduceBuildings = true;
                List<MonoBehaviour> producBuildings = manager.selectProductionBuildings;
                for (int i = 0; i < producBuildings.Count; i++)
                {
                    if (producBuildings[i] is FermentationRock reciever)
                    {
                        if (reciever == this) { continue; }
                        reciever.recievingInfoFromBuilding = true;
                        // A receiver that is already producing is switched off first, so the later
                        // call switches it back on with the copied settings.
                        if (reciever.producing == true)
                        {
                            reciever.StartProductionOfItemViaButton();
                        }
                        // Mismatched infinite flags are synced by invoking the receiver's button
                        // click handlers. Matching flags only need the button's fade state forced
                        // to agree.
                        if (reciever.produceInfinite != this.produceInfinite)
                        {
                            reciever.infiniteButton.gameObject.SetActive(produceInfinite);
                            reciever.infiniteButton.onClick.Invoke();
                        }
                        else
                        {
                            if (reciever.infiniteHover == null)
                            {
                                reciever.infiniteHover = reciever.infiniteButton.GetComponent<ButtonHover>();
                            }
                            if (reciever.infiniteHover.fadeToggled != produceInfinite)
                            {
                                reciever.infiniteHover.ignoreFadeIgnore = true;
                                reciever.infiniteHover.ToggleFadeForce();
                                reciever.infiniteHover.ignoreFadeIgnore = false;
                            }
                        }
                        // Copying the index and calling SwapRecipe makes the receiver display the
                        // same recipe before it locks it in its own start call.
                        reciever.currentlySelectedRecipe = this.currentlySelectedRecipe;
                        reciever.playerSetItemProductionCount = this.playerSetItemProductionCount;
                        reciever.SwapRecipe();
                        reciever.StartProductionOfItemViaButton();
                        reciever.recievingInfoFromBuilding = false;
                    }
                }
                currentlySendingInfoToOtherProduceBuildings = false;
            }
            // Receivers skip this, so a multi-selection push does not toggle every receiver's
            // menu.
            if (!recievingInfoFromBuilding) { EnableUI(); }
        }
        catch(System.Exception ex)
        {
            var st = new System.Diagnostics.StackTrace(ex, true);
            var fileNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError(string.Format("FermentationRock.StartProductionOfItemViaButton() : Error, (source:{0}) ", fileNumber) + ex.Message);
        }
    }

    private void CreateLockedRecipe()
    {
        // A new snapshot is made when there is none or when the displayed recipe's item differs
        // from the locked one; the same item keeps the existing snapshot and its index.
        if (lockedRecipe == null || (lockedRecipe != null && (lockedRecipe.itemHoldingRecipe == null || lockedRecipe.itemHoldingRecipe != recipe.itemHoldingRecipe)))
        {
            lockedRecipe = new StoredRecipe();
            lockedRecipe.itemHoldingRecipe = recipe.itemHoldingRecipe;
            lockedRecipe.recipeRef = recipe.recipeRef;
            currentlyLockedRecipe = currentlySelectedRecipe;
        }
    }

    /// <summary>
    /// Restores production after a load. It syncs the infinite button's look, rebuilds
    /// internalProduce and both recipes from whatever survived, then files requests again unless
    /// the saved state shows a supplied cycle.
    /// </summary>
    private void StartProductionOfItemAtStart()
    {
        try
        {
            if (infiniteHover == null) { infiniteHover = infiniteButton.GetComponent<ButtonHover>(); }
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
        // A building with nothing started and nothing supplied has nothing to resume.
        if (!producing && !wasProducing && !supplied) {
            return;
        }

        if (internalProduce == null && internalProduce == null)
        {
            // Fallback order for the product: producedItemRef, then the locked recipe's item, then
            // the displayed recipe's item.
            internalProduce = producedItemRef != null ? producedItemRef : (lockedRecipe != null && lockedRecipe.itemHoldingRecipe != null ? lockedRecipe.itemHoldingRecipe : (recipe != null && recipe.itemHoldingRecipe != null ? recipe.itemHoldingRecipe : null)) ;
        }
        
        //As normal tier production buildings already cache the item they should input/output, as well as the previous juice stored in it. 
        //We need to check for if recipe or any data in class recipe was null It caused issues and broke the class to where it would 
        //just spit out juice all the time or produce nothing.
        //This is so it can retain its supply and continue production if a player closes out the game in the middle of the production time wait.
        if (recipe == null || recipe.itemHoldingRecipe == null)
        {
            // -1 is mapped to the first recipe before indexing availableRecipes.
            if (currentlySelectedRecipe == -1) { currentlySelectedRecipe = 0; }
            recipe = availableRecipes[currentlySelectedRecipe];
        }

        if (lockedRecipe == null || lockedRecipe.itemHoldingRecipe == null)
        {
            // Without a saved locked index, a snapshot is built from internalProduce;
            // lockedRecipe?.recipeRef is null when lockedRecipe itself is null.
            lockedRecipe = currentlyLockedRecipe != -1 ? availableRecipes[currentlyLockedRecipe] : new StoredRecipe { itemHoldingRecipe = internalProduce, recipeRef = lockedRecipe?.recipeRef };
        }

        // Without a product to make, production is switched off instead of resumed.
        if (internalProduce == null)
        {
            producing = false;
            CheckUIStuff();
            return;
        }
        else
        {
            SetProduceItem(lockedRecipe);
            iconOfItemToProduce = lockedRecipe.itemHoldingRecipe.displaySpriteUI != null ? lockedRecipe.itemHoldingRecipe.displaySpriteUI : lockedRecipe.itemHoldingRecipe.displaySprite;
            popupIcon.sprite = iconOfItemToProduce;
        }

        // A cycle that was already supplied keeps running on its timer; any other state files its
        // requests again.
        if (wasProducing == false || (wasProducing == true && !supplied))
        {
            StartProduce();
        }
    }

    /// <summary>
    /// Files this cycle's item requests with the manager and records what is still needed. Saved
    /// outstanding items take priority over the recipe's full list.
    /// </summary>
    private void StartProduce()
    {
        if (allPassedInRequiredItemsFromSave != null && allPassedInRequiredItemsFromSave.Count > 0)
        {
            waitingItems.Clear();
            int rlCount = allPassedInRequiredItemsFromSave.Count;
            for (int i = 0; i < rlCount; i++)
            {
                Item itmRef = allPassedInRequiredItemsFromSave[i];
                manager.RequestItemAtBuilding(itmRef, myRef, out Manager.RequestedItem req);
                allRequiredNonSuppliedItems.Add(itmRef);
                Sprite chkTmpSpr = itmRef.displaySpriteUI != null ? itmRef.displaySpriteUI : itmRef.displaySprite;
                waitingItems.Add(chkTmpSpr);
            }
            allPassedInRequiredItemsFromSave.Clear();
        }
        else
        {
            if (allRequiredNonSuppliedItems != null)
            {
                allRequiredNonSuppliedItems.Clear();
                bool rchk = true;
                // Removes every existing request from this building. The scan restarts after each
                // removal because removing from a List while enumerating it throws.
                while(rchk)
                {
                    List<Manager.RequestedItem> rcct = manager.itemsRequested;
                    rchk = false;
                    foreach(Manager.RequestedItem rct in rcct)
                    {
                        if (rct != null && rct.buildingWhoRequested == myRef) { manager.itemsRequested.Remove(rct); rchk = true; break; }
                    }
                }
            }
            waitingItems.Clear();
            manager.RequestItemAtBuilding(requiredItemRef, myRef, out Manager.RequestedItem req);
            allRequiredNonSuppliedItems.Add(requiredItemRef);
            Sprite chkTmpSpr = requiredItemRef.displaySpriteUI != null ? requiredItemRef.displaySpriteUI : requiredItemRef.displaySprite;
            waitingItems.Add(chkTmpSpr);

            // The additional items come from the entry at currentlySelectedRecipe in
            // availableRecipes.
            List<Item> additionalItems = availableRecipes[currentlySelectedRecipe].recipeRef.requiredItems_Additional;
            int sel_rir_Limit = additionalItems.Count;
            if (sel_rir_Limit > 0)
            {
                for (int w = 0; w < sel_rir_Limit; w++)
                {
                    Item additionalRequiredItem = additionalItems[w];
                    manager.RequestItemAtBuilding(additionalRequiredItem, myRef, out Manager.RequestedItem _);
                    allRequiredNonSuppliedItems.Add(additionalRequiredItem);
                    Sprite recTmpSpr = additionalRequiredItem.displaySpriteUI != null ? additionalRequiredItem.displaySpriteUI : additionalRequiredItem.displaySprite;
                    waitingItems.Add(recTmpSpr);
                }
            }
        }

        if (hoverProducingTracker == null) { hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>(); }
        if (waitRoutine != null) { StopCoroutine(waitRoutine); waitRoutine = null; }
        // Only one waiting cycler runs; it is restarted whenever at least one item is awaited.
        if (waitingItems != null && waitingItems.Count >= 1)
        {
            waitRoutine = StartCoroutine(WaitingSpriteSwapper(hoverProducingTracker.requirementImage2));
        }

        // Marks the cycle as started; Harvest or a stop condition clears it.
        wasProducing = true;
    }
    
    /// <summary>
    /// Receives a delivery. Needed items are ticked off the outstanding list, and once that list is
    /// empty the building becomes supplied and the run is charged.
    /// </summary>
    public void AddedTheItemToTheBuilding(List<LittleGuy.ItemHeld> itemList)
    {
        bool addedItemBack = false;
        int itemHeldCount = itemList.Count;
        for (int i = 0; i < itemHeldCount; i++)
        {
            LittleGuy.ItemHeld itemHeld = itemList[i];
            Item item = itemHeld.item;
            // Any delivered item not on the needed list is dropped back at the station as a
            // carryable item. If any were dropped, the supply check is skipped for this delivery
            // while needed items are still missing.
            if (!allRequiredNonSuppliedItems.Contains(item))
            {
                Transform tData = tTransform;
                manager.SpawnItem(tData.position - new Vector3(0, 0.5f, 0), null, item).tag = Manager.tag_Carry;
                addedItemBack = true;
            }
            else
            {
                // The last remaining sprite is never removed, so the cycler always has something
                // to show until delivery completes and it is stopped.
                if(waitingItems.Count > 1)
                {
                    int itmIndex = allRequiredNonSuppliedItems.IndexOf(item);
                    waitingItems.RemoveAt(itmIndex);
                }
                // Remove takes only the first match, so a recipe needing the same item twice needs
                // two deliveries of it.
                allRequiredNonSuppliedItems.Remove(item);
            }
        }
        // Skips the supply check when an unneeded item was returned and needed items are still
        // missing.
        if (addedItemBack && allRequiredNonSuppliedItems.Count > 0) { return; }
        request = new Manager.RequestedItem();

        if (allRequiredNonSuppliedItems.Count <= 0)
        {
            supplied = true;
            if (waitRoutine != null) { StopCoroutine(waitRoutine); }
            if (hoverProducingTracker == null) { hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>(); }
            if (midProduceRoutine != null) { StopCoroutine(midProduceRoutine); }
            // The hover requirement image cycles only for recipes with additional items.
            List<Item> additionalItems = availableRecipes[currentlySelectedRecipe].recipeRef.requiredItems_Additional;
            if (additionalItems != null && additionalItems.Count > 0)
            {
                midProduceRoutine = StartCoroutine(RequirementSpriteSwapper(hoverProducingTracker.requirementImage));
            }

            SetProduceItem(lockedRecipe);
            myRef.StartProduction();
            juiceTime = recipe.recipeRef.productionTime;

            // Example: a run of 3 reads x2 after its first full delivery, and Harvest stops once
            // the count reaches 0.
            if(!produceInfinite) { amountOfItemsToProduce--; }
            produceOverlayText.SetText("x" + amountOfItemsToProduce);
            hoverProducingTracker.SetType(false);

            internalProduce = producedItemRef;
            personOnTheWayToSupplyRequestedItem = false;
        }
    }

    /// <summary>
    /// Records whether the pointer is over the building, then applies it to the hover panel.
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
    private void InternalHoverUI(bool enable)
    {
        if (hoverProducingTracker == null) { hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>(); }
        if (enable)
        {
            // Nothing is shown for an idle building.
            if (!producing && !wasProducing && !supplied && !Filled) { return; }
            if (producing || wasProducing)
            {
                // SetType(true) marks that the building is waiting for ingredients; SetType(false)
                // marks a supplied or finished state.
                if (!supplied && !Filled)
                {
                    hoverProducingTracker.SetType(true);
                    // Because && binds tighter than ||, this returns when the building is not
                    // hovered, when its recipe menu is open, or when it is filled.
                    if (!hovered || (hovered && recipeSelectUI.activeSelf == true || filled)) { return; }
                }
                else { hoverProducingTracker.SetType(false); if (!hovered || (hovered && recipeSelectUI.activeSelf == true || filled)) { return; } }
            }
            else { hoverProducingTracker.SetType(false); if (!hovered || (hovered && recipeSelectUI.activeSelf == true || filled)) { return; } }
            Sprite itmRef_image = (requiredItemRef?.displaySpriteUI != null ? requiredItemRef?.displaySpriteUI : requiredItemRef?.displaySprite);
            hoverProducingTracker.producedImage.sprite = (producedItemRef?.displaySpriteUI != null ? producedItemRef?.displaySpriteUI : producedItemRef?.displaySprite);
            hoverProducingTracker.requirementImage.sprite = itmRef_image;
            hoverProducingTracker.requirementImage2.sprite = itmRef_image;
            // Passes the current timer and juiceTime so the hover panel can show progress toward
            // completion.
            hoverProducingTracker.Production(true, amountOfItemsToProduce, timer, juiceTime, this, produceInfinite);
        }
        else
        {
            hoverProducingTracker.Production(false, 0,0,0,null,false);
        }
        hoverUI.SetActive(enable);
        hoverProducingTracker.StartProductionRoutine(enable);
    }
    
    /// <summary>
    /// Applies the UI state that matches the producing switch.
    /// </summary>
    private void CheckUIStuff()
    {
        bool val = producing;
        ForceUIStuff(val);
    }
    private void ForceUIStuff(bool value)
    {
        processingRotation.SetActive(value);
        
        arrowUI.color = value ? arrowColorDark : arrowColorNorm;
        produceText.color = value ? arrowColorDark : arrowColorNorm;

        // The amount buttons appear only when not infinite and not producing.
        bool showChangeAmountButons = !produceInfinite && !value;

        produceText.SetText("x" + playerSetItemProductionCount);
        produceText.gameObject.SetActive(showChangeAmountButons);

        // While producing, the overlay shows the remaining run count; otherwise it shows the
        // chosen count. It is hidden when infinite or idle.
        produceOverlayText.SetText("x" + (value ? amountOfItemsToProduce : playerSetItemProductionCount));
        produceOverlayText.gameObject.SetActive(produceInfinite ? false : value);

        plusButton.gameObject.SetActive(showChangeAmountButons);
        minusButton.gameObject.SetActive(showChangeAmountButons);
        plus5Button.gameObject.SetActive(showChangeAmountButons);
        minus5Button.gameObject.SetActive(showChangeAmountButons);

        // Evaluated case by case, the infinite button is hidden only when infinite is off and
        // producing is on; every other combination shows it.
        infiniteButton.gameObject.SetActive(!produceInfinite && !producing ? true : (!produceInfinite && (producing || wasProducing)) ? false : true);

        RectTransform producesAmount = producesAmountBackground;

        Vector2 offsetMins = producesAmount.offsetMin;
        Vector2 offsetMaxes = producesAmount.offsetMax;

        // The amount background narrows to 20-unit insets when the buttons are hidden and widens
        // to 1.7 when they are shown.
        offsetMins.x = showChangeAmountButons ? 1.7f : 20;
        offsetMaxes.x = showChangeAmountButons ? -1.7f : -20;
        producesAmount.offsetMin = offsetMins;
        producesAmount.offsetMax = offsetMaxes;

        // Recipe browsing is disabled while producing.
        nextButtonComp.interactable = !value;
        prevButtonComp.interactable = !value;
        recipeOpenButton.interactable = !value;

        // The lock-in sprite is taken from index 1 of the manager's checkbox sprites while
        // producing, and from index 0 otherwise.
        lockInButton.sprite = manager.focusButtonCheckBoxes[value ? 1 : 0];
    }

    public void Harvest()
    {
        // If internalProduce is missing, the selected producedItemRef is spawned instead. When
        // both are missing, nothing is spawned but the building is still reset.
        bool iiToProd_Null = internalProduce == null;
        Item iiToProd = iiToProd_Null && internalProduce != producedItemRef ? producedItemRef : internalProduce;

        if (iiToProd_Null) { Debug.LogWarning("Internal Item to produce was Null in Juice Barrel, falling back to whatever the selected one is."); }
        // The juicing stat is raised on every harvest, even when no item is spawned.
        Journal.UpAchievementStat(AchievementStat.juicing);
        // The item bounces out 0.35 units below the building, with a random value between 0.15 and
        // 0.25.
        if (iiToProd != null) manager.SpawnItemWithBounce(0, tTransform.position - new Vector3(0, 0.35f, 0), UnityEngine.Random.Range(0.15f, 0.25f), null, iiToProd);
        Filled = false;
        internalProduce = null;
        supplied = false;
        // Precedence makes this (count used up and not infinite) or switched off; either case ends
        // the run.
        if (amountOfItemsToProduce <= 0 && !produceInfinite || !producing)
        {
            wasProducing = false;
            producing = false;
        }
        else //this just restarts production at Harvest but only if there's enough items to start producing or it's still producing.
        {
            CreateLockedRecipe();

            // Production restarts only if the locked recipe names a required item; otherwise the
            // cycle ends and the UI returns to idle.
            bool lockedCont = lockedRecipe != null && lockedRecipe.recipeRef != null && lockedRecipe.recipeRef.requiredItem != null;
            
             if (lockedCont)
             {
                 SetProduceItem(lockedRecipe);
             }

            if (lockedCont)
            {
                StartProduce();
            }
            else
            {
                wasProducing = false;
                CheckUIStuff();
            }
        }
        // With Filled now false, this hides the popup and marks the building as not harvestable.
        CheckFilled();
    }
    public void EnableUI()
    {
        bool enableHoverUIFirst = false;
        if (enableHoverUIFirst && !recipeSelectUI.activeSelf && !hovered)
        {
            if (producing || wasProducing)
            {
                bool pHov = hovered;
                hovered = !pHov;
                EnableHoverUI(hovered);
                DisableAllOtherSameUIs();
                if (!pHov) { return; }
            }
        }

        AudioManager am = AudioManager.instance;
        
        // A building that is producing or full plays the sloshing sound, and one mid-production
        // also splatters in its product's colour; an empty one plays the empty sound.
        if (producing || filled)
        {
            am.PlayAudio_SoundEffect(am.keg_Sloshy, 1, "keg_Sloshy", gameObject, null, false, false, 2);
            if (myRef.isProducing)
            {
                Color col = internalProduce.usableColor;
                Vector3 pos = tTransform.position;
                KegSplatter(pos, col);
            }
        }
        else { am.PlayAudio_SoundEffect(am.keg_Empty, 1, "keg_Empty", gameObject, null, false, false, 2); }

        // Toggles this building's recipe menu and reports the new state to the manager.
        bool recSelectUIActve = recipeSelectUI.activeSelf;
        recipeSelectUI.SetActive(!recSelectUIActve);
        manager.ProductionBuildingMenuOpen(this, !recSelectUIActve);
        // Closing the menu of the multi-selection source also hides the multi-select tab and
        // clears the selection.
        if (recSelectUIActve && manager.buildingTypeSelected == this)
        {
            multiSelectTabHolder.SetActive(false);
            manager.ClearSelectedProductionBuildings();
        }
        // The hover panel may show only while the menu is closed and the pointer is over the
        // building.
        InternalHoverUI(!recipeSelectUI.activeSelf && hovered);
        if (recipeGrid == null)
        {
            RecipeGridSelector recipeChecker = RecipeGridSelector.instance;
            recipeGrid = recipeChecker != null ? recipeChecker : FindAnyObjectByType<RecipeGridSelector>();
        }
        if (recipeGrid != null) { recipeGrid.DisableRecipeGrid(); }

        // Opening this menu closes the menus and hover panels of other buildings.
        if (recipeSelectUI.activeSelf) { DisableAllOtherSameUIs(); }
        if (enableHoverUIFirst && recSelectUIActve)
        {
            hovered = false;
            EnableHoverUI(hovered);
        }
    }
    /// <summary>
    /// Closes the hover panels and recipe menus of every other fermentation building, then those of
    /// the other production building types.
    /// </summary>
    private void DisableAllOtherSameUIs()
    {
        List<FermentationRock> taB= manager.allFermentationRocks;
        if (taB != null && taB.Count > 0)
        {
            foreach (FermentationRock fer in taB)
            {
                if (fer == this) { continue; }
                if (fer.hovered) { fer.DisableThisHoverUI(); }
                var gmObj = fer.recipeSelectUI;
                if (gmObj.activeSelf)
                {
                    gmObj.SetActive(false);
                    // Clearing is skipped while that building is pushing its settings, since the
                    // selection is still being used.
                    if(!fer.currentlySendingInfoToOtherProduceBuildings && manager.buildingTypeSelected == fer)
                    {
                        multiSelectTabHolder.SetActive(false);
                        manager.ClearSelectedProductionBuildings();
                    }
                }
            }
        }
        DisableOtherConflictingUIs();
    }

    //Added these to keep the Ferment recipe UI from opening up at the same time as the Cooking Pot - and then other other type's UIs being disabled
    private void DisableOtherConflictingUIs()
    {
        // The same close pass runs over cooking pots, ovens, windmills, juice barrels and useful
        // barrels from the manager's lists.
        List<CookingPot> tabCP = manager.allCookingpots;
        if (tabCP != null && tabCP.Count > 0)
        {
            foreach (CookingPot tabCPB in tabCP)
            {
                if (tabCPB == this) { continue; }
                if (tabCPB.hovered) { tabCPB.DisableThisHoverUI(); }
                var gmObj = tabCPB.recipeSelectUI;
                if (gmObj.activeSelf) { gmObj.SetActive(false); }
            }
        }

        List<Oven> tabO= manager.allOvens;
        if (tabO != null && tabO.Count > 0)
        {
            foreach (Oven tabCPB in tabO)
            {
                if (tabCPB == this) { continue; }
                if (tabCPB.hovered) { tabCPB.DisableThisHoverUI(); }
                var gmObj = tabCPB.recipeSelectUI;
                if (gmObj.activeSelf) { gmObj.SetActive(false); }
            }
        }
        List<Windmill> tabW= manager.allWindmills;
        if (tabW != null && tabW.Count > 0)
        {
            foreach (Windmill tabCPB in tabW)
            {
                if (tabCPB == this) { continue; }
                if (tabCPB.hovered) { tabCPB.DisableThisHoverUI(); }
                var gmObj = tabCPB.recipeSelectUI;
                if (gmObj.activeSelf) { gmObj.SetActive(false); }
            }
        }
        List<JuiceBarrel> tabJB= manager.allJuicebarrels;
        if (tabJB != null && tabJB.Count > 0)
        {
            foreach (JuiceBarrel tabCPB in tabJB)
            {
                if (tabCPB == this) { continue; }
                if (tabCPB.hovered) { tabCPB.DisableThisHoverUI(); }
                var gmObj = tabCPB.recipeSelectUI;
                if (gmObj.activeSelf) { gmObj.SetActive(false); }
            }
        }
        List<UsefulBarrel> tabUB = manager.allUsefulBarrels;
        if (tabUB != null && tabUB.Count > 0)
        {
            foreach (UsefulBarrel tabCPB in tabUB)
            {
                if (tabCPB == this) { continue; }
                if (tabCPB.hovered) { tabCPB.DisableThisHoverUI(); }
                var gmObj = tabCPB.recipeSelectUI;
                if (gmObj.activeSelf) { gmObj.SetActive(false); }
            }
        }
    }

    /// <summary>
    /// Acts only when filled differs from the last value handled, so repeated calls from Update
    /// cost nothing. currentFill starts false, so an unfilled building does nothing on its first
    /// call.
    /// </summary>
    private void CheckFilled()
    {
        if (currentFill != filled)
        {
            currentFill = filled;
            if (filled)
            {
                popupMain.SetActive(true);
                InternalHoverUI(false);
                // A finished product that ends a limited run switches production off and resets
                // the UI to idle.
                if ((amountOfItemsToProduce <= 0 && !produceInfinite))
                {
                    ForceUIStuff(false);
                    producing = false;
                }
            }
            else
            {
                // On emptying, the hover panel is shown again only if a cycle is active and the
                // pointer is over the building.
                popupMain.SetActive(false); InternalHoverUI((producing || wasProducing) && hovered);
            }
            CheckHarvestableObject();
        }
    }

    /// <summary>
    /// Registers this building with the manager's harvest registry under its GameObject key on the
    /// first call, creating the dictionary and list if they do not exist yet. Later calls set
    /// availableForHarvest on the entry returned by the lookup.
    /// </summary>
    public void CheckHarvestableObject()
    {
        ManagerNullCheck();
        GameObject thisObj = this.gameObject;
        if (manager.findHarvestableObject == null) { manager.findHarvestableObject = new Dictionary<GameObject, Manager.HarvestableObject>(); }
        if (manager.brain_HarvestableObjects == null) { manager.brain_HarvestableObjects = new List<Manager.HarvestableObject>(); }
        if (!manager.findHarvestableObject.TryGetValue(thisObj, out Manager.HarvestableObject hvO))
        {
            Manager.HarvestableObject harvObjR = new Manager.HarvestableObject { scriptToAccess = this, objectRef = thisObj, transformRef = tTransform, availableForHarvest = Filled, currentlyTargeted = false };
            manager.brain_HarvestableObjects.Add(harvObjR);
            manager.findHarvestableObject.Add(thisObj, manager.brain_HarvestableObjects[^1]);
        }
        else
        {
            hvO.availableForHarvest = Filled;
        }
    }

    /// <summary>
    /// Replaces the manager's selection with all production buildings matching this one and shows
    /// the selected count on the multi-select tab.
    /// </summary>
    public void SelectAllOfType()
    {
        ManagerNullCheck();
        multiSelectTabHolder.SetActive(true);
        manager.ClearSelectedProductionBuildings();
        manager.SelectAllProductionBuildings(this);
        multiSelectedBuildingAmountText.SetText(manager.selectProductionBuildings.Count.ToString());
    }
    /// <summary>
    /// Selects the matching buildings connected to this one, starting from the tilemap cell under
    /// myRef.currentPos; the cast to Vector2Int drops the cell's z.
    /// </summary>
    public void SelectConnectedOfType()
    {
        ManagerNullCheck();
        multiSelectTabHolder.SetActive(true);
        Vector3 currPos = myRef.currentPos;
        manager.ClearSelectedProductionBuildings();
        manager.SelectConnectedProductionBuildings((Vector2Int)manager.farmTilemap.WorldToCell(currPos), this);
        multiSelectedBuildingAmountText.SetText(manager.selectProductionBuildings.Count.ToString());
    }

    /// <summary>
    /// EnableUI toggles the menu, so calling this while the menu is open closes it before the
    /// building's interact handler runs.
    /// </summary>
    public void ForceCloseUI()
    {
        EnableUI();
        myRef.Interact();
    }
}
