using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Pathfinding;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Debug = UnityEngine.Debug;

public partial class Manager : MonoBehaviour
{
    #region Area Plant Functions

    public void AreaPlantHandling()
    {
        try
        {
            bool sickleModeEnabled = false; // out if not enabled;
            var dragOrConfirmActive = ap_waitingForConfirm || ap_startedDrag;

            bool mouseReleaseFinish = Input.GetMouseButtonUp(0), mouseDown = Input.GetMouseButtonDown(0), mouseHeld = Input.GetMouseButton(0);
            bool rightMouseRelease = Input.GetMouseButtonUp(1), rightMouseDown = Input.GetMouseButton(1) || Input.GetMouseButtonDown(1) || rightMouseRelease;

            bool validForNormalCases = mouseHeld || mouseDown || mouseReleaseFinish;
            bool validWithSickleForPergola = sickleModeEnabled && sickleTool;

            if (!mouseOverUI && subAreaDragMode)
            {
                if (subDragWait || subDragConfirm || mouseReleaseFinish || mouseDown || rightMouseDown || validForNormalCases)
                {
                    if (pastureDrawer)
                    {
                        if (subDragWait)
                        {
                            // The flag is set just above, so the check below never jumps; a
                            // waiting pasture drag always creates the pasture on the next frame
                            // this branch runs.
                            subDragConfirm = true;

                            if (!subDragConfirm)
                                goto finish;

                            CreatePasture(subDragStart, subDragEnd);

                            // All three flags are cleared so the next press starts a fresh
                            // rectangle rather than extending the old one.
                            subDragInitialSet = false;
                            subDragConfirm = false;
                            subDragWait = false;

                            subAreaDragMarkingRenderer.enabled = false;
                        }
                        else if (validForNormalCases)
                        {
                            // Only one update runs per ready signal; after it, another update
                            // waits until the flag is set true again.
                            if (subDragAbleToCheck)
                            {
                                subDragAbleToCheck = false;

                                // The first update of a drag pins both corners to the hovered
                                // tile, so a simple click marks a one-tile area.
                                if (!subDragInitialSet)
                                {
                                    if (!subAreaDragMarkingRenderer.enabled)
                                        subAreaDragMarkingRenderer.enabled = true;

                                    subDragInitialSet = true;
                                    subDragStart = (Vector3Int)currentHover;
                                    subDragEnd = (Vector3Int)currentHover;
                                }

                                subDragEnd = (Vector3Int)currentHover;
                                MarkDraggedArea();
                            }

                            // Pastures finish only on a left release; decorations below also
                            // finish on a right release.
                            if (mouseReleaseFinish)
                                subDragWait = true;
                        }
                    }
                    else if (decorationDrawer)
                    {
                        if (subDragWait)
                        {
                            subDragConfirm = true;

                            if (!subDragConfirm)
                                goto finish;

                            Vector3Int lowMark = new Vector3Int(subDragStart.x < subDragEnd.x ? subDragStart.x : subDragEnd.x, subDragStart.y < subDragEnd.y ? subDragStart.y : subDragEnd.y, 0);
                            Vector3Int highMark = new Vector3Int(subDragStart.x > subDragEnd.x ? subDragStart.x : subDragEnd.x, subDragStart.y > subDragEnd.y ? subDragStart.y : subDragEnd.y, 0);

                            // The area is inclusive on both ends, so a drag from (2,5) to (4,3)
                            // toggles the 3x3 block from (2,3) to (4,5).
                            for (int x = lowMark.x; x < highMark.x + 1; x++)
                            {
                                for (int y = lowMark.y; y < highMark.y + 1; y++)
                                {
                                    Vector3Int pos = new Vector3Int(x, y, 0);

                                    FarmTileData markedTileData = GetFarmTileAt(x, y);
                                    if (markedTileData != null)
                                    {
                                        // Marking toggles, so dragging the same area twice clears
                                        // the marks it set the first time. Tiles with no farm data
                                        // are skipped.
                                        markedTileData.isMarkedDecoration = !markedTileData.isMarkedDecoration;

                                        if (markedTileData.isMarkedDecoration)
                                            decorationMarkerTilemap.SetTile(pos, decorationMarkerTile);
                                        else
                                        {
                                            if (decorationMarkerTilemap.GetTile(pos) != null)
                                                decorationMarkerTilemap.SetTile(pos, null);
                                        }
                                    }
                                }
                            }

                            subDragConfirm = subDragWait = subDragInitialSet = false;
                            subAreaDragMarkingRenderer.enabled = false;
                        }
                        else if (validForNormalCases)
                        {
                            if (subDragAbleToCheck)
                            {

                                subDragAbleToCheck = false;

                                if (!subDragInitialSet)
                                {
                                    if (!subAreaDragMarkingRenderer.enabled)
                                        subAreaDragMarkingRenderer.enabled = true;

                                    subDragInitialSet = true;
                                    subDragStart = (Vector3Int)currentHover;
                                    subDragEnd = (Vector3Int)currentHover;
                                }

                                subDragEnd = (Vector3Int)currentHover;
                                MarkDraggedArea();
                            }

                            if (mouseReleaseFinish || rightMouseRelease)
                                subDragWait = true;

                        }
                    }

                    // Once sub-area drag mode has handled input, this frame's area plant,
                    // destruction and pergola logic is skipped.
                    goto finish;
                }
            }

            // The whole condition needs a drag or a pending confirm. The last term repeats that
            // requirement, so any active drag in area plant, destruction or pergola mode gets in.
            if (dragOrConfirmActive && (!placingPergola && rightMouseDown || placingPergola && validForNormalCases || validWithSickleForPergola && validForNormalCases || (areaPlant || destructionMode || validWithSickleForPergola || placingPergola) && dragOrConfirmActive))
            {
                if (!ap_markedArea.enabled)
                    AP_SetMarkedArea();

                // Harvest marking runs by itself and skips the plant, destroy and pergola steps.
                // If a plant was already harvested by holding, the confirm is just dropped.
                if (ap_markForHarvest)
                {
                    if (ap_waitingForConfirm)
                    {
                        if (!harvestedAPlantViaHolding)
                            AP_MarkPlantsForHarvest();
                        else
                            ap_waitingForConfirm = false;

                        if (audioManagerSet)
                        {
                            var s = audioManager.toy_clickSounds;
                            audioManager.PlayAudio_SoundEffect(s[Random.Range(0, s.Length)], 0.65f, "ap_finish", null, null, false, false, bypassSame: 2f);
                        }
                    }
                    else
                    {
                        if (ap_confirmationPopup.activeSelf)
                            ap_confirmationPopup.SetActive(false);
                    }

                    goto finish;
                }

                if (ap_waitingForConfirm && !ap_exitedArea)
                {
                    if (areaPlant && !destructionMode && !placingPergola)
                    {
                        if (plantToPlant != null && plantToPlant.itemRef != null)
                        {
                            if (!ap_confirmationPopup.activeSelf)
                            {
                                // The popup only opens when some tile in the area can take the
                                // seed; otherwise the plant is denied at once.
                                if (AP_CheckIfAnyPlantable())
                                {
                                    if (!ap_buySeedsAltered && !ap_buySeeds)
                                        AP_SetSeeds();

                                    if (ap_PopupRef == null)
                                        ap_PopupRef = ap_confirmationPopup.GetComponent<AreaPlantRefHolder>();

                                    ap_PopupRef.title.SetText($"Plant <color=yellow>{plantToPlant.itemRef.itemName}</color>");
                                    ap_PopupRef.cost.gameObject.SetActive(ap_buySeeds);

                                    // Seeds to buy are the empty tiles minus the free seeds in the
                                    // stack, floored at zero. With 10 empty tiles, 6 in the stack
                                    // and 2 in use, 6 seeds must be bought.
                                    int singleCost = plantToPlant.itemRef.cost,
                                        amountForFullCoverage = AP_CheckForEmpty() - (plantToPlant.amountInStack - plantToPlant_CurrentInUseAmount),
                                        seedsToBuy = amountForFullCoverage < 0 ? 0 : amountForFullCoverage;

                                    // GoldCurrency / singleCost is integer division if both are
                                    // ints, so this is the most affordable cost. With 25 gold and
                                    // a cost of 10 that gives 20. A zero seed cost would throw,
                                    // and the catch below logs it.
                                    int fullCost = seedsToBuy * singleCost, availableForCostCoverage = Mathf.RoundToInt(GoldCurrency / singleCost) * singleCost;

                                    // Checked in order: nothing to buy, cannot afford even one
                                    // seed, can afford all, then partial cover with the full cost
                                    // struck out.
                                    string seedCostText = seedsToBuy <= 0 ? "Extra Seeds Not Needed" : GoldCurrency < singleCost ? "Not Enough Money To Buy Seeds" : GoldCurrency >= fullCost ? $"Cost: <color=green>{fullCost}</color>({singleCost})<sprite=0>" : $"Cost: <color=red><s>{fullCost}</s></color> <color=green>{availableForCostCoverage}</color>({singleCost})<sprite=0>";

                                    ap_PopupRef.cost.SetText(seedCostText);

                                    Vector3 markedAreaCenter = ap_markedArea.localBounds.center;
                                    // Areas high on the map put the popup below the area, with the
                                    // pointer on its top edge facing up; lower areas put the popup
                                    // above and flip the pointer.
                                    if (markedAreaCenter.y >= 11f)
                                    {
                                        // point dat be on top
                                        RectTransform popupRect = ap_confirmationPopup.GetComponent<RectTransform>();
                                        if (popupRect != null)
                                        {
                                            Vector2 pos = popupRect.pivot;
                                            pos.y = 1.25f;
                                            popupRect.pivot = pos;
                                        }

                                        ap_pointer.anchorMax = ap_pointer.anchorMin = new Vector2(0.5f, 1f);
                                        ap_pointer.anchoredPosition = new Vector2(0f, 16.54f);

                                        Vector3 pointerScale = ap_pointer.localScale;
                                        pointerScale.y = 1f;
                                        ap_pointer.localScale = pointerScale;

                                        ap_shadowPointer.gameObject.SetActive(false);
                                    }
                                    else
                                    {
                                        // point dat be on bottom
                                        RectTransform popupRect = ap_confirmationPopup.GetComponent<RectTransform>();
                                        if (popupRect != null)
                                        {
                                            Vector2 pos = popupRect.pivot;
                                            pos.y = -0.25f;
                                            popupRect.pivot = pos;
                                        }

                                        ap_pointer.anchorMax = ap_pointer.anchorMin = new Vector2(0.5f, 0f);
                                        ap_pointer.anchoredPosition = new Vector2(0f, -16.54f);

                                        Vector3 pointerScale = ap_pointer.localScale;
                                        pointerScale.y = -1f;
                                        ap_pointer.localScale = pointerScale;

                                        ap_shadowPointer.gameObject.SetActive(true);
                                    }

                                    ap_confirmationPopup.transform.position = markedAreaCenter;
                                    ap_confirmationPopup.SetActive(true);

                                    if (audioManagerSet)
                                    {
                                        var s = audioManager.toy_clickSounds;
                                        audioManager.PlayAudio_SoundEffect(s[Random.Range(0, s.Length)], 0.65f, "ap_finish", null, null, false, false, bypassSame: 2f);
                                    }
                                }
                                else
                                    AP_DenyPlant();
                            }
                            else
                            {
                                // Keeps the cost line's visibility in step with the buy toggle
                                // while the popup stays open.
                                if (ap_buySeeds && !ap_PopupRef.cost.gameObject.activeSelf || !ap_buySeeds && ap_PopupRef.cost.gameObject.activeSelf)
                                    ap_PopupRef.cost.gameObject.SetActive(ap_buySeeds);

                                if (ap_PopupRef.cost.gameObject.activeSelf)
                                {
                                    int singleCost = plantToPlant.itemRef.cost,
                                        amountForFullCoverage = AP_CheckForEmpty() - (plantToPlant.amountInStack - plantToPlant_CurrentInUseAmount),
                                        seedsToBuy = amountForFullCoverage < 0 ? 0 : amountForFullCoverage;

                                    int fullCost = seedsToBuy * singleCost, availableForCostCoverage = Mathf.RoundToInt(GoldCurrency / singleCost) * singleCost;

                                    // The text is rebuilt every frame so changes in gold or stack
                                    // count show while the popup is open.
                                    string seedCostText = seedsToBuy <= 0 ? "Extra Seeds Not Needed" : GoldCurrency < singleCost ? "Not Enough Money To Buy Seeds" : GoldCurrency >= fullCost ? $"Cost: <color=green>{fullCost}({singleCost})</color><sprite=0>" : $"Cost: <color=red><s>{fullCost}</s></color> {availableForCostCoverage}({singleCost})<sprite=0>";

                                    ap_PopupRef.cost.SetText(seedCostText);
                                }
                            }
                        }
                        else
                        {
                            AP_DenyPlant();
                        }

                        // bye bye
                        if (GetKeyDown(KeyCode.Escape))
                            AP_DenyPlant();

                        if (GetKeyDown(KeyCode.Return))
                            AP_ConfirmPlant();
                    }
                    else if (destructionMode)
                    {
                        AddAllBuildingsInMarkedArea();
                    }
                    else if (placingPergola)
                    {
                        // The pergola rectangle is normalized so the loops run from the low corner
                        // to the high corner whatever the drag direction.
                        Vector3Int lowMark = new Vector3Int(ap_startPos.x < ap_endPos.x ? ap_startPos.x : ap_endPos.x, ap_startPos.y < ap_endPos.y ? ap_startPos.y : ap_endPos.y, 0);
                        Vector3Int highMark = new Vector3Int(ap_startPos.x > ap_endPos.x ? ap_startPos.x : ap_endPos.x, ap_startPos.y > ap_endPos.y ? ap_startPos.y : ap_endPos.y, 0);

                        int tileAmount = 0;
                        int denials = 0;
                        bool breakout = false;

                        for (int x = lowMark.x; x < highMark.x + 1; x++)
                        {
                            for (int y = lowMark.y; y < highMark.y + 1; y++)
                            {
                                Vector3Int pos = new Vector3Int(x, y, 0);

                                overlayTilemap.SetTile(pos, pergolaTile);
                                FarmTileData ftd = GetFarmTileAt(x, y);

                                // A locked tile or a tree crop denies the area; the scan stops at
                                // the first one, so only tiles up to it are tinted.
                                if (ftd != null && (ftd.locked || (ftd.cropData != null && ftd.cropData.pollenType == PollenType.Tree)))
                                {
                                    overlayTilemap.SetColor(pos, Color.red);
                                    denials++;

                                    if (ftd.locked)
                                        Popup_CantPlaceOverUnowned();
                                    else if (ftd.cropData != null && ftd.cropData.pollenType == PollenType.Tree)
                                        Popup_CantPlaceOverTree();

                                    breakout = true;
                                    break;
                                }
                                else
                                    overlayTilemap.SetColor(pos, Color.white);

                                tileAmount++;
                            }

                            if (breakout) 
                                break;
                        }
                        
                        int cost = tileAmount * pergolaData.cost;
                        // If the area is affordable tile by tile but the total is over budget,
                        // every tile turns red and the denial count stops placement on release.
                        if (!breakout && cost > GoldCurrency)
                        {
                            for (int x = lowMark.x; x < highMark.x + 1; x++)
                            {
                                for (int y = lowMark.y; y < highMark.y + 1; y++)
                                {
                                    Vector3Int pos = new Vector3Int(x, y, 0);
                                    if (overlayTilemap.GetColor(pos) != Color.red)
                                    {
                                        overlayTilemap.SetColor(pos, Color.red);
                                        denials++;
                                    }

                                    tileAmount++;
                                }
                            }

                            Popup_CantPlaceNoMoney();
                        }

                        if (mouseReleaseFinish)
                        {
                            int newPergolas = 0;

                            // Pergolas are placed only with no denials. The overlay is still
                            // cleared on release either way, and gold is charged only per pergola
                            // actually placed.
                            if (denials == 0)
                            {
                                for (int x = lowMark.x; x < highMark.x + 1; x++)
                                {
                                    for (int y = lowMark.y; y < highMark.y + 1; y++)
                                    {
                                        Vector3Int pos = new Vector3Int(x, y, 0);

                                        FarmTileData ftd = GetFarmTileAt(x, y);
                                        if (ftd != null)
                                        {
                                            PlaceBuilding(ftd, buildingToPlace, placable);
                                            newPergolas++;
                                        }

                                        if (overlayTilemap.GetColor(pos) != Color.white)
                                            overlayTilemap.SetColor(pos, Color.white);

                                        tileAmount++;
                                    }
                                }
                            }

                            overlayTilemap.ClearAllTiles();

                            GoldCurrency -= newPergolas * buildingToPlace.cost;
                            ap_waitingForConfirm = false;
                        }

                    }

                }
                else
                {
                    if (placingPergola && ap_startedDrag && !ap_waitingForConfirm && !mouseDown && !mouseReleaseFinish)
                    {
                        Vector3Int lowMark = new Vector3Int(ap_startPos.x < ap_endPos.x ? ap_startPos.x : ap_endPos.x, ap_startPos.y < ap_endPos.y ? ap_startPos.y : ap_endPos.y, 0);
                        Vector3Int highMark = new Vector3Int(ap_startPos.x > ap_endPos.x ? ap_startPos.x : ap_endPos.x, ap_startPos.y > ap_endPos.y ? ap_startPos.y : ap_endPos.y, 0);

                        int abs = 0;
                        for (int x = lowMark.x; x < highMark.x + 1; x++)
                        {
                            for (int y = lowMark.y; y < highMark.y + 1; y++)
                            {
                                Vector3Int pos = new Vector3Int(x, y, 0);

                                if (pergolaTilemap.GetTile(pos) == null)
                                    overlayTilemap.SetTile(pos, pergolaTile);

                                FarmTileData ftd = GetFarmTileAt(x, y);
                                // This preview pass tints the tiles without the early break, so
                                // every blocked tile in the drag shows red.
                                if (ftd != null && (ftd.locked || (ftd.cropData != null && ftd.cropData.pollenType == PollenType.Tree)))
                                    overlayTilemap.SetColor(pos, Color.red);
                                else
                                    overlayTilemap.SetColor(pos, Color.white);

                                abs++;
                            }
                        }

                        // Over budget, the whole preview turns red while the drag is still held.
                        if (abs * pergolaData.cost > GoldCurrency)
                        {
                            for (int x = lowMark.x; x < highMark.x + 1; x++)
                            {
                                for (int y = lowMark.y; y < highMark.y + 1; y++)
                                {
                                    Vector3Int pos = new Vector3Int(x, y, 0);
                                    if (overlayTilemap.GetColor(pos) != Color.red)
                                        overlayTilemap.SetColor(pos, Color.red);

                                    abs++;
                                }
                            }
                        }
                    }

                    if (ap_waitingForConfirm) ap_waitingForConfirm = false;
                    if (ap_confirmationPopup.activeSelf)
                        ap_confirmationPopup.SetActive(false);
                }
            }
            else if ((!areaPlant || !destructionMode || !placingPergola || sickleModeEnabled && !sickleTool) && (ap_markForHarvest || !ap_waitingForConfirm) || !ap_waitingForConfirm)
            {
                ap_markedArea.enabled = false;
                if (ap_confirmationPopup.activeSelf)
                    ap_confirmationPopup.SetActive(false);
            }

            finish:;
        }
        catch (System.Exception ex)
        {
            var trace = new StackTrace(ex, true);
            // Logs the line of the deepest frame in the trace, where the exception was thrown.
            int b = trace.GetFrame(trace.FrameCount - 1).GetFileLineNumber();

            Debug.LogError($"Manager.AreaPlantHandling() : Error, (source:{b}) " + ex.Message);
        }
    }

