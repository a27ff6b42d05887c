using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pathfinding;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.Scripting;
using static System.Net.Mime.MediaTypeNames;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;
using Debug = UnityEngine.Debug;

public partial class Manager : MonoBehaviour {


    [Preserve]
    bool Checks(LittleGuy littleGuy) {
        PossibleTasks currentlyChecking = PossibleTasks.None;
        try {
            // Computed once per call and passed to every handler, so each one applies the worker's
            // focus_ flags against the same answer.
            bool focused = isFocused(littleGuy);
            List<TaskDragItem> curr = taskListHolder.dragItems;
            for (int i = 0; i < curr.Count; i++) {
                for (int j = 0; j < curr[i].tasksForItem.Count; j++) {
                    PossibleTasks task = curr[i].tasksForItem[j];
                    currentlyChecking = task;
                    // A task with no registered delegate is logged and skipped, so one missing
                    // entry does not stop the lower-priority tasks from being tried.
                    if (taskDelegates.TryGetValue(task, out var handler) == false) {
                        Debug.LogError($"Delegate Null for task: {task}");
                        continue;
                    }
                    if (handler(littleGuy, focused)) return true;
                }
            }
        }
        catch (Exception e) {
            var st = new StackTrace(e, true);
            // The log takes the line number from the deepest frame of the exception's stack trace.
            Debug.LogError($"Checks() : Error, (source:{new StackTrace(e, true).GetFrame(st.FrameCount-1).GetFileLineNumber()}, task being Checked = {currentlyChecking}) " + e.Message);
        }
        return false;
    }

    #region Tasks

    [Preserve]
    bool Water(LittleGuy littleGuy, bool focused) {
        if (focused) {
            if (!littleGuy.focus_Water || rainy) return false;
        }
        FarmTileData tileData = GetWaterTile(littleGuy);
        if (tileData != null) {
            littleGuy.SetTask(tileData.tilePos, TasksToAccomplish.Water, 1.5f);
            return true;
        }
        return false;
    }

