/*
 * Runs the Manager's repeating per-step work from Unity's FixedUpdate and LateUpdate callbacks,
 * plus a once-per-second coroutine. FixedUpdate calls MovedFromUpdateFixedUpdate every physics
 * step for autosaving, the middle-menu slide, the sorting-layer popup and the task, spawning and
 * weather handlers, and only every 25th step runs growth with a scaled delta. LateUpdate runs
 * after the camera has moved: it repositions the recipe grid, syncs inventory slots with stock,
 * prunes the bounce list, updates highlights and the notification badge, and handles popup
 * resizing. Each section has its own try/catch, so an exception is logged and the later sections
 * still run. The shared started flag gates most of this work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MessagePack;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;


public partial class Manager : MonoBehaviour
{
    #region Update();

    /// <summary>
    /// Holds the per-step logic driven by FixedUpdate; each numbered region is independent and may
    /// read flags written by the others during the same step.
    /// </summary>
    private void MovedFromUpdateFixedUpdate()
    {
        // Nothing runs before the game has started, so autosave, slide and fade timers stay frozen
        // until then.
        if (!started) return;
        // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep, so every timer
        // here advances by one physics step per call.
        float dTime = Time.deltaTime;

        #region 3 ; Autosaving

        try
        {
            // The timer only accumulates while saving is allowed and idle, so a blocked or running
            // save pauses the countdown instead of resetting it.
            if (!noSave && !noLoadNSave && !SaveManager.saving)
            {
                autoSaveTimer += dTime;
                if (autoSaveTimer >= autoSaveFrequency)
                {
                    // Reset to zero rather than subtracting the interval, so any overshoot past
                    // autoSaveFrequency is discarded.
                    autoSaveTimer = 0;
                    SaveManager.DoSave(SaveManager.SaveType.Main);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Update().noSave : Error, " + e.Message);
        }

        #endregion

        #region 4 : Slide Out Logic

        try
        {
            // Both tutorial popups must be hidden; then any one trigger keeps the menu in. Because
            // && binds tighter than ||, overPurchasable && axeTool counts as a single trigger.
            if (!SeedTutorial_Popup.activeSelf && !showListTutorialOb.activeSelf &&
                (mm_SlideIn ||
                 mm_ForceSlideSidebar ||
                 overPurchasable && axeTool ||
                 mm_ForceSlideWaitingForConfirm ||
                 noExcess ||
                 seedDisplayParent.gameObject.activeSelf ||
                 buildingDisplayParent.gameObject.activeSelf))
            {
                // The target y of 103 at 1030 units per second means a slide in from y 0 takes
                // about 0.1 s.
                var adder = new Vector3(0, 103, 0);
                float slideSpeed = 1030f;
                mm_FullGroupToMove.anchoredPosition =
                    Vector3.MoveTowards(mm_FullGroupToMove.anchoredPosition, adder, slideSpeed * dTime);
                // Zeroing both timers here means the 1.5 s slide-out delay and the 2 s fade delay
                // only start counting once no trigger holds.
                mm_slideTimer = 0;
                mm_SelectedSeedGroup.alpha = Mathf.MoveTowards(mm_SelectedSeedGroup.alpha, 1, 5 * dTime);
                mm_fadeTimer = 0;
                // The confirm-driven slide is dropped as soon as the confirmation wait ends,
                // letting the menu fall to the else branch.
                if (mm_ForceSlideWaitingForConfirm && !ap_waitingForConfirm)
                {
                    mm_ForceSlideWaitingForConfirm = false;
                }
            }
            else
            {
                // These flags are set in the idle branch so the next step takes the slide-in
                // branch.
                if (buildingToPlace != null)
                    mm_SlideIn = true;

                if (ap_buySeeds && ap_waitingForConfirm)
                    mm_ForceSlideWaitingForConfirm = true;

                mm_Background.alpha = Mathf.MoveTowards(mm_Background.alpha, 0, 2.5f * dTime);
                mm_slideTimer += dTime;
                // The group only waits out the 1.5 s delay when it sits exactly at y 103; any
                // other position slides toward 0 at once. At 515 units per second the full 103
                // units take about 0.2 s.
                if (mm_slideTimer >= 1.5f || mm_FullGroupToMove.anchoredPosition.y != 103)
                {
                    var adder = new Vector3(0, 0, 0);
                    float slideSpeed = 515f;
                    mm_FullGroupToMove.anchoredPosition =
                        Vector3.MoveTowards(mm_FullGroupToMove.anchoredPosition, adder, slideSpeed * dTime);
                }

                // An override or a placable selection keeps the selected-seed group fully visible
                // and restarts the fade delay.
                if (mm_SelectedSeedFadeOverride || placable)
                {
                    mm_SelectedSeedGroup.alpha = Mathf.MoveTowards(mm_SelectedSeedGroup.alpha, 1, 5 * dTime);
                    mm_fadeTimer = 0;
                }
                else
                {
                    mm_fadeTimer += dTime;


                    // After 2 s idle the alpha eases to 0.6 at one third per second, so going from
                    // 1 to 0.6 takes about 1.2 s.
                    if (mm_fadeTimer >= 2f)
                        mm_SelectedSeedGroup.alpha =
                            Mathf.MoveTowards(mm_SelectedSeedGroup.alpha, .6f, 1f / 3f * dTime);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Update().Middle Menu : Error, " + e.Message);
        }

        #endregion

        #region 5. Sorting Layers

        try
        {
            // While sorting, the layer description popup is rebuilt only when the group changed or
            // no popup is showing, and never while the pointer is over UI.
            if (sorting)
            {
                if (!mouseOverUI)
                {
                    if (popup_sortChanged || !dp_descriptionPopupActive)
                    {
                        DP_ForceSide(DPForceSide.Right);

                        var lang = LanguageHandler.Instance;

                        // Each layer key is resolved once and cached through ??=, but the
                        // translation is fetched again on every rebuild. A sortingGroup outside 0
                        // to 2 sets no text yet still clears popup_sortChanged.
                        if (sortingGroup == 2)
                        {
                            layerKey2 ??= lang.GetKey("Building/Walls Layer");
                            string key = layerKey2;

                            dp_currentDescription = lang.GetTranslation(key);
                            dp_descriptionPopupActive = true;
                            dp_InWorldPos =
                                sortingChangeButtons.transform.position;
                            dp_set = false;
                        }
                        else if (sortingGroup == 1)
                        {
                            layerKey1 ??= lang.GetKey("Path Layer");
                            string key = layerKey1;

                            dp_currentDescription = lang.GetTranslation(key);
                            dp_descriptionPopupActive = true;
                            dp_InWorldPos =
                                sortingChangeButtons.transform.position;
                            dp_set = false;
                        }
                        else if (sortingGroup == 0)
                        {
                            layerKey0 ??= lang.GetKey("Dirt Layer");
                            string key = layerKey0;

                            dp_currentDescription = lang.GetTranslation(key);
                            dp_descriptionPopupActive = true;
                            dp_InWorldPos =
                                sortingChangeButtons.transform.position;
                            dp_set = false;
                        }

                        popup_sortChanged = false;
                        // Marks the popup as opened by sorting, so only that popup is closed when
                        // sorting ends.
                        popup_forceSortingDisplay = true;
                    }
                }
            }
            else
            {
                if (!mouseOverUI)
                {
                    // Leaving sorting closes the popup and releases the forced side, but only when
                    // sorting itself forced it open.
                    if (popup_forceSortingDisplay)
                    {
                        popup_forceSortingDisplay = false;
                        dp_descriptionPopupActive = false;
                        DP_ForceSide(DPForceSide.NoForce);
                    }
                }
            }

            if (!mouseOverUI)
            {
                // A popup left active from the person creator UI is closed once the pointer is off
                // UI, and the flag is cleared so this happens once.
                if (wasAbovePersonCreatorUI && dp_descriptionPopupActive)
                {
                    wasAbovePersonCreatorUI = false;
                    dp_descriptionPopupActive = false;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Update().sorting : Error, " + e.Message);
        }

        #endregion

        #region Update_LittleGuyTaskAssigner();

        try
        {
            // Each handler is wrapped on its own, so a failure in one still lets the following
            // handlers run this step.
            Update_LittleGuyTaskAssigner();
        }
        catch (Exception e)
        {
            Debug.LogError("Update_LittleGuyTaskAssigner() : Error, " + e.Message);
        }

        #endregion

        #region Update_AnimalBugFoodSpawning();

        try
        {
            Update_AnimalBugFoodSpawning(dTime);
        }
        catch (Exception e)
        {
            Debug.LogError("Update_AnimalBugFoodSpawning(); : Error, " + e.Message);
        }

        #endregion

        #region Death Handlers ButterflySpawnHandler

        try
        {
            Update_ButterflySpawnHandler(dTime);
        }
        catch (System.Exception e)
        {
            Debug.LogError(" Update_ButterflySpawnHandler(); : Error, " + e.Message);
        }

        #endregion

        #region Update_WeatherHandler();

        try
        {
            Update_WeatherHandler(dTime);
        }
        catch (Exception e)
        {
            Debug.LogError("Update_WeatherHandler() : Error, " + e.Message);
        }
        #endregion
    }

    /// <summary>
    /// Loops forever while the coroutine runs, waiting one second through a cached wait object
    /// before each progress check; the check is skipped until started is set.
    /// </summary>
    IEnumerator PostFixedUpdate()
    {
        while (true)
        {
            yield return YieldCache._waitForSeconds1;
            
            #region Handle Progress UI

            try
            {
                if (started) CheckProgressDataProgress();
            }
            catch (Exception e)
            {
                Debug.LogError("CheckProgressDataProgress() : Error, " + e.Message);
            }

            #endregion
        }
    }
    /// <summary>
    /// Runs the frequent logic every fixed step, then uses a counter so the heavier growth logic
    /// only runs every 25th step.
    /// </summary>
    void FixedUpdate()
    {
        try
        {
            MovedFromUpdateFixedUpdate();
        }
        catch (Exception e)
        {
            Debug.LogError("MovedFromUpdateFixedUpdate(), Error : " + e.Message);
        }
        // The counter advances even before the game starts, so menu growth follows the same
        // 25-step cadence.
        plantGrowthWaitCounter++;
        if (plantGrowthWaitCounter < 25)
            return;
        plantGrowthWaitCounter = 0;
        // Passes the time covered by the skipped steps: with a 0.02 s step, growth runs every 0.5
        // s and receives a delta of 0.5.
        var dTime = Time.fixedDeltaTime * 25f;

        // Before the game starts, only menu growth is advanced, and plant growth is skipped.
        if (!started)
        {
            try
            {
                Update_MenuGrowthHandler(dTime);
            }
            catch (Exception e)
            {
                Debug.LogError("Update_MenuGrowthHandler() : Error, " + e.Message);
            }

            return;
        }


        #region Plant Growth

        try
        {
            Update_PlantGrowthHandler(dTime);
        }
        catch (Exception e)
        {
            Debug.LogError("Update_PlantGrowthHandler() : Error, " + e.Message);
        }

        #endregion
    }

    #endregion

    #region LateUpdate();

    /// <summary>
    /// Runs after every Update, so camera movement and UI that follows it see this frame's final
    /// input state.
    /// </summary>
    private void LateUpdate()
    {
        // Cleared before the started check, so the flag never carries over into the next frame,
        // even in menus.
        scrollingViaScrollbarTouch = false;
        if (!started) return;

        try
        {
            CameraMovement(Time.deltaTime);
        }
        catch (Exception e)
        {
            Debug.LogError("CameraMovement() : Error with Camera Move, message: " + e.Message);
        }

        try
        {
            // The grid reference comes from its singleton, or else from a scene search. If neither
            // finds one, the lookup repeats next frame.
            if (recipeGrid == null)
                recipeGrid = RecipeGridSelector.instance != null
                    ? RecipeGridSelector.instance
                    : FindAnyObjectByType<RecipeGridSelector>();
            if (recipeGrid != null)
                recipeGrid.SetPositionAfterCameraMove();
        }
        catch (Exception e)
        {
            Debug.LogError("RecipeGridSelector.SetPositionAfterCameraMove() : Error with Camera Move, message: " + e.Message);
        }

        if (waitCamMove)
            waitCamMove = false;

        #region Change Inventory

        try
        {
            // Inventory entries are matched to their UI slots. A stacked entry with no slot gets a
            // display, and a slot with no usable stock is hidden or removed.
            bool removed;
            bool changed = false;
            do
            {
                removed = false;
                // The count is cached in c, so after RemoveAt the loop breaks, and the do-while
                // rescans from the start until a pass removes nothing.
                for (int i = 0, c = inventory.Count; i < c; i++)
                {
                    var invIt = inventory[i];
                    var slot = invIt.slotRef;
                    var amountInStack = invIt.amountInStack;
                    // The usable amount excludes stock still waiting to be received: a stack of 3
                    // with 3 waiting gives 0, so its slot is hidden but kept.
                    var amt = amountInStack - invIt.amountWaitingToBeRecieved;
                    if (slot == null && amountInStack > 0)
                    {
                        AddItemDisplayToInventory(invIt, i);
                        changed = true;
                    }
                    else if (slot != null)
                    {
                        if (amountInStack <= 0 || amt <= 0)
                        {
                            var it = invIt.itemRef;
                            // Planting items keep their slot, only hidden, even at zero stock.
                            if (it.forPlanting)
                            {
                                if (slot.activeSelf)
                                {
                                    changed = true;
                                    slot.SetActive(false);
                                }
                            }
                            else if (amountInStack > 0 && amt <= 0)
                            {
                                if (slot.activeSelf)
                                {
                                    changed = true;
                                    slot.SetActive(false);
                                }
                            }
                            else
                            {
                                // An entry only reaches this branch with no stock left; its finder
                                // entry, its slot object and its list entry are all removed
                                // together.
                                inventorySlotFinder.Remove(it);
                                Destroy(slot);
                                removed = true;
                                inventory.RemoveAt(i);
                                changed = true;
                                break;
                            }
                        }
                    }
                }
            } while (removed);

            // Re-sorting and the empty-text toggle only happen when a slot was added, hidden or
            // removed this frame.
            if (changed)
            {
                if (sortHandler == null)
                    sortHandler = SortingHandler.instance != null
                        ? SortingHandler.instance
                        : FindAnyObjectByType<SortingHandler>();
                if (sortHandler != null)
                    sortHandler.SortInventoryItems(inventoryTabSelected);

                if (inventory.Count > 0)
                {
                    // forcedEmptyText keeps the empty message visible even when items exist.
                    if (!forcedEmptyText && inventoryEmptyText.activeSelf)
                        inventoryEmptyText.SetActive(false);
                }
                else if (!inventoryEmptyText.activeSelf)
                {
                    inventoryEmptyText.SetActive(true);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("LateUpdate().changeInventory : Error, " + e.Message);
        }

        #endregion


        #region Clear all null/destroy sclalebouncegameobjects

        try
        {
            bool stop;
            do
            {
                stop = false;
                // Removes one null entry per pass and restarts, since RemoveAt shifts later
                // indices past the cached count.
                for (int i = scaleBounceRoutines.Count, j = 0; j < i; j++)
                {
                    if (scaleBounceRoutines[j] == null)
                    {
                        stop = true;
                        scaleBounceRoutines.RemoveAt(j);
                        break;
                    }
                }
            } while (stop);
        }
        catch (Exception e)
        {
            Debug.LogError("LateUpdate().removeScaleRouts : Error, " + e.Message);
        }

        #endregion


        #region Highlight Guys

        try
        {
            // The key toggles a single shared flag and copies it onto every little guy.
            if (GetKeyDown(saveManager.key_highlightGuys.keycode))
            {
                guysHighlighted = !guysHighlighted;
                for (int i = littleGuys.Count, j = 0; j < i; j++)
                {
                    littleGuys[j].highlighted = guysHighlighted;
                }
            }

            if (guysHighlighted)
            {
                // Each active highlight object is placed 2 units above its guy at z 0, and the
                // transform is only written when the position differs.
                for (int i = highlightObjects.Count, j = 0; j < i; j++)
                {
                    var h = highlightObjects[j];
                    var ob = h.obj;
                    if (ob.activeSelf)
                    {
                        Vector3 pos = h.guyRef.transform.position;
                        Vector3 newPos = new Vector3(pos.x, pos.y + 2, 0);
                        var tr = ob.transform;
                        if (tr.position != newPos)
                            tr.position = newPos;
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("LateUpdate().highlightGuys : Error, " + e.Message);
        }

        #endregion


        #region Notification Change

        try
        {
            // The badge updates only when flagged; the count is shown as text, the parent is sized
            // to that text's width, and a count of zero hides it.
            if (notificationChange)
            {
                notificationChange = false;
                var cnt = shopObsWithNotification.Count;
                if (cnt > 0)
                {
                    var str = cnt.ToString();
                    notificationText.text = str;
                    Vector2 s = notificationParent.sizeDelta;
                    notificationParent.sizeDelta = new Vector2(GetWidthOfMessage(str,notificationText), s.y);
                    var o = notificationParent.gameObject;
                    if (!o.activeSelf)
                        o.SetActive(true);
                }
                else
                {
                    var o = notificationParent.gameObject;
                    if (o.activeSelf)
                        o.SetActive(false);
                }

                CheckShopSlotNotifications();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("LateUpdate().notificationChange : Error, " + e.Message);
        }

        #endregion


        #region Resizing Popup

        try
        {
            // A press that starts while the tab is hovered keeps the resize going through
            // startedResizeAfterHovered, even after the pointer leaves the tab.
            if (resizingTabHovered || startedResizeAfterHovered)
            {
                var v = Input.GetMouseButtonUp(0);

                if (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) || v)
                {
                    startedResizeAfterHovered = true;
                    // On release the drag state is cleared, but this frame's movement is still
                    // applied below.
                    if (v)
                    {
                        startedResizeAfterHovered = false;
                    }

                    // Only horizontal mouse movement since the previous sample resizes the popup,
                    // and a zero delta skips the call.
                    float dif = mouse_SCRPos.x - mouse_PrevSCRPos.x;
                    if (dif != 0)
                    {
                        AdjustPopupMenuMain(false, dif);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("LateUpdate().resizingPopup : Error, " + e.Message);
        }

        #endregion

        // Cleared at the end of each started frame; frames that return early before starting leave
        // it untouched.
        calcedFarmArea = false;
    }

    #endregion

    #region HideHud();


    /// <summary>
    /// Toggles the HUD fade with the hide key, ignored while the creature popup, pause menu or
    /// journal is open. The argument passed is the inverse of the current isFading state.
    /// </summary>
    private void HideHud()
    {
        try
        {
            if (!creaturePopupActive && !pauseMenuActive && !journalMenuActive)
            {
                if (GetKeyDown(saveManager.key_hideHud.keycode))
                {
                    StartFadeCanvas(!isFading);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(
                "StartFadeCanvas() : Error, " + e.Message);
        }
    }

    #endregion
}