    public void AddFlowerPetalTime(float delta, Vector3 callPos)
    {
        flowerPetalTime += delta;
        // The timer resets to zero instead of subtracting the spawn rate, so any overshoot is
        // dropped.
        if (flowerPetalTime >= flowerPetalSpawnRate)
        {
            flowerPetalTime = 0f;

            TryForceUnlockAchievement("FLOWERPETAL");
            // A recent petal gives one drop; otherwise Random.Range with int bounds gives one or
            // two, since the upper bound is exclusive.
            if (timeSinceLastPetal < 120f)
            {
                SpawnItemWithBounce(0f, callPos, 0.5f, null, flowerPetalItem);
            }
            else
            {
                int amount = Random.Range(1, 3);
                for (int i = 0; i < amount; i++)
                {
                    SpawnItemWithBounce(0f, callPos, 0.5f, null, flowerPetalItem);
                }
            }
        }
    }
    #endregion

    #region UI Detail Handler

    // its a litle funny, but the description square is a scaled object, and since its a child, the size of it is relative to the parent of the canvas panel object, all shrunk

    void OnApplicationFocus(bool hasFocus)
    {
        // The cursor handler is looked up lazily here, as focus events can come before other
        // setup.
        if (cursor == null)
        {
            if (CursorHandler.instance != null)
                cursor = CursorHandler.instance;
            else
                cursor = FindAnyObjectByType<CursorHandler>();
        }

        if (cursor != null)
            cursor.CheckHarwareCursor(!hasFocus);
        waitCamMove = true;

        // After setup, regaining focus queues a mouse and hover recalculation for the next frame,
        // replacing any one already queued.
        if (started)
        {
            applicationFocused = hasFocus;
            if (hasFocus)
            {
                if (mouseRoutine != null)
                    StopCoroutine(mouseRoutine);

                mouseRoutine = StartCoroutine(_RecalcNextFrame());
            }
        }
        else
        {
            applicationFocused = hasFocus;
        }
    }

