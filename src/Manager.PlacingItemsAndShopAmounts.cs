/*
 * Places farm pieces on grid tilemaps, spawns plant and weed objects, builds translation keys for
 * items, creates inventory slot UI and keeps the shop's buy and sell amount controls in step.
 * PlaceBuilding reads the category flags on a BuildingData to choose which tilemap to write and
 * which FarmTileData field receives a new BuildingRefInTile, clearing water or dirt underneath
 * first. The fromSave flag lets loading reuse the same paths without particles, sounds or bounce
 * animations. CreateSeedObject instantiates a plant prefab, registers it in the farm or forest
 * lists, links it into the tile and queues tracking jobs; CreateGrownPlant builds on it by
 * planting and forcing growth. Keys from ReturnBaseNSecondaryTranslateKeys feed the Translator
 * components on text fields and inventory slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using Autofill;
using MessagePack;
using TMPro;
using Unity.Mathematics;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class Manager : MonoBehaviour
{
    #region PlacingFarmObjects

    /// <summary>
    /// Places tiles or objects on the farm. Also adds tile to buildingData list to track if building or not
    /// </summary>
    /// <param name="tile"></param>
    /// <param name="buildToPlace"></param>
    /// <param name="placable"></param>
    private bool PlaceBuilding(FarmTileData tile, BuildingData buildToPlace, bool placable, bool fromSave = false)
    {
        // Tilemap calls take a Vector3Int cell, so the tile's position is converted once here and
        // reused for every tilemap write below.
        var spot = (Vector3Int)tile.tilePos;
        // Returning before any change means a request that is not placable leaves both the tile
        // state and the tilemaps untouched.
        if (!placable) return false;
     

        // Ground placed over water first removes the existing pond or water field piece. The
        // matching shop entry is found by its tile; if no entry is found, removal is skipped and
        // the water stays.
        if (tile.isPond && buildToPlace.tile_Ground)
        {
            BuildingData refData = availableBuildingsForShop.Find(x => x.buildingTile == pondTile);

            if (refData != null)
            {
                RemoveFarmTile(tile, refData, true);
            }
        }
        else if (tile.isWaterTile && !tile.isPond && buildToPlace.tile_Ground)
        {
            BuildingData refData = availableBuildingsForShop.Find(x => x.buildingTile == waterFieldTile);

            if (refData != null)
            {
                RemoveFarmTile(tile, refData, true);
            }
        }

        // The water layer is written before the category branches, so a water piece that is also a
        // ground piece gets both layers. The water field uses its own tilemap; other water pieces
        // go on waterTilemap and trigger a rescan of the spot.
        if (buildToPlace.waterLayerTile != null)
        {
            if (buildToPlace == waterFieldTileRef)
            {
                waterFieldTilemap.SetTile(spot, buildToPlace.waterLayerTile);
                // Clearing the flags lets later transform and color changes apply to this cell;
                // with LockTransform set, Unity ignores SetTransformMatrix.
                waterFieldTilemap.SetTileFlags(spot, TileFlags.None);
            }
            else
            {
                waterTilemap.SetTile(spot, buildToPlace.waterLayerTile);
                waterTilemap.SetTileFlags(spot, TileFlags.None);
                ReScan(spot);
            }
        }

        
        
        if (buildToPlace.tile_Ground)
        {
            // Unwatered farmland on a tile that is not yet dirt takes this path. For a pond tile,
            // the farm tile is set, the water layer is cleared, both water flags drop and the tile
            // leaves waterTiles.
            if ((buildToPlace.buildingTile == farm_Unwatered) && tile.isDirt != true)
            {
                farmTilemap.SetTile(spot, buildToPlace.buildingTile);
                farmTilemap.SetTileFlags(spot, TileFlags.None);

                if (waterTilemap.GetTile(spot) != null)
                {
                    waterTilemap.SetTile(spot, null);
                    tile.isWaterTile = false;
                    tile.isPond = false;

                    // isDetailed is reset only when no building is on the tile, because placing a
                    // building also sets it.
                    if (tile.buildingData == null)
                        tile.isDetailed = false;
                    
                    // Shorelines are recomputed only when the tile was actually in waterTiles, so
                    // unrelated tiles cost nothing.
                    if (waterTiles.Remove(tile)) CheckForShorelineTiles();
                    PondDetailManager.Instance.RemovePondTile(spot);
                    ReScan(spot);
                }
                else if (waterFieldTilemap.GetTile(spot) != null)
                {
                    waterFieldTilemap.SetTile(spot, null);
                    tile.isWaterTile = false;
                    
                    if (tile.buildingData == null)
                        tile.isDetailed = false;
                }
                else PondDetailManager.Instance.CheckPondData(spot);

                tile.isDirt = true;
                
                // The offset of (0.5, 0.5) centres the dust on the cell; tile (3, 4) emits at
                // (3.5, 4.5).
                if(!fromSave) EmitParticles(particle_HarvestDust, 9, tile.tilePos + new Vector2(0.5f, 0.5f));
                
                // The stored reference carries the data plus a title key of the form "<key>.title"
                // and a destruction key derived from the same base key.
                string dirtKey = BuildingNameToTranslatorString(buildToPlace.buildingName);
                BuildingRefInTile dirtData = new BuildingRefInTile()
                {
                    data = buildToPlace,
                    titleKey = dirtKey + ".title",
                    destructionKey = BuildingDescriptionKeyFromFirstKey(buildToPlace, dirtKey)
                };

                tile.farmData = dirtData;
                
                // Random.Range with int bounds excludes the upper bound, so with three clips the
                // index is 0, 1 or 2.
                if (!fromSave && audioManagerSet)
                {
                    AudioClip[] tilePlacingClips = audioManager.buildingPlace;
                    audioManager.PlayAudio_SoundEffect(tilePlacingClips[Random.Range(0, tilePlacingClips.Length)], 0.7f, "building_place");
                }
                
                // Returning here keeps the dirt path from also running the generic ground path
                // below.
                return true;
            }

            
            
            // Any other ground piece placed on dirt first removes the dirt, looking up the shop
            // entry for either the watered or the unwatered farm tile.
            if (tile.isDirt)
            {
                BuildingData refData = availableBuildingsForShop.Find(x =>
                    x.buildingTile == farm_Unwatered || x.buildingTile == farm_Watered);
                RemoveFarmTile(tile, refData, true);
            }
            
            farmTilemap.SetTile(spot, buildToPlace.buildingTile);
            farmTilemap.SetTileFlags(spot, TileFlags.None);

            // The pond piece marks the tile as both water and pond and tracks it in waterTiles. A
            // live placement recomputes shorelines and registers the pond tile. A loaded tile is
            // registered only if the pond manager does not already know the spot, using a scene
            // search when Instance is null.
            if (buildToPlace == watertileRef)
            {
                tile.isWaterTile = true;
                tile.isPond = true;
                waterTiles.Add(tile);
                
                if(!fromSave) 
                {
                    CheckForShorelineTiles();
                    PondDetailManager.Instance.CheckPondTile(spot);
                }
                else // loaded in
                {
                    PondDetailManager pondManager = PondDetailManager.Instance != null
                        ? PondDetailManager.Instance
                        : FindAnyObjectByType<PondDetailManager>();
                    if(!pondManager.HasPond(spot))
                    {
                        pondManager.CheckPondTile(spot, false, true);
                    }
                }
            }
            else if (buildToPlace == waterFieldTileRef)
            {
                // A water field counts as water but not as pond, so pond-only logic such as
                // shorelines ignores it.
                tile.isWaterTile = true;
            }
            if(!fromSave) EmitParticles(particle_HarvestDust, 9, tile.tilePos + new Vector2(0.5f, 0.5f));
                
            string key = BuildingNameToTranslatorString(buildToPlace.buildingName);
            BuildingRefInTile newData = new BuildingRefInTile()
            {
                data = buildToPlace,
                titleKey = key + ".title",
                destructionKey = BuildingDescriptionKeyFromFirstKey(buildToPlace, key)
            };
            
            tile.farmData = newData;
            
            if (!fromSave && audioManagerSet)
                {
                    AudioClip[] tilePlacingClips = audioManager.buildingPlace;
                    audioManager.PlayAudio_SoundEffect(tilePlacingClips[Random.Range(0, tilePlacingClips.Length)], 0.7f,
                        "building_place");
                }
            return true;
        }

        // Flooring goes on its own tilemap and into floorData, so it can sit alongside a ground
        // piece on the same tile.
        if (buildToPlace.tile_Flooring)
        {
            Debug.Log("place tile flooring: " + buildToPlace.buildingName);
            TileBase t = buildToPlace.buildingTile;
            flooringTilemap.SetTile(spot, t);
            flooringTilemap.SetTileFlags(spot, TileFlags.None);

            // A bridge removes the water collider at this cell and unhides pond plants there, then
            // rescans so the spot is re-evaluated.
            if (t == bridgeTile)
            {
                waterTilemap.SetColliderType(spot, Tile.ColliderType.None);
                PondDetailManager.Instance.HidePlantsOnTile(spot, false);
                ReScan(spot);
            }
                
            // The bounce animation relies on the tile flags cleared just above.
            StartCoroutine(ScaleTile(flooringTilemap, spot));
            
            string key = BuildingNameToTranslatorString(buildToPlace.buildingName);
            BuildingRefInTile newData = new BuildingRefInTile()
                {
                    data = buildToPlace,
                    titleKey = key + ".title",
                    destructionKey = BuildingDescriptionKeyFromFirstKey(buildToPlace, key)
                };
            tile.floorData = newData;
            tile.isDetailed = true;
            if(!fromSave) EmitParticles(particle_HarvestDust, 9, tile.tilePos + new Vector2(0.5f, 0.5f));
            if (!fromSave && audioManagerSet)
            {
                AudioClip[] tilePlacingClips = audioManager.buildingPlace;
                audioManager.PlayAudio_SoundEffect(tilePlacingClips[Random.Range(0, tilePlacingClips.Length)], 0.7f, "building_place");
            }
            return true;
        }

        // A building fills buildingData and marks the tile as both detailed and occupied. The
        // rescan targets mousePos rather than the placed spot and only runs once the game has
        // started.
        if (buildToPlace.tile_Building)
        {
            Debug.Log("place tile building: " + buildToPlace.buildingName);
            buildingTilemap.SetTile(spot, buildToPlace.buildingTile);
            buildingTilemap.SetTileFlags(spot, TileFlags.None);
            StartCoroutine(ScaleTile(buildingTilemap, spot));

            string key = BuildingNameToTranslatorString(buildToPlace.buildingName);

            BuildingRefInTile newData = new BuildingRefInTile()
                {
                    data = buildToPlace,
                    titleKey = key + ".title",
                    destructionKey = BuildingDescriptionKeyFromFirstKey(buildToPlace, key)
                };
            tile.buildingData = newData;
            tile.isDetailed = true;
            tile.isOccupied = true;
            
            if (started) ReScan(mousePos);

            if(!fromSave) EmitParticles(particle_HarvestDust, 9, tile.tilePos + new Vector2(0.5f, 0.5f));
            if (!fromSave && audioManagerSet)
            {
                AudioClip[] tilePlacingClips = audioManager.buildingPlace;
                audioManager.PlayAudio_SoundEffect(tilePlacingClips[Random.Range(0, tilePlacingClips.Length)], 0.7f, "building_place");
            }
            return true;
        }

        // Fertilizer lives on its own tilemap and sets isFertilized alongside fertilizerData.
        if (buildToPlace.tile_Fertilizer)
        {
            fertilizerTilemap.SetTile(spot, buildToPlace.buildingTile);
            fertilizerTilemap.SetTileFlags(spot, TileFlags.None);

            string key = BuildingNameToTranslatorString(buildToPlace.buildingName);
            BuildingRefInTile newData = new BuildingRefInTile()
            {
                data = buildToPlace,
                titleKey = key + ".title",
                destructionKey = BuildingDescriptionKeyFromFirstKey(buildToPlace, key)
            };
            tile.fertilizerData = newData;
            tile.isFertilized = true;
            
            if (started) ReScan(mousePos);
            
            if(!fromSave) EmitParticles(particle_HarvestDust, 9, tile.tilePos + new Vector2(0.5f, 0.5f));
            if (!fromSave && audioManagerSet)
            {
                AudioClip[] tilePlacingClips = audioManager.buildingPlace;
                audioManager.PlayAudio_SoundEffect(tilePlacingClips[Random.Range(0, tilePlacingClips.Length)], 0.7f, "building_place");
            }
            return true;
        }

        // An overhead piece only sets isCovered and the pergola tilemap; no BuildingRefInTile is
        // stored and no sound plays.
        if (buildToPlace.tile_OverheadBuilding)
        {
            tile.isCovered = true;
            pergolaTilemap.SetTile(spot, buildToPlace.buildingTile);
            pergolaTilemap.SetTileFlags(spot, TileFlags.None);

            if(!fromSave) EmitParticles(particle_HarvestDust, 9, tile.tilePos + new Vector2(0.5f, 0.5f));
            return true;
        }

        // This fallback covers data with no category flag. It writes to the farm tilemap, logs an
        // error and returns true, but only when that tile is not already present; otherwise the
        // method returns false.
        if (farmTilemap.GetTile(spot) != buildToPlace.buildingTile)
        {
            farmTilemap.SetTile(spot, buildToPlace.buildingTile);
            farmTilemap.SetTileFlags(spot, TileFlags.None);
            Debug.LogError("Tile Type Not Set!! for data: " + buildToPlace.buildingName);
            if(!fromSave) EmitParticles(particle_HarvestDust, 9, tile.tilePos + new Vector2(0.5f, 0.5f));
            if (!fromSave && audioManagerSet)
            {
                AudioClip[] tilePlacingClips = audioManager.buildingPlace;
                audioManager.PlayAudio_SoundEffect(tilePlacingClips[Random.Range(0, tilePlacingClips.Length)], 0.7f, "building_place");
            }
            return true;
        }
        

        return false;
    }

    /// <summary>
    /// Lifts a tile and lowers it back by changing its transform matrix. Each step adds or
    /// subtracts 0.02 × 11.25 = 0.225, and the height is the value times 0.3. Going up, the value
    /// runs 0.225, 0.45, 0.675, 0.9, 1.125, a peak offset of about 0.34 units, and then it falls by
    /// the same steps until it reaches zero or below.
    /// </summary>
    IEnumerator ScaleTile(Tilemap mapToUse, Vector3Int tilePos)
    {
        var scalingUp = true;

        var speed = 11.25f;
        var currentValue = 0f;
        float delta = 0.02f;
        while (true)
        {
            // Each step waits on a cached yield instruction and advances by a fixed amount, not by
            // the real elapsed time.
            yield return YieldCache._waitForSeconds0_02;

            if (scalingUp)
            {
                currentValue += delta * speed;
                float height = currentValue * 0.3f;
                var offset = new Vector3(0f, height, 0f);
                mapToUse.SetTransformMatrix(tilePos, Matrix4x4.Translate(offset));

                if (currentValue >= 1f) scalingUp = false;
            }
            else
            {
                currentValue -= delta * speed;
                float height = currentValue * 0.3f;
                var offset = new Vector3(0f, height, 0f);
                mapToUse.SetTransformMatrix(tilePos, Matrix4x4.Translate(offset));

                if (currentValue <= 0f) break;
            }
        }
    }

    /// <summary>
    /// Creates the planted seed object, both empty plots and when grown crops
    /// Puts data in tile for future use
    /// </summary>
    /// <param name="tile"></param>
    /// <param name="data"></param>
    /// <param name="placementPos"></param>
    public void CreateSeedObject(ref FarmTileData tile, PlantData data, Vector3 placementPos,
        bool isPlant, float delta, bool isForest = false, Transform parentTransform = null, bool placedByDrone = false, bool fromSave = false)
    {
        //Ref Obs
        PlantDataHolder instantiatedPlant = PlantDataHolder.Instantiate( prefabSeedRef);

        // The save manager is resolved lazily because it is needed below for the tutorials and the
        // water field tile.
        if(saveManager == null)
            saveManager = SaveManager.instance != null ? SaveManager.instance : FindAnyObjectByType<SaveManager>();

        var seed = instantiatedPlant.obRef;
        seed.name = data.name + (isPlant ? " Plant" : " Weed");

        var spriteRenderer = instantiatedPlant.renderRef;

        // New objects start on the first growth sprite; CreateGrownPlant replaces it afterwards.
        spriteRenderer.sprite = data.growthSprites[0];

        var transform = instantiatedPlant.transRef;
        transform.position = placementPos;

        if (parentTransform != null)
            transform.SetParent(parentTransform);
            
        instantiatedPlant.transRef = transform;
        // The cached position is taken before the random offset below, so it and the position
        // lists hold the unjittered placement point.
        instantiatedPlant.position = transform.position;
        
        instantiatedPlant.dataRef = tile;
        instantiatedPlant.isWeed = !isPlant;

            // Forest plants are tracked only while the main menu is inactive; in that case they
            // land in no list at all.
            if (!isForest)
            {
                allPlants.Add(instantiatedPlant);
                tran_allPlants.Add(transform);
                pos_allPlants.Add(placementPos);
            }
            else if (!mainMenu.gameObject.activeSelf)
            {
                plantsInForest.Add(instantiatedPlant);
                tran_plantsInForest.Add(transform);
                pos_plantsInForest.Add(placementPos);
            }

        // Random.value above 0.8 flips roughly one object in five.
        if (Random.value > 0.8f)
            spriteRenderer.flipX = true;
        float scale = Random.Range(0.95f, 1.05f);
        // The base scale varies from 0.95 to 1.05. A new placement starts at 75% of it (1.0
        // becomes 0.75) and the bounce coroutine receives the full value; loaded objects start at
        // full size.
        transform.localScale = (fromSave ? scale : scale * 0.75f) * Vector3.one;

        // The jitter is up to 0.1 units on each axis, so rows of crops do not line up exactly.
        Vector3 offset = new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0f);
        transform.position += offset;

        if (isPlant)
        {
            tile.objectTrans = transform;
            tile.gameObRef = seed;
            tile.objectRef = spriteRenderer;
            tile.cropData = data;
            tile.producedXTimes = 0;
            // Planting resets the production count and refills the regrowths from the plant data.
            tile.regrowthsLeft = data.regrowthStages;

            // Planting on a pond turns the cell into a water field. The pond water layer goes, the
            // water field layer and farm tile are set, and the pond bookkeeping is cleared, while
            // isWaterTile stays true.
            if (tile.isPond)
            {
                tile.isPond = false;
                Vector3Int tilePos = (Vector3Int)tile.tilePos;
                waterTilemap.SetTile(tilePos, null);
                waterFieldTilemap.SetTile(tilePos, waterFieldTileRef.waterLayerTile);
                farmTilemap.SetTile(tilePos, saveManager.waterFieldTile); 
                if(tile.buildingData == null)
                    tile.isDetailed = false; 
                if (waterTiles.Remove(tile)) CheckForShorelineTiles();
                PondDetailManager.Instance.RemovePondTile(tilePos);
                ReScan(tilePos);
            }
        }
        else
        {
            tile.weedObjectRef = spriteRenderer;
            tile.weedData = data;
        }

        if (!fromSave)
        {
            if (isPlant && !isForest 
                && audioManagerSet)
            {
                AudioClip[] plantingClips = audioManager.tos;
                // Drone plantings pass the seed object as the sound source override; manual
                // plantings pass null.
                GameObject source = placedByDrone ? seed : null;
                audioManager.PlayAudio_SoundEffect(plantingClips[Random.Range(0, plantingClips.Length)], 1.2f, "plant_place", source_override:source);
            }
            
            StartCoroutine(ScalePlantBounce(transform, scale));
            // The transform is recorded so the running bounce coroutines can be tracked.
            scaleBounceRoutines.Add(transform);
            CursorShowHeldItem(delta); 
        }

        // The first farm planting after start ends the first tutorial and schedules the seed popup
        // 5 seconds later, unless seedTutorialPart1 is already set.
        if (!isForest && started & isPlant)
        {
            saveManager.tutorials[0].currentlyActive = false;
            saveManager.tutorials[0].finished = true;
            TutorialHandler.instance.StopTutorial();
            if (!seedTutorialPart1)
            {
                Invoke(nameof(SeedPopupTutorial), 5f);
            }
                
        }
        
        if(!isPlant)
        {
            if(IsWeedableCheck(tile))
            {
                trackedJobs.Add(new TrackingJob()
                {
                    positionOfJob = tile.tilePos, 
                    task = PossibleTasks.Weed, 
                    tileRef = tile
                }); 
            }
        }
        else
        {
            // The plant job is checked against the current plantToPlant field, not the data passed
            // in.
            if (IsPlantable(tile, plantToPlant))
            {
                trackedJobs.Add(new TrackingJob()
                {
                    positionOfJob = tile.tilePos, 
                    task = PossibleTasks.Plant, 
                    tileRef = tile
                });
            }
        }
    }

    /// <summary>
    /// Creates the object, plants it, then sets growth to a fraction of growthTimeInSeconds. A
    /// forceGrowthAmount of 0 means a random fraction from 0.7 to 0.99, so 0.8 with a 100 s growth
    /// time gives 80 s. The sprite picked by SetGrowthSprite then goes on the plant or weed
    /// renderer.
    /// </summary>
    public void CreateGrownPlant(FarmTileData tile, PlantData data, Vector3 placementPos,
        bool isPlant, float delta, bool isForest = false, Transform parentTransform = null, float forceGrowthAmount = 0f, bool fromSave = false)
    {
        CreateSeedObject(ref tile, data, placementPos, isPlant, delta, isForest, parentTransform, false, fromSave);
        PlantSeed(tile.tilePos, tile, fromSave);
        var amount = forceGrowthAmount == 0f ?  Random.Range(0.7f, 0.99f) : forceGrowthAmount;
        if (isPlant)
        {
            tile.growthAmount = amount * data.growthTimeInSeconds; 
        }
        else
        {
            tile.weedGrowth = amount * data.growthTimeInSeconds;
        }

        var newGrowth = SetGrowthSprite(tile, !isPlant, data.producer, out _);

        if (isPlant) tile.objectRef.sprite = newGrowth;
        else tile.weedObjectRef.sprite = newGrowth;
    }
    #endregion 

    #region ItemHandling
    /// <summary>
    /// Goes through and adds keys for translating string names correctly for each language
    /// </summary>
    /// <param name="itemRef"></param>
    /// <param name="baseStr"></param>
    /// <param name="part2Str"></param>
    public static void ReturnBaseNSecondaryTranslateKeys(Item itemRef, out string baseStr, out string part2Str)
    {
        // The outputs stay empty strings for a null item, or if an exception is thrown before the
        // base key is built.
        baseStr = "";
        part2Str = "";

        if (itemRef == null)
        {
            return;
        }

        try
        {
            string itemNameLower = itemRef.itemName.ToLower(); //Needs to be lower case or else if item is switched, shift key turns off lower caps
            bool isPlantable = itemRef.forPlanting;
            bool isSapling = false;
            if (isPlantable && itemNameLower.Contains("sapling"))
            {
                isSapling = true;
            }

            bool isSunflower = isPlantable && itemNameLower.Contains("sunflower");

            bool isCreatable = itemRef.forCrafting;
            bool isJuice = false;
            bool isJam = false;
            bool isJelly = false;
            // Juice, jam and jelly are detected only for craftable or created items, and "jam
            // tart" does not count as jam.
            if (isCreatable || itemRef.created)
            {
                isJuice = itemNameLower.Contains("juice");
                isJam = itemNameLower.Contains("jam") && !itemNameLower.Contains("jam tart");
                isJelly = itemNameLower.Contains("jelly");
            }

            // The pattern strips "seed", "sapling", spaces, "jelly", "juice", and "jam" unless it
            // is followed by optional whitespace and "tart". "strawberry jam" becomes
            // "item.strawberry", while "jam tart" becomes "item.jamtart".
            string adjustedItemNameLower =
                Regex.Replace(
                    itemNameLower,
                    "seed|sapling| |jelly|jam(?!\\s*tart)|juice", "", RegexOptions.IgnoreCase);

            baseStr = "item." + adjustedItemNameLower;
            part2Str = "";

            // Precedence: a plantable that is not a sunflower gets the sapling or seed label;
            // otherwise a craftable item gets juice, then jelly, then jam. A created item that is
            // not craftable, such as "apple juice", ends as "item.apple" with no second key.
            if (isPlantable && !isSunflower) //Sunflowers get a default because their name replicates seed
            {
                part2Str = isSapling ? "label.sapling" : "label.seed";
            }
            else
            {
                if (isCreatable)
                {
                    if (isJuice)
                    {
                        part2Str = "label.juice";
                    }
                    else if (isJelly)
                    {
                        part2Str = "label.jelly";
                    }
                    else if (isJam)
                    {
                        part2Str = "label.jam";
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Errors are logged rather than thrown, so callers always get usable, possibly empty,
            // out values.
            Debug.LogError("Error getting translation keys: " + e.Message);
        }
    }
    
    public void ReturnCosmeticTranslateKeys(CosmeticData cosmeticRef, out string baseStr, out string part2Str)
    {
        // Cosmetic keys only lowercase the name; spaces are kept and no second key is produced.
        string cosmeticNameLower = cosmeticRef.cosmeticName.ToLower();
        baseStr = "cosmetic." + cosmeticNameLower;
        part2Str = "";
    }
    
    public string ReturnKeyTranslation(string key, TMP_Text textRef, out Translator translator)
    {
        //Translate Text
        var translatorHolder = textRef.gameObject.GetComponent<Translator>();
        // An existing Translator is reused so repeated calls do not stack components on the same
        // text object.
        translator = translatorHolder != null ? translatorHolder : textRef.gameObject.AddComponent<Translator>();
        translator.storeBaseKey = key; 
        // The second key is cleared so that a key left over from an earlier item is not appended.
        translator.partTwoKey = "";
        
        return translator.storeBaseKey;
    }
    
    /// <summary>
    /// When item updated, this reassigns the keys for translating custom objects
    /// </summary>
    /// <param name="itemRef"></param>
    /// <param name="textRef"></param>
    /// <returns></returns>
    public string ReturnItem(Item itemRef, TMP_Text textRef, out Translator translator)
    {
        // Same reuse pattern as ReturnKeyTranslation but with item keys; only the base key is
        // returned, and the second key lives on the translator.
        ReturnBaseNSecondaryTranslateKeys(itemRef, out string baseStr, out string part2Str);

        //Translate Text  
        var translatorHolder = textRef.gameObject.GetComponent<Translator>();
        translator = translatorHolder != null ? translatorHolder : textRef.gameObject.AddComponent<Translator>();
        translator.storeBaseKey = baseStr;
        translator.partTwoKey = part2Str;
       
        return translator.storeBaseKey;
    }
    
    public string ReturnItemBaseName(Item itemRef)
    {
        // Unlike the regex version, this keeps juice, jam and jelly in the key, so "Apple Juice"
        // yields "item.applejuice" here but "item.apple" there.
        string noExceptBase = itemRef.itemName.ToLower().Replace("seed", "").Replace("sapling", "").Replace(" ", "");
        
        return "item." + noExceptBase;
    }
    
    /// <summary>
    /// Builds one inventory slot under the scroll content and wires its buttons, translation and
    /// visibility from the stack it shows.
    /// </summary>
    private void AddItemDisplayToInventory(InventoryItem item, int i)
    {
        //Ref Obs
        
        GameObject slot = Instantiate(prefabItemSlotDisplay, inventoryScrollable.transform);
        InventorySlotRefHolder refHolder = slot.GetComponent<InventorySlotRefHolder>();

        var overlay = refHolder.overlay;
        var valueText = refHolder.valueText;
        var sellButton = refHolder.button;
        var nameText = refHolder.nameText;
        var amountText = refHolder.amountText;
        var amountShadowText = refHolder.amountShadowText;
        var image = refHolder.image;
        
        var itemRef = item.itemRef;

        // Once the game has started, a plantable item joins availableSeeds if no entry shares its
        // item reference.
        if (started && itemRef.forPlanting)
        {
            if (availableSeeds.Find(x => x.itemRef == itemRef) == null)
            {
                availableSeeds.Add(item);
            }
        }

        image.sprite = itemRef.displaySpriteUI != null ? itemRef.displaySpriteUI : itemRef.displaySprite;

        int itemAmount = item.amountInStack;
        // The rounded number goes to the main amount text and the returned sub string to the
        // shadow text.
        string property_numberStr = RoundItemAmount(itemAmount, out string property_subStr);
        
        amountText.SetText(property_numberStr);
        amountShadowText.SetText(property_subStr);

        // The lambda captures this stack, so the sell button always sells the item this slot was
        // built for.
        sellButton.onClick.AddListener(() => { SellItem(item); });
        var sellTranslate = sellButton.AddComponent<Translator>();
        sellTranslate.storeBaseKey = "ui.sell";

        // The displayed price is the per-item set value when setValueViaItem is on, otherwise the
        // base value.
        var val = (itemRef.setValueViaItem) ? itemRef.itemSetValue : itemRef.value;
        valueText.text = val.ToString();

        // A usable plantable gets a slot-wide button that selects it, and the hover forwards its
        // clicks to that button. Only the first linked plant decides whether the water plant label
        // shows.
        if (itemRef.usable && itemRef.forPlanting)
        { 
            var tilledButton = slot.AddComponent<Button>();
            tilledButton.onClick.AddListener(() => { SelectPlant(item); });
            refHolder.slotHoverRef.buttonToInvokeOnClickOfAboveHover = tilledButton;

            if (itemRef.linkedPlant[0].isWaterPlant)
            {
                refHolder.waterPlantLabel.SetActive(true);
            }
        }
        
        // A building item with a linked building gets its own button; if an item is both plantable
        // and a building, this later assignment is the one the hover forwards to.
        if (itemRef.forBuilding)
        {
            if (itemRef.linkedBuilding != null)
            {
                var buildingButton = slot.AddComponent<Button>();
                buildingButton.onClick.AddListener(() => SelectBuilding(itemRef.linkedBuilding));
                
                refHolder.slotHoverRef.buttonToInvokeOnClickOfAboveHover = buildingButton;
            }
        }

        // The hover component is added only once per slot.
        if (refHolder.hoverRef == null)
        {
            refHolder.hoverRef = image.AddComponent<ButtonHover>();
            refHolder.hoverRef.scaleTarget = 0.05f;
        }

        ReturnBaseNSecondaryTranslateKeys(itemRef, out string baseStr, out string part2Str);
        
        // The main translator shows the item keys with the stack size appended, so a stack of 12
        // reads " (12)"; it is set to the hover-only mode.
        Translator translator = refHolder.mainTranslator;
        translator.inventoryItemRef = item;
        translator.inventoryItemAssigned = true;
            
        translator.onlyHover = true;
        translator.storeBaseKey = baseStr;
        translator.partTwoKey = part2Str;
        translator.appendedString = $" ({itemAmount})";
        translator.ReloadKey();
        
        // The stack keeps references to its slot, transform and holder so later amount changes can
        // update this slot directly.
        item.slotRef = slot;
        item.slotRectRef = slot.transform as RectTransform;
        item.hold = refHolder;
        refHolder.slotHoverRef.inventorySellUnderlayOb = overlay.gameObject;
        
        //add to top (show newest)
        slot.transform.SetAsFirstSibling();

        // When the open tab matches the item type, or tab 0 is selected, the slot is shown. A sort
        // is scheduled 0.1 s later unless one is already pending, so many additions in a row sort
        // only once.
        if (openInventory)
        {
            if ((int)itemRef.itemType == inventoryTabSelected || inventoryTabSelected == 0)
            {
                if (sortHandler == null)
                {
                    sortHandler = SortingHandler.instance != null
                        ? SortingHandler.instance
                        : FindAnyObjectByType<SortingHandler>();
                }

                if (sortHandler != null)
                {
                    if (!sortHandler.IsInvoking(nameof(SortingHandler.SortInventoryItems)))
                        sortHandler.Invoke(nameof(SortingHandler.SortInventoryItems), 0.1f);
                }

                if (item.canvasRef == null)
                {
                    item.canvasRef = item.slotRef.GetComponent<CanvasGroup>();
                }

                item.canvasRef.alpha = 1f;
                item.canvasRef.interactable = true;
                item.canvasRef.blocksRaycasts = true;
                return;
            }
        }

        // Otherwise the slot starts hidden and is flagged as not visible.
        if (slot.activeSelf)
        {
            item.isVisible = false;
            slot.SetActive(false);
        }
    }


    #endregion

    #region ShopSectionHandling
    
    //Amount To Sell Handling
    public void ChangeAmountToSell(int amount)
    {
        // The amount is clamped to at least 1 with no upper limit; 5 plus -10 gives -5, which
        // becomes 1.
        amountOfItemsToSell += amount;
        if (amountOfItemsToSell < 1)
        {
            amountOfItemsToSell = 1;
        }

        amountToSellText.text = amountOfItemsToSell.ToString();
        CheckSellValueButtons();
    }

    /// <summary>
    /// Each button index stays interactable only while the amount exceeds its threshold of 100, 10,
    /// 5 or 1. With 7, indexes 2 and 3 are on and 0 and 1 are off.
    /// </summary>
    private void CheckSellValueButtons()
    {
        if (amountOfItemsToSell > 100)
            sellValueButtons[0].interactable = true;
        else
            sellValueButtons[0].interactable = false;

        if (amountOfItemsToSell > 10)
            sellValueButtons[1].interactable = true;
        else
            sellValueButtons[1].interactable = false;

        if (amountOfItemsToSell > 5)
            sellValueButtons[2].interactable = true;
        else
            sellValueButtons[2].interactable = false;

        if (amountOfItemsToSell > 1)
            sellValueButtons[3].interactable = true;
        else
            sellValueButtons[3].interactable = false;
    }

    //Amount To Buy Handling
    public void ChangeAmountToBuy(int amount)
    {
        // Same clamp as the sell amount: never below 1 and no upper bound.
        amountOfItemsToBuy += amount;

        if (amountOfItemsToBuy < 1)
        {
            amountOfItemsToBuy = 1;
        }

        amountToBuyText.text = amountOfItemsToBuy.ToString();
        CheckBuyValueButtons();
    }

    /// <summary>
    /// Mirrors the sell thresholds for the buy buttons; index 0 needs more than 100 and index 3
    /// more than 1.
    /// </summary>
    private void CheckBuyValueButtons()
    {
        if (amountOfItemsToBuy > 100)
            buyValueButtons[0].interactable = true;
        else
            buyValueButtons[0].interactable = false;

        if (amountOfItemsToBuy > 10)
            buyValueButtons[1].interactable = true;
        else
            buyValueButtons[1].interactable = false;

        if (amountOfItemsToBuy > 5)
            buyValueButtons[2].interactable = true;
        else
            buyValueButtons[2].interactable = false;

        if (amountOfItemsToBuy > 1)
            buyValueButtons[3].interactable = true;
        else
            buyValueButtons[3].interactable = false;
    }

    /// <summary>
    /// Every slot is made interactable and fully opaque. The loop reads shopSlots by the same index
    /// as shopItems, so both lists must line up and shopSlots must be at least as long.
    /// </summary>
    private void CheckAllShopItemsPurchasable()
    {
        int count = shopItems.Count;
        for (int i = 0; i < count; i++)
        {
            SlotCheck shopInfo = shopItems[i];
            int cost = shopInfo.cost;

            var shopSlot = shopSlots[i];
            Button sellButton = shopSlot.GetComponent<Button>();
            if (sellButton != null) sellButton.interactable = true;
            
            CanvasGroup group = shopSlot.GetComponent<CanvasGroup>();
            if (group != null) group.alpha = 1;
        }
    }

    #endregion        
}
