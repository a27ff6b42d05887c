/*
 * Runs the Manager's per-frame work: it advances crop, weed and water timers on every farm tile,
 * grows the menu trees, tracks the mouse against the world and the UI, recolors objects for the
 * layer-sorting view, and handles two-click destruction with refunds. Mouse data moves in a chain.
 * Update_MouseSetterPart1 stores the previous and current positions, Update_MouseDetailSetter
 * compares them to decide whether to hit-test the UI again, and Update_HovererTileChangeHandler
 * turns mousePos into a tile and refreshes hoveredData when that tile changes.
 * Update_DestructionHandler reads hoveredData and sortingGroup. The Remove* helpers refund the
 * item's cost to GoldCurrency (tree taps excepted), clear tilemaps and FarmTileData flags, and can
 * call ReScan. Fields such as selectedTile, selectedTilePos, selectedBuilding, sorted and within
 * carry state from one frame to the next.
 */
using Autofill.Runtime;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using IEnumerator = System.Collections.IEnumerator;
using Random = UnityEngine.Random;
using TMP_Text = TMPro.TMP_Text;
using System;
using System.Collections.Generic;
using System.Collections;

public partial class Manager : MonoBehaviour
{

    /// <summary>
    /// Advances every farm cell by delta seconds. Unlocked tiles grow only when watered or on a
    /// water field, scaled by fertilizer quality, and they also evaporate water and can roll for
    /// weeds. Locked tiles grow at a fixed slow rate until fully grown.
    /// </summary>
    private void Update_PlantGrowthHandler(float delta)
    {
        // Without loaded tile data there is nothing to advance, so the whole pass is skipped.
        if (tileData == null)
        {
            return;
        }

        // Cell bounds have exclusive max values, so the loops below visit xMin..xMax-1 and
        // yMin..yMax-1, covering every cell the farm tilemap spans.
        var bounds = farmTilemap.cellBounds;
        int xMin = bounds.xMin;
        int yMin = bounds.yMin;
        int xMax = bounds.xMax;
        int yMax = bounds.yMax;

        for (int x = xMin; x < xMax; x++)
        {
            for (int y = yMin; y < yMax; y++)
            {
                // Cells inside the bounds can have no FarmTileData. Those are skipped, as are
                // tiles with no cropData.
                var tData = GetFarmTileAt(x, y);
                if (tData == null)
                {
                    continue;
                }

                bool isPlanted = tData.isPlanted;
                bool isWatered = tData.isWatered;
                var cropData = tData.cropData;

                if (cropData == null)//nothing planted here
                {
                    continue;
                }
                // The renderer is used only when SetGrowthSprite reports a sprite change. The
                // harvest-ready swap in the non-producer branch also checks it for null first.
                SpriteRenderer plantRenderer = tData.objectRef;

                if (!tData.locked)
                {
                    // True for water tiles that are not ponds. These count as watered for growth
                    // and skip both the dirt check and the weed logic below.
                    bool isWaterPond = tData.isWaterTile && !tData.isPond;

                    if (!isWaterPond)
                    {
                        // Any other tile must be dirt to grow. Dirt covered by a building
                        // continues only when that building's data is a TreeTap, so a tapped tree
                        // keeps growing under its tap.
                        if (!tData.isDirt)
                        {
                            continue;
                        }
                        else if (tData.isOccupied)
                        {
                            var buildingRef = tData.buildingData;
                            if (buildingRef == null)
                            {
                                continue;
                            }

                            var btData = buildingRef.data;
                            if (btData == null ||
                                btData.specialBuildingType != SpecialBuildingType.TreeTap)
                            {
                                continue;
                            }
                        }

                    }

                    // Neutral defaults for unfertilized tiles: normal weed odds, normal growth
                    // speed and normal evaporation speed.
                    float weedChance = 1f;
                    
                    float growthMultiplier = 1f;
                    float fertilizerUseMultiplier = 1f;

                    // Example: with highQuality fertilizer, growth runs twice as fast, weeds
                    // appear at 0.6 times the base rate, and dry soil evaporates at half speed.
                    // lowQuality speeds growth only by 1.16 but raises weed odds by 1.33.
                    if (tData.isFertilized)
                    {
                        var fertType = tData.fertilizerData.data.linkedItem.fertilizerType;
                        if (fertType == FertilizerType.lowQuality)
                        {
                            growthMultiplier = 1.16f;
                            weedChance = 1.33f;
                            fertilizerUseMultiplier = 0.90f;
                        }
                        else if (fertType == FertilizerType.mediumQuality)
                        {
                            growthMultiplier = 1.5f;
                            weedChance = 1f;
                            fertilizerUseMultiplier = 0.75f;
                        }
                        else if (fertType == FertilizerType.highQuality)
                        {
                            growthMultiplier = 2f;
                            weedChance = 0.6f;
                            fertilizerUseMultiplier = 0.50f;
                        }
                    }

                    // Growth advances only on planted tiles that are watered or sit on a water
                    // field. Dry planted tiles stay frozen, and only their weed timer keeps
                    // running.
                    if (isPlanted && (isWatered || isWaterPond))//plant is planted and watered
                    {
                        // Producer crops go through two stages. First growthAmount reaches
                        // growthTimeInSeconds, then produceTime reaches produceTimeInSeconds. Only
                        // at the end of the second stage are isProducable and wasFullGrown both
                        // set.
                        if (cropData.producer)
                        {
                            // Once grown, the tile is marked harvestable every frame. produceTime
                            // keeps accumulating until the produce threshold is met or
                            // isProducable is already true.
                            if (tData.growthAmount >= cropData.growthTimeInSeconds)
                            {
                                tData.isHarvestable = true;

                                if (!tData.isProducable)
                                {
                                    // The produce timer is not scaled by fertilizer or weeds.
                                    // Example: produceTimeInSeconds = 30 needs 30 seconds of
                                    // watered time after full growth.
                                    if (tData.produceTime >= cropData.produceTimeInSeconds)
                                    {
                                        tData.isProducable = true;
                                        tData.wasFullGrown = true;
                                        //full harvestable now and ready to produce
                                    }
                                    else
                                    {
                                        tData.produceTime += delta;
                                        Sprite newSprite = SetGrowthSprite(tData, false, true, out var changeSprite);
                                        if (changeSprite)
                                        {
                                            plantRenderer.sprite = newSprite;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Example: delta 0.1 with highQuality fertilizer (2) adds 0.2. If
                                // a weed is present, the 0.5 factor halves that to 0.1.
                                tData.growthAmount += delta * (tData.isWeed ? 0.5f : 1) * growthMultiplier;
                                Sprite newSprite = SetGrowthSprite(tData, false, true, out var changeSprite);
                                if (changeSprite)
                                {
                                    plantRenderer.sprite = newSprite;
                                }

                                // Checked again right after the increment, so isProducable is set
                                // in the same frame the growth threshold is crossed.
                                if (tData.growthAmount >= cropData.growthTimeInSeconds)
                                {
                                    tData.isProducable = true;
                                }
                            }
                        }
                        else
                        {
                            // A non-producer that is fully grown and still harvestable needs no
                            // further work, so the frame skips its weed and water handling too.
                            if (tData.wasFullGrown && tData.isHarvestable)
                            {
                                continue;
                            }

                            if (tData.growthAmount >= cropData.growthTimeInSeconds)
                            {
                                // The isHarvestable guard makes the final sprite swap and the
                                // achievement attempt happen once, on the first frame at or past
                                // the growth time.
                                if (!tData.isHarvestable && plantRenderer != null)
                                {
                                    Sprite newSprite = SetGrowthSprite(tData, false, false, out var changeSprite);
                                    if (changeSprite)
                                    {
                                        plantRenderer.sprite = newSprite;
                                    }
                                    
                                    tData.isHarvestable = true;
                                    if (cropData.isWaterPlant)
                                    {
                                        TryForceUnlockAchievement("WATERPLANT");
                                    }
                                }
                            }
                            else
                            {
                                // Same growth formula as the producer branch: delta scaled by 0.5
                                // when weeded and by the fertilizer growth multiplier.
                                tData.growthAmount += delta * (tData.isWeed ? 0.5f : 1) * growthMultiplier;

                                Sprite newSprite = SetGrowthSprite(tData, false, false, out var changeSprite);
                                if (changeSprite)
                                {
                                    plantRenderer.sprite = newSprite;
                                }
                            }
                        }
                    }
                    else if (!isPlanted && isWatered && !isWaterPond && !rainy)//if the ground is watered and not rainy
                    {
                        // Only dry, unplanted soil loses water, and only when it is not raining.
                        // Example: 10 seconds of evaporation time with highQuality fertilizer
                        // (0.5) lasts 20 seconds. At zero or below, ResetTileWater dries the tile.
                        tData.waterEvaporationTime -= delta * fertilizerUseMultiplier;

                        if (tData.waterEvaporationTime <= 0)
                        {
                            ResetTileWater(tData);
                        }
                    }

                    // Weeds can appear on any unlocked tile except water fields.
                    if (!isWaterPond)
                    {
                        if (!tData.isWeed)
                        {
                            // The roll happens once per check interval rather than every frame.
                            // After a failed roll the timer is reset to 2 seconds, so the odds are
                            // per check, not per frame.
                            if (tData.timeSinceWeedCheck <= 0)
                            {
                                // Base chance per check is 0.00075. With highQuality fertilizer it
                                // becomes 0.00075 * 0.6 = 0.00045, and with lowQuality it becomes
                                // about 0.001.
                                if (UnityEngine.Random.value < 0.00075f * weedChance)
                                {
                                    tData.isWeed = true;

                                    // A random entry from allPossibleWeeds is spawned at the
                                    // tile's centre, offset by half a cell from its integer
                                    // position.
                                    CreateSeedObject(ref tData,
                                    allPossibleWeeds[UnityEngine.Random.Range(0, allPossibleWeeds.Count)],
                                    (Vector2)tData.tilePos + new Vector2(0.5f, 0.5f), false,
                                    delta, false, null);
                                }
                                else
                                {
                                    // The timer is not re-armed after a successful roll, because
                                    // isWeed is now true and the weed branch takes over from the
                                    // next frame.
                                    tData.timeSinceWeedCheck = 2;
                                }
                            }
                            else
                            {
                                tData.timeSinceWeedCheck -= delta;
                            }
                        }
                        else
                        {
                            // Weed growth is unscaled real time, separate from the crop's
                            // growthAmount, and its sprite is driven through the weed flag of
                            // SetGrowthSprite.
                            tData.weedGrowth += delta;

                            Sprite newSprite = SetGrowthSprite(tData, true, false, out var changeSprite);
                            if (changeSprite)
                            {
                                tData.weedObjectRef.sprite = newSprite;
                            }
                        }
                    }
                }
                else
                {
                    // Locked tiles skip watering, fertilizer and weeds entirely. They keep growing
                    // at a twentieth of real time until wasFullGrown is set.
                    if(!tData.wasFullGrown)
                    {
                        // Example: 20 seconds of delta adds 1 second's worth of growth.
                        tData.growthAmount += delta / 20;

                        Sprite newSprite = SetGrowthSprite(tData, false, false, out var changeSprite);
                        if (changeSprite)
                        {
                            plantRenderer.sprite = newSprite;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Grows the trees in menuTreeData at the same twentieth-speed rate as locked tiles. Entries
    /// that are null, fully grown or without crop data are skipped.
    /// </summary>
    private void Update_MenuGrowthHandler(float delta)
    {
        if (menuTreeData == null)
        {
            return;
        }

        int Count = menuTreeData.Count;
        if (Count <= 0)
        {
            return;
        }

        for (int index = 0; index < Count; index++)
        {
            var tData = menuTreeData[index];
            if (tData == null)
            {
                continue;
            }
            else if (tData.wasFullGrown)
            {
                continue;
            }
            if (tData.cropData == null)
            {
                continue;
            }

            // Example: a menu tree needing 60 growth seconds takes 1200 real seconds here.
            tData.growthAmount += delta / 20;

            // The trailing true is passed only from this menu call, distinguishing menu trees from
            // farm tiles in SetGrowthSprite.
            Sprite newSprite = SetGrowthSprite(tData, false, false, out var changeSprite, true);
            if (changeSprite)
            {
                tData.objectRef.sprite = newSprite;
            }
        }
    }

    /// <summary>
    /// Samples the screen mouse and projects it into the world. It toggles the software and
    /// hardware cursors as the pointer enters or leaves the game view, and pushes the world
    /// position to the grid and fade shaders.
    /// </summary>
    public void Update_MouseSetterPart1()
    {
        bool isMobile = false;

        // The previous positions are stored before being overwritten, so Update_MouseDetailSetter
        // can detect movement by comparing the two screen positions.
        previousMousePos = mousePos;
        mouse_PrevSCRPos = mouse_SCRPos;

        mouse_SCRPos = isMobile ? (Vector3)lastMousePosMobile : Input.mousePosition;

        // When the projection finds nothing, mousePos keeps its last world value. Hover and shader
        // logic then continue from the last point inside the game.
        bool hitSomething = CameraUtil.TryScreenToWorldPoint(mainCamera, mouse_SCRPos, 1, out Vector3 hitPos);
        if(hitSomething)
        {
            mousePos = hitPos;
            // Flattened to z = 0 so tile flooring and shader distances work in the 2D plane.
            mousePos.z = 0;

            if (!isMobile)
            {
                // The within flag makes cursor switching happen once per entry and once per exit,
                // instead of every frame.
                if (within == false)
                {
                    if (Cursor.visible)
                    {
                        Cursor.visible = false;
                    }

                    if (cursor == null)
                    {
                        cursor = CursorHandler.instance == null ? FindFirstObjectByType<CursorHandler>() : CursorHandler.instance;
                    }
                    cursor.CursorHidden(false);

                    if (cursor != null)
                    {
                        cursor.CheckHarwareCursor(false);
                    }
                    
                    within = true;
                }
            }

            // Resetting mouseWasOutside lets the next exit fire the un-hover check again.
            mouseOutsideGame = false;
            mouseWasOutside = false;
        }
        else
        {
            if (isMobile == false)
            {
                if (within == true)
                {
                    if (Cursor.visible == false)
                    {
                        Cursor.visible = true;
                    }

                    if (cursor == null)
                    {
                        cursor = CursorHandler.instance == null ? FindFirstObjectByType<CursorHandler>() : CursorHandler.instance;
                    }
                    cursor.CursorHidden(true);

                    if (cursor != null)
                    {
                        cursor.CheckHarwareCursor(true);
                    }
                    
                    within = false;
                }
            }

            mouseOutsideGame = true;

            // CheckStoredHoverToUnHover runs only on the first frame outside the game, not on
            // every frame the pointer stays out.
            if (mouseWasOutside == false)
            {
                mouseWasOutside = true;
                CheckStoredHoverToUnHover();
            }
        }

        // Both materials receive the same world position every call, including the frozen value
        // while the pointer is outside.
        gridMaterial.SetVector("_MousePos", mousePos);
        fadeAroundMouseMaterial.SetVector("_MousePos", mousePos);
    }
    /// <summary>
    /// Sets mouseMoved from the screen positions stored by Update_MouseSetterPart1. The UI hit test
    /// runs only when the mouse moved.
    /// </summary>
    private void Update_MouseDetailSetter()
    {
        if (mouse_SCRPos != mouse_PrevSCRPos)
        {
            mouseMoved = true;
        }
        else
        {
            mouseMoved = false;
            // mouseOverUI and mouseOverTransparentUI keep their last values while the mouse is
            // still.
            return;// no need to check if the mouse didnt move
        }

        // When the pointer is not over UI, any stored in-world hovered UI is dropped.
        // mouseOverTransparentUI then becomes true only while such an element is still recorded.
        mouseOverUI = UIHitTest.IsPointerOverUI(mouse_SCRPos);

        if (!mouseOverUI) //if the mouse isnt over ui then remove anything stored in inWorldHoveredUI
        {
            if (inWorldHoveredUI != null)
            {
                inWorldHoveredUI = null;
            }
        }

        mouseOverTransparentUI = inWorldHoveredUI != null;
    }
    /// <summary>
    /// Converts mousePos to a tile coordinate and triggers the tile-change work only when that
    /// coordinate differs from lastHoveredTile.
    /// </summary>
    private void Update_HovererTileChangeHandler()
    {
        // Floor is used rather than an int cast, so negative positions map to the right cell.
        // Example: x = -0.3 floors to -1, where a cast would give 0 and merge two cells.
        currentHover = new Vector2Int((int)System.Math.Floor(mousePos.x), (int)System.Math.Floor(mousePos.y));

        if (currentHover.x != lastHoveredTile.x || currentHover.y != lastHoveredTile.y)
        {
            //mouse is hovering onto a new tile that is not the last part of the CheckTile Function
            CheckTileChange_Inner();

            // Signals that drag logic needs a fresh check because the hovered tile changed.
            subDragAbleToCheck = true;
        }
    }
    /// <summary>
    /// Refreshes hoveredData for the new tile, restarts the highlighter's scale animation at 0.8,
    /// and runs CheckTile. Any exception is logged with its message and not rethrown.
    /// </summary>
    private void CheckTileChange_Inner()
    {
        try
        {
            // Updated first, so if CheckTile throws, the same tile is not retried every frame.
            lastHoveredTile = currentHover;
            hoveredData = GetFarmTileAt(currentHover.x, currentHover.y);

            // Starting at 0.8 with the timer at zero gives the highlighter a fresh pop for each
            // new tile.
            currentHighScale = 0.8f;
            highlighterObject.transform.localScale = Vector3.one * currentHighScale;
            highScaleTimer = 0;

            CheckTile();
        }
        catch(Exception e)
        {
            Debug.LogError("CheckTileChangeInner() : Error, " + e.Message);
        }
    }

    /// <summary>
    /// While sorting is on, the active layer (0 dirt, 1 floor, 2 buildings) is shown at full alpha
    /// and everything else is dimmed to 0.1. When sorting turns off, normal colors are restored
    /// once.
    /// </summary>
    private void Update_SortingLayerHandler()
    {
        if(sorting == true)
        {
            // A change of sortingGroup clears sorted, so the recolor below runs again for the new
            // layer.
            if(prevSortGroup != sortingGroup)
            {
                sorted = false;
                prevSortGroup = sortingGroup;
            }

            if (!sorted)
            {
                // Clearing wasSorting arms the one-time restore in the else branch for when
                // sorting is switched off.
                wasSorting = false;
                popup_sortChanged = true;

                // Values above 2 are clamped to the buildings layer, and the label is refreshed to
                // match.
                if (sortingGroup > 2)
                {
                    sortingGroup = 2;
                    SetSortingLayerText();
                }

                // Dirt layer: plants, buildings and both tilemaps are all dimmed. The farm tilemap
                // itself is not recolored here, so dirt stands out.
                if (sortingGroup == 0)//sort Dirts
                {
                    var plantHolders = FindObjectsByType<PlantDataHolder>(FindObjectsSortMode.None);
                    if (plantHolders != null)
                    {
                        if (plantHolders.Length > 0)
                        {
                            foreach (var plants in plantHolders)
                            {
                                plants.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.1f);
                            }
                        }
                    }

                    var buildHolders = FindObjectsByType<BuildingRef>(FindObjectsSortMode.None);
                    if (buildHolders != null)
                    {
                        if (buildHolders.Length > 0)
                        {
                            foreach (var builds in buildHolders)
                            {
                                builds.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.1f);
                            }
                        }
                    }
                    flooringTilemap.color = new Color(1, 1, 1, 0.1f);
                    buildingTilemap.color = new Color(1, 1, 1, 0.1f);
                }
                else if (sortingGroup == 1)//sort floors
                {
                    var plantHolders = FindObjectsByType<PlantDataHolder>(FindObjectsSortMode.None);
                    if (plantHolders != null)
                    {
                        if (plantHolders.Length > 0)
                        {
                            foreach (var plants in plantHolders)
                            {
                                plants.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.1f);
                            }
                        }
                    }

                    var buildHolders = FindObjectsByType<BuildingRef>(FindObjectsSortMode.None);
                    if (buildHolders != null)
                    {
                        if (buildHolders.Length > 0)
                        {
                            foreach (var builds in buildHolders)
                            {
                                builds.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.1f);
                            }
                        }
                    }
                    flooringTilemap.color = new Color(1, 1, 1, 1f);
                    buildingTilemap.color = new Color(1, 1, 1, 0.1f);
                }
                else if (sortingGroup == 2)//sort Buildables
                {
                    // Building layer: building objects and the building tilemap are opaque. Plants
                    // and flooring stay dimmed. Plants are dimmed in every sorting layer.
                    var plantHolders = FindObjectsByType<PlantDataHolder>(FindObjectsSortMode.None);
                    if (plantHolders != null)
                    {
                        if (plantHolders.Length > 0)
                        {
                            foreach (var plants in plantHolders)
                            {
                                plants.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.1f);
                            }
                        }
                    }

                    var buildHolders = FindObjectsByType<BuildingRef>(FindObjectsSortMode.None);
                    if (buildHolders != null)
                    {
                        if (buildHolders.Length > 0)
                        {
                            foreach (var builds in buildHolders)
                            {
                                builds.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
                            }
                        }
                    }
                    flooringTilemap.color = new Color(1, 1, 1, 0.1f);
                    buildingTilemap.color = new Color(1, 1, 1, 1);
                }

                // Marked done so the costly FindObjectsByType scans run only when the layer
                // changes, not every frame.
                sorted = true;
            }
        }
        else
        {
            if (wasSorting == false)
            {
                // Guarded by wasSorting so the restore happens once after sorting ends.
                wasSorting = true;

                var plantHolders = FindObjectsByType<PlantDataHolder>(FindObjectsSortMode.None);
                if (plantHolders != null)
                {
                    if (plantHolders.Length > 0)
                    {
                        foreach (var plants in plantHolders)
                        {
                            // Outside sorting mode, planted plants are opaque and unplanted
                            // placeholders are half transparent.
                            plants.GetComponent<SpriteRenderer>().color = plants.dataRef.isPlanted ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0.5f);
                        }
                    }
                }

                var buildHolders = FindObjectsByType<BuildingRef>(FindObjectsSortMode.None);
                if (buildHolders != null)
                {
                    if (buildHolders.Length > 0)
                    {
                        foreach (var builds in buildHolders)
                        {
                            builds.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
                        }
                    }
                }

                flooringTilemap.color = new Color(1, 1, 1, 1);
                buildingTilemap.color = new Color(1, 1, 1, 1);

                // Clearing sorted ensures the layer colors are reapplied the next time sorting is
                // switched on.
                sorted = false;
            }
        }
    }

    /// <summary>
    /// Two-click destruction under the mouse. The first click on a target selects it and shows
    /// destructionSelectUI. A second click on the same target removes it. When the current layer
    /// has no target, the layer is switched to the highest present one (building, then floor, then
    /// dirt).
    /// </summary>
    private void Update_DestructionHandler(Vector3Int pos)
    {
        if (destructionMode == false || hoveredData == null)
        {
            return;
        }

        // Acts only on the frame the left button is pressed, so holding the button does not repeat
        // selections or removals.
        if(Input.GetMouseButtonDown(0) == false)
        {
            return;
        }

        var buildingTile = buildingTilemap.GetTile(pos);//is a building here

        bool hasBuild = !(hoveredData.buildRef == null);
        // A building counts when either a building object is recorded on the tile or the building
        // tilemap has a tile at pos.
        bool buildStuff = hasBuild || !(buildingTile == null);//true if thereis a building

        var floorTile = flooringTilemap.GetTile(pos);//is a floorTile here
        bool hasFloor = !(floorTile == null);

        var dirtTile = farmTilemap.GetTile(pos);//is a dirt here or its still a dirt
        // Dirt counts only when the farm tile is the watered or unwatered farm tile. Other tiles,
        // such as an empty farm tile, do not.
        bool hasDirt = !(dirtTile == null || (dirtTile != farm_Unwatered && dirtTile != farm_Watered));

        // The layer is switched but the method continues, so the same click can select in the new
        // layer if sortingGroup reflects the switch.
        if (CheckCurrentSortingLayerForDestructableObject(buildStuff, hasFloor, hasDirt) == false)
        {
            if(hasDirt || hasFloor || buildStuff)
            {
                if (buildStuff)
                {
                    SetSortingLayerTo(2);//to Building layer
                }
                else if (hasFloor)
                {
                    SetSortingLayerTo(1);//to Floor layer
                }
                else if (hasDirt)
                {
                    SetSortingLayerTo(0);//to Dirt Layer
                }
            }
            else
            {
                // No destructible layer on this tile: show the popup, clear the selection and fall
                // back to the building layer.
                Popup_NothingToDestroy();
                UnSelectDestructionObj();
                SetSortingLayerTo(2);
                return;
            }
        }
        
        if (sortingGroup == 0)//dirts and plants and plantSpots
        {
            if (hasDirt)
            {
                // A different position, or no selection yet, means this click only selects. The
                // marker is centred on the cell by the half-cell offset.
                if (selectedTile == null || selectedTilePos != pos)
                {
                    destructionSelectUI.transform.position = (Vector3)pos + new Vector3(0.5f, 0.5f, 0f);//set center
                    destructionSelectUI.SetActive(true);
                    selectedTile = dirtTile;
                    selectedTilePos = pos;
                    selectedBuilding = null;
                    return;//return after selection
                }
                else
                {
                    // Dirt with a crop on it cannot be removed. Empty dirt is refunded using the
                    // shop entry whose tile is a farm tile.
                    if(hoveredData.cropData == null)
                    {
                        // If no such shop entry exists, nothing is removed and the selection
                        // stays.
                        var farm = allBuildingsForShop.Find(x => x.buildingTile == farm_Unwatered || x.buildingTile == farm_Watered);
                        if (farm != null)
                        {
                            RemoveFarmTile(hoveredData, farm);
                            selectedTile = null;
                            selectedTilePos = outsideTheMapBase;
                            destructionSelectUI.SetActive(false);
                            ReScan(mousePos);
                        }
                    }
                    else
                    {
                        // The deny sound is played only when the audio manager has been set, with
                        // a random clip from denySounds.
                        Popup_CantDestroyBecausePlant();

                        if(audioManagerSet)
                            audioManager.PlayAudio_SoundEffect(audioManager.denySounds[Random.Range(0, audioManager.denySounds.Length)], 0.95f, "deny", normalizeVolume:2.0f);
                    }
                }
            }
        }
        if (sortingGroup == 1)//floor
        {
            if(hasFloor)
            {
                // Same select-then-confirm pattern as dirt, using the floor tile and position.
                if (selectedTile == null || selectedTilePos != pos)
                {
                    destructionSelectUI.transform.position = (Vector3)pos + new Vector3(0.5f, 0.5f, 0f);//set center
                    destructionSelectUI.SetActive(true);
                    selectedTile = floorTile;
                    selectedTilePos = pos;
                    selectedBuilding = null;
                    return;//return after selection
                }
                else
                {
                    // The refund data comes from the shop entry whose tile matches the floor tile
                    // at pos.
                    var floorBuild = allBuildingsForShop.Find(x => x.buildingTile == floorTile);
                    RemoveFloorBuilding(hoveredData, floorBuild);

                    destructionSelectUI.SetActive(false);
                    ReScan(mousePos);
                }
            }
        }

        if (sortingGroup == 2)//buildings
        {
            if(hasBuild)
            {
                BuildingRef selection = hoveredData.buildRef.GetComponent<BuildingRef>();
                // Buildings are selected by their BuildingRef component rather than by position,
                // so clicking any tile of the same building confirms.
                if (selectedBuilding == null || (selectedBuilding != null && selectedBuilding != selection))
                {
                    // The marker is placed one unit above the building's own transform instead of
                    // at a cell centre.
                    destructionSelectUI.transform.position = selection.transform.position + new Vector3(0, 1, 0);//set center
                    destructionSelectUI.SetActive(true);
                    selectedBuilding = selection;
                    selectedTile = null;
                    return;//return after selection
                }
                else
                {
                    var build_Data = selectedBuilding.dataRef;

                    // A building named "Storage" can be removed only while markets holds more than
                    // one entry, so one always remains.
                    if (build_Data.buildingName == "Storage")
                    {
                        if (markets.Count > 1)
                        {
                            RemoveBuildingObj(hoveredData, build_Data, selectedBuilding);

                            destructionSelectUI.SetActive(false);
                            ReScan(mousePos);
                        }
                        else
                        {
                            Popup_CantDestroyThisBuilding();

                            if (audioManagerSet)
                                audioManager.PlayAudio_SoundEffect(audioManager.denySounds[Random.Range(0, audioManager.denySounds.Length)], 0.95f, "deny", normalizeVolume:2.0f);
                        }
                    }
                    else
                    {
                        RemoveBuildingObj(hoveredData, build_Data, selectedBuilding);

                        destructionSelectUI.SetActive(false);
                        ReScan(mousePos);
                    }
                }
            }
            else if(buildingTile != null)
            {
                // A tile building with no building object uses the position-based
                // select-then-confirm, like dirt and floors.
                if (selectedTile == null || selectedTilePos != pos)
                {
                    destructionSelectUI.transform.position = (Vector3)pos + new Vector3(0.5f, 0.5f, 0f);//set center
                    destructionSelectUI.SetActive(true);
                    selectedTile = buildingTile;
                    selectedTilePos = pos;
                    selectedBuilding = null;
                    return;//return after selection
                }
                else
                {
                    // This lookup uses availableBuildingsForShop, while the other removals search
                    // allBuildingsForShop.
                    var findbuilding = availableBuildingsForShop.Find(x => x.buildingTile == buildingTile);
                    if (findbuilding != null)
                    {
                        RemoveTileBuilding(hoveredData, findbuilding);

                        destructionSelectUI.SetActive(false);
                        ReScan(mousePos);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes a building tile from the tilemap, refunds its full cost, clears the occupancy flags
    /// and the destruction selection, and rescans the tile when scan is true.
    /// </summary>
    private void RemoveTileBuilding(FarmTileData data, BuildingData build, bool scan = false)
    {
        int fee = build.cost;
        GoldCurrency += fee;

        // The tile's own stored position is used, not the mouse position, so this works when
        // called without a click.
        var pos = (Vector3Int)data.tilePos;
        buildingTilemap.SetTile(pos, null);
        data.isDetailed = false;
        data.isOccupied = false;

        selectedTile = null;
        selectedTilePos = outsideTheMapBase;
        destructionSelectUI.SetActive(false);

        if (scan)
        {
            ReScan((Vector2)data.tilePos);
        }
    }
    /// <summary>
    /// Destroys a building object: refunds its cost (plus AutoSeeder upgrades, none for tree taps),
    /// runs cleanup for its component type, removes it from the manager's lists, and clears the
    /// tile's building data.
    /// </summary>
    private void RemoveBuildingObj(FarmTileData data, BuildingData build, BuildingRef reff, bool scan = false)
    {
        int fee = build.cost;

        if (build.specialBuildingType != SpecialBuildingType.TreeTap)
        {
            // Upgrades beyond the 4 base tiles are refunded. Example: 9 unlocked tiles refund 5 *
            // AutoSeeder.upgradeCost on top of the cost.
            int Upgradefee = build == autoSeeder ? ((reff.GetComponent<AutoSeeder>().tilesUnlocked - 4) * AutoSeeder.upgradeCost) : 0;
            GoldCurrency += fee + Upgradefee;
        }
        data.isOccupied = false;

        var build_Ob = data.buildRef;

        // The else-if chain runs cleanup for the first matching component only. Contents are
        // ejected or bees destroyed before the object goes away.
        if (build_Ob.TryGetComponent<PersonCreator>(out var person))
        {
            allPersonCreators.Remove(person);
            person.EjectAllMaterials();
        }
        else if (build_Ob.TryGetComponent<Beehive>(out var hive))
        {
            allBeehives.Remove(hive);
            hive.DestroyAllBees();
        }
        else if (build_Ob.TryGetComponent<CompostHeap>(out var compostHeap))
        {
            compostHeap.EjectMaterials();

            allCompostHeaps.Remove(compostHeap);
        }
        else if(build_Ob.TryGetComponent<AutoSeeder>(out var autoSeeder))
        {
            allAutoSeeders.Remove(autoSeeder);
        }
        else if(build_Ob.TryGetComponent<TreeTapController>(out var treeTap))
        {
            allTreetaps.Remove(treeTap);
        }
        else if(build_Ob.TryGetComponent<FishTrap>(out var fishtrap))
        {
            allFishtraps.Remove(fishtrap);
        }
        else if(build_Ob.TryGetComponent<CookingPot>(out var cookingpot))
        {
            allCookingpots.Remove(cookingpot);
        }
        else if (build_Ob.TryGetComponent<JuiceBarrel>(out var juicebarrel))
        {
            allJuicebarrels.Remove(juicebarrel);
        }
        else if (build_Ob.TryGetComponent<Oven>(out var oven))
        {
            allOvens.Remove(oven);
        }
        else if (build_Ob.TryGetComponent<Windmill>(out var windmill))
        {
            allWindmills.Remove(windmill);
        }
        else if (build_Ob.TryGetComponent<UsefulBarrel>(out var usefulBarrel))
        {
            allUsefulBarrels.Remove(usefulBarrel);
        }
        else if (build_Ob.TryGetComponent<FermentationRock>(out var fermentationRock))
        {
            allFermentationRocks.Remove(fermentationRock);
        }
        //removal from manager all buildings list
        var buildOb = build_Ob.gameObject;
        // Dropped from every harvest-tracking list before Destroy, so no stale reference to the
        // destroyed object remains.
        findHarvestableObject.Remove(buildOb);

        var find = brain_HarvestableObjects.Find(x => x.objectRef == buildOb);
        if (find != null)
        {
            brain_HarvestableObjects.Remove(find);
        }

        allBuildings.Remove(buildOb);

        Destroy(buildOb);

        // Clearing checkedBuilding makes later tile checks look up the building state again.
        data.buildingData = null;
        data.checkedBuilding = false;

        if (scan)
        {
            ReScan((Vector2)data.tilePos);
        }
    }
    /// <summary>
    /// Removes a floor tile and refunds its cost. If the floor is a bridge, it hides the pond
    /// plants under it, restores the water tile's sprite collider and forces a rescan.
    /// </summary>
    private void RemoveFloorBuilding(FarmTileData data, BuildingData build, bool scan = false)
    {
        Debug.Log("Remove Floor Tile");

        bool checkPond = false;
        // Each link is null-checked, because the bridge test must not throw on tiles whose floor
        // data is missing.
        if (data.floorData != null && data.floorData.data != null && data.floorData.data.buildingTile == bridgeTile)
        {
            checkPond = true;
            PondDetailManager.Instance.HidePlantsOnTile(data.tilePos, true);
        }

        int fee = build.cost;
        GoldCurrency += fee;

        var pos = (Vector3Int)data.tilePos;
        flooringTilemap.SetTile(pos, null);

        if (checkPond)
        {
            //turn the ponds shore line collider on again and create a ground
            waterTilemap.SetColliderType(pos, Tile.ColliderType.Sprite);
            // A removed bridge always rescans, even when the caller passed scan = false.
            if (!scan)
            {
                scan = true;
            }
        }

        data.isDetailed = false;
        selectedTile = null;
        selectedTilePos = outsideTheMapBase;
        data.floorData = null;
        data.checkedFloor = false;

        if (scan)
        {
            ReScan((Vector2)data.tilePos);
        }
    }
    /// <summary>
    /// Turns a farm tile back into an empty farm tile. It refunds the cost, removes any water,
    /// pond, bridge, fish trap, fertilizer and weed, resets all the farm flags, and drops the jobs
    /// tied to this tile.
    /// </summary>
    private void RemoveFarmTile(FarmTileData data, BuildingData build, bool scan = false)
    {
        int fee = build.cost;
        GoldCurrency += fee;

        var pos = (Vector3Int)data.tilePos;

        if (data.isWaterTile)
        {
            // Ponds take their bridge and fish trap with them. Both are removed with a rescan, and
            // any matching pending entries are taken out of destructionList.
            if (data.isPond)
            {
                waterTilemap.SetTile(pos, null);
                PondDetailManager.Instance.RemovePondTile(pos);

                var floorref = data.floorData;
                if (floorref != null && floorref.data.buildingTile == bridgeTile)//remove pond bridge
                {
                    RemoveFloorBuilding(data, floorref.data, true);

                    var findF = destructionList.Find(x => x.data == data && x.layerOfTarget == LayerToDestroy.floor);
                    if (findF != null)
                    {
                        RemoveBuildingFromDestructionList(findF);
                    }
                }

                var buildref = data.buildingData;
                if (buildref != null && buildref.data == fishTrap)//remove Fish Trap
                {
                    RemoveBuildingObj(data, buildref.data, data.buildRef.GetComponent<BuildingRef>(), true);

                    var findB = destructionList.Find(x => x.data == data && x.layerOfTarget == LayerToDestroy.building);
                    if (findB != null)
                    {
                        RemoveBuildingFromDestructionList(findB);
                    }
                }
                data.isPond = false;

                // Shorelines are recalculated only when the tile really was in waterTiles.
                if (waterTiles.Remove(data) == true)//removed from the pond waterTiles list then run the Shores check again
                {
                    CheckForShorelineTiles();
                }
            }
            else
            {
                waterFieldTilemap.SetTile(pos, null);

                var floorref = data.floorData;
                if (floorref != null && floorref.data.buildingTile == bridgeTile)
                {
                    RemoveFloorBuilding(data, floorref.data, true);


                    var findF = destructionList.Find(x => x.data == data && x.layerOfTarget == LayerToDestroy.floor);
                    if (findF != null)
                    {
                        RemoveBuildingFromDestructionList(findF);
                    }
                }
            }

            data.isWaterTile = false;
        }

        // Fertilizer state is cleared only when the fertilizer tilemap has a tile at this cell.
        if (fertilizerTilemap.GetTile(pos) != null)
        {
            data.fertilizerData = null;
            data.isFertilized = false;

            data.fertilizerUseCount = 0;

            fertilizerTilemap.SetTile(pos, null);
        }

        // The cell is set to the empty farm tile, not null, so the tile stays in place after the
        // farm is removed.
        farmTilemap.SetTile(pos, farm_Empty);

        data.isDetailed = false;
        data.waterAmount = 0;
        data.waterEvaporationTime = 0;

        // The weed index is looked up once and used for all three parallel plant lists, so they
        // stay aligned entry by entry.
        if(data.weedData != null)
        {
            int findTheIndex = allPlants.IndexOf(data.weedObjectRef.GetComponent<PlantDataHolder>());
            allPlants.RemoveAt(findTheIndex);
            tran_allPlants.RemoveAt(findTheIndex);
            pos_allPlants.RemoveAt(findTheIndex);

            Destroy(data.weedObjectRef.gameObject);
        }

        data.weedData = null;
        data.weedGrowth = 0;
        data.isWatered = false;
        data.isWeed = false;
        data.isDirt = false;

        data.isPlanted = false;
        data.currentlyTargeted = false;
        data.farmData = null;
        data.checkedFarm = false;

        // Every job tracked for this tile is removed from trackedJobs before the tile's own list
        // is cleared.
        int jobsOnThis = data.jobsOnThisTile.Count;
        if (jobsOnThis > 0)
        {
            for (int index = 0; index < jobsOnThis; index++)
            {
                var aJob = data.jobsOnThisTile[index];


                trackedJobs.Remove(aJob);
            }

            data.jobsOnThisTile.Clear();
        }

        if (scan)
        {
            ReScan((Vector2)data.tilePos);
        }
    }

    /// <summary>
    /// Reports whether the current sortingGroup has something to destroy on the tile. Values
    /// outside 0 to 2 match no check and return true.
    /// </summary>
    private bool CheckCurrentSortingLayerForDestructableObject(bool hasBuild, bool hasFloor , bool hasDirt)
    {
        if (sortingGroup == 0 && !hasDirt)
        {
            return false;
        }
        if (sortingGroup == 1 && !hasFloor)
        {
            return false;
        }
        if (sortingGroup == 2 && !hasBuild)
        {
            return false;
        }
        return true;
    }
}