    IEnumerator _RecalcNextFrame()
    {
        // Waits one frame so the input and mouse position reflect the refocused window before
        // recalculating.
        yield return null;
        Update_MouseSetterPart1();
        Update_MouseDetailSetter();
        Update_HovererTileChangeHandler();
    }

    /// <summary>
    /// All keyboard and axis reads go through these wrappers, so any input-blocking flag, such as
    /// the one set while a name is typed, makes them report no input.
    /// </summary>
    bool GetKeyDown(KeyCode keyCode) => !disableFromSearch && !disableInput && !animalInputDisable && !animalSideInputDisable && Input.GetKeyDown(keyCode);
    bool GetKeyUp(KeyCode keyCode) => !disableFromSearch && !disableInput && !animalInputDisable && !animalSideInputDisable && Input.GetKeyUp(keyCode);
    bool GetKey(KeyCode keyCode) => !disableFromSearch && !disableInput && !animalInputDisable && !animalSideInputDisable && Input.GetKey(keyCode);
    float GetAxisRaw(string axisName) => !disableFromSearch && !disableInput && !animalInputDisable && !animalSideInputDisable ? Input.GetAxisRaw(axisName) : 0f;

    public void SelectLittleGuyNameInput()
    {
        disableInput = true;
    }

    public void EndLittleGuyNameInput()
    {
        disableInput = false;
    }

