/*
 * Drives two per-frame systems of the Manager: the selected-item display and the worker task
 * assigner. The display picks a building, plant or empty state, fetches a localized title through
 * a Translator only when the shown sprite changes, mirrors it onto a duplicate box, animates a
 * pop, settle and bob, and handles the next/previous keys and their on-screen buttons. The
 * assigner runs on a fixed interval: Brain_Create registers task handlers once, Brain_Decide
 * rebuilds the candidate tile lists at most once per tick, and idle guys get work, go fishing, are
 * paired for meetups, or sit or wander. Orientation changes re-anchor the layout and rerun a
 * bottom-menu adjustment coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static AfterDayCycle;
using Debug = UnityEngine.Debug;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;


public partial class Manager : MonoBehaviour
{
    /// <summary>
    /// Called with the frame delta. The expensive work (translator lookups, popup resets) only runs
    /// when the displayed sprite differs from the target sprite, so it happens once per selection
    /// change. The count/cost texts are cached through previousDisplayString so SetText only runs
    /// when the text changes, except in the special-building branch.
    /// </summary>
    private void Update_ManageUISeedDisplay(float delta)
    {
        // A plant slot whose itemRef is null counts as no plant, so it falls through to the empty
        // state.
        bool hasPlant = plantToPlant != null && plantToPlant.itemRef != null;
        bool hasBuilding = buildingToPlace != null;

        if (hasPlant || hasBuilding)
        {
            // Choose the sprite you want to use (building or plant)
            if (hasBuilding)
            {
                // A building selection wins over a plant when both are set, because this branch is
                // tested first.
                Sprite buildingSprite = buildingToPlace.sprite;
                // The refresh below runs only when the shown sprite differs from the building's
                // sprite, so the translator work is done once per change instead of every frame.
                if (cs_displayBox.sprite != buildingSprite)
                {
                    // Translators are added on first use, one on the display box and one on the
                    // duplicate holder, so both carry the same key; later selections reuse them.
                    Translator translator = cs_displayBox.gameObject.GetComponent<Translator>();
                    if (translator == null)
                    {
                        translator = cs_displayBox.AddComponent<Translator>();
                    }
                    Translator translatorDupe = cs_displayHolderDuplicate.gameObject.GetComponent<Translator>();
                    if (translatorDupe == null)
                    {
                        translatorDupe = cs_displayHolderDuplicate.AddComponent<Translator>();
                    }


                    // Example: a building named "Fish Trap" becomes "fishtrap", giving the key
                    // "building.fishtrap.title".
                    string buildingName = buildingToPlace.buildingName.Replace(" ", "").ToLower();
                    string key = "building." + buildingName + ".title";
                    translator.storeBaseKey = key;
                    translatorDupe.storeBaseKey = key;
                    // Clearing partTwoKey drops any seed or sapling suffix that a previous plant
                    // selection left on the shared translator.
                    translator.partTwoKey = "";
                    translatorDupe.partTwoKey = "";

                    // The resolved title feeds both hover texts and the description popup below.
                    cs_stringText = translator.ReturnKey();

                    if(!clearSelectionButton.activeSelf)
                    {
                        clearSelectionButton.SetActive(true);
                    }
                    // cs_Empty false switches the holder from recentring to bobbing, and
                    // cs_spriteChanged starts the pop animation further down.
                    cs_Empty = false;
                    cs_spriteChanged = true;
                    cs_displayBox.sprite = buildingSprite;
                    cs_DisplayHover.hoverText = cs_stringText;
                    // Restarting the popup timer gives the title its 2 second window; the timer
                    // check at the end of this method then hides the popup only if it still shows
                    // this text.
                    cs_StartPopupTime = true;
                    cs_popupWaitTimer = 0f;
                    // Unlike the plant and empty branches, a building opens the description popup
                    // only when no description is already showing.
                    if(dp_currentDescription == "")
                    {
                        dp_currentDescription = cs_stringText;
                        dp_descriptionPopupActive = true;
                        dp_InWorldPos = cs_HolderOb.position;
                        dp_set = false;
                    }
                    cs_displayBoxDuplicate.sprite = buildingSprite;
                    cs_DisplayHoverDuplicate.hoverText = cs_stringText;
                    // The first child, which the plant branch shows only for water-plant seeds, is
                    // always hidden for buildings.
                    cs_displayBox.transform.GetChild(0).gameObject.SetActive(false);
                }


                string newBuildingDisplayString;
                // Purchasable special buildings show their price in the cost colour and rewrite
                // all three texts every frame without touching the previousDisplayString cache.
                // "<sprite=0>" is a TextMeshPro inline sprite tag, so a cost of 25 renders as "25"
                // followed by sprite 0.
                if(!buildingToPlace.notPurchasable && buildingToPlace.specialBuildingType != SpecialBuildingType.None)
                {
                    string cost = $"{buildingToPlace.cost} <sprite=0>";
                    mm_countOrCostText.SetText(cost);
                    mm_countOrCostText.color = ui_costColor;
                    mm_countOrCostTextShadow.SetText(cost);
                    mm_countOrCostTextDuplicate.SetText(cost);
                }
                else
                {
                    string cost = $"{buildingToPlace.cost} <sprite=0>";
                    // Owned stock beats price: with 3 in the linked inventory slot the text is
                    // "3", and with 0 it is "25 <sprite=0>" for a cost of 25.
                    newBuildingDisplayString = $"{(buildingLinkedToInventorySlot.amountInStack >= 1 ? buildingLinkedToInventorySlot.amountInStack : cost)}";

                    // previousDisplayColor and previousDisplayString hold the last values written,
                    // so colour and text are only pushed to TextMeshPro when they change; the
                    // shadow and duplicate texts always receive the same string as the main one.
                    if (previousDisplayColor != ui_costColor)
                    {
                        previousDisplayColor = ui_costColor;
                        mm_countOrCostText.color = ui_costColor;
                    }
                    if (!string.Equals(previousDisplayString, newBuildingDisplayString))
                    {
                        previousDisplayString = newBuildingDisplayString;
                        mm_countOrCostText.SetText(newBuildingDisplayString);
                        mm_countOrCostTextShadow.SetText(newBuildingDisplayString);
                        mm_countOrCostTextDuplicate.SetText(newBuildingDisplayString);
                    }
                }
                
            }
            else
            {
                Item itemRef = plantToPlant.itemRef;
                // The UI-specific sprite is preferred, falling back to the world sprite when none
                // is set.
                Sprite plantSprite = itemRef.displaySpriteUI != null ? itemRef.displaySpriteUI : itemRef.displaySprite;
                if (cs_displayBox.sprite != plantSprite)
                {
                    // Dont do this! This is when the seed menu is out and we are simply showing the selected plant!
                    if (menuOpen && mm_Main.anchoredPosition.y > 0f)
                    {
                        // Only the sprite is swapped here. Because it now matches, the title,
                        // hover texts, popup and duplicate are not refreshed for this plant until
                        // the shown sprite changes again.
                        cs_displayBox.sprite = plantSprite;
                    }
                    else
                    {
                        Translator translator = cs_displayBox.gameObject.GetComponent<Translator>();
                        if (translator == null)
                        {
                            translator = cs_displayBox.AddComponent<Translator>();
                        }
                        string itemName = itemRef.itemName.ToLower();
                        // Only planting items get the seed and sapling handling. These items read
                        // linkedPlant[0], so a planting item needs at least one linked plant.
                        // Non-planting items leave the first child as it was.
                        bool isSeed = itemRef.forPlanting;
                        bool isSapling = false;
                        if (isSeed)
                        {
                            if (itemName.Contains("sapling"))
                            {
                                isSapling = true;
                            }
                            if (itemRef.linkedPlant[0].isWaterPlant)
                            {
                                cs_displayBox.transform.GetChild(0).gameObject.SetActive(true);
                            }
                            else
                            {
                                cs_displayBox.transform.GetChild(0).gameObject.SetActive(false);
                            }
                        }
                        bool isSunFlower = itemName.Contains("sunflower");
                        // Key derivation: "Carrot Seed" lowercases to "carrot seed", loses "seed"
                        // and the space, and becomes "item.carrot" with part two "label.seed".
                        // "Oak Sapling" becomes "item.oak" with "label.sapling". Any name
                        // containing "sunflower" gets no part two.
                        string plantName = itemName.Replace("seed", "").Replace("sapling", "").Replace(" ", "");
                        string key = "item." + plantName;
                        translator.storeBaseKey = key;
                        translator.partTwoKey = isSeed && !isSunFlower ? (isSapling ? "label.sapling" : "label.seed") : "";

                        string stringText = translator.ReturnKey();
                        cs_stringText = stringText;

                        if (!clearSelectionButton.activeSelf)
                        {
                            clearSelectionButton.SetActive(true);
                        }
                        cs_Empty = false;
                        cs_spriteChanged = true;
                        cs_displayBox.sprite = plantSprite;
                        cs_DisplayHover.hoverText = cs_stringText;
                        cs_StartPopupTime = true;
                        cs_popupWaitTimer = 0f;

                        // Plants always take over the description popup, replacing whatever it
                        // showed.
                        dp_currentDescription = cs_stringText;
                        dp_descriptionPopupActive = true;
                        dp_InWorldPos = cs_HolderOb.position;
                        dp_set = false;

                        

                        cs_displayBoxDuplicate.sprite = plantSprite;
                        cs_DisplayHoverDuplicate.hoverText = cs_stringText;
                    }
                    
                }

                // The stack count is shown while any are owned, otherwise the item price with the
                // currency sprite; either way the text keeps the cost colour.
                bool plantInInventory = plantToPlant.amountInStack > 0;

                string plantStackText = plantInInventory ? $"{plantToPlant.amountInStack}" : $"{plantToPlant.itemRef.cost} <sprite=0>";
                Color plantStackColor = !plantInInventory ? ui_costColor : ui_highlightedColor;

                if (previousDisplayColor != ui_costColor)
                {
                    previousDisplayColor = ui_costColor;
                    mm_countOrCostText.color = ui_costColor;
                }
                if (!string.Equals(previousDisplayString, plantStackText))
                {
                    previousDisplayString = plantStackText;
                    mm_countOrCostText.SetText(plantStackText);
                    mm_countOrCostTextShadow.SetText(plantStackText);
                    mm_countOrCostTextDuplicate.SetText(plantStackText);
                }
            }
        }
        else
        {
            // Empty state: its refresh runs once, when the box switches to the empty sprite.
            Sprite emptyDisplaySprite = cs_EmptyDisplaySprite;

            if (cs_displayBox.sprite != emptyDisplaySprite)
            {
                Translator translator = cs_displayBox.gameObject.GetComponent<Translator>();
                if (translator == null)
                {
                    translator = cs_displayBox.AddComponent<Translator>();
                }
                string key = "item.empty";
                translator.storeBaseKey = key;
                translator.partTwoKey = "";

                cs_stringText = translator.ReturnKey();

                if (clearSelectionButton.activeSelf)
                {
                    clearSelectionButton.SetActive(false);
                }
                // cs_Empty true makes the bob step pull the images back to y 0 instead of bobbing.
                cs_displayBox.transform.GetChild(0).gameObject.SetActive(false);
                cs_Empty = true;
                cs_spriteChanged = true;
                cs_displayBox.sprite = emptyDisplaySprite;
                cs_DisplayHover.hoverText = cs_stringText;
                cs_StartPopupTime = true;
                cs_popupWaitTimer = 0f;
                dp_currentDescription = cs_stringText;
                dp_descriptionPopupActive = true;
                dp_InWorldPos = cs_HolderOb.position;
                dp_set = false;
                cs_displayBoxDuplicate.sprite = emptyDisplaySprite;
                cs_DisplayHoverDuplicate.hoverText = cs_stringText;
            }

            // An empty selection clears all three count/cost texts, and the cache makes this
            // happen only once.
            string newEmptyDisplayString = "";
            if (!string.Equals(previousDisplayString, newEmptyDisplayString))
            {
                previousDisplayString = newEmptyDisplayString;
                mm_countOrCostText.SetText(newEmptyDisplayString);
                mm_countOrCostTextShadow.SetText(newEmptyDisplayString);
                mm_countOrCostTextDuplicate.SetText(newEmptyDisplayString);
            }
        }

        Transform image = cs_displayBox.transform;
        Transform imageDupe = cs_displayBoxDuplicate.transform;

        if (cs_spriteChanged)
        {
            // Pop: scale moves toward 1.2 at 7/2.45 ≈ 2.86 per second and y toward 15 at 300/1.4 ≈
            // 214 per second, so from scale 1 the scale part takes about 0.07 s. The duplicate
            // reuses the main image's y so both stay in step. Positions written here are written
            // again by the bob or recentre step later in the same frame.
            image.localScale = Vector3.one * Mathf.MoveTowards(image.localScale.x, 1.2f, (7f / 2.45f) * delta);
            float imageY = Mathf.MoveTowards(image.localPosition.y, 15f, (300f / 1.4f) * delta);
            image.localPosition = new Vector3(0f, imageY, 0f);
            imageDupe.localScale = Vector3.one * Mathf.MoveTowards(imageDupe.localScale.x, 1.2f, (7f / 2.45f) * delta);
            imageDupe.localPosition = new Vector3(0f, imageY, 0f);

            float targetEndY = 15f;
            Vector3 targetEndScale = Vector3.one * 1.2f;

            // MoveTowards lands exactly on its target, so exact equality is how completion is
            // detected; only then does the settle delay timer restart.
            if (image.localScale == targetEndScale && image.localPosition.y == targetEndY && imageDupe.localScale == targetEndScale && imageDupe.localPosition.y == targetEndY)
            {
                cs_spriteChanged = false;
                cs_Timer = 0f;
            }
        }
        else
        {
            // Settle: once 0.15 s have passed, the images shrink toward scale 1 at 5 per second
            // and move toward y 2 with a step of 50 × delta passed through EaseInQuart.
            cs_Timer += delta;
            if (cs_Timer > 0.15f)
            {
                image.localScale = Vector3.one * Mathf.MoveTowards(image.localScale.x, 1f, 5f * delta);
                image.localPosition = new Vector3(0f, Mathf.MoveTowards(image.localPosition.y, 2f, EaseInQuart(70f / 1.4f * delta)), 0f);
                imageDupe.localScale = Vector3.one * Mathf.MoveTowards(imageDupe.localScale.x, 1f, 5f * delta);
                imageDupe.localPosition = new Vector3(0f, Mathf.MoveTowards(imageDupe.localPosition.y, 2f, EaseInQuart(70f / 1.4f * delta)), 0f);
            }
        }
        // Bob phase; it only grows.
        cs_SineTime += delta;

        // The holders are found from the images' parents on first use; the frame in which that
        // happens skips the bob step.
        if (cs_displayHolder == null || cs_displayHolderDuplicate == null)
        {
            cs_displayHolder = image.parent.GetComponent<RectTransform>();
            cs_displayHolderDuplicate = imageDupe.parent.GetComponent<RectTransform>();
        }
        else
        {
            // 2.2 radians per second gives a bob period of 2π/2.2 ≈ 2.86 s at amplitude 1. When
            // the box is empty, the images instead move toward y 0 at 2.2/0.2 = 11 units per
            // second.
            float bobbingSpeed = 1.1f * 2;

            if (cs_Empty)
            {
                float tY = Mathf.MoveTowards(image.localPosition.y, 0f, bobbingSpeed * delta / 0.2f);
                image.localPosition = new Vector3(0f, tY, 0f);
                float dupeY = Mathf.MoveTowards(imageDupe.localPosition.y, 0f, bobbingSpeed * delta / 0.2f);
                imageDupe.localPosition = new Vector3(0f, dupeY, 0f);
            }
            else
            {
                float bobbingAmount = 1f;

                float y = Mathf.Sin(cs_SineTime * bobbingSpeed) * bobbingAmount;
                image.localPosition = new Vector3(0f, y, 0f);
                imageDupe.localPosition = new Vector3(0f, y, 0f); // same pos and sin val 
            }
        }

        // A held left mouse button keeps an on-screen button drawn pressed, checked below together
        // with its hover state.
        bool isLeftDown = Input.GetMouseButton(0);

        // Key bindings come from the SaveManager, resolved once from its singleton or, failing
        // that, by scene search.
        if (saveManager == null)
        {
            saveManager = SaveManager.instance != null ? SaveManager.instance : FindAnyObjectByType<SaveManager>();
        }

        if (cs_EHover == null)
        {
            cs_EHover = cs_EButton.gameObject.GetComponent<ButtonHover>();
        }

        // A key press cycles the selection once, and holding the key redraws the button pressed
        // each frame. After the key is released, the button stays pressed only while it is hovered
        // and the left mouse is held; otherwise it returns to y 1 and the base colour.
        if (GetKeyDown(saveManager.key_seedNext.keycode)) GrabPlant(1);
        if(GetKey(saveManager.key_seedNext.keycode))
        {
            CS_EPress();
        }
        else if (cs_EPressed)
        {
            if (!cs_EHover.hovered || !isLeftDown)
            {
                cs_EPressed = false;
                var btnRT = cs_EButton.rectTransform;
                var btnPos = btnRT.localPosition;
                btnRT.localPosition = new Vector3(btnPos.x, 1f, 0f);
                cs_EButton.color = ui_baseColor;
            }
        }

        if (cs_QHover == null)
        {
            cs_QHover = cs_QButton.gameObject.GetComponent<ButtonHover>();
        }

        // Same handling for the previous key, which cycles by -1.
        if (GetKeyDown(saveManager.key_seedPrevious.keycode)) GrabPlant(-1);
        if (GetKey(saveManager.key_seedPrevious.keycode))
        {
            CS_QPress();
        }
        else if (cs_QPressed)
        {
            if (!cs_QHover.hovered || !isLeftDown)
            {
                cs_QPressed = false;
                var btnRT = cs_QButton.rectTransform;
                var btnPos = btnRT.localPosition;
                btnRT.localPosition = new Vector3(btnPos.x, 1f, 0f);
                cs_QButton.color = ui_baseColor;
            }
        }

        // After more than 2 seconds the description popup is hidden, but only if it still shows
        // the title set with this timer, so a description put up since is left alone.
        if(cs_StartPopupTime)
        {
            cs_popupWaitTimer += delta;
            if (cs_popupWaitTimer > 2f)
            {
                if (dp_currentDescription == cs_stringText)
                {
                    dp_descriptionPopupActive = false;
                }
                cs_StartPopupTime = false;
                cs_popupWaitTimer = 0f;
            }

        }
    }

    /// <summary>
    /// The UI button changes the selection, as its key does on a key down, and plays the press visuals.
    /// </summary>
    public void CS_EButtonPress()
    {
        GrabPlant(1);
        CS_EPress();
    }

    /// <summary>
    /// On-screen counterpart for the previous key: cycles by -1, then draws the press.
    /// </summary>
    public void CS_QButtonPress()
    {
        GrabPlant(-1);
        CS_QPress();
    }

    /// <summary>
    /// Shows the selected-seed group at full alpha and restarts its fade timer. It then draws the E
    /// button pressed, moved to y -3 and darkened, until the release logic in
    /// Update_ManageUISeedDisplay restores y 1 and the base colour.
    /// </summary>
    void CS_EPress()
    {
        mm_fadeTimer = 0f;
        mm_SelectedSeedGroup.alpha = 1f;
        cs_EPressed = true;
        var btnRT = cs_EButton.rectTransform;
        var btnPos = btnRT.localPosition;
        btnRT.localPosition = new Vector3(btnPos.x, -3f, 0f);
        cs_EButton.color = ui_baseColor_Dark;

    }

    /// <summary>
    /// Same as CS_EPress, for the Q button.
    /// </summary>
    void CS_QPress()
    {
        mm_fadeTimer = 0f;
        mm_SelectedSeedGroup.alpha = 1f;
        cs_QPressed = true;
        var btnRT = cs_QButton.rectTransform;
        var btnPos = btnRT.localPosition;
        btnRT.localPosition = new Vector3(btnPos.x, -3f, 0f);
        cs_QButton.color = ui_baseColor_Dark;
    }



    /// <summary>
    /// Called on every assigner tick. brainDictCreated makes the registration run once, which
    /// matters because Dictionary.Add throws on a key that is already present. Supply gets base
    /// bias 100 and interact 98, so supply has the higher base of the two.
    /// </summary>
    void Brain_Create()
    {
        try
        {

            if (!brainDictCreated)
            {
                taskDelegates.Add(PossibleTasks.Supply, Supply);
                taskDelegates.Add(PossibleTasks.Interact, Interact);
                taskDelegates.Add(PossibleTasks.HarvestMark, HarvestMark);
                taskDelegates.Add(PossibleTasks.Carry, Carry);
                taskDelegates.Add(PossibleTasks.Water, Water);
                taskDelegates.Add(PossibleTasks.Plant, Plant);
                taskDelegates.Add(PossibleTasks.Harvest, Harvest);
                taskDelegates.Add(PossibleTasks.Weed, Weed);
                taskDelegates.Add(PossibleTasks.Pluck, Pluck);

                supplyTask = new TaskHolder() { task = PossibleTasks.Supply, bias_base = 100 };
                interactTask = new TaskHolder() { task = PossibleTasks.Interact, bias_base = 98 };

                brainDictCreated = true;
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Brain_Create() : Error, " + ex.Message);
        }
    }

    /// <summary>
    /// Rebuilds the candidate lists the task handlers draw from and returns whether there is any
    /// work. The lists are allocated once with capacity tileData.Length and cleared on later calls,
    /// so their references stay stable between ticks.
    /// </summary>
    bool Brain_Decide()
    {
        bool hasOptions = false;
        try
        {
            if (!unNulledLists)
            {
                int tileDataLength = tileData.Length;

                brain_MarkedTiles = new List<FarmTileData>(tileDataLength);
                brain_WaterableTiles = new List<FarmTileData>(tileDataLength);
                brain_PlantableTiles = new List<FarmTileData>(tileDataLength);
                brain_HarvestableTiles = new List<FarmTileData>(tileDataLength);
                brain_WeedableTiles = new List<FarmTileData>(tileDataLength);
                brain_PluckableTiles = new List<FarmTileData>(tileDataLength);
                brain_FishableTiles = new List<FarmTileData>(tileDataLength);
                brain_DirtTiles = new List<FarmTileData>(tileDataLength);

                unNulledLists = true;
            }
            else
            {
                brain_MarkedTiles.Clear();
                brain_WaterableTiles.Clear();
                brain_PlantableTiles.Clear();
                brain_HarvestableTiles.Clear();
                brain_WeedableTiles.Clear();
                brain_PluckableTiles.Clear();
                brain_FishableTiles.Clear();
                brain_DirtTiles.Clear();
            }

            if (supplyTask != null)
            {
                //Reset bias every time task is infinite
                supplyTask.bias_current = supplyTask.bias_base;
                // Once Brain_Create has created supplyTask, this alone makes the result true.
                hasOptions = true;
            }

            if (itemsRequested != null && itemsRequested.Count > 0)
            {
                hasOptions = true;
            }

            if (itemsToCarry != null && itemsToCarry.Count > 0)
            {
                hasOptions = true;
            }


            // Scans every cell of the farm tilemap bounds, with the max edges exclusive. Locked
            // tiles and tiles already targeted are left out of every list.
            if (tileData != null)
            {
                BoundsInt bounds = farmTilemap.cellBounds;

                int minX = bounds.xMin;
                int minY = bounds.yMin;
                int maxX = bounds.xMax;
                int maxY = bounds.yMax;

                for (int x = minX; x < maxX; x++)
                {
                    for (int y = minY; y < maxY; y++)
                    {
                        FarmTileData data = GetFarmTileAt(x, y);

                        if (data.locked || data.currentlyTargeted)
                        {
                            continue; // Skip this iteration
                        }

                        // Shoreline water is water that is not a pond. Such tiles are considered
                        // only when something stands on them, and only for marking, sowing,
                        // harvesting and plucking, never for watering or weeding.
                        bool isShorelineWater = data.isWaterTile && !data.isPond;

                        if (data.isDirt || isShorelineWater)
                        {
                            if (isShorelineWater)
                            {
                                if (data.objectRef != null)
                                {
                                    if (IsMarkedCheck(data))
                                    {
                                        brain_MarkedTiles.Add(data);
                                        hasOptions = true;
                                    }

                                    if (IsSowwableCheck(data))
                                    {
                                        brain_PlantableTiles.Add(data);
                                        hasOptions = true;
                                    }

                                    if (IsHarvestableCheck(data))
                                    {
                                        brain_HarvestableTiles.Add(data);
                                        hasOptions = true;
                                    }

                                    if (IsPluckableCheck(data))
                                    {
                                        brain_PluckableTiles.Add(data);
                                        hasOptions = true;
                                    }
                                }
                            }
                            else
                            {
                                // Every unlocked, untargeted dirt tile goes into brain_DirtTiles
                                // without affecting the result. Weeding is checked even on an
                                // empty tile; the other checks need an object.
                                brain_DirtTiles.Add(data);

                                if (IsWeedableCheck(data))
                                {
                                    brain_WeedableTiles.Add(data);
                                    hasOptions = true;
                                }

                                if (data.objectRef != null)
                                {
                                    if (IsMarkedCheck(data))
                                    {
                                        brain_MarkedTiles.Add(data);
                                        hasOptions = true;
                                    }

                                    if (IsWaterableCheck(data, true))
                                    {
                                        brain_WaterableTiles.Add(data);
                                        hasOptions = true;
                                    }

                                    if (IsSowwableCheck(data))
                                    {
                                        brain_PlantableTiles.Add(data);
                                        hasOptions = true;
                                    }

                                    if (IsHarvestableCheck(data))
                                    {
                                        brain_HarvestableTiles.Add(data);
                                        hasOptions = true;
                                    }

                                    if (IsPluckableCheck(data))
                                    {
                                        brain_PluckableTiles.Add(data);
                                        hasOptions = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Fishable spots come from the separate shoreline list, skipping tiles under a fish
            // trap and tiles floored with a bridge.
            if (allShorelineWaterTiles != null)
            {
                int shorelineTilesCount = allShorelineWaterTiles.Count;

                if (shorelineTilesCount > 0)
                {
                    // Looked up on each call; without a pond manager, every remaining tile counts
                    // as fishable.
                    PondDetailManager pondManager = PondDetailManager.Instance != null ? PondDetailManager.Instance : FindAnyObjectByType<PondDetailManager>();
                    bool pondsSetup = pondManager != null;

                    for (int u = 0; u < shorelineTilesCount; u++)
                    {
                        FarmTileData fb = allShorelineWaterTiles[u].dataRef;

                        BuildingRefInTile buildingData = fb.buildingData;
                        if (buildingData != null && buildingData.data == fishTrap)
                        {
                            continue;
                        }

                        BuildingRefInTile floorData = fb.floorData;
                        if (floorData != null && floorData.data != null && floorData.data.buildingTile == bridgeTile)
                        {
                            continue;
                        }

                        // River tiles are always fishable. A non-river tile in a known pond
                        // qualifies only if the pond has at least 4 tiles; a tile in no known pond
                        // qualifies.
                        if (!fb.riverTile && pondsSetup)
                        {
                            PondDetailManager.Pond pond;
                            if (pondManager.GetPond((Vector3Int)fb.tilePos, out pond))
                            {
                                //if theres something on it, even if it's a lesser pond tile, do not let it get fished!
                                if (pond.allTilesWithinPond.Count >= 4 && fb.objectRef == null)
                                {
                                    brain_FishableTiles.Add(fb);
                                    hasOptions = true;
                                }
                            }
                            else
                            {
                                brain_FishableTiles.Add(fb);
                                hasOptions = true;
                            }
                        }
                        else
                        {
                            brain_FishableTiles.Add(fb);
                            hasOptions = true;
                        }
                    }
                }
            }


            // Keeps one HarvestableObject per animal, keyed by its GameObject. It is created on
            // first sight, and after that only availableForHarvest is refreshed. Entries are never
            // removed here, and animals do not affect the returned value.
            if (animalSlots != null)
            {
                int animalSlotsCount = animalSlots.Count;
                if (animalSlotsCount > 0)
                {
                    for (int u = 0; u < animalSlotsCount; u++)
                    {
                        // Each slot is expected to hold an animal.
                        Animal animal = animalSlots[u].animalRef;
                        GameObject animalObj = animal.gameObject;


                        if (findHarvestableObject == null)
                        {
                            findHarvestableObject = new Dictionary<GameObject, HarvestableObject>();
                        }
                        if (brain_HarvestableObjects == null)
                        {
                            brain_HarvestableObjects = new List<HarvestableObject>();
                        }

                        findHarvestableObject.TryGetValue(animalObj, out HarvestableObject relatedObj);


                        if (relatedObj == null)
                        {
                            HarvestableObject hObj = new HarvestableObject()
                            {
                                scriptToAccess = animal,
                                objectRef = animalObj,
                                availableForHarvest = animal.readyToHarvest,
                                currentlyTargeted = false,
                            };

                            brain_HarvestableObjects.Add(hObj);
                            // The stored value is the object just appended, the same reference as
                            // hObj, so the list and the dictionary share it.
                            findHarvestableObject.Add(animalObj, brain_HarvestableObjects[brain_HarvestableObjects.Count - 1]);
                        }
                        else
                        {
                            relatedObj.availableForHarvest = animal.readyToHarvest;
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            // Exception frames run from the throw site out to this method, so the last frame is
            // this method and the number is the line in it that led to the error. It is 0 when no
            // line information is available.
            StackTrace trace = new StackTrace(ex, true);
            int line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();

            string errorString = string.Format("Error in Brain_Decide() : Error, (source:{0}) ", line) + ex.Message;

            Debug.LogError(errorString);
        }
        return hasOptions;
    }

    /// <summary>
    /// Throttled to one run per guyTaskAssignCheckFrequency seconds. Subtracting the interval keeps
    /// the overshoot: with a 0.5 s interval and 0.52 s accumulated, it runs and keeps 0.02 s.
    /// </summary>
    void Update_LittleGuyTaskAssigner()
    {
        try
        {
            guyTaskCheckTimer += Time.deltaTime;

            if (guyTaskCheckTimer < guyTaskAssignCheckFrequency)
            {
                return;
            }
            else
            {
                guyTaskCheckTimer -= guyTaskAssignCheckFrequency;
            }

            // Waiting times below advance by the interval, not the frame time.
            float delta = guyTaskAssignCheckFrequency;


            Brain_Create(); //If task dictionary is not setup, set it up!

            bool hasOptions = false;
            bool decisionDoneThisFrame = false;

            // Passed to Fish and multiplied by 0.9 each time Fish returns true, so later guys in
            // one tick get 0.6, 0.54, 0.486 and so on.
            float fishingChance = 0.6f;
            brain_Timer += delta;

            // Filled only by meetup pairing, so a paired guy is not given a second task in this
            // tick.
            HashSet<LittleGuy> taskedGuysThisFrame = new();

            guysToGiveJobs.Clear();

            for (int i = 0; i < littleGuys.Count; i++) {
                LittleGuy guy = littleGuys[i];

                // Guys with a task are skipped. A waiting guy is reconsidered only after 1 second
                // of accumulated interval, for example four ticks at 0.25 s. Meanwhile it stays in
                // joblessGuys and can still be paired below.
                if (guy.doingTask)
                {
                    continue;
                }
                if (guy.waitingForPossibleMeetup)
                {
                    guy.waitingTime += delta;
                    if (guy.waitingTime < 1f) continue;

                    guy.waitingTime = 0f;
                    guy.waitingForPossibleMeetup = false;
                }

                try
                {
                    //First off, we want to decide what tasks are currently availible, and make a pass on this before assigning tasks
                    if (!decisionDoneThisFrame)
                    {
                        // Brain_Decide runs lazily for the first idle guy, so ticks with no idle
                        // guys skip the tile scan entirely.
                        hasOptions = Brain_Decide();
                        decisionDoneThisFrame = true;
                    }
                }
                catch (System.Exception)
                {
                    Debug.LogError("Error in Brain Decide");
                }

                guysToGiveJobs.Add(guy);

                // Checks is only tried when Brain_Decide found work, and a true result clears
                // waiting. Otherwise the guy is sent fishing unless fishing is disabled. If that
                // fails too, it waits and joins joblessGuys, with the Contains check keeping it
                // there only once.
                if (hasOptions ? Checks(guy) : false)
                {
                    guy.waitingForPossibleMeetup = false;
                    continue;
                }
                else
                {
                    if (!fishingDisabledAtStart && Fish(guy, fishingChance, true))
                    {
                        fishingChance *= 0.9f;
                    }
                    else
                    {
                        guy.waitingForPossibleMeetup = true;
                    }

                    if (guy.waitingForPossibleMeetup)
                    {
                        if (!joblessGuys.Contains(guy))
                        {
                            joblessGuys.Add(guy);
                        }
                    }
                    continue;
                }
            }

            // The snapshot is taken before pairing, so the cleanup pass sees every guy that
            // started this pass as jobless.
            var joblessGuysListCopy = new List<LittleGuy>(joblessGuys);

            int jobGuysCount = joblessGuys.Count;
            for (int i = 0; i < jobGuysCount; i++)
            {
                LittleGuy guy = joblessGuys[i];
                if (guy == null) continue;
                if (guy.doingTask) continue;
                if (taskedGuysThisFrame.Contains(guy)) continue;

                // The partner is simply the next eligible guy later in joblessGuys, not the
                // nearest one.
                LittleGuy closestFella = null;
                for (int j = i + 1; j < jobGuysCount; j++)
                {
                    LittleGuy other = joblessGuys[j];
                    if (other == null) continue;
                    if (other.doingTask) continue;
                    if (taskedGuysThisFrame.Contains(other)) continue;

                    closestFella = other;
                    break;
                }

                // chance to meet
                if (closestFella != null && UnityEngine.Random.value <= 0.3f)
                {
                    // Each eligible guy with a partner has a 30% chance to start a meetup, and
                    // both stop waiting.
                    guy.waitingForPossibleMeetup = false;
                    closestFella.waitingForPossibleMeetup = false;

                    // Logical midpoint (meeting point)
                    Vector2 midpoint = (guy.transform.position + closestFella.transform.position) / 2f;
                    // small random 'wander' so they don't stack exactly
                    Vector2 jitter = new Vector2(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(-3f, 3f));
                    // The meeting point is the midpoint plus up to ±3 of jitter on each axis, then
                    // floored to a whole cell; for example, (4.6, -1.2) becomes (4, -2).
                    Vector2 meetingPoint = midpoint + jitter;

                    // snap to grid for nicer positioning
                    Vector2Int meetingCell = new Vector2Int(Mathf.FloorToInt(meetingPoint.x), Mathf.FloorToInt(meetingPoint.y));

                    bool facingMeetup = UnityEngine.Random.value <= 0;
                    MeetupInteractionTypes pairType = (MeetupInteractionTypes)(facingMeetup ? 1 : 0);

                    // Link them
                    guy.fellaToMeet = closestFella;
                    closestFella.fellaToMeet = guy;
                    guy.meetupType = pairType;
                    closestFella.meetupType = pairType;


                    // Determine offsets so they stand on opposite sides of meetingCell,
                    // mirrored left/right when one is left of the meetingGrid and one is right
                    bool aIsLeft = guy.transform.position.x <= meetingCell.x;

                    // With facingMeetup, the two stand at cell x ± 0.745, 1.49 apart. Otherwise
                    // the integer Random.Range(0, 2) gives 0 or 1, so the spots are x-1 and x, or
                    // x and x+1. The guy left of the cell takes the lower x.
                    float side = facingMeetup ? 0.745f : UnityEngine.Random.Range(0, 2);
                    float otherSide = facingMeetup ? side - 1.49f : side - 1;
                    Vector2 posForGuy = new Vector2(meetingCell.x + (aIsLeft ? otherSide : side), meetingCell.y);
                    Vector2 posForClosest = new Vector2(meetingCell.x + (aIsLeft ? side : otherSide), meetingCell.y);

                    // Whichever of the two stands on the right side is flipped.
                    guy.forceFlippedAtMeetup = !aIsLeft;
                    closestFella.forceFlippedAtMeetup = aIsLeft;

                    // Assigning tasks
                    guy.SetTask(posForGuy, TasksToAccomplish.Meetup, UnityEngine.Random.Range(0.2f, 0.3f));
                    closestFella.SetTask(posForClosest, TasksToAccomplish.Meetup, UnityEngine.Random.Range(0.2f, 0.3f));

                    // Both join taskedGuysThisFrame, so when the loop reaches the partner it is
                    // skipped.
                    taskedGuysThisFrame.Add(guy);
                    taskedGuysThisFrame.Add(closestFella);
                    continue;
                }

                //If they have nothing else to do, sit or wander
                //Random chance for sit or wander
                guy.waitingForPossibleMeetup = false;
                // An unpaired guy stops waiting and gets a random farm point picked from its
                // current cell. With a 30% chance it sits for 5 to 8; otherwise it wanders with
                // 1.5.
                float decisionChance = UnityEngine.Random.value;
                Vector3Int holderCell = farmTilemap.WorldToCell(guy.transform.position);
                Vector3Int randomPoint = GetRandomPointInFarmArea(true, holderCell);
                if (decisionChance <= 0.3f)
                {
                    //Sit for random timing
                    guy.SetTask((Vector2Int)randomPoint, TasksToAccomplish.Sit, UnityEngine.Random.Range(5f, 8f));
                }
                else
                {
                    //Meander
                    guy.SetTask((Vector2Int)randomPoint, TasksToAccomplish.Wander, 1.5f);
                }

            }
            int finalCount = joblessGuysListCopy.Count;

            // Removes every snapshot guy that is no longer waiting or is now busy; guys still
            // waiting stay for the next tick.
            for (int i = 0; i < finalCount; i += 1)
            {
                LittleGuy lillleGuy = joblessGuysListCopy[i];
                //We want to keep them on the joblessGuy list until they have no reason to be
                if (!lillleGuy.waitingForPossibleMeetup || lillleGuy.doingTask)
                {
                    joblessGuys.Remove(lillleGuy);
                }
            }


        }
        catch (System.Exception ex)
        {
            // Same line-number lookup as in Brain_Decide, taken against this method's frame.
            StackTrace trace = new StackTrace(ex, true);
            int line = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();

            string errorString = string.Format("Error in loading @ (AudioLoad) : Error, (source:{0}) ", line) + ex.Message;

            Debug.LogError(errorString);
        }
    }

    /// <summary>
    /// Landscape orientations use anchor setting 0, and every other orientation uses 1. Either way,
    /// any running adjustment coroutine is stopped first, so only one runs.
    /// </summary>
    private void OnOrientationChanged(ScreenOrientation newOrientation)
    {
        Debug.Log("Orientation changed to: " + newOrientation);
        if (newOrientation == ScreenOrientation.LandscapeLeft
            || newOrientation == ScreenOrientation.LandscapeRight)
        {
            Settings_ChangeAnchorPos(0);

            if (adjustRoutine != null)
            {
                StopCoroutine(adjustRoutine);
            }
            adjustRoutine = StartCoroutine(AdjustLate());
        }
        else
        {
            Settings_ChangeAnchorPos(1);
            if (adjustRoutine != null)
            {
                StopCoroutine(adjustRoutine);
            }
            adjustRoutine = StartCoroutine(AdjustLate());

        }
    }

    /// <summary>
    /// Reapplies the bottom-menu layout 60 times, waiting on the cached yield before each call. The
    /// do-while runs its body at least once, and the first adjustment comes after the first wait.
    /// </summary>
    IEnumerator AdjustLate()
    {
        int timesChecked = 0;
        do
        {
            yield return YieldCache._waitForSeconds0_04;
            AdjustBottomMenuToolsInternal(0f);
            timesChecked += 1;
        } while (timesChecked < 60);
    }
}