    [Preserve]
    bool Water(LittleGuy littleGuy, bool focused, FarmTileData data) {
        if (focused) {
            if (!littleGuy.focus_Water || rainy) return false;
        }
        if (data != null) {
            littleGuy.SetTask(data.tilePos, TasksToAccomplish.Water, 1.5f);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Buckets world positions into 5x5-unit cells, flooring so negative positions fall in the
    /// right cell. For example, (12.3, -0.5) maps to (2, -1).
    /// </summary>
    Vector2Int GetCarryCell(Vector3 worldPos) {
        return new Vector2Int(Mathf.FloorToInt(worldPos.x / CARRY_CELL_SIZE), Mathf.FloorToInt(worldPos.y / CARRY_CELL_SIZE));
    }

    /// <summary>
    /// An item is kept both in the flat itemsToCarry list and in its grid cell list. Both must be
    /// updated together, because Carry checks the flat list and searches the grid.
    /// </summary>
    public void AddCarryItem(CarryItem item) {
        itemsToCarry.Add(item);
        Vector2Int cell = GetCarryCell(item.lastKnownPosition);
        if (!carryGrid.TryGetValue(cell, out var list)) {
            list = new List<CarryItem>();
            carryGrid[cell] = list;
        }
        list.Add(item);
    }

    /// <summary>
    /// Both removals swap the last element into the freed slot, so neither list keeps its order.
    /// Duplicate references lose only one entry per call.
    /// </summary>
    public void RemoveCarryItem(CarryItem item) {
        int idx = itemsToCarry.IndexOf(item);
        if (idx >= 0) {
            int last = itemsToCarry.Count - 1;
            itemsToCarry[idx] = itemsToCarry[last];
            itemsToCarry.RemoveAt(last);
        }

        // The cell is recomputed from lastKnownPosition. If that position changed since
        // AddCarryItem, the item is looked for in the wrong cell and its grid entry stays behind.
        Vector2Int cell = GetCarryCell(item.lastKnownPosition);
        if (carryGrid.TryGetValue(cell, out var list)) {
            int li = list.IndexOf(item);
            if (li >= 0) {
                int last = list.Count - 1;
                list[li] = list[last];
                list.RemoveAt(last);
            }
            // Empty cells are dropped so the grid holds only cells that contain items.
            if (list.Count == 0) carryGrid.Remove(cell);
        }
    }

    /// <summary>
    /// Searches outward in square rings of cells: r = 0 is the worker's own cell, and ring r adds
    /// the 8r cells on its border. It stops only after a whole ring is done, so the buffer can end
    /// up with more than minCount items. It can also end up with fewer if MAX_SEARCH_RADIUS is
    /// reached first.
    /// </summary>
    void GetNearbyItems(Vector3 guyPos, int minCount) {
        _nearbyItemsBuffer.Clear();
        Vector2Int center = GetCarryCell(guyPos);
        // The buffer is shared and cleared on every call. Its contents are valid only until the
        // next call.
        for (int r = 0; _nearbyItemsBuffer.Count < minCount && r <= MAX_SEARCH_RADIUS; r++) {
            for (int x = -r; x <= r; x++) {
                for (int y = -r; y <= r; y++) {
                    if (Mathf.Abs(x) != r && Mathf.Abs(y) != r) continue; // only perimeter at this radius
                    Vector2Int cell = new Vector2Int(center.x + x, center.y + y);
                    if (!carryGrid.TryGetValue(cell, out var list)) continue;
                    int count = list.Count;
                    for (int i = 0; i < count; i++) _nearbyItemsBuffer.Add(list[i]);
                }
            }
        }
    }

    /// <summary>
    /// Sends the worker to haul a batch of loose items to the nearest storage building. The batch
    /// is built around the item closest to the worker, so the items picked are also close to each
    /// other.
    /// </summary>
    [Preserve]
    bool Carry(LittleGuy littleGuy, bool focused) {

        if (focused && !littleGuy.focus_Carry) return false;
        if (itemsToCarry.Count <= 0) return false;

        // --- ensure markets filled ---
        if (markets.Count <= 0) {
            int bCount = allBuildings.Count;
            for (int i = 0; i < bCount; i++) {
                GameObject currentBuilding = allBuildings[i];
                if (currentBuilding.TryGetComponent(out BuildingRef isMarket)) {
                    if (isMarket.dataRef == storage) {
                        var marketRef = currentBuilding.gameObject;
                        if (!marketRef.activeSelf) marketRef.SetActive(true);
                        markets.Add(marketRef);
                        break;
                    }
                }
            }
        }
        if (markets.Count <= 0) return false;

        // --- find closest market by squared distance ---
        int bestIndex = 0;
        float bestSqr = float.MaxValue;
        Vector3 guyPos = littleGuy.transform.position;
        int mCount = markets.Count;
        for (int i = 0; i < mCount; i++) {
            float d = (markets[i].transform.position - guyPos).sqrMagnitude;
            if (d < bestSqr) { bestSqr = d; bestIndex = i; }
        }

        // --- compute how many items this guy can take this trip
        int capacity = littleGuy.carryCapacity + Mathf.FloorToInt(littleGuy.LevelUpCarryLevel * (littleGuy.LevelUpCarryAdd * littleGuy.carryCapacity));
        // A worker whose capacity works out to zero or less still takes one item.
        if (capacity <= 0) capacity = 1;

        // --- gather nearby items (grid) ---
        GetNearbyItems(guyPos, capacity);

        // --- choose a seed: the closest item to the guy ---
        int localCount = _nearbyItemsBuffer.Count;
        if (localCount == 0) return false;

        CarryItem seed = null;
        float best = float.MaxValue;
        for (int i = 0; i < localCount; i++) {
            var ci = _nearbyItemsBuffer[i];
            Vector3 p = ci.lastKnownPosition;
            float dx = guyPos.x - p.x, dy = guyPos.y - p.y, dz = guyPos.z - p.z;
            float sqr = dx * dx + dy * dy + dz * dz;
            if (sqr < best) { best = sqr; seed = ci; }
        }
        // Items are ranked by lastKnownPosition, not by their live position.
        if (seed == null) return false;

        Vector3 seedPos = seed.lastKnownPosition;

        // --- find N closest to the seed using a small "keep-smallest" buffer ---
        selectedItems.Clear();
        // The selection keeps the capacity smallest squared distances to the seed. Until the
        // buffer is full, every item is added and the largest distance so far is tracked. After
        // that, an item replaces the current worst only if it is closer, and the worst is found
        // again. The seed itself has distance 0, so it is always kept.
        int worstIndex = 0;
        float worstVal = 0f;
        int filled = 0;

        for (int i = 0; i < localCount; i++) {
            var ci = _nearbyItemsBuffer[i];
            Vector3 p = ci.lastKnownPosition;
            float dx = seedPos.x - p.x, dy = seedPos.y - p.y, dz = seedPos.z - p.z;
            float sqr = dx * dx + dy * dy + dz * dz;

            if (filled < capacity) {
                selectedItems.Add(new ItemCarryDistHolder { itemCarryRef = ci, dist = sqr });
                filled++;
                if (sqr > worstVal) { worstVal = sqr; worstIndex = filled - 1; }
            }
            else if (sqr < worstVal) {
                selectedItems[worstIndex] = new ItemCarryDistHolder { itemCarryRef = ci, dist = sqr };
                // recompute worst
                worstVal = 0f;
                // This loop reads indices up to capacity, and it only runs once the buffer holds
                // capacity entries.
                for (int k = 0; k < capacity; k++) {
                    var h = selectedItems[k];
                    if (h.dist > worstVal) { worstVal = h.dist; worstIndex = k; }
                }
            }
        }

        // filled equals the smaller of capacity and the number of nearby items found.
        int finalCount = filled;

        // --- push into Tasks' ObjectsToCarry queue in one pass, avoid LINQ/lambdas
        obs.Clear();
        itemCarrys.Clear();
        for (int i = 0; i < finalCount; i++) {
            CarryItem holder = selectedItems[i].itemCarryRef;
            obs.Add(holder.obToCarry);
            itemCarrys.Add(holder);
        }

        // --- send them off ---
        var chosenMarket = markets[bestIndex];

        // void SetTask(Vector2 targetPosition, TasksToAccomplish curTasking, float searchDist, GameObject harvestTarget, BuildingRef buildOb, Transform itemRequestSource, BuildingRef itemRequestTarget, List<CarryObject> obsToCarry, FarmTileData farmData)
        littleGuy.SetTask((Vector2Int)farmTilemap.WorldToCell(chosenMarket.transform.position), TasksToAccomplish.Carry, 0.62f, null, chosenMarket.GetComponent<BuildingRef>(), null, null, obs, null);

        int cCount = itemCarrys.Count;
        // The chosen items leave the carry lists only after the task is set, so no other worker
        // can pick them on a later check.
        for (int i = 0; i < cCount; i++) RemoveCarryItem(itemCarrys[i]);

        return true;
    }

    /// <summary>
    /// Sends the worker to deliver a requested item to the building that asked for it. The nearest
    /// storage building is passed as the place to fetch from.
    /// </summary>
    [Preserve]
    bool Supply(LittleGuy littleGuy, bool focused) {
        if (focused && !littleGuy.focus_Carry) return false;
        RequestedItem itemRequired = null;
        InventoryItem inventoryItemRef = null;
        int amountOwned = 0;

        try {
            // If the lookup throws, the error is only logged, and itemRequired stays null, so the
            // method returns false.
            itemRequired = GetRequestedItem(littleGuy.tTransform.position, out inventoryItemRef, out amountOwned);
        }
        catch {
            Debug.Log("Error with getting requested item");
        }

        if (itemRequired == null) return false;

        int amountOwnedLocal = amountOwned;
        try {
            if (itemRequired != null) {
                // An invalid request leads only to the first request whose building is gone being
                // removed, one per call. This returns false even when that entry was not the one
                // fetched.
                if (itemRequired.buildingWhoRequested == null || itemRequired.itemRef == null || itemRequired.amountRequested <= 0) {
                    int rCount = itemsRequested.Count;
                    for (int i = 0; i < rCount; i++) {
                        var requestRef = itemsRequested[i];
                        if (requestRef.buildingWhoRequested == null) {
                            itemsRequested.Remove(requestRef);
                            break;
                        }
                    }
                    return false;
                }

                float shortest = -1;
                int shortestIndex = 0;
                if (markets.Count <= 0) {
                    List<GameObject> buildings = allBuildings;
                    if (buildings.Count > 0) {
                        int count = buildings.Count;
                        for (int i = 0; i < count; i++) {
                            GameObject curBuilding = buildings[i];
                            if (curBuilding.TryGetComponent<BuildingRef>(out var building)) {
                                if (building == null) continue;
                                if (building.dataRef == storage) {
                                    var marketRef = curBuilding.gameObject;
                                    if (!marketRef.activeSelf) marketRef.SetActive(true);
                                    markets.Add(curBuilding.gameObject);
                                    break;
                                }
                            }
                        }
                    }
                }
                int marketCount = markets.Count;
                if (marketCount <= 0) {
                    //looks like we have no storageUnit
                    return false;
                }
                for (int i = 0; i < marketCount; i++) {
                    float nearCheckd = Vector2.Distance((Vector2)markets[i].transform.position, (Vector2)littleGuy.transform.position);
                    if (shortest == -1 || nearCheckd < shortest) {
                        shortest = nearCheckd;
                        shortestIndex = i;
                    }
                }

                Vector3 offsetPosAppliedWhereNessesary = Vector3.zero;
                BuildingRef buildingWhoRequested = itemRequired.buildingWhoRequested;
                // Only the first matching component in this chain is flagged. UsefulBarrel is
                // handled separately below.
                if (buildingWhoRequested.TryGetComponent<CookingPot>(out var cookingRefComp)) cookingRefComp.personOnTheWayToSupplyRequestedItem = true;
                else if (buildingWhoRequested.TryGetComponent<JuiceBarrel>(out var juiceMakerref)) juiceMakerref.personOnTheWayToSupplyRequestedItem = true;
                else if (buildingWhoRequested.TryGetComponent<Oven>(out var ovenRef)) ovenRef.personOnTheWayToSupplyRequestedItem = true;
                else if (buildingWhoRequested.TryGetComponent<FermentationRock>(out var fermentationRockRef)) fermentationRockRef.personOnTheWayToSupplyRequestedItem = true;
                else if (buildingWhoRequested.TryGetComponent<Windmill>(out var windmillRef)) {
                    windmillRef.personOnTheWayToSupplyRequestedItem = true;
                    // A windmill is approached at an offset of (1.25, 0.5) world units from its
                    // position.
                    offsetPosAppliedWhereNessesary = new Vector3(1.25f, 0.5f, 0);
                }

                //void SetTask(Vector2 targetPosition, TasksToAccomplish curTasking, float searchDist, GameObject harvestTarget, BuildingRef buildOb, Transform itemRequestSource, BuildingRef itemRequestTarget, List<CarryObject> obsToCarry, FarmTileData farmData)
                littleGuy.SetTask((Vector2Int)farmTilemap.WorldToCell(buildingWhoRequested.transform.position + offsetPosAppliedWhereNessesary), TasksToAccomplish.Supply, 0.62f, null, itemRequired.buildingWhoRequested, itemRequired.itemRef, markets[shortestIndex].GetComponent<BuildingRef>(), null, null);
                littleGuy.requestRef = itemRequired;

                int itemsneeded = itemRequired.amountRequested;
                // The trip amount is the smaller of what was asked for and what is in stock and
                // not yet promised. For example, requested 10, owned 7, carry limit 4: 4 are taken
                // and 6 stay requested. With a carry limit of 8, the 7 owned are taken and
                // carryLimit is set on the worker.
                int itemCountNeeded = itemsneeded <= amountOwnedLocal ? itemsneeded : amountOwnedLocal;//amount to go get
                int carryLimit = littleGuy.carryCapacity + Mathf.FloorToInt(littleGuy.LevelUpCarryLevel * (littleGuy.LevelUpCarryAdd * littleGuy.carryCapacity));

                bool itemAdded = carryLimit <= itemCountNeeded;

                if (!itemAdded) {
                    littleGuy.carryLimit = true;
                    littleGuy.carryRequested = itemCountNeeded;
                }
                int finalItemCount = itemAdded ? carryLimit : itemCountNeeded;
                // Moving the amount from requested to waiting keeps the total per request
                // constant. amountWaitingToBeRecieved lowers what CheckInventory reports as owned
                // for the next worker.
                itemRequired.amountRequested -= finalItemCount;
                itemRequired.currentItemsWaitingToBeRetrieved += finalItemCount;
                if (inventoryItemRef != null) {
                    inventoryItemRef.amountWaitingToBeRecieved += finalItemCount;
                }

                // UsefulBarrel also counts how many items are on the way across several workers.
                if (buildingWhoRequested.TryGetComponent<UsefulBarrel>(out var juiceBarrelRef)) {
                    juiceBarrelRef.personOnTheWayToSupplyRequestedItem = true;
                    juiceBarrelRef.itemsOnTheWay += finalItemCount;
                }

                // A request that is fully covered is removed, so no other worker is sent for it.
                if (itemRequired.amountRequested <= 0) {
                    itemsRequested.Remove(itemRequired);
                }
                return true;
            }
        }
        catch (Exception e) {
            Debug.LogError("Supply()  :  Error, " + e.Message);
        }
        return false;
    }

    /// <summary>
    /// Does the same as the Supply above, but for a given request. This version does not add to
    /// UsefulBarrel.itemsOnTheWay and never removes a request once it is fully covered.
    /// </summary>
    [Preserve]
    bool Supply(LittleGuy littleGuy, bool focused, RequestedItem itemRequired) {
        if (focused && !littleGuy.focus_Carry) return false;
        if (itemRequired == null) return false;
        CheckInventory(itemRequired.itemRef, out var inventoryItemRef, out var amountOwned);

        int amountOwnedLocal = amountOwned;
        try {
            if (itemRequired != null) {
                if (itemRequired.buildingWhoRequested == null || itemRequired.itemRef == null || itemRequired.amountRequested <= 0) {
                    int rCount = itemsRequested.Count;
                    for (int i = 0; i < rCount; i++) {
                        var requestRef = itemsRequested[i];
                        if (requestRef.buildingWhoRequested == null) {
                            itemsRequested.Remove(requestRef);
                            break;
                        }
                    }
                    return false;
                }

                float shortest = -1;
                int shortestIndex = 0;
                if (markets.Count <= 0) {
                    List<GameObject> buildings = allBuildings;
                    if (buildings.Count > 0) {
                        int count = buildings.Count;
                        for (int i = 0; i < count; i++) {
                            GameObject curBuilding = buildings[i];
                            if (curBuilding.TryGetComponent<BuildingRef>(out var building)) {
                                if (building == null) continue;
                                if (building.dataRef == storage) {
                                    var marketRef = curBuilding.gameObject;
                                    if (!marketRef.activeSelf) marketRef.SetActive(true);
                                    markets.Add(curBuilding.gameObject);
                                    break;
                                }
                            }
                        }
                    }
                }
                int marketCount = markets.Count;
                if (marketCount <= 0) {
                    //looks like we have no storageUnit
                    return false;
                }
                for (int i = 0; i < marketCount; i++) {
                    float nearCheckd = Vector2.Distance((Vector2)markets[i].transform.position, (Vector2)littleGuy.transform.position);
                    if (shortest == -1 || nearCheckd < shortest) {
                        shortest = nearCheckd;
                        shortestIndex = i;
                    }
                }

                Vector3 offsetPosAppliedWhereNessesary = Vector3.zero;
                BuildingRef buildingWhoRequested = itemRequired.buildingWhoRequested;
                if (buildingWhoRequested.TryGetComponent<CookingPot>(out var cookingRefComp)) cookingRefComp.personOnTheWayToSupplyRequestedItem = true;
                else if (buildingWhoRequested.TryGetComponent<JuiceBarrel>(out var juiceMakerref)) juiceMakerref.personOnTheWayToSupplyRequestedItem = true;
                else if (buildingWhoRequested.TryGetComponent<Oven>(out var ovenRef)) ovenRef.personOnTheWayToSupplyRequestedItem = true;
                else if (buildingWhoRequested.TryGetComponent<UsefulBarrel>(out var juiceBarrelRef)) juiceBarrelRef.personOnTheWayToSupplyRequestedItem = true;
                else if (buildingWhoRequested.TryGetComponent<FermentationRock>(out var fermentationRockRef)) fermentationRockRef.personOnTheWayToSupplyRequestedItem = true;
                else if (buildingWhoRequested.TryGetComponent<Windmill>(out var windmillRef)) {
                    windmillRef.personOnTheWayToSupplyRequestedItem = true;
                    offsetPosAppliedWhereNessesary = new Vector3(1.25f, 0.5f, 0);
                }

                //void SetTask(Vector2 targetPosition, TasksToAccomplish curTasking, float searchDist, GameObject harvestTarget, BuildingRef buildOb, Transform itemRequestSource, BuildingRef itemRequestTarget, List<CarryObject> obsToCarry, FarmTileData farmData)
                littleGuy.SetTask((Vector2Int)farmTilemap.WorldToCell(buildingWhoRequested.transform.position + offsetPosAppliedWhereNessesary), TasksToAccomplish.Supply, 0.62f, null, itemRequired.buildingWhoRequested, itemRequired.itemRef, markets[shortestIndex].GetComponent<BuildingRef>(), null, null);
                littleGuy.requestRef = itemRequired;

                int itemsneeded = itemRequired.amountRequested;
                int itemCountNeeded = itemsneeded <= amountOwnedLocal ? itemsneeded : amountOwnedLocal;//amount to go get
                int carryLimit = littleGuy.carryCapacity + Mathf.FloorToInt(littleGuy.LevelUpCarryLevel * (littleGuy.LevelUpCarryAdd * littleGuy.carryCapacity));

                bool itemAdded = carryLimit <= itemCountNeeded;

                if (!itemAdded) {
                    littleGuy.carryLimit = true;
                    littleGuy.carryRequested = itemCountNeeded;
                }
                int finalItemCount = itemAdded ? carryLimit : itemCountNeeded;
                itemRequired.amountRequested -= finalItemCount;
                itemRequired.currentItemsWaitingToBeRetrieved += finalItemCount;
                if (inventoryItemRef != null) {
                    inventoryItemRef.amountWaitingToBeRecieved += finalItemCount;
                }
                return true;
            }
        }
        catch (Exception e) {
            Debug.LogError("Supply()  :  Error, " + e.Message);
        }
        return false;
    }

    [Preserve]
    bool Harvest(LittleGuy littleGuy, bool focused) {
        if (focused && !littleGuy.focus_Harvest) return false;
        FarmTileData tileData = GetHarvestObject(littleGuy);
        if (tileData != null) {
            littleGuy.SetTask(tileData.tilePos, TasksToAccomplish.Harvest, 1.5f);
            return true;
        }
        return false;
    }

    [Preserve]
    bool Harvest(LittleGuy littleGuy, bool focused, FarmTileData data) {
        if (focused) {
            if (!littleGuy.focus_Harvest) return false;
        }
        if (data != null) {
            littleGuy.SetTask(data.tilePos, TasksToAccomplish.Harvest, 1.5f);
            return true;
        }
        return false;
    }

    [Preserve]
    bool Pluck(LittleGuy littleGuy, bool focused) {
        if (focused && !littleGuy.focus_Harvest) return false;
        FarmTileData tileData = GetPluckObject(littleGuy);
        if (tileData != null) {
            littleGuy.SetTask(tileData.tilePos, TasksToAccomplish.Harvest, 1.5f);
            return true;
        }
        return false;
    }

    [Preserve]
    bool Pluck(LittleGuy littleGuy, bool focused, FarmTileData data) {
        if (focused && !littleGuy.focus_Harvest) return false;
        if (data != null) {
            littleGuy.SetTask(data.tilePos, TasksToAccomplish.Harvest, 1.5f);
            return true;
        }
        return false;
    }

    //fishing
    [Preserve]
    bool Fish(LittleGuy littleGuy, float fishingChance, bool focused) {
        if (!littleGuy.enable_Fishing) return false;
        // Random.value is in [0, 1]. A chance of 1 or more always passes, and 0 almost never does.
        // focused is not checked here; only enable_Fishing gates the task.
        if (Random.value > fishingChance) return false;
        FarmTileData tileData = GetFishObject(littleGuy);
        if (tileData != null) {
            littleGuy.SetTask(tileData.tilePos, TasksToAccomplish.Fishing, 1.5f, null, null, null, null, null, tileData);
            return true;
        }
        return false;
    }

    [Preserve]
    bool Interact(LittleGuy littleGuy, bool focused) {
        GameObject moveObject = GetInteractObject(littleGuy);
        if (moveObject != null) {
            Vector3 objectPosition = moveObject.transform.position;
            // Flooring world x and y gives the target cell when tiles are one unit wide.
            Vector2Int dest = new Vector2Int(Mathf.FloorToInt(objectPosition.x), Mathf.FloorToInt(objectPosition.y));
            littleGuy.SetTask(dest, TasksToAccomplish.Interact, 1.5f, moveObject);
            return true;
        }
        return false;
    }

    //interaction
    [Preserve]
    bool Interact(LittleGuy littleGuy, bool focused, GameObject harvestOb) {
        GameObject moveObject = harvestOb;
        if (moveObject != null) {
            Vector3 objectPosition = moveObject.transform.position;
            Vector2Int dest = new Vector2Int(Mathf.FloorToInt(objectPosition.x), Mathf.FloorToInt(objectPosition.y));
            littleGuy.SetTask(dest, TasksToAccomplish.Interact, 1.5f, moveObject);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Marked harvests ignore focus flags, so any worker will take them.
    /// </summary>
    [Preserve]
    bool HarvestMark(LittleGuy littleGuy, bool focused) {
        FarmTileData tileData = GetMarkedObject(littleGuy);
        if (tileData != null) {
            littleGuy.SetTask(tileData.tilePos, TasksToAccomplish.Harvest, 1.5f);
            return true;
        }
        return false;
    }

    [Preserve]
    bool HarvestMark(LittleGuy littleGuy, bool focused, FarmTileData data) {
        if (data != null) {
            littleGuy.SetTask(data.tilePos, TasksToAccomplish.Harvest, 1.5f);
            return true;
        }
        return false;
    }

    [Preserve]
    bool Plant(LittleGuy littleGuy, bool focused) {
        if (focused) {
            if (!littleGuy.focus_Plant) return false;
        }
        FarmTileData tileData = GetSeedObject(littleGuy);
        if (tileData != null) {
            // The target tile must have an objectRef, which is dereferenced without a check.
            littleGuy.SetTask(tileData.tilePos, TasksToAccomplish.Plant, 0.2f, tileData.objectRef.gameObject);
            return true;
        }
        return false;
    }

    [Preserve]
    bool Plant(LittleGuy littleGuy, bool focused, FarmTileData data) {
        if (focused) {
            if (!littleGuy.focus_Plant) return false;
        }
        if (data != null) {
            littleGuy.SetTask(data.tilePos, TasksToAccomplish.Plant, 0.2f, data.objectRef.gameObject);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Weeding ignores focus flags. The tile's weedObjectRef must not be null.
    /// </summary>
    [Preserve]
    bool Weed(LittleGuy littleGuy, bool focused) {
        FarmTileData tileData = GetWeedObject(littleGuy);
        if (tileData != null) {
            littleGuy.SetTask(tileData.tilePos, TasksToAccomplish.Weed, 1f, tileData.weedObjectRef.gameObject);
            return true;
        }
        return false;
    }

    [Preserve]
    bool Weed(LittleGuy littleGuy, bool focused, FarmTileData data) {
        if (data != null) {
            littleGuy.SetTask(data.tilePos, TasksToAccomplish.Weed, 1f, data.weedObjectRef.gameObject);
            return true;
        }
        return false;
    }

    #endregion

    #region itemAnything

    /// <summary>
    /// Returns false and reports 0 owned when the item has no inventory slot. Owned is the stack
    /// minus what is already promised to pending deliveries, and it can be lower than the stack
    /// size.
    /// </summary>
    bool CheckInventory(Item itemToCheckFor, out InventoryItem itemSlotRef, out int amountOwned) {
        amountOwned = 0;
        itemSlotRef = inventorySlotFinder.TryGetValue(itemToCheckFor, out var finderRef) && finderRef != null ? finderRef.inventorySlotRef : null; //amountOwned is what is in the stack minus what is already waiting to be received
        if (itemSlotRef != null) {
            amountOwned = itemSlotRef.amountInStack - itemSlotRef.amountWaitingToBeRecieved;
            return true;
        }
        return false;
    }

    #endregion

    #region Exterior Finders

    /// <summary>
    /// Picks the nearest untargeted waterable tile by plain distance and marks it targeted. The
    /// flag stays set after this call, so a tile is handed out only once until something clears it.
    /// </summary>
    FarmTileData GetWaterTile(LittleGuy littleGuy) {
        Transform tForm = littleGuy.tTransform;
        Vector3 littleGuyPos = tForm.position;

        FarmTileData bestWaterTile = null;
        int wCount = brain_WaterableTiles.Count;

        float bestD = float.PositiveInfinity;
        int bestIndex = -1;

        for (int i = 0; i < wCount; i++) {
            var td = brain_WaterableTiles[i];
            if (td.currentlyTargeted) continue;
            float dSqr = Vector2.Distance(littleGuyPos, (Vector2)td.tilePos);
            if (dSqr < bestD) { bestD = dSqr; bestIndex = i; }
        }

        if (bestIndex != -1) {
            bestWaterTile = brain_WaterableTiles[bestIndex];
            bestWaterTile.currentlyTargeted = true;
        }

        return bestWaterTile;
    }

    /// <summary>
    /// this is used for water door patting use case.
    /// </summary>
    /// <param name="close"></param>
    /// <param name="pos"></param>
    /// <returns></returns>
    public FarmTileData GetRandomUnwateredTile(bool close, Vector2 pos) {
        // When close is set, candidates are untargeted tiles within 2 units of pos. If none are
        // found, it falls back to the first untargeted tile in list order, which may be far away.
        // The returned tile is marked targeted.
        float closeDist = 2f;
        // Gather all unwatered, untargeted tiles within 2f
        List<int> eligibleIndices = new();
        FarmTileData waterTileData = null;
        int wCount = brain_WaterableTiles.Count;

        for (int i = 0; i < wCount; i++) {
            var td = brain_WaterableTiles[i];
            if (td.currentlyTargeted) continue;
            if (close) {
                if (Vector2.Distance(pos, td.tilePos) < closeDist) {
                    int indx = i;
                    eligibleIndices.Add(indx);
                }
            }
            else {
                int indx = i;
                eligibleIndices.Add(indx);
            }
        }

        if (eligibleIndices.Count > 0) {
            // Pick one at random
            int chosenIndex = eligibleIndices[Random.Range(0, eligibleIndices.Count)];
            waterTileData = brain_WaterableTiles[chosenIndex];
            brain_WaterableTiles[chosenIndex].currentlyTargeted = true;
        }
        else {
            // Fallback: find ANY untargeted tile
            for (int i = 0; i < wCount; i++) {
                var td = brain_WaterableTiles[i];
                if (!td.currentlyTargeted) {
                    waterTileData = td;
                    td.currentlyTargeted = true;
                    break;
                }
            }
        }

        return waterTileData;
    }

    //used by the water door use case !!
#if false
    float lastTimeTilesWereChecked;
#endif

    public List<FarmTileData> GetAnyUnwateredTile(int tilesToReturn) {
        float time = Time.time;
        // The dirt scan runs at most once every 5 seconds. In between, calls draw from the same
        // list, and drawn positions are removed from it, so within one window no tile position is
        // returned twice.
        if (time - lastTimeTilesWereChecked >= 5) { // only once per 5 second
            lastTimeTilesWereChecked = time;
            waterList.Clear();
            for (int i = 0, n = brain_DirtTiles.Count; i < n; i++) { var td = brain_DirtTiles[i]; if (!td.isWatered) { var tp = td.tilePos; waterList.Add(new Vector2Int(tp.x, tp.y)); } }
        }
        List<FarmTileData> fData = new();

        // The result always has exactly tilesToReturn entries. It is padded with null once the
        // cached list runs out, so callers must check each entry.
        while (fData.Count < tilesToReturn) {
            int remaining = waterList.Count;
            if (remaining > 0) {
                Vector2Int pos = waterList[Random.Range(0, remaining)];
                FarmTileData spot = GetFarmTileAt(pos.x, pos.y);
                fData.Add(spot);
                waterList.Remove(pos);
            }
            else {
                fData.Add(null);
            }
        }
        return fData;
    }

    /// <summary>
    /// Picks the nearest untargeted plantable tile and marks it targeted, the same way as
    /// GetWaterTile.
    /// </summary>
    FarmTileData GetSeedObject(LittleGuy littleGuy) {
        FarmTileData seedData = null;
        Transform tForm = littleGuy.tTransform;
        Vector3 littleGuyPos = tForm.position;

        int pCount = brain_PlantableTiles.Count;
        int bestIndex = -1;
        float bestD = float.PositiveInfinity;

        for (int i = 0; i < pCount; i++) {
            var td = brain_PlantableTiles[i];
            if (td.currentlyTargeted) continue;
            float dSqr = Vector2.Distance(littleGuyPos, (Vector2)td.tilePos);
            if (dSqr < bestD) { bestD = dSqr; bestIndex = i; }
        }

        if (bestIndex != -1) {
            seedData = brain_PlantableTiles[bestIndex];
            seedData.currentlyTargeted = true;
        }

        return seedData;
    }

    /// <summary>
    /// Picks the nearest untargeted harvestable tile and marks it targeted.
    /// </summary>
    FarmTileData GetHarvestObject(LittleGuy littleGuy) {
        FarmTileData harvestData = null;
        Transform tForm = littleGuy.tTransform;
        Vector3 littleGuyPos = tForm.position;

        float bestD = Mathf.Infinity;
        int hCount = brain_HarvestableTiles.Count;
        int bestIndex = -1;
        for (int i = 0; i < hCount; i++) {
            FarmTileData indx = brain_HarvestableTiles[i];
            if (indx.currentlyTargeted) continue;
            float dSqr = Vector2.Distance(littleGuyPos, indx.tilePos);
            if (dSqr < bestD) {
                bestIndex = i;
                bestD = dSqr;
            }
        }
        if (bestIndex != -1) {
            harvestData = brain_HarvestableTiles[bestIndex];
            harvestData.currentlyTargeted = true;
        }
        return harvestData;
    }

    /// <summary>
    /// Picks the nearest untargeted pluckable tile and marks it targeted.
    /// </summary>
    FarmTileData GetPluckObject(LittleGuy littleGuy) {
        FarmTileData pluckData = null;
        Transform tForm = littleGuy.tTransform;
        Vector3 littleGuyPos = tForm.position;

        int pCount = brain_PluckableTiles.Count;
        int bestIndex = -1;
        float bestD = float.PositiveInfinity;

        for (int i = 0; i < pCount; i++) {
            var td = brain_PluckableTiles[i];
            if (td.currentlyTargeted) continue;
            float dSqr = Vector2.Distance(littleGuyPos, (Vector2)td.tilePos);
            if (dSqr < bestD) { bestD = dSqr; bestIndex = i; }
        }

        if (bestIndex != -1) {
            pluckData = brain_PluckableTiles[bestIndex];
            pluckData.currentlyTargeted = true;
        }

        return pluckData;
    }

    #endregion

}