    public void LockButtonPress()
    {
        sb_locked = !sb_locked;
        // Convert.ToInt32 maps false to sprite 0 and true to sprite 1.
        sb_lockButton.sprite = sb_lockButtonSprites[System.Convert.ToInt32(sb_locked)];
    }


    private int GetWidthOfMessage(string message, TMP_Text tmptext = null, Text text = null)
    {
        int returnVal = 0;
        Font font = text != null ? text.font : null;
        char[] cs = message.ToCharArray();

        if (font != null)
        {
            font.RequestCharactersInTexture(message, text.fontSize, text.fontStyle);

            // The loop starts at index 1, so the first character's advance is not counted; the TMP
            // branch below also uses length minus one.
            for (int i = 1; i < cs.Length; ++i)
            {
                char c = cs[i];
                CharacterInfo ch;

                font.GetCharacterInfo(c, out ch, text.fontSize);

                returnVal += ch.advance;
            }
        }
        else
        {
            // A zero aspect ratio, as when the text info has no glyph data yet, falls back to a
            // fixed average character ratio.
            float aspectRatio = tmptext.textInfo.characterInfo[0].aspectRatio;
            aspectRatio = aspectRatio == 0 ? 0.55825f : aspectRatio;

            float len = message.Length;
            returnVal = (int)System.Math.Floor(aspectRatio * tmptext.fontSize * (len - 1)); ;
        }

        return returnVal;
    }

