/*
 * Builds and filters a scrollable recipe book in a Unity UI, with one block per recipe. The static
 * StoredRecipe list comes from CheckAllRecipes, which pairs each loaded item with each of its
 * recipes. Either update method then walks that list. It creates a block the first time a recipe
 * and output pair appears, and on later calls it only moves blocks from locked to unlocked.
 * Search, type and item filters switch blocks on or off in allSpawnedRecipes, and the
 * SortingHandler then re-sorts them. Blocks with extra ingredients start a coroutine that cycles
 * the required image and its hover name through those ingredients.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using System;
using Debug = UnityEngine.Debug;

public class RecipeBookHandler : MonoBehaviour
{
    /// <summary>
    /// Static list shared by every instance. It stays null until CheckAllRecipes fills it, and it
    /// is never rebuilt after that, so a later change to the loaded items does not show up here.
    /// </summary>
    public static List<StoredRecipe> allItemsWithRecipesOfThisType;

    /// <summary>
    /// Per-block record kept in allSpawnedRecipes. The filter methods read the items, the building
    /// and the cached names; the update methods read dataRef and recipeRef.
    /// </summary>
    [System.Serializable]
    public class RecipeData
    {
        public BuildingData buildingThatMakesItem; //the required item gets used in this, but this is the first tab button to hit to get to this recipe

        public bool unlocked;
        //And so I don't have to do this every time a sort happens either
        public string translatedRequiredName;
        /// <summary>
        /// Both translated names are filled once, when the block is created, and are not refreshed
        /// afterwards, so search keeps matching the names resolved at that time.
        /// </summary>
        public string translatedOutputName;

        /// <summary>
        /// Component on the spawned block; its obj is what the filters toggle, and it also holds
        /// the images, overlays and unlocked flags that the update methods change.
        /// </summary>
        public RecipeDataHolder dataRef;
        public Item requiredItem;
        public Item outputItem;
        public RecipeOverlay requireOverlay;
        public RecipeOverlay outputOverlay;
        public Item.CraftingRecipe recipeRef;
    }

    /// <summary>
    /// Serializable pair of an overlay object and its hover component.
    /// </summary>
    [System.Serializable]
    public class RecipeOverlay
    {
        public GameObject overlayOb;
        public ButtonHover overlayHover;
    }

    /// <summary>
    /// Inspector entry that replaces a building's own sprite with a custom icon on every block
    /// whose recipe uses that building.
    /// </summary>
    [System.Serializable]
    public class IconToBuildingLink
    {
        public BuildingData buildingRef;
        public Sprite icon;
    }

    /// <summary>
    /// ForceSearch writes into this field without raising its change event.
    /// </summary>
    public TMP_InputField searchBar;

    [ReadOnly][SerializeField] private MonoBehaviour sortedBuildingType;

    [SerializeField] private Image overlayPrefab;

    /// <summary>
    /// The update methods reach into this prefab's hierarchy by child index, reading child 2's
    /// child 1 for the time text and child 5 for the building icon, so reordering its children
    /// breaks both lookups.
    /// </summary>
    [SerializeField] private GameObject prefabRecipeBlock;
    [SerializeField] private RectTransform scrollHolder;
    /// <summary>
    /// Shown by each filter method when no block passed the filter, and hidden otherwise.
    /// </summary>
    [SerializeField] private GameObject noRecipesText;

    /// <summary>
    /// Every block spawned so far, in creation order. The update methods search it by recipe and
    /// output item to decide between creating a block and refreshing one.
    /// </summary>
    public List<RecipeData> allSpawnedRecipes = new();

    public RectTransform rectMask;

    private SortingHandler sortingHandler;

    /// <summary>
    /// Set in Awake, so other objects can reach this handler once the scene has woken; a second
    /// instance would overwrite it.
    /// </summary>
    public static RecipeBookHandler instance;
    private Manager manager;

    /// <summary>
    /// Output item to the first block spawned for it.
    /// </summary>
    private Dictionary<Item, RecipeData> createdRecipes = new();

    /// <summary>
    /// Searched with Find, so when two entries share a building the first one wins.
    /// </summary>
    public List<IconToBuildingLink> linkedIcons = new();

    /// <summary>
    /// One frame of the required-image cycle: the sprite to show, the item whose unlock state
    /// decides its colour, and the two keys used to build its hover name.
    /// </summary>
    public class SpriteWithTranslation
    {
        public Item itemRef;
        public Sprite sprite;
        public string baseID;
        public string secondID;
    }

    /// <summary>
    /// Registers the singleton before any Start runs.
    /// </summary>
    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Falls back to a scene search when the SortingHandler singleton is not set yet; SortFunction
    /// repeats this lookup if it is still null later.
    /// </summary>
    private void Start()
    {
        sortingHandler = SortingHandler.instance != null ? SortingHandler.instance : FindAnyObjectByType<SortingHandler>();
    }

    /// <summary>
    /// Shows only the blocks whose required or output item is the given item; additional
    /// ingredients are not checked, so a recipe that uses the item only as an extra ingredient is
    /// hidden.
    /// </summary>
    public void SortToRecipesOfItem(Item item)
    {
        bool hasSomething = false;

        foreach (RecipeData data in allSpawnedRecipes)
        {
            if (data.requiredItem == item || data.outputItem == item) 
            { 
                data.dataRef.obj.SetActive(true);
                hasSomething = true;
            }
            else data.dataRef.obj.SetActive(false);
        }
        // The "no recipes" text is shown exactly when the loop activated nothing, including when
        // allSpawnedRecipes is empty.
        noRecipesText.SetActive(!hasSomething);
        SortFunction();
    }

    /// <summary>
    /// Every filter ends here so that the remaining active blocks are re-sorted. The handler is
    /// resolved lazily, in case a filter runs before Start.
    /// </summary>
    private void SortFunction()
    {
        if (sortingHandler == null)
        {
            sortingHandler = SortingHandler.instance != null ? SortingHandler.instance : FindAnyObjectByType<SortingHandler>();
        }
        sortingHandler.SortRecipes();
    }

    /// <summary>
    /// SetTextWithoutNotify keeps the input field's change event from firing, so the filter runs
    /// once here rather than twice.
    /// </summary>
    public void ForceSearch(string inputString)
    {
        searchBar.SetTextWithoutNotify(inputString);
        SortBySearch(inputString);
    }

    /// <summary>
    /// An empty string shows every block. Otherwise a block stays visible when either cached
    /// translated name is within a Levenshtein threshold of 2 of the lowered input, as decided by
    /// SortingHandler.LevenshteinMatch.
    /// </summary>
    public void SortBySearch(string inputString)
    {
        // Only the input is lowered here; the cached names are passed as they were stored.
        string modInput = inputString.ToLowerInvariant();

        bool hasSomething = false;

        foreach (RecipeData data in allSpawnedRecipes) 
        {
            // The empty check uses the raw input, so a string of spaces is not treated as empty
            // and goes through the fuzzy match.
            if (inputString == "" || sortingHandler.LevenshteinMatch(data.translatedRequiredName, modInput, 2) || sortingHandler.LevenshteinMatch(data.translatedOutputName, modInput, 2))
            {
                data.dataRef.obj.SetActive(true);
                hasSomething = true;
            }
            else data.dataRef.obj.SetActive(false);
        }
        noRecipesText.SetActive(!hasSomething);
        SortFunction();
    }

    /// <summary>
    /// Keeps only the blocks whose crafting building is the given BuildingData, compared by
    /// reference; a null argument matches recipes with no building set.
    /// </summary>
    public void SortByType(BuildingData buildingType)
    {
        bool hasSomething = false;
        foreach (RecipeData data in allSpawnedRecipes)
        {
            if (data.buildingThatMakesItem == buildingType)
            {
                data.dataRef.obj.SetActive(true);
                hasSomething = true;
            }
            else data.dataRef.obj.SetActive(false);
        }
        noRecipesText.SetActive(!hasSomething);
        SortFunction();
    }

    //used for additional recipes a single recipe can have
    private class RecipeSpriteSwaps
    {
        public Coroutine routine;
        public Image imageRecipeBeingUsed;
    }
    /// <summary>
    /// Each new block adds an entry here, holding the required image and, when a swap coroutine was
    /// started, its handle.
    /// </summary>
    private List<RecipeSpriteSwaps> spriteSwapRoutines = new();

    /// <summary>
    /// Cycles an image through plain sprites. Each cached wait adds 0.02 to the timer, and the
    /// sprite changes once the timer reaches 0.6, so roughly every 30 waits. The loop has no exit
    /// except an empty list.
    /// </summary>
    private IEnumerator SpriteSwapper(Image passInImageToUse, List<Sprite> itemSprites)
    {
        // A null list becomes empty, which makes the first pass end the coroutine.
        itemSprites ??= new List<Sprite>();

        int index = 0;
        float timer = 0;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            if (itemSprites == null || itemSprites.Count <= 0)
            {
                yield break;
            }

            // Example: with three sprites the index runs 0, 1, 2 and then wraps back to 0, each
            // step coming after the timer hits 0.6 and is reset.
            timer += 0.02f;
            if (timer >= 0.6f)
            {
                timer = 0;
                passInImageToUse.sprite = itemSprites[index];

                index++;
                if (index >= itemSprites.Count)
                {
                    index = 0;
                }
            }
        }
    }

    /// <summary>
    /// Cycles the required image of a block through the required item and each additional
    /// ingredient. The sprite changes on every third cached wait. Each shown sprite is white when
    /// its own item is unlocked and black when it is not, and an open hover tooltip is refreshed to
    /// that item's name.
    /// </summary>
    private IEnumerator SpriteSwapper(Image passInImageToUse, List<SpriteWithTranslation> itemSprites, Translator translator, ButtonHover hoverer = null)
    {
        itemSprites ??= new List<SpriteWithTranslation>();

        int index = 0;

        int timer = 0;

        // The Manager is resolved once before the loop and again inside it if still null, because
        // its unlocked-item list decides each frame's colour.
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
        }

        bool runOnce = false;
        bool unlocked;

        while (true)
        {
            // The wait sits outside the try block because C# does not allow a yield return inside
            // a try that has a catch clause.
            yield return YieldCache._waitForSeconds0_2;

            // Only after the first sprite has been shown does the routine pause for a destroyed or
            // inactive image. Before that it keeps counting, so a block that starts hidden still
            // gets its first sprite.
            if (runOnce)
            {
                if (passInImageToUse == null || !passInImageToUse.isActiveAndEnabled)
                {
                    yield return null;
                    continue;
                }
            }

            // Any exception is logged and the loop goes on, so one bad entry does not stop the
            // cycling for good.
            try
            {
                bool hasList = itemSprites != null;
                int count = hasList ? itemSprites.Count : 0;

                if (hasList && count > 0)
                {
                    // The pre-increment makes timer 1 and 2 skip, so the third wait swaps. The
                    // continue jumps back to the wait at the top of the loop.
                    if (++timer < 3) continue;  // skip frame until 3 frames passed

                    runOnce = true;
                    timer = 0;
                    // The index is clamped before use because the list could have shrunk since the
                    // last frame; the increment below wraps it the same way.
                    if (index >= count)
                    {
                        index = 0;
                    }

                    SpriteWithTranslation entry = itemSprites[index];
                    passInImageToUse.sprite = entry.sprite;

                    if (manager == null)
                    {
                        manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
                    }

                    // The colour follows each ingredient's own unlock state, not the whole
                    // recipe's, so locked ingredients show as black silhouettes while unlocked
                    // ones show white.
                    unlocked = manager.allUnlockedItems.Contains(entry.itemRef);
                    passInImageToUse.color = unlocked ? Color.white : Color.black;

                    // The tooltip is rewritten only while the overlay is hovered, so the text
                    // follows the sprite that is currently shown; locked items read "???".
                    if (translator != null && hoverer != null && hoverer.hovered)
                    {
                        string fullTranslation = Translator.GetFullTranslationFromKeys(entry.baseID, entry.secondID);
                        hoverer.hoverText = unlocked ? fullTranslation : "???";
                        hoverer.Hover();
                    }

                    index++;
                    if (index >= count)
                    {
                        index = 0;
                    }
                }
                else
                {
                    index = 0;
                    timer = 0;
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, without the stack trace.
                Debug.LogError("SpriteSwapper error: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Spread-out version of UpdateAllRecipesForNewUnlocks. It does the same creation and refresh
    /// work but awaits after building the list and after every 40 recipes, so loading does not
    /// stall a single frame. With a stopwatch the pause goes through SaveManager.WatchCheckWait;
    /// without one it waits a frame.
    /// </summary>
    public async Awaitable UpdateAllRecipesForNewUnlocksAsync(Stopwatch watch = null)
    {
        CheckAllRecipes();
        // CheckAllRecipes runs first because the loop below enumerates the static list it fills.
        if (watch != null) await SaveManager.WatchCheckWait(watch); else await Awaitable.NextFrameAsync();

        SaveManager.CheckLoadProgress(1);

        Manager manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();

        int i = 0;
        // The loop counter exists only to decide when to pause; see the check at the end of the
        // loop body.
        foreach (StoredRecipe item in allItemsWithRecipesOfThisType)
        {
            i++;
            // Blocks are matched by recipe and output item, so each StoredRecipe gets its own
            // block and later calls refresh it.
            RecipeData currentData = allSpawnedRecipes.Find(x => x.recipeRef == item.recipeRef && x.outputItem == item.itemHoldingRecipe);
            // No existing block for this recipe and output pair, so a new one is built. The else
            // branch only refreshes unlock state.
            if (currentData == null)
            {
                GameObject newRecipeBlock = Instantiate(prefabRecipeBlock, Vector3.zero, Quaternion.identity, scrollHolder);
                RecipeDataHolder newRecipeHolder = newRecipeBlock.GetComponent<RecipeDataHolder>();

                //parent is where the item gets created, I need some way of differentiating between them
                Item.CraftingRecipe workingRecipe = item.recipeRef;

                Item reqI = workingRecipe.requiredItem;
                Item outI = item.itemHoldingRecipe;

                // The UI sprite is preferred, and the plain display sprite is used when no UI
                // sprite is set.
                newRecipeHolder.requiredImage.sprite = reqI.displaySpriteUI != null ? reqI.displaySpriteUI : reqI.displaySprite;
                newRecipeHolder.outputImage.sprite = outI.displaySpriteUI != null ? outI.displaySpriteUI : outI.displaySprite;

                Manager.ReturnBaseNSecondaryTranslateKeys(reqI, out string reqBaseID, out string reqSecondID);

                // The cycle list always starts with the required item, followed by the additional
                // ingredients in recipe order; it is only used when there is at least one of them.
                List<SpriteWithTranslation> recipeSprites = new();
                recipeSprites.Add(new SpriteWithTranslation
                {
                    itemRef = reqI,
                    sprite = reqI.displaySpriteUI != null ? reqI.displaySpriteUI : reqI.displaySprite,
                    baseID = reqBaseID,
                    secondID = reqSecondID
                });

                //create new!
                RecipeSpriteSwaps ownRoutine = new()
                {
                    imageRecipeBeingUsed = newRecipeHolder.requiredImage,
                };

                // The required side counts as unlocked only if the required item and every
                // additional ingredient are in the Manager's unlocked list. Example: required item
                // unlocked but one of two extra ingredients locked gives isUnlocked false and a
                // black required image.
                List<Item> unlockedItems = manager.allUnlockedItems;
                bool requiredItemUnlocked = unlockedItems.Contains(reqI);
                bool additionalIngredientsUnlocked = false;
                bool hasAdditionalIngredients = false;

                // A null or empty extra-ingredient list counts as fully unlocked, so isUnlocked
                // then depends only on the required item.
                List<Item> allIngredients = workingRecipe.requiredItems_Additional;
                if (allIngredients == null || allIngredients.Count <= 0)
                {
                    additionalIngredientsUnlocked = true;
                }
                else
                {
                    hasAdditionalIngredients = true;

                    //get that too
                    bool hasAllAdditionalIngredientsUnlocked = true;
                    foreach (Item ingredient in allIngredients)
                    {
                        Manager.ReturnBaseNSecondaryTranslateKeys(ingredient, out string baseID, out string secondID);
                        SpriteWithTranslation swt = new()
                        {
                            itemRef = ingredient,
                            sprite = ingredient.displaySpriteUI != null ? ingredient.displaySpriteUI : ingredient.displaySprite,
                            baseID = baseID,
                            secondID = secondID,
                        };
                        recipeSprites.Add(swt);

                        if (!unlockedItems.Contains(ingredient))
                        {
                            hasAllAdditionalIngredientsUnlocked = false;
                        }
                    }
                    additionalIngredientsUnlocked = hasAllAdditionalIngredientsUnlocked;
                }
                spriteSwapRoutines.Add(ownRoutine);

                // The output side is judged on its own; a block can show a white output next to a
                // black input, or the reverse.
                bool isUnlocked = requiredItemUnlocked && additionalIngredientsUnlocked;
                bool outputIsUnlocked = unlockedItems.Contains(outI);

                newRecipeHolder.requiredImage.color = isUnlocked ? Color.white : Color.black;
                newRecipeHolder.outputImage.color = outputIsUnlocked ? Color.white : Color.black;

                //TRANSLATION IS HANDLED ONLY HERE
                Manager.ReturnBaseNSecondaryTranslateKeys(outI, out string outBaseID, out string outSecondID);
                string translatedReqBase = Translator.GetFullTranslationFromKeys(reqBaseID, reqSecondID);
                string translatedOutputBase = Translator.GetFullTranslationFromKeys(outBaseID, outSecondID);

                // The flag comes from the freshly spawned prefab. The overlay, with its
                // translator, hover and optional sprite cycling, is only created when that flag is
                // false.
                if (!newRecipeHolder.requiredUnlocked)
                {
                    Image overlay = Instantiate(overlayPrefab, Vector3.zero, Quaternion.identity, newRecipeBlock.transform);
                    newRecipeHolder.requiredOverlay = overlay.gameObject;

                    Item clothing = reqI;
                    overlay.transform.position = newRecipeHolder.requiredImage.transform.position;
                    Translator tTr = overlay.GetComponent<Translator>();
                    ButtonHover bH = overlay.GetComponent<ButtonHover>();

                    // The swap coroutine runs on this handler, not on the block, and is given the
                    // overlay's translator and hover so it can rewrite the tooltip as the sprite
                    // changes.
                    if (hasAdditionalIngredients)
                    {
                        ownRoutine.routine = StartCoroutine(SpriteSwapper(newRecipeHolder.requiredImage, recipeSprites, tTr, bH));
                    }

                    // Locked required side: the overlay's Translator shows "???" in front of a
                    // generic label chosen from the item name. If no label applies, the key stays
                    // empty.
                    if (!isUnlocked)
                    {
                        tTr.prependedString = "??? ";
                        string thisKey = "";
                        // Checks run in order on the lowered name: "juice" first, then "jam"
                        // unless "jamtart" is present, then "jelly". Example: "grapejelly" gives
                        // label.jelly, while "applejamtart" matches none of them and keeps the
                        // empty key. Items not marked forCrafting always get the empty key.
                        if (clothing.forCrafting)
                        {
                            string forKeyName = clothing.itemName.ToLower();
                            if (forKeyName.Contains("juice"))
                            {
                                thisKey = "label.juice";
                            }
                            else if (forKeyName.Contains("jam") && !forKeyName.Contains("jamtart"))
                            {
                                thisKey = "label.jam";
                            }
                            else if (forKeyName.Contains("jelly"))
                            {
                                thisKey = "label.jelly";
                            }
                        }

                        // The key is stored before ReloadKey so the reload picks up the new label.
                        tTr.storeBaseKey = thisKey;

                        tTr.ReloadKey();
                    }
                    else
                    {
                        //have it read the clothing name
                        tTr.enabled = false;
                        // Unlocked at creation: the translator is turned off and the hover shows
                        // the resolved name directly. Setting requiredUnlocked here stops the
                        // refresh branch from redoing this later.
                        newRecipeHolder.requiredUnlocked = true;
                        bH.translatorToReloadUponHover = null;
                        bH.hoverText = translatedReqBase;
                    }
                    overlay.gameObject.SetActive(true);
                }

                //do for output
                if (!newRecipeHolder.outputUnlocked)
                {
                    // The output overlay follows the same pattern as the required one, except that
                    // no sprite cycling is started for it.
                    Image overlay = Instantiate(overlayPrefab, Vector3.zero, Quaternion.identity, newRecipeBlock.transform);
                    newRecipeHolder.outputOverlay = overlay.gameObject;

                    Item clothing = outI;
                    overlay.transform.position = newRecipeHolder.outputImage.transform.position;

                    Translator tTr = overlay.GetComponent<Translator>();

                    // The output label uses the same name checks as the required side, applied to
                    // the output item.
                    if (!outputIsUnlocked)
                    {
                        tTr.prependedString = "??? ";
                        string thisKey = "";
                        if (clothing.forCrafting)
                        {
                            string forKeyName = clothing.itemName.ToLower();
                            if (forKeyName.Contains("juice"))
                            {
                                thisKey = "label.juice";
                            }
                            else if (forKeyName.Contains("jam") && !forKeyName.Contains("jamtart"))
                            {
                                thisKey = "label.jam";
                            }
                            else if (forKeyName.Contains("jelly"))
                            {
                                thisKey = "label.jelly";
                            }
                        }

                        tTr.storeBaseKey = thisKey;

                        tTr.ReloadKey();
                    }
                    else
                    {
                        //have it read the clothing name
                        tTr.enabled = false;
                        // Marks the output side as already handled, so the refresh branch skips it
                        // from now on.
                        newRecipeHolder.outputUnlocked = true;
                        ButtonHover bH = overlay.GetComponent<ButtonHover>();
                        bH.translatorToReloadUponHover = null;
                        bH.hoverText = translatedOutputBase;
                    }

                    overlay.gameObject.SetActive(true);
                }

                //get the time
                TMP_Text timeText = newRecipeBlock.transform.GetChild(2).GetChild(1).GetComponent<TMP_Text>();

                // The production time is floored to whole seconds and split into minutes and
                // seconds. Example: 125.7 gives 125, which is 2 min 5 s and shows "2m 5s"; 120
                // shows "2m"; 45.9 shows "45s"; anything under one second shows "0s".
                int totalSeconds = Mathf.FloorToInt(item.recipeRef.productionTime);
                int mins = totalSeconds / 60;
                int secs = totalSeconds % 60;

                string convertedString = "";
                if (mins > 0)
                {
                    convertedString += $"{mins}m";
                    if (secs > 0) convertedString += $" {secs}s";
                }
                else convertedString = $"{secs}s";

                timeText.SetText(convertedString);

                //get the building data icon
                Image mainIconHolder = newRecipeBlock.transform.GetChild(5).GetComponent<Image>();
                // Uses the building's own sprite unless linkedIcons has an entry for that building
                // with a non-null icon.
                BuildingData buildData = item.recipeRef.buildingUsedToCraft;
                Sprite passSprite = buildData.sprite;
                IconToBuildingLink iconLink = linkedIcons?.Find(x => x.buildingRef == buildData);
                Sprite customIcons = iconLink?.icon;
                if (customIcons != null)
                {
                    passSprite = customIcons;
                }

                mainIconHolder.sprite = passSprite;

                // The record stores the translated names so that search can compare them without
                // translating again.
                RecipeData createdData = new()
                {
                    recipeRef = workingRecipe,
                    buildingThatMakesItem = workingRecipe.buildingUsedToCraft,
                    dataRef = newRecipeHolder,
                    requiredItem = reqI,
                    outputItem = outI,
                    translatedOutputName = translatedOutputBase,
                    translatedRequiredName = translatedReqBase,
                };
                allSpawnedRecipes.Add(createdData);

                // TryAdd keeps the first block per output item; a second recipe for the same
                // output does not replace it in this map.
                createdRecipes.TryAdd(item.itemHoldingRecipe, createdData);
            }
            else
            {
                //Update it!
                RecipeDataHolder actDHolder = currentData.dataRef;
                // Refresh path: unlock state is computed exactly as in the creation path, but
                // nothing is instantiated.
                Item currentR = currentData.requiredItem;
                Item currentI = currentData.outputItem;

                //Do recipe first
                List<Item> unlockedItems = manager.allUnlockedItems;
                // Colours are set on every call, but the overlays are only changed on the
                // locked-to-unlocked transition below, and sides are never re-locked.
                bool requiredUnlocked = unlockedItems.Contains(currentR);
                bool additionalIngredientsUnlocked = false;
                List<Item> allIngredients = currentData.recipeRef.requiredItems_Additional;
                if (allIngredients == null || allIngredients.Count <= 0)
                {
                    additionalIngredientsUnlocked = true;
                }
                else
                {
                    //get that too
                    bool hasAllAdditionalIngredientsUnlocked = true;
                    foreach (Item ingredient in allIngredients)
                    {
                        if (!unlockedItems.Contains(ingredient))
                        {
                            hasAllAdditionalIngredientsUnlocked = false;
                        }
                    }
                    additionalIngredientsUnlocked = hasAllAdditionalIngredientsUnlocked;
                }

                bool isUnlocked = requiredUnlocked && additionalIngredientsUnlocked;
                bool outputIsUnlocked = unlockedItems.Contains(currentI);

                actDHolder.requiredImage.color = isUnlocked ? Color.white : Color.black;
                actDHolder.outputImage.color = outputIsUnlocked ? Color.white : Color.black;

                // Runs only when the side was locked before, which is also the only case in which
                // the creation path made an overlay, so requiredOverlay is set here.
                if (isUnlocked && !actDHolder.requiredUnlocked)
                {
                    actDHolder.requiredUnlocked = true;

                    GameObject overlay = actDHolder.requiredOverlay;

                    Manager.ReturnBaseNSecondaryTranslateKeys(currentR, out string baseID, out string secondID);
                    string translatedOutputBase = Translator.GetFullTranslationFromKeys(baseID, secondID);
                    ButtonHover bH = overlay.GetComponent<ButtonHover>();
                    bH.translatorToReloadUponHover = null;
                    bH.hoverText = translatedOutputBase;
                }

                // Same transition for the output: the hover text is switched from the "???" label
                // to the resolved output name.
                if (outputIsUnlocked && !actDHolder.outputUnlocked)
                {
                    actDHolder.outputUnlocked = true;

                    GameObject overlay = actDHolder.outputOverlay;

                    Manager.ReturnBaseNSecondaryTranslateKeys(currentI, out string baseID, out string secondID);
                    string translatedOutputBase = Translator.GetFullTranslationFromKeys(baseID, secondID);
                    ButtonHover bH = overlay.GetComponent<ButtonHover>();
                    bH.translatorToReloadUponHover = null;
                    bH.hoverText = translatedOutputBase;
                }
            }

            // Pauses after the 40th, 80th, 120th recipe and so on. Each pause is followed by the
            // same progress call that was made after the first pause.
            if (i % 40 == 0)
            {
                if (watch != null) await SaveManager.WatchCheckWait(watch); else await Awaitable.NextFrameAsync();
                SaveManager.CheckLoadProgress(1);
            }
        }

        // The first completed fill runs an empty search, which shows every block and sorts them.
        // Later updates keep whatever filter is active.
        if (firstSort)
        {
            SortBySearch("");
            firstSort = false;
        }
    }

    /// <summary>
    /// Shared between both update methods, so whichever one finishes first does the initial
    /// show-all.
    /// </summary>
    private bool firstSort = true;

    /// <summary>
    /// Same-frame version of UpdateAllRecipesForNewUnlocksAsync. It creates missing blocks and
    /// refreshes the existing ones in one pass, without awaiting and without progress calls.
    /// </summary>
    public void UpdateAllRecipesForNewUnlocks()
    {
        CheckAllRecipes();

        Manager manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();

        foreach (StoredRecipe item in allItemsWithRecipesOfThisType)
        {
            // Matching on both the recipe and the output item gives each StoredRecipe its own
            // block; repeated calls find it and take the refresh path.
            RecipeData currentData = allSpawnedRecipes.Find(x => x.recipeRef == item.recipeRef && x.outputItem == item.itemHoldingRecipe);
            if (currentData == null)
            {
                //Create New
                //no need to update a non existent thing
                GameObject newRecipeBlock = Instantiate(prefabRecipeBlock, Vector3.zero, Quaternion.identity, scrollHolder);
                RecipeDataHolder newRecipeHolder = newRecipeBlock.GetComponent<RecipeDataHolder>();

                //parent is where the item gets created, I need some way of differentiating between them
                Item.CraftingRecipe workingRecipe = item.recipeRef;

                Item reqI = workingRecipe.requiredItem;
                Item outI = item.itemHoldingRecipe;

                newRecipeHolder.requiredImage.sprite = reqI.displaySpriteUI != null ? reqI.displaySpriteUI : reqI.displaySprite;
                newRecipeHolder.outputImage.sprite = outI.displaySpriteUI != null ? outI.displaySpriteUI : outI.displaySprite;

                Manager.ReturnBaseNSecondaryTranslateKeys(reqI, out string reqBaseID, out string reqSecondID);

                List<SpriteWithTranslation> recipeSprites = new();
                recipeSprites.Add(new SpriteWithTranslation
                {
                    itemRef = reqI,
                    sprite = reqI.displaySpriteUI != null ? reqI.displaySpriteUI : reqI.displaySprite,
                    baseID = reqBaseID,
                    secondID = reqSecondID
                });

                //create new!
                RecipeSpriteSwaps ownRoutine = new()
                {
                    imageRecipeBeingUsed = newRecipeHolder.requiredImage,
                };

                List<Item> unlockedItems = manager.allUnlockedItems;
                bool requiredItemUnlocked = unlockedItems.Contains(reqI);
                bool additionalIngredientsUnlocked = false;
                bool hasAdditionalIngredients = false;

                List<Item> allIngredients = workingRecipe.requiredItems_Additional;
                if (allIngredients == null || allIngredients.Count <= 0)
                {
                    additionalIngredientsUnlocked = true;
                }
                else
                {
                    hasAdditionalIngredients = true;

                    //get that too
                    bool hasAllAdditionalIngredientsUnlocked = true;
                    foreach (Item ingredient in allIngredients)
                    {
                        Manager.ReturnBaseNSecondaryTranslateKeys(ingredient, out string baseID, out string secondID);
                        SpriteWithTranslation swt = new()
                        {
                            itemRef = ingredient,
                            sprite = ingredient.displaySpriteUI != null ? ingredient.displaySpriteUI : ingredient.displaySprite,
                            baseID = baseID,
                            secondID = secondID
                        };
                        recipeSprites.Add(swt);

                        if (!unlockedItems.Contains(ingredient))
                        {
                            hasAllAdditionalIngredientsUnlocked = false;
                        }
                    }
                    additionalIngredientsUnlocked = hasAllAdditionalIngredientsUnlocked;
                }
                spriteSwapRoutines.Add(ownRoutine);

                bool isUnlocked = requiredItemUnlocked && additionalIngredientsUnlocked;
                bool outputIsUnlocked = unlockedItems.Contains(outI);

                newRecipeHolder.requiredImage.color = isUnlocked ? Color.white : Color.black;
                newRecipeHolder.outputImage.color = outputIsUnlocked ? Color.white : Color.black;

                //TRANSLATION IS HANDLED ONLY HERE
                Manager.ReturnBaseNSecondaryTranslateKeys(outI, out string outBaseID, out string outSecondID);
                string translatedReqBase = Translator.GetFullTranslationFromKeys(reqBaseID, reqSecondID);
                string translatedOutputBase = Translator.GetFullTranslationFromKeys(outBaseID, outSecondID);

                // The overlay is created only when the prefab's required flag starts false; the
                // refresh branch relies on requiredOverlay having been set here.
                if (!newRecipeHolder.requiredUnlocked)
                {
                    Image overlay = Instantiate(overlayPrefab, Vector3.zero, Quaternion.identity, newRecipeBlock.transform);
                    newRecipeHolder.requiredOverlay = overlay.gameObject;

                    Item clothing = reqI;
                    overlay.transform.position = newRecipeHolder.requiredImage.transform.position;
                    Translator tTr = overlay.GetComponent<Translator>();
                    ButtonHover bH = overlay.GetComponent<ButtonHover>();

                    // The sprite cycle starts only when there are extra ingredients; otherwise the
                    // required image keeps the required item's sprite.
                    if (hasAdditionalIngredients)
                    {
                        ownRoutine.routine = StartCoroutine(SpriteSwapper(newRecipeHolder.requiredImage, recipeSprites, tTr, bH));
                    }

                    if (!isUnlocked)
                    {
                        tTr.prependedString = "??? ";
                        string thisKey = "";
                        if (clothing.forCrafting)
                        {
                            string forKeyName = clothing.itemName.ToLower();
                            if (forKeyName.Contains("juice"))
                            {
                                thisKey = "label.juice";
                            }
                            else if (forKeyName.Contains("jam") && !forKeyName.Contains("jamtart"))
                            {
                                thisKey = "label.jam";
                            }
                            else if (forKeyName.Contains("jelly"))
                            {
                                thisKey = "label.jelly";
                            }
                        }

                        tTr.storeBaseKey = thisKey;

                        tTr.ReloadKey();
                    }
                    else
                    {
                        //have it read the clothing name
                        tTr.enabled = false;
                        newRecipeHolder.requiredUnlocked = true;
                        bH.translatorToReloadUponHover = null;
                        bH.hoverText = translatedReqBase;
                    }
                    overlay.gameObject.SetActive(true);
                }

                //do for output
                if (!newRecipeHolder.outputUnlocked)
                {
                    // The output overlay gets no sprite cycle; its text comes either from the
                    // "???" label or from the resolved output name.
                    Image overlay = Instantiate(overlayPrefab, Vector3.zero, Quaternion.identity, newRecipeBlock.transform);
                    newRecipeHolder.outputOverlay = overlay.gameObject;

                    Item clothing = outI;
                    overlay.transform.position = newRecipeHolder.outputImage.transform.position;

                    Translator tTr = overlay.GetComponent<Translator>();

                    if (!outputIsUnlocked)
                    {
                        tTr.prependedString = "??? ";
                        string thisKey = "";
                        if (clothing.forCrafting)
                        {
                            string forKeyName = clothing.itemName.ToLower();
                            if (forKeyName.Contains("juice"))
                            {
                                thisKey = "label.juice";
                            }
                            else if (forKeyName.Contains("jam") && !forKeyName.Contains("jamtart"))
                            {
                                thisKey = "label.jam";
                            }
                            else if (forKeyName.Contains("jelly"))
                            {
                                thisKey = "label.jelly";
                            }
                        }

                        tTr.storeBaseKey = thisKey;

                        tTr.ReloadKey();
                    }
                    else
                    {
                        //have it read the clothing name
                        tTr.enabled = false;
                        newRecipeHolder.outputUnlocked = true;
                        ButtonHover bH = overlay.GetComponent<ButtonHover>();
                        bH.translatorToReloadUponHover = null;
                        bH.hoverText = translatedOutputBase;
                    }

                    overlay.gameObject.SetActive(true);
                }

                //get the time
                TMP_Text timeText = newRecipeBlock.transform.GetChild(2).GetChild(1).GetComponent<TMP_Text>();

                // Same minute and second split as in the async path; 59.9 floors to 59 and shows
                // "59s".
                int totalSeconds = Mathf.FloorToInt(item.recipeRef.productionTime);
                int mins = totalSeconds / 60;
                int secs = totalSeconds % 60;

                string convertedString = "";
                if (mins > 0)
                {
                    convertedString += $"{mins}m";
                    if (secs > 0) convertedString += $" {secs}s";
                }
                else convertedString = $"{secs}s";

                timeText.SetText(convertedString);

                //get the building data icon
                Image mainIconHolder = newRecipeBlock.transform.GetChild(5).GetComponent<Image>();
                BuildingData buildData = item.recipeRef.buildingUsedToCraft;
                Sprite passSprite = buildData.sprite;
                IconToBuildingLink iconLink = linkedIcons?.Find(x => x.buildingRef == buildData);
                Sprite customIcons = iconLink?.icon;
                if (customIcons != null)
                {
                    passSprite = customIcons;
                }

                mainIconHolder.sprite = passSprite;

                RecipeData createdData = new()
                {
                    recipeRef = workingRecipe,
                    buildingThatMakesItem = workingRecipe.buildingUsedToCraft,
                    dataRef = newRecipeHolder,
                    requiredItem = reqI,
                    outputItem = outI,
                    translatedOutputName = translatedOutputBase,
                    translatedRequiredName = translatedReqBase,
                };
                allSpawnedRecipes.Add(createdData);

                // Only the first block created for an output item is kept in this map.
                createdRecipes.TryAdd(item.itemHoldingRecipe, createdData);
            }
            else
            {
                //Update it!
                RecipeDataHolder actDHolder = currentData.dataRef;
                Item currentR = currentData.requiredItem;
                Item currentI = currentData.outputItem;

                //Do recipe first
                List<Item> unlockedItems = manager.allUnlockedItems;
                // The unlock rule is the same as at creation: the required item plus every extra
                // ingredient, with an empty or null extra list counting as met.
                bool requiredUnlocked = unlockedItems.Contains(currentR);
                bool additionalIngredientsUnlocked = false;
                List<Item> allIngredients = currentData.recipeRef.requiredItems_Additional;
                if (allIngredients == null || allIngredients.Count <= 0)
                {
                    additionalIngredientsUnlocked = true;
                }
                else
                {
                    //get that too
                    bool hasAllAdditionalIngredientsUnlocked = true;
                    foreach (Item ingredient in allIngredients)
                    {
                        if (!unlockedItems.Contains(ingredient))
                        {
                            hasAllAdditionalIngredientsUnlocked = false;
                        }
                    }
                    additionalIngredientsUnlocked = hasAllAdditionalIngredientsUnlocked;
                }

                bool isUnlocked = requiredUnlocked && additionalIngredientsUnlocked;
                bool outputIsUnlocked = unlockedItems.Contains(currentI);

                actDHolder.requiredImage.color = isUnlocked ? Color.white : Color.black;
                actDHolder.outputImage.color = outputIsUnlocked ? Color.white : Color.black;

                // The flag is set before the hover is changed, so a later call will not run this
                // branch again.
                if (isUnlocked && !actDHolder.requiredUnlocked)
                {
                    actDHolder.requiredUnlocked = true;

                    GameObject overlay = actDHolder.requiredOverlay;

                    Manager.ReturnBaseNSecondaryTranslateKeys(currentR, out string baseID, out string secondID);
                    string translatedOutputBase = Translator.GetFullTranslationFromKeys(baseID, secondID);
                    ButtonHover bH = overlay.GetComponent<ButtonHover>();
                    bH.translatorToReloadUponHover = null;
                    bH.hoverText = translatedOutputBase;
                }

                // Output hover text switches to the translated name only on its first unlocked
                // refresh.
                if (outputIsUnlocked && !actDHolder.outputUnlocked)
                {
                    actDHolder.outputUnlocked = true;

                    GameObject overlay = actDHolder.outputOverlay;

                    Manager.ReturnBaseNSecondaryTranslateKeys(currentI, out string baseID, out string secondID);
                    string translatedOutputBase = Translator.GetFullTranslationFromKeys(baseID, secondID);
                    ButtonHover bH = overlay.GetComponent<ButtonHover>();
                    bH.translatorToReloadUponHover = null;
                    bH.hoverText = translatedOutputBase;
                }
            }
        }

        // Matches the async path, so the first fill from either method shows all blocks once.
        if (firstSort)
        {
            SortBySearch("");
            firstSort = false;
        }
    }

    /// <summary>
    /// Builds the static recipe list on the first call only. Each loaded item contributes one
    /// StoredRecipe per non-null recipe, so an item with three recipes adds three entries. Later
    /// calls do nothing.
    /// </summary>
    public void CheckAllRecipes()
    {
        //get all items with recipes of a specific type, then get them all.
        if (allItemsWithRecipesOfThisType == null)
        {
            // The list is assigned before it is filled, so if the loop throws, a partial list
            // stays in place and is never rebuilt.
            allItemsWithRecipesOfThisType = new List<StoredRecipe>();
            // The entries follow the order of SaveManager.allLoadedItemsFromResources, which sets
            // the order in which blocks are first created.
            foreach (Item item in SaveManager.allLoadedItemsFromResources)
            {
                List<Item.CraftingRecipe> recipes = item.recipes;
                if (recipes != null && recipes.Count > 0)
                {
                    foreach (Item.CraftingRecipe recipe in recipes)
                    {
                        // Null entries in an item's recipe list are skipped, so they never reach
                        // the update loops.
                        if (recipe != null)
                        {
                            StoredRecipe newStored = new()
                            {
                                recipeRef = recipe,
                                itemHoldingRecipe = item
                            };
                            allItemsWithRecipesOfThisType.Add(newStored);
                        }
                    }
                }
            }
        }
    }
}
