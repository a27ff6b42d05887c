/*
 * Drives a tabbed journal menu with a crop list, a list of little guy types, an achievement grid
 * and stat counters, all shown through Unity UI. StartStuff must run before FixedUpdate does
 * anything. It loads the achievement assets, builds their tiles and clones the guy tabs, while
 * StartJournal builds the crop tabs. FixedUpdate then ticks three timers: it raises the lifetime
 * stat once a second, rechecks achievements every 2 seconds and refreshes the stat panels every
 * 0.2 seconds when a stat has changed. The static UpAchievementStat writes into SaveManager's
 * tracked stats and caches each stat's list index in achieveReRoute. Shared state includes the
 * static instance, the journalOpen and achievementsOpen flags, and Manager's activeScroll and
 * activeMenu, which point at the scrollbar of the selected tab.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class Journal : MonoBehaviour
{
    //Instance
    public static Journal instance;

    //Main Tab Svar
    public static bool journalOpen = false;
    /// <summary>
    /// Set by SelectTab when the achievement tab is chosen. While it is true, UpAchievementStat
    /// refreshes the achievement tiles at once instead of waiting for the 2-second check in
    /// FixedUpdate.
    /// </summary>
    public static bool achievementsOpen = false;
    /// <summary>
    /// Index into tabs. StartStuff sets it to -1 so FixedUpdate selects tabs[0] on the first open.
    /// Index 0 is treated as the crop tab and index 2 as the guy tab by ShadowMove and SelectTab.
    /// </summary>
    [ReadOnly] public int selectedTab;
    /// <summary>
    /// Makes ReselectScrollbar run once per opening of the journal; FixedUpdate clears it whenever
    /// the journal is closed.
    /// </summary>
    private bool checkedScroll;
    public RectTransform scrollableRect;

    //Plant Tab Vars
    [Space(15)][Header("Plants Tab")]
    public List<Item> allPlantSeeds = new List<Item>();
    /// <summary>
    /// Detail texts for the crop side view, filled by SelectPlant: 0 is the name, 1 the growth time
    /// and 2 the regrowth count, so at least three entries are needed.
    /// </summary>
    public List<TMP_Text> sideDetails = new List<TMP_Text>();
    /// <summary>
    /// Detail texts for the guy side view, filled by SelectInfo: 0 is the name, 1 the carry amount
    /// and 2 the speed.
    /// </summary>
    public List<TMP_Text> guySideDetails = new List<TMP_Text>();
    public GameObject plantButton;
    /// <summary>
    /// Entry 0 must be filled in the inspector with the template tab. GenerateFellasSection clones
    /// that tab for every other guy type, and SelectTab and the template's own click both select
    /// entry 0's requirements.
    /// </summary>
    public List<GuyInfo> guySelectorObs = new List<GuyInfo>();
    //shops unlocked vs crop info
    [ReadOnly, SerializeField] private List<PlantInfo> plantSelectorObs = new List<PlantInfo>();

    //Recipe Button
    public Button recipeButton;

    //Plan Side Views
    public Image plantSprite;
    public Image guySprite;
    /// <summary>
    /// Set by CheckPlants to the fraction of crops unlocked. Its parent object must carry a
    /// ButtonHover, which receives the "Progress: x/y" text.
    /// </summary>
    public Slider progressSlider;
    /// <summary>
    /// blankPlant is the icon on locked crop tabs. NonUnlockedIcon is the side image of a locked
    /// crop and the icon of hidden achievement tiles before they are completed.
    /// </summary>
    public Sprite blankPlant, NonUnlockedIcon;

    //Shadow Pieces
    public RectTransform plantShadowRect, guyShadowRect;
    /// <summary>
    /// ShadowMove follows this crop tab with plantShadowRect; SelectPlant sets it.
    /// </summary>
    [ReadOnly] public PlantInfo currentPlantSelected;
    /// <summary>
    /// ShadowMove follows this guy tab with guyShadowRect; SelectInfo sets it.
    /// </summary>
    [ReadOnly] public GuyInfo currentGuySelected;

    //Achievement Tab
    [Space(30)][Header("Achievements Tab")]
    public List<Achievement> achievementsToDisplay = new List<Achievement>();
    /// <summary>
    /// Template tile cloned once per achievement into its own parent. The code looks up its
    /// children by the names ProgressBackground, Background, ItemDisplay and TextBacking, and also
    /// uses its last child.
    /// </summary>
    public GameObject achievementObject;
    /// <summary>
    /// Same order as achievementsToDisplay. A tile's index here fixes its grid slot in
    /// MoveAllAchievements, five per row.
    /// </summary>
    public List<AchieveHold> allAchievementButtons = new List<AchieveHold>();
    /// <summary>
    /// Handshake with FixedUpdate. While achievementHovered is set, MoveAllAchievements runs every
    /// tick. Once the grid has settled (achievementMoved) and the resize coroutine has finished
    /// (achievementSized), all three flags are cleared and layout work stops.
    /// </summary>
    public bool achievementHovered = false, achievementMoved = false, achievementSized = false;
    /// <summary>
    /// One entry per tile that has a resize coroutine running, so a new expand or shrink on the
    /// same tile can stop the old coroutine first.
    /// </summary>
    [SerializeField] private List<AchievementScale> currentlyScalingAchievements = new List<AchievementScale>();
    /// <summary>
    /// Index in allAchievementButtons of the expanded tile, or -1 when none is expanded.
    /// MoveAllAchievements shifts this tile inward when it sits in an edge column.
    /// </summary>
    public int achievementHoveredIndex = -1;
    /// <summary>
    /// Shared highlight rectangle that sits behind the expanded tile. ExpandAchievement resizes and
    /// fades it, and MoveAllAchievements moves it with the tile.
    /// </summary>
    public RectTransform background;
    private Image backgroundImag;
    /// <summary>
    /// Alpha the background image had in the scene, captured by StartStuff before it zeroes the
    /// alpha; expanding fades back toward this value.
    /// </summary>
    private float backgroundTargetAlpha;
    /// <summary>
    /// Set at the end of GenerateAchievements; while it is false, FixedUpdate calls
    /// GenerateAchievements.
    /// </summary>
    private bool achievementsGenerated = false;
    public GameObject achievementProgressMain;
    public Color unlockedAchievementColor, lockedAchievementColor, lockedAchievementIconColor, unlockedBackgroundColor, lockedBackgroundColor;
    public List<AchieveHold> achievementsQueueToUnlock = new List<AchieveHold>();

    //Translator
    private Translator plantNameDisplay, guyNameDisplay;

    public RectTransform achievementPopup;
    [HideInInspector] public bool achievementUnlockInProgress = false;
    public Coroutine achievementUnlockRoutine;
    /// <summary>
    /// Each entry binds one text to one tracked stat; CheckAllStatPanels rewrites them.
    /// </summary>
    public List<StatInfoHolder> allStatPanels = new List<StatInfoHolder>(); 
    /// <summary>
    /// Set by UpAchievementStat. While it is true, FixedUpdate calls CheckAllStatPanels at each
    /// 0.2-second tick.
    /// </summary>
    private bool statWasAdjusted = false;
    private float statCheckTimer = 0f;
    [System.Serializable] public class StatInfoHolder
    {
        /// <summary>
        /// Text that receives the formatted value of statToUse.
        /// </summary>
        public TMP_Text textRef;
        public AchievementStat statToUse;
    }

    /// <summary>
    /// Gate for FixedUpdate, set at the end of StartStuff.
    /// </summary>
    private bool started = false;
    /// <summary>
    /// finishStart lets the first settled layout set achievementSized itself, since no resize
    /// coroutine has run yet. justGeneratedAchievements is true only for the first
    /// CheckAchievements after generation, so already unlocked achievements are passed to
    /// CheckThirdPartyAchievement once.
    /// </summary>
    private bool finishStart = false, justGeneratedAchievements = false;
    /// <summary>
    /// Seconds since the last periodic CheckAchievements; it resets at 2.
    /// </summary>
    private float checkAchievementTime = 0f;
    /// <summary>
    /// Seconds since the lifetime stat was last raised; it resets at 1.
    /// </summary>
    private float lifetime = 0f;
    /// <summary>
    /// Shown by SelectPlant when the selected crop is a water plant.
    /// </summary>
    public GameObject waterPlantLabel;

    private Manager manager;
    private RecipeBookHandler recipeBook;
    /// <summary>
    /// Static so that the static UpAchievementStat can reach it; CheckAchievements reassigns it on
    /// every call.
    /// </summary>
    private static SaveManager saveManagerInstance;
    /// <summary>
    /// Separate per-instance cache used only by CheckAllStatPanels.
    /// </summary>
    private SaveManager saveManager;

    // handles forcelly needing to create a instance when the menu is torn down -- this is only for safety sake :)
    private bool ManagerNullCheck()
    {
        // Returns true only on a call where the cache was empty and a lookup was tried, even if
        // that lookup also found nothing. FixedUpdate skips that tick when this returns true.
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        return false;
    }
    
    private void Awake()
    {
        ManagerNullCheck();
        // Set in Awake so that the static methods can reach this component before StartStuff runs.
        instance = this;
    }

    public void StartStuff()
    {
        // background must be assigned and carry an Image, or the calls below throw.
        backgroundImag = background.GetComponent<Image>();
        Color color = backgroundImag.color;
        backgroundTargetAlpha = color.a;
        // Loads every Achievement asset under a Resources folder named "Achievements". The order
        // of the returned list becomes the tile order and the grid order.
        achievementsToDisplay = Resources.LoadAll<Achievement>("Achievements").ToList();

        // Needs achievementsToDisplay loaded above; it builds the tiles and runs a first
        // CheckAchievements.
        GenerateAchievements();
        GenerateFellasSection();

        //optimize for not constantly being aranged
        achievementHovered = true;
        achievementHoveredIndex = -1;
        color.a = 0f;
        backgroundImag.color = color;
        // -1 tells FixedUpdate that no tab has been chosen yet, so the first open selects tabs[0].
        selectedTab = -1;

        started = true;
    }

    private void FixedUpdate()
    {
        if (started == false) return; //just of safety
        // A tick in which the Manager had to be looked up again does no other work.
        if (ManagerNullCheck() == true) return; 

        // First open after StartStuff: no tab is selected, so tabs[0] is selected through the same
        // path a click uses.
        if (journalOpen && selectedTab == -1)
        {
            if (selectedTab <= 0)
            {
                SelectTab(tabs[0].tabObj); //safety
            } 
        }
        else if (journalOpen && checkedScroll == false)
        {
            ReselectScrollbar();
            checkedScroll = true;
        }
        else if (journalOpen == false)
        {
            checkedScroll = false;
        }

        // The shadow is redrawn every tick on the crop tab (0) and the guy tab (2), so it tracks
        // tabs that move or scale.
        if (selectedTab == 0 || selectedTab == 2)
        {
            ShadowMove();
        }
        if (achievementsGenerated == false) GenerateAchievements();
        if (achievementHovered == true) MoveAllAchievements();
        // Layout and resize have both finished, so hover-driven updates stop until a click or
        // hover sets achievementHovered again.
        if (achievementMoved == true && achievementSized == true)
        {
            achievementHovered = false;
            achievementMoved = false;
            achievementSized = false;
        }

        // In FixedUpdate, Unity returns the fixed timestep from Time.deltaTime, so the timers
        // below advance by that step each tick.
        float delta = Time.deltaTime;

        lifetime += delta;
        // Adds one to the lifetime stat per accumulated second. Resetting to 0 drops any
        // overshoot; with a 0.02 s step, that is one raise every 50 ticks.
        if(lifetime >= 1)
        {
            lifetime = 0;
            UpAchievementStat(AchievementStat.lifetime);
        }

        checkAchievementTime += delta;
        // Periodic recheck, so stats that change while the achievement tab is closed still unlock
        // their achievements within about 2 seconds.
        if (checkAchievementTime >= 2)
        {
            checkAchievementTime = 0f;
            instance.CheckAchievements();
        }

        statCheckTimer += delta;
        // Throttles stat panel text updates to at most five per second.
        if(statCheckTimer >= 0.2f)
        {
            statCheckTimer = 0f;
            if(statWasAdjusted == true)
            {
                CheckAllStatPanels();
            }
        }
    }

    /// <summary>
    /// Cache from a stat to its index in SaveManager.achievementStatsToTrack, filled lazily by
    /// UpAchievementStat. The cached index is only right while that list keeps its order.
    /// </summary>
    private static Dictionary<AchievementStat, int> achieveReRoute = new Dictionary<AchievementStat, int>();

    //static void is for accessing it from another script for example in manager to update the plant tab
    public static void StartJournal()
    {
        // Errors from building the crop tabs are logged instead of being passed to the caller.
        try
        {
            //setup input plan tab
            instance.GeneratePlantTabs();
        }
        catch (Exception e)
        {
            Debug.LogError($"{nameof(StartJournal)}() : Error, {e.Message}");
        }
    }

    public void GenerateFellasSection()
    {
        // The template tab stands for the first guy type; every other type gets a clone under the
        // same parent.
        GameObject prefabTab = guySelectorObs[0].tab.gameObject;
        // This local hides the static field of the same name; it is used only to read the guy type
        // list.
        SaveManager saveManagerInstance = SaveManager.instance != null ? SaveManager.instance : FindAnyObjectByType<SaveManager>();
        List<LittleGuyRequirements> allLittleGuysRefs = saveManagerInstance.allLittleGuyTypes;
        int guyCount = allLittleGuysRefs.Count;
        RectTransform prefabTabRect = prefabTab.GetComponent<RectTransform>();
        // The template's anchored position is the grid origin; the fixed pair is used only when
        // the template has no RectTransform.
        Vector2 prefabTabPos = prefabTabRect != null ? new Vector2(prefabTabRect.anchoredPosition.x, prefabTabRect.anchoredPosition.y) : new Vector2(-245f, 171f);
        float xChange = 250.5f;
        float yChange = 46.15f;
        //starting default prefab, same as the crop one ^^
        int index = 1;
        // Starts at 1 because type 0 is shown by the template tab itself.
        for (int i = 1; i < guyCount; i++)
        {
            // After the loop, index equals the number of guy types: it starts at 1 and rises once
            // per clone, so 4 types give 4.
            index++;
            LittleGuyRequirements stats = allLittleGuysRefs[i];
            GameObject guyTab = Instantiate(prefabTab, prefabTab.transform.parent);
            guyTab.transform.GetChild(0).GetComponent<Image>().color = stats.littleGuyColor;
            RectTransform guyRect = guyTab.GetComponent<RectTransform>();
            // Three columns 250.5 apart. The row is i / 3, and each row is the tab height plus
            // 46.15 lower. For example, i = 4 lands in column 1 of row 1, at origin x + 250.5 and
            // origin y − (height + 46.15).
            guyRect.anchoredPosition = new Vector2(prefabTabPos.x + i % 3 * xChange, prefabTabPos.y - (i / 3) * (guyRect.sizeDelta.y + yChange));

            GuyInfo info = new GuyInfo();
            info.requirementRef = stats;
            info.tab = guyTab.transform;
            info.type = stats.littleGuyType;

            Button selector = guyTab.GetComponent<Button>();
            selector.onClick.RemoveAllListeners();
            // The lambda captures this iteration's stats, so each clone selects its own type.
            selector.onClick.AddListener(() => { 
                SelectInfo(stats); 
            });

            guySelectorObs.Add(info);
        }

        JournalTab getGuyTab = tabs.Find(x => x.tabName == tabNames.Info);
        if(getGuyTab != null)
        {
            // Scroll steps are half the tab count with a floor of 10; for example, 4 types give 2,
            // raised to 10, and 30 types give 15.
            float amount = (index == 1) ? 2f : index / 2f;
            amount = (amount < 10f) ? 10f : amount;
            getGuyTab.scrollBar.amountOfSteps = amount;
            getGuyTab.scrollBar.maxHeight = Mathf.Ceil(prefabTabPos.y + (yChange * index / 3f) + prefabTabRect.sizeDelta.y); //this one is very messin up 1 ending
        }

        Button guyPrefab = prefabTab.GetComponent<Button>();
        guyPrefab.onClick.RemoveAllListeners();
        // The template's click selects entry 0, which was filled in the inspector, not in the loop
        // above.
        guyPrefab.onClick.AddListener(() => { SelectInfo(guySelectorObs[0].requirementRef); });
    }

    public void GeneratePlantTabs()
    {
        ManagerNullCheck();
        if (manager == null) return;
        // Without seed items there is nothing to build, and the stat update and sorting are
        // skipped.
        if(allPlantSeeds == null || allPlantSeeds.Count <= 0) return;

        int unlockedCount = 0;
        for(int i = 0; i < allPlantSeeds.Count; i++)
        {
            Item plantRef = allPlantSeeds[i];
            // Clones go under the first child of scrollableRect; SortPlantSelectors gives them
            // their real positions afterward.
            GameObject plantObject = Instantiate(plantButton, scrollableRect.transform.position, Quaternion.identity, scrollableRect.transform.GetChild(0).transform);
            Button plantSelector = plantObject.GetComponent<Button>();
            // A button prefab with no Button component ends the whole method here, so neither the
            // crop stat nor the sorting below runs.
            if (plantSelector == null) return;

            // A crop counts as unlocked only when its seed item is in the Manager's shop list.
            bool yes = manager.availableItemsForShop != null && manager.availableItemsForShop.Count > 0 && manager.availableItemsForShop.Contains(plantRef);

            PlantInfo info = new PlantInfo();
            info.tab = plantObject.transform;
            info.plant = plantRef;
            info.unlocked = yes;
            if (info.unlocked) unlockedCount++;

            SetupPlantSelects(info);

            // Captures this iteration's info, so each tab selects its own crop.
            plantSelector.onClick.AddListener(() => { SelectPlant(info); });
            plantSelectorObs.Add(info);
        }

        // Sets the stat to the absolute count. Because UpAchievementStat raises amounts of 0 or
        // less to 1, zero unlocked crops are stored as 1.
        UpAchievementStat(AchievementStat.cropsUnlocked, unlockedCount, true);
        SortPlantSelectors();
    }

    public void SortPlantSelectors()
    {
        if (plantSelectorObs == null || plantSelectorObs.Count <= 0) return;

        try
        {
            // Origin of the crop grid in the local space of the tab parent.
            Vector3 offset = new Vector3(-240f, 163, 0f);
            int count = plantSelectorObs.Count;
            for (int i = 0; i < count; i++)
            {
                PlantInfo plant = plantSelectorObs[i];
                if (plant != null)
                {
                    Transform container = plant.tab;
                    if (container == null) continue;

                    // Three columns 240 apart and rows 163 lower. For example, i = 4 sits at
                    // column 1, row 1, which is (−240 + 240, 163 − 163) = (0, 0).
                    container.localPosition = offset + new Vector3(240f * (i % 3), -163f * Mathf.Floor(i / 3), 0f);
                    if (!container.gameObject.activeSelf) container.gameObject.SetActive(true); //failsafe
                }
            }

            JournalTab getplantTab = tabs.Find(x => x.tabName == tabNames.Plant);
            if (getplantTab != null)
            {
                float amount = (plantSelectorObs == null) ? 10f : plantSelectorObs.Count / 2f;
                getplantTab.scrollBar.amountOfSteps = amount < 10f ? 10f : amount;
                // Scrolling starts after the three rows visible on screen. For example, 20 crops
                // give ceil(6.67) = 7 rows and (7 − 3) × 163 = 652; 9 or fewer crops give 0 or
                // less.
                getplantTab.scrollBar.maxHeight = (Mathf.Ceil(plantSelectorObs.Count / 3f) - 3) * 163f; //total / 3 rounded up, the 3 is cause thats the amount on top of the screen, 163 is the height from each
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"{nameof(SortPlantSelectors)}() : Error, {e.Message}");
        }
    }

    public void SelectPlant(PlantInfo info)
    {
        ManagerNullCheck();
        if (manager == null) return;
        
        if(plantSelectorObs == null || plantSelectorObs.Count <= 0) return;

        // Recolors every crop tab. An unlocked selected tab gets the highlight color, a locked
        // selected tab the darkest base color, and the other tabs normal or shadowed colors by
        // unlock state.
        foreach (var selector in plantSelectorObs)
        {
            Image tabImage = selector.tab.GetComponent<Image>();

            if (selector == info)
            {
                if (tabImage != null)
                    tabImage.color = selector.unlocked ? manager.ui_highlightedColor : 
                        manager.ui_baseColor_MuchDarker; //MuchDarker for default, this could be used for when an unreachable plant is unlocked

                //shadow
                currentPlantSelected = selector;
                ShadowMove();
            }
            else
            {
                if (tabImage != null)
                    tabImage.color = selector.unlocked ? manager.ui_baseColor : manager.ui_baseColor_Dark * manager.ui_shadowColor;
            }
        }

        // Assumes every seed item has at least one linked plant; index 0 is the one shown
        // everywhere in this view.
        if(info.plant.linkedPlant[0].isWaterPlant)
        {
            waterPlantLabel.SetActive(true);
        }
        else
        {
            waterPlantLabel.SetActive(false);
        }

        // A locked crop shows only "?" and the locked icon. The other detail lines and the recipe
        // button are hidden, and the method returns early.
        if (info.unlocked == false)
        {
            //side image
            if(plantSprite != null) plantSprite.sprite = NonUnlockedIcon;

            sideDetails[0].text = "?";
            for(int i = 1; i < sideDetails.Count; i++)
            {
                if (sideDetails[i] == null) continue;
                sideDetails[i].gameObject.SetActive(false); //safety
            }
            recipeButton.gameObject.SetActive(false);
            return;
        }

        if(info.unlocked == true)
        {
            // The recipe book is looked up once and cached for later selections.
            if (recipeBook == null)
            {
                RecipeBookHandler recBook = RecipeBookHandler.instance;
                recipeBook = recBook != null ? recBook : FindAnyObjectByType<RecipeBookHandler>();
            }

            // Listeners are cleared on each selection so they don't pile up. The first listener
            // added makes the Manager close its recipe settings, and the second, added below, runs
            // the search.
            recipeButton.onClick.RemoveAllListeners();
            recipeButton.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
                manager.Settings_CloseRecipes();
            }));

            PlantData plantDataRef = info.plant.linkedPlant[0];
            GameObject plantPrefab = plantDataRef != null ? plantDataRef.output_Main : null;
            ItemRef plantRef = plantPrefab != null ? plantPrefab.GetComponent<ItemRef>() : null;
            Item plantItemRef = plantRef != null ? plantRef.itemRef : null;

            bool foundItemRecipe = false;
            // Enables the recipe button when any loaded item with a recipe list is this crop's
            // harvest item, or has a recipe that requires it. The break leaves only the inner
            // loop, so the outer scan still covers every item.
            foreach(Item item in SaveManager.allLoadedItemsFromResources)
            {
                List<Item.CraftingRecipe> recipes = item.recipes;
                if(recipes != null)
                {
                    foreach(var recipe in recipes)
                    {
                        if(item == plantItemRef || recipe.requiredItem == plantItemRef)
                        {
                            foundItemRecipe = true;
                            break;
                        }
                    }
                }
            }

            recipeButton.interactable = foundItemRecipe;

            Manager.ReturnBaseNSecondaryTranslateKeys(plantItemRef, out string baseKey, out string secondaryKey);
            // The translated name of the harvest item becomes the search text for the recipe book.
            string translatedRequired = plantItemRef != null ? Translator.GetFullTranslationFromKeys(baseKey, secondaryKey, "") : "";

            if(plantItemRef != null)
            {
                recipeButton.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
                    recipeBook.ForceSearch(translatedRequired);
                }));
            }

            recipeButton.gameObject.SetActive(true);
        }

        Item plantResourceRef = info.plant;
        PlantData plantDataResourceRef = plantResourceRef != null ? plantResourceRef.linkedPlant[0] : null;
        GameObject prefabResource = plantDataResourceRef != null ? plantDataResourceRef.output_Main : null;
        SpriteRenderer spriteResourceRef = prefabResource != null ? prefabResource.GetComponent<SpriteRenderer>() : null;

        //side image
        if (plantSprite != null) plantSprite.sprite = info.unlocked && plantDataResourceRef.displaySprite != null ? plantDataResourceRef.displaySprite : spriteResourceRef != null ? spriteResourceRef.sprite : NonUnlockedIcon;

        //side details
        //name
        TMP_Text nameText = sideDetails[0];
        
        // Builds the translation key from the lower-cased name with "seed", "sapling" and spaces
        // removed. For example, "Oak Sapling" on a planting item becomes "item.oak" with the
        // label.sapling suffix.
        string itemName = plantResourceRef.itemName;
        string noCaps = itemName.ToLower();
        bool isPlanting = plantResourceRef.forPlanting;
        //edge cases to remove
        bool isSapling = false;
        if (isPlanting && noCaps.Contains("sapling")) isSapling = true; //to add one after the name too :)

        string textAbleValue = noCaps.Replace("seed", "").Replace("sapling", "").Replace(" ", "");

        // A Translator is added to the name text on the first selection and reused afterward.
        Translator translate = plantNameDisplay == null ? nameText.gameObject.AddComponent<Translator>() : plantNameDisplay;
        translate.storeBaseKey = "item." + textAbleValue;
        if (isSapling)
            translate.partTwoKey = "label.sapling";
        else
            translate.partTwoKey = "";
        Debug.LogWarning("name:" + itemName + " || final:" + textAbleValue);
        if (plantNameDisplay == null)
            plantNameDisplay = translate;
        plantNameDisplay.ReloadKey();

        //growth time
        LanguageHandler langHandler = LanguageHandler.Instance == null ? FindAnyObjectByType<LanguageHandler>() : LanguageHandler.Instance;
        string growTime = langHandler.GetTranslation("ui.journal.growth");
        // Growth time is the translated label followed by Manager.TimeFromSeconds of the plant's
        // growth seconds.
        sideDetails[1].text = growTime + Manager.TimeFromSeconds(plantDataResourceRef.growthTimeInSeconds);
        sideDetails[1].gameObject.SetActive(true);

        //regrowths
        int tries = plantDataResourceRef.regrowthStages;
        // The line shows the infinite label when regrowth is infinite, otherwise the stage count.
        // For example, 3 stages give the label plus "3", and 0 stages without infinite regrowth
        // hide the line.
        bool infiniteRegrow = plantDataResourceRef.infiniteRegrow;
        bool doParseOut = tries > 0 | infiniteRegrow;
        string regrowProgress = langHandler.GetTranslation("ui.journal.regrowths");
        string infinite = langHandler.GetTranslation("ui.journal.infinite");
        sideDetails[2].text = regrowProgress + (!doParseOut ? "" : (infiniteRegrow ? $"{infinite}" : $"{tries}"));
        sideDetails[2].gameObject.SetActive(doParseOut);
    }

    public void SelectInfo(LittleGuyRequirements prefabGuy)
    {
        ManagerNullCheck();
        if (manager == null) return;

        if (guySelectorObs == null || guySelectorObs.Count <= 0) return;

        int count = guySelectorObs.Count;
        GuyType type = prefabGuy.littleGuyType;

        for (int i = 0; i < count; i++)
        {
            GuyInfo info = guySelectorObs[i];
            Image tabImage = info.tab.GetComponent<Image>();

            // Tabs are matched by guy type, so every tab of the chosen type is highlighted and the
            // last match becomes currentGuySelected.
            if (info.type == type)
            {
                if (tabImage != null)
                    tabImage.color = manager.ui_highlightedColor;

                //shadow
                currentGuySelected = info;
                ShadowMove();
            }
            else
            {
                if (tabImage != null)
                    tabImage.color = manager.ui_baseColor;
            }
        }

        //side image
        if (guySprite != null) 
        {
            // The side image reuses the sprite from the selected tab's first child and tints it
            // with the type's color.
            guySprite.sprite = (currentGuySelected.tab?.GetChild(0)?.GetComponent<Image>()?.sprite);
            guySprite.color = prefabGuy.littleGuyColor;
        }

        //side details
        //name
        TMP_Text nameText = guySideDetails[0];
        // Key is "ui.guylabel." plus the lower-cased enum name of the type.
        string littleGuyType = type.ToString().ToLower();
        Translator translate = guyNameDisplay == null ? nameText.gameObject.AddComponent<Translator>() : guyNameDisplay;
        translate.storeBaseKey = "ui.guylabel." + littleGuyType;
        if (guyNameDisplay == null)
            guyNameDisplay = translate;
        guyNameDisplay.ReloadKey();

        //carry amount
        LanguageHandler langHandler = LanguageHandler.Instance == null ? FindAnyObjectByType<LanguageHandler>() : LanguageHandler.Instance;
        string carryTranslated = langHandler.GetTranslation("ui.journal.carryamount");
        guySideDetails[1].text = carryTranslated + " " + prefabGuy.carryAmount.ToString();
        guySideDetails[1].gameObject.SetActive(true);

        //speed
        string speedTranslated = langHandler.GetTranslation("ui.journal.speed");
        // Speed is shown as walkSpeed times 10; for example, 0.35 is shown as 3.5.
        guySideDetails[2].text = speedTranslated + " " + (prefabGuy.walkSpeed * 10f).ToString();
        guySideDetails[2].gameObject.SetActive(true);
    }

    public void CheckPlants()
    {
        ManagerNullCheck();
        if (manager == null) return;
        // Builds the tabs on demand when none exist yet, then gives up if that still produced
        // none.
        if (plantSelectorObs == null || plantSelectorObs.Count <= 0)
        {
            GeneratePlantTabs();
        }
        if (plantSelectorObs == null || plantSelectorObs.Count <= 0) return;

        int unlockedCount = 0;
        int plantCount = plantSelectorObs.Count;
        for (int i = 0; i < plantCount; i++)
        {
            PlantInfo info = plantSelectorObs[i];
            
            bool hasPlantUnlocked = manager.availableItemsForShop != null && manager.availableItemsForShop.Count > 0 && manager.availableItemsForShop.Contains(info.plant);

            //resource keeper
            if (hasPlantUnlocked == true)
            {
                unlockedCount++;
            }

            // Only a change from locked to unlocked is written back to info. A crop that leaves
            // the shop list keeps its unlocked flag, though its tab is still rebuilt.
            if (info.unlocked != hasPlantUnlocked)
            {
                if (hasPlantUnlocked == true)
                    info.unlocked = hasPlantUnlocked;
                SetupPlantSelects(info);
            }
        }

        //total plants
        UpAchievementStat(AchievementStat.cropsUnlocked, unlockedCount, true);

        // For example, 5 unlocked out of 20 tabs gives 0.25.
        progressSlider.value = (float)unlockedCount / (float)plantSelectorObs.Count;
        progressSlider.transform.parent.GetComponent<ButtonHover>().hoverText = $"Progress: {unlockedCount}/{plantSelectorObs.Count}";

        //update ui for now, wont be constantly cecking the journal is open
        if (journalOpen == false) return;
        
        // While the journal is open, clicking the first crop tab refreshes the side view with the
        // new unlock state.
        plantSelectorObs[0].tab.GetComponent<Button>()?.onClick.Invoke();
    }

    public void SetupPlantSelects(PlantInfo info)
    {
        // Any failure while styling one tab is logged, so callers that loop over tabs go on with
        // the rest.
        try
        {
            ManagerNullCheck();
            Transform tab = info.tab;
            if (tab == null) return;
            if (manager == null) return;

            Image background = tab.GetComponent<Image>();
            // The tab's first child is the crop icon, and its second child is the water marker,
            // which this method only ever turns on.
            Image plantImage = tab.GetChild(0).GetComponent<Image>();

            //resoruces
            Item plantRef = info.plant;
            PlantData plantData = plantRef != null ? plantRef.linkedPlant[0] : null;
            GameObject prefab = plantData != null ? plantData.output_Main : null;
            SpriteRenderer spriteRef = prefab != null ? prefab.GetComponent<SpriteRenderer>() : null;

            if (plantData.isWaterPlant == true)
            {
                tab.GetChild(1).gameObject.SetActive(true); //water icon on water plants
            }

            //image setup
            if (plantImage != null)
            {
                // For an unlocked crop, the sprite is the plant's displaySprite, else the harvest
                // prefab's SpriteRenderer sprite. A locked crop always gets blankPlant.
                plantImage.sprite = info.unlocked && plantData.displaySprite != null ? plantData.displaySprite : (info.unlocked && spriteRef != null) ? spriteRef.sprite : blankPlant;
                // Multiplying white by 0.4 dims the locked icon and also lowers its alpha to 0.4.
                plantImage.color = info.unlocked ? Color.white : Color.white * 0.4f;
                plantImage.transform.localScale = info.unlocked ? Vector3.one : Vector3.one * 0.85f; //scaledown because the base image is pretty bloated (BAD)
            }

            //background
            if (background != null)
                background.color = info.unlocked ? manager.ui_baseColor : manager.ui_baseColor_Dark * manager.ui_shadowColor;

            SetTranslatorKeys(info);
        }
        catch (Exception e)
        {
            Debug.LogError($"{nameof(SetupPlantSelects)}() : Error, {e.Message}");
        }
    }

    private void SetTranslatorKeys(PlantInfo info)
    {
        // The tab's Translator is looked up once and kept on the PlantInfo.
        if(info.translate == null) info.translate = info.tab.GetComponent<Translator>();

        if (info.translate != null) info.translate.ignore = false; //failsafe

        if (info.unlocked)
        {
            // Unlocked tabs show the crop's name ID; locked tabs get the two "unknown" keys
            // instead.
            info.translate.storeBaseKey = LanguageHandler.GetCropNameID(info.plant.linkedPlant[0]);
            info.translate.partTwoKey = "";
        }
        else
        {
            info.translate.storeBaseKey = "ui.journal.unknown.base";
            info.translate.partTwoKey = "ui.journal.unknown.secondary";
        }
        info.translate.twoPartPopup = true;

        info.translate.ReloadKey();
    }

    private void ReselectScrollbar()
    {
        ManagerNullCheck();
        if (manager == null)
        {
            Debug.LogError("Manager Null on Journal Tab Select");
            return;
        }

        // selectedTab must be a valid index here; FixedUpdate calls this only after a tab has been
        // selected.
        JournalTab currentSelected = tabs[selectedTab];

        //main obj
        if (currentSelected != null)
            currentSelected.mainObj.SetActive(true);
        
        //scrollbar
        manager.activeScroll = currentSelected.scrollBar;
        manager.activeMenu = currentSelected.scrollableRect;
    }

    //set each tab to a different gameobject and add a corosponding script to each one for clicking
    public void SelectTab(GameObject tab)
    {
        //reset current select if any
        ManagerNullCheck();
        if (manager == null)
        {
            Debug.LogError("Manager Null on Journal Tab Select");
            return;
        }

        //tab
        Image tabImage = tab.GetComponent<Image>();
        // The clicked tab gets the base color with shadow-colored text; the other tabs are
        // darkened in the loop below.
        tabImage.color = manager.ui_baseColor;
        TMP_Text tabText = tab.transform.GetChild(0).GetComponent<TMP_Text>();
        tabText.color = manager.ui_shadowColor;

        //main body
        JournalTab selStore = tabs.Find(x => x.tabObj == tab);
        if (selStore != null) selStore.mainObj.SetActive(true); //safety
        
        //scrollbar
        manager.activeScroll = selStore.scrollBar;
        manager.activeMenu = selStore.scrollableRect;

        //for achievement optimization
        if (selStore != null)
        {
            // Drives the live achievement refresh in UpAchievementStat.
            if (selStore.tabName == tabNames.Achievement) achievementsOpen = true;
            else achievementsOpen = false;
        }

        //show current tab
        if (tabs == null || tabs.Count <= 0) return;

        selectedTab = tabs.IndexOf(selStore);

        // Opening the tab at index 2 always selects the first guy type, so its side view is never
        // empty.
        if (selectedTab == 2) SelectInfo(guySelectorObs[0].requirementRef);
        
        for (int i = 0; i < tabs.Count; i++)
        {
            JournalTab currentTab = tabs[i];
            GameObject tabCompToMod = currentTab.tabObj;
            // The clicked tab is skipped; every other tab gets dark styling and has its body
            // hidden.
            if (tabCompToMod == tab) continue;

            //back attempt to opt when achievements closed
            if (currentTab.tabName == tabNames.Achievement)
                MoveAllAchievements();

            tabCompToMod.GetComponent<Image>().color = manager.ui_baseColor_Dark;
            tabCompToMod.transform.GetChild(0).GetComponent<TMP_Text>().color = Color.white;
            currentTab.mainObj.SetActive(false);
        }
    }

    public void ShadowMove()
    {
        if (selectedTab == 2)
        {
            GuyInfo info = currentGuySelected;
            if (info != null)
            {
                Transform tab = info.tab;
                // The shadow sits 0.2 world units below the tab, at 1.07 times its scale and with
                // the same rotation.
                guyShadowRect.position = tab.position - new Vector3(0f, 0.2f, 0f);
                guyShadowRect.localScale = tab.localScale * 1.07f;
                guyShadowRect.rotation = tab.rotation;
            }
        }
        else
        {
            PlantInfo info = currentPlantSelected;
            if (info != null)
            {
                Transform tab = info.tab;
                plantShadowRect.position = tab.position - new Vector3(0f, 0.2f, 0f);
                plantShadowRect.localScale = tab.localScale * 1.07f;
                plantShadowRect.rotation = tab.rotation;
            }
        }
    }

    public void GenerateAchievements()
    {
        // Tells the CheckAchievements call below to report already unlocked achievements once.
        justGeneratedAchievements = true;

        SaveManager saveManager = SaveManager.instance != null ? SaveManager.instance : FindAnyObjectByType<SaveManager>();
        List<SaveManager.SaveAchievementsInfo> loaded = saveManager.achievementInfosLoaded;
        // When the save holds no achievement records, every tile starts out not unlocked.
        bool usableLoaded = loaded != null && loaded.Count > 0;

        //foreach achievement, generate on screen
        for(int i = 0; i < achievementsToDisplay.Count; i++)
        {
            Achievement achieve = achievementsToDisplay[i];

            // Clones go under the template's parent and start at the local origin;
            // MoveAllAchievements then slides them into the grid.
            GameObject tileObject = Instantiate(achievementObject, Vector2.zero, Quaternion.Euler(Vector2.zero), achievementObject.transform.parent);
            RectTransform tileRect = tileObject.GetComponent<RectTransform>();
            tileRect.localPosition = Vector3.zero;

            //setup for progress
            int currentValue = 0;
            int target = achieve.a_StatTarget;
            AchievementStat targetType = achieve.a_StatToUse;
            bool forceUnlock = targetType == AchievementStat.forceUnlockOnly;
            if (saveManager != null)
            {
                //set up current value based on save
                SaveManager.AchieveStat foundStat = saveManager.achievementStatsToTrack.Find(x => x.statToTrack == targetType);
                if(foundStat != null)
                {
                    // Current progress is the stat value tracked by the save, or 0 when that stat
                    // isn't tracked.
                    currentValue = foundStat.currentStat;
                }
            }

            Transform backSlider = tileRect.Find("ProgressBackground");
            ButtonHover hover = backSlider.GetComponent<ButtonHover>(); 
            Slider progress = null;
            Transform progressObj = backSlider.GetChild(0);
            if (progressObj != null)
                progress = progressObj.GetComponent<Slider>();
            // Saved records are matched to assets by achievement ID.
            SaveManager.SaveAchievementsInfo savedInfo = usableLoaded ? loaded.Find(x => x.ID == achieve.a_ID) : null; //achievement == name
            bool exists = savedInfo != null;
            bool unlocked = exists == true && savedInfo.unlocked == true; //for visuals
            bool achieveComplete = exists == true && savedInfo.finished == true;
            AchieveHold hold = new AchieveHold
            {
                rect = tileRect,
                achieveRef = achieve,
                achievementFinished = forceUnlock == false ? currentValue >= target : achieveComplete,
                a_StatToUse = targetType,
                targetInt = target,
                slideRef = progress,
                hoverRef = hover,
                completedUnlock = unlocked
            };

            Image backOver = tileRect.GetComponent<Image>();
            if (backOver != null)
            {
                backOver.color = hold.completedUnlock ? unlockedAchievementColor : lockedAchievementColor;
            }
            Image backImage = tileRect.Find("Background").GetComponent<Image>();
            if (backImage != null)
            {
                backImage.color = hold.completedUnlock ? unlockedBackgroundColor : lockedBackgroundColor;
            }
            Image displayImage = tileRect.Find("ItemDisplay").GetComponent<Image>();
            if(displayImage != null)
            {
                // Hidden achievements show the locked icon even after completion here;
                // CheckAchievements swaps in the real icon once they complete.
                if (!achieve.hidden) displayImage.sprite = achieve.a_Icon;
                else displayImage.sprite = NonUnlockedIcon;

                if (!hold.completedUnlock)
                {
                    Color colorPick = lockedAchievementIconColor;
                    displayImage.color = colorPick;
                }
            }

            Transform textBack = tileRect.Find("TextBacking");

            //force unlocked only shortener
            if(forceUnlock == true)
            {
                hold.differentMaxSize = true;
                hold.expandedMaxSize.y = 270f;

                //little mod here
                RectTransform textBackRect = textBack.GetComponent<RectTransform>();
                Vector2 curOff = textBackRect.offsetMin;
                curOff.y = 7.45f;
                textBackRect.offsetMin = curOff;
                if (backSlider != null) backSlider.gameObject.SetActive(false); //has seperated fast enough off the ground to deactivate this
            }

            //text
            TMP_Text titleText = textBack.GetChild(0).GetComponent<TMP_Text>();
            if(titleText != null)
            {
                // Hidden, not yet completed achievements show their hint title and hint
                // description.
                titleText.SetText(achieve.hidden && !hold.completedUnlock ? achieve.hiddenTitle : achieve.a_Name);
            }
            TMP_Text descrText = textBack.GetChild(1).GetComponent<TMP_Text>();
            if(descrText != null)
            {
                descrText.SetText(achieve.hidden && !hold.completedUnlock ? achieve.hiddenDescriptionHint : achieve.a_Description);
            }

            //progress bar stuff
            if(hover != null)
            {
                hover.hoverText = $"Progress: {currentValue} / {target}";
            }
            if(progress != null)
            {
                // The slider range is 0 to the target, so the bar fills at 12 of 12, for example.
                progress.maxValue = target;
                progress.value = currentValue;
            }
            

            tileObject.SetActive(true);
            if (hold.completedUnlock == true)
            {
                //tof
                Transform enableLast = tileObject.transform;
                int count = enableLast.childCount;
                // The tile's last child is turned on only for achievements already unlocked in the
                // save.
                enableLast.GetChild(count - 1).gameObject.SetActive(true);
            }
            allAchievementButtons.Add(hold);
        }

        // First check right after generation; it also reports saved unlocks to
        // CheckThirdPartyAchievement.
        CheckAchievements();

        achievementsGenerated = true;

        //start off, just in tof
        MoveAllAchievements();
    }

    public void CheckAchievements()
    {
        ManagerNullCheck();
        // Refreshes the static SaveManager cache on every call and stops when no SaveManager
        // exists.
        if ((saveManagerInstance = SaveManager.instance == null ? FindFirstObjectByType<SaveManager>() : SaveManager.instance) == null) return;

        string possibleProgressHover = "";
        int unlockCount = 0, totalCount = allAchievementButtons.Count;
        for (int i = 0; i < totalCount; i++)
        {
            AchieveHold holder = allAchievementButtons[i];
            AchievementStat stat = holder.a_StatToUse;
            // Achievements without a stat skip the progress update but can still be recolored
            // below through their saved unlock.
            if (stat != AchievementStat.forceUnlockOnly) //stats are only computed when the achievement can complete from them
            {
                int rerouteIndex;
                // Uses the cached list index when UpAchievementStat has already found this stat,
                // otherwise searches the list.
                SaveManager.AchieveStat value = achieveReRoute.TryGetValue(stat, out rerouteIndex) ? saveManagerInstance.achievementStatsToTrack[rerouteIndex] : saveManagerInstance.achievementStatsToTrack.Find(x => x.statToTrack == stat);
                if (value == null) continue;

                //now check value
                if (stat == AchievementStat.cropsUnlocked) //patch to ignore age since plants unlocked achieves the age 1, not 0
                {
                    //terr hardcoded logic in ther
                    float minusOfPlantSeedCountSinceAge1 = holder.targetInt == allPlantSeeds.Count ? value.currentStat : value.currentStat - 1; //for ending achievement +1 more cause thats the "look at the x achievement"
                    holder.slideRef.value = minusOfPlantSeedCountSinceAge1;
                    holder.achievementFinished = minusOfPlantSeedCountSinceAge1 >= holder.targetInt;
                }
                else
                {
                    holder.achievementFinished = value.currentStat >= holder.targetInt;
                    holder.slideRef.value = value.currentStat;
                }

                //for the hovertext
                if (holder.hoverRef)
                {
                    // Looks up the ButtonHover again by child name and stores it back on the
                    // holder.
                    ButtonHover hover = holder.rect.Find("ProgressBackground").GetComponent<ButtonHover>();
                    if(hover != null)
                    {
                        holder.hoverRef = hover;
                        string prog = $"Progress: {value.currentStat} / {holder.targetInt}";
                        hover.hoverText = prog;

                        // The text of a hovered tile is kept for the description panel filled at
                        // the end.
                        if (holder.hoverRef.hovered) possibleProgressHover = prog;
                    }
                }
                else
                {
                    string prog = $"Progress: {value.currentStat} / {holder.targetInt}";
                    holder.hoverRef.hoverText = prog;

                    if (holder.hoverRef.hovered) possibleProgressHover = prog;
                }
            }

            //recolor for complete
            if (holder.completedUnlock || holder.achievementFinished)
            {
                unlockCount++;
                Image backOver = holder.rect.GetComponent<Image>();
                if (backOver != null)
                {
                    backOver.color = unlockedAchievementColor;
                }
                Image backImage = holder.rect.Find("Background").GetComponent<Image>();
                if (backImage != null)
                {
                    Color alphaCutColor = unlockedBackgroundColor;
                    // Keeps the Background image's current alpha, which the resize coroutine
                    // fades, and changes only its color.
                    alphaCutColor.a = backImage.color.a;
                    backImage.color = alphaCutColor;
                }
                Image displayImage = holder.rect.Find("ItemDisplay").GetComponent<Image>();
                if(displayImage != null)
                {
                    displayImage.sprite = holder.achieveRef.a_Icon;
                    displayImage.color = Color.white;
                }
                // Hidden achievements reveal their real title and description once complete.
                if(holder.achieveRef.hidden == true)
                {
                    Transform textBack = holder.rect.Find("TextBacking");
                    TMP_Text title = textBack.GetChild(0).GetComponent<TMP_Text>();
                    if (title != null)
                    {
                        title.SetText(holder.achieveRef.a_Name);
                    }
                    TMP_Text desc = textBack.GetChild(1).GetComponent<TMP_Text>();
                    if (desc != null)
                    {
                        desc.SetText(holder.achieveRef.a_Description);
                    }
                }

                //queue to unlock this off the bat
                if (holder.completedUnlock == false)
                {
                    // Each check that finds an achievement finished while completedUnlock is still
                    // false calls Manager.UnlockAchievement for it.
                    manager.UnlockAchievement(holder);
                }
                else if(justGeneratedAchievements == true)
                {
                    // Achievements already unlocked in the save are reported to
                    // CheckThirdPartyAchievement only on the first check after generation.
                    manager.CheckThirdPartyAchievement(holder.achieveRef.a_ID);
                }
            }
        }

        //main hover progress
        ButtonHover mainReference = achievementProgressMain.GetComponent<ButtonHover>();
        // The main progress hover shows completed tiles out of all tiles.
        if (mainReference != null)
        {
            string prog = $"Progress: {unlockCount} / {totalCount}";
            mainReference.hoverText = prog;

            if (mainReference.hovered) possibleProgressHover = prog;
        }

        //main bar prog
        Transform mainScroll = achievementProgressMain.transform.GetChild(0);
        if(mainScroll != null)
        {
            Slider achieveOut = mainScroll.GetComponent<Slider>();
            if (achieveOut != null)
            {
                achieveOut.maxValue = totalCount;
                // For example, 7 complete out of 28 tiles fills the bar to 7/28.
                achieveOut.value = unlockCount;
            }
        }

        if (manager == null) manager = Manager.instance;
        // Fills the Manager's description text with the hovered progress only while the journal is
        // open and no other description is set.
        if (manager != null && journalOpen == true && manager.dp_currentDescription == "")
        {
            manager.dp_currentDescription = possibleProgressHover;
            manager.dp_set = false;
        }

        // Cleared so that later checks don't report saved unlocks again.
        justGeneratedAchievements = false;
    }

    public static void UpAchievementStat(AchievementStat stat, int amount = 0, bool set = false, bool wantPopup = true)
    {
        // An amount of 0 or less becomes 1. The default call therefore adds one, and a set call
        // with 0 stores 1.
        if (amount <= 0) amount = 1;

        if (saveManagerInstance == null)
        {
            saveManagerInstance = SaveManager.instance == null ? FindFirstObjectByType<SaveManager>() : SaveManager.instance;
        }
        if (saveManagerInstance == null) return;

        // The stat's list index is cached after its first lookup, so later calls skip the list
        // search.
        bool has = achieveReRoute.TryGetValue(stat, out int index); //faster
        SaveManager.AchieveStat value = has ? saveManagerInstance.achievementStatsToTrack[index] : saveManagerInstance.achievementStatsToTrack.Find(x => x.statToTrack == stat);
        if (value != null)
        {
            if (!has)
            {
                achieveReRoute.TryAdd(stat, saveManagerInstance.achievementStatsToTrack.IndexOf(value));
            }
            // Without set, the amount is added to the stat; with set, it replaces the stat.
            if (set == false)
                value.currentStat += amount;
            else
                value.currentStat = amount;
        }

        if(instance != null)
            instance.statWasAdjusted = true;

        // Refreshes the tiles at once while the achievement tab is showing.
        if (achievementsOpen == true) instance.CheckAchievements();
    }

    public void CheckAllStatPanels()
    {
        if (saveManager == null)
        {
            saveManager = SaveManager.instance == null ? FindFirstObjectByType<SaveManager>() : SaveManager.instance;
        }
        if (saveManager == null) return;

        int count = allStatPanels.Count; 
        for (int i = 0; i < count; i++)
        {
            StatInfoHolder holder = allStatPanels[i];
            TMP_Text text = holder.textRef;
            if (text == null) continue;

            AchievementStat stat = holder.statToUse;
            // The lifetime panel shows the SaveManager's total playtime rounded to seconds,
            // formatted by FormatTime, rather than the lifetime stat.
            if (stat == AchievementStat.lifetime)
            {
                text.SetText(FormatTime(Mathf.RoundToInt((float)saveManager.TotalPlaytimeInSeconds)));
                continue;
            }

            SaveManager.AchieveStat value = saveManager.achievementStatsToTrack.Find(x => x.statToTrack == stat);
            if (value == null) continue;

            //simplify
            int actual = value.currentStat;
            // Shortens large values to two decimals at most, with trailing zeros dropped. For
            // example, 999 stays "999", 1234 becomes "1.23k", 2,500,000 becomes "2.5M" and 1000
            // becomes "1k".
            string final = actual >= 1000000 ? (actual >= 1000000000 ? string.Format("{0:0.##}B" , actual / 1000000000d) : string.Format("{0:0.##}M", actual / 1000000d))
                : (actual >= 1000) ? string.Format("{0:0.##}k", actual / 1000d) : actual.ToString();

            text.SetText(final);
        }
    }

    public static string FormatTime(int totalSeconds = 0)
    {
        // Calculate days, hours, minutes, and remaining seconds
        int days = totalSeconds / 86400;
        // Splits the total into days, hours, minutes and seconds; for example, 90061 is 1 day, 1
        // hour, 1 minute and 1 second.
        int hours = (totalSeconds % 86400) / 3600;
        int minutes = (totalSeconds % 3600) / 60;
        int seconds = totalSeconds % 60;

        // List to hold formatted parts
        List<string> parts = new List<string>();

        // Add only non-zero time units
        if (days > 0) parts.Add($"{days}D");
        // Zero units are skipped entirely, so 86401 gives "1D 1S". A negative input yields no
        // positive unit and falls through to "0S".
        if (hours > 0) parts.Add($"{hours}H");
        if (minutes > 0) parts.Add($"{minutes}M");
        if (seconds > 0) parts.Add($"{seconds}S");

        // If all are zero, return "0S" for safety
        if (parts.Count == 0) return "0S";

        // If there are more than 2 parts, keep only the highest two units
        if (parts.Count > 2)
        {
            // Only the two largest non-zero units are kept, so 90061 gives "1D 1H".
            return $"{parts[0]} {parts[1]}";
        }

        // Return as-is for cases where there are 2 or fewer parts
        return string.Join(" ", parts);
    }

    public void EnableAchievementHover()
    {
        // Restarts the grid layout updates in FixedUpdate.
        achievementHovered = true;
    }

    private bool calledByClick = false;
    private RectTransform achievementClicked = null;
    /// <summary>
    /// Clicking with nothing open expands the tile, and clicking the open tile shrinks it. Clicking
    /// a different tile shrinks the open one and expands the new one, so at most one tile stays
    /// expanded.
    /// </summary>
    public void ClickAchievement(RectTransform transform)
    {
        if(achievementClicked == null)
        {
            calledByClick = true;
            achievementClicked = transform;
            ExpandAchievementButton(transform);
        }
        else if(achievementClicked == transform) 
        {
            calledByClick = true;
            DespandAchievementButton(transform);
            achievementClicked = null;
        }
        else
        {
            calledByClick = true;
            DespandAchievementButton(achievementClicked);
            achievementClicked = transform;
            calledByClick = true;
            ExpandAchievementButton(transform);
        }
    }

    //array of current achievements scaling, yes that means they get changed back if closed and then reopened bt eh shrug :/
    public void ExpandAchievementButton(RectTransform transform)
    {
        // Moving the background to the end and then the tile to the end draws the tile above the
        // background, which is drawn above every other tile.
        background.SetAsLastSibling();
        transform.SetAsLastSibling();
        EnableAchievementHover();

        // Any resize already running on this tile is stopped first, so two coroutines never fight
        // over its size.
        AchievementScale check = currentlyScalingAchievements.Find(x => x.transform == transform);
        if(check != null)
        {
            StopCoroutine(check.routine);
            currentlyScalingAchievements.Remove(check);
        }

        // The new coroutine is recorded so that a later click can stop it.
        Coroutine coroutine = StartCoroutine(ExpandAchievement(transform));

        AchievementScale trans = new AchievementScale
        {
            transform = transform,
            routine = coroutine
        };
        currentlyScalingAchievements.Add(trans);
    }

    public void DespandAchievementButton(RectTransform transform)
    {
        EnableAchievementHover();
        AchievementScale check = currentlyScalingAchievements.Find(x => x.transform == transform);
        if (check != null)
        {
            StopCoroutine(check.routine);
            currentlyScalingAchievements.Remove(check);
        }

        // Same coroutine as expansion, run with shrink set so that it moves toward the small size.
        Coroutine coroutine = StartCoroutine(ExpandAchievement(transform, true));

        AchievementScale trans = new AchievementScale
        {
            transform = transform,
            routine = coroutine
        };
        currentlyScalingAchievements.Add(trans);
    }

    [System.Serializable]
    public class AchieveHold
    {
        public RectTransform rect;
        public Achievement achieveRef;
        public AchievementStat a_StatToUse;
        public int targetInt;
        /// <summary>
        /// Progress bar set in GenerateAchievements and CheckAchievements; its range is 0 to
        /// targetInt.
        /// </summary>
        public Slider slideRef;
        public ButtonHover hoverRef;
        /// <summary>
        /// True when the current stat meets targetInt, or, for stat-less achievements, when the
        /// save marks the achievement finished.
        /// </summary>
        public bool achievementFinished;
        /// <summary>
        /// Saved unlock flag; it decides the unlocked styling and whether UnlockAchievement is
        /// still called.
        /// </summary>
        public bool completedUnlock;
        public bool differentMaxSize;
        /// <summary>
        /// A value of -1 on an axis means the default expanded size (300 wide, 313.5 high) is used;
        /// it applies only when differentMaxSize is set.
        /// </summary>
        public Vector2 expandedMaxSize = Vector2.one * -1;
    }

    public class AchievementScale //jut for current achievements being changed
    {
        public RectTransform transform;
        /// <summary>
        /// Handle passed to StopCoroutine when the same tile is resized again.
        /// </summary>
        public Coroutine routine;
    }

    private IEnumerator ExpandAchievement(RectTransform transform, bool shrink = false)
    {
        // The tile's data is found by its RectTransform. Expanding reads its size overrides, and
        // its index becomes achievementHoveredIndex for the grid layout.
        AchieveHold tile = allAchievementButtons.Find(x => x.rect == transform);

        //this causes a insanely small size reduce but shouldnt be noticeable --- is needed for a fluid transition I think?
        if(!shrink && (tile != null)) achievementHoveredIndex = allAchievementButtons.IndexOf(tile);
        else achievementHoveredIndex = -1;

        // 5000 units per second over a fixed 0.02 s step moves sizes 100 per step. For example,
        // going from 140 to 313.5 high takes 2 steps.
        float speed = 5000, delta;
        achievementSized = false;

        // The tile's first child is the image whose alpha fades with the resize.
        Image background = transform.GetChild(0).GetComponent<Image>();
        while (true)
        {
            // The delta is fixed to match the 0.02-second wait below, so each step covers the same
            // amount no matter the frame rate.
            delta = 0.02f; //containted here cause i killed the fixedupdate for this script -> changed to fixedupdate for proper english doving bird
            yield return YieldCache._waitForSeconds0_02;

            if (shrink == true)
            {
                // Shrinking returns the tile to 140 by 140, with the shared background at 0.95 of
                // the tile size.
                Vector2 smallTarget = new Vector2(140f, 140f);
                Vector2 current = transform.sizeDelta;
                Vector2 alpha = Vector2.MoveTowards(current, smallTarget, speed * delta);
                transform.sizeDelta = alpha;

                Color backColor = background.color;
                // The tile's backing fades at 10 per second, which is 0.2 per step.
                backColor.a = Mathf.MoveTowards(backColor.a, 0f, 10f * delta);
                background.color = backColor;
                if(backgroundImag == null)
                {
                    backgroundImag = this.background.GetComponent<Image>();
                }
                else
                {
                    Color backColorDo = backgroundImag.color;
                    // The shared background alpha also uses the 5000 speed, so it reaches 0 within
                    // a single step.
                    backColorDo.a = Mathf.MoveTowards(backColorDo.a, 0f, speed * delta); ///meh
                    backgroundImag.color = backColorDo;
                }

                this.background.sizeDelta = alpha * 0.95f;
                this.background.localRotation = transform.localRotation;
                this.background.localScale = transform.localScale;

                // Ends once the tile and the background have both reached their small sizes; the
                // resize is then flagged as done for FixedUpdate.
                if (current == smallTarget && this.background.sizeDelta == smallTarget * 0.95f && this.background.localScale == transform.localScale)
                {
                    achievementSized = true;
                    yield break;
                }
            }
            else
            {
                // Expanded size is 300 by 313.5 unless the tile sets its own axes; stat-less
                // achievements end at 300 by 270.
                Vector2 bigTarget = new Vector2(tile.differentMaxSize && tile.expandedMaxSize.x != -1 ? tile.expandedMaxSize.x : 300f
                    , tile.differentMaxSize && tile.expandedMaxSize.y != -1 ? tile.expandedMaxSize.y : 313.5f);
                Vector2 current = transform.sizeDelta;
                Vector2 alpha = Vector2.MoveTowards(current, bigTarget, speed * delta);
                transform.sizeDelta = alpha;

                Color backColor = background.color;
                backColor.a = Mathf.MoveTowards(backColor.a, 1f, 10f * delta);
                background.color = backColor;
                if (backgroundImag == null)
                {
                    backgroundImag = this.background.GetComponent<Image>();
                }
                else
                {
                    Color backColorDo = backgroundImag.color;
                    // The shared background fades back to the alpha saved in StartStuff within one
                    // step.
                    backColorDo.a = Mathf.MoveTowards(backColorDo.a, backgroundTargetAlpha, speed * delta); ///meh
                    backgroundImag.color = backColorDo;
                }

                // While expanding, the background is drawn 3% larger than the tile so that it
                // frames it.
                this.background.sizeDelta = alpha * 1.03f;
                this.background.localRotation = transform.localRotation;
                this.background.localScale = transform.localScale;

                if (current == bigTarget && this.background.sizeDelta == bigTarget * 1.03f && this.background.localScale == transform.localScale)
                {
                    break;
                }
            }
        }
        // Reached by the break on the expand branch, so FixedUpdate can clear the hover flags.
        achievementSized = true;
    }

    private void MoveAllAchievements()
    {
        int count = allAchievementButtons.Count;
        bool stopping = false;

        // Grid of five columns starting at (-480, 231), with columns 240 apart and rows 173.5
        // lower.
        Vector3 start = new Vector3(-480f, 231f, 0f);
        float incX = 240f, incY = -173.5f;
        // Tiles slide 800 units per second, which is 16 units per tick at a 0.02 s step.
        float speed = 800;
        float delta = Time.deltaTime;
        float leftMost = -480f;

        achievementMoved = false;
        float yMost = 0;
        int heightTotalInRows = 0;

        for (int i = 0; i < count; i++)
        {
            AchieveHold hold = allAchievementButtons[i];
            
            int curRow = (int)Math.Floor(i / 5f); //row youare on
            // With no tile expanded, -1 / 5 floors to row -1, so row 0 falls into the gap-row
            // branch. Both branches target the same slot; only the expanded tile gets an offset.
            int hovRow = (int)Math.Floor(achievementHoveredIndex / 5f); //row width on hovered achievement
            bool gapRow = curRow == hovRow + 1;

            if (curRow == hovRow || gapRow)
            {
                Vector3 currentPosition = hold.rect.transform.localPosition;
                Vector3 wantedPosition = start + new Vector3((i % 5) * incX, (i / 5) * incY, 0f);
                if(wantedPosition.y >= yMost)
                {
                    yMost = wantedPosition.y; //highest up to most negative
                }
                if (i == achievementHoveredIndex)
                {
                    int rem = i % 5;
                    // An expanded tile in the first or last column is pushed 80 units inward so
                    // its wider size stays inside the grid.
                    if (rem == 0)
                    {
                        wantedPosition.x += 80f; //cause its the biggest one its 80
                        leftMost += 80;
                    }
                    else if (rem == 4)
                    {
                        wantedPosition.x -= 80f;
                        leftMost -= 80;
                    }
                }
                    
                Vector3 alpha = Vector3.MoveTowards(currentPosition, wantedPosition, speed * delta);
                hold.rect.transform.localPosition = alpha;
                if (i == achievementHoveredIndex)
                {
                    //this safely puts the background to a slight up position of the selected achievement box
                    background.transform.position = hold.rect.transform.position - new Vector3(0f, 0.15f, 0f);
                }
                    

                if (currentPosition != alpha)
                {
                    // Set when any tile moved this pass; the grid counts as settled only when
                    // nothing moved.
                    stopping = true;
                }
            }
            else
            {
                Vector3 currentPosition = hold.rect.transform.localPosition;
                Vector3 wantedPosition = start + new Vector3((i % 5) * incX, (i / 5) * incY, 0f);
                if (wantedPosition.y >= yMost)
                {
                    yMost = wantedPosition.y; //highest up to most negative
                }
                Vector3 alpha = Vector3.MoveTowards(currentPosition, wantedPosition, speed * delta);
                hold.rect.transform.localPosition = alpha;

                if (currentPosition != alpha)
                {
                    stopping = true;
                }
            }

            // After the last tile, this is the row count rounded up from i / 5. For example, 12
            // tiles end at i = 11, giving 3, so yMost = 231 − 3 × 173.5 = −289.5 and maxHeight is
            // 309.5.
            heightTotalInRows = Mathf.CeilToInt(i / 5f);
            yMost = start.y + heightTotalInRows * incY; //updating for scroll :), incrate doesnt count the y height so is still negative
        }
        // The achievement tab is found by name; if it is missing, indexing with -1 throws.
        Manager.MenuScrollbar scrollBar = tabs[tabs.IndexOf(tabs.Find(x => x.tabName == tabNames.Achievement) )].scrollBar;
        scrollBar.maxHeight = -(yMost - 20f); //adding the achievement height cause i change them when hovering
        scrollBar.amountOfSteps = heightTotalInRows;
        if (stopping == false) //eh this works well enough for now, -0.5 * speed * delta is just the last position in the middle of the tick
        {
            // All tiles reached their slots, which finishes the layout side of the handshake with
            // FixedUpdate.
            achievementMoved = true;
            if (finishStart == false)
            {
                //safety start
                achievementSized = true;
                finishStart = true;
            }
        }
    }

    /// <summary>
    /// Guy references shown in the info tab
    /// </summary>
    [System.Serializable]
    public class GuyInfo
    {
        /// <summary>
        /// Size data for one guy type: color, carry amount and walk speed are shown in the side
        /// view.
        /// </summary>
        public LittleGuyRequirements requirementRef;
        /// <summary>
        /// Tabs are matched against the selected guy's type by SelectInfo.
        /// </summary>
        public GuyType type;
        /// <summary>
        /// Clickable tab; the shadow follows it, and its first child supplies the side sprite.
        /// </summary>
        public Transform tab;
        public GameObject prefabGuy;
    }

    /// <summary>
    /// Holds Plant Info for a tab in the plant list
    /// </summary>
    [System.Serializable]
    public class PlantInfo
    {
        public Item plant;
        /// <summary>
        /// Mirrors whether the seed is in the shop list. CheckPlants only ever turns it from false
        /// to true.
        /// </summary>
        public bool unlocked;
        /// <summary>
        /// Clickable tab: child 0 is the icon and child 1 the water marker.
        /// </summary>
        public Transform tab;
        //translation
        public Translator translate;
    }

    /// <summary>
    /// Name to identify a tab
    /// </summary>
    public enum tabNames
    {
        /// <summary>
        /// Tabs are found by these names in SortPlantSelectors, GenerateFellasSection, SelectTab
        /// and MoveAllAchievements; Info is the guy list.
        /// </summary>
        None,
        Plant,
        Achievement,
        Info,
        Stats
    }

    /// <summary>
    /// holds the info to show off when the plan tab is selected
    /// </summary>
    [System.Serializable]
    public class JournalTab
    {
        public tabNames tabName;
        /// <summary>
        /// Clickable tab object; SelectTab matches the clicked object against this field.
        /// </summary>
        public GameObject tabObj;
        /// <summary>
        /// Body shown while this tab is selected and hidden otherwise.
        /// </summary>
        public GameObject mainObj;
        public RectTransform scrollableRect;
        /// <summary>
        /// Scrollbar that the Manager drives while this tab is selected; its step count and maximum
        /// height are set by the layout code.
        /// </summary>
        public Manager.MenuScrollbar scrollBar; 
    }

    /// <summary>
    /// Order matters: index 0 is selected on the first open, index 2 is treated as the guy tab, and
    /// selectedTab indexes into this list.
    /// </summary>
    public List<JournalTab> tabs = new List<JournalTab>();
}