    void Update_DisplayDescriptionPopup(float delta)
    {
        if (dp_descriptionPopupActive)
        {
            if (!dp_set)
            {
                if (!dp_positionBox.gameObject.activeSelf) dp_positionBox.gameObject.SetActive(true);

                Vector3 vec = mainCamera.ScreenToViewportPoint(dp_InWorldPos);

                float topBottomCutoff = 0.12f, leftRightCutoff = 0.88f;
                // Sides are chosen from viewport fractions. Within 12% of the left or bottom edge,
                // or past 88% on the right or top, the box flips. The bottom-of-screen flag is
                // named top and the top-of-screen flag is named bottom.
                bool left = vec.x <= topBottomCutoff, right = vec.x >= leftRightCutoff, top = vec.y <= topBottomCutoff, bottom = vec.y >= leftRightCutoff;
                bool force = dp_forceBottom || dp_forceTop || dp_forceRight || dp_forceLeft;

                // A forced side overrides the edge check. Left and right take precedence over top
                // and bottom; the default hangs the box below the point.
                if (force && (dp_forceLeft || dp_forceRight) || !force && (left || right))
                {
                    if (force && dp_forceLeft || !force && left)
                    {
                        dp_expansionBox.pivot = new Vector2(0, 0.5f);
                        dp_expansionBox.localPosition = new Vector3(50, 0);
                    }
                    else if (force && dp_forceRight || !force && right)
                    {
                        dp_expansionBox.pivot = new Vector2(1, 0.5f);
                        dp_expansionBox.localPosition = new Vector3(-50, 0);
                    }
                }
                else if (force && (dp_forceBottom || dp_forceTop) || !force && (top || bottom))
                {
                    if (force && dp_forceBottom || !force && top)
                    {
                        dp_expansionBox.pivot = new Vector2(0.5f, 0);
                        dp_expansionBox.localPosition = new Vector3(0, 45);
                    }
                    else if (force && dp_forceTop || !force && bottom)
                    {
                        dp_expansionBox.pivot = new Vector2(0.5f, 1);
                        dp_expansionBox.localPosition = new Vector3(0, -45);
                    }
                }
                else
                {
                    dp_expansionBox.pivot = new Vector2(0.5f, 1);
                    dp_expansionBox.localPosition = new Vector3(0, -45);
                }

                dp_positionBox.position = dp_InWorldPos;

                dp_TextBox.SetText(dp_currentDescription);
                // Forcing the mesh update lets the sizing below read the new text's preferred
                // size.
                dp_TextBox.ForceMeshUpdate(true, true);

                // wait 2 frames is the proper amount to wait until get modified values after set, clipping, spaces, manually
                Invoke(dp_SizeExpansionBox, 0.02f);
                Invoke(dp_SizeExpansionBox, 0.04f);

                dp_set = true;
            }

            // Scale eases toward 1.3 for horizontal strips and 1 otherwise, at 12.5 units per
            // second.
            dp_positionBox.localScale = Vector3.one * Mathf.MoveTowards(dp_positionBox.localScale.x, currentStripType == StripType.Horizontal ? 1.3f : 1f, 12.5f * delta);
        }
        else
        {
            bool value = dp_positionBox.gameObject.activeSelf;
            if (value)
            {
                if (dp_set)
                    dp_set = false;

                // When the box is hidden it shrinks to zero and then deactivates. Clearing dp_set
                // makes the next show redo placement and sizing.
                dp_positionBox.localScale = Vector3.one * Mathf.MoveTowards(dp_positionBox.localScale.x, 0, 12.5f * delta);
                if (dp_positionBox.localScale == Vector3.zero)
                {
                    if (value) dp_positionBox.gameObject.SetActive(false);
                }
            }
        }
    }

