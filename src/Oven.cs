/*
 * Runs one oven-type production building: the player picks a recipe and a repeat count, the oven
 * asks the Manager for the ingredients, waits for them to be delivered, times the bake and then
 * shows the finished item for harvest. Recipe lists are static, so every Oven shares them.
 * CheckAllRecipes builds the full recipe list once. CheckRecipes then adds the recipes whose
 * ingredients are all unlocked, at most once per frame until LateUpdate clears the flag. The
 * production flow runs StartProductionOfItemViaButton or StartProductionOfItemAtStart, then
 * StartProduce, AddedTheItemToTheBuilding, the Update timer, CheckFilled and Harvest. Harvest
 * either starts the next cycle or stops. Flags such as producing, wasProducing, supplied and
 * filled pass state between these steps and decide what the menu, hover panel, particles and light
 * show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;

public class Oven : MonoBehaviour
{
    /// <summary>
    /// Emitters played by StartAllParticles and stopped by StopAllParticles; null entries are
    /// skipped in both loops.
    /// </summary>
    public List<ParticleSystem> particles = new List<ParticleSystem>();
    /// <summary>
    /// Played together with the other particles, but StopAllParticles stops it only after 8 seconds
    /// through an Invoke of TurnOffSteam. Harvest stops it at once, and ResumeEmission cancels a
    /// pending stop.
    /// </summary>
    public ParticleSystem steamParticle = new ParticleSystem();

    /// <summary>
    /// While set, ProduceInfinitely may toggle even during production; ExternalStart clears it
    /// after the restore.
    /// </summary>
    [HideInInspector] public bool externStart;
    /// <summary>
    /// True only while StartProductionOfItemViaButton copies this oven's settings to the other
    /// selected buildings. DisableAllOtherSameUIs reads it on other ovens before clearing the
    /// selection.
    /// </summary>
    [ReadOnly] public bool currentlySendingInfoToOtherProduceBuildings;
    /// <summary>
    /// Set on a target oven while another oven copies settings into it. It lets ProduceInfinitely
    /// toggle mid-production and stops that target from opening its own menu.
    /// </summary>
    [ReadOnly] public bool recievingInfoFromBuilding;
    /// <summary>
    /// When true, the remaining count is not decremented on supply, and Harvest starts a new cycle
    /// whatever amountOfItemsToProduce holds.
    /// </summary>
    [ReadOnly] public bool produceInfinite;

    /// <summary>
    /// producing is the player's on/off toggle; wasProducing records that StartProduce has begun a
    /// cycle, which can still be in flight after producing is switched off.
    /// </summary>
    [ReadOnly] public bool producing;
    [ReadOnly] public bool wasProducing;
    /// <summary>
    /// All ingredients have arrived; Update advances the timer only while this is true and filled
    /// is false.
    /// </summary>
    [ReadOnly] public bool supplied;
    /// <summary>
    /// Read by StartProductionOfItemViaButton to decide whether a resumed cycle must request its
    /// ingredients again; cleared when the last ingredient arrives.
    /// </summary>
    [ReadOnly] public bool personOnTheWayToSupplyRequestedItem;

    //used to help calculate when the item is filled
    bool currentFill;

    [ReadOnly]
    [SerializeField] bool filled;
    public bool Filled { get => filled; set => filled = value; }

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

    public UnityEngine.Rendering.Universal.Light2D lightWhileProducing;

    /// <summary>
    /// Shared by every Oven and filled once, from the building data of the first oven that runs
    /// CheckAllRecipes; later ovens reuse it unless it is still empty.
    /// </summary>
    public static List<StoredRecipe> allItemsWithRecipesOfThisType;
    /// <summary>
    /// Shared, grow-only list of unlocked recipes; currentlySelectedRecipe and
    /// currentlyLockedRecipe are indices into it, so its order must not change.
    /// </summary>
    public static List<StoredRecipe> availableRecipes;
    /// <summary>
    /// Membership set for availableRecipes so CheckRecipes never adds the same StoredRecipe twice.
    /// </summary>
    public static Dictionary<StoredRecipe, bool> availableRecipesDict = new();
    /// <summary>
    /// Lets CheckRecipes do its scan once per frame for all ovens; LateUpdate clears it.
    /// </summary>
    public static bool checkedRecipesThisFrame;
    /// <summary>
    /// Pool of side-menu requirement images reused by SelectRecipe: slot 0 holds the main required
    /// item, slot i+1 holds additional requirement i.
    /// </summary>
    List<Image> allSpawnedRequirementExtendedObs = new List<Image>(10);

    /// <summary>
    /// Sprite plus the two translator keys, so RequirementSpriteSwapper can switch the icon and its
    /// label together.
    /// </summary>
    public class SpriteWithTranslation
    {
        public Sprite sprite;
        public string baseID;
        public string secondID;
    }
    /// <summary>
    /// Rebuilt by SelectRecipe only for recipes that have additional requirements;
    /// RequirementSpriteSwapper cycles through it.
    /// </summary>
    List<SpriteWithTranslation> requirementSpritesBelongingToThisItem = new List<SpriteWithTranslation>(10);


    /// <summary>
    /// Index into availableRecipes, wrapped by SelectRecipe. currentlyLockedRecipe stores the
    /// selected index at the moment CreateLockedRecipe makes a new lock; -1 makes
    /// StartProductionOfItemAtStart build the lock from internalProduce instead.
    /// </summary>
    [ReadOnly] public int currentlySelectedRecipe;
    [ReadOnly] public int currentlyLockedRecipe;

    [ReadOnly] public string storedRecipeID;

    [ReadOnly]
    [SerializeField] Sprite iconOfItemToProduce;

    [ReadOnly] public Item producedItemRef;
    [ReadOnly] public Item requiredItemRef;

    /// <summary>
    /// Cycles left in the current run: copied from playerSetItemProductionCount when production is
    /// switched on, lowered by one per completed supply unless infinite. The player count itself
    /// stays between 1 and 99.
    /// </summary>
    public int amountOfItemsToProduce = 1;
    public int playerSetItemProductionCount = 1;


    [SerializeField] GameObject popupMain;
    [SerializeField] Image popupIcon;

    [SerializeField] RectTransform sideRecipeMenu;
    [SerializeField] RectTransform sideRecipePopoutButton;
    [SerializeField] GameObject recipeRequirementExtendedPrefab;

    /// <summary>
    /// targetParticleTime is drawn between 5 and 30 seconds by ParticleTimeSet.
    /// </summary>
    float particleTimer;
    float targetParticleTime;
    /// <summary>
    /// Seconds baked so far in this cycle; it resets to 0 when it reaches juiceTime and is passed
    /// to the hover tracker as progress.
    /// </summary>
    public float timer;


    /// <summary>
    /// The bake length, taken from recipe.recipeRef.productionTime when the last ingredient
    /// arrives.
    /// </summary>
    [ReadOnly] public float juiceTime;
    /// <summary>
    /// Ingredients still to be delivered, kept in the same order as waitingItems so that one index
    /// removes the matching entry from both lists.
    /// </summary>
    [ReadOnly] public List<Item> allRequiredNonSuppliedItems = new List<Item>();

    /// <summary>
    /// When non-empty, StartProduce requests exactly these items instead of the recipe's list and
    /// then empties it.
    /// </summary>
    [ReadOnly] public List<Item> allPassedInRequiredItemsFromSave = new List<Item>();

    [ReadOnly] public List<Sprite> waitingItems = new List<Sprite>();

    public float remainingTimeOnProduction { get => currentProductionTimer; set => currentProductionTimer = value; }
    public BuildingRef myRef;

    float currentProductionTimer;

    /// <summary>
    /// While itemRef is set, Update does nothing; AddedTheItemToTheBuilding replaces this with a
    /// fresh RequestedItem.
    /// </summary>
    [ReadOnly] public Manager.RequestedItem request;
    Manager manager;
    /// <summary>
    /// Set when supply completes, or restored at start; Harvest spawns it and then clears it.
    /// </summary>
    [ReadOnly] public Item internalProduce; //simply used for the requiring and spawn function, helps in spawning the produced item on the Around tiles of the building instead of at every tile it's corners register as being in
    /// <summary>
    /// Snapshot of the recipe taken when production starts, so that browsing other recipes does not
    /// change what is baked; recipe is the one shown in the menu.
    /// </summary>
    [ReadOnly] public StoredRecipe lockedRecipe;
    [ReadOnly] public StoredRecipe recipe;
    /// <summary>
    /// LateUpdate gives this child the inverse of the building's scale, e.g. a building scale of 2
    /// becomes 0.5, so its contents keep their on-screen size.
    /// </summary>
    public Transform antiScaleTransform;

    /// <summary>
    /// Set by BaseStart so that a second Start does not run the setup again.
    /// </summary>
    bool started;

    public GameObject hoverUI;
    public CurrentlyProducing hoverProducingTracker;

    public Button infiniteButton;
    public ButtonHover infiniteHover;

    public Transform tTransform;

    public bool needsCheckRecipeOnGrid;

    RecipeGridSelector recipeGrid;

    #region Start
    /// <summary>
    /// Looks up the Manager only when none is cached, preferring the singleton; returns true only
    /// when it had to look one up.
    /// </summary>
    bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        else { return false; }
    }
    /// <summary>
    /// Caches the transform and the hover tracker before any Start or ExternalStart reads them.
    /// </summary>
    private void Awake()
    {
        tTransform = transform;

        if (hoverProducingTracker == null) { hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>(); }
    }

    /// <summary>
    /// The Manager must be resolved first, since CheckRecipes reads its unlocked-item dictionary.
    /// The recipe setup must come before the UI refresh because changeProduceAmount and
    /// CheckUIStuff only display values.
    /// </summary>
    void Start()
    {
        ManagerNullCheck();

        //This stops another base start in case setting up the building calls a start of it's own.
        //Can be removed but just a safety measure
        if (started) { return; }

        BaseStart();
        changeProduceAmount();
        CheckUIStuff();
        CheckFilled();
    }

    /// <summary>
    /// Restores a building after loading: it repeats the setup, then resumes whatever production
    /// the restored flags describe. isProducing is true only for a supplied, unfilled cycle, e.g.
    /// supplied=true, filled=false, wasProducing=true gives true, while filled=true gives false.
    /// </summary>
    public void ExternalStart()
    {
        BaseStart();
        CheckUIStuff();
        CheckFilled();
        StartProductionOfItemAtStart();
        myRef.isProducing = supplied && !Filled && (producing || wasProducing);
        externStart = false;
    }
    /// <summary>
    /// Refreshes the unlocked recipes before opening the shared grid so it lists current unlocks,
    /// then highlights the output item of the recipe shown here.
    /// </summary>
    public void OpenUpRecipeSelectGrid()
    {
        if (recipeGrid == null)
        {
            RecipeGridSelector instance = RecipeGridSelector.instance;
            recipeGrid = instance != null ? instance : FindAnyObjectByType<RecipeGridSelector>();
        }

        CheckRecipes();

        recipeGrid.EnableRecipeGrid(this, myRef.dataRef, tTransform.position);
        recipeGrid.HighlightExternalSelectedRecipe(this, recipe.itemHoldingRecipe);
    }

    /// <summary>
    /// Scans every loaded item once and keeps the first crafting recipe whose building matches this
    /// oven's data. If no item matches, the list stays empty and the scan repeats on the next call.
    /// </summary>
    public void CheckAllRecipes()
    {
        if (allItemsWithRecipesOfThisType == null || allItemsWithRecipesOfThisType.Count <= 0) {
            BuildingData currentBuilding = myRef.dataRef;

            allItemsWithRecipesOfThisType = new List<StoredRecipe>();

            //add all recipes to "availableRecipes" that have our needed building in their craftingRecipe
            foreach (Item item in SaveManager.allLoadedItemsFromResources)
            {
                List<Item.CraftingRecipe> recipes = item.recipes;

                if (recipes?.Count > 0)
                {
                    Item.CraftingRecipe recipe = recipes.Find(x => x.buildingUsedToCraft == currentBuilding);

                    if (recipe != null)
                    {
                        StoredRecipe newStoredRecipe = new StoredRecipe { recipeRef = recipe, itemHoldingRecipe = item};

                        allItemsWithRecipesOfThisType.Add(newStoredRecipe);
                    }
                }
            }
        }

        CheckRecipes();
    }
    /// <summary>
    /// CheckAllRecipes must come first because SwapRecipe indexes into availableRecipes, which
    /// CheckRecipes fills from the list it builds.
    /// </summary>
    private void BaseStart()
    {
        CheckAllRecipes();
        SwapRecipe();

        ParticleTimeSet();

        started = true;
    }
    #endregion
    /// <summary>
    /// While producing, the toggle is ignored unless a restore or another oven is driving it. The
    /// -999 step always drops below 1 and wraps, e.g. 5 - 999 = -994 becomes 99.
    /// </summary>
    public void ProduceInfinitely()
    {
        if (!externStart && !recievingInfoFromBuilding)
        {
            if (producing) { return; }
        }

        produceInfinite = !produceInfinite;
        changeProduceAmount(-999);
        CheckUIStuff();
    }
    /// <summary>
    /// Idle ovens skip everything. A non-empty request pauses the bake. Otherwise CheckFilled
    /// reacts to the previous frame's change before the timer advances.
    /// </summary>
    private void Update()
    {
        if (!producing && !wasProducing) { return; }

        if (request == null) { request = new Manager.RequestedItem(); }
        if (request.itemRef != null) { return; }

        CheckFilled();

        if (!filled && supplied)
        {
            float dTimer = Time.deltaTime;
            timer += dTimer;

            // The first frame past juiceTime sets filled; the next frame's CheckFilled then shows
            // the popup and stops the effects.
            if (timer >= juiceTime)
            {
                timer = 0;
                filled = true;
                myRef.isProducing = false;
            }
        }
    }

    /// <summary>
    /// Emits 5 or 7 bubble particles, each with 50% chance, 0.35 units above pos in the given
    /// colour.
    /// </summary>
    void KegBubbles(Vector3 pos, Color usableColor)
    {
        manager.EmitParticles(manager.particle_kegBubbles, UnityEngine.Random.value <= 0.5f ? 5 : 7, pos + new Vector3(0,0.35f,0), usableColor, usableColor);
    }
    /// <summary>
    /// Emits 3 or 5 splatter particles, each with 50% chance, 0.35 units below pos; EnableUI uses
    /// this when the menu is toggled during production.
    /// </summary>
    void KegSplatter(Vector3 pos, Color usableColor)
    {
        manager.EmitParticles(manager.particle_kegSplatter, UnityEngine.Random.value <= 0.5f ? 3 : 5, pos - new Vector3(0, 0.35f, 0), usableColor, usableColor);
    }
    /// <summary>
    /// The first oven to reach LateUpdate clears the shared flag, so the next frame's CheckRecipes
    /// scans again.
    /// </summary>
    private void LateUpdate()
    {
        if (checkedRecipesThisFrame)
        {
            checkedRecipesThisFrame = false;
        }

        // Returns only when the building is not both producing and wasProducing, and is also
        // neither filled nor supplied.
        if (!producing || !wasProducing)
        {
            if (!Filled && !supplied)
            {
                return;
            }
        }

        Vector3 newScale = tTransform.localScale;
        // Inverse scale per axis, e.g. localScale (2, 0.5) gives (0.5, 2); z stays 1.
        antiScaleTransform.localScale = new Vector3(1f / newScale.x,1f / newScale.y, 1f);
    }
    void ParticleTimeSet()
    {
        targetParticleTime = UnityEngine.Random.Range(5f, 30f);
    }
    
    #region Recipe stuff

    /// <summary>
    /// direction is -1 or +1 for the arrows and 0 to re-show the current index; SelectRecipe does
    /// the wrapping.
    /// </summary>
    public void SwapRecipe(int direction = 0)
    {
        CheckRecipes();
        SelectRecipe(currentlySelectedRecipe + direction);

        RecipeGridSelector instance = RecipeGridSelector.instance;
        if (instance != null) { instance.HighlightExternalSelectedRecipe(this, recipe.itemHoldingRecipe); }
    }

    Coroutine swapRoutine;
    Coroutine midProduceRoutine;

    /// <summary>
    /// Every 0.6 s, which is 30 ticks of 0.02 s, shows the next sprite and label, e.g. with 3
    /// entries it shows 0, 1, 2, 0. It loops until stopped, resets when the list is empty, and logs
    /// exceptions without ending.
    /// </summary>
    IEnumerator RequirementSpriteSwapper(Image passInImageToUse, Translator translator = null, ButtonHover hoverer = null)
    {
        int index = 0;
        float timer = 0;
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            try
            {
                bool allOK = requirementSpritesBelongingToThisItem != null;
                int count = allOK ? requirementSpritesBelongingToThisItem.Count : 0;

                if (allOK && count > 0)
                {
                    timer += 0.02f;

                    if (timer >= 0.6f)
                    {
                        timer = 0;
                        if (index >= count)
                        {
                            index = 0;
                        }

                        var tempSprite = requirementSpritesBelongingToThisItem[index];
                        if (passInImageToUse != null) { passInImageToUse.sprite = tempSprite.sprite; }
                        if (translator != null)
                        {
                            translator.storeBaseKey = tempSprite.baseID;
                            translator.partTwoKey = tempSprite.secondID;
                            translator.ReloadKey();
                            if (hoverer != null)
                            {
                                // Re-running Hover while the pointer is over the slot refreshes
                                // any hover text for the new label.
                                if (hoverer.hovered)
                                {
                                    hoverer.Hover();
                                }
                            }
                        }
                        // Advancing after the display means the next tick shows the following
                        // entry; the wrap above covers a list that shrank since the last tick.
                        if (++index >= count)
                        {
                            index = 0;
                        }
                    }
                }
                else
                {
                    index = 0;
                    timer = 0;
                }
            }
            catch (Exception ex)
            {
                Debug.Log("RequirementSpriteSwapper error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Same 0.6 s cycling as RequirementSpriteSwapper, but over waitingItems, which
    /// AddedTheItemToTheBuilding shrinks as ingredients arrive.
    /// </summary>
    IEnumerator WaitingSpriteSwapper(Image passInImageToUse)
    {
        int index = 0;
        float timer = 0;
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            try
            {
                bool allOK = waitingItems != null;
                int count = allOK ? waitingItems.Count : 0;

                if (allOK && count > 0)
                {
                    timer += 0.02f;

                    if (timer >= 0.6f)
                    {
                        timer = 0;
                        if (index >= count)
                        {
                            index = 0;
                        }

                        if (passInImageToUse != null) { passInImageToUse.sprite = waitingItems[index]; }

                        if (++index >= count)
                        {
                            index = 0;
                        }
                    }
                }
                else
                {
                    index = 0;
                    timer = 0;
                }
            }
            catch (Exception ex)
            {
                Debug.Log("WaitingSpriteSwapper error: " + ex.Message);
            }
        }
    }
    /// <summary>
    /// Wraps the index into availableRecipes, e.g. with 4 recipes 4 becomes 0 and -1 becomes 3. It
    /// then shows the requirement and output, lays out the side list of extra requirements, and
    /// finally stores the choice in the recipe field.
    /// </summary>
    public void SelectRecipe(int recipeIndex)
    {
        currentlySelectedRecipe = recipeIndex;


        int count = availableRecipes.Count;
        if (currentlySelectedRecipe >= count)
        {
            currentlySelectedRecipe = 0;
        }
        else if (currentlySelectedRecipe < 0)
        {
            currentlySelectedRecipe = count - 1;
        }

        // With an empty list the index is still clamped first (it becomes -1) and nothing is
        // displayed.
        if (availableRecipes.Count <= 0)
        {
            return;
        }

        StoredRecipe recipe = availableRecipes[currentlySelectedRecipe];
        Item.CraftingRecipe rec = recipe.recipeRef;

        Item requirementItem = rec.requiredItem;
        Item outputItem = recipe.itemHoldingRecipe;

        // The previous cycle must stop before its sprite list is rebuilt below.
        if (swapRoutine != null) { StopCoroutine(swapRoutine); }

        requirementSlot.sprite = requirementItem.displaySpriteUI != null ? requirementItem.displaySpriteUI : requirementItem.displaySprite;
        outputSlot.sprite = outputItem.displaySpriteUI != null ? outputItem.displaySpriteUI : outputItem.displaySprite;

        List<Item> allAdditionalRequirements = rec.requiredItems_Additional;
        if (allAdditionalRequirements != null && allAdditionalRequirements.Count > 0)
        {
            requirementSpritesBelongingToThisItem.Clear();
            // Images stack downward from startYPos, e.g. with height 10 slot 0 sits at -(1.5 +
            // 10)/2 = -5.75 and additional requirement i at -5.75 - 10 * (i + 1).
            float buildingMainImageYCut = 1.5f;

            Vector2 sizeDelte = recipeRequirementExtendedPrefab.GetComponent<RectTransform>().sizeDelta;
            float startYPos = -((buildingMainImageYCut + sizeDelte.y) / 2);
            int usedIndex = -1;
            // Slot 0 is the recipe's main required item; an existing pooled image is reused,
            // otherwise one is created and added to the pool.
            if (allSpawnedRequirementExtendedObs.Count > 0)
            {
                usedIndex = 0;
                Item currItem = requirementItem;
                Image usableImage = allSpawnedRequirementExtendedObs[0];
                usableImage.gameObject.SetActive(true);
                usableImage.sprite = currItem.displaySpriteUI != null ? currItem.displaySpriteUI : currItem.displaySprite;
                usableImage.rectTransform.anchoredPosition = new Vector2(0, startYPos);
                Translator translator = usableImage.GetComponent<Translator>();
                Manager.ReturnBaseNSecondaryTranslateKeys(currItem, out string tempBase, out string tempSecond);
                translator.storeBaseKey = tempBase;
                translator.partTwoKey = tempSecond;
                translator.ReloadKey();

                SpriteWithTranslation data = new SpriteWithTranslation
                {
                    sprite = currItem.displaySpriteUI != null ? currItem.displaySpriteUI : currItem.displaySprite,
                    baseID = tempBase,
                    secondID = tempSecond
                };
                requirementSpritesBelongingToThisItem.Add(data);
            }
            else
            {
                usedIndex = 0;
                Item currItem = requirementItem;
                GameObject newObj = Instantiate(recipeRequirementExtendedPrefab, sideRecipeMenu);
                newObj.SetActive(true);
                Image usableImage = newObj.GetComponent<Image>();
                usableImage.sprite = currItem.displaySpriteUI != null ? currItem.displaySpriteUI : currItem.displaySprite;
                usableImage.rectTransform.anchoredPosition = new Vector2(0, startYPos);
                Translator translator = newObj.GetComponent<Translator>();
                Manager.ReturnBaseNSecondaryTranslateKeys(currItem, out string tempBase, out string tempSecond);
                translator.storeBaseKey = tempBase;
                translator.partTwoKey = tempSecond;
                translator.ReloadKey();

                SpriteWithTranslation data = new SpriteWithTranslation
                {
                    sprite = currItem.displaySpriteUI != null ? currItem.displaySpriteUI : currItem.displaySprite,
                    baseID = tempBase,
                    secondID = tempSecond
                };
                requirementSpritesBelongingToThisItem.Add(data);
                allSpawnedRequirementExtendedObs.Add(usableImage);
            }

            // Each extra requirement goes in slot i + 1, reusing pool entries when the pool is
            // long enough.
            for (int i = 0; i < allAdditionalRequirements.Count; i++)
            {
                Item currItem = allAdditionalRequirements[i];
                usedIndex = i + 1;
                if (allSpawnedRequirementExtendedObs.Count > i + 1)
                {
                    Image usableImage = allSpawnedRequirementExtendedObs[i + 1];
                    usableImage.gameObject.SetActive(true);
                    usableImage.sprite = currItem.displaySpriteUI != null ? currItem.displaySpriteUI : currItem.displaySprite;
                    usableImage.rectTransform.anchoredPosition = new Vector2(0, startYPos - (sizeDelte.y * (i + 1)));
                    Translator translator = usableImage.GetComponent<Translator>();
                    Manager.ReturnBaseNSecondaryTranslateKeys(currItem, out string tempBase, out string tempSecond);
                    translator.storeBaseKey = tempBase;
                    translator.partTwoKey = tempSecond;
                    translator.ReloadKey();

                    SpriteWithTranslation data = new SpriteWithTranslation
                    {
                        sprite = currItem.displaySpriteUI != null ? currItem.displaySpriteUI : currItem.displaySprite,
                        baseID = tempBase,
                        secondID = tempSecond
                    };
                    requirementSpritesBelongingToThisItem.Add(data);
                }
                else
                {
                    GameObject newObj = Instantiate(recipeRequirementExtendedPrefab, sideRecipeMenu);
                    newObj.SetActive(true);
                    Image usableImage = newObj.GetComponent<Image>();
                    usableImage.sprite = currItem.displaySpriteUI != null ? currItem.displaySpriteUI : currItem.displaySprite;
                    usableImage.rectTransform.anchoredPosition = new Vector2(0, startYPos - (sizeDelte.y * (i + 1)));
                    Translator translator = newObj.GetComponent<Translator>();
                    Manager.ReturnBaseNSecondaryTranslateKeys(currItem, out string tempBase, out string tempSecond);
                    translator.storeBaseKey = tempBase;
                    translator.partTwoKey = tempSecond;
                    translator.ReloadKey();

                    SpriteWithTranslation data = new SpriteWithTranslation
                    {
                        sprite = currItem.displaySpriteUI != null ? currItem.displaySpriteUI : currItem.displaySprite,
                        baseID = tempBase,
                        secondID = tempSecond
                    };
                    requirementSpritesBelongingToThisItem.Add(data);
                    allSpawnedRequirementExtendedObs.Add(usableImage);
                }
            }

            // Pool images beyond the last used slot stay in the pool but are hidden for recipes
            // with fewer requirements.
            for (int i = 0; i < allSpawnedRequirementExtendedObs.Count; i++)
            {
                Image usableImage = allSpawnedRequirementExtendedObs[i];
                if (i > usedIndex)
                {
                    usableImage.gameObject.SetActive(false);
                }
            }

            // Menu height covers all used slots plus padding, e.g. two additional items: usedIndex
            // 2 gives 6 + 10 * 3 + 1.5 = 37.5 with height 10.
            int currentSpriteHeight = usedIndex + 1;
            Vector2 rectSize = sideRecipeMenu.sizeDelta;
            sideRecipeMenu.sizeDelta = new Vector2(rectSize.x, 6 + (sizeDelte.y * (currentSpriteHeight)) + (buildingMainImageYCut));

            sideRecipeMenu.gameObject.SetActive(true);
            sideRecipePopoutButton.gameObject.SetActive(true);

            if (requirementHoverer == null) { requirementHoverer = requirementSlot.GetComponent<ButtonHover>(); }
            // Starts cycling on the main slot; its first change comes 0.6 s after the main item's
            // keys are set below.
            swapRoutine = StartCoroutine(RequirementSpriteSwapper(requirementSlot, requirementTranslator, requirementHoverer));
        }
        else
        {
            sideRecipeMenu.gameObject.SetActive(false);
            sideRecipePopoutButton.gameObject.SetActive(false);
        }

        if (requirementTranslator != null)
        {
            Manager.ReturnBaseNSecondaryTranslateKeys(requirementItem, out string baseKey, out string secondKey);
            requirementTranslator.storeBaseKey = baseKey;
            requirementTranslator.partTwoKey = secondKey;
            requirementTranslator.ReloadKey();
        }
        if (outputTranslator != null)
        {
            Manager.ReturnBaseNSecondaryTranslateKeys(outputItem, out string baseKey, out string secondKey);
            outputTranslator.storeBaseKey = baseKey;
            outputTranslator.partTwoKey = secondKey;
            outputTranslator.ReloadKey();
        }

        // The local recipe shadows the field, so the selection is stored here, after all display
        // work.
        this.recipe = recipe;
    }
    /// <summary>
    /// Adds each recipe whose main and additional required items are all keys in the Manager's
    /// unlocked-item dictionary. It runs at most once per frame across all ovens and never removes
    /// a recipe once added.
    /// </summary>
    void CheckRecipes()
    {
        ManagerNullCheck();

        if (checkedRecipesThisFrame && availableRecipes != null)
        {
            return;
        }

        if (availableRecipes == null)
        {
            availableRecipes = new List<StoredRecipe>();
        }

        //grab our dictionary of unlocked items
        var itemListDict = manager.allUnlockedItemDict;

        foreach (StoredRecipe groupsRecipe in allItemsWithRecipesOfThisType)
        {
            Item.CraftingRecipe recipe = groupsRecipe.recipeRef;
            if (itemListDict.TryGetValue(recipe.requiredItem, out bool _))
            {
                var requirements = recipe.requiredItems_Additional;
                if (requirements != null && requirements.Count > 0)
                {
                    bool hasUnlockedAllItems = true;
                    foreach (var item in requirements)
                    {
                        if (!itemListDict.TryGetValue(item, out bool _))
                        {
                            hasUnlockedAllItems = false;
                            break;
                        }
                    }
                    if (!hasUnlockedAllItems) { continue; }
                }

                if (!availableRecipesDict.TryGetValue(groupsRecipe, out bool _))
                {
                    availableRecipes.Add(groupsRecipe);
                    availableRecipesDict.TryAdd(groupsRecipe, true);
                    continue;
                }
            }
        }

        checkedRecipesThisFrame = true;
    }

    #endregion
    /// <summary>
    /// Keeps the count in 1..99 by wrapping, e.g. 97 + 5 = 102 becomes 1, and 1 - 1 = 0 becomes 99.
    /// The text shows the result as "x" plus the number.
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

        string newText = $"x{playerSetItemProductionCount.ToString()}";
        produceText.SetText(newText);
        produceOverlayText.SetText(newText);
    }

    /// <summary>
    /// Whatever recipe is passed, the fields are filled from lockedRecipe. An incomplete argument
    /// first makes CreateLockedRecipe lock the displayed recipe, and with no lock nothing changes.
    /// </summary>
    void SetProduceItem(StoredRecipe pRecipe)
    {
        try
        {
            if (pRecipe == null || pRecipe.itemHoldingRecipe == null || pRecipe.recipeRef.requiredItem == null) { CreateLockedRecipe(); }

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
            iconOfItemToProduce = (producedItemRef.displaySpriteUI != null ? producedItemRef.displaySpriteUI : producedItemRef.displaySprite);

            popupIcon.sprite = iconOfItemToProduce;
        }
        catch (Exception ex)
        {
            // Reports the line number of the last frame of the exception's stack trace with the
            // message.
            System.Diagnostics.StackTrace SpriteSwapperStackTrace = new System.Diagnostics.StackTrace(ex, true);

            var lineNumber = SpriteSwapperStackTrace.GetFrame(SpriteSwapperStackTrace.FrameCount - 1).GetFileLineNumber();
            Debug.LogError($"Error SetProduceItem in Ferment : Error, (source:{lineNumber}) " + ex.Message);
        }
    }

    /// <summary>
    /// Toggles production. Switching off only refreshes the UI, and it forgets internalProduce when
    /// no cycle is in flight. Switching on locks the count, closes the recipe grid and requests
    /// ingredients. When this oven is the multi-select source, it also pushes its settings to every
    /// other selected Oven.
    /// </summary>
    public void StartProductionOfItemViaButton()
    {
        producing = !producing;

        if (!producing)
        {
            if (!wasProducing) { internalProduce = null; }
            CheckUIStuff();
            return;
        }

        amountOfItemsToProduce = playerSetItemProductionCount;

        CheckUIStuff();

        RecipeGridSelector instance = RecipeGridSelector.instance != null ? RecipeGridSelector.instance : FindAnyObjectByType<RecipeGridSelector>();

        if (instance != null)
        {
            instance.DisableRecipeGrid();
        }

        // && binds first: request anew when no cycle was in flight, or when one was but nothing is
        // being delivered and nothing has been supplied; otherwise resume only the effects.
        if (!wasProducing || wasProducing && !personOnTheWayToSupplyRequestedItem && !supplied)
        {
            CreateLockedRecipe();
            SetProduceItem(lockedRecipe);
            StartProduce();
        }
        else
        {
            EnableParticles();
        }


        //if a "productBuilding" is selected perform recursive calls to all the "productBuildings" in (currently) the scene
        var building = manager.buildingTypeSelected as Oven;
        // Targets see buildingTypeSelected pointing at this oven, not themselves, so their own
        // calls below do not propagate again.
        if (building != null && building == this)
        {
            currentlySendingInfoToOtherProduceBuildings = true;
            foreach (var mono in manager.selectProductionBuildings)
            {
                var script = mono as Oven;
                if (script != null && script != this)
                {
                    script.recievingInfoFromBuilding = true;

                    // A producing target is switched off first so the later call switches it back
                    // on with the copied settings.
                    if (script.producing)
                    {
                        script.StartProductionOfItemViaButton();
                    }

                    // Clicks the target's infinite button, shown first, so its own handlers run;
                    // if that reaches ProduceInfinitely, recievingInfoFromBuilding lets it toggle.
                    if (script.produceInfinite != produceInfinite)
                    {
                        script.infiniteButton.gameObject.SetActive(produceInfinite);
                        script.infiniteButton.onClick.Invoke();
                    }
                    else
                    {
                        if (script.infiniteHover == null) { script.infiniteHover = script.infiniteButton.GetComponent<ButtonHover>(); }
                        // Values already match, so only the button's faded look is forced to
                        // agree.
                        if (script.infiniteHover.fadeToggled != produceInfinite)
                        {
                            script.infiniteHover.ignoreFadeIgnore = true;
                            script.infiniteHover.ToggleFadeForce();
                            script.infiniteHover.ignoreFadeIgnore = false;
                        }
                    }

                    script.currentlySelectedRecipe = currentlySelectedRecipe;
                    script.playerSetItemProductionCount = playerSetItemProductionCount;
                    script.SwapRecipe();
                    script.StartProductionOfItemViaButton();
                    script.recievingInfoFromBuilding = false;
                }
            }
            currentlySendingInfoToOtherProduceBuildings = false;
        }
        // Only the oven the player clicked opens or closes its menu.
        if (!recievingInfoFromBuilding)
        {
            EnableUI();
        }
    }

    /// <summary>
    /// Locks the displayed recipe when there is no lock or the lock makes a different item.
    /// Re-locking the same item keeps the existing lock and currentlyLockedRecipe unchanged.
    /// </summary>
    void CreateLockedRecipe()
    {
        if (lockedRecipe == null ||
            (lockedRecipe != null && (lockedRecipe.itemHoldingRecipe == null || lockedRecipe.itemHoldingRecipe != recipe.itemHoldingRecipe)))
        {
            lockedRecipe = new StoredRecipe
            {
                itemHoldingRecipe = recipe.itemHoldingRecipe,
                recipeRef = recipe.recipeRef
            };

            currentlyLockedRecipe = currentlySelectedRecipe;
        }
    }

    /// <summary>
    /// Rebuilds production after loading. It syncs the infinite button, fills missing recipe
    /// references from saved indices or the produced item, then either restarts ingredient requests
    /// or only resumes effects for an already supplied cycle.
    /// </summary>
    void StartProductionOfItemAtStart()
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
        catch (Exception)
        {
            Debug.Log("Error forcing hover of infinite button.");
        }

        if (!producing && !wasProducing && !supplied)
        {
            return;
        }

        if (internalProduce == null && internalProduce == null)
        {
            // Fallback order: produced item, then the locked recipe's item, then the displayed
            // recipe's item.
            internalProduce = producedItemRef != null ? producedItemRef : lockedRecipe != null && lockedRecipe.itemHoldingRecipe != null ? lockedRecipe.itemHoldingRecipe :
                recipe != null && recipe.itemHoldingRecipe != null ? recipe.itemHoldingRecipe : null;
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
            // A saved lock index is reused directly; otherwise a lock is built from
            // internalProduce with the recipe data still at hand.
            lockedRecipe = currentlyLockedRecipe != -1 ? availableRecipes[currentlyLockedRecipe] : new StoredRecipe { itemHoldingRecipe = internalProduce, recipeRef = lockedRecipe != null ? lockedRecipe.recipeRef : recipe.recipeRef };
        }

        // With nothing to produce the saved state cannot continue, so all production flags reset.
        if (internalProduce == null)
        {
            this.wasProducing = false;
            this.supplied = false;
            this.producing = false;
            CheckUIStuff();
            return;
        }

        SetProduceItem(lockedRecipe);
        iconOfItemToProduce = lockedRecipe.itemHoldingRecipe.displaySpriteUI != null ? lockedRecipe.itemHoldingRecipe.displaySpriteUI : lockedRecipe.itemHoldingRecipe.displaySprite;
        popupIcon.sprite = iconOfItemToProduce;

        // Requests go out again unless a cycle was in flight and already supplied, e.g.
        // wasProducing=true, supplied=true only resumes particles and light.
        if (!wasProducing || (producing || wasProducing) && !supplied)
        {
            StartProduce();
        }
        else
        {
            EnableParticles();
        }
    }

    /// <summary>
    /// Asks the Manager for every ingredient and records each as outstanding with a waiting sprite.
    /// Items restored from a save are used if present; otherwise it uses the recipe at
    /// currentlySelectedRecipe. It then restarts the waiting-sprite cycle and sets wasProducing.
    /// </summary>
    void StartProduce()
    {
        if (allPassedInRequiredItemsFromSave != null && allPassedInRequiredItemsFromSave.Count > 0)
        {
            waitingItems.Clear();
            int tempAmount = allPassedInRequiredItemsFromSave.Count;
            for (int i = 0; i < tempAmount; i++)
            {
                Item currItem = allPassedInRequiredItemsFromSave[i];
                manager.RequestItemAtBuilding(currItem, myRef, out Manager.RequestedItem request);
                allRequiredNonSuppliedItems.Add(currItem);
                waitingItems.Add(currItem.displaySpriteUI != null ? currItem.displaySpriteUI : currItem.displaySprite);
            }
            allPassedInRequiredItemsFromSave.Clear();
        }
        else
        {
            if (allRequiredNonSuppliedItems != null)
            {
                allRequiredNonSuppliedItems.Clear();
                bool allRemoved = true;
                // Removing from a list inside foreach invalidates the enumerator, so each removal
                // breaks out and the scan restarts until a full pass finds no request from this
                // building.
                while (allRemoved)
                {
                    List<Manager.RequestedItem> itemList = manager.itemsRequested;
                    allRemoved = false;
                    foreach (var item in itemList)
                    {
                        if (item != null)
                        {
                            if (item.buildingWhoRequested == myRef)
                            {
                                manager.itemsRequested.Remove(item);
                                allRemoved = true;
                                break;
                            }
                        }
                    }
                }
            }

            waitingItems.Clear();
            manager.RequestItemAtBuilding(requiredItemRef, myRef, out Manager.RequestedItem request);
            allRequiredNonSuppliedItems.Add(requiredItemRef);
            waitingItems.Add(requiredItemRef.displaySpriteUI != null ? requiredItemRef.displaySpriteUI : requiredItemRef.displaySprite);

            List<Item> allRequirements = availableRecipes[currentlySelectedRecipe].recipeRef.requiredItems_Additional;
            if (allRequirements.Count > 0)
            {
                foreach (var item in allRequirements)
                {
                    manager.RequestItemAtBuilding(item, myRef, out Manager.RequestedItem
                        request2);
                    allRequiredNonSuppliedItems.Add(item);
                    waitingItems.Add(item.displaySpriteUI != null ? item.displaySpriteUI : item.displaySprite);
                }
            }
        }

        if (hoverProducingTracker == null) { hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>(); }

        // Any earlier waiting cycle is stopped; a new one runs only when at least one item is
        // awaited.
        if (waitRoutine != null) { StopCoroutine(waitRoutine); waitRoutine = null; }
        if (waitingItems != null && waitingItems.Count >= 1)
        {
            waitRoutine = StartCoroutine(WaitingSpriteSwapper(hoverProducingTracker.requirementImage2));
        }

        wasProducing = true;
    }

    Coroutine waitRoutine;
    /// <summary>
    /// Handles a delivery. Items not outstanding are dropped beside the oven as carryable. Needed
    /// items are struck off along with their waiting sprite. When nothing is left outstanding,
    /// baking starts: juiceTime is set, the count is lowered and effects start.
    /// </summary>
    public void AddedTheItemToTheBuilding(List<LittleGuy.ItemHeld> itemList)
    {
        bool hasRequest = false;

        int itemListCount = itemList.Count;
        for (int i = 0; i < itemListCount; i++)
        {
            Item item = itemList[i].item;
            if (!allRequiredNonSuppliedItems.Contains(item))
            {
                manager.SpawnItem(tTransform.position - new Vector3(0, 0.5f, 0), null, item).tag = Manager.tag_Carry;
                // A surplus item ends this call before the supply check while ingredients are
                // still outstanding. The request is not reset on that hand-over.
                hasRequest = true;
            }
            else
            {
                // The last sprite stays shown until the list is cleared; otherwise the index
                // matches because both lists were filled in step. E.g. outstanding [A, B, C], B
                // arrives, index 1 is removed from both.
                if (waitingItems.Count > 1)
                {
                    int index = allRequiredNonSuppliedItems.IndexOf(item);

                    if (index >= 0)
                    {
                        waitingItems.RemoveAt(index);
                    }
                }
                allRequiredNonSuppliedItems.Remove(item);
            }
        }

        if (hasRequest && allRequiredNonSuppliedItems.Count > 0) { return; }

        // A fresh request has no itemRef, so Update stops waiting on it.
        request = new Manager.RequestedItem();

        if (allRequiredNonSuppliedItems.Count <= 0)
        {
            waitingItems.Clear();
            supplied = true;
            if (waitRoutine != null) { StopCoroutine(waitRoutine); }
            if (hoverProducingTracker == null) { hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>(); }

            if (midProduceRoutine != null) { StopCoroutine(midProduceRoutine); }

            List<Item> allRequirements = availableRecipes[currentlySelectedRecipe].recipeRef.requiredItems_Additional;
            if (allRequirements != null && allRequirements.Count > 0)
            {
                midProduceRoutine = StartCoroutine(RequirementSpriteSwapper(hoverProducingTracker.requirementImage));
            }

            SetProduceItem(lockedRecipe);


            myRef.StartProduction();
            juiceTime = recipe.recipeRef.productionTime;

            // Each supplied cycle uses one unit, e.g. a run of 3 shows x2 while the first item
            // bakes.
            if (!produceInfinite)
            {
                amountOfItemsToProduce -= 1;
            }
            produceOverlayText.SetText("x" + amountOfItemsToProduce.ToString());

            hoverProducingTracker.SetType(false);
            EnableParticles();
            internalProduce = producedItemRef;
            personOnTheWayToSupplyRequestedItem = false;
        }
    }

    /// <summary>
    /// Shows the production effects: particles, subject to the particle setting, and the light.
    /// </summary>
    private void EnableParticles()
    {
        StartAllParticles();

        if (!lightWhileProducing.gameObject.activeSelf) { lightWhileProducing.gameObject.SetActive(true); }
        lightWhileProducing.enabled = true;
    }

    #region UI (Should probably be moved over too, left here for now)
    /// <summary>
    /// hovered is stored first because InternalHoverUI reads it.
    /// </summary>
    public void EnableHoverUI(bool enable) { hovered = enable; InternalHoverUI(enable); }
    public void DisableThisHoverUI() { EnableHoverUI(false); }
    /// <summary>
    /// Sets the hover panel to waiting mode when ingredients are outstanding and to producing mode
    /// otherwise. It fills the panel only when hovered, the menu is closed and nothing is ready.
    /// The early returns skip the final SetActive, so an idle oven's panel keeps its current
    /// visibility.
    /// </summary>
    void InternalHoverUI(bool enable)
    {
        if (hoverProducingTracker == null) { hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>(); }
        if (enable)
        {
            if (!producing && !wasProducing && !supplied && !Filled) { return; }
            else
            {
                if ((producing || wasProducing) && !(supplied || Filled))
                {
                    hoverProducingTracker.SetType(true);

                    if (!hovered || recipeSelectUI.activeSelf || filled)
                    {
                        return;
                    }
                }
                else
                {
                    hoverProducingTracker.SetType(false);

                    if (!hovered || recipeSelectUI.activeSelf || filled)
                    {
                        return;
                    }
                }

                Sprite tempInputItemSprite = requiredItemRef?.displaySpriteUI != null ? requiredItemRef?.displaySpriteUI : requiredItemRef?.displaySprite;

                hoverProducingTracker.producedImage.sprite = (producedItemRef?.displaySpriteUI != null ? producedItemRef?.displaySpriteUI : producedItemRef?.displaySprite);
                hoverProducingTracker.requirementImage.sprite = tempInputItemSprite;
                hoverProducingTracker.requirementImage2.sprite = tempInputItemSprite;

                hoverProducingTracker.Production(true, amountOfItemsToProduce, timer, juiceTime, this, produceInfinite);
            }
        }
        else
        {
            hoverProducingTracker.Production(false, 0, 0, 0, null, false);
        }

        hoverUI.SetActive(enable);
        hoverProducingTracker.StartProductionRoutine(enable);
    }

    /// <summary>
    /// The menu UI follows the producing toggle.
    /// </summary>
    void CheckUIStuff()
    {
        ForceUIStuff(producing);
    }

    /// <summary>
    /// value is the producing state to show. Count editing is shown only when neither producing nor
    /// infinite, and the count background narrows its padding from 20 to 1.7 when shown.
    /// </summary>
    void ForceUIStuff(bool value)
    {
        processingRotation.SetActive(value);

        if (value)
        {
            arrowUI.color = arrowColorDark;
            produceText.color = arrowColorDark;
        }
        else
        {
            arrowUI.color = arrowColorNorm;
            produceText.color = arrowColorNorm;
        }

        bool onOff = !produceInfinite && !value;

        produceText.SetText($"x{playerSetItemProductionCount}");
        produceText.gameObject.SetActive(onOff);

        produceOverlayText.SetText($"x{(value ? amountOfItemsToProduce : playerSetItemProductionCount)}");
        produceOverlayText.gameObject.SetActive(produceInfinite ? false : value);

        plusButton.gameObject.SetActive(onOff);
        minusButton.gameObject.SetActive(onOff);

        plus5Button.gameObject.SetActive(onOff);
        minus5Button.gameObject.SetActive(onOff);

        // Works out to hidden only when producing without infinite mode, and shown in every other
        // case.
        infiniteButton.gameObject.SetActive(!produceInfinite && !producing ? true : !produceInfinite && (producing || wasProducing) ? false : true);

        RectTransform tempRect = producesAmountBackground;

        Vector2 min = tempRect.offsetMin;
        Vector2 max = tempRect.offsetMax;

        min.x = onOff ? 1.7f : 20;
        max.x = onOff ? -1.7f : -20;

        tempRect.offsetMin = min;
        tempRect.offsetMax = max;

        nextButtonComp.interactable = !value;
        prevButtonComp.interactable = !value;
        recipeOpenButton.interactable = !value;

        lockInButton.sprite = manager.focusButtonCheckBoxes[value ? 1 : 0];
    }

    /// <summary>
    /// Spawns the finished item, counts baking and first-time pies for achievements, and empties
    /// the oven. It then starts the next cycle when count or infinite mode allows and production is
    /// on, or ends the run.
    /// </summary>
    public void Harvest()
    {
        bool noInternal = internalProduce == null;
        // | and == bind before ?:, so this yields internalProduce when it is set and
        // producedItemRef otherwise.
        Item targetItem = !noInternal | internalProduce == producedItemRef ? internalProduce : producedItemRef;
        if (noInternal)
        {
            Debug.LogError("Internal Item to produce was Null in Oven, falling back to whatever the selected one is.");
        }
        Journal.UpAchievementStat(AchievementStat.baking, 1);

        if (targetItem != null)
        {
            manager.SpawnItemWithBounce(0, tTransform.position - new Vector3(0, 0.35f, 0), UnityEngine.Random.Range(0.15f, 0.25f), null, targetItem);
        }

        // Each pie type counts once; the stat is set to the number of distinct pies made.
        if (manager.allpies.Contains(targetItem) && !manager.piesProduced.Contains(targetItem))
        {
            manager.piesProduced.Add(targetItem);
            int count = manager.piesProduced.Count;
            Journal.UpAchievementStat(AchievementStat.pies, count, true);
        }

        filled = false;

        internalProduce = null;
        supplied = false;

        if (amountOfItemsToProduce > 0 || produceInfinite)
        {
            if (producing)
            {
                CreateLockedRecipe();

                bool doesLockRecipeHaveReq = lockedRecipe != null &&
                    lockedRecipe.recipeRef != null &&
                    lockedRecipe.recipeRef.requiredItem != null;

                if (doesLockRecipeHaveReq) { SetProduceItem(lockedRecipe); }

                if (doesLockRecipeHaveReq)
                {
                    StartProduce();
                }
                else { wasProducing = false; }
            }
            else
            {
                wasProducing = false;
            }
        }
        else
        {
            wasProducing = false;
            producing = false;
        }

        // Steam stops now rather than after the 8 s delay; CheckFilled then sees filled go false
        // and hides the popup.
        TurnOffSteam();

        CheckFilled();
    }

    /// <summary>
    /// Whether the pointer is over the building; set through EnableHoverUI.
    /// </summary>
    [ReadOnly] public bool hovered;
    /// <summary>
    /// Toggles this oven's menu with a sound that depends on whether anything is baking or ready.
    /// Closing the multi-select source clears the selection. The hover panel returns only if the
    /// menu closed while hovered. Opening closes the menus of other ovens and other production
    /// buildings.
    /// </summary>
    public void EnableUI()
    {
        AudioManager audioInstance = AudioManager.instance;
        
        if (producing || filled)
        {
            audioInstance.PlayAudio_SoundEffect(audioInstance.keg_Sloshy, 1f, nameof(audioInstance.keg_Sloshy), gameObject, loop: false, pitchRandom: false, onPlayVaryPitchAmount: 2);

            if (myRef.isProducing)
            {
                // Splatter uses the produced item's colour; it reads internalProduce, which is set
                // once supply completes.
                Color internalUsableColor = internalProduce.usableColor;
                Vector3 position = tTransform.position;

                KegSplatter(position, internalUsableColor);
            }
        }
        else
            audioInstance.PlayAudio_SoundEffect(audioInstance.keg_Empty, 1f, nameof(audioInstance.keg_Empty), gameObject, loop: false, pitchRandom: false, onPlayVaryPitchAmount: 2);

        bool activeStatus = recipeSelectUI.activeSelf;
        recipeSelectUI.SetActive(!activeStatus);

        manager.ProductionBuildingMenuOpen(this, !activeStatus);

        if (activeStatus && manager.buildingTypeSelected == this)
        {
            multiSelectTabHolder.SetActive(false);
            manager.ClearSelectedProductionBuildings();
        }

        InternalHoverUI(!recipeSelectUI.activeSelf && hovered);    

        if (recipeGrid == null)
        {
            RecipeGridSelector instance = RecipeGridSelector.instance;
            recipeGrid = instance != null ? instance : FindAnyObjectByType<RecipeGridSelector>();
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
    /// Closes hover panels and menus of every other Oven, clearing the multi-selection when the
    /// closed oven was its source and was not mid-propagation, then does the same for other
    /// building types.
    /// </summary>
    void DisableAllOtherSameUIs()
    {
        List<Oven> otherList = manager.allOvens;

        if (otherList != null && otherList.Count > 0)
        {
            foreach (var item in otherList)
            {
                if (item != this)
                {
                    if (item.hovered)
                    {
                        item.DisableThisHoverUI();
                    }

                    GameObject tempObj = item.recipeSelectUI;
                    if (tempObj.activeSelf)
                    {
                        tempObj.SetActive(false);

                        if (!item.currentlySendingInfoToOtherProduceBuildings && manager.buildingTypeSelected == item)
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
    /// Same closing pass over each other production-building list the Manager keeps, without any
    /// selection handling.
    /// </summary>
    void DisableOtherConflictingUIs()
    {
        List<JuiceBarrel> jBarrels = manager.allJuicebarrels;
        if (jBarrels != null && jBarrels.Count > 0)
        {
            foreach (var item in jBarrels)
            {
                if (item != this)
                {
                    if (item.hovered)
                    {
                        item.DisableThisHoverUI();
                    }

                    GameObject tempObj = item.recipeSelectUI;
                    if (tempObj.activeSelf)
                    {
                        tempObj.SetActive(false);
                    }
                }
            }
        }

        List<CookingPot> cPots = manager.allCookingpots;
        if (cPots != null && cPots.Count > 0)
        {
            foreach (var item in cPots)
            {
                if (item != this)
                {
                    if (item.hovered)
                    {
                        item.DisableThisHoverUI();
                    }

                    GameObject tempObj = item.recipeSelectUI;
                    if (tempObj.activeSelf)
                    {
                        tempObj.SetActive(false);
                    }
                }
            }
        }

        List<Windmill> wmills = manager.allWindmills;
        if (wmills != null && wmills.Count > 0)
        {
            foreach (var item in wmills)
            {
                if (item != this)
                {
                    if (item.hovered)
                    {
                        item.DisableThisHoverUI();
                    }

                    GameObject tempObj = item.recipeSelectUI;
                    if (tempObj.activeSelf)
                    {
                        tempObj.SetActive(false);
                    }
                }
            }
        }

        List<FermentationRock> ferms = manager.allFermentationRocks;
        if (ferms != null && ferms.Count > 0)
        {
            foreach (var item in ferms)
            {
                if (item != this)
                {
                    if (item.hovered)
                    {
                        item.DisableThisHoverUI();
                    }

                    GameObject tempObj = item.recipeSelectUI;
                    if (tempObj.activeSelf)
                    {
                        tempObj.SetActive(false);
                    }
                }
            }
        }

        List<UsefulBarrel> barrels = manager.allUsefulBarrels;
        if (barrels != null && barrels.Count > 0)
        {
            foreach (var item in barrels)
            {
                if (item != this)
                {
                    if (item.hovered)
                    {
                        item.DisableThisHoverUI();
                    }

                    GameObject tempObj = item.recipeSelectUI;
                    if (tempObj.activeSelf)
                    {
                        tempObj.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Acts only when filled differs from the last seen value. Becoming filled shows the popup,
    /// hides hover, stops effects and ends the run if no cycles remain. Becoming empty hides the
    /// popup. Both update the harvest registry.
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

                StopAllParticles();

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

    void StartAllParticles()
    {

        // With particles disabled in settings, nothing resumes, including steam.
        if (!SettingsHolder.Particles) { return; }

        foreach (var item in particles)
        {
            if (item != null)
            {
                ResumeEmission(item);
            }
        }

        ResumeEmission(steamParticle);
    }
    /// <summary>
    /// Turns the light off, lets existing particles die out instead of clearing them, and schedules
    /// steam to stop 8 seconds later.
    /// </summary>
    void StopAllParticles()
    {
        if (!lightWhileProducing.gameObject.activeSelf) { lightWhileProducing.gameObject.SetActive(false); }
        lightWhileProducing.enabled = false;

        foreach (var item in particles)
        {
            if (item != null)
            {
                StopEmittingOnly(item);
            }
        }

        Invoke(turnOffSteam, 8);
    }
    void TurnOffSteam()
    {
        StopEmittingOnly(steamParticle);
    }
    void StopEmittingOnly(ParticleSystem ps)
    {
        if (ps != null)
        {
            bool historyDependent = true;
            // The bool is Unity's withChildren argument, so child systems stop too; StopEmitting
            // leaves live particles to finish.
            ps.Stop(historyDependent, ParticleSystemStopBehavior.StopEmitting);
        }
    }
    /// <summary>
    /// Method name used by Invoke, IsInvoking and CancelInvoke for the delayed steam stop.
    /// </summary>
    string turnOffSteam = "TurnOffSteam";
    /// <summary>
    /// Cancels any pending steam stop first, so a new cycle within the 8 s delay keeps steam going.
    /// </summary>
    public void ResumeEmission(ParticleSystem ps)
    {
        if (IsInvoking(turnOffSteam))
        {
            CancelInvoke(turnOffSteam);
        }

        if (!ps.gameObject.activeSelf) { ps.gameObject.SetActive(true); }
        ps.Play();
    }
    #endregion
    /// <summary>
    /// Registers this building once with the Manager's harvest lists, keyed by its GameObject.
    /// Later calls only update availableForHarvest on the stored entry to match filled.
    /// </summary>
    public void CheckHarvestableObject()
    {
        ManagerNullCheck();

        GameObject obj = this.gameObject;

        if (manager.findHarvestableObject == null)
        {
            manager.findHarvestableObject = new();
        }
        if (manager.brain_HarvestableObjects == null)
        {
            manager.brain_HarvestableObjects = new();
        }

        if (!manager.findHarvestableObject.TryGetValue(obj, out Manager.HarvestableObject objectStored))
        {
            Manager.HarvestableObject newObj = new Manager.HarvestableObject
            {
                scriptToAccess = this,
                objectRef = obj,
                transformRef = tTransform,
                availableForHarvest = filled,
                currentlyTargeted = false
            };

            manager.brain_HarvestableObjects.Add(newObj);
            // The dictionary stores the entry just appended, the last element of
            // brain_HarvestableObjects.
            manager.findHarvestableObject.Add(obj, manager.brain_HarvestableObjects[^1]);
        }
        else
        {
            objectStored.availableForHarvest = filled;
        }
    }

    /// <summary>
    /// Replaces the Manager's selection with all matching production buildings and shows the count
    /// in the multi-select tab.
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
    /// Like SelectAllOfType but limited to buildings connected to this one's tile; the cell from
    /// the farm tilemap is cast to Vector2Int, dropping z.
    /// </summary>
    public void SelectConnectedOfType()
    {

        ManagerNullCheck();

        multiSelectTabHolder.SetActive(true);

        Vector3 pos = myRef.currentPos;

        manager.ClearSelectedProductionBuildings();

        manager.SelectConnectedProductionBuildings((Vector2Int)manager.farmTilemap.WorldToCell(pos),this);

        multiSelectedBuildingAmountText.SetText(manager.selectProductionBuildings.Count.ToString());
    }

    /// <summary>
    /// EnableUI toggles the menu, so this closes it when it is open, then hands over to the
    /// building reference's Interact.
    /// </summary>
    public void ForceCloseUI()
    {
        EnableUI();
        myRef.Interact();
    }
}
