/*
 * Runs the progress-goal loop and the spawning of items and buildings. SetupProgressData makes the
 * first unfinished goal in allProgressDatasNew the activeProgressGoal and fills its requirement
 * and reward slots. CheckProgressDataProgress refreshes the counters from inventorySlotFinder and
 * calls CompleteProgressReward once every requirement is met. CompleteProgressReward takes the
 * required items, unlocks shop entries, cosmetics and animals, starts SpawnProgressItems and moves
 * on to the next goal. Rewards and other items enter the world through SpawnItem, which draws
 * pooled objects from ItemTracker, and through SpawnItemWithBounce, which animates them with
 * BounceItem. While progressRoutine is non-null, checks and completion return early.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Unity.VisualScripting;
using System.IO.Compression;
using Steamworks;

public partial class Manager : MonoBehaviour {
    /// <summary>
    /// Picks the goal to show and writes it into the progress panel. It also runs again right after
    /// a goal completes, so the panel moves on to the next goal.
    /// </summary>
    private void SetupProgressData() {

        // True once every goal id is in progressDatasFinished, or once more ids are recorded than
        // goals exist. In that case the panel is dismantled instead of filled.
        if (progressDatasFinished.Count >= allProgressDatasNew.Count) {
            //No more Progresses left
            Transform listHolder = progressRefHolder.transform.parent;
            progressRefHolder.ForceCloseProgress();
            // visibilityHolder is moved up one level before listHolder is deactivated.
            // Deactivating a parent hides all of its children, so this keeps it out of the hidden
            // branch.
            visibilityHolder.SetParent(listHolder.parent);
            listHolder.gameObject.SetActive(false);
            return;
        }

        ProgressLevelData data = null;
        // Goals are tried in list order, and finished goals are matched only by progressId. Two
        // goals that share an id are treated as finished together.
        foreach (ProgressLevelData pd in allProgressDatasNew) {
            if (!progressDatasFinished.Contains(pd.progressId)) {
                data = pd;
                break;
            }
        }

        // Every other progress method here reads this field, so it must be set before
        // CheckProgressDataProgress, GetProgressGoalsRequiredItems or CompleteProgressReward runs.
        activeProgressGoal = data;
        ProgressLevelData g = data;

        List<ProgressLevelItem> requirements = g.requiredItemsToUnlock;
        List<ProgressLevelItem> rewards = g.rewards;

        int reqCount = requirements.Count;

        // Requirement i goes into UI slot i, so the panel needs at least as many requirement slots
        // as the goal has requirements.
        for (int i = 0; i < reqCount; i++) {
            //Set the requirements
            ProgressRefHolder.Slot slotToSet = progressRefHolder.requirements[i];
            ProgressLevelItem ite = requirements[i];

            if (ite != null) {
                Transform holder = slotToSet.progressText.transform.parent;
                holder.gameObject.SetActive(true);

                Item itemNeeded = ite.item;
                // An item missing from inventorySlotFinder, or an entry whose inventorySlotRef is
                // null, counts as 0 held.
                inventorySlotFinder.TryGetValue(itemNeeded, out var r);
                InventoryItem inventorySlotRef = r != null ? r.inventorySlotRef : null;
                int amountHeld = inventorySlotRef != null ? inventorySlotRef.amountInStack : 0;
                Sprite uiSprite = itemNeeded.displaySpriteUI;
                // Uses the UI sprite when the item has one and falls back to the world sprite
                // otherwise.
                slotToSet.displayImage.sprite = uiSprite != null ? uiSprite : itemNeeded.displaySprite;

                // For crafting items the slot becomes a button. A click first closes the recipes
                // view, then sorts the recipe book to that item.
                if (itemNeeded.forCrafting) {
                    if (recipeBook == null) {
                        RecipeBookHandler rb = RecipeBookHandler.instance;
                        // The recipe book is cached on first need: the static instance is used if
                        // set, otherwise the scene is searched.
                        recipeBook = rb != null ? rb : FindAnyObjectByType<RecipeBookHandler>();
                    }
                    // Listeners are cleared in both branches, so calling SetupProgressData again
                    // replaces the handlers rather than stacking duplicates on the same holder.
                    if (!holder.TryGetComponent(out Button button)) {
                        button = holder.AddComponent<Button>();
                        button.onClick.RemoveAllListeners();
                        button.onClick.AddListener(delegate { Settings_CloseRecipes(); });
                        // itemNeeded is a local declared inside the loop body, so each lambda
                        // captures its own slot's item. recipeBook is read when the click happens,
                        // not when the listener is added.
                        button.onClick.AddListener(delegate { recipeBook.SortToRecipesOfItem(itemNeeded); });
                    } else {
                        button.onClick.RemoveAllListeners();
                        button.onClick.AddListener(delegate { Settings_CloseRecipes(); });
                        button.onClick.AddListener(delegate { recipeBook.SortToRecipesOfItem(itemNeeded); });
                    }

                    // The holder's third child is shown only for crafting items, as the hint that
                    // the slot opens the recipe book.
                    Transform bookedOpenedText = holder.GetChild(2);
                    if (bookedOpenedText != null) {
                        bookedOpenedText.gameObject.SetActive(true);
                    }
                } else {
                    Transform bookedOpenedText = holder.GetChild(2);
                    if (bookedOpenedText != null) {
                        bookedOpenedText.gameObject.SetActive(false);
                    }
                }

                // Shows the raw held amount, which can be above the target, e.g. "12 / 10".
                // CheckProgressDataProgress later clamps this to "10 / 10".
                slotToSet.progressText.text = $"{amountHeld} / {ite.quantityNeeded}";

                // The label is built from the base key "ui.progress.needs" plus the item's base
                // name as the second key. itemWasChanged is set before ReloadKey, and
                // appendedString is reset so text from an earlier goal does not carry over.
                Translator tr = holder.GetComponent<Translator>();
                tr.appendedString = "";
                tr.storeBaseKey = "ui.progress.needs";
                tr.partTwoKey = ReturnItemBaseName(itemNeeded);
                tr.itemWasChanged = true;
                tr.ReloadKey();
            } else {
                slotToSet.progressText.transform.parent.gameObject.SetActive(false);
            }
        }

        // Hides slots beyond this goal's requirement count. For example, with 2 requirements and 4
        // slots, slots 2 and 3 are hidden. Without this, slots from a longer earlier goal would
        // stay visible.
        for (int i = 0; i < progressRefHolder.requirements.Count; i++) {
            ProgressRefHolder.Slot slotToSet = progressRefHolder.requirements[i];
            if (i > requirements.Count - 1) {
                slotToSet.progressText.transform.parent.gameObject.SetActive(false);
            }
        }

        //Set the rewards for doing this progress goal
        int count = rewards.Count;
        for (int i = 0; i < count; i++) {
            ProgressRefHolder.Slot slotToSet = progressRefHolder.rewards[i];
            ProgressLevelItem ite = rewards[i];

            if (ite != null) {
                slotToSet.progressText.transform.parent.gameObject.SetActive(true);

                Item itemNeeded = ite.item;
                Sprite uiSprite = itemNeeded.displaySpriteUI;
                slotToSet.displayImage.sprite = uiSprite != null ? uiSprite : itemNeeded.displaySprite;
                // Rewards show only their quantity, e.g. "x3", and no held amount.
                slotToSet.progressText.text = "x" + ite.quantityNeeded;
            } else {
                slotToSet.progressText.transform.parent.gameObject.SetActive(false);
            }
        }

        // Same trimming as for requirements: reward slots with no matching reward are hidden.
        for (int i = 0; i < progressRefHolder.rewards.Count; i++) {
            ProgressRefHolder.Slot slotToSet = progressRefHolder.rewards[i];
            if (i > count - 1) {
                slotToSet.progressText.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the items of the active goal that are still short. For example, needing 5 wheat
    /// while holding 3 lists wheat. An item that appears twice in the requirements can be listed
    /// twice.
    /// </summary>
    public List<Item> GetProgressGoalsRequiredItems() {
        List<Item> finalList = new List<Item>();

        if (progressDatasFinished.Count >= allProgressDatasNew.Count) {
            return finalList;
        }
        // While rewards are still spawning, the list is empty, because activeProgressGoal already
        // points at the next goal.
        if (progressRoutine != null) {
            return finalList;
        }

        List<ProgressLevelItem> requirements = activeProgressGoal.requiredItemsToUnlock;
        for (int i = 0; i < requirements.Count; i++) {
            ProgressLevelItem requirement = requirements[i];
            Item itemNeeded = requirement.item;
            inventorySlotFinder.TryGetValue(itemNeeded, out var r);
            InventoryItem inventorySlotRef = r != null ? r.inventorySlotRef : null;
            int amountHeld = inventorySlotRef != null ? inventorySlotRef.amountInStack : 0;
            int quantityNeeded = requirement.quantityNeeded;

            if (amountHeld < quantityNeeded) {
                finalList.Add(itemNeeded);
            }
        }

        return finalList;
    }

    /// <summary>
    /// Recomputes each requirement from the inventory, updates the slot text and completes the goal
    /// when all are met. Any exception is caught and only its message is logged.
    /// </summary>
    private void CheckProgressDataProgress() {
        try {
            if (progressDatasFinished.Count >= allProgressDatasNew.Count) {
                return;
            }
            // Skips while SpawnProgressItems runs, so the next goal cannot complete during the
            // previous goal's reward animation.
            if (progressRoutine != null) {
                return;
            }

            List<ProgressLevelItem> requirements = activeProgressGoal.requiredItemsToUnlock;
            int metRequirementCount = 0;

            //Set the requirements
            int count = requirements.Count;
            for (int i = 0; i < count; i++) {
                ProgressLevelItem requirement = requirements[i];
                // Uses the same index mapping as SetupProgressData: requirement i is shown in slot
                // i.
                ProgressRefHolder.Slot slotToSet = progressRefHolder.requirements[i];

                Item itemNeeded = requirement.item;
                inventorySlotFinder.TryGetValue(itemNeeded, out var r);
                InventoryItem inventorySlotRef = r != null ? r.inventorySlotRef : null;
                int amountHeld = inventorySlotRef != null ? inventorySlotRef.amountInStack : 0;
                int quantityNeeded = requirement.quantityNeeded;
                // Clamps the shown amount to the target. For example, holding 12 of 10 gives "10 /
                // 10" and counts as one met requirement.
                if (amountHeld >= quantityNeeded) {
                    amountHeld = quantityNeeded;
                    metRequirementCount++;
                }

                slotToSet.progressText.SetText(amountHeld.ToString() + " / " + quantityNeeded.ToString());
            }

            // A goal with no requirements has count 0 and met 0, so it completes on its first
            // check.
            if (metRequirementCount >= count) {
                //All requirements met
                CompleteProgressReward();
            }
        } catch (Exception e) {
            Debug.LogError("CheckProgressDataProgress() : error in progress Check, " + e.Message);
        }
    }
    /// <summary>
    /// Pays out the active goal. Every early return leaves the goal unfinished, so a later
    /// CheckProgressDataProgress call tries again.
    /// </summary>
    private void CompleteProgressReward() {
        try {
            if (progressRoutine != null) {
                return;
            }
            // ProgressUnlockManager is optional. If it exists but its unlock UI is not done yet,
            // completion waits.
            ProgressUnlockManager progUnlock = ProgressUnlockManager.instance != null ? ProgressUnlockManager.instance : FindAnyObjectByType<ProgressUnlockManager>();
            if (progUnlock != null && !progUnlock.progressUnlockUIDone) {
                return;
            }
            // The spawn object is enabled before the goal is validated. SpawnProgressItems uses
            // its position as the origin for reward items.
            GameObject obToActivate = progressRewardSpawnOb.gameObject;
            if (!obToActivate.activeSelf) {
                obToActivate.SetActive(true);
            }

            if (progressDatasFinished.Count < allProgressDatasNew.Count) {
                ProgressLevelData data = activeProgressGoal;

                // A goal must unlock at least one item or building. Otherwise only a warning is
                // logged, and nothing is removed or marked finished.
                if (data.itemsToUnlock == null || (data.itemsToUnlock != null && data.itemsToUnlock.Count <= 0)) {
                    if (data.buildingsToUnlock == null || (data.buildingsToUnlock != null && data.buildingsToUnlock.Count <= 0)) {
                        Debug.LogWarning("We missing something in the progress data");
                        return;
                    }
                }

                //Remove the item requirements from the players inventory
                List<ProgressLevelItem> requirements = data.requiredItemsToUnlock;
                if (requirements != null) {
                    int reqCount = requirements.Count;
                    if (reqCount > 0) {
                        for (int i = 0; i < reqCount; i++) {
                            ProgressLevelItem requirement = requirements[i];
                            if (requirement != null) {
                                // Exactly quantityNeeded is taken for each requirement, even when
                                // the player holds more.
                                RemoveItemFromInventory(requirement.item, requirement.quantityNeeded);
                            }
                        }
                    }
                }

                //Unlock any items that can be purchased in the store
                List<Item> itemToUnlock = data.itemsToUnlock;
                if (itemToUnlock != null) {
                    int itemCount = itemToUnlock.Count;
                    if (itemCount > 0) {
                        for (int i = 0; i < itemCount; i++) {
                            // The next slot index is the current shopSlots count, so new entries
                            // are appended. The loop index is used only if shopSlots is null.
                            AddBuildingToShop(null, itemToUnlock[i], shopSlots != null ? shopSlots.Count : i);
                        }
                    }
                }

                //Unlock any seeds that can be purchased in the store
                List<BuildingData> buildingToUnlock = data.buildingsToUnlock;
                if (buildingToUnlock != null) {
                    int buildCount = buildingToUnlock.Count;
                    if (buildCount > 0) {
                        for (int i = 0; i < buildCount; i++) {
                            // Buildings use the same AddBuildingToShop call as items, with the
                            // item argument null instead of the building argument.
                            AddBuildingToShop(buildingToUnlock[i], null, shopSlots != null ? shopSlots.Count : i);
                        }
                    }
                }

                //Unlock any cosmetics that can be purchased in the store
                List<CosmeticData> cosmeticsToUnlock = data.cosmeticsToUnlock;
                if (cosmeticsToUnlock != null) {
                    int cosCount = cosmeticsToUnlock.Count;
                    if (cosCount > 0) {
                        for (int i = 0; i < cosCount; i++) {
                            CosmeticData cd = cosmeticsToUnlock[i];
                            // Cosmetics are unlocked by type and id number.
                            UnlockCosmetic(cd.cosmeticType, cd.idNum);
                        }
                    }
                }

                //Unlock any animals
                List<AnimalData> animalsToUnlock = data.animalsToUnlock;
                if (animalsToUnlock != null) {
                    int animalCount = animalsToUnlock.Count;
                    if (animalCount > 0) {
                        for (int i = 0; i < animalCount; i++) {
                            // Animals are only recorded here. The purchase tiles further down read
                            // unlockedAnimals to decide what to show.
                            unlockedAnimals.Add(animalsToUnlock[i]);
                        }
                    }
                }

                //Set the items into the recipe book
                if (recipeGrid == null) {
                    RecipeGridSelector rc = RecipeGridSelector.instance;
                    recipeGrid = rc != null ? rc : FindAnyObjectByType<RecipeGridSelector>();
                }
                if (recipeGrid != null) {
                    // Lets the recipe grid pick up recipes that the new unlocks make available.
                    recipeGrid.CheckForNewRecipes();
                }

                if (progressRoutine == null) {
                    // StartCoroutine runs SpawnProgressItems up to its first yield right away, so
                    // it copies the current activeProgressGoal now. It must start before
                    // SetupProgressData below swaps in the next goal, or the next goal's rewards
                    // would spawn.
                    progressRoutine = StartCoroutine(SpawnProgressItems());
                }

                // The earlier lookup may have found nothing, so the lookup is repeated before the
                // finished goal is handed to StartProgressGoal.
                if (progUnlock == null) {
                    ProgressUnlockManager sr = ProgressUnlockManager.instance;
                    progUnlock = sr != null ? sr : FindAnyObjectByType<ProgressUnlockManager>();
                }
                if (progUnlock != null) {
                    progUnlock.StartProgressGoal(data);
                }

                // The goal is marked finished before SetupProgressData, so that method skips it
                // and selects the next one.
                progressDatasFinished.Add(activeProgressGoal.progressId);
                SetupProgressData();

                //Check hive setups
                foreach (Beehive h in allBeehives) {
                    // Every placed beehive re-runs its checks, with false passed, after the
                    // unlocks.
                    h.CheckHiveStuff(false);
                }

                //animals
                foreach (UnlockAnimal uan in animalPurchaseTiles) {
                    // Each animal purchase tile is shown exactly when its animal has been
                    // unlocked, and hidden otherwise.
                    if (unlockedAnimals.Contains(uan.animalToCheck)) {
                        GameObject toCheck = uan.animalPurchaseTileToEnable;
                        if (!toCheck.activeSelf) {
                            toCheck.SetActive(true);
                        }
                    } else {
                        GameObject toCheck = uan.animalPurchaseTileToEnable;
                        if (toCheck.activeSelf) {
                            toCheck.SetActive(false);
                        }
                    }
                }

                GameObject animalB = animalButton.gameObject;
                if (!animalB.activeSelf) {
                    // The animal button is shown once there are animal slots or unlocked animals.
                    // This code only ever turns it on.
                    if ((animalSlots != null && animalSlots.Count > 0) || (unlockedAnimals != null && unlockedAnimals.Count > 0)) {
                        animalB.SetActive(true);
                    }
                }
            } else {
                // Reached when every goal is already finished at the time of the call.
                Debug.Log("All Progresses Completed");
            }
        } catch (Exception e) {
            Debug.LogError("CompleteProgressReward() : error with giving reward, " + e.Message);
        }
    }
    /// <summary>
    /// Spawns the rewards round-robin, one per unfinished reward every 0.02 seconds. For rewards A
    /// x3 and B x1: tick 1 spawns A and B, ticks 2 and 3 spawn A, and tick 4 counts both complete
    /// and stops. An empty reward list finishes on the first tick.
    /// </summary>
    private IEnumerator SpawnProgressItems() {

        ProgressLevelData data = activeProgressGoal;
        List<ProgressLevelItem> rewards = data.rewards;

        // Counts how many of each reward have been spawned so far, indexed like rewards.
        int[] rewardQuantityHas = new int[rewards.Count];

        int spawnedItems = 0;

        // max is the total number of reward items and is used to spread the launch delays. It is
        // only divided by while spawning, which requires some quantity above 0, so a zero total
        // never reaches the division.
        int max = 0;
        for (int i = 0; i < rewards.Count; i++) {
            if (rewards[i] != null) {
                max += rewards[i].quantityNeeded;
            }
        }

        bool doneSpawning;
        do {
            // Waits before each pass, including the first, so the first items appear one tick
            // after completion.
            yield return YieldCache._waitForSeconds0_02;

            doneSpawning = false;
            int currentGoalsComplete = 0;

            for (int i = 0; i < rewards.Count; i++) {
                if (rewards[i] != null) {
                    // A reward is spawned while its counter is below quantityNeeded. A finished
                    // reward or a null entry counts toward completion instead.
                    if (rewardQuantityHas[i] < rewards[i].quantityNeeded) {
                        Item rewardChoice = rewards[i].item;

                        // The delay is (4 / max) × spawnedItems, which spreads launches over just
                        // under 4 seconds. With the A x3, B x1 example, max is 4 and the delays
                        // are 0, 1, 2 and 3 seconds. The drop height is random between 3 and 4.25.
                        SpawnItemWithBounce((4f / max) * spawnedItems, progressRewardSpawnOb.position, Random.Range(3f, 4.25f), null, rewardChoice);

                        spawnedItems++;
                        rewardQuantityHas[i]++;
                    } else {
                        currentGoalsComplete++;
                    }
                } else {
                    currentGoalsComplete++;
                }
            }

            // Spawning stops only when every entry counted as complete in the same pass.
            if (currentGoalsComplete >= rewards.Count) {
                doneSpawning = true;
            }
        } while (!doneSpawning);

        // Clearing the routine lets CheckProgressDataProgress and CompleteProgressReward run again
        // for the next goal.
        progressRoutine = null;
    }

    /// <summary>
    /// Records an item the first time one is spawned. Only on that first time does it refresh the
    /// recipe book and recipe grid, so repeat spawns do no extra work.
    /// </summary>
    public void CheckItemForUnlocked(Item item) {
        if (allUnlockedItems.Count <= 0 || !allUnlockedItemDict.TryGetValue(item, out _)) {
            allUnlockedItems.Add(item);
            // TryAdd keeps the dictionary unchanged if the item is already present. The dictionary
            // is the lookup used for the check above.
            allUnlockedItemDict.TryAdd(item, true);

            if (recipeBook == null) {
                RecipeBookHandler rb = RecipeBookHandler.instance;
                recipeBook = rb != null ? rb : FindAnyObjectByType<RecipeBookHandler>();
            }
            if (recipeBook != null) {
                recipeBook.UpdateAllRecipesForNewUnlocks();
            }

            if (recipeGrid == null) {
                RecipeGridSelector rc = RecipeGridSelector.instance;
                recipeGrid = rc != null ? rc : FindAnyObjectByType<RecipeGridSelector>();
            }
            if (recipeGrid != null) {
                recipeGrid.CheckForNewRecipes();
            }
        }
    }

    /// <summary>
    /// Items from a save are tagged Carry at once and do not bounce. All other items stay untagged
    /// until BounceItem lands them and tags them Carry. Exceptions are logged with their message
    /// only.
    /// </summary>
    public void SpawnItemWithBounce(float spawnDelay, Vector3 spawnPos, float heightToDrop, GameObject obRef = null, Item item = null, bool fromSave = false) {
        try {
            GameObject ob = SpawnItem(spawnPos, obRef, item, fromSave);

            if (ob != null) {
                ob.tag = !fromSave ? tag_Untagged : tag_Carry;

                if (!fromSave) {
                    StartCoroutine(BounceItem(spawnDelay, heightToDrop, ob));
                }
            }

        } catch (Exception ex) {
            Debug.LogError("ERROR when spawning item| " + ex.Message);
        }
    }

    /// <summary>
    /// Takes a pooled object from ItemTracker and places it at spawnPos. Its item comes from the
    /// item argument when obRef is null, or is copied from obRef's ItemRef otherwise. If no item is
    /// available, the pooled object is released and null is returned.
    /// </summary>
    public GameObject SpawnItem(Vector3 spawnPos, GameObject obRef = null, Item item = null, bool fromSave = false) {
        ItemTracker itemTracker = ItemTracker.Instance;

        GameObject spawnedOb = null;

        if (obRef == null) {
            try {
                ItemTracker.ItemTracked trackedItem = itemTracker.GetItemForUse();
                // The position is set before the item is checked, so a released object may keep
                // this position.
                trackedItem.transRef.position = spawnPos;

                if (item != null) {
                    // The pooled object's ItemRef and sprite are overwritten, which reuses it for
                    // the new item.
                    trackedItem.itemRef.itemRef = item;
                    trackedItem.renderer.sprite = item.displaySprite;
                    spawnedOb = trackedItem.ob;
                    CheckItemForUnlocked(item);
                } else {
                    ItemTracker.ReleaseItem(trackedItem);
                }
            } catch (Exception e) {
                Debug.LogError("Tried Spawning an Item in SpawnItem using the 'obRef' variable| " + e.Message);
            }
        } else {
            try {
                ItemTracker.ItemTracked trackedItem = itemTracker.GetItemForUse();
                trackedItem.transRef.position = spawnPos;

                // If obRef has no ItemRef, iRef is null and the next line throws into the catch
                // below, which logs the message and leaves the result null.
                obRef.TryGetComponent<ItemRef>(out var iRef);

                Item items = iRef.itemRef;

                if (items != null) {
                    trackedItem.itemRef.itemRef = items;

                    SpriteRenderer sRend = iRef.renderRef;
                    if (sRend != null) {
                        // The copy takes the sprite currently shown by obRef's renderer, not the
                        // item's display sprite.
                        trackedItem.renderer.sprite = sRend.sprite;
                        spawnedOb = trackedItem.ob;
                        CheckItemForUnlocked(items);
                    }
                } else {
                    ItemTracker.ReleaseItem(trackedItem);
                }
            } catch (Exception e) {
                Debug.LogError("Tried Spawning an Item in SpawnItem using the 'item' variable| " + e.Message);
            }
        }

        // New items are untagged so nothing treats them as Carry before they land.
        // SpawnItemWithBounce sets the tag again after this.
        if (!fromSave && spawnedOb != null) {
            spawnedOb.tag = tag_Untagged;
        }

        return spawnedOb;
    }

    /// <summary>
    /// Fakes a 3D toss in 2D. xyPos slides from the start toward a point height units below it, and
    /// zPos is an arc above that moving point that is added to y when drawn. The object stays at
    /// its start until bounceDelay has run out.
    /// </summary>
    IEnumerator BounceItem(float bounceDelay, float height, GameObject obRef) {
        Transform t = obRef.transform;
        Vector3 startPos = t.position;

        // Original randomization
        float enRefHeight = (height / 2f) < 0.75f ? 0.75f : (height / 2f);
        // enRefHeight is half the drop, with a minimum of 0.75. For height 4 it is 2, so rngHeight
        // is 1.5 to 2 times 2, i.e. 3 to 4. For height 1 it clamps to 0.75, giving 0.42 to 0.56,
        // which stays above the 0.4 floor.
        float rngHeight = Random.Range(1.5f, 2f) * (enRefHeight * enRefHeight / 2f);
        rngHeight = Mathf.Max(rngHeight, 0.4f);

        // The sideways scatter grows with the arc, up to ±rngHeight/1.5. For rngHeight 3 that is
        // up to ±2.
        float xOffset = Random.Range(-1f, 1f) * (rngHeight / 1.5f);

        // The landing point is height units straight down plus the scatter. The arc starts and
        // ends at zPos 0, so the vertical drop is carried entirely by xyVel.
        Vector2 finalPos = new Vector2(xOffset, -height);
        Vector2 finalLoc = (Vector2)startPos + finalPos;

        // XY position
        Vector2 xyPos = startPos;

        // Start on the ground
        float zPos = 0f;

        // Vertical physics
        float zVel = Mathf.Sqrt(64f * rngHeight);

        // Get there timing
        float goal = rngHeight + height;
        // With launch speed v = √(64·rngHeight), the rise takes v/gravity, and the fall from peak
        // is timed as a free fall over rngHeight + height. totalTime has a floor of 0.1 so the
        // division below never explodes.
        float upTime = zVel / gravity;
        float downTime = Mathf.Sqrt(2f * goal / gravity);

        float totalTime = Mathf.Max(upTime + downTime, 0.1f);

        // Horizontal movement
        Vector2 xyVel = finalPos / totalTime;
        // xyVel = finalPos / totalTime would cover finalPos exactly without drag. The drag and the
        // bounce losses make the item stop short of that point.
        float xyDrag = 0.85f;

        int bounceCount = 0;
        bool launched = false;

        while (true) {
            // The step is fixed at 0.02 to match the 0.02-second wait, so the simulation advances
            // the same amount each tick.
            const float DELTA = 0.02f; // fixed timestep

            yield return YieldCache._waitForSeconds0_02;

            // The delay counts down in 0.02 steps, and the launch sound plays on the tick it
            // crosses zero. An item with delay 0 skips this branch and launches without that
            // sound.
            if (bounceDelay > 0f) {
                bounceDelay -= DELTA;
                if (bounceDelay <= 0f) {
                    if (audioManagerSet) {
                        audioManager.PlayAudio_SoundEffect(audioManager.pickupItemsSound, 1f, "item_bounce", obRef);
                    }
                    launched = true;
                }
            } else {
                if (!launched) {
                    launched = true;
                }

                // -------- PHYSICS UPDATE (fixed) --------
                zVel -= gravity * DELTA;
                zPos += zVel * DELTA;

                // Per tick the factor is 0.85^0.02 ≈ 0.99675. Over 50 ticks (one simulated second)
                // speed falls to 0.85 of its value, whatever the step size.
                xyVel *= Mathf.Pow(xyDrag, DELTA); // DELTA-compensated drag
                xyPos += xyVel * DELTA;
                // ---------------------------------------

                if (zPos <= 0f && zVel < 0f) {
                    float impact = Mathf.Abs(zVel);
                    // Bounce if still energetic
                    if (bounceCount < 2 && impact > 3.5f) {
                        zPos = 0f;

                        float bounceScale = bounceCount == 0 ? 0.3f : 0.2f;
                        zVel = impact * bounceScale;

                        xyVel *= 0.55f; // horizontal energy loss

                        bounceCount++;

                        if (audioManagerSet) {
                            audioManager.PlayAudio_SoundEffect(audioManager.pickupItemsSound, 0.6f, "item_bounce_land", obRef);
                        }
                    } else {
                        // On the final landing the item becomes Carry and joins the carry system
                        // with its current position, then the coroutine ends. The position from
                        // the previous tick stays as the drawn one.
                        obRef.tag = tag_Carry;

                        CarryItem itemAndObj = new CarryItem {
                            transRef = obRef.transform,
                            obToCarry = obRef,
                            lastKnownPosition = obRef.transform.position,
                            setPos = true
                        };

                        AddCarryItem(itemAndObj);
                        break;
                    }
                }

                // Apply visuals
                t.position = new Vector3(xyPos.x, xyPos.y + zPos, 0f);
            }
        }
    }

    /// <summary>
    /// Steps the game speed 1, 2, … 8, then back to 1, since 8 + 1 reaches 9. A fractional scale
    /// such as 0.5 steps through 1.5 to 8.5 before resetting.
    /// </summary>
    public void SpeedChange() {
        Time.timeScale += 1f;
        if (Time.timeScale >= 9f) {
            Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// Same body as GenerateShopItems. It contains no await, so the whole body runs synchronously
    /// in the caller before the returned Awaitable completes.
    /// </summary>
    private async Awaitable GenerateShopItemsAsync(Stopwatch watch = null) {
        // A one-shot flag: the existing shop slot objects are destroyed and the list emptied
        // before rebuilding, then the flag is cleared.
        if (swapOverrideShop) {
            //use this shop generation for swapping into the alternate farm scene
            if (shopSlots.Count > 0) {
                for (int i = 0; i < shopSlots.Count; i++) {
                    if (shopSlots[i] != null) {
                        Destroy(shopSlots[i]);
                    }
                }
                shopSlots.Clear();
            }
            swapOverrideShop = false;
        }

        // The override fills the shop with every building and item. Otherwise the shop gets the
        // available lists plus a replay of the unlocks of every goal whose id is in
        // progressDatasFinished.
        if (overrideUnlockShop) {
            //use this shop generation for the developer settings and the alternate farm scene
            int buildingCount = allBuildingsForShop.Count;
            for (int i = 0; i < buildingCount; i++) {
                AddBuildingToShop(allBuildingsForShop[i], null, shopSlots != null ? shopSlots.Count : i);
            }

            int itemCount = allItemsForShop.Count;
            for (int i = 0; i < itemCount; i++) {
                AddBuildingToShop(null, allItemsForShop[i], shopSlots != null ? shopSlots.Count : i);
            }
        } else {

            //used for any build over youtube tutorial stuff
            int buildingCount = availableBuildingsForShop.Count;
            for (int i = 0; i < buildingCount; i++) {
                AddBuildingToShop(availableBuildingsForShop[i], null, shopSlots != null ? shopSlots.Count : i);
            }

            int itemCount = availableItemsForShop.Count;
            for (int i = 0; i < itemCount; i++) {
                AddBuildingToShop(null, availableItemsForShop[i], shopSlots != null ? shopSlots.Count : i);
            }

            //add anything left in progresses datas
            int progLen = allProgressDatasNew.Count;
            for (int i = 0; i < progLen; i++) {
                ProgressLevelData pd = allProgressDatasNew[i];
                // Replaying finished goals rebuilds their shop entries, cosmetics and animals from
                // progressDatasFinished alone.
                if (progressDatasFinished.Contains(pd.progressId)) {
                    //items
                    List<Item> items = pd.itemsToUnlock;
                    if (items != null) {
                        int items_amounts = items.Count;
                        if (items_amounts > 0) {
                            for (int j = 0; j < items_amounts; j++) {
                                // The fallback index here is the inner loop index j. It is only
                                // used when shopSlots is null.
                                AddBuildingToShop(null, items[j], shopSlots != null ? shopSlots.Count : j);
                            }
                        }
                    }

                    //buildings
                    List<BuildingData> buildings = pd.buildingsToUnlock;
                    if (buildings != null) {
                        int buildings_amounts = buildings.Count;
                        if (buildings_amounts > 0) {
                            for (int j = 0; j < buildings_amounts; j++) {
                                AddBuildingToShop(buildings[j], null, shopSlots != null ? shopSlots.Count : j);
                            }
                        }
                    }

                    //cosmetics
                    List<CosmeticData> cosmetics = pd.cosmeticsToUnlock;
                    if (cosmetics != null) {
                        int cosmetics_amounts = cosmetics.Count;
                        if (cosmetics_amounts > 0) {
                            for (int c = 0; c < cosmetics_amounts; c++) {
                                CosmeticData cd = cosmetics[c];
                                UnlockCosmetic(cd.cosmeticType, cd.idNum);
                            }
                        }
                    }

                    //Animals
                    List<AnimalData> animalsUnlock = pd.animalsToUnlock;
                    if (animalsUnlock != null) {
                        int animals_amounts = animalsUnlock.Count;
                        if (animals_amounts > 0) {
                            for (int c = 0; c < animals_amounts; c++) {
                                unlockedAnimals.Add(animalsUnlock[c]);
                            }
                        }
                    }

                    //Check the animal tiles for some new purchaseable animals
                    foreach (UnlockAnimal uan in animalPurchaseTiles) {
                        if (unlockedAnimals.Contains(uan.animalToCheck)) {
                            GameObject toCheck = uan.animalPurchaseTileToEnable;
                            if (!toCheck.activeSelf) {
                                toCheck.SetActive(true);
                            }
                        } else {
                            GameObject toCheck = uan.animalPurchaseTileToEnable;
                            if (toCheck.activeSelf) {
                                toCheck.SetActive(false);
                            }
                        }
                    }

                    GameObject animalB = animalButton.gameObject;
                    if (!animalB.activeSelf) {
                        if ((animalSlots != null && animalSlots.Count > 0) || (unlockedAnimals != null && unlockedAnimals.Count > 0)) {
                            animalB.SetActive(true);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Synchronous twin of GenerateShopItemsAsync with the same steps and the same flags.
    /// </summary>
    private void GenerateShopItems() {
        if (swapOverrideShop) {
            //use this shop generation for swapping into the alternate farm scene
            if (shopSlots.Count > 0) {
                for (int i = 0; i < shopSlots.Count; i++) {
                    if (shopSlots[i] != null) {
                        Destroy(shopSlots[i]);
                    }
                }
                shopSlots.Clear();
            }
            swapOverrideShop = false;
        }

        if (overrideUnlockShop) {
            //use this shop generation for the developer settings and the alternate farm scene
            int buildingCount = allBuildingsForShop.Count;
            for (int i = 0; i < buildingCount; i++) {
                AddBuildingToShop(allBuildingsForShop[i], null, shopSlots != null ? shopSlots.Count : i);
            }

            int itemCount = allItemsForShop.Count;
            for (int i = 0; i < itemCount; i++) {
                AddBuildingToShop(null, allItemsForShop[i], shopSlots != null ? shopSlots.Count : i);
            }
        } else {
            //used for any build over youtube tutorial stuff
            int buildingCount = availableBuildingsForShop.Count;
            for (int i = 0; i < buildingCount; i++) {
                AddBuildingToShop(availableBuildingsForShop[i], null, shopSlots != null ? shopSlots.Count : i);
            }

            int itemCount = availableItemsForShop.Count;
            for (int i = 0; i < itemCount; i++) {
                AddBuildingToShop(null, availableItemsForShop[i], shopSlots != null ? shopSlots.Count : i);
            }

            //add anything left in progresses datas
            int progLen = allProgressDatasNew.Count;
            for (int i = 0; i < progLen; i++) {
                ProgressLevelData pd = allProgressDatasNew[i];
                if (progressDatasFinished.Contains(pd.progressId)) {
                    //items
                    List<Item> items = pd.itemsToUnlock;
                    if (items != null) {
                        int items_amounts = items.Count;
                        if (items_amounts > 0) {
                            for (int j = 0; j < items_amounts; j++) {
                                AddBuildingToShop(null, items[j], shopSlots != null ? shopSlots.Count : j);
                            }
                        }
                    }

                    //buildings
                    List<BuildingData> buildings = pd.buildingsToUnlock;
                    if (buildings != null) {
                        int buildings_amounts = buildings.Count;
                        if (buildings_amounts > 0) {
                            for (int j = 0; j < buildings_amounts; j++) {
                                AddBuildingToShop(buildings[j], null, shopSlots != null ? shopSlots.Count : j);
                            }
                        }
                    }

                    //cosmetics
                    List<CosmeticData> cosmetics = pd.cosmeticsToUnlock;
                    if (cosmetics != null) {
                        int cosmetics_amounts = cosmetics.Count;
                        if (cosmetics_amounts > 0) {
                            for (int c = 0; c < cosmetics_amounts; c++) {
                                CosmeticData cd = cosmetics[c];
                                UnlockCosmetic(cd.cosmeticType, cd.idNum);
                            }
                        }
                    }

                    //Animals
                    List<AnimalData> animalsUnlock = pd.animalsToUnlock;
                    if (animalsUnlock != null) {
                        int animals_amounts = animalsUnlock.Count;
                        if (animals_amounts > 0) {
                            for (int c = 0; c < animals_amounts; c++) {
                                unlockedAnimals.Add(animalsUnlock[c]);
                            }
                        }
                    }

                    //Check the animal tiles for some new purchaseable animals
                    foreach (UnlockAnimal uan in animalPurchaseTiles) {
                        if (unlockedAnimals.Contains(uan.animalToCheck)) {
                            GameObject toCheck = uan.animalPurchaseTileToEnable;
                            if (!toCheck.activeSelf) {
                                toCheck.SetActive(true);
                            }
                        } else {
                            GameObject toCheck = uan.animalPurchaseTileToEnable;
                            if (toCheck.activeSelf) {
                                toCheck.SetActive(false);
                            }
                        }
                    }

                    GameObject animalB = animalButton.gameObject;
                    if (!animalB.activeSelf) {
                        if ((animalSlots != null && animalSlots.Count > 0) || (unlockedAnimals != null && unlockedAnimals.Count > 0)) {
                            animalB.SetActive(true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the farm tile under each existing building as occupied and links it to that building.
    /// Buildings whose cell has no farm tile are skipped.
    /// </summary>
    private void CheckBuildingTiles() {
        int buildCount = allBuildings.Count;
        for (int i = 0; i < buildCount; i++) {
            Vector3Int tiles = farmTilemap.WorldToCell(allBuildings[i].transform.position);
            FarmTileData tile = GetFarmTileAt(tiles.x, tiles.y);
            if (tile != null) {
                tile.isOccupied = true;
                tile.buildRef = allBuildings[i].transform;
            }
        }
    }

    /// <summary>
    /// N0 formats with group separators and no decimals in the current culture, e.g. 1234567 shows
    /// as "1,234,567" in en-US.
    /// </summary>
    private void SetGoldText() {
        string goldTotal = GoldCurrency.ToString("N0");
        goldText.SetText(goldTotal);
        goldHeader_Text.SetText(goldTotal);
        if (started && goldSpend) {
            if (particle_GoldSpend != null) {
                // The integer Random.Range excludes its maximum, so 7 to 10 particles are emitted.
                particle_GoldSpend.Emit(UnityEngine.Random.Range(7, 11));
            }
            if (audioManagerSet) {
                if (!ignoreGoldSoundBecauseDrone) {
                    AudioClip[] clips = audioManager.coinSounds;
                    // The clip is picked uniformly from coinSounds, from index 0 to Length − 1. No
                    // sound plays while ignoreGoldSoundBecauseDrone is set.
                    audioManager.PlayAudio_SoundEffect(clips[UnityEngine.Random.Range(0, clips.Length)], 0.5f, "coin_spend");
                }
            }
        }
    }

    public bool isCheckered(Vector2Int tilePos) {
        // The low bit of x ^ y equals the low bit of x + y, so this is true on every other tile.
        // (2,3) gives 1 → false, and (1,3) gives 2 → true. For a negative odd XOR, % 2 yields −1,
        // which still reads as false.
        return (tilePos.x ^ tilePos.y) % 2 == 0;
    }
    /// <summary>
    /// Instantiates a building on a tile, links tile and building both ways and registers the
    /// building by type. fromSave is passed on to InteractWithBuilding.
    /// </summary>
    public GameObject CreateBuilding(FarmTileData tile, BuildingData buildingData, bool fromSave = false) {
        Vector2Int pos = tile.tilePos;
        GameObject toSpawn = buildingData.prefabBuildingObject;
        BuildingData builData = buildingData;
        SpecialBuildingType builType = builData.specialBuildingType;

        bool correctTreeTap = builType == SpecialBuildingType.TreeTap;

        // Normal buildings sit at the tile centre, and checkered tiles are raised 0.001. Tile
        // (3,4) gives (3.5, 4.5), while tile (3,5), whose XOR is 6, gives (3.5, 5.501). A tree tap
        // goes to the tile object's own position, 0.01 lower.
        Vector2 rndTileOffset = (Vector2)pos + (correctTreeTap ? (Vector2)(tile.objectRef.transform.position) - (Vector2)(pos) + new Vector2(0f, -0.01f) : new Vector2(0.5f, 0.5f)) + (isCheckered(pos) ? new Vector2(0f, 0.001f) : new Vector2(0f, 0f));
        GameObject placedObject_OB = Instantiate(toSpawn, rndTileOffset, Quaternion.identity);

        TreeTapController tContP = null;
        if (correctTreeTap) {
            placedObject_OB.TryGetComponent(out tContP);
        }

        if (correctTreeTap) {
            // A tap placed on a tree that was not full grown is set to wait for the tree, with
            // false as the second argument.
            if (!tile.wasFullGrown) {
                //This treetap was NOT full grown
                if (tContP != null) {
                    tContP.SetWaitingForTree(true, false);
                }
            }

            // Tree taps become children of the tile's object, so they move and are destroyed with
            // it.
            placedObject_OB.transform.SetParent(tile.objectRef.transform);
        } else {
            //This is for non treetaps specifically
            if (builType == SpecialBuildingType.Upgraded) {
                //this building is an upgraded one which means its a beehive, it needs to know its level after being made
                if (placedObject_OB.TryGetComponent<Beehive>(out var ccBee)) {
                    // The beehive takes its level from the building data's lvlOfUpgrade.
                    ccBee.Lvl = builData.lvlOfUpgrade;
                }
            }
        }

        tile.isOccupied = true;
        tile.buildRef = placedObject_OB.transform;

        // The prefab must carry a BuildingRef. refs is used without a check here and is also
        // passed to InteractWithBuilding.
        placedObject_OB.TryGetComponent<BuildingRef>(out var refs);
        refs.isPlaced = true;

        // Buildings made from the storage data are also tracked in markets.
        if (buildingData == storage) {
            markets.Add(placedObject_OB);
        }

        if (correctTreeTap && tContP != null) {

            // The tap's product comes from the ItemRef on the tile crop's output_Sap prefab. It is
            // set only if every link in that chain exists.
            GameObject tapSap = tile.cropData.output_Sap;
            if (tapSap != null) {
                ItemRef item = tapSap.GetComponent<ItemRef>();
                if (item != null) {
                    Item tapSapProdures = item.itemRef;
                    if (tapSapProdures != null) {
                        tContP.SetProduceItem(tapSapProdures);
                    }
                }
            }
        }

        allBuildings.Add(placedObject_OB);

        InteractWithBuilding(refs, null, 0f, fromSave);

        // The title key is "<baseName>.title". The description key is derived from the building
        // data and the same base name.
        string baseName = BuildingNameToTranslatorString(builData.buildingName);
        BuildingRefInTile buildRefInfo = new BuildingRefInTile {
            data = builData,
            titleKey = $"{baseName}.title",
            destructionKey = BuildingDescriptionKeyFromFirstKey(builData, baseName),
        };

        tile.buildingData = buildRefInfo;

        // Each building joins at most one typed list, the first match in this order. A prefab with
        // several of these components is listed only under the first. Tree taps are matched by the
        // controller found earlier rather than by a new lookup.
        if (placedObject_OB.TryGetComponent(out AutoSeeder autoSeed)) {
            allAutoSeeders.Add(autoSeed);
        } else if (placedObject_OB.TryGetComponent(out PersonCreator ps)) {
            allPersonCreators.Add(ps);
        } else if (placedObject_OB.TryGetComponent(out Beehive bic)) {
            allBeehives.Add(bic);
        } else if (correctTreeTap && tContP != null) {
            allTreetaps.Add(tContP);
        } else if (placedObject_OB.TryGetComponent(out FishTrap ft)) {
            allFishtraps.Add(ft);
        } else if (placedObject_OB.TryGetComponent(out CookingPot cw)) {
            allCookingpots.Add(cw);
        } else if (placedObject_OB.TryGetComponent(out JuiceBarrel jf)) {
            allJuicebarrels.Add(jf);
        } else if (placedObject_OB.TryGetComponent(out Oven ovr)) {
            allOvens.Add(ovr);
        } else if (placedObject_OB.TryGetComponent(out Windmill wd)) {
            allWindmills.Add(wd);
        } else if (placedObject_OB.TryGetComponent(out UsefulBarrel dr)) {
            allUsefulBarrels.Add(dr);
        } else if (placedObject_OB.TryGetComponent(out FermentationRock fr)) {
            allFermentationRocks.Add(fr);
        } else if (placedObject_OB.TryGetComponent(out CompostHeap ch)) {
            allCompostHeaps.Add(ch);
        }

        return placedObject_OB;
    }

    private void Update_DeselectHeldBuilding() {
        // A right click while holding a building cancels placement. It clears the held building
        // and the pergola flag, then refreshes the tile state with CheckTileChange_Inner.
        if (Input.GetMouseButtonDown(1)) {
            if (buildingToPlace != null) {
                mm_SlideIn = false;

                buildingToPlace = null;

                placingPergola = false;

                CheckTileChange_Inner();
            }
        }
    }
}