    private void DP_SizeExpansionBox()
    {
        var info = dp_TextBox.textInfo;

        float a = 20 + dp_TextBox.preferredWidth, b = 20 + (dp_TextBox.preferredHeight * 1.25f);

        // Adds 20 units of padding and 25% extra height, with a minimum of 50 by 60. An empty text
        // still gives a 50x60 box.
        dp_expansionBox.sizeDelta = new Vector2(a < 50 ? 50 : a, b < 60 ? 60 : b);
    }


#if false
    public enum DPForceSide { None, Left, Right, Bottom, Top }
#endif
    /// <summary>
    /// Only one forced side is ever on after this call; None clears them all so edge detection
    /// decides again.
    /// </summary>
    public void DP_ForceSide(DPForceSide side)
    {
        switch (side)
        {
            case DPForceSide.None:
                dp_forceLeft = false;
                dp_forceBottom = false;
                dp_forceRight = false;
                dp_forceTop = false;
                break;

            case DPForceSide.Left:
                dp_forceLeft = true;
                dp_forceBottom = false;
                dp_forceRight = false;
                dp_forceTop = false;
                break;

            case DPForceSide.Right:
                dp_forceLeft = false;
                dp_forceBottom = false;
                dp_forceRight = true;
                dp_forceTop = false;
                break;

            case DPForceSide.Bottom:
                dp_forceLeft = false;
                dp_forceBottom = true;
                dp_forceRight = false;
                dp_forceTop = false;
                break;

            case DPForceSide.Top:
                dp_forceLeft = false;
                dp_forceBottom = false;
                dp_forceRight = false;
                dp_forceTop = true;
                break;
        }
    }

    #endregion
}
