/*
 * Builds per-cell farm tile data from the farm tilemap, manages which seed is selected for
 * planting, starts plant shake effects and drives the cosmetics menus for LittleGuy characters.
 * SetTiles only fills cells whose data is not yet marked valuesSet. SelectPlant and GrabPlant both
 * end in SetSeed, which sets plantToPlant, cs_Empty, the highlighter and the seed scroll page.
 * saveSeedIndex is shared between them, and the value emptyNum in it means nothing is selected.
 * LittleGuy_OpenCosmeticsMenu binds the overlay buttons to LittleGuy_OpenCosmeticsSelectionMenu,
 * which keeps allCosmeticTiles in step with unlockedCosmeticDatas and lays out the owned tiles of
 * one cosmetic type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.Experimental.Rendering.Universal;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Events;
using Pathfinding.Serialization.JsonFx;
using Pathfinding;
using MessagePack;
using Steamworks;
using System.IO.Compression;
using UnityEngine.Tilemaps;
using Debug = UnityEngine.Debug;

public partial class Manager : MonoBehaviour
{
    /// <summary>
    /// Walks every cell in the farm tilemap's bounds and creates a FarmTileData for each cell that
    /// has none, classifying it from the tile it holds as forest-locked, pond, water field, dirt or
    /// building.
    /// </summary>
    private void SetTiles()
    {
        // saveManager must be resolved before the loop because the forest, pond and water-field
        // tiles are read from it. The static instance is preferred and a scene search is the
        // fallback.
        if (saveManager == null)
        {
            if (SaveManager.instance != null)
                saveManager = SaveManager.instance;
            else
                saveManager = FindAnyObjectByType<SaveManager>();
        }
        // cellBounds max values are exclusive, so a span of xMin -3 to xMax 5 gives a grid width
        // of 8.
        BoundsInt bounds = farmTilemap.cellBounds;

        int minX = bounds.xMin;
        int minY = bounds.yMin;
        int maxX = bounds.xMax;
        int maxY = bounds.yMax;

        // The array is only allocated when it is missing or both of its lengths are zero. An
        // existing array is kept as is, and minX, minY and the grid size are only stored here.
        if (tileData == null || (tileData != null && tileData.GetLength(0) <= 0 && tileData.GetLength(1) <= 0))
        {
            this.minX = minX;
            this.minY = minY;

            gridWidth = maxX - this.minX;
            gridHeight = maxY - this.minY;

            tileData = new FarmTileData[gridWidth, gridHeight];
        }

        // Empty cells are visited too. Their tile is null, so they end up unlocked, dry and not
        // dirt.
        for (int x = minX; x < maxX; x++)
        {
            for (int y = minY; y < maxY; y++)
            {
                Vector2Int pos = new Vector2Int(x, y);

                FarmTileData dataRef = GetFarmTileAt(x, y);
                bool locked = true;

                // Cells that already have valuesSet are skipped, so calling this again only fills
                // cells that have no data yet.
                if (dataRef == null || (!dataRef.valuesSet))
                {
                    bool isDirt = false;
                    bool isWaterTile = false;
                    bool isPond = false;

                    TileBase spotTile = farmTilemap.GetTile((Vector3Int)pos);
                    // The building lookup is a linear scan of all loaded buildings for each cell.
                    // A cell with no matching buildingTile gets a null farmData.
                    BuildingData buildingSpotFound = SaveManager.allLoadedBuildingsFromResources.Find(x => x.buildingTile == spotTile);
                    BuildingRefInTile finalDataRef = null;
                    if (buildingSpotFound != null)
                    {
                        // The converted building name is the base of both translation keys: the
                        // title key is that name plus ".title".
                        string nameHolder = BuildingNameToTranslatorString(buildingSpotFound.buildingName);
                        finalDataRef = new BuildingRefInTile()
                        {
                            data = buildingSpotFound,
                            titleKey = nameHolder + ".title",
                            destructionKey = BuildingDescriptionKeyFromFirstKey(buildingSpotFound, nameHolder),
                        };
                    }

                    // spotTile is null for empty cells, so it is compared with == rather than Equals.
                    if (spotTile != saveManager.forestTile)
                        locked = false;

                    // A pond tile counts as both water and pond, and PondDetailManager is told
                    // about its position.
                    if (spotTile == saveManager.pondTile)
                    {
                        isWaterTile = true;
                        isPond = true;
                        PondDetailManager.Instance.CheckPondTile(pos, false);
                    }
                    // A water-field tile is water but not a pond.
                    if (spotTile == saveManager.waterFieldTile)
                        isWaterTile = true;

                    // Only the two farm dirt tiles count as dirt, and only the watered one starts
                    // the tile as watered.
                    if (spotTile == farm_Watered || spotTile == farm_Unwatered)
                        isDirt = true;
                    bool waterBezier = spotTile == farm_Watered;

                    // An evaporation time is only rolled for cells that start watered. All other
                    // cells get 0.
                    FarmTileData data = new FarmTileData()
                    {
                        valuesSet = true,
                        underground = false,
                        locked = locked,
                        isWaterTile = isWaterTile,
                        isPond = isPond,
                        tilePos = pos,
                        isDirt = isDirt,
                        isWatered = waterBezier,
                        waterEvaporationTime = waterBezier ? SetEvaporationTime() : 0,
                        farmData = finalDataRef
                    };
                    SetFarmTileAt(x, y, data);
                }
            }
        }
    }

    /// <summary>
    /// Unity's float Random.Range includes both ends, so the result is anywhere from 130 to 150.
    /// </summary>
    private float SetEvaporationTime()
    {
        return UnityEngine.Random.Range(130f, 150f);
    }

    /// <summary>
    /// Selects a specific seed item, for example from a clicked slot, after dropping any building
    /// or tool placement.
    /// </summary>
    public void SelectPlant(InventoryItem typeToPlant)
    {
        ResetBuildingsNTools();
        if (buildingToPlace != null)
        {
            buildingToPlace = null;
            // placingPergola is cleared along with the building so no placement mode stays active
            // while a seed is held.
            placingPergola = false;
        }

        // The list position is stored in saveSeedIndex so later GrabPlant steps move on from this
        // seed.
        int spotIndex = availableSeeds.IndexOf(typeToPlant);
        saveSeedIndex = spotIndex;
        SetSeed(saveSeedIndex);

        Item itemRef = typeToPlant.itemRef;
        if (itemRef != null)
        {
            // The highlighter goes on the middle slot whose item matches and is shown. If no slot
            // matches, the highlighter is left as SetSeed set it.
            MiddleSlotHolders holders = middleSlotHolders.Find(x => x.item == itemRef);
            if (holders != null)
            {
                selectedHighlighter.SetParent(seedDisplayParent);
                highlighterSlotTarget = holders.slotRef;
                selectedHighlighter.position = highlighterSlotTarget.position;
                selectedHighlighter.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns the list itself, so changes made by a caller affect the seeds that GrabPlant and
    /// SetSeed cycle through.
    /// </summary>
    public List<InventoryItem> AvailableSeeds => availableSeeds;

    /// <summary>
    /// Steps the seed selection: a selectDir of 0 re-applies the current seed, a positive value
    /// moves forward and a negative value moves back, with an empty state between the last and
    /// first seed.
    /// </summary>
    public void GrabPlant(int selectDir = 0)
    {
        try
        {
            _ = saveSeedIndex;

            // Builds availableSeeds from shop items marked forPlanting. After that, checkAvailable
            // skips the rebuild until it is cleared again.
            if (availableSeeds == null || availableSeeds.Count <= 0 || !checkAvailable)
            {
                int availableItemsForShopLength = availableItemsForShop.Count;
                for (int i = 0; i < availableItemsForShopLength; i++)
                {
                    Item item = availableItemsForShop[i];
                    if (item.forPlanting)
                    {
                        // A seed the player already holds uses its inventory entry, so stack
                        // counts shown for the selection stay in sync with the inventory.
                        inventorySlotFinder.TryGetValue(item, out var result);
                        InventoryItem foundInventoryItem = result?.inventorySlotRef;
                        if (foundInventoryItem != null)
                        {
                            if (!availableSeeds.Contains(foundInventoryItem))
                                availableSeeds.Add(foundInventoryItem);
                        }
                        else
                        {
                            // A seed not in the inventory gets a placeholder with a stack of 0.
                            // Matching on itemRef stops a second placeholder from being added on a
                            // later rebuild.
                            InventoryItem find = availableSeeds.Find(x => x.itemRef == item);
                            if (find == null)
                            {
                                InventoryItem i2 = new()
                                {
                                    itemRef = item,
                                    amountInStack = 0,
                                };
                                availableSeeds.Add(i2);

                                // The tutorial popup is called by name after 0.4 seconds. It only
                                // stays off when both seedTutorialPart2 and saveShowListTut are
                                // true.
                                if (!seedTutorialPart2 || !saveShowListTut)
                                    Invoke("SeedPopupTutorial", 0.4f);
                            }
                        }
                    }
                }
                checkAvailable = true;
            }

            // Holding the left mouse button during a switch sets seedRanOut.
            if (Input.GetMouseButton(0))
                seedRanOut = true;

            // Stepping through seeds with a direction drops any building being placed, but a call
            // with 0 leaves it alone.
            if (buildingToPlace != null && selectDir != 0)
                buildingToPlace = null;

            int availableSeedsCount = availableSeeds.Count;
            // A current selection whose itemRef is null is restored from saveSeedIndex, or cleared
            // when the saved index is emptyNum.
            if (selectDir == 0 && plantToPlant != null && plantToPlant.itemRef == null)
            {
                if (saveSeedIndex != emptyNum)
                    SetSeed(saveSeedIndex);
                else
                {
                    plantToPlant = null;
                    cs_Empty = true;
                    selectedHighlighter.gameObject.SetActive(false);
                }
            }
            else
            {
                // Entering the list from the empty state lands on the first seed going forward (-1
                // + 1 = 0) and on the last seed going back (count - 1).
                if (selectDir > 0 && saveSeedIndex == emptyNum)
                    saveSeedIndex = -1;
                else if (selectDir < 0 && saveSeedIndex == emptyNum)
                    saveSeedIndex = availableSeedsCount;

                saveSeedIndex += selectDir;

                // Running past either end goes back to emptyNum. With 3 seeds, index 2 plus 1
                // gives 3, which becomes empty, and the next forward step gives 0.
                if (saveSeedIndex >= availableSeedsCount)
                    saveSeedIndex = emptyNum;
                else if (saveSeedIndex < 0)
                    saveSeedIndex = emptyNum;

                // Only an index inside the list selects a seed; emptyNum clears the selection.
                if (saveSeedIndex >= 0 && saveSeedIndex < availableSeedsCount)
                    SetSeed(saveSeedIndex);
                else
                {
                    plantToPlant = null;
                    cs_Empty = true;
                    selectedHighlighter.gameObject.SetActive(false);
                }
            }

            lastCheckedPos = (Vector3Int)outsideTheMapBase;

            // noExcess is set whenever the selected seed has no stack left.
            if (plantToPlant != null && plantToPlant.amountInStack <= 0)
                noExcess = true;
        }
        catch (Exception ex)
        {
            // The outermost frame of the caught exception's trace is GrabPlant's own frame. Its
            // line number is only filled in when debug symbols are present and is 0 otherwise.
            StackTrace st = new StackTrace(ex, true);
            int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError($"GrabPlant() : Error, (source:{line}) " + ex.Message);
        }
    }

    /// <summary>
    /// Drops both the building and the plant selection, hides the highlighter, the clear button and
    /// the display box's first child, and sets the index to emptyNum so the next forward GrabPlant
    /// starts at the first seed.
    /// </summary>
    public void ClearItemSelection()
    {
        buildingToPlace = null;
        plantToPlant = null;
        cs_Empty = true;

        selectedHighlighter.gameObject.SetActive(false);
        clearSelectionButton.SetActive(false);
        cs_displayBox.transform.GetChild(0).gameObject.SetActive(false);

        saveSeedIndex = emptyNum;
    }

    /// <summary>
    /// Makes the seed at seedNum the current plantToPlant, creating a zero-stack inventory entry
    /// for it if needed, and brings its slot into view.
    /// </summary>
    private void SetSeed(int seedNum)
    {
        // Indexes past the end are clamped to the last seed, so with 4 seeds an index of 9 becomes
        // 3. Negative indexes other than emptyNum become 0.
        if (seedNum >= availableSeeds.Count)
            seedNum = availableSeeds.Count - 1;

        if (seedNum < 0 && seedNum != emptyNum)
            seedNum = 0;

        InventoryItem foundSeed;
        InventoryItem item = availableSeeds[seedNum];
        if (item != null)
        {
            // Only the first linked plant is checked. A water plant starts the water-plant
            // tutorial until tutorial_waterPlantDone is set.
            if (item.itemRef.linkedPlant[0].isWaterPlant && !tutorial_waterPlantDone)
                Enable_Tutorial_WaterPlant(true);

            // When the seed has an inventory slot, that slot object becomes plantToPlant, so using
            // seeds changes the same stack the inventory shows.
            inventorySlotFinder.TryGetValue(item.itemRef, out var result);
            if ((foundSeed = result?.inventorySlotRef) != null)
            {
                plantToPlant = foundSeed;

                if (foundSeed.amountInStack <= 0)
                {
                    if (!seedTutorialPart2 || !saveShowListTut)
                        Invoke("SeedPopupTutorial", 0.4f);
                }

                MiddleSlotHolders holders = middleSlotHolders.Find(x => x.item == foundSeed.itemRef);
                if (holders != null)
                {
                    selectedHighlighter.SetParent(seedDisplayParent);
                    highlighterSlotTarget = holders.slotRef;
                    selectedHighlighter.position = highlighterSlotTarget.position;

                    // Seeds are shown in pages of 7, and saveSeedScroll is the page number. With
                    // saveSeedScroll 0 and seedNum 9, range is 0, and 9 is not below 7, so
                    // ScrollSeedMM(1) is called. The loop then checks saveSeedScroll again,
                    // stopping when the seed is on the shown page, when cs_Empty is set, or after
                    // ten passes.
                    int count = 0;
                    do
                    {
                        int range = (saveSeedScroll != 0 ? saveSeedScroll * 7 : 0);
                        bool aboveBottom = seedNum >= range;
                        bool belowTop = seedNum < range + 7;

                        if (aboveBottom && !belowTop)
                            ScrollSeedMM(1);
                        else if (!aboveBottom && belowTop)
                            ScrollSeedMM(-1);

                        // cs_Empty is only cleared after this loop, so a selection made from the
                        // empty state scrolls back by the whole saveSeedScroll and stops there.
                        if (cs_Empty)
                            ScrollSeedMM(-saveSeedScroll);

                        if ((aboveBottom && belowTop) || cs_Empty) break;
                        count++;
                    } while (count < 10);
                    selectedHighlighter.gameObject.SetActive(true);
                }
            }
            else
            {
                // A seed with no inventory slot gets a new zero-stack entry. It is added to the
                // inventory and to inventorySlotFinder so later lookups find it. inventory[^1] is
                // the entry just added.
                plantToPlant = new InventoryItem()
                {
                    itemRef = item.itemRef,
                    amountInStack = 0
                };
                inventory.Add(plantToPlant);
                inventorySlotFinder.Add(item.itemRef, new InventoryInternalTracker() { inventorySlotRef = inventory[^1] });

                // A new entry has no slotRef yet, so a display is created at the inventory's new
                // count.
                if (plantToPlant.slotRef == null)
                    AddItemDisplayToInventory(plantToPlant, inventory.Count);
                else
                    UpdateItemDisplayInInventory(plantToPlant);

                if (!seedTutorialPart2 || !saveShowListTut)
                    Invoke("SeedPopupTutorial", 0.4f);
            }
            cs_Empty = false;
        }
    }

    /// <summary>
    /// Starts a pooled shake on a plant and counts it toward achievements. A hand shake can also
    /// find a hidden creature on that plant's tile.
    /// </summary>
    public void HitPlant(Transform plantToShake, Transform objColliding, bool particlesEnabled = true, bool quickShake = false, bool forceShakeByHand = false, bool calledFromFella = false)
    {
        if (forceShakeByHand)
        {
            // Hand shakes are ignored while the pause, journal or recipe menu is open. Shakes from
            // collisions still run.
            if (pauseMenuActive || journalMenuActive || recipeMenuActive)
                return;
        }

        PlantDataHolder plantHolder = plantToShake ? plantToShake.GetComponent<PlantDataHolder>() : null;
        // A plant that is already shaking is skipped, so shakes never stack on one plant.
        if (plantHolder == null || plantHolder.shaking)
            return;

        // The shake goes to -1 when the colliding object is left of the plant and to 1 otherwise.
        // With no collider, a side is picked at random.
        int side = objColliding ? (objColliding.position.x < plantToShake.position.x ? -1 : 1) : 0;
        int sideIndex = side == 0 ? (UnityEngine.Random.value < 0.5f ? -1 : 1) : side;

        plantHolder.shaking = true;

        // The shaker comes from a pool and is queued on PlantShakeRunner instead of being run
        // here.
        var shaker = PlantShakerPool.Get();
        shaker.Init(plantToShake, plantHolder, sideIndex, particlesEnabled, quickShake, audioManager, audioManagerSet);
        PlantShakeRunner.Instance.Enqueue(shaker);

        // Only hand shakes not sent by a Fella count as shakes by hand, and they have a 1% chance
        // to spawn a findable creature at the tile center (tilePos + 0.5). Every other shake,
        // including Fella hand shakes, counts as plantsShook.
        if (forceShakeByHand && !calledFromFella)
        {
            Journal.UpAchievementStat(AchievementStat.shakePlantByHand, 1);

            bool findCreatureRandom = UnityEngine.Random.value <= 0.01f;
            if (findCreatureRandom && plantHolder.dataRef != null)
            {
                FarmTileData data = plantHolder.dataRef;

                Vector2 dirt = (Vector2)data.tilePos + new Vector2(0.5f, 0.5f);
                PlantData type = data.cropData;
                
                if (type != null)
                    CreatureSearchManager.instance.SpawnFindableCreature(type, dirt);
            }
        }
        else
            Journal.UpAchievementStat(AchievementStat.plantsShook, 1);
    }

    /// <summary>
    /// bakes in the calculation of how much the tile is allowed to shake
    /// </summary>
    private void CalculateTileShakes(PlantDataHolder plantToShake)
    {
        // Weed and crop are handled separately, so a tile holding both gets both w_shakeAmount and
        // p_shakeAmount. percent is growth over total growth time: 30 of 60 seconds gives 0.5,
        // which is passed to FastLerp between 1 and the plant's shakeAmount.
        PlantDataHolder holder = plantToShake;
        if (holder != null)
        {
            FarmTileData data = holder.dataRef;
            if (data.isWeed)
            {
                PlantData type = data.weedData;

                float amount = data.weedGrowth;
                float duration = type.growthTimeInSeconds;

                float percent = amount / duration;
                float v1 = type.shakeAmount;

                float result = FastLerp(1, v1, percent);

                data.w_shakeAmount = result;
            }
            if (data.isPlanted)
            {
                PlantData type = data.cropData;

                float amount = data.growthAmount;
                float duration = type.growthTimeInSeconds;

                float percent = amount / duration;
                float v1 = type.shakeAmount;

                float result = FastLerp(1, v1, percent);

                data.p_shakeAmount = result;
            }
        }
    }

    /// <summary>
    /// Moves the plant's uniform scale toward target in steps of 0.15 (7.5 × 0.02) every 0.02
    /// seconds, so going from 1 to 1.3 takes two steps.
    /// </summary>
    private IEnumerator ScalePlantBounce(Transform plant, float target)
    {
        float currentScale = plant.localScale.x;
        float wait = 0.02f;
        float speed = 7.5f * wait;
        do
        {
            yield return YieldCache._waitForSeconds0_02;

            // A destroyed plant ends the routine here, without removing its entry from
            // scaleBounceRoutines.
            if (plant == null) yield break;

            // MoveTowards lands exactly on target, so the exact equality check in the loop
            // condition ends the loop. Only the x scale is read back.
            currentScale = Mathf.MoveTowards(currentScale, target, speed);
            plant.localScale = Vector3.one * currentScale;
        } while (plant.localScale.x != target);

        if (scaleBounceRoutines.Contains(plant))
            scaleBounceRoutines.Remove(plant);
    }

    /// <summary>
    /// Looks up the cosmetic by type and id and logs an error if none exists. The first unlock
    /// records it and adds its linked item at the end of the shop. Later unlocks of the same
    /// cosmetic do nothing.
    /// </summary>
    public void UnlockCosmetic(CosmeticType type, int id)
    {
        CosmeticData find = allCosmeticDatas.Find(x => x.cosmeticType == type && x.idNum == id);
        if (find == null)
        {
            Debug.LogError($"Cosmetic of type -{type}- with id of -{id}- doesn't exist");
            return;
        }

        var cosmetic = unlockedCosmeticDatas.Find(x => x.dataRef == find);
        if (cosmetic == null)
        {
            unlockedCosmeticDatas.Add(new CosmeticUnlock()
            {
                dataRef = find,
                unlocked = true
            });

            int count = shopSlots == null ? 0 : shopSlots.Count;
            AddBuildingToShop(null, find.linkedItem, count);
        }
    }

    /// <summary>
    /// Places and shows the cosmetics main menu beside a LittleGuy slot and binds each overlay
    /// button to open the selection menu for that guy.
    /// </summary>
    public void LittleGuy_OpenCosmeticsMenu(RectTransform targetSlot, LittleGuy guyRef, bool clicked = false, bool active = true)
    {
        // When the menu is being shown, the upgrade menu is closed first by passing nulls.
        if (active)
            LittleGuy_OpenUpgradeMenu(null, null);

        if (targetSlot != null)
        {
            float yPos = targetSlot.anchoredPosition.y;
            // y is the slot's position plus its parent's offset, clamped to the menu's height. A
            // 1000-high main menu keeps y between -800 and -200.
            littleGuyCosmetic_MainMenu.anchoredPosition = new Vector2(CosmeticMenuXPos(CosmeticMenuVerticalCheck()), Mathf.Clamp(yPos + targetSlot.parent.localPosition.y, -(littleGuyMenuMain.rect.height - 200), -200));

            // Any earlier follow routine is stopped, so only one tracks the menu against the
            // current slot.
            if (littleGuyCheckForMoveCosmeticRoutine != null)
                StopCoroutine(littleGuyCheckForMoveCosmeticRoutine);
            littleGuyCheckForMoveCosmeticRoutine = StartCoroutine(LittleGuy_CheckMoveCosmetic(targetSlot));
        }

        Transform spot = littleGuyCosmetic_MainMenu.Find("overlay");
        int spotChildCount = spot.childCount;
        for (int i = 0; i < spotChildCount; i++)
        {
            Transform child = spot.GetChild(i);
            if (child == null) continue;

            Button childButton = child.GetComponent<Button>();
            if (childButton == null) continue;

            // The loop index is copied so each listener keeps its own child number. That number is
            // used as the cosmetic type, so overlay child order must match CosmeticType order.
            int index = i;
            childButton.onClick.RemoveAllListeners();
            childButton.onClick.AddListener(()=>LittleGuy_OpenCosmeticsSelectionMenu(index, guyRef));
        }

        if (clicked)
        {
            // Clicking the slot that is already selected toggles the menu, and clicking a
            // different slot always opens it.
            active = targetSlot == littleGuySelectedSlot ? !littleGuyCosmetic_MainMenu.gameObject.activeSelf : true;
            littleGuySelectedSlot = targetSlot;
        }

        CheckCosmeticHatDisplay(guyRef);
        cosmeticSelector.gameObject.SetActive(false);
        littleGuyCosmetic_MainMenu.gameObject.SetActive(active);
        littleGuyCosmetic_PopulatedMenu.gameObject.SetActive(false);
    }

    /// <summary>
    /// Keeps one tile per unlocked cosmetic, plus a placeholder when nothing is owned, then lays
    /// out the owned tiles of the chosen type in a grid and toggles the populated menu.
    /// </summary>
    public void LittleGuy_OpenCosmeticsSelectionMenu(int cosmeticType, LittleGuy guyRef)
    {
        // When a different guy opens the menu, existing tiles have their buttons bound again so
        // equipping goes to the new guy.
        bool newGuyRef = lastGuyWhoOpenedCosmeticsMenu != guyRef;
        lastGuyWhoOpenedCosmeticsMenu = guyRef;
        CosmeticType type = (CosmeticType)cosmeticType;

        //Cosmetic Tiles
        int index = 0;

        if (allCosmeticTiles == null)
            allCosmeticTiles = new List<CosmeticTile>();

        // With nothing unlocked and no tiles yet, a placeholder tile with no unlock link is
        // created so the menu is not empty.
        if (unlockedCosmeticDatas.Count <= 0 && allCosmeticTiles.Count <= 0)
        {
            RectTransform newTile = Instantiate(littleGuyCosmetic_PrefabTile, littleGuyCosmetic_PrefabTile.parent);
            newTile.gameObject.SetActive(true);

            CosmeticTile tile = new CosmeticTile()
            {
                rect = newTile,
                placeholder = true,
                unlockDataLink = null,
            };
            allCosmeticTiles.Add(tile);
            newTile.SetAsFirstSibling();

            var buttonTemp = newTile.GetComponent<Button>();
            buttonTemp.onClick.RemoveAllListeners();
            buttonTemp.onClick.AddListener(() => LittleGuy_EquipCosmetic(tile, guyRef));
        }
        // The placeholder is removed once any unlocked cosmetic has a stack above 0, and is
        // created or bound again when none has.
        if (unlockedCosmeticDatas.Count > 0)
        {
            bool found = false;
            foreach (var cosmetic in unlockedCosmeticDatas)
            {
                InventoryItem find = inventory.Find(x => x.itemRef.linkedCosmetic == cosmetic.dataRef);
                if (find != null && find.amountInStack > 0)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                CosmeticTile tileToRemove = allCosmeticTiles.Find(x => x.unlockDataLink == null);
                if (tileToRemove != null)
                {
                    Destroy(tileToRemove.rect.gameObject);
                    allCosmeticTiles.Remove(tileToRemove);
                }
            }
            else
            {
                CosmeticTile find = allCosmeticTiles.Find(x => x.unlockDataLink == null);
                if (allCosmeticTiles.Count <= 0 || find == null)
                {
                    RectTransform newTile = Instantiate(littleGuyCosmetic_PrefabTile, littleGuyCosmetic_PrefabTile.parent);
                    newTile.gameObject.SetActive(true);

                    CosmeticTile tile = new CosmeticTile()
                    {
                        rect = newTile,
                        placeholder = true,
                        unlockDataLink = null,
                    };
                    allCosmeticTiles.Add(tile);
                    newTile.SetAsFirstSibling();

                    var buttonTemp = newTile.GetComponent<Button>();
                    buttonTemp.onClick.RemoveAllListeners();
                    buttonTemp.onClick.AddListener(() => LittleGuy_EquipCosmetic(tile, guyRef));
                }
                else if (newGuyRef)
                {
                    if (find == null)
                        find = allCosmeticTiles.Find(x => x.unlockDataLink == null);

                    if (find != null)
                    {
                        var buttonTemp = find.rect.GetComponent<Button>();
                        buttonTemp.onClick.RemoveAllListeners();
                        buttonTemp.onClick.AddListener(() => LittleGuy_EquipCosmetic(find, guyRef));
                    }
                }
            }
        }

        // The prefab tile is kept hidden; it only serves as the template and as the anchor for the
        // grid positions.
        littleGuyCosmetic_PrefabTile.gameObject.SetActive(false);
        int length = unlockedCosmeticDatas.Count;
        for (int i = 0; i < length; i++)
        {
            CosmeticUnlock cosmetic = unlockedCosmeticDatas[i];
            CosmeticTile find = allCosmeticTiles.Find(x => x.unlockDataLink == cosmetic);

            // Unlocks without a tile get one. It is created hidden, and the layout loop below
            // decides whether it is shown.
            if (allCosmeticTiles.Count == 0 || find == null)
            {
                RectTransform newTile = Instantiate(littleGuyCosmetic_PrefabTile, littleGuyCosmetic_PrefabTile.parent);
                newTile.gameObject.SetActive(true);

                CosmeticTile tile = new CosmeticTile()
                {
                    rect = newTile,
                    placeholder = false,
                    unlockDataLink = cosmetic,
                };
                allCosmeticTiles.Add(tile);
                newTile.gameObject.SetActive(false);

                var buttonTemp = newTile.GetComponent<Button>();
                buttonTemp.onClick.RemoveAllListeners();
                buttonTemp.onClick.AddListener(() => LittleGuy_EquipCosmetic(tile, guyRef));
            }
            else if (newGuyRef)
            {
                if (find == null)
                    find = allCosmeticTiles.Find(x => x.unlockDataLink == cosmetic);

                if (find != null)
                {
                    var buttonTemp = find.rect.GetComponent<Button>();
                    buttonTemp.onClick.RemoveAllListeners();
                    buttonTemp.onClick.AddListener(() => LittleGuy_EquipCosmetic(find, guyRef));
                }
            }
        }

        // Only tiles of the requested type whose inventory stack is above 0 are shown. index
        // counts the tiles placed so far and drives the grid.
        int spotLength = allCosmeticTiles.Count;
        for (int i = 0; i < spotLength; i++)
        {
            CosmeticTile allCosmetic = allCosmeticTiles[i];
            CosmeticUnlock cosmeticRef = allCosmetic.unlockDataLink;
            if (cosmeticRef == null || cosmeticRef.dataRef == null || cosmeticRef.dataRef.cosmeticType != type) continue;

            CosmeticData cosmetic = cosmeticRef.dataRef;

            InventoryItem findInventory = inventory.Find(x => x.itemRef.linkedCosmetic == cosmetic);
            if (findInventory == null)
            {
                if (allCosmetic != null && allCosmetic.rect != null)
                    allCosmetic.rect.gameObject.SetActive(false);
                Debug.LogWarning("CantFindAccessoryInInventory: findInventory == null");
                continue;
            }
            if (findInventory.amountInStack <= 0)
            {
                if (allCosmetic != null && allCosmetic.rect != null)
                    allCosmetic.rect.gameObject.SetActive(false);
                continue;
            }

            Translator tt = allCosmetic.rect.GetComponent<Translator>();
            string keyToComPare = "ui.cosmetic.selecthat";
            if (tt.storeBaseKey != keyToComPare)
            {
                tt.storeBaseKey = keyToComPare;
                tt.ReloadKey();
            }

            // The grid has 3 columns and at most 3 rows. For index 4, xAmount is 3, ySize is
            // ceil(4/3) = 2, row is 1 and column is 1.
            int xSize = 3;
            int maxLimit = 3;
            int ySize = Mathf.Clamp(Mathf.CeilToInt((float)index / (float)xSize), 1, maxLimit);

            Vector2 sizeOf = allCosmetic.rect.sizeDelta;
            float defaultGap = 35;

            int xAmount = Mathf.Clamp(index + 1, 1, xSize);

            //Bg Size Change
            littleGuyCosmetic_PopulatedMenu.sizeDelta = new Vector2((xAmount * sizeOf.x) + (xAmount + 1) * defaultGap, (ySize * sizeOf.y) + (ySize + 1) * defaultGap);

            int row = Mathf.FloorToInt(index / maxLimit);
            int column = index % xSize;

            Vector2 firstPos = littleGuyCosmetic_PrefabTile.anchoredPosition;
            // Each column is placed further left and each row further down from the prefab's
            // anchored position.
            Vector2 targetPos = new Vector2(firstPos.x - ((column * defaultGap) + (column * sizeOf.x)), firstPos.y - ((row * defaultGap) + (row * sizeOf.y)));

            allCosmetic.rect.anchoredPosition = targetPos;
            allCosmetic.rect.SetAsFirstSibling();
            allCosmetic.rect.gameObject.SetActive(true);

            var buttonTemp = allCosmetic.rect.GetComponent<Button>();
            buttonTemp.onClick.RemoveAllListeners();
            buttonTemp.onClick.AddListener(() => LittleGuy_EquipCosmetic(allCosmetic, guyRef, findInventory));

            // Child 0 of a tile holds the cosmetic's sprite, and child 1 shows the stack as text
            // such as "3x".
            allCosmetic.rect.GetChild(0).GetComponent<Image>().sprite = cosmetic.mainSprite;

            Transform amountHolder = allCosmetic.rect.GetChild(1);
            TMP_Text amountText = amountHolder.GetComponent<TMP_Text>();
            amountText.SetText($"{findInventory.amountInStack}x");
            amountHolder.gameObject.SetActive(true);
            allCosmetic.amountText = amountText;

            Debug.Log($"Added hat to cosmetic selectMenu: {index}, name = {cosmetic.cosmeticName}, unlockedAmount = {spotLength}");
            index++;
        }

        // The selector frame is moved onto the tile of the guy's current hat. If the hat has no
        // tile, the frame is hidden and an error is logged.
        CheckCosmeticHatDisplay(guyRef);
        CosmeticData hat = guyRef.CosmeticHat;
        if (hat != null)
        {
            CosmeticTile found = allCosmeticTiles?.Find(x => x != null && x.unlockDataLink != null && x.unlockDataLink.dataRef == hat);
            if (found != null)
            {
                cosmeticSelector.localPosition = found.rect.localPosition;
                cosmeticSelector.gameObject.SetActive(true);
            }
            else
            {
                cosmeticSelector.gameObject.SetActive(false);
                Debug.LogError($"Can't Find Cosmetic tile for data named: {hat.cosmeticName}");
            }
        }
        else
            cosmeticSelector.gameObject.SetActive(false);

        // The populated menu always opens at a fixed offset of (-240, 0).
        Vector2 targetPosHolder = new Vector2(-240, 0);
        littleGuyCosmetic_PopulatedMenu.anchoredPosition = targetPosHolder;

        GameObject holderGO = littleGuyCosmetic_PopulatedMenu.gameObject;
        bool onlyDisable = holderGO.activeSelf;
        // Opening the type that matches currentType toggles the populated menu, and any other type
        // always shows it.
        holderGO.SetActive(type == currentType ? !onlyDisable : true);
    }
}
