/*
 * Runs a production building that turns one or more required items into an output item over a
 * timed cycle, while its blade turns every frame. Recipes are gathered once into a static list
 * shared by every windmill and filtered by unlocked items into availableRecipes. The player
 * browses them with SwapRecipe or the recipe grid, and StartProductionOfItemViaButton locks the
 * choice and requests the ingredients from the Manager. AddedTheItemToTheBuilding ticks off
 * deliveries; once everything has arrived, supplied is set, Update counts timer up to juiceTime,
 * and Harvest spawns the output and then either stops or requests the next batch. CheckFilled
 * mirrors the ready state into the Manager's harvestable registry, and CheckUIStuff, ForceUIStuff
 * and InternalHoverUI keep the menu and hover panel in step with producing, wasProducing, supplied
 * and filled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using MessagePack.Resolvers;
using TMPro;
using UnityEngine.SceneManagement;
using System;


/// <summary>
/// Each instance keeps its own production state. The recipe lists, availableRecipesDict and the
/// per-frame check flag are static, so a change made by one windmill is seen by all of them.
/// </summary>
public class Windmill : MonoBehaviour
{
        [SerializeField] Transform windmillBlade;
    /// <summary>
    /// True only while StartProductionOfItemViaButton is passing its start on to the other selected
    /// windmills. DisableAllOtherSameUIs reads it so that it does not clear the multi-selection in
    /// the middle of that relay.
    /// </summary>
    [ReadOnly] public bool currentlySendingInfoToOtherProduceBuildings;
    /// <summary>
    /// Set on a follower windmill around the relayed calls. It lets ProduceInfinitely toggle even
    /// while producing, and it stops StartProductionOfItemViaButton from opening or closing this
    /// windmill's own menu.
    /// </summary>
    [ReadOnly] public bool recievingInfoFromBuilding;

    /// <summary>
    /// When true, AddedTheItemToTheBuilding does not count batches down, so Harvest keeps
    /// restarting the cycle until production is switched off.
    /// </summary>
    [ReadOnly] public bool produceInfinite;

    /// <summary>
    /// producing is the player's on/off toggle. wasProducing is set by StartProduce and stays true
    /// until Harvest finishes the last batch or a reset clears it. Update runs while either one is
    /// true, so a cycle that has already begun still completes after producing is turned off.
    /// </summary>
    [ReadOnly] public bool producing;
    [ReadOnly] public bool wasProducing;
    /// <summary>
    /// Becomes true once every requested item has been delivered. Only then does Update advance
    /// timer toward juiceTime, and Harvest clears it again.
    /// </summary>
    [ReadOnly] public bool supplied;
    /// <summary>
    /// Read when production is restarted, to avoid requesting ingredients a second time. Cleared
    /// here once supply completes.
    /// </summary>
    [ReadOnly] public bool personOnTheWayToSupplyRequestedItem;
    /// <summary>
    /// Items still owed to this building, including duplicates. Each delivery removes one matching
    /// entry. It is filled in the same order as waitingItems, so the index of an item here also
    /// locates its sprite there.
    /// </summary>
    [ReadOnly] public List<Item> allRequiredNonSuppliedItems = new List<Item>();
    /// <summary>
    /// When this list is non-empty, StartProduce requests exactly these items instead of the
    /// recipe's list and then clears it. It therefore feeds a single start only.
    /// </summary>
    [ReadOnly] public List<Item> allPassedInRequiredItemsFromSave = new List<Item>();
    /// <summary>
    /// Sprites of the items still awaited. WaitingSpriteSwapper cycles through them on the hover
    /// panel.
    /// </summary>
    List<Sprite> waitingItems = new List<Sprite>();

    


    /// <summary>
    /// The value of filled that CheckFilled last acted on. Comparing against it lets CheckFilled
    /// react only when filled changes.
    /// </summary>
    bool currentFill;
    [ReadOnly] [SerializeField] bool filled;
    public bool Filled { get { return filled; } set { filled = value; } }

    [Space(20)]
    public GameObject recipeSelectUI;

    public Image requirementSlot;
    public Image outputSlot;
    public ButtonHover requirementHoverer;
    public Translator requirementTranslator;
    public Translator outputTranslator;
    public Image lockInButton;
    /// <summary>
    /// Pool of requirement rows in the side menu. Row 0 shows the main requirement and row i+1
    /// shows additional item i. Rows are reused or hidden, and never destroyed here.
    /// </summary>
    List<Image> allSpawnedRequirementExtendedObs = new List<Image>(10);
    /// <summary>
    /// Pairs a sprite with its two translation keys, so cycling through requirements updates the
    /// image and the translated label together.
    /// </summary>
    public class SpriteWithTranslation
    {
        public Sprite sprite;
        public string baseID;
        public string secondID;
    }
    /// <summary>
    /// Entries that RequirementSpriteSwapper cycles through. SelectRecipe clears and rebuilds it
    /// only when the selected recipe has additional requirements.
    /// </summary>
    List<SpriteWithTranslation> requirementSpritesBelongingToThisItem = new List<SpriteWithTranslation>(10);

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
    /// Built once from every loaded item that has a recipe crafted at this building's data
    /// reference, then shared by all windmills.
    /// </summary>
    public static List<StoredRecipe> allItemsWithRecipesOfThisType;
    /// <summary>
    /// The entries of the static list whose required items are all unlocked. It only grows, in the
    /// order recipes become available. currentlySelectedRecipe and currentlyLockedRecipe are
    /// indices into it.
    /// </summary>
    public static List<StoredRecipe> availableRecipes;

    /// <summary>
    /// Records which entries have already been added, so CheckRecipes never appends the same
    /// StoredRecipe twice.
    /// </summary>
    public static Dictionary<StoredRecipe, bool> availableRecipesDict = new Dictionary<StoredRecipe, bool>();

    /// <summary>
    /// Set by CheckRecipes and cleared in LateUpdate. Within one frame the first call does the
    /// unlock scan, and later calls from any windmill return early.
    /// </summary>
    public static bool checkedRecipesThisFrame = false;

    [ReadOnly] public int currentlySelectedRecipe;
    /// <summary>
    /// Index of the recipe that was locked in. StartProductionOfItemAtStart treats -1 as no saved
    /// index.
    /// </summary>
    [ReadOnly] public int currentlyLockedRecipe;
    [ReadOnly] public string storedRecipeID;

    [SerializeField]
    [ReadOnly] private Sprite iconOfItemToProduce;

    [ReadOnly] public Item producedItemRef;
    [ReadOnly] public Item requiredItemRef;

    [SerializeField] GameObject popupMain;
    [SerializeField] Image popupIcon;

    [SerializeField] RectTransform sideRecipeMenu;
    [SerializeField] RectTransform sideRecipePopoutButton;

    [SerializeField] GameObject recipeRequirementExtendedPrefab;

    /// <summary>
    /// Seconds since the last particle burst. It is compared against targetParticleTime, which is
    /// rerolled between 5 and 30 seconds after each burst.
    /// </summary>
    float particleTimer;
    float targetParticleTime;

    /// <summary>
    /// Seconds spent in the current supplied cycle. It is reset to 0 when it reaches juiceTime,
    /// which AddedTheItemToTheBuilding takes from the recipe's productionTime.
    /// </summary>
    public float timer = 0;
    [ReadOnly] public float juiceTime = 0;

    public BuildingRef myRef;
    float currentProductionTimer;
    public float remainingTimeOnProduction
    {
        set
        {
            currentProductionTimer = value;
        }
        get
        {
            return currentProductionTimer;
        }
    }
    /// <summary>
    /// While request.itemRef is non-null, Update stops advancing the cycle.
    /// AddedTheItemToTheBuilding replaces it with a fresh empty request.
    /// </summary>
    [ReadOnly] public Manager.RequestedItem request;

    /// <summary>
    /// amountOfItemsToProduce is the number of batches left in a run. It is copied from
    /// playerSetItemProductionCount when production starts. playerSetItemProductionCount stays
    /// between 1 and 99 by wrapping.
    /// </summary>
    public int amountOfItemsToProduce = 1;
    public int playerSetItemProductionCount = 1;

    Manager manager;
    /// <summary>
    /// Caches the Manager, falling back to a scene search. It returns true only on the call that
    /// did the lookup, even if nothing was found; the callers shown here ignore the result.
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
    /// internalProduce is the output of the cycle in progress, used by Harvest and for particle
    /// colour. lockedRecipe is the snapshot taken when production starts. recipe is whatever is
    /// currently selected in the menu.
    /// </summary>
    [ReadOnly] public Item internalProduce;
    [ReadOnly] public StoredRecipe lockedRecipe;
    [ReadOnly] public StoredRecipe recipe;
    /// <summary>
    /// Its scale is set in LateUpdate to the inverse of this transform's scale, so its children
    /// keep their size while the building's scale changes.
    /// </summary>
    public Transform antiScaleTransform;
    bool started;
    public GameObject hoverUI;
    public CurrentlyProducing hoverProducingTracker;
    public Button infiniteButton;
    public ButtonHover infiniteHover;
    /// <summary>
    /// Lets ProduceInfinitely toggle while producing. ExternalStart clears it at the end.
    /// </summary>
    [HideInInspector] public bool externStart;
    public Transform tTransform;
    public bool needsCheckRecipeOnGrid;
    RecipeGridSelector recipeGrid;

    private void Awake()
    {
        // Caching the transform here gives every later method tTransform before Start or
        // ExternalStart runs.
        tTransform = transform;
        if (hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }
    }
    private void Start()
    {
        // The Manager is cached before the started guard, so it is available even when
        // ExternalStart has already done the rest of the setup.
        ManagerNullCheck();
        if (started)
            return;

        // Order matters: BaseStart selects a recipe, changeProduceAmount(0) refreshes the count
        // text without changing it, and the UI and filled state are then drawn from that.
        BaseStart();
        changeProduceAmount();
        CheckUIStuff();
        CheckFilled();
    }


    /// <summary>
    /// Performs the same setup as Start except the count-text refresh, then resumes any saved
    /// production. Because BaseStart sets started, a later Start only caches the Manager and
    /// returns.
    /// </summary>
    public void ExternalStart()
    {
        BaseStart();
        CheckUIStuff();
        CheckFilled();
        StartProductionOfItemAtStart();
        externStart = false;
    }

    /// <summary>
    /// Refreshes the unlocked recipes before showing the grid. The highlight call reads
    /// recipe.itemHoldingRecipe, so a recipe must already be selected.
    /// </summary>
    public void OpenUpRecipeSelectGrid()
    {
        if (recipeGrid == null)
        {
            var _rgs = RecipeGridSelector.instance;
            recipeGrid = _rgs != null ? _rgs : FindAnyObjectByType<RecipeGridSelector>();
        }
        CheckRecipes();
        recipeGrid.EnableRecipeGrid(this, myRef.dataRef, tTransform.position);
        recipeGrid.HighlightExternalSelectedRecipe(this, recipe.itemHoldingRecipe);
    }

    /// <summary>
    /// The shared list is rebuilt only while it is null or empty, so the first windmill to call
    /// this fills it for all of them. An item with several recipes for this building contributes
    /// only the first one that Find returns.
    /// </summary>
    public void CheckAllRecipes()
    {
        if (allItemsWithRecipesOfThisType == null || allItemsWithRecipesOfThisType.Count <= 0)
        {
            var currentBuilding = myRef.dataRef;

            allItemsWithRecipesOfThisType = new List<StoredRecipe>();

            foreach (var ite in SaveManager.allLoadedItemsFromResources)
            {
                var recipes = ite.recipes;
                if (recipes != null && recipes.Count > 0)
                {
                    var temp = recipes.Find(x => x.buildingUsedToCraft == currentBuilding);
                    if (temp != null)
                    {
                        var toAdd = new StoredRecipe() { recipeRef = temp, itemHoldingRecipe = ite };
                        allItemsWithRecipesOfThisType.Add(toAdd);
                    }
                }
            }
        }

        // This runs even when the list already exists, so availableRecipes picks up recipes
        // unlocked since the last check.
        CheckRecipes();
    }

    /// <summary>
    /// The recipes must exist before SwapRecipe selects an index from availableRecipes. Setting
    /// started stops Start from repeating this work.
    /// </summary>
    void BaseStart()
    {
        CheckAllRecipes();
        SwapRecipe();
        ParticleTimeSet();
        started = true;
    }

    /// <summary>
    /// On a direct click, the toggle is refused while producing. Relayed and external calls skip
    /// that check. changeProduceAmount(-999) always drives the count below 1, which wraps it to 99:
    /// for example, 5 - 999 = -994 becomes 99.
    /// </summary>
    public void ProduceInfinitely()
    {
        if (!externStart && !recievingInfoFromBuilding)
        {
            if (producing)
                return;
        }

        produceInfinite = !produceInfinite;
        changeProduceAmount(-999);
        CheckUIStuff();
    }


    private void Update()
    {
        float dt = Time.deltaTime;
        // One full turn every 20 seconds. At 60 frames per second, dt is about 0.0167, which gives
        // about 0.3 degrees per frame.
        float angleChange = ((360f * dt) / 20); //Rotate windmill (20 sec for 1 full rotation)
        windmillBlade.Rotate(new Vector3(0, 0, angleChange));

        // The blade keeps spinning, but the production logic runs only while a run is switched on
        // or a started cycle is still finishing.
        if (!producing && !wasProducing)
        {
            return;
        }

        if (request == null)
        {
            request = new();
        }

        // A pending request freezes the cycle until AddedTheItemToTheBuilding clears it.
        if (request.itemRef != null)
        {
            return;
        }

        CheckFilled();

        // Time counts only after full supply and before the output is ready. Reaching juiceTime
        // sets filled and calls Harvest immediately; Harvest spawns the item and resets filled,
        // supplied and internalProduce.
        if (!filled && supplied)
        {
            timer += dt;
            particleTimer += dt;
            if (timer >= juiceTime)
            {
                timer = 0;
                filled = true;
                Harvest();
            }

            // particleTimer is not reset while internalProduce is null, so it keeps growing. A
            // burst then fires on the first frame that internalProduce is set.
            if (particleTimer >= targetParticleTime)
            {
                ManagerNullCheck();

                if (internalProduce != null)
                {
                    var color = internalProduce.usableColor;
                    var pos = tTransform.position;

                    particleTimer = 0;
                    ParticleTimeSet();

                    // The roll splits the outcomes as follows: below 0.4 gives splatter only
                    // (40%), 0.4 up to 0.8 gives bubbles only (40%), and the remaining 20% gives
                    // both.
                    var luckyRandomNumber = UnityEngine.Random.value;
                    // call particle base on color
                    if (luckyRandomNumber < 0.4f)
                    {
                        KegSplatter(pos, color);
                    }
                    else if (luckyRandomNumber < 0.8f)
                    {
                        KegBubbles(pos, color);
                    }
                    else //Do Both of em \0/
                    {
                        KegSplatter(pos, color);
                        KegBubbles(pos, color);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Emits 5 or 7 bubbles with equal chance, 0.35 units above the building, tinted with the
    /// produced item's usableColor.
    /// </summary>
    void KegBubbles(Vector3 pos, Color usableColor)
    {
        var _randomAmount = UnityEngine.Random.value <= 0.5f ? 5 : 7;
        manager.EmitParticles(manager.particle_kegBubbles, _randomAmount, pos + new Vector3(0, 0.35f, 0), usableColor, usableColor);
    }

    /// <summary>
    /// Emits 3 or 5 splatter particles with equal chance, 0.35 units below the building.
    /// </summary>
    void KegSplatter(Vector3 pos, Color usableColor)
    {
        var _randomAmount = UnityEngine.Random.value <= 0.5f ? 3 : 5;

        manager.EmitParticles(manager.particle_kegSplatter, _randomAmount, pos - new Vector3(0, 0.35f, 0), usableColor, usableColor);
    }

    /// <summary>
    /// Clearing the shared flag here lets the next frame's first CheckRecipes call scan unlocks
    /// again.
    /// </summary>
    private void LateUpdate()
    {
       if (checkedRecipesThisFrame)
            checkedRecipesThisFrame = false;

        // Example: if the building's scale is (2, 0.5), antiScaleTransform becomes (0.5, 2, 1),
        // which cancels the stretch for its children. This happens only while a cycle is active or
        // an output is waiting.
        if ((producing && wasProducing) || Filled || supplied) //follow sheet if ongoing or in harvest delay
        {
            Vector3 scale = tTransform.localScale;
            antiScaleTransform.localScale = new Vector3(1 / scale.x, 1 / scale.y, 1);
        }
    }


    void ParticleTimeSet()
    {
        targetParticleTime = UnityEngine.Random.Range(5f, 30f);
    }

    /// <summary>
    /// A direction of -1 or +1 steps through availableRecipes. A direction of 0 reselects the
    /// current index, which redraws the UI and applies an index written in from outside, as the
    /// relay does.
    /// </summary>
    public void SwapRecipe(int direction = 0)
    {
        CheckRecipes();

        SelectRecipe(currentlySelectedRecipe + direction);

        var _rgs = RecipeGridSelector.instance;
        if (_rgs != null)
        {
            _rgs.HighlightExternalSelectedRecipe(this, recipe.itemHoldingRecipe);
        }
    }

    Coroutine swapRoutine;

    /// <summary>
    /// Loops until stopped by its Coroutine handle. Each 0.02-second wait adds 0.02 to a tick
    /// counter, so the entry changes about every 30 ticks (0.6 s). The index is clamped before each
    /// read because the list may shrink between ticks. Errors are logged and the loop carries on.
    /// If the hover target is hovered, Hover is called again so its tooltip follows the new label.
    /// </summary>
    IEnumerator RequirementSpriteSwapper(Image passInImageToUse, Translator translator = null, ButtonHover hoverer = null)
    {
        var _wait = YieldCache._waitForSeconds0_02;
        int index = 0;
        float timer = 0;

        while (true)
        {
            yield return _wait;
            try
            {
                var _spriteReq = requirementSpritesBelongingToThisItem;
                var _count = _spriteReq != null ? requirementSpritesBelongingToThisItem.Count : 0;

                if (_spriteReq != null && _count > 0)
                {
                    timer += 0.02f;
                    if (timer >= 0.6f)
                    {
                        timer = 0;
                        if(index >= _count)
                        {
                            index = 0;
                        }
                        var _spriteAndTrans = requirementSpritesBelongingToThisItem[index];
                        if (passInImageToUse != null)
                        {
                            passInImageToUse.sprite = _spriteAndTrans.sprite;
                        }

                        if (translator != null)
                        {
                            translator.storeBaseKey = _spriteAndTrans.baseID;
                            translator.partTwoKey = _spriteAndTrans.secondID;
                            translator.ReloadKey();
                            if (hoverer != null && hoverer.hovered)
                            {
                                hoverer.Hover();
                            }
                        }

                        index++;

                        if (index >= _count)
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
    /// Works the same way as RequirementSpriteSwapper but reads waitingItems. That list shrinks as
    /// deliveries arrive, so the index is reset whenever it runs past the end.
    /// </summary>
    IEnumerator WaitingSpriteSwapper(Image passInImageToUse)
    {
        var _wait = YieldCache._waitForSeconds0_02;
        int index = 0;
        float timer = 0;

        while (true)
        {
            yield return _wait;
            try
            {
                var _spriteReq = waitingItems;
                var _count = _spriteReq != null ? waitingItems.Count : 0;

                if (_spriteReq != null && _count > 0)
                {
                    timer += 0.02f;
                    if (timer >= 0.6f)
                    {
                        timer = 0;
                        if (index >= _count)
                        {
                            index = 0;
                        }
                        var _spriteAndTrans = waitingItems[index];
                        if (passInImageToUse != null)
                        {
                            passInImageToUse.sprite = _spriteAndTrans;
                        }
                        index++;

                        if (index >= _count)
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
    /// The index wraps by one step only. With 3 recipes, 3 becomes 0 and -1 becomes 2, but 5 also
    /// becomes 0. If no recipes are available, it returns before touching the UI and leaves recipe
    /// unchanged.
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

        if (availableRecipes.Count <= 0)
            return;

        StoredRecipe storedRecipe = availableRecipes[currentlySelectedRecipe];

        var recipeRef = storedRecipe.recipeRef;
        Item requirement = recipeRef.requiredItem;
        Item output = storedRecipe.itemHoldingRecipe;


        // The old swapper is stopped before requirementSpritesBelongingToThisItem is rebuilt, so
        // it never cycles through a half-built list.
        if (swapRoutine != null)
        {
            StopCoroutine(swapRoutine);
        }


        requirementSlot.sprite = requirement.displaySpriteUI != null ? requirement.displaySpriteUI : requirement.displaySprite;
        outputSlot.sprite = output.displaySpriteUI != null ? output.displaySpriteUI : output.displaySprite;

        var additionalRecipeRequirements = recipeRef.requiredItems_Additional;

        if (additionalRecipeRequirements != null && additionalRecipeRequirements.Count > 0)
        {
            requirementSpritesBelongingToThisItem.Clear();



            // Row layout works as follows. topOffset = -(1.5 + rowHeight) / 2, and row k sits at
            // topOffset - rowHeight * k. For example, with a rowHeight of 20, row 0 sits at -10.75
            // and row 2 at -50.75.
            float spriteOffset = 1.5f;
            Vector2 singleRecipeReqSizeDelta = recipeRequirementExtendedPrefab.GetComponent<RectTransform>().sizeDelta;

            float topOffset = -((spriteOffset + singleRecipeReqSizeDelta.y) / 2f);

            // After the loop, lastCount equals the number of additional requirements, which is
            // also the index of the last row in use.
            int lastCount = -1;
            lastCount = 0;

            // Row 0 is reused from the pool when it exists. Otherwise it is instantiated and added
            // to the pool as the first entry, which keeps the index order of the rows.
            if (allSpawnedRequirementExtendedObs.Count > 0)
            {
                var item = requirement;
                var ob = allSpawnedRequirementExtendedObs[0];
                ob.gameObject.SetActive(true);
                ob.sprite = item.displaySpriteUI != null ? item.displaySpriteUI : item.displaySprite;

                ob.rectTransform.anchoredPosition = new Vector2(0, topOffset);

                Translator trans = ob.GetComponent<Translator>();

                Manager.ReturnBaseNSecondaryTranslateKeys(item, out string r, out string g);


                trans.storeBaseKey = r;
                trans.partTwoKey = g;
                trans.ReloadKey();

                SpriteWithTranslation toAdd = new()
                {
                    sprite = item.displaySpriteUI != null ? item.displaySpriteUI : item.displaySprite,
                    baseID = r,
                    secondID = g
                };
                requirementSpritesBelongingToThisItem.Add(toAdd);
            }
            else
            {
                var item = requirement;
                var ob = Instantiate(recipeRequirementExtendedPrefab, sideRecipeMenu);
                ob.SetActive(true);
                Image spawnedLine = ob.GetComponent<Image>();
                spawnedLine.sprite = item.displaySpriteUI != null ? item.displaySpriteUI : item.displaySprite;

                spawnedLine.rectTransform.anchoredPosition = new Vector2(0, topOffset);

                Translator trans = ob.GetComponent<Translator>();

                Manager.ReturnBaseNSecondaryTranslateKeys(item, out string r, out string g);

                trans.storeBaseKey = r;
                trans.partTwoKey = g;
                trans.ReloadKey();

                SpriteWithTranslation toAdd = new()
                {
                    sprite = item.displaySpriteUI != null ? item.displaySpriteUI : item.displaySprite,
                    baseID = r,
                    secondID = g
                };
                requirementSpritesBelongingToThisItem.Add(toAdd);
                allSpawnedRequirementExtendedObs.Add(spawnedLine);
            }

            // Additional item i goes in row i+1. A pooled row is reused if one exists at that
            // index; otherwise a new one is instantiated and appended.
            for (int i = 0; i < additionalRecipeRequirements.Count; i++)
            {
                var reqItem = additionalRecipeRequirements[i];
                lastCount = i + 1;
                if (allSpawnedRequirementExtendedObs.Count > i + 1)
                {
                    var ob = allSpawnedRequirementExtendedObs[i + 1];

                    ob.gameObject.SetActive(true);

                    ob.sprite = reqItem.displaySpriteUI != null ? reqItem.displaySpriteUI : reqItem.displaySprite;

                    ob.rectTransform.anchoredPosition = new Vector2(0, topOffset - singleRecipeReqSizeDelta.y * (i + 1));

                    Translator trans = ob.GetComponent<Translator>();

                    Manager.ReturnBaseNSecondaryTranslateKeys(reqItem, out string d, out string e);


                    trans.storeBaseKey = d;
                    trans.partTwoKey = e;
                    trans.ReloadKey();

                    SpriteWithTranslation toAdd = new()
                    {
                        sprite = reqItem.displaySpriteUI != null ? reqItem.displaySpriteUI : reqItem.displaySprite,
                        baseID = d,
                        secondID = e
                    };

                    requirementSpritesBelongingToThisItem.Add(toAdd);
                }
                else
                {
                    var ob = Instantiate(recipeRequirementExtendedPrefab, sideRecipeMenu);
                    ob.SetActive(true);
                    Image spawnedLine = ob.GetComponent<Image>();
                    spawnedLine.sprite = reqItem.displaySpriteUI != null ? reqItem.displaySpriteUI : reqItem.displaySprite;

                    spawnedLine.rectTransform.anchoredPosition = new Vector2(0, topOffset - singleRecipeReqSizeDelta.y * (i + 1));

                    Translator trans = ob.GetComponent<Translator>();

                    Manager.ReturnBaseNSecondaryTranslateKeys(reqItem, out string b, out string a);

                    trans.storeBaseKey = b;
                    trans.partTwoKey = a;
                    trans.ReloadKey();

                    SpriteWithTranslation toAdd = new()
                    {
                        sprite = reqItem.displaySpriteUI != null ? reqItem.displaySpriteUI : reqItem.displaySprite,
                        baseID = b,
                        secondID = a
                    };
                    requirementSpritesBelongingToThisItem.Add(toAdd);
                    allSpawnedRequirementExtendedObs.Add(spawnedLine);
                }
            }

            // Rows past lastCount are left over from a recipe with more ingredients. For example,
            // with 2 additional items, rows 0 to 2 stay visible and rows from 3 up are hidden.
            for (int i = 0; i < allSpawnedRequirementExtendedObs.Count; i++)
            {
                var ob = allSpawnedRequirementExtendedObs[i];
                if (i > lastCount)
                {
                    ob.gameObject.SetActive(false);
                }
            }

            // The menu height is 6 + rowHeight × rows + 1.5. For example, 3 rows of 20 give 67.5.
            int totalSprites = lastCount + 1; //+1 bc zero index

            var sizeDefault = sideRecipeMenu.sizeDelta;
            sideRecipeMenu.sizeDelta = new Vector2(sizeDefault.x, 6 + singleRecipeReqSizeDelta.y * totalSprites + spriteOffset);

            sideRecipeMenu.gameObject.SetActive(true);
            sideRecipePopoutButton.gameObject.SetActive(true);


            if (requirementHoverer == null)
            {
                requirementHoverer = requirementSlot.GetComponent<ButtonHover>();
            }

            // Cycles requirementSlot and its translated label through the main requirement and the
            // extra requirements, with the same hover refresh as the side menu.
            swapRoutine = StartCoroutine(RequirementSpriteSwapper(requirementSlot, requirementTranslator, requirementHoverer));

        }
        else
        {
            // For a single-ingredient recipe, the side menu and its button are hidden, and
            // requirementSlot keeps the static sprite set above because the swapper stays stopped.
            sideRecipeMenu.gameObject.SetActive(false);
            sideRecipePopoutButton.gameObject.SetActive(false);
        }

        // The labels are set to the main requirement and the output here. For multi-ingredient
        // recipes, the swapper takes over the requirement label after its first 0.6-second
        // interval.
        if (requirementTranslator != null)
        {
            Manager.ReturnBaseNSecondaryTranslateKeys(requirement, out string fisrt, out string sec);

            requirementTranslator.storeBaseKey = fisrt;
            requirementTranslator.partTwoKey = sec;
            requirementTranslator.ReloadKey();
        }
        if (outputTranslator != null)
        {
            Manager.ReturnBaseNSecondaryTranslateKeys(output, out string fisrt, out string sec);

            outputTranslator.storeBaseKey = fisrt;
            outputTranslator.partTwoKey = sec;
            outputTranslator.ReloadKey();
        }
        // recipe is assigned last. SwapRecipe's grid highlight, which runs after this, reads it.
        recipe = storedRecipe;
    }

    /// <summary>
    /// An entry qualifies when its required item and every additional item are keys in the
    /// Manager's unlocked dictionary; the stored values are ignored. Qualifying entries are
    /// appended once and never removed. The scan runs at most once per frame across all windmills.
    /// </summary>
    private void CheckRecipes()
    {
        ManagerNullCheck();
        if (checkedRecipesThisFrame && availableRecipes != null)
            return;

        if (availableRecipes == null)
            availableRecipes = new List<StoredRecipe>();

        Dictionary<Item, bool> unlockedItems = manager.allUnlockedItemDict;

        // The loop needs allItemsWithRecipesOfThisType to exist already. CheckAllRecipes builds it
        // before calling this.
        foreach (var item in allItemsWithRecipesOfThisType)
        {
            var reci = item.recipeRef;
            if (unlockedItems.TryGetValue(reci.requiredItem, out _))
            {
                var reqs = reci.requiredItems_Additional;
                if (reqs != null && reqs.Count > 0)
                {
                    bool missingReq = false;

                    foreach (var ite in reqs)
                    {
                        if (!unlockedItems.TryGetValue(ite, out _))
                        {
                            missingReq = true;
                            break;
                        }
                    }
                    if (missingReq)
                        continue;
                }

                if(!availableRecipesDict.TryGetValue(item, out _))
                {
                    availableRecipes.Add(item);
                    availableRecipesDict.TryAdd(item, true);
                }

            }
        }


        checkedRecipesThisFrame = true;
    }

    /// <summary>
    /// The count wraps instead of clamping. For example, 98 + 5 = 103 becomes 1 (not 3), and 3 - 5
    /// = -2 becomes 99. Both count texts are rewritten on every call.
    /// </summary>
    public void changeProduceAmount(int direction = 0)
    {
        playerSetItemProductionCount = playerSetItemProductionCount + direction;
        if (playerSetItemProductionCount < 1)
        {
            playerSetItemProductionCount = 99;
        }
        else if (playerSetItemProductionCount > 99)
        {
            playerSetItemProductionCount = 1;
        }

        string stringDude = string.Format("x{0}", playerSetItemProductionCount);
        produceText.SetText(stringDude);
        produceOverlayText.SetText(stringDude);
    }


    /// <summary>
    /// The argument is only checked for validity. If it is incomplete, a lock is created from the
    /// current selection, and the produced and required items then come from lockedRecipe whatever
    /// was passed in. If there is still no lock, nothing changes. Errors are logged with the line
    /// of the last stack frame.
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
            else return;

            producedItemRef = pRecipe.itemHoldingRecipe;
            requiredItemRef = pRecipe.recipeRef.requiredItem;

            iconOfItemToProduce = producedItemRef.displaySpriteUI != null ? producedItemRef.displaySpriteUI : producedItemRef.displaySprite;

            popupIcon.sprite = iconOfItemToProduce;
        }
        catch (Exception ex)
        {
            var st = new System.Diagnostics.StackTrace(ex, true);

            // Especificando o nivel que você está caçando, no caso, o ultimo.
            var frame = st.GetFrame(st.FrameCount - 1);

            // Você pode ver todas as informações que precisar do erro.
            var line = frame.GetFileLineNumber();

            Debug.LogError(string.Format(
                "Error SetProduceItem in Ferment : Error, (source:{0}) ", line) + ex.Message);
        }
    }

    /// <summary>
    /// Each call flips producing. Stopping before any cycle has begun drops internalProduce.
    /// Stopping mid-cycle lets that cycle finish, and Harvest then ends the run. Starting copies
    /// the batch count, closes the recipe grid, and requests ingredients unless a started cycle
    /// already has a courier on the way or full supply.
    /// </summary>
    public void StartProductionOfItemViaButton()
    {
        producing = !producing; //set start

        if (!producing)
        {
            if (!wasProducing) //Allow stop during production
            {
                internalProduce = null;
            }

            CheckUIStuff();

            return; //Stop Work
        }

        amountOfItemsToProduce = playerSetItemProductionCount;

        CheckUIStuff();
        var rgs = RecipeGridSelector.instance != null ? RecipeGridSelector.instance : FindAnyObjectByType<RecipeGridSelector>();
        if (rgs != null)
        {
            rgs.DisableRecipeGrid();
        }

        if (!wasProducing || (wasProducing && !personOnTheWayToSupplyRequestedItem && !supplied))
        {
            CreateLockedRecipe();
            SetProduceItem(lockedRecipe);

            StartProduce();
        }

        // The relay only runs from the building that the Manager has marked as the selected one.
        // It runs only on start, because stopping returned earlier.
        if (manager.buildingTypeSelected is Windmill _windmill && _windmill == this)
        {
            currentlySendingInfoToOtherProduceBuildings = true;

            foreach (var item in manager.selectProductionBuildings)
            {
                if (item is Windmill _storedWindmill)
                {
                    if (_storedWindmill == this)
                        continue;
                    _storedWindmill.recievingInfoFromBuilding = true;
                    // A follower that is already producing is first switched off, so the start
                    // call below switches it back on. Either way, every follower ends up producing
                    // with the leader's recipe index, count and infinite setting.
                    if (_storedWindmill.producing)
                    {
                        _storedWindmill.StartProductionOfItemViaButton();
                    }
                    if (_storedWindmill.produceInfinite != produceInfinite)
                    {
                        // If the infinite setting differs, the follower's infinite button is
                        // clicked through its onClick handlers. If the setting already matches but
                        // the button's faded look does not, only the look is forced.
                        _storedWindmill.infiniteButton.gameObject.SetActive(produceInfinite);
                        _storedWindmill.infiniteButton.onClick.Invoke();
                    }
                    else
                    {
                        if (_storedWindmill.infiniteHover == null)
                        {
                            _storedWindmill.infiniteHover = _storedWindmill.infiniteButton.GetComponent<ButtonHover>();
                        }
                        if (_storedWindmill.infiniteHover.fadeToggled != produceInfinite)
                        {
                            _storedWindmill.infiniteHover.ignoreFadeIgnore = true;
                            _storedWindmill.infiniteHover.ToggleFadeForce(); //Same as the InfiniteProduction, this is SET not current
                            _storedWindmill.infiniteHover.ignoreFadeIgnore = false;
                        }
                    }
                    // SwapRecipe(0) applies the copied index so the follower's menu and recipe
                    // match before it starts.
                    _storedWindmill.currentlySelectedRecipe = currentlySelectedRecipe;
                    _storedWindmill.playerSetItemProductionCount = playerSetItemProductionCount;
                    _storedWindmill.SwapRecipe();
                    _storedWindmill.StartProductionOfItemViaButton();

                    _storedWindmill.recievingInfoFromBuilding = false;
                }
            }

            currentlySendingInfoToOtherProduceBuildings = false;
        }

        // Followers skip this so that their menus are not toggled open or closed by the relay.
        if (!recievingInfoFromBuilding)
        {
            EnableUI();
        }
    }


    /// <summary>
    /// A new lock is taken only when there is none or when its output differs from the current
    /// selection. Example: if A is locked and A is selected, the existing lock and
    /// currentlyLockedRecipe stay; if B is selected, B is snapshotted together with its index.
    /// recipe must be non-null here.
    /// </summary>
    void CreateLockedRecipe()
    {
        if (lockedRecipe == null || (lockedRecipe != null && (lockedRecipe.itemHoldingRecipe == null || lockedRecipe.itemHoldingRecipe != recipe.itemHoldingRecipe)))
        {
            lockedRecipe = new StoredRecipe()
            {
                itemHoldingRecipe = recipe.itemHoldingRecipe,
                recipeRef = recipe.recipeRef,
            };

            currentlyLockedRecipe = currentlySelectedRecipe;
        }
    }

//Called when loading save file and have a saved Recipe (lockedRecipe) that must be started again.
    void StartProductionOfItemAtStart()
    {
        // The infinite button's faded look is set to match the restored produceInfinite before
        // anything else. A failure is logged and does not stop the restore.
        try
        {
            if (infiniteHover == null)
            {
                infiniteHover = infiniteButton.GetComponent<ButtonHover>();
            }
            if (infiniteHover.fadeToggled != produceInfinite)
            {
                infiniteHover.ignoreFadeIgnore = true;
                infiniteHover.ToggleFadeForce(); //Same as the InfiniteProduction, this is SET not current
                infiniteHover.ignoreFadeIgnore = false;
            }
        }
        catch (Exception)
        {
            Debug.Log("Error forcing hover of infinite button.");
        }

        // If nothing was in progress when saved, only the button state is restored.
        if (!producing && !wasProducing && !supplied)
        {
            return;
        }


        if (internalProduce == null && internalProduce == null)
        {
            // Fallback chain for the output: producedItemRef first, then the locked recipe's
            // output, then the selected recipe's output, and otherwise null.
            internalProduce = this.producedItemRef != null? this.producedItemRef : lockedRecipe != null && lockedRecipe.itemHoldingRecipe != null ? lockedRecipe.itemHoldingRecipe :  recipe !=null && recipe.itemHoldingRecipe != null ? recipe.itemHoldingRecipe : null;
        }

        // A missing selection is rebuilt from the saved index, with -1 mapped to the first
        // available recipe.
        if (recipe == null || recipe.itemHoldingRecipe == null)
        {
            if (currentlySelectedRecipe == -1)
            {
                currentlySelectedRecipe = 0;
            }
            recipe = availableRecipes[currentlySelectedRecipe];
        }

        if(lockedRecipe == null || lockedRecipe.itemHoldingRecipe == null)
        {
            // A saved index takes precedence. Without one, a lock is rebuilt around
            // internalProduce with whatever recipeRef the old lock had, which is null when there
            // was no lock.
            lockedRecipe = currentlyLockedRecipe != -1 ? availableRecipes[currentlyLockedRecipe] : new StoredRecipe() { itemHoldingRecipe = internalProduce, recipeRef = lockedRecipe?.recipeRef };            
        }

        // Without a known output, the building cannot continue, so every production flag is
        // cleared and the UI is redrawn as idle.
        if (internalProduce == null)
        {
            wasProducing = false;
            supplied = false;
            producing = false;
            CheckUIStuff();

            //Something's off. Reset.
            return;
        }
        else
        {
            SetProduceItem(lockedRecipe);

            iconOfItemToProduce = lockedRecipe.itemHoldingRecipe.displaySpriteUI != null? lockedRecipe.itemHoldingRecipe.displaySpriteUI : lockedRecipe.itemHoldingRecipe.displaySprite;

            popupIcon.sprite = iconOfItemToProduce;

            // With wasProducing true, this condition reduces to !supplied. Ingredients are
            // therefore requested again unless the saved cycle was already fully supplied, in
            // which case Update simply resumes the timer.
            if (!wasProducing || ((producing || wasProducing) && !supplied))
            {
                StartProduce();
            }
        }
    }

    /// <summary>
    /// Saved requirements take precedence over the recipe. Otherwise every existing request made by
    /// this building is first removed from the Manager's list, so that restarting does not stack
    /// duplicate requests.
    /// </summary>
    void StartProduce()
    {
        if (allPassedInRequiredItemsFromSave != null && allPassedInRequiredItemsFromSave.Count > 0)
        {
            waitingItems.Clear();
            var count = allPassedInRequiredItemsFromSave.Count;
            for (int i = 0; i < count; i++)
            {
                var item = allPassedInRequiredItemsFromSave[i];
                manager.RequestItemAtBuilding(item, myRef, out _);
                allRequiredNonSuppliedItems.Add(item);

                waitingItems.Add(item.displaySpriteUI != null ? item.displaySpriteUI : item.displaySprite);
            }
            allPassedInRequiredItemsFromSave.Clear();
        }
        else
        {
            if (allRequiredNonSuppliedItems != null)
            {
                bool checkAgain = true;

                allRequiredNonSuppliedItems.Clear();
                // The foreach loop restarts after each removal, because changing the list during
                // enumeration would invalidate the enumerator. It ends when a full pass finds no
                // request from this building.
                while (checkAgain)
                {
                    var theList = manager.itemsRequested;
                    checkAgain = false;
                    foreach (var item in theList)
                    {
                        if (item != null && item.buildingWhoRequested == myRef)
                        {
                            manager.itemsRequested.Remove(item);
                            checkAgain = true;
                            break;
                        }
                    }
                }
            }

            waitingItems.Clear();

            // The main item comes from requiredItemRef, which SetProduceItem set from
            // lockedRecipe. The extra items come from availableRecipes at currentlySelectedRecipe.
            manager.RequestItemAtBuilding(requiredItemRef, myRef, out _);
            allRequiredNonSuppliedItems.Add(requiredItemRef);

            waitingItems.Add(requiredItemRef.displaySpriteUI != null ? requiredItemRef.displaySpriteUI : requiredItemRef.displaySprite);

            var rcp = availableRecipes[currentlySelectedRecipe];

            var extraItems = rcp.recipeRef.requiredItems_Additional;
            if(extraItems.Count > 0)
            {
                foreach (var ob in extraItems)
                {
                    manager.RequestItemAtBuilding(ob, myRef, out _);
                    allRequiredNonSuppliedItems.Add(ob);
                    waitingItems.Add(ob.displaySpriteUI != null ? ob.displaySpriteUI : ob.displaySprite);
                }
            }
        }

        if(hoverProducingTracker == null)
        {
            hoverProducingTracker = hoverUI.GetComponent<CurrentlyProducing>();
        }

        // The previous waiting swapper is replaced so that only one cycles requirementImage2 at a
        // time. Setting wasProducing marks the cycle as begun.
        if (waitRoutine != null) { StopCoroutine(waitRoutine); waitRoutine = null; }
        if (waitingItems != null && waitingItems.Count >= 1)
        {
            waitRoutine = StartCoroutine(WaitingSpriteSwapper(hoverProducingTracker.requirementImage2));
        }

        wasProducing = true;
    }

    Coroutine waitRoutine;

    /// <summary>
    /// A delivered item that is not owed is spawned back 0.5 units below the building with the
    /// carry tag. An owed item removes one matching entry, and its sprite is removed too while more
    /// than one sprite remains, so the last awaited sprite stays shown. Example: owed [Wheat,
    /// Wheat, Water]; delivering Water removes index 2 from both lists.
    /// </summary>
    public void AddedTheItemToTheBuilding(List<LittleGuy.ItemHeld> itemList)
    {
        bool anyLeftOver = false;

        var count = itemList.Count;
        for (int i = 0; i < count; i++)
        {
            var item = itemList[i].item;
            if (!allRequiredNonSuppliedItems.Contains(item))
            {
                manager.SpawnItem(tTransform.position - new Vector3(0, 0.5f, 0), null, item).tag = Manager.tag_Carry; //Spit it back out.
                anyLeftOver = true;
            }
            else
            {
                if (waitingItems.Count > 1)
                {
                    int index = allRequiredNonSuppliedItems.IndexOf(item);
                    waitingItems.RemoveAt(index);
                }
                allRequiredNonSuppliedItems.Remove(item);
            }
        }
        // If any item was not required, the building keeps waiting and the supplied check below is
        // skipped for this delivery, unless the rest of the list emptied.
        if (anyLeftOver && allRequiredNonSuppliedItems.Count > 0)
            return;
        else
        {
            // Clearing the request lets Update run the cycle again.
            request = new();

            // Full supply switches the hover panel from waiting to processing. The requirement
            // swapper runs only for multi-ingredient recipes, and juiceTime is read from the
            // selected recipe's productionTime.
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
                var rgs = availableRecipes[currentlySelectedRecipe];
                var addItems = rgs.recipeRef.requiredItems_Additional;
                if (addItems != null && addItems.Count > 0)
                {
                    midProduceRoutine = StartCoroutine(RequirementSpriteSwapper(hoverProducingTracker.requirementImage));
                }

                SetProduceItem(lockedRecipe);
                juiceTime = recipe.recipeRef.productionTime;
                // Example: a run of 3 drops to 2, 1 and 0 on successive supplies. Harvest stops
                // once the count reaches 0, so exactly 3 outputs are made.
                if (!produceInfinite)
                {
                    amountOfItemsToProduce--;
                }
                produceOverlayText.SetText(string.Format("x{0}", amountOfItemsToProduce));
                
                hoverProducingTracker.SetType(false);
                internalProduce = producedItemRef;
                personOnTheWayToSupplyRequestedItem = false;
            }
        }
    }

    
    Coroutine midProduceRoutine;
    /// <summary>
    /// Set by EnableHoverUI. InternalHoverUI shows details only while this is true, the menu is
    /// closed and no output is waiting.
    /// </summary>
    [ReadOnly] public bool hovered;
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
    /// When enabling, an idle building returns without changing anything. A building still waiting
    /// for ingredients is shown as waiting, and a supplied or ready building as processing. That
    /// type is applied before the hovered, menu and filled checks can return early. Disabling
    /// clears the tracker and hides the panel.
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
                if (!hovered || recipeSelectUI.activeSelf || filled)
                    return;
            }
            else
            {
                hoverProducingTracker.SetType(false);
                if (!hovered || (hovered && (recipeSelectUI.activeSelf || filled)))
                    return;
            }

            Sprite reqImage = requiredItemRef?.displaySpriteUI != null? requiredItemRef?.displaySpriteUI : requiredItemRef?.displaySprite;

            hoverProducingTracker.producedImage.sprite = producedItemRef?.displaySpriteUI != null? producedItemRef?.displaySpriteUI : producedItemRef?.displaySprite;
            hoverProducingTracker.requirementImage.sprite = reqImage;
            hoverProducingTracker.requirementImage2.sprite = reqImage;

            hoverProducingTracker.Production(true, amountOfItemsToProduce, timer, juiceTime, this, produceInfinite);
        }
        else
        {
            hoverProducingTracker.Production(false, 0, 0, 0, null);
        }

        hoverUI.SetActive(enable);
        hoverProducingTracker.StartProductionRoutine(enable);
    }

    void CheckUIStuff()
    {
        // Redraws the menu from the producing flag. ForceUIStuff is called directly when the UI
        // must show idle before producing is cleared.
        ForceUIStuff(producing);
    }

    /// <summary>
    /// actualPlayerSet is true only when the building is neither infinite nor running, and it shows
    /// the count and the plus and minus buttons. While running, the overlay shows the batches left;
    /// in infinite mode it is hidden.
    /// </summary>
    void ForceUIStuff(bool value)
    {
        //rotate the scripts and arrows when active
        processingRotation.SetActive(value);
        arrowUI.color = value ? arrowColorDark : arrowColorNorm;
        produceText.color = value ? arrowColorDark : arrowColorNorm;

        //Say if the player set produce amount should be shown
        bool actualPlayerSet = !produceInfinite && !value;

        produceText.SetText(string.Format("x{0}", playerSetItemProductionCount));
        produceText.gameObject.SetActive(actualPlayerSet);

        //use the amount being produced to tell the player amount of time remaining or the amount they set to show.
        produceOverlayText.SetText(string.Format("x{0}", value ? amountOfItemsToProduce : playerSetItemProductionCount));
        produceOverlayText.gameObject.SetActive(produceInfinite ? false : value); //if produce infinite always hide


        //for changing amounts
        plusButton.gameObject.SetActive(actualPlayerSet);
        minusButton.gameObject.SetActive(actualPlayerSet);
        plus5Button.gameObject.SetActive(actualPlayerSet);
        minus5Button.gameObject.SetActive(actualPlayerSet);


        //infinite production 
        infiniteButton.gameObject.SetActive((!produceInfinite && !producing) ? true : (!produceInfinite && (producing || wasProducing)) ? false : true);

        //ajust background size for infinite symbol or not
        RectTransform rt = producesAmountBackground;
        Vector2 offsetMin = rt.offsetMin;
        Vector2 offsetMax = rt.offsetMax;

        // Narrow insets of 1.7 fit the editable count. Wider insets of 20 fit the overlay or the
        // infinite symbol.
        offsetMin.x = actualPlayerSet ? 1.7f : 20f;
        offsetMax.x = actualPlayerSet ? -1.7f : -20f;

        rt.offsetMin = offsetMin;
        rt.offsetMax = offsetMax;

        nextButtonComp.interactable = !value;
        prevButtonComp.interactable = !value;
        recipeOpenButton.interactable = !value;

        // Index 1 of the Manager's checkbox sprites marks a running, locked-in building, and index
        // 0 marks an idle one.
        lockInButton.sprite = manager.focusButtonCheckBoxes[value ? 1 : 0];
    }

    /// <summary>
    /// The spawned item is internalProduce when it is set, and producedItemRef otherwise. The
    /// milling stat is raised even when neither is set and nothing spawns.
    /// </summary>
    public void Harvest()
    {
        bool internalWasNull;
        internalWasNull = this.internalProduce == null;
        Item itemToSpawn = !internalWasNull || internalProduce == this.producedItemRef ? internalProduce : this.producedItemRef;

        if (internalWasNull)
        {
            Debug.LogWarning("Internal Item to produce was Null in Windmill, falling back to whatever the selected one is.");
        }

        Journal.UpAchievementStat(AchievementStat.milling, 1);
        if (itemToSpawn != null)
        {
            manager.SpawnItemWithBounce(0f, this.tTransform.position + new Vector3(-1.4f, 0.24f, 0), UnityEngine.Random.Range(0.24f, 0.3f), null, itemToSpawn);
        }
        filled = false;
        internalProduce = null;
        supplied = false;

        // The run ends when the last batch is done or production was switched off mid-cycle.
        // Otherwise the lock is refreshed, and the next cycle starts only if that lock names a
        // required item.
        if ((amountOfItemsToProduce <= 0 && !produceInfinite) || !producing) //Out of items OR production halted mid-production
        {
            wasProducing = false;
            producing = false;
        }
        else  //This runs when producing is done 
        {
            CreateLockedRecipe();

            var lkTempBool = lockedRecipe != null && lockedRecipe.recipeRef != null && lockedRecipe.recipeRef.requiredItem != null;

            if (lkTempBool)
            {
                SetProduceItem(lockedRecipe);
            }
            if (lkTempBool)
            {
                StartProduce();
            }
            else //We failed and must reset the values as though producing was false to stop loop.
            {
                wasProducing = false;
                CheckUIStuff();
            }
        }

        CheckFilled();
    }


    /// <summary>
    /// Toggles the recipe menu. The sound plays before the toggle, so it is chosen from the old
    /// state: the close sound when the menu was open, the open sound when it was closed. Closing
    /// the selected building's menu also ends multi-selection. The recipe grid is closed every
    /// time, and opening the menu closes the menus of other production buildings.
    /// </summary>
    public void EnableUI()
    {
        AudioManager audioManager = AudioManager.instance;

        if (recipeSelectUI.activeSelf)
        {
            audioManager.PlayAudio_SoundEffect(audioManager.windmill_close, 0.8f, "windmill_close", this.gameObject);
        }
        else
        {
            audioManager.PlayAudio_SoundEffect(audioManager.windmill_open, 1.5f, "windmill_open", this.gameObject);
        }

        bool activeSelfBool = recipeSelectUI.activeSelf;
        recipeSelectUI.SetActive(!activeSelfBool);
        manager.ProductionBuildingMenuOpen(this, !activeSelfBool);

        if (activeSelfBool && manager.buildingTypeSelected == this)
        {
            multiSelectTabHolder.SetActive(false);
            manager.ClearSelectedProductionBuildings();
        }

        // The hover panel comes back only when the menu is now closed and the pointer is over the
        // building.
        InternalHoverUI((!recipeSelectUI.activeSelf) && hovered);

        if (recipeGrid == null)
        {
            var _rgs = RecipeGridSelector.instance;
            recipeGrid = _rgs != null ? _rgs : FindAnyObjectByType<RecipeGridSelector>();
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
    /// Closes the hover panel and menu of every other windmill. The shared selection is cleared
    /// when a closed menu belonged to the selected building, unless that building is in the middle
    /// of relaying a start.
    /// </summary>
    void DisableAllOtherSameUIs()
    {
        var windMills = manager.allWindmills;

        if (windMills != null && windMills.Count > 0)
        {
            foreach (var item in windMills)
            {
                if (item == this)
                    continue;

                if (item.hovered)
                {
                    item.DisableThisHoverUI();
                }

                var ob = item.recipeSelectUI;
                if (ob.activeSelf)
                {
                    ob.SetActive(false);

                    if (!item.currentlySendingInfoToOtherProduceBuildings && manager.buildingTypeSelected == item)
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
    /// Closes the hover panels and menus of the other kinds of production building kept by the
    /// Manager. Unlike DisableAllOtherSameUIs, it leaves the multi-selection alone.
    /// </summary>
    void DisableOtherConflictingUIs()
    {
        var cookingPots = manager.allCookingpots;

        if (cookingPots != null && cookingPots.Count > 0)
        {
            foreach (var item in cookingPots)
            {
                if (item == this)
                    continue;

                if (item.hovered)
                {
                    item.DisableThisHoverUI();
                }

                var ob = item.recipeSelectUI;
                if (ob.activeSelf)
                {
                    ob.SetActive(false);
                }
            }
        }

        var ovens = manager.allOvens;

        if (ovens != null && ovens.Count > 0)
        {
            foreach (var item in ovens)
            {
                if (item == this)
                    continue;

                if (item.hovered)
                {
                    item.DisableThisHoverUI();
                }

                var ob = item.recipeSelectUI;
                if (ob.activeSelf)
                {
                    ob.SetActive(false);
                }
            }
        }

        var juiceBarrels = manager.allJuicebarrels;

        if (juiceBarrels != null && juiceBarrels.Count > 0)
        {
            foreach (var item in juiceBarrels)
            {
                if (item == this)
                    continue;

                if (item.hovered)
                {
                    item.DisableThisHoverUI();
                }

                var ob = item.recipeSelectUI;
                if (ob.activeSelf)
                {
                    ob.SetActive(false);
                }
            }
        }
        var rocks = manager.allFermentationRocks;

        if (rocks != null && rocks.Count > 0)
        {
            foreach (var item in rocks)
            {
                if (item == this)
                    continue;

                if (item.hovered)
                {
                    item.DisableThisHoverUI();
                }

                var ob = item.recipeSelectUI;
                if (ob.activeSelf)
                {
                    ob.SetActive(false);
                }
            }
        }
        var barrels = manager.allUsefulBarrels;

        if (barrels != null && barrels.Count > 0)
        {
            foreach (var item in barrels)
            {
                if (item == this)
                    continue;

                if (item.hovered)
                {
                    item.DisableThisHoverUI();
                }

                var ob = item.recipeSelectUI;
                if (ob.activeSelf)
                {
                    ob.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Acts only when filled has changed since the last call. Becoming ready shows the popup, hides
    /// the hover panel and, after the final batch, forces the idle UI. Becoming not ready hides the
    /// popup and re-shows the hover panel if a run is active and hovered. The harvestable registry
    /// is updated on both transitions.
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
    /// The Manager's dictionary and list are created on first use. This building is registered
    /// once, keyed by its GameObject, with its current filled state. Later calls set
    /// availableForHarvest on the entry found in the dictionary.
    /// </summary>
    public void CheckHarvestableObject()
    {
        ManagerNullCheck();
        GameObject ob = gameObject;

        if (manager.findHarvestableObject == null)
            manager.findHarvestableObject = new Dictionary<GameObject, Manager.HarvestableObject>();

        if (manager.brain_HarvestableObjects == null)
            manager.brain_HarvestableObjects = new List<Manager.HarvestableObject>();

        if (!manager.findHarvestableObject.TryGetValue(ob, out var _ha))
        {
            var toAdd = new Manager.HarvestableObject()
            {
                scriptToAccess = this,
                objectRef = ob,
                transformRef = tTransform,
                availableForHarvest = filled,
                currentlyTargeted = false
            };
            manager.brain_HarvestableObjects.Add(toAdd);
            manager.findHarvestableObject.Add(ob, manager.brain_HarvestableObjects[manager.brain_HarvestableObjects.Count - 1]);
        }
        else
        {
            _ha.availableForHarvest = filled;
        }
    }
    /// <summary>
    /// The previous selection is cleared before selecting, so the shown count covers only buildings
    /// picked by this call.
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
    /// The building's world position is converted to a farm tilemap cell and cast to Vector2Int,
    /// which drops z, as the starting cell for the connected search.
    /// </summary>
    public void SelectConnectedOfType()
    {
        ManagerNullCheck();

        multiSelectTabHolder.SetActive(true);
        var worldPos = myRef.currentPos;
        manager.ClearSelectedProductionBuildings();
        manager.SelectConnectedProductionBuildings((Vector2Int)manager.farmTilemap.WorldToCell(worldPos), this);
        multiSelectedBuildingAmountText.SetText(manager.selectProductionBuildings.Count.ToString());
    }

    /// <summary>
    /// EnableUI flips the menu state, so this closes the menu only when it is currently open. It
    /// then calls Interact on the building reference.
    /// </summary>
    public void ForceCloseUI()
    {
        EnableUI();
        myRef.Interact();
    }
}
