/*
 * Builds and wires the UI slot for each worker, tallies shop notification badges per tab, pans the
 * camera toward a highlighted building, and manages the destruction list used to mark and remove
 * farm, floor and building tiles. AddLittleGuySlot instantiates a slot and links its labels, name
 * field, focus checkboxes and highlight object back to the guy, with listeners that call into the
 * guy and this manager. Destruction starts from the layer toggles in destructionLayers (0 farm, 1
 * floor, 2 building). AddAllBuildingsInMarkedArea and AddBuildingToDestructionList fill
 * destructionList and set per-tile checked flags, and DestroyBuildingInDestructionList or
 * DestroyAllBuildingsInDestructionList then remove the tiles and entries. Most methods catch
 * exceptions and only log them, so a failure leaves the UI partly updated rather than stopping the
 * caller.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Pathfinding;
using Steamworks;
using TMPro;
using Unity.Burst.Intrinsics;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UnityEngine.Profiling;
using System.IO.Compression;
using MessagePack;
using Autofill;
using System.Linq.Expressions;
using UnityEngine.EventSystems;

public partial class Manager : MonoBehaviour {
    /// <summary>
    /// Creates one worker slot under littleGuyMenuScrollable and ties it to guy in both directions:
    /// the slot record and handler keep the guy, and the guy keeps this slot's action text, name
    /// field, hover and highlight object. index is the position the SortingHandler gives the slot.
    /// </summary>
    public void AddLittleGuySlot(LittleGuy guy, int index, bool[] startFocusChecks = null, bool fromSave = false) {
        try {
            // instantiate slot
            GameObject slot = Instantiate(prefabLittleGuySlotObject, littleGuyMenuScrollable);
            // The record is added to littleGuySlots before any child lookup, so if a later Find or
            // GetComponent throws, the record stays in the list while the rest of the wiring is
            // skipped.
            LittleGuySlots newSlot = new() { slotRef = slot, slotRect = slot.GetComponent<RectTransform>(), guyRef = guy };
            littleGuySlots.Add(newSlot);

            // sort slot at index
            RectTransform slotRect = slot.GetComponent<RectTransform>();
            // Uses the static instance when set, otherwise searches the scene.
            SortingHandler sortHandle = SortingHandler.instance != null ? SortingHandler.instance : FindAnyObjectByType<SortingHandler>();
            sortHandle.SortLittleGuySlots(slotRect, index);

            // grab slot refs
            RectTransform backgroundRef = slotRect.Find("Background").GetComponent<RectTransform>();
            TMP_Text number = backgroundRef.Find("TypeText").GetComponent<TMP_Text>();
            TMP_Text action = backgroundRef.Find("ActionText").GetComponent<TMP_Text>();
            Image image = backgroundRef.Find("Image").GetComponent<Image>();
            TMP_InputField nameField = backgroundRef.Find("NameField").GetComponent<TMP_InputField>();

            // Child 1 of the slot holds the tabs: its child 0 opens cosmetics and child 1 opens
            // upgrades; both rects are added to littleGuyTabButtonsList.
            Transform lgTabs = slotRect.GetChild(1);
            Button cosmeticTab = lgTabs.GetChild(0).GetComponent<Button>();
            Button upgradeTab = lgTabs.GetChild(1).GetComponent<Button>();

            littleGuyTabButtonsList.Add(cosmeticTab.GetComponent<RectTransform>());
            littleGuyTabButtonsList.Add(upgradeTab.GetComponent<RectTransform>());

            // Each delegate captures this slot's rect and guy, so a slot's tabs always open the
            // menus for its own guy.
            cosmeticTab.onClick.AddListener(delegate {
                LittleGuy_OpenCosmeticsMenu(slotRect, guy, true, true);
            });

            upgradeTab.onClick.AddListener(delegate {
                LittleGuy_OpenUpgradeMenu(slotRect, guy, true, true);
            });

            // LITTLE GUY
            LittleGuySlotHandler handler = slot.GetComponent<LittleGuySlotHandler>();

            // Handler and guy reference each other here; guy.actionTextRef points at this slot's
            // ActionText label.
            handler.littleGuyRef = guy;
            guy.actionTextRef = action;

            guy.SetCurrentTask();
            TryAddShowKeyboardListenerForSteamDeck(nameField);

            // The name is written into the field before the onValueChanged listener below is
            // added, so neither this nor the later assignment triggers guy.SetName.
            nameField.text = guy.playerSetName;

            // Reuses a Translator already on the type label or adds one, then sets its key to
            // "ui.guylabel." plus the guy's type name in lower case before GetReference and
            // ReloadKey run.
            Translator numText = number.gameObject.GetComponent<Translator>();
            if (numText == null) {
                numText = number.gameObject.AddComponent<Translator>();
            }
            numText.partTwoKey = "ui.guylabel." + guy.type.ToString().ToLower();
            numText.GetReference();
            numText.ReloadKey();

            // new cosmetic slot image stuff
            image.sprite = guy.spriteRenderer.sprite;
            image.color = guy.spriteRenderer.color;

            // Clicking the portrait calls FollowObject on the guy's transform; the hover built
            // below uses the name as it is now and is stored on the guy as buthover.
            image.AddComponent<Button>().onClick.AddListener(delegate {
                FollowObject(guy.transform);
            });

            ButtonHover dataSetForImage = image.AddComponent<ButtonHover>();
            dataSetForImage.scaleTarget = 0.07f;
            dataSetForImage.hoverText = "Follow " + guy.playerSetName;

            guy.buthover = dataSetForImage;
            guy.nameTextRef = nameField;

            guy.nameTextRef.text = guy.playerSetName;
            // Every change to the field calls guy.SetName, while selecting and leaving the field
            // call SelectLittleGuyNameInput and EndLittleGuyNameInput.
            nameField.onValueChanged.AddListener(delegate(string x) {
                guy.SetName();
            });

            nameField.onSelect.AddListener(delegate(string x) {
                SelectLittleGuyNameInput();
            });

            nameField.onEndEdit.AddListener(delegate(string x) {
                EndLittleGuyNameInput();
            });

            // Adds a slight hover scale to the slot only if the prefab doesn't already carry a
            // ButtonHover.
            if (slot.GetComponent<ButtonHover>() == null) {
                ButtonHover hov = slot.AddComponent<ButtonHover>();
                hov.scaleTarget = 0.02f;
            }

            // Each guy also gets a highlight object in worldSpaceCanvas with name and task labels;
            // it starts hidden and is reachable from both guy.highlightObject and
            // highlightObjects.
            GameObject highlightObj = Instantiate(prefabHighlightObject, worldSpaceCanvas);
            TMP_Text nameText = highlightObj.transform.Find("NameText").GetComponent<TMP_Text>();
            TMP_Text taskText = highlightObj.transform.Find("TaskText").GetComponent<TMP_Text>();
            HighlightObject newHigh = new() {
                guyRef = guy,
                obj = highlightObj,
                nameText = nameText,
                taskText = taskText
            };
            guy.highlightObject = newHigh;
            highlightObjects.Add(newHigh);
            highlightObj.SetActive(false);

            // GUY OPTIONS
            /*

             Have each button set its parent button and background for highlighting
             Set option behavior as well as the focus option behavior

            */

            // INFO: Enable options per littleguy (add more bools to LittleGuy to determine what options are included in their slot)
            int focusesAmount = 1;
            // Counts one button for the fishing option plus one per able_ flag; a guy able to
            // carry and water gets 3.
            if (guy.able_Carry) { focusesAmount++; }
            if (guy.able_Harvest) { focusesAmount++; }
            if (guy.able_Plant) { focusesAmount++; }
            if (guy.able_Water) { focusesAmount++; }

            // INFO: Enable options per littleguy type
            int allowedKeytoGetOption = -1;
            // Options are placed in a fixed order: carry, harvest, plant, water, then fishing.
            // allowedKeytoGetOption holds the last option placed, so each later button takes the
            // next enabled one. Carry and water: button 0 gets carry (key 1), button 1 passes
            // harvest and plant and gets water (key 4), button 2 gets fishing (key 5), and the
            // rest are hidden.
            for (int i = 0; i < handler.focusButtons.Length; i++) {
                if (i < focusesAmount) {
                    handler.focusButtons[i].gameObject.SetActive(true);

                    if (guy.able_Carry && allowedKeytoGetOption < 1) {
                        allowedKeytoGetOption = 1;

                        // INFO: Setup carrier option
                        Image checkbox = handler.focusButtons[i].transform.Find("CheckBox").GetComponent<Image>();
                        // The checkbox shows sprite 1 when the focus is on and 0 when off; the
                        // same Image is captured and passed to SetFocus with the option name.
                        checkbox.sprite = focusButtonCheckBoxes[(guy.focus_Carry == true) ? 1 : 0];
                        // focusButtonLabels is indexed differently from the button order: water 0,
                        // plant 1, carry 2, harvest 3, fishing 4.
                        handler.focusButtons[i].transform.Find("Image").GetComponent<Image>().sprite = focusButtonLabels[2];
                        handler.focusButtons[i].onClick.AddListener(delegate {
                            guy.SetFocus("carry", checkbox);
                        });

                        // Reuses a ButtonHover already on the button or adds one, and sets its
                        // text either way.
                        if (handler.focusButtons[i].TryGetComponent(out ButtonHover hover)) {
                            hover.hoverText = "Focus Carrying";
                        }
                        else {
                            hover = handler.focusButtons[i].AddComponent<ButtonHover>();
                            hover.hoverText = "Focus Carrying";
                        }
                    }
                    else if (guy.able_Harvest && allowedKeytoGetOption < 2) {
                        allowedKeytoGetOption = 2;

                        // INFO: Setup harvester option
                        Image checkbox = handler.focusButtons[i].transform.Find("CheckBox").GetComponent<Image>();
                        checkbox.sprite = focusButtonCheckBoxes[(guy.focus_Harvest == true) ? 1 : 0];
                        handler.focusButtons[i].transform.Find("Image").GetComponent<Image>().sprite = focusButtonLabels[3];
                        handler.focusButtons[i].onClick.AddListener(delegate {
                            guy.SetFocus("harvest", checkbox);
                        });

                        if (handler.focusButtons[i].TryGetComponent(out ButtonHover hover)) {
                            hover.hoverText = "Focus Harvesting";
                        }
                        else {
                            hover = handler.focusButtons[i].AddComponent<ButtonHover>();
                            hover.hoverText = "Focus Harvesting";
                        }
                    }
                    else if (guy.able_Plant && allowedKeytoGetOption < 3) {
                        allowedKeytoGetOption = 3;

                        // INFO: Setup planter option
                        Image checkbox = handler.focusButtons[i].transform.Find("CheckBox").GetComponent<Image>();
                        checkbox.sprite = focusButtonCheckBoxes[(guy.focus_Plant == true) ? 1 : 0];
                        handler.focusButtons[i].transform.Find("Image").GetComponent<Image>().sprite = focusButtonLabels[1];
                        handler.focusButtons[i].onClick.AddListener(delegate {
                            guy.SetFocus("plant", checkbox);
                        });

                        if (handler.focusButtons[i].TryGetComponent(out ButtonHover hover)) {
                            hover.hoverText = "Focus Planting";
                        }
                        else {
                            hover = handler.focusButtons[i].AddComponent<ButtonHover>();
                            hover.hoverText = "Focus Planting";
                        }
                    }
                    else if (guy.able_Water && allowedKeytoGetOption < 4) {
                        allowedKeytoGetOption = 4;

                        // INFO: Setup waterer option
                        Image checkbox = handler.focusButtons[i].transform.Find("CheckBox").GetComponent<Image>();
                        checkbox.sprite = focusButtonCheckBoxes[(guy.focus_Water == true) ? 1 : 0];
                        handler.focusButtons[i].transform.Find("Image").GetComponent<Image>().sprite = focusButtonLabels[0];
                        handler.focusButtons[i].onClick.AddListener(delegate {
                            guy.SetFocus("water", checkbox);
                        });

                        if (handler.focusButtons[i].TryGetComponent(out ButtonHover hover)) {
                            hover.hoverText = "Focus Watering";
                        }
                        else {
                            hover = handler.focusButtons[i].AddComponent<ButtonHover>();
                            hover.hoverText = "Focus Watering";
                        }
                    }
                    else if (allowedKeytoGetOption < 5) {
                        allowedKeytoGetOption = 5;

                        // INFO: Setup fisherman option
                        Image checkbox = handler.focusButtons[i].transform.Find("CheckBox").GetComponent<Image>();
                        checkbox.sprite = focusButtonCheckBoxes[(guy.enable_Fishing == true) ? 1 : 0];
                        handler.focusButtons[i].transform.Find("Image").GetComponent<Image>().sprite = focusButtonLabels[4];
                        handler.focusButtons[i].onClick.AddListener(delegate {
                            guy.SetFocus("fishing", checkbox);
                        });

                        if (handler.focusButtons[i].TryGetComponent(out ButtonHover hover)) {
                            hover.hoverText = "Enable Fishing";
                        }
                        else {
                            hover = handler.focusButtons[i].AddComponent<ButtonHover>();
                            hover.hoverText = "Enable Fishing";
                        }
                    }
                }
                else {
                    handler.focusButtons[i].gameObject.SetActive(false);
                }
            }

            LGH_SetupTab(guy.type, guy);

            // When fromSave is true, the amount text, the LGH sort by lgh_currentSortGuyType and
            // CheckPullTabFellasSlot are skipped for this slot.
            if (!fromSave) {
                LGH_SetGuyAmountText();
                sortHandle.LGH_SortLittleGuys((int)lgh_currentSortGuyType);
                CheckPullTabFellasSlot();
            }
        }
        catch (Exception e) {
            // The last frame of the exception's trace is this method's own, so the logged number
            // is the line here from which the failing call was made; it reads 0 when no line
            // information is available.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError($"Error in Manager.AddLittleGuySlot() : Error, (source:{line}) " + e.Message);
        }
    }
    /// <summary>
    /// Tallies active notif objects on shop slots into shopTabNotifs, then shows them. Index 0
    /// counts every tallied slot, items go to the index of their itemType and build entries to 2;
    /// two items of type 1 plus one build give tab 1 = 2, tab 2 = 1, tab 0 = 3.
    /// </summary>
    private void CheckShopSlotNotifications() {
        try {
            // shopItems and shopSlots are read at the same index, so shopSlots[i] must belong to
            // shopItems[i].
            int slotsAmount = shopItems.Count;
            for (int i = 0; i < slotsAmount; i++) {
                GameObject refItem = shopSlots[i];
                if (refItem == null) { continue; }

                if (refItem.GetComponent<ShopSlotRefHolder>().notif.activeSelf == true) {
                    SlotCheck newCheck = shopItems[i];
                    if (newCheck != null) {
                        // Items meant for planting are skipped and add to no tab.
                        if (newCheck.itemRef != null && newCheck.itemRef.forPlanting) { continue; } // require farm item sorting

                        // -1 marks a slot with neither an item nor a build reference; such slots
                        // are not counted.
                        int numberForDrop = (newCheck.itemRef != null) ? (int)newCheck.itemRef.itemType :
                            (newCheck.buildRef != null) ? 2 : -1;
                        if (numberForDrop != -1) {
                            shopTabNotifs[numberForDrop].amount++;
                            shopTabNotifs[0].amount++;
                        }
                    }
                }
            }
            EnableNShowShopTabNotifs();
        }
        catch (Exception e) {
            Debug.LogError("SortShopItems() : Error sorting tabs " + e.Message);
        }
    }
    /// <summary>
    /// Shows each tab badge whose count is above zero, hides the others and resets every count to
    /// zero, so a tally from CheckShopSlotNotifications is used once and the next one starts from
    /// zero.
    /// </summary>
    private void EnableNShowShopTabNotifs() {
        try {
            if (shopTabNotifs == null) return;
            if (shopTabNotifs.Count <= 0) return;
            for (int i = 0; i < shopTabNotifs.Count; i++) {
                ShopTabNotifs tabCheck = shopTabNotifs[i];

                if (tabCheck != null) {
                    if (tabCheck.amount > 0) {
                        RectTransform notifRect = tabCheck.notifRef;
                        if (notifRect == null || tabCheck.notifTextAmount == null) { continue; }

                        string notifAmount = tabCheck.amount.ToString();
                        tabCheck.notifTextAmount.SetText(notifAmount);

                        // The badge width is set to the measured width of the count text and its
                        // height kept, so a two-digit count widens the badge.
                        Vector2 sd = notifRect.sizeDelta;
                        notifRect.sizeDelta = new Vector2(GetWidthOfMessage(notifAmount, tabCheck.notifTextAmount), sd.y);

                        GameObject notification = notifRect.gameObject;

                        if (!notification.activeSelf) {
                            notification.SetActive(true);
                        }
                    }
                    else {
                        GameObject notification = tabCheck.notifRef.gameObject;

                        if (notification.activeSelf) {
                            notification.SetActive(false);
                        }
                    }
                    tabCheck.amount = 0;
                }
            }
            shopTabNotifs[0].amount = 0;
        }
        catch (Exception e) {
            Debug.LogError("EnableNShowShopTabNotifs() : Error setting notifications for shop tabs " + e.Message);
        }
    }
    /// <summary>
    /// Coroutine that eases the main camera from its position to target over about 0.2 seconds,
    /// with movingCam true throughout. When reseting is false the pointer, outline and label are
    /// shown at target; when true they are hidden and dl_atHomePos is set at the end. The label
    /// text is set from the translated buildingName either way.
    /// </summary>
    public IEnumerator MoveCameraOverTime(string buildingName, Vector3 target, bool reseting) {
        Camera cam = mainCamera;
        movingCam = true;

        Transform camTran = cam.transform;
        Vector3 current = camTran.position;
        float timer = 0.0f;

        if (reseting) {
            hov_highlightPointer.gameObject.SetActive(false);
            hov_highlightRend.gameObject.SetActive(false);
            hov_highlightTextBox.gameObject.SetActive(false);
            destroyHovering = false;
        }
        else {
            hov_highlightPointer.gameObject.SetActive(true);
            hov_highlightRend.gameObject.SetActive(true);
            hov_highlightTextBox.gameObject.SetActive(true);
            destroyHovering = true;
        }

        // The highlight sits at target with z forced to 0, and hov_basePos keeps that point.
        Vector3 temp = target;
        temp.z = 0;
        hov_basePos = temp;
        hov_highlightRend.size = Vector2.one;
        hov_highlightRend.transform.position = temp;
        hov_highlightPointer.position = temp;

        hov_highlightTextBox.position = hov_highlightPointer.position;
        hov_highlightTextRef.SetText(LanguageHandler.Instance.GetTranslation(buildingName));
        // The mesh is rebuilt first so GetRenderedValues measures the new text; the label's parent
        // is then sized at 16 per rendered unit plus padding, so 2.5 by 0.5 gives 48 by 14.
        hov_highlightTextRef.ForceMeshUpdate(false, false);

        Vector2 size = hov_highlightTextRef.GetRenderedValues();
        hov_highlightTextRef.rectTransform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x * 16f + 8, size.y * 16f + 6);
        
        // Each step waits on YieldCache._waitForSeconds0_02 and adds 0.02 to timer, so the loop
        // runs about ten steps; timer / 0.2 is eased and passed to Lerp, which clamps it to 1.
        // Vector2.Lerp drops z, so the starting z is restored each step.
        do {
            yield return YieldCache._waitForSeconds0_02;
            timer += 0.02f;
            Vector3 cameraPos = Vector2.Lerp(current, target, EaseOutQuart(timer / 0.2f));
            cameraPos.z = current.z;
            camTran.position = cameraPos;
        }
        while (timer < 0.2f);
        movingCam = false;
        if (reseting)
            dl_atHomePos = true;
    }
    /// <summary>
    /// Switches the destruction panel between its filled and empty layouts. With entries, the
    /// refund section and Destroy All button show and the layer selector is 235 tall at y 380. With
    /// none, the no-selection text shows, the panel is 114 tall, the selector is 211.65 tall at y
    /// 257.55, and the scrollbar returns to 0.
    /// </summary>
    public void DestructionListCheck() {
        if (destructionList != null && destructionList.Count > 0) {
            destructionListRefundSection.SetActive(true);
            destructionListDestroyAllButton.SetActive(true);
            destructionListNoSelectText.SetActive(false);

            Vector2 size = destructionListUI.sizeDelta;
            // In the filled layout the panel only grows to at least 181; a taller panel is kept,
            // while the empty layout always sets exactly 114.
            if (size.y < 181) {
                size.y = 181f;
                destructionListUI.sizeDelta = size;
            }

            Vector2 layers = destructionListLayerSelect.sizeDelta;
            if (layers.y != 235) {
                layers.y = 235f;
                destructionListLayerSelect.sizeDelta = layers;

                Vector2 pos = destructionListLayerSelect.anchoredPosition;
                pos.y = 380f;
                destructionListLayerSelect.anchoredPosition = pos;
            }
        }
        else {
            destructionListRefundSection.SetActive(false);
            destructionListDestroyAllButton.SetActive(false);
            destructionListNoSelectText.SetActive(true);

            Vector2 size = destructionListUI.sizeDelta;
            if (size.y != 114) {
                size.y = 114f;
                destructionListUI.sizeDelta = size;
            }

            Vector2 layers = destructionListLayerSelect.sizeDelta;
            if (layers.y != 211.65f) {
                layers.y = 211.65f;
                destructionListLayerSelect.sizeDelta = layers;

                Vector2 pos = destructionListLayerSelect.anchoredPosition;
                pos.y = 257.55f;
                destructionListLayerSelect.anchoredPosition = pos;
            }

            // SetValueWithoutNotify moves the scrollbar without raising its value-changed event.
            destructionListScrollbar.SetValueWithoutNotify(0);
        }
    }
    /// <summary>
    /// Flips one layer toggle (0 farm, 1 floor, 2 building, as AddBuildingToDestructionList reads
    /// them) and refreshes every checkbox sprite; values outside 0 to 2 are logged and ignored.
    /// </summary>
    public void SetDestructionLayerCheck(int checkNum) {
        if (checkNum < 0 || checkNum > 2) {
            Debug.LogError("Destruction Layer Button not set within a value of 0-2");
            return;
        }
        bool check = destructionLayers[checkNum];
        destructionLayers[checkNum] = !check;

        CheckDestructionLayers();
    }
    /// <summary>
    /// destructionLayerButtons and destructionLayers are read at the same index, so the button list
    /// must not be longer than the flag list.
    /// </summary>
    private void CheckDestructionLayers() {
        int layersAmount = destructionLayerButtons.Count;
        for (int i = 0; i < layersAmount; i++) {
            Image layerCheck = destructionLayerButtons[i];
            layerCheck.sprite = focusButtonCheckBoxes[(destructionLayers[i] == true) ? 1 : 0];
        }
    }
    /// <summary>
    /// Maps a scrollbar value from 0 to 1 onto the list's y: 33 at 0, 33 -
    /// maxDestructionScrollHeight at 1, x fixed at 207. With a max of 300, scroll 0.5 gives -117.
    /// With six or fewer entries the list stays at 33.
    /// </summary>
    public void ScrollDestructionList(float scroll) {
        try {
            float firstYPos = 33f;
            Vector2 pos = new(207f, firstYPos + Mathf.Lerp(0, -maxDestructionScrollHeight, scroll));
            if (destructionList.Count <= 6) {
                pos.y = firstYPos;
            }
            destructionListScrollableUI.anchoredPosition = pos;
        }
        catch (Exception e) {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError($"Manager.ScrollDestructionList() : Error, (source:{line}) " + e.Message);
        }
    }
    /// <summary>
    /// Adds every eligible tile in the rectangle between ap_startPos and ap_endPos, then sorts
    /// once, or shows a popup if nothing was added. The drag flags are cleared first, and
    /// ap_wasMarked is set both here and on the no-layer return.
    /// </summary>
    public void AddAllBuildingsInMarkedArea() {
        try {
            ap_waitingForConfirm = false;
            ap_startedDrag = false;

            // Determine bounds
            Vector3Int start = ap_startPos;
            Vector3Int end = ap_endPos;
            // Corners are normalised so the drag can go any direction, and both bounds are
            // inclusive: start (5, 2) and end (3, 4) give min (3, 2), max (5, 4) and nine tiles.
            Vector3Int min = new(Mathf.Min(start.x, end.x), Mathf.Min(start.y, end.y), 0);
            Vector3Int max = new(Mathf.Max(start.x, end.x), Mathf.Max(start.y, end.y), 0);

            int addedCount = 0;

            // Indices of the toggles that are on; farm and building on gives [0, 2].
            List<int> allowedLayers = Enumerable.Range(0, destructionLayers.Count).Where(i => destructionLayers[i]).ToList();
            if (allowedLayers.Count == 0) {
                Popup_NoLayersSelected();
                ap_wasMarked = true;
                return;
            }

            // Iterate through the grid space within bounds
            for (int x = min.x; x <= max.x; x++) {
                for (int y = min.y; y <= max.y; y++) {
                    FarmTileData tile = GetFarmTileAt(x, y);
                    // Planted tiles are skipped. A layer is only checked when it has data and its
                    // checked flag is unset; AddBuildingToDestructionList sets that flag, so later
                    // passes skip it.
                    if (tile != null && !tile.isPlanted) {
                        bool checkFarm = tile.farmData != null && !tile.checkedFarm;
                        bool checkFloor = tile.floorData != null && !tile.checkedFloor;
                        bool checkBuilding = tile.buildingData != null && !tile.checkedBuilding;

                        // A tile is skipped when an entry for it already has a checkedAmount equal
                        // to a selected layer index. sortNow is false, so no popup or sort happens
                        // per tile.
                        if (!destructionList.Any(entry => entry.data == tile && allowedLayers.Contains(entry.checkedAmount))) {
                            if (AddBuildingToDestructionList(tile, false, checkFarm, checkFloor, checkBuilding)) {
                                addedCount++;
                            }
                        }
                    }
                }
            }

            ap_wasMarked = true;
            
            if (addedCount == 0) {
                Popup_NoBuildingsInSelectedArea();
            }
            else {
                SortDestructionList();
            }
        }
        catch (Exception e) {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError($"Manager.AddAllBuildingsInMarkedArea() : Error, (source:{line}) " + e.Message);
        }
    }
    /// <summary>
    /// Destroys every queued entry, clears destructionList, destroys and clears
    /// destructionBacksList, re-sorts, and reapplies the scroll position from the scrollbar's
    /// current value.
    /// </summary>
    public void DestroyAllBuildingsInDestructionList() {
        try {
            if (destructionList != null) {
                // The count is read once and each entry goes through with its layerOfTarget,
                // clicked false and avoidRemove true; the list is emptied by Clear after the loop.
                int destructCount = destructionList.Count;
                if (destructCount > 0) {
                    for (int i = 0; i < destructCount; i++) {
                        DestructionListItem currentList = destructionList[i];
                        DestroyBuildingInDestructionList(currentList.data, currentList, currentList.layerOfTarget, false, true);
                    }
                }
                destructionList.Clear();
            }
            if (destructionBacksList != null) {
                int destructCount = destructionBacksList.Count;
                if (destructCount > 0) {
                    for (int i = 0; i < destructCount; i++) {
                        Destroy(destructionBacksList[i]);
                    }
                    destructionBacksList.Clear();
                }
            }
            SortDestructionList();
            ScrollDestructionList(destructionListScrollbar.value);
        }
        catch (Exception e) {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError($"Manager.DestroyAllBuildingsInDestructionList() : Error, (source:{line}) " + e.Message);
        }
    }
    /// <summary>
    /// Removes one layer of a tile according to layerOfDestruction, then calls
    /// RemoveBuildingFromDestructionList for the entry unless an exception occurs, even when a
    /// popup refused the removal. LayerToDestroy.empty removes nothing but still drops the entry.
    /// </summary>
    public void DestroyBuildingInDestructionList(FarmTileData data, DestructionListItem destruct, LayerToDestroy layerOfDestruction = LayerToDestroy.empty, bool clicked = false, bool avoidRemove = false) {
        try {
            Vector3Int vectorZero = (Vector3Int)data.tilePos;
            if (layerOfDestruction == LayerToDestroy.farm) {
                // A farm tile with a crop is kept; the player gets a popup and a random deny sound
                // at pitch 2.
                if (data.cropData == null) {
                    TileBase tileOnTile = farmTilemap.GetTile((Vector3Int)data.tilePos);
                    BuildingData allLoadedBuildingData = null;
                    if (tileOnTile != null) {
                        // A watered tile is looked up as its unwatered tile, so both states match
                        // one catalogue entry. If the cell is empty, the first loaded building
                        // whose tile is watered, unwatered or the pond tile is used.
                        if (tileOnTile == farm_Watered) {
                            tileOnTile = farm_Unwatered;
                        }
                        allLoadedBuildingData = SaveManager.allLoadedBuildingsFromResources.Find(x => x.buildingTile == tileOnTile);
                    }
                    else {
                        allLoadedBuildingData = SaveManager.allLoadedBuildingsFromResources.Find(x => x.buildingTile == farm_Unwatered ||
                            x.buildingTile == farm_Watered || x.buildingTile == pondTile);
                    }

                    if (allLoadedBuildingData != null) {
                        RemoveFarmTile(data, allLoadedBuildingData, true);
                    }
                }
                else {
                    Popup_CantDestroyBecausePlant();
                    if (audioManagerSet) {
                        AudioClip[] fallSounds = audioManager.denySounds;
                        audioManager.PlayAudio_SoundEffect(fallSounds[Random.Range(0, fallSounds.Length)], 0.95f, "deny", pitch: 2);
                    }
                }
            }
            else if (layerOfDestruction == LayerToDestroy.floor) {
                // RemoveFloorBuilding is called with whatever the lookup found for this cell's
                // floor tile, including nothing.
                TileBase tileOnTile = flooringTilemap.GetTile(vectorZero);
                BuildingData allLoadedBuildingData = SaveManager.allLoadedBuildingsFromResources.Find(x => x.buildingTile == tileOnTile);
                RemoveFloorBuilding(data, allLoadedBuildingData, true);
            }
            else if (layerOfDestruction == LayerToDestroy.building) {
                TileBase tileOnTile = buildingTilemap.GetTile(vectorZero);
                // Building objects are removed through their BuildingRef. One named Storage is
                // only removed while more than one market exists, after being taken out of
                // markets; the last one gives a popup and deny sound.
                Transform checkBuilding = data.buildRef;
                if (checkBuilding != null) {
                    BuildingRef buildingRef = checkBuilding.GetComponent<BuildingRef>();
                    BuildingData buildingDataRef = buildingRef.dataRef;
                    if (buildingDataRef.buildingName != "Storage") {
                        RemoveBuildingObj(data, buildingDataRef, buildingRef, true);
                    }
                    else {
                        if (markets.Count > 1) {
                            markets.Remove(data.buildRef.gameObject);
                            RemoveBuildingObj(data, buildingDataRef, buildingRef, true);
                        }
                        else {
                            Popup_CantDestroyThisBuilding();
                            if (audioManagerSet) {
                                AudioClip[] fallSounds = audioManager.denySounds;
                                audioManager.PlayAudio_SoundEffect(fallSounds[Random.Range(0, fallSounds.Length)], 0.95f, "deny", pitch: 2);
                            }
                        }
                    }
                }
                else if (tileOnTile != null) {
                    BuildingData allLoadedBuildingData = availableBuildingsForShop.Find(x => x.buildingTile == tileOnTile);
                    if (allLoadedBuildingData != null) {
                        RemoveTileBuilding(data, allLoadedBuildingData, true);
                    }
                }
            }

            RemoveBuildingFromDestructionList(destruct, clicked, avoidRemove);
        }
        catch (Exception e) {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError($"Manager.DestroyBuildingInDestructionList() : Error, (source:{line}) " + e.Message);
        }
    }
    /// <summary>
    /// Queues each layer of one tile that is both toggled on and requested by its check argument
    /// and has data. The farm layer also needs an unplanted tile, and the building layer skips
    /// Storage while only one market exists. Returns true if anything was added. With sortNow true
    /// it also sorts or shows the matching popup; it returns false after an exception.
    /// </summary>
    private bool AddBuildingToDestructionList(FarmTileData data, bool sortNow = false, bool checkFarm = false, bool checkFloor = false, bool checkBuilding = false) {
        try {
            bool destroyFarm = destructionLayers[0];
            bool destroyFloor = destructionLayers[1];
            bool destroyBuilding = destructionLayers[2];

            if (destroyFarm || destroyFloor || destroyBuilding) {
                bool added = false;

                if (destroyFarm && checkFarm) {
                    BuildingRefInTile check = data.farmData;
                    if (check != null && check.data != null && !data.isPlanted) {
                        added = true;
                        AddBuildingToDestruction_Internal(check, data, LayerToDestroy.farm);
                    }
                    // The checked flag is set whether or not the layer was added, so
                    // AddAllBuildingsInMarkedArea passes false for this layer on later drags.
                    data.checkedFarm = true;
                }

                if (destroyFloor && checkFloor) {
                    BuildingRefInTile check = data.floorData;
                    if (check != null && check.data != null) {
                        added = true;
                        AddBuildingToDestruction_Internal(check, data, LayerToDestroy.floor);
                    }
                    data.checkedFloor = true;
                }

                if (destroyBuilding && checkBuilding) {
                    BuildingRefInTile check = data.buildingData;
                    if (check != null && check.data != null) {
                        if (check.data.buildingName != "Storage" || markets.Count > 1) {
                            added = true;
                            AddBuildingToDestruction_Internal(check, data, LayerToDestroy.building);
                        }
                    }
                    data.checkedBuilding = true;
                }

                if (!added) {
                    if (sortNow) {
                        Popup_NoBuildingsInSelectedArea();
                    }
                    return false;
                }
                else if (sortNow) {
                    SortDestructionList();
                }

                return true;
            }
            else if (sortNow) {
                Popup_NoLayersSelected();
            }
        }
        catch (Exception e) {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError($"Manager.AddBuildingToDestructionList() : Error, (source:{line}) " + e.Message);
        }

        return false;
    }
}
