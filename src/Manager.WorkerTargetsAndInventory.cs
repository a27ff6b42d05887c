/*
 * Picks work targets for workers and updates farm tiles, item requests, inventory stacks and menu
 * panels for the game's central Manager. Each target finder scans one of the brain lists, picks a
 * nearby entry that no one has claimed and sets currentlyTargeted on it so later calls skip it;
 * the tile actions (watering, planting, harvesting, weeding) clear that flag again when the work
 * is done. Buildings post item requests into itemsRequested, and GetRequestedItem matches them
 * against the inventory. Inventory changes find an item's stack through inventorySlotFinder, which
 * maps each Item to a tracker holding the InventoryItem from the inventory list, and most of them
 * end with InventoryEmptyCheck. The panel helpers show or hide a menu by setting its CanvasGroup,
 * renderer culling, Canvas and active state together.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Manager : MonoBehaviour
{
    /// <summary>
    /// Works in two passes: it first keeps up to 8 of the nearest untargeted fishable tiles, then
    /// scores only those by closeness to the worker minus a penalty for being near tiles that are
    /// already targeted. It returns null when the list is empty or every tile is already targeted.
    /// </summary>
    private FarmTileData GetFishObject(LittleGuy littleGuy)
    {
        Vector3 pos = littleGuy.tTransform.position;
        int count = brain_FishableTiles.Count;

        // candidates and activeFishers are fields that are created on the first call and reused
        // after that, so they are cleared at the start of each call to drop the previous call's
        // entries.
        if (candidates == null)
        {
            // 8 = reasonable cap for “FindClosest N” algorithm
            candidates = new List<(FarmTileData tile, float distSqr)>(8);
        }

        // The capacity is taken from the tile count at creation only; the list still grows if
        // there are more tiles on later calls.
        if (activeFishers == null)
            activeFishers = new List<Vector2>(count);   // upper bound

        candidates.Clear();
        activeFishers.Clear();

        for (int i = 0; i < count; i++)
        {
            FarmTileData t = brain_FishableTiles[i];

            // quick rejects
            if (t.currentlyTargeted)
            {
                // Targeted tiles are never candidates, but their positions are kept as busy spots
                // that push the scores of nearby candidates down.
                activeFishers.Add(t.tilePos);
                continue;
            }

            // squared distance (no sqrt yet)
            float dx = pos.x - t.tilePos.x;
            float dy = pos.y - t.tilePos.y;
            // The squared distance ranks tiles in the same order as the true distance, so the
            // square root is only taken later for the few candidates that remain. Only x and y are
            // compared.
            float distSqr = dx * dx + dy * dy;

            // 2. ── "find up to 8 nearest" without full sort ──
            if (candidates.Count < 8)
            {
                // The first eight untargeted tiles fill the buffer no matter how far away they
                // are; later tiles must beat the worst of them to get in.
                candidates.Add((t, distSqr));
            }
            else
            {
                // find current worst (largest distance) candidate
                int worstIdx = 0;
                // This is a linear scan for the farthest kept candidate. A new tile replaces it
                // only if it is strictly closer, so on equal distance the earlier tile stays.
                // Example: with the worst kept at 16, a tile at 9 replaces it and a tile at 16
                // does not.
                float worstVal = candidates[0].distSqr;
                for (int k = 1; k < 8; k++)
                {
                    float d = candidates[k].distSqr;
                    if (d > worstVal) { worstVal = d; worstIdx = k; }
                }
                if (distSqr < worstVal)
                    candidates[worstIdx] = (t, distSqr);   // replace worst
            }
        }

        // early out if no candidates
        if (candidates.Count == 0)
            return null;

        int candCount = candidates.Count;
        int busyCount = activeFishers.Count;

        // 3. ── score the candidates ──
        float sepRadiusSqr = 25f;

        // sepRadiusSqr of 25 is a radius of 5 squared, which matches the divisor 5 in the fall-off
        // below, so the penalty reaches exactly 0 at the edge of the zone.
        FarmTileData bestTile = null;
        // Starting from float.MinValue means the first candidate always wins the first comparison,
        // even when its score is negative after the penalty.
        float bestScore = float.MinValue;

        for (int n = 0; n < candCount; n++)
        {
            (FarmTileData tile, float distSqr) = candidates[n];

            // base score: proximity to player (higher = better)
            float distToPlayer = Mathf.Sqrt(distSqr);
            // Score example: a distance of 2 gives 10000 / 2.3 ≈ 4348, and a distance of 0 gives
            // 10000 / 0.3 ≈ 33333. The +0.3 keeps the divisor above zero when the worker stands on
            // the tile, and the * 1 leaves the value unchanged.
            float score = 10000 / (distToPlayer + 0.3f) * 1;

            // repulsion penalty from busy fishers
            float repulsion = 0f;
            for (int m = 0; m < busyCount; m++)
            {
                Vector2 busyPos = activeFishers[m];
                float dx = tile.tilePos.x - busyPos.x;
                float dy = tile.tilePos.y - busyPos.y;
                float d2 = dx * dx + dy * dy;

                if (d2 < sepRadiusSqr)      // within exclusion zone
                {
                    float d = Mathf.Sqrt(d2);
                    // Example: a busy tile 2.5 away gives x = 0.5 and adds 0.25, which is 20
                    // points once weighted by 80; a busy tile on the same spot adds 1, which is 80
                    // points. At distances of 10 and 11 the base scores are about 997 and 906, so
                    // this penalty can swap the order of similarly distant tiles.
                    float x = 1f - d / 5f;          // 0 at edge → 1 on top
                    repulsion += x * x;                         // quadratic fall-off (cheap & gradual)
                }
            }

            // weight repulsion
            score -= repulsion * 80f;

            // tiny jitter keeps workers from stacking in perfect ties
            score += UnityEngine.Random.Range(-0.7f, 0.7f);

            // keep the best
            if (score > bestScore)
            {
                // The comparison is strictly greater, so an exact tie keeps the earlier candidate;
                // the random jitter makes such ties rare.
                bestScore = score;
                bestTile = tile;
            }
        }

        // 6. ── claim & return ──
        if (bestTile != null)
            bestTile.currentlyTargeted = true;

        // Once the flag is set, later calls treat this tile as busy, so it cannot be picked again
        // until the flag is cleared elsewhere.
        return bestTile;
    }


    /// <summary>
    /// Returns the nearest harvestable object that still exists, is available and is not targeted,
    /// marks it as targeted, and returns null when none qualifies.
    /// </summary>
    private GameObject GetInteractObject(LittleGuy littleGuy)
    {
        GameObject toReturn = null; //avoid new
        Vector3 pos = littleGuy.tTransform.position;
        int count = brain_HarvestableObjects.Count;

        float bestDistance = Mathf.Infinity;
        int bestIndex = -1;

        for (int i = 0; i < count; i++)
        {
            HarvestableObject ho = brain_HarvestableObjects[i];
            GameObject ob = ho.objectRef;

            // Comparing a Unity object with == null is also true for destroyed objects, so entries
            // whose object has been destroyed are skipped as well.
            if (ob == null || ho.currentlyTargeted || !ho.availableForHarvest)
                continue;

            // The Vector3 positions convert to Vector2, so the z difference is ignored.
            float dist = Vector2.Distance(pos, ob.transform.position);
            if (dist < bestDistance)
            {
                bestIndex = i;
                bestDistance = dist;
            }
        }

        // bestIndex stays -1 only when nothing passed the filters. Because the comparison is
        // strict, a tie goes to the lower index.
        if (bestIndex != -1)
        {
            HarvestableObject bestHarvestable = brain_HarvestableObjects[bestIndex];
            bestHarvestable.currentlyTargeted = true;
            toReturn = bestHarvestable.objectRef;
        }

        return toReturn;
    }

    /// <summary>
    /// Uses the same nearest-untargeted pick as the weed finder below, run over brain_MarkedTiles;
    /// the chosen tile is claimed before it is returned.
    /// </summary>
    private FarmTileData GetMarkedObject(LittleGuy littleGuy)
    {
        FarmTileData toReturn = null;
        Vector3 pos = littleGuy.tTransform.position;
        int count = brain_MarkedTiles.Count;

        int bestIndex = -1;
        float bestDistance = Mathf.Infinity;

        for (int i = 0; i < count; i++)
        {
            FarmTileData fTile = brain_MarkedTiles[i];
            if (!fTile.currentlyTargeted)
            {
                // The worker's position is compared with the tile's stored position in 2D.
                float dist = Vector2.Distance(pos, fTile.tilePos);
                if (dist < bestDistance)
                {
                    bestIndex = i;
                    bestDistance = dist;
                }
            }
        }

        if (bestIndex != -1)
        {
            toReturn = brain_MarkedTiles[bestIndex];
            toReturn.currentlyTargeted = true;
        }

        return toReturn;
    }

    /// <summary>
    /// Picks the nearest unclaimed weedable tile, claims it, and returns null when every tile is
    /// taken or the list is empty.
    /// </summary>
    private FarmTileData GetWeedObject(LittleGuy littleGuy)
    {
        FarmTileData toReturn = null;
        Vector3 pos = littleGuy.tTransform.position;
        int count = brain_WeedableTiles.Count;

        int bestIndex = -1;
        float bestDistance = Mathf.Infinity;

        for (int i = 0; i < count; i++)
        {
            FarmTileData fTile = brain_WeedableTiles[i];
            if (!fTile.currentlyTargeted)
            {
                float dist = Vector2.Distance(pos, fTile.tilePos);
                if (dist < bestDistance)
                {
                    bestIndex = i;
                    bestDistance = dist;
                }
            }
        }

        if (bestIndex != -1)
        {
            toReturn = brain_WeedableTiles[bestIndex];
            toReturn.currentlyTargeted = true;
        }

        return toReturn;
    }

    /// <summary>
    /// First drops requests whose building is gone, then among requests with a positive amount
    /// picks the one closest to pos whose item the inventory holds at least one of. The out values
    /// are reset at entry so they are defined whenever null is returned normally.
    /// </summary>
    public RequestedItem GetRequestedItem(Vector3 pos, out InventoryItem slotRef, out int amountOwned)
    {
        amountOwned = 0;
        slotRef = null;
        try
        {
            bool foundBuildingSawNull = true;
            // Each removal ends the pass with break because Remove shifts later indices, and the
            // loop repeats until a whole pass finds no dead building. Example: dead entries at 1
            // and 3 take three passes, where the second pass finds the old index 3 at index 2.
            while (foundBuildingSawNull)
            {
                foundBuildingSawNull = false;
                int lenBefore = itemsRequested.Count;
                for (int i = 0; i < lenBefore; i++)
                {
                    RequestedItem request = itemsRequested[i];
                    // For Unity objects, == null also matches a destroyed building.
                    if (request.buildingWhoRequested == null)
                    {
                        itemsRequested.Remove(request);
                        foundBuildingSawNull = true;
                        break;
                    }
                }
            }

            if (itemsRequested != null)
            {
                int count = itemsRequested.Count;
                if (count > 0)
                {
                    int requestFoundIndex = 0;
                    bool foundItemLol = false;
                    float closestDistance = Mathf.Infinity;
                    for (int i = 0; i < count; i++)
                    {
                        RequestedItem requestedItem = itemsRequested[i];
                        if (requestedItem != null)
                        {
                            float distIs = Vector2.Distance(requestedItem.buildingWhoRequested.transform.position, pos);
                            // The distance test runs before CheckInventory, so the inventory is
                            // only looked up for requests closer than the best match so far.
                            if (distIs < closestDistance && requestedItem.amountRequested > 0)
                            {
                                // Whenever a closer request qualifies, the out values are
                                // overwritten, so they always describe the request that is
                                // returned.
                                bool hasItem = CheckInventory(requestedItem.itemRef, out InventoryItem foundSlot, out int owned);
                                int ownedCheck = owned;
                                if (hasItem && ownedCheck > 0)
                                {
                                    foundItemLol = true;
                                    slotRef = foundSlot;
                                    amountOwned = owned;
                                    requestFoundIndex = i;
                                    closestDistance = distIs;
                                }
                            }
                        }
                    }
                    // foundItemLol guards the index, whose default of 0 is only meaningful when a
                    // match was found.
                    return foundItemLol ? itemsRequested[requestFoundIndex] : null;
                }
            }

            return null;
        }
        catch (System.Exception e)
        {
            Debug.LogError("GetRequestedItem()  :  Error, " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// If the building's first request (Find returns only the first) is for the same item, the
    /// amount is added to it and request stays null. Otherwise a new request is appended and
    /// returned through request. Example: with an existing wood request of 2, asking for 1 wood
    /// makes it 3; asking for stone adds a separate stone entry.
    /// </summary>
    public void RequestItemAtBuilding(Item itemRequested, BuildingRef buildingWhoRequested, out RequestedItem request, int amountRequested = 1)
    {
        request = null;

        // When the list is empty, the request is appended directly without looking for an earlier
        // entry from the same building.
        if (itemsRequested.Count > 0)
        {
            RequestedItem newRequest;
            RequestedItem hasBuildingAlready = itemsRequested.Find(x => x.buildingWhoRequested == buildingWhoRequested);
            if (hasBuildingAlready != null)
            {
                if (hasBuildingAlready.itemRef == itemRequested)
                {
                    hasBuildingAlready.amountRequested += amountRequested;
                    return;
                }
                else
                {
                    newRequest = new RequestedItem
                    {
                        amountRequested = amountRequested,
                        itemRef = itemRequested,
                        buildingWhoRequested = buildingWhoRequested
                    };
                    itemsRequested.Add(newRequest);
                    request = newRequest;
                    return;
                }
            }
            else
            {
                newRequest = new RequestedItem
                {
                    amountRequested = amountRequested,
                    itemRef = itemRequested,
                    buildingWhoRequested = buildingWhoRequested
                };
                itemsRequested.Add(newRequest);
                request = newRequest;
            }
        }
        else
        {
            RequestedItem newRequest = new()
            {
                amountRequested = amountRequested,
                itemRef = itemRequested,
                buildingWhoRequested = buildingWhoRequested
            };
            itemsRequested.Add(newRequest);
            request = newRequest;
        }
    }

    /// <summary>
    /// Waters a tile only if it is dirt, is not a water tile and its tilemap cell is not
    /// farm_Empty. It sets the watered flag and evaporation time, adds one to waterAmount, repaints
    /// the cell and returns true. Rain leaves currentlyTargeted alone so any worker's claim on the
    /// tile stays in place.
    /// </summary>
    public bool WaterTile(Vector2Int tilePos, bool setByRain = false)
    {
        FarmTileData foundData = GetFarmTileAt(tilePos.x, tilePos.y);
        if (foundData != null && !foundData.isWaterTile && foundData.isDirt)
        {
            // The cast fills z with 0, which is the tilemap cell layer used for both reading and
            // writing the cell.
            Vector3Int pos = (Vector3Int)tilePos;

            if (farmTilemap.GetTile(pos) == farm_Empty)
                return false;

            foundData.isWatered = true;
            foundData.waterEvaporationTime = SetEvaporationTime();

            foundData.waterAmount++;
            if (!setByRain)
                foundData.currentlyTargeted = false;

            farmTilemap.SetTile(pos, farm_Watered);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Same rules as the position overload, for callers that already hold the tile; the cell
    /// position comes from tile.tilePos.
    /// </summary>
    public bool WaterTile(FarmTileData tile, bool setByRain = false)
    {
        if (tile != null && !tile.isWaterTile && tile.isDirt)
        {
            Vector3Int pos = (Vector3Int)tile.tilePos;

            if (farmTilemap.GetTile(pos) == farm_Empty)
                return false;

            tile.isWatered = true;
            tile.waterEvaporationTime = SetEvaporationTime();

            tile.waterAmount++;
            if (!setByRain)
                tile.currentlyTargeted = false;

            farmTilemap.SetTile(pos, farm_Watered);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The passed tile is used only when valuesSet is true; otherwise the tile is looked up from
    /// the position.
    /// </summary>
    public bool PlantSeed(Vector2Int tilePos, FarmTileData tile = null, bool fromSave = false)
    {
        if (tile == null || !tile.valuesSet)
            tile = GetFarmTileAt(tilePos.x, tilePos.y);

        if (tile != null)
        {
            // The claim is released before any failure check, so every outcome after a successful
            // lookup frees the tile for other workers.
            tile.currentlyTargeted = false;

            PlantData cropData = tile.cropData;
            if (cropData == null)
                return false;

            tile.isPlanted = true;

            if (tile.objectRef == null)
                return false;


            SpriteRenderer sR = tile.objectRef;
            GameObject gO = tile.gameObRef;

            // Resetting the color to white and moving the renderer to the default sorting layer
            // shows the plant normally from this point on.
            sR.color = Color.white;
            sR.sortingLayerID = sortingLayerIdDefault;

            // Loading from a save skips the sound and dust, so restoring a farm makes no effects.
            if (!fromSave)
            {
                if (audioManagerSet)
                {
                    AudioClip[] clips = audioManager.tis;
                    // The int overload of Random.Range excludes its upper bound, so the index
                    // stays below clips.Length.
                    audioManager.PlayAudio_SoundEffect(clips[Random.Range(0, clips.Length)], 0.8f, "plant_fulfill",
                        gO, null, false, false, 2f);
                }
                if (particle_HarvestDust != null)
                {
                    // Adding 0.5 on each axis centres the dust on the tile cell.
                    EmitParticles(particle_HarvestDust, 5, tile.tilePos + new Vector2(0.5f, 0.5f));
                }
            }

            return true;
        }
        return false;
    }


    /// <summary>
    /// Handles both marked tiles, which are cut down or cleared, and normal harvests. It then
    /// resets water and either keeps the plant for more produce, regrows it, or removes it
    /// completely. It returns false for a missing tile or crop, or for an unready unmarked tile
    /// that was not bought; in that last case the claim is released.
    /// </summary>
    public bool HarvestPlant(Vector2Int tilePos, LittleGuy guy = null, FarmTileData tile = null, bool wasPurchasedTile = false)
    {
        try
        {
            if (tile == null)
                tile = GetFarmTileAt(tilePos.x, tilePos.y);

            if (tile != null)
            {
                PlantData crop = tile.cropData;

                if (crop == null)
                    return false;

                bool isProducer = crop.producer;
                bool isHarvestable = tile.isHarvestable;
                bool isMarked = tile.isMarkedForHarvest;

                if (isMarked)
                {
                    // "Ready" depends on the kind of crop: non-producers need isHarvestable and
                    // producers need isProducable.
                    if ((isHarvestable && !isProducer) ||
                        (tile.isProducable && isProducer))
                    {
                        Harvest(tile);
                    }
                    else if (tile.treeShadow != null)
                    {
                        Harvest(tile);
                    }
                    else
                    {
                        //tree fell down & broke
                        RemoveTreeTapFromTree(tile);

                        // Example: growthAmount 200 divided by about 100 rounds to 2, and 300 / 95
                        // ≈ 3.16 rounds to 3 but is capped at 2. With max = 1 + dropCount, 1 to 3
                        // organics items spawn.
                        int dropCount = Mathf.RoundToInt(tile.growthAmount / Random.Range(90f, 120f));

                        if (dropCount > 2)
                            dropCount = 2;

                        int max = 1 + dropCount;
                        for (int u = 0; u < max; u++)
                        {
                            Vector2 force = new Vector2(Random.Range(0.15f, 0.85f), Random.Range(0.15f, 0.85f));
                            SpawnItemWithBounce(0f, tile.tilePos + new Vector2(0.5f, 0.7f), Random.Range(0.15f, 0.25f), organicsItem);
                        }

                        if (crop.output_Secondary != null)
                        {
                            // The int Random.Range excludes its max, so the +1 lets
                            // yield_Secondary_Max itself be rolled; a range of 1 to 3 gives 1, 2
                            // or 3.
                            int count = Random.Range(crop.yield_Secondary_Min, crop.yield_Secondary_Max + 1);
                            for (int i = 0; i < count; i++)
                            {
                                Vector2 force = new Vector2(Random.Range(0.15f, 0.85f), Random.Range(0.15f, 0.85f));
                                SpawnItemWithBounce(0f, tile.tilePos + new Vector2(0.5f, 0.7f), Random.Range(0.15f, 0.25f), crop.output_Secondary);
                            }
                        }
                    }

                    // The harvest-mark overlay is cleared for the cell whichever branch above ran.
                    markedPlantTilemap.SetTile((Vector3Int)tilePos, null);
                    tile.hasHarvestMark = false;
                }
                else
                {
                    // Purchasable tiles skip the readiness check and always go on to produce or
                    // harvest.
                    if (!tile.purchasable && ((isProducer && !tile.isProducable) || (!isProducer && !isHarvestable)))
                    {
                        tile.currentlyTargeted = false;
                        return false;
                    }

                    // Producers keep producing while producedXTimes is below produceAmount, or
                    // forever with infiniteRegrow. Once the count is reached, the plant is
                    // harvested and the count still goes up by one.
                    if (isProducer && (tile.producedXTimes < crop.produceAmount || crop.infiniteRegrow))
                    {
                        Produce(tile);
                        tile.producedXTimes += 1;
                    }
                    else
                    {
                        if (isProducer)
                            tile.producedXTimes += 1;

                        Harvest(tile);
                    }
                }

                EmitParticles(particle_HarvestDust, 9, tile.tilePos + new Vector2(0.5f, 0.5f));

                //wetStatus
                tile.waterAmount = 0;
                // waterAmount is zeroed for every tile, but the watered state is reset only on
                // non-water tiles.
                if (!tile.isWaterTile)
                    ResetTileWater(tile);

                tile.currentlyTargeted = false;

                // Example with produceAmount 3: the first three passes produce and raise the count
                // to 1, 2 and 3, so the plant stays here. The fourth pass harvests and makes the
                // count 4, and since 4 < 4 fails it moves to the regrow-or-remove branch.
                if (isProducer && !isMarked && (tile.producedXTimes < crop.produceAmount + 1 || crop.infiniteRegrow))
                {
                    tile.isProducable = false;
                    tile.produceTime = 0;

                    Sprite sp = SetGrowthSprite(tile, false, true, out bool found, false);
                    if (found)
                    {
                        tile.objectRef.sprite = sp;
                    }
                }
                else
                {
                    // A regrow keeps the plant but starts its growth over, uses up one regrowth
                    // and resets the producer counter.
                    if (IsNotFinalHarvest(tile))
                    {
                        tile.isProducable = false;
                        tile.produceTime = 0;
                        tile.isHarvestable = false;
                        tile.growthAmount = 0;
                        tile.regrowthsLeft -= 1;
                        tile.producedXTimes = 0;

                        Sprite sp = SetGrowthSprite(tile, false, isProducer, out bool found, false);
                        if (found)
                        {
                            tile.objectRef.sprite = sp;
                        }
                    }
                    else
                    {
                        // Final removal clears the plant flags and takes the holder out of the
                        // forest lists or the main lists, chosen by tile.locked. Each set is three
                        // parallel lists, so the same index must be removed from all three to keep
                        // them aligned.
                        tile.isPlanted = false;
                        tile.isHarvestable = false;
                        tile.isMarkedForHarvest = false;
                        tile.growthAmount = 0;
                        tile.producedXTimes = 0;
                        tile.hasTreeTrunk = false;
                        tile.hasTreeShadow = false;

                        SpriteRenderer sR = tile.objectRef;
                        GameObject gO = sR.gameObject;
                        PlantDataHolder pDataHolder = sR.GetComponent<PlantDataHolder>();

                        if (tile.locked)
                        {
                            int index = plantsInForest.IndexOf(pDataHolder);
                            plantsInForest.RemoveAt(index);
                            tran_plantsInForest.RemoveAt(index);
                            pos_plantsInForest.RemoveAt(index);
                        }
                        else
                        {
                            int index = allPlants.IndexOf(pDataHolder);
                            allPlants.RemoveAt(index);
                            tran_allPlants.RemoveAt(index);
                            pos_allPlants.RemoveAt(index);
                        }

                        // Non-tree crops are destroyed at once. A tree's object is destroyed only
                        // when its shadow or trunk is missing, yet objectRef and cropData are
                        // cleared in both cases.
                        if (crop.pollenType != PollenType.Tree)
                            Destroy(gO);
                        else
                        {
                            if (tile.treeShadow == null || tile.treeTrunk == null)
                            {
                                if (wasPurchasedTile)
                                {
                                    // Example: a sprite 4 units tall gives floor(3) = 3 items, and
                                    // one 1 unit tall gives floor(0.75) = 0, which Max raises to
                                    // 1.
                                    int max = Mathf.Max(1, Mathf.FloorToInt(sR.bounds.size.y * 0.75f));
                                    TreeHarvestItemSpawnInternals(crop, tile.objectTrans.position, 0, max, false);
                                }
                                Destroy(gO);
                            }
                        }

                        tile.objectRef = null;
                        tile.cropData = null;
                    }
                }
                return true;
            }
        }
        catch (System.Exception e)
        {
            // The line number comes from the last frame of the exception's trace; when no file
            // info is available GetFileLineNumber reports 0.
            System.Diagnostics.StackTrace st = new(e, true);
            int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError($"HarvestPlant() : Error, (source:{line}) " + e.Message);
        }
        return false;
    }

    /// <summary>
    /// True only for an unmarked plant that has regrowths left (or regrows forever) and, for a
    /// producer, has produced at least 3 times. Example: a non-producer with regrowthsLeft 1
    /// regrows and drops to 0, and its next harvest removes it.
    /// </summary>
    private bool IsNotFinalHarvest(FarmTileData tile)
    {
        return !tile.isMarkedForHarvest &&
            (
            (tile.regrowthsLeft > 0 || tile.cropData.infiniteRegrow) &&
                (
                (tile.cropData.producer && tile.producedXTimes >= 3) ||
                (!tile.cropData.producer)
                )
            );
    }

    /// <summary>
    /// Does nothing when particles are turned off in settings or the system is null. With both
    /// colors given, the system's main start color becomes a random-between-two range that stays on
    /// the system for later emissions. With only the first color, the color applies to this
    /// emission alone.
    /// </summary>
    public void EmitParticles(ParticleSystem systemToUse, int particleCount, Vector3 position, Color? passColMin = null, Color? passColMax = null)
    {
        if (!SettingsHolder.Particles) //Settings here
            return;

        if (systemToUse == null)
        {
            Debug.LogWarning("Using a null particle system.");
            return;
        }

        var emitParams = new ParticleSystem.EmitParams();
        // The world position is converted into the particle system's local space before emitting.
        emitParams.position = systemToUse.transform.InverseTransformPoint(position);
        emitParams.applyShapeToPosition = true;

        bool colExists = passColMin != null;
        if (colExists && passColMax != null)
        {
            var partSysMain = systemToUse.main;
            partSysMain.startColor = new ParticleSystem.MinMaxGradient((Color)passColMin, (Color)passColMax);
        }
        else if (colExists)
        {
            emitParams.startColor = passColMin.Value;
        }

        systemToUse.Emit(emitParams, particleCount);
    }

    /// <summary>
    /// Spawns the weed's main output, clears all weed state and the claim, removes the weed's
    /// holder from the three parallel all-plants lists at the same index, counts the pull for
    /// achievements and destroys the weed object.
    /// </summary>
    public bool HarvestWeed(Vector2Int tilePos)
    {
        FarmTileData tile = GetFarmTileAt(tilePos.x, tilePos.y);
        if (tile != null)
        {
            if (tile.weedData == null)
                return false;

            int count = Random.Range(tile.weedData.yield_Main_Min, tile.weedData.yield_Main_Max);
            for (int i = 0; i < count; i++)
            {
                Vector2 force = new Vector2(Random.Range(0.15f, 0.85f), Random.Range(0.15f, 0.85f));
                SpawnItemWithBounce(0f, tilePos + new Vector2(0.5f, 0.7f), Random.Range(0.15f, 0.25f), tile.weedData.output_Main);
            }

            EmitParticles(particle_HarvestDust, 9, tile.tilePos + new Vector2(0.5f, 0.5f));

            // The weed fields are cleared first, while weedObjectRef still points at the renderer
            // that is looked up below.
            tile.weedGrowth = 0;
            tile.weedData = null;
            tile.isWeed = false;
            tile.currentlyTargeted = false;


            GameObject gOb = tile.weedObjectRef.gameObject;
            int index = allPlants.IndexOf(tile.weedObjectRef.GetComponent<PlantDataHolder>());
            allPlants.RemoveAt(index);
            tran_allPlants.RemoveAt(index);
            pos_allPlants.RemoveAt(index);

            Journal.UpAchievementStat(AchievementStat.weedsPulled);

            Destroy(gOb);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A call made while loading a save does nothing. Otherwise it plays the given clip or a random
    /// placement clip, then calls the building's Interact.
    /// </summary>
    public void InteractWithBuilding(BuildingRef building, AudioClip clip, float volume, bool fromSave = false)
    {
        if (fromSave)
            return;

        if (audioManagerSet && building != null)
        {
            if (clip != null)
            {
                audioManager.PlayAudio_SoundEffect(clip, volume, "build_interact",
                    building.gameObject, null, false, false, 2f);
            }
            else
            {
                AudioClip[] clips = audioManager.buildingPlace;
                audioManager.PlayAudio_SoundEffect(clips[Random.Range(0, clips.Length)], 1.2f, "build_place",
                    building.gameObject, null, false, false, 2f);
            }
        }

        if (building != null)
        {
            building.Interact();

            // The PersonCreator lookup runs only on the first call that has a building; after that
            // creatorCheck stays true, and creator and isCreator keep that first result.
            if (!creatorCheck)
            {
                creatorCheck = true;

                if (building.TryGetComponent<PersonCreator>(out creator))
                    isCreator = true;
            }

            if (isCreator)
                creator.invertUI = creator.CheckUIPositioning();
        }
    }





    /// <summary>
    /// For each held item, adds to the existing stack found through inventorySlotFinder, or creates
    /// a new stack and tracker. multipleItems adds multiAmount instead of 1. Purchasable items are
    /// added to the shop once, and the popup always reports 1 per entry. Person creators and the
    /// empty state are checked once after the whole list.
    /// </summary>
    public void AddItems(List<LittleGuy.ItemHeld> itemList, bool multipleItems = false, int multiAmount = 0)
    {
        for (int i = 0; i < itemList.Count; i++)
        {
            if (itemList[i] != null)
            {
                inventorySlotFinder.TryGetValue(itemList[i].item, out InventoryInternalTracker itemTracker);
                InventoryItem item = itemTracker != null ? itemTracker.inventorySlotRef : null;
                if (item != null)
                {
                    if (multipleItems)
                        item.amountInStack += multiAmount;
                    else
                        item.amountInStack++;

                    // A stack with no display slot gets a new display at i, which is the index in
                    // itemList, not in inventory.
                    if (item.slotRef == null)
                        AddItemDisplayToInventory(item, i);

                    UpdateItemDisplayInInventory(item);
                    
                    Item checkItem = itemList[i].item;
                    if (checkItem.purchasable && shopItems.Find(x => x.itemRef == checkItem) == null)
                    {
                        // The shop slot index is the current number of shop slots when that list
                        // exists, and falls back to i when it does not.
                        AddBuildingToShop(null, checkItem, shopSlots != null ? shopSlots.Count : i);
                    }
                    PopupController.instance.RecieveItem(item.itemRef, 1);
                }
                else
                {
                    Item itemRef = itemList[i].item;
                    InventoryItem newItem = new InventoryItem
                    {
                        itemRef = itemRef,
                        amountInStack = multipleItems ? multiAmount : 1,
                    };

                    inventory.Add(newItem);
                    // The tracker refers to the entry that was just appended, which is the same
                    // object as newItem.
                    inventorySlotFinder.Add(itemRef, new InventoryInternalTracker
                    {
                        inventorySlotRef = inventory[^1]
                    });
                    // The new display uses the stack's position in the inventory list.
                    AddItemDisplayToInventory(newItem, inventory.Count - 1);

                    if (newItem.itemRef.purchasable && shopItems.Find(x => x.itemRef == newItem.itemRef) == null)
                    {
                        AddBuildingToShop(null, newItem.itemRef, shopSlots != null ? shopSlots.Count : i);
                    }
                    PopupController.instance.RecieveItem(itemRef, 1);
                }
            }
        }

        CheckPersonCreatorsMissingItems();

        InventoryEmptyCheck();
    }

    /// <summary>
    /// Returns true only if the item has a stack and that stack is still above zero after the
    /// subtraction; for example, 3 minus 3 leaves 0 and returns false. The stack entry stays in
    /// place even at zero or below. buildingRemove turns off the error log for a missing item.
    /// </summary>
    public bool RemoveItemFromInventory(Item itemToRemove, int amountToRemove, bool buildingRemove = false)
    {
        if (itemToRemove == null)
            return false;

        bool returnBool = true;
        inventorySlotFinder.TryGetValue(itemToRemove, out InventoryInternalTracker inventoryItemToFind);
        InventoryItem itemToRemoveFromTracker = inventoryItemToFind != null ? inventoryItemToFind.inventorySlotRef : null;
        if (itemToRemoveFromTracker != null)
        {
            itemToRemoveFromTracker.amountInStack -= amountToRemove;
            UpdateItemDisplayInInventory(itemToRemoveFromTracker);

            if (itemToRemoveFromTracker.amountInStack <= 0)
                returnBool = false;
        }
        else
        {
            if (!buildingRemove)
                Debug.LogError("RemoveItemFromInventory()  :  Trying to take item that doesn't exist");

            returnBool = false;
        }


        InventoryEmptyCheck();
        return returnBool;
    }

    /// <summary>
    /// Each list entry takes exactly one unit from both the stack and amountWaitingToBeRecieved, so
    /// repeated entries of the same item take one unit each. Items without a stack are skipped.
    /// </summary>
    public void RemoveItems(List<LittleGuy.ItemHeld> itemList)
    {
        try
        {
            if (itemList != null && itemList.Count > 0)
            {
                for (int i = 0; i < itemList.Count; i++)
                {
                    if (itemList[i] != null && itemList[i].item != null)
                    {
                        inventorySlotFinder.TryGetValue(itemList[i].item, out InventoryInternalTracker itemTracker);
                        InventoryItem item = itemTracker != null ? itemTracker.inventorySlotRef : null;
                        if (item != null)
                        {
                            item.amountInStack--;
                            item.amountWaitingToBeRecieved--;
                            UpdateItemDisplayInInventory(item);
                        }
                    }
                }
                InventoryEmptyCheck();
            }
        }
        catch (System.Exception e) { Debug.LogError("RemoveItems() : Error, " + e.Message); }
    }


    /// <summary>
    /// A building always opens the inventory, while the public OpenInventory toggles it.
    /// </summary>
    private void OpenInventoryThroughBuilding()
    {
        try
        {
            openInventory = true;
            InventoryOpenInternal();
        }
        catch (System.Exception e) { Debug.LogError("OpenInventory() : Error, " + e.Message); }
    }

    public void OpenInventory()
    {
        try
        {
            openInventory = !openInventory;
            InventoryOpenInternal();
        }
        catch (System.Exception e) { Debug.LogError("OpenInventory() : Error, " + e.Message); }
    }

    /// <summary>
    /// Components are looked up once and cached. Hiding uses alpha, interactivity, raycast blocking
    /// and culling together, and SetActive is called only when the state actually changes.
    /// </summary>
    private void GoldHeaderGroupActiveCheck(bool active)
    {
        if (goldHeaderGroup == null)
            goldHeaderGroup = goldHeader_Obj.GetComponent<CanvasGroup>();

        CanvasGroup cG = goldHeaderGroup;
        cG.alpha = active ? 1 : 0;
        cG.interactable = active;
        cG.blocksRaycasts = active;

        if (goldHeaderRenderer == null)
            goldHeaderRenderer = goldHeader_Obj.GetComponent<CanvasRenderer>();
        goldHeaderRenderer.cull = !active;

        if (goldHeader_Obj.activeSelf != active)
            goldHeader_Obj.SetActive(active);
    }

    /// <summary>
    /// Same show-or-hide pattern, driven by openInventory, with the Canvas cached too.
    /// </summary>
    private void InventoryGroupActiveCheck()
    {
        if (inventoryGroup == null)
            inventoryGroup = inventoryMain.GetComponent<CanvasGroup>();

        CanvasGroup cG = inventoryGroup;
        cG.alpha = openInventory ? 1 : 0;
        cG.interactable = openInventory;
        cG.blocksRaycasts = openInventory;

        if (inventoryRenderer == null)
            inventoryRenderer = inventoryMain.GetComponent<CanvasRenderer>();
        inventoryRenderer.cull = !openInventory;

        if (inventoryCanvas == null)
            inventoryCanvas = inventoryMain.GetComponent<Canvas>();
        inventoryCanvas.enabled = openInventory;

        GameObject gOb = inventoryMain.gameObject;
        if (gOb.activeSelf != openInventory)
            gOb.SetActive(openInventory);
    }

    /// <summary>
    /// Driven by openLittleGuyMenu; the Canvas is fetched on every call instead of being cached.
    /// </summary>
    private void LittleGuyGroupActiveCheck()
    {
        if (littleGuyGroup == null)
            littleGuyGroup = littleGuyMenuMain.GetComponent<CanvasGroup>();

        CanvasGroup cG = littleGuyGroup;
        cG.alpha = openLittleGuyMenu ? 1 : 0;
        cG.interactable = openLittleGuyMenu;
        cG.blocksRaycasts = openLittleGuyMenu;

        if (littleGuyRenderer == null)
            littleGuyRenderer = littleGuyMenuMain.GetComponent<CanvasRenderer>();
        littleGuyRenderer.cull = !openLittleGuyMenu;

        littleGuyMenuMain.GetComponent<Canvas>().enabled = openLittleGuyMenu;

        GameObject gOb = littleGuyMenuMain.gameObject;
        if (gOb.activeSelf != openLittleGuyMenu)
            gOb.SetActive(openLittleGuyMenu);
    }

    /// <summary>
    /// Driven by openShopMenu, following the same steps as the little-guy menu.
    /// </summary>
    private void ShopGroupActiveCheck()
    {
        if (shopGroup == null)
            shopGroup = shopMenuMain.GetComponent<CanvasGroup>();

        CanvasGroup cG = shopGroup;
        cG.alpha = openShopMenu ? 1 : 0;
        cG.interactable = openShopMenu;
        cG.blocksRaycasts = openShopMenu;

        if (shopRenderer == null)
            shopRenderer = shopMenuMain.GetComponent<CanvasRenderer>();
        shopRenderer.cull = !openShopMenu;

        shopMenuMain.GetComponent<Canvas>().enabled = openShopMenu;

        GameObject gOb = shopMenuMain.gameObject;
        if (gOb.activeSelf != openShopMenu)
            gOb.SetActive(openShopMenu);
    }
}
