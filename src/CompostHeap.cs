/*
 * Runs a compost heap building. The player picks an unlocked recipe and locks it in, which
 * requests its ingredients through the manager. Items then arrive one at a time, and once the
 * delivered count reaches the recipe total, the building produces for the recipe's time and spawns
 * the output items around itself. Update is a small state machine over waitingForItems and
 * myRef.isProducing: while idle it times the requirement display flip, while waiting it animates a
 * looping bar and updates the heap sprite as items arrive, and while producing it fills a radial
 * timer. Selection, lock-in and update all share the recipe list, the chosen index and the UI
 * references.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompostHeap : MonoBehaviour
{
    /// <summary>
    /// True from LockIn until production finishes; Update and LateUpdate skip most of their work
    /// while this is false.
    /// </summary>
    [ReadOnly] public bool waitingForItems;
    /// <summary>
    /// Index of the recipe currently shown in the UI; LockIn reads it.
    /// </summary>
    [ReadOnly] public int compostType;
    /// <summary>
    /// Sum of the locked-in recipe's positive required amounts. Reaching exactly this total starts
    /// production.
    /// </summary>
    [ReadOnly] public int totalItemNumberNeeded;
    [ReadOnly] public float produceTimer;
    /// <summary>
    /// Highest recipe index whose items are all unlocked; recipe 0 is never checked.
    /// </summary>
    [ReadOnly, SerializeField] private int highestAvailableRecipe;
    /// <summary>
    /// The recipe captured at LockIn, so changing the selection during production doesn't change
    /// what gets spawned.
    /// </summary>
    private int typeStarted;
    public SpriteRenderer spriteRenderer;
    /// <summary>
    /// Index 0 is the empty heap, the last entry is the full heap, and the entries between show
    /// partial fill.
    /// </summary>
    public List<Sprite> compostHeapSprites = new List<Sprite>();


    public List<Requirements> requirements = new List<Requirements>();

    [System.Serializable]
    public class Requirements
    {
        public Image RequirementImagRef;
        public TMP_Text RequirementTextRef;

    }
    /// <summary>
    /// Seconds between FlipRequirementDisplay calls while idle with a recipe that needs more than
    /// one item.
    /// </summary>
    float flipTime = 2f;
    public List<GameObject> recipeSwapButtons = new List<GameObject>();

    /// <summary>
    /// Counts delivered items per item type, one per entry received. It is cleared at LockIn and on
    /// eject.
    /// </summary>
    [Space(30), ReadOnly]
    public List<Manager.InventoryItem> itemsAdded = new List<Manager.InventoryItem>();

    [Space(30)]
    public List<NeededItems> neededItemsPerCompostBag = new List<NeededItems>();
    [System.Serializable]
    public class NeededItems
    {
        public GameObject outputCompost;
        public float produceTime = 5f;
        public int amountToCreate = 10;
        [Space(10)]
        public List<Manager.InventoryItem> items = new List<Manager.InventoryItem>();
    }

    [Space(20)]
    int currentIndex = 0;
    // Ui area start
    public RectTransform canvasToEnable;
    public Image waitingProgressSprite;
    public Image OutputSprite;
    public TMP_Text OutputText;
    public GameObject lockinButton;
    private bool hasMultipleRequirements = false;
    private float requireTimer = 0f;

    public BuildingRef myRef;
    [ReadOnly, SerializeField] private Manager.RequestedItem requestRef;
    private Manager manager;
    public GameObject progressHolder;
    public GameObject normalUI;
    public Image progressImageDisplay;
    /// <summary>
    /// Production duration saved at LockIn and used as the denominator of the radial fill.
    /// </summary>
    private float progressMax;
    public Sprite progressingSprite;
    public Sprite waitingSprite;

    /// <summary>
    /// Counter-scaled in LateUpdate so its children keep their size while the heap's own scale
    /// changes.
    /// </summary>
    public Transform antiScaleTransform;
    /// <summary>
    /// Drives the looping waiting bar: it runs up to 1.4, then restarts at -0.2.
    /// </summary>
    private float waitTimer;
    /// <summary>
    /// Set once the progress image has been configured for the current phase, so the sprite and
    /// fill mode aren't reassigned every frame. It is cleared to force reconfiguration when the
    /// phase changes.
    /// </summary>
    private bool setfill;
    // Ui area end


    private bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        return false;
    }

    private void Start()
    {
        ManagerNullCheck();

        CheckRecipesAvailable();
        SelectNextOutput(0);
    }

    /// <summary>
    /// Set by AddMaterial and at the end of production, so the heap sprite is recomputed on a later
    /// waiting frame.
    /// </summary>
    private bool addedAnItem;

    private void Update()
    {
        ManagerNullCheck();
        float dT = Time.deltaTime;
        if (!waitingForItems)
        {
            // While idle, only the requirement flip timer runs.
            if(hasMultipleRequirements)
            {
                requireTimer += dT;
                if(requireTimer >= flipTime)
                {

                    FlipRequirementDisplay();
                    requireTimer = 0;
                }
            }
            return;
        }
        // Production is started through myRef once enough items have arrived; this branch only
        // counts the timer down.
        if (myRef.isProducing)
        {
            produceTimer -= dT;



            if (!setfill)
            {
                setfill = true;
                progressImageDisplay.sprite = progressingSprite;
                progressImageDisplay.fillMethod = Image.FillMethod.Radial360;
                progressImageDisplay.fillOrigin = (int)Image.Origin360.Top;
            }
            // The fill rises from 0 to 1. For example, with progressMax 5 and 2 s left, it is
            // (5-2)/5 = 0.6.
            progressImageDisplay.fillAmount = (progressMax - produceTimer) / progressMax;

            if (produceTimer <= 0)
            {

                addedAnItem = true;

                waitingForItems = false;
                setfill = false;

                NeededItems finishedItem = neededItemsPerCompostBag[typeStarted];

                // Each output gets a random offset of up to 0.9 units sideways and up to 0.75
                // units below the heap.
                for (int i = 0, length = finishedItem.amountToCreate; i < length; i++)
                {

                    manager.SpawnItemWithBounce(0, this.transform.position + new Vector3(Random.Range(-0.9f, 0.9f), Random.Range(-0.75f, 0f), 0), Random.Range(0.15f, 0.25f), finishedItem.outputCompost);

                }

                spriteRenderer.sprite = compostHeapSprites[0];
                myRef.isProducing = false;
                progressHolder.SetActive(false);
                normalUI.SetActive(true);
                lockinButton.SetActive(true);
            }
            return;
        }
        else
        {
            if (waitingForItems)
            {
                waitTimer += dT;
                if (!setfill)
                {
                    setfill = true;
                    progressImageDisplay.sprite = waitingSprite;
                    progressImageDisplay.fillMethod = Image.FillMethod.Horizontal;
                    progressImageDisplay.fillOrigin = (int)Image.OriginHorizontal.Left;
                }
                // The fill follows the timer clamped to 0 to 1. It stays empty for 0.2 s after a
                // reset, grows over 1 s, then stays full for 0.4 s before repeating.
                if (waitTimer <= 1.4f)
                {
                    progressImageDisplay.fillAmount = Mathf.Clamp01(waitTimer);
                }
                else
                {
                    waitTimer = -0.2f;
                }
            }
        }
        // Reached only on frames spent waiting without production, so sprite updates happen only
        // in that state.
        if (addedAnItem)
        {
            addedAnItem = false;
            int total = GetTotalItemsWithin();
            if (total == 0)
            {
                spriteRenderer.sprite = compostHeapSprites[0];
            }
            else if (total == 1)
            {
                spriteRenderer.sprite = compostHeapSprites[1];
            }
            else if (total == totalItemNumberNeeded)
            {
                // Reaching exactly the locked-in total shows the full heap and starts production.
                // setfill is cleared so the progress image switches to the radial style.
                spriteRenderer.sprite = compostHeapSprites[compostHeapSprites.Count - 1];
                myRef.StartProduction();
                setfill = false;
            }
            else
            {
                // Intermediate totals map onto the middle sprites. With 6 sprites, steps is 4, and
                // 3 of 6 items gives Lerp(1, 4, 0.5) = 2.5, truncated to index 2.
                float ratio = (float)total / totalItemNumberNeeded;
                int steps = compostHeapSprites.Count - 2;
                int mid = (int)Mathf.Lerp(1, steps, ratio);
                spriteRenderer.sprite = compostHeapSprites[mid];
            }

        }
    }

    private void LateUpdate()
    {
        if (!waitingForItems && !myRef.isProducing) return;

        Vector3 s = transform.localScale;
        // Only x and y are inverted; z stays 1.
        antiScaleTransform.localScale = new Vector3(1f / s.x, 1f / s.y, 1f);
    }

    int GetTotalItemsWithin()
    {

        int totalItems = 0;
        int length = itemsAdded.Count;
        for (int i = 0; i < length; i++)
        {
            totalItems += itemsAdded[i].amountInStack;
        }

        return totalItems;
    }

    /// <summary>
    /// Refuses once the total reaches the requirement.
    /// </summary>
    public bool AllowedToInteract()
    {
        if (GetTotalItemsWithin() >= totalItemNumberNeeded) return false;

        return true;
    }

    public void AddMaterial(List<LittleGuy.ItemHeld> itemList)
    {
        // for every itemList we want, check if we already have one, if we do, add whats heald to it, if we dont add it as a brand new one
        for (int i = 0, itemNum = itemList.Count; i < itemNum; i++)
        {
            // Each held entry adds exactly one unit, and matching stacks are found by item
            // reference.
            LittleGuy.ItemHeld itemToAdd = itemList[i];

            if (itemsAdded.Count > 0)
            {
                //find in List<item> where Item is same as itemList[i].item
                Manager.InventoryItem itemToCheck = itemsAdded.Find(x => x.itemRef == itemToAdd.item);
                if (itemToCheck != null)
                {
                    itemToCheck.amountInStack = itemToCheck.amountInStack + 1;
                }
                else
                {
                    Manager.InventoryItem newItemStack = new Manager.InventoryItem();
                    newItemStack.itemRef = itemToAdd.item;
                    newItemStack.amountInStack = 1;
                    itemsAdded.Add(newItemStack);
                }
            }
            else
            {
                Manager.InventoryItem newItemStack = new Manager.InventoryItem();
                newItemStack.itemRef = itemToAdd.item;
                newItemStack.amountInStack = 1;
                itemsAdded.Add(newItemStack);
            }

        }


        // Tells Update to refresh the heap sprite and check the production threshold.
        addedAnItem = true;
    }

    public void EjectMaterials()
    {
        int itemTypes = itemsAdded.Count;
        for (int i = 0; i < itemTypes; i++)
        {
            Manager.InventoryItem itemCheck = itemsAdded[i];
            if (itemCheck != null && itemCheck.amountInStack > 0)
            {
                // Spawns one item per unit at the heap's position, counting the stack down to zero
                // before the list is cleared.
                for (int x = itemCheck.amountInStack, length = 0; length < x; length++)
                {
                    manager.SpawnItemWithBounce(0, this.transform.position, Random.Range(0.15f, 0.25f), null, itemCheck.itemRef);
                    itemCheck.amountInStack--;
                }

            }

        }
        itemsAdded.Clear();

    }

    public void CheckRecipesAvailable()
    {
        int recipeCount = neededItemsPerCompostBag.Count;

        List<Item> unlockedItems = manager.allUnlockedItems;

        // Start from 1 because 0 is always unlocked
        for (int i = 1; i < recipeCount; i++)
        {
            List<Manager.InventoryItem> recipe = neededItemsPerCompostBag[i].items;
            int requiredCount = recipe.Count;
            int matchedCount = 0;

            for (int j = 0; j < requiredCount; j++)
            {
                Item requiredItem = recipe[j].itemRef;
                if (unlockedItems.Contains(requiredItem))
                {
                    matchedCount++;
                }
            }

            if (matchedCount == requiredCount)
            {
                // Assigned for each fully unlocked recipe in ascending order, so the last match
                // wins. It is never lowered in this method.
                highestAvailableRecipe = i;
            }
        }
        // The swap buttons are shown only when more than recipe 0 can be chosen.
        if(highestAvailableRecipe == 0)
        {
            foreach(GameObject switchButton in recipeSwapButtons)
            {
                switchButton.SetActive(false);
            }
            
        }
                else
        {
            foreach (GameObject switchButton in recipeSwapButtons)
            {
                switchButton.SetActive(true);
            }
        }
        
    }



    public void SelectNextOutput(int indexAdd = 1)
    {
        CheckRecipesAvailable();
        // Wraps both ways: with a highest index of 2, index 2 plus 1 goes to 0, and index 0 minus
        // 1 goes to 2. Start passes 0 only to refresh the display.
        currentIndex += indexAdd;
        if (currentIndex > highestAvailableRecipe)
        {
            currentIndex = 0;
        }
        if(currentIndex < 0)
        {
            currentIndex = highestAvailableRecipe;
        }
        NeededItems recipe = neededItemsPerCompostBag[currentIndex];
        if (recipe.items.Count > 1)
        {
            hasMultipleRequirements = true;
        }
        else
        {
            hasMultipleRequirements = false;
        }
            // --- Update Requirements ---
        int itemCount = recipe.items.Count;

        int reqLength = requirements.Count;
        for (int i = 0; i < reqLength; i++)
        {
            Requirements req = requirements[i];
            if (req == null)
            {
                Debug.LogError($"Missing Requirement Display on index{i}");
                continue;
            }

            Image img = req.RequirementImagRef;


            // Slot i shows recipe item i's required amount and its UI sprite when set, else its
            // display sprite. Slots beyond the recipe's length are hidden.
            if (i < itemCount)
            {
                Manager.InventoryItem item = recipe.items[i];

                if (item != null)
                {
                    
                    req.RequirementTextRef.SetText(item.amountInStack.ToString());
                    img.sprite = item.itemRef.displaySpriteUI != null ? item.itemRef.displaySpriteUI : item.itemRef.displaySprite;

                    img.gameObject.SetActive(true);

                }
            }
            else
            {
                img.gameObject.SetActive(false);

            }
        }

        // --- Update Output ---
        Item outputItem = recipe.outputCompost.GetComponent<ItemRef>().itemRef;
    
        // The output icon comes from the ItemRef component on the recipe's output prefab and is
        // shared by the waiting bar and the output display.
        Sprite sprite = outputItem.displaySpriteUI != null ? outputItem.displaySpriteUI : outputItem.displaySprite;
       
        waitingProgressSprite.sprite = sprite;
        OutputSprite.sprite = sprite;
        OutputText.SetText(recipe.amountToCreate.ToString());
        compostType = currentIndex;

    }


    public void LockIn()
    {
        totalItemNumberNeeded = 0;
        NeededItems recipe = neededItemsPerCompostBag[compostType];

        List<Manager.InventoryItem> tierItems = recipe.items;
        for (int j = 0; j < tierItems.Count; j++)
        {
            Manager.InventoryItem thisItemInfo = tierItems[j];
            int requiredAmount = thisItemInfo.amountInStack;

            // Items with no reference or a non-positive amount are neither requested nor counted
            // toward the total.
            if (thisItemInfo.itemRef == null || requiredAmount <= 0) continue;

            // requestRef is overwritten on each pass, so it ends up holding the last request made.
            manager.RequestItemAtBuilding(thisItemInfo.itemRef,myRef, out requestRef, requiredAmount);
            totalItemNumberNeeded += thisItemInfo.amountInStack;

        }

        waitingForItems = true;
        myRef.isPlaced = true;
        // The timer starts at the full produce time but counts down only once myRef reports that
        // production has started.
        produceTimer = recipe.produceTime;
        typeStarted = compostType;


        progressHolder.SetActive(true);
        GameObject Stopwatch = progressHolder.transform.GetChild(0)?.gameObject;
        if (!Stopwatch.activeSelf)
        {
            Stopwatch.SetActive(false);
        }

        normalUI.SetActive(false);


        progressMax = produceTimer;

        lockinButton.SetActive(false);
        // Clears earlier deliveries so this run's count starts at zero.
        itemsAdded.Clear();
    }


    private void FlipRequirementDisplay()
    {

    }

    public void EnableUI()
    {
        GameObject ObjectToCheck = canvasToEnable.gameObject;


        // Toggles the panel, closes every other heap's panel and tells the manager whether this
        // one is now open.
        bool isActive = ObjectToCheck.activeSelf;
      
        ObjectToCheck.SetActive(!isActive);
        CheckRecipesAvailable();
        DisableAllOtherSameUIs();
        manager.ProductionBuildingMenuOpen(this, !isActive);
    }

    private void DisableAllOtherSameUIs()
    {
        foreach (CompostHeap compostHeap in manager.allCompostHeaps)
        {
            if (compostHeap != this)
            {
                GameObject gameObj = compostHeap.canvasToEnable.gameObject;
                if (gameObj.activeSelf)
                {
                    gameObj.SetActive(false);
                }
            }
        }
    }

    public void ForceCloseUI()
    {
        // EnableUI toggles, so this call closes the panel only if it is currently open; it then
        // runs the building's interaction.
        EnableUI();
        myRef.Interact();
        
    }


}
