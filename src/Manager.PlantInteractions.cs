/*
 * Applies player and helper interactions to farm tiles: pollinating and boosting watered crops,
 * spawning produce and harvest drops, and felling trees. PollinatePlant and BoostPlant add growth
 * or produce time and refresh the sprite through SetGrowthSprite. Produce and Harvest spawn
 * bouncing items, count toward the harvest achievement and advance the fertilizer counter, which
 * clears the fertilizer once its quality limit is reached. A tree that is marked for harvest, or
 * is on its final harvest, goes to the HarvestTree coroutine. That coroutine removes any tree tap,
 * animates the fall, spawns the tree's items and then returns the trunk and shadow objects to the
 * pool or destroys them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public partial class Manager
{
    #region OnPlantClick
    /// <summary>
    /// Returns the crop's pollen type for any tile that has crop data, PollenType.Base when the
    /// tile has no crop data, and PollenType.Null when no farm tile exists at the position; the
    /// boost itself applies only to planted, watered tiles.
    /// </summary>
    public PollenType PollinatePlant(Vector2Int tilePos)
    { 
        FarmTileData tile = GetFarmTileAt(tilePos.x, tilePos.y);
        if(tile != null)
        {
            PlantData plantType = tile.cropData;
            if (plantType == null) { return PollenType.Base; }

            if (tile.isPlanted && tile.isWatered)
            {
                bool producer = plantType.producer;
                // A producer that is already harvestable advances its produce timer instead of its
                // growth, so pollinating it speeds the next yield; every other case adds 3.5 to
                // growthAmount.
                if (producer && tile.isHarvestable) { tile.produceTime += 3.5f; }
                else { tile.growthAmount += 3.5f; }

                // Random.Range with ints excludes the maximum, so 5 to 8 particles spawn at the
                // tile centre.
                EmitParticles(particle_PlantBoost, UnityEngine.Random.Range(5, 9), (Vector2)tilePos + new Vector2(0.5f, 0.5f));

                //SO we try to get the stage default (if it exists)
                Sprite cachedSprite = SetGrowthSprite(tile, false, producer, out bool updateSpriteVar);
                //if it was null we want to ignore and just ignore the updateSprite return
                if (updateSpriteVar == true) { tile.objectRef.sprite = cachedSprite; }

            }
            return tile.cropData.pollenType;
        }
        return PollenType.Null;
    }

    //honestly this is just 3.5 - 3.25
    public void BoostPlant(Vector2Int tilePos)
    {
        // Same flow as PollinatePlant but with a 0.25 step and no return value, and here the crop
        // data check comes after the planted and watered check.
        FarmTileData tile = GetFarmTileAt(tilePos.x, tilePos.y);
        if (tile != null)
        {
            if (tile.isPlanted && tile.isWatered)
            {
                PlantData plantType = tile.cropData;
                if (plantType == null) { return; }

                bool producer = plantType.producer;
                if (producer && tile.isHarvestable) { tile.produceTime += 0.25f; }
                else { tile.growthAmount += 0.25f; }

                EmitParticles(particle_PlantBoost, UnityEngine.Random.Range(5, 9), (Vector2)tilePos + new Vector2(0.5f, 0.5f));

                Sprite cachedSprite = SetGrowthSprite(tile, false, producer, out bool updateSpriteVar);
                if (updateSpriteVar == true) { tile.objectRef.sprite = cachedSprite; }
            }
        }
    }

    //harvest tree / whatever
    //So this is it for harvesting, it's this manager based one, we also have the one on the little guys
    public void Produce(FarmTileData data)
    {
        // Any exception, for example from a tile without crop data, is logged with its message and
        // not rethrown, so the achievement stat is skipped for that call.
        try
        {
            if (data == null) { return; }

            // Prefers the dedicated produce prefab, falls back to the main output and then to
            // organicsItem, so a producer with no outputs set still drops something.
            GameObject outputMain = data.cropData.output_Produce;
            GameObject produceOB = outputMain == null ? data.cropData.output_Main : outputMain;
            if (produceOB == null) { produceOB = organicsItem; }//fallback
            SpawnItemWithBounce(0, data.tilePos + new Vector2(0.5f, 0.7f), UnityEngine.Random.Range(0.15f, 0.25f), produceOB);
            
            if (data.isFertilized) { AddAndCheckFertilizedCount(data); }

            Journal.UpAchievementStat(AchievementStat.totalHarvests, 1);
        }
        catch (Exception e)
        {
            Debug.LogError("Error in Produce: " + e.Message);
        }

    }

    //this ones for trees and crap
    void Harvest(FarmTileData tile, LittleGuy guy = null)
    {
        try
        {
            // The fertilizer use is counted before the tree branch can return early, so felled
            // trees also wear down their fertilizer.
            if (tile.isFertilized) { AddAndCheckFertilizedCount(tile); }

            // The condition reduces to marked for harvest or on the final harvest; only trees in
            // that case are felled, and they spawn their items from the coroutine instead of from
            // the loops below.
            if ((tile.isMarkedForHarvest == true && IsNotFinalHarvest(tile)) || IsNotFinalHarvest(tile) == false)
            {
                if (tile.cropData.pollenType == PollenType.Tree)
                {
                    SpriteRenderer render = tile.objectRef;
                    Transform obj = tile.objectTrans;
                    StartCoroutine(HarvestTree(tile, tile.tilePos, render != null ? render.transform : obj, tile.cropData, guy, render));
                    return;
                }
            }
            //spawn the items
            if (tile.cropData.output_Main != null)
            {
                // The int overload of Random.Range excludes the max, so the +1 makes
                // yield_Main_Max reachable: a min of 1 and a max of 3 gives 1, 2 or 3 items.
                int spawnAmount = UnityEngine.Random.Range(tile.cropData.yield_Main_Min, tile.cropData.yield_Main_Max + 1);

                for (int i = 0; i < spawnAmount; i++)
                {
                    SpawnItemWithBounce(0, tile.tilePos + new Vector2(0.5f, 0.7f), UnityEngine.Random.Range(0.15f, 0.25f), tile.cropData.output_Main);
                }
            }
            if (tile.cropData.output_Extra != null)
            {
                int spawnAmount = UnityEngine.Random.Range(tile.cropData.yield_Extra_Min, tile.cropData.yield_Extra_Max + 1);

                for (int i = 0; i < spawnAmount; i++)
                {
                    SpawnItemWithBounce(0, tile.tilePos + new Vector2(0.5f, 0.7f), UnityEngine.Random.Range(0.15f, 0.25f), tile.cropData.output_Extra);
                }
            }
            // Secondary output drops only when no regrowths remain, that is on the crop's last
            // harvest.
            if (tile.regrowthsLeft < 1 && tile.cropData.output_Secondary != null)//last chance, means you're finished
            {
                int spawnAmount = UnityEngine.Random.Range(tile.cropData.yield_Secondary_Min, tile.cropData.yield_Secondary_Max + 1);

                for (int i = 0; i < spawnAmount; i++)
                {
                    SpawnItemWithBounce(0, tile.tilePos + new Vector2(0.5f, 0.7f), UnityEngine.Random.Range(0.15f, 0.25f), tile.cropData.output_Secondary);
                }
            }

            Journal.UpAchievementStat(AchievementStat.totalHarvests, 1);


        }
        catch (Exception e)
        {
            Debug.LogError("Error in Harvest: " + e.Message);
        }


    }

    /// <summary>
    /// Only a tree tap building is removed here: its linked item drops at the tile centre, and
    /// HarvestTap runs on the controller before RemoveBuildingObj takes the building away.
    /// </summary>
    void RemoveTreeTapFromTree(FarmTileData tile)
    {
        if (tile.buildingData != null && tile.buildingData.data != null)
        {
            if(tile.buildingData.data.specialBuildingType == SpecialBuildingType.TreeTap)
            {
                BuildingData data = tile.buildingData.data;
                Item item = data.linkedItem;

                Vector2 spawnPos = tile.tilePos + Vector2.one * 0.5f;

                SpawnItemWithBounce(0, spawnPos, UnityEngine.Random.Range(0.15f, 0.25f), null, item);

                tile.buildRef.GetComponent<TreeTapController>().HarvestTap();
                RemoveBuildingObj(tile, data, tile.buildRef.GetComponent<BuildingRef>(), false);

            }
        }
    }

    /// <summary>
    /// Counts one use of the tile's fertilizer and clears it once the count reaches the limit for
    /// its quality: 10, 20 or 30 uses. Any other fertilizer type leaves the limit at 0, so it is
    /// cleared on its first counted use.
    /// </summary>
    void AddAndCheckFertilizedCount(FarmTileData tile)
    {
        tile.fertilizerUseCount++;

        FertilizerType type = tile.fertilizerData.data.linkedItem.fertilizerType;
        int amt = 0;
        if(type == FertilizerType.lowQuality) { amt = 10; }
        if (type == FertilizerType.mediumQuality) { amt = 20; }
        if (type == FertilizerType.highQuality) { amt = 30; }

        if(tile.fertilizerUseCount >= amt)
        {
            tile.isFertilized = false;
            tile.fertilizerData = null;
            tile.fertilizerUseCount = 0;
            fertilizerTilemap.SetTile((Vector3Int)tile.tilePos, null);
        }
    }

    IEnumerator HarvestTree(FarmTileData tile, Vector2 pos, Transform obj, PlantData data,
        LittleGuy guy, SpriteRenderer render)
    {
        // Without a guy the direction is random; with one, the sign of the horizontal gap makes
        // the tree tip away from the guy's side.
        int pushDir = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
        if (guy != null)
        {
            float dx = guy.transform.position.x - pos.x;
            pushDir = (int)Mathf.Sign(dx);
            if (pushDir == 0) pushDir = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
        }

        float moveSpeed = 0f;
        int mult = 1;
        int add = 0;
        int count = 0;
        int checkAmount = 1;
        Bounds bounds = render != null ? render.bounds : new Bounds(obj.position, Vector3.zero);
        // The row count scales with sprite height: a sprite 4 units tall gives floor(3.0) = 3, and
        // anything under about 1.34 units is clamped up to checkAmount, which is 1.
        int length = Mathf.Max(checkAmount, Mathf.FloorToInt(bounds.size.y * 0.75f));//round down
        SpriteRenderer treeSprite = tile.treeShadow;

        // Read before the tap is removed and the fall starts, so the item spawn later uses the
        // tree's state at the moment of harvest.
        bool wasHarvestableAtStart = data.producer ? tile.isProducable : false;

        //remove tree tap
        RemoveTreeTapFromTree(tile);

        float delta = 0.02f;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            

            // guard: trunk could be destroyed by OTHER source (not tracking why, but it is) causing errors
            if (obj == null) 
            { 
                yield break; 
            }

            // The fall accelerates: moveSpeed goes 0.02, 0.06, 0.12, 0.20 over the first four
            // steps as mult climbs and add grows by one every third step; each step rotates
            // moveSpeed times 0.02 degrees.
            moveSpeed += delta * mult;
            mult += 1 + add;
            if (++count > 2) { add++; count = 0; }

            //shadow fade while falling
            if (treeSprite != null)
            {
                Color c = treeSprite.color;
                // Alpha drops by 0.012 per step, so a fully opaque shadow fades out in about 84
                // steps and is clamped at zero.
                c.a -= c.a > 0f ? delta * 0.6f : 0f;
                if (c.a < 0f) c.a = 0f;
                treeSprite.color = c;
            }

            Vector3 cur = obj.eulerAngles;
            Quaternion target = Quaternion.Euler(new Vector3(cur.x, cur.y, 90f * pushDir));
            Quaternion rot = obj.rotation; // tip away, speeding up each step
            rot = Quaternion.RotateTowards(rot, target, moveSpeed * delta);
            obj.rotation = rot;

            // The fall ends once the trunk is within 0.1 degrees of lying flat at plus or minus
            // 90.
            if (Quaternion.Angle(rot, target) < 0.1f) break;
        }

        //if you had fruits or whatever on this tree, just release the items now out of thin air ish
        //it got yeeted out of the trunk and they are sitting in the dirt
        TreeHarvestItemSpawnInternals(data, pos, pushDir, length, wasHarvestableAtStart);

        Destroy(obj.gameObject);

        //cleanup the pooled trunk/shadow objects, return to pool ONLY if they were getting tracked
        bool trunkTracked = false;
        bool shadowTracked = false;
        GameObject trunkOBCache = tile.treeTrunk.gameObject;
        GameObject shadowOBCache = tile.treeShadow != null ? tile.treeShadow.gameObject : null;
        
        // Objects found in findTrunkOb came from the pool and go back to it, and untracked ones
        // are destroyed below; detaching first keeps a pooled object from being destroyed along
        // with a parent.
        if (findTrunkOb.TryGetValue(trunkOBCache, out TrunkShadowOb trunkOb))
        {
            trunkOBCache.transform.SetParent(null);//yeet away just in case
            trunkTracked = true;
            ReturnTrunkOrShadow(trunkOb);
        }
        if (shadowOBCache != null && findTrunkOb.TryGetValue(shadowOBCache, out TrunkShadowOb shadowOb))
        {
            shadowOBCache.transform.SetParent(null);//yeet away just in case
            shadowTracked = true;
            ReturnTrunkOrShadow(shadowOb);
        }

        if(trunkTracked == false) { Destroy(trunkOBCache); }
        if (shadowTracked == false && shadowOBCache != null) { Destroy(shadowOBCache); }
        tile.hasTreeShadow = false;
        tile.hasTreeTrunk = false;
    }

    #endregion
}
