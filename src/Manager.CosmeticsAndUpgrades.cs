/*
 * Runs the per-little-guy popup menus for cosmetic hats and level-up upgrades. Equipping a hat
 * moves one unit between the guy's hat slot and the matching inventory stack, refreshes the
 * inventory and tile count text, then rebuilds the cosmetics selection menu. Opening the upgrade
 * menu places it beside the clicked slot, rewires its buttons for that guy, and starts coroutines
 * that every 0.02 seconds re-place the menu and refresh the experience sliders, button visibility
 * and stat text. Upgrade coroutine handles are kept in fields and stopped before a restart. Menu X
 * positions come from duplicate rects resized to match the main canvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public partial class Manager{ 
    /// <summary>
    /// The inventory stack works as the hat's supply: a hat is equipped only when
    /// item.amountInStack is above zero, which then drops by one, and taking a hat off adds one
    /// back. For example, a stack of 2 becomes 1 on equip and returns to 2 when the same tile is
    /// clicked again. Every path finishes by refreshing the hat preview and reopening the selection
    /// menu.
    /// </summary>
    public void LittleGuy_EquipCosmetic(CosmeticTile tile, LittleGuy guy, InventoryItem item = null)
    {
        // A null tile, item or unlock link counts as a request to take off the current hat; guy
        // itself must be non-null.
        if(tile == null || item == null || tile.unlockDataLink== null)
        {
            if(guy.CosmeticHat != null)
            {
                // The worn hat goes back to its existing inventory entry when there is one,
                // otherwise a new entry is created below.
                var matchingItem = inventory.Find(x=>x.itemRef.linkedCosmetic == guy.CosmeticHat);
                if (matchingItem != null)
                {
                    matchingItem.amountInStack += 1;
                    UpdateItemDisplayInInventory(matchingItem);
                    // The tile is matched by the worn hat's CosmeticData, so the count updates on
                    // that hat's own tile and not necessarily the clicked one.
                    var matchingCTile = allCosmeticTiles.Find(x => x != null && x.unlockDataLink != null && x.unlockDataLink.dataRef == guy.CosmeticHat);
                    if (matchingCTile != null && matchingCTile.amountText != null)
                        matchingCTile.amountText.SetText(string.Format("{0}x", matchingItem.amountInStack));
                }
                else
                {
                    // With no inventory entry, a single ItemHeld wrapping the shop item linked to
                    // this hat is added, then the entry is looked up again to update its tile. If
                    // no shop item links the hat, it is cleared without being returned.
                    var item2 = availableItemsForShop.Find(x => x.linkedCosmetic == guy.CosmeticHat);
                    if(item2 !=  null)
                    {
                        var newItem = new LittleGuy.ItemHeld();
                        newItem.item = item2;
                        AddItems(new List<LittleGuy.ItemHeld> { newItem }, false);
                        matchingItem = inventory.Find(x => x.itemRef.linkedCosmetic == guy.CosmeticHat);
                        if (matchingItem != null)
                        {
                            var matchingCTile = allCosmeticTiles.Find(x => x != null && x.unlockDataLink != null && x.unlockDataLink.dataRef == guy.CosmeticHat);
                            if (matchingCTile != null && matchingCTile.amountText != null)
                                matchingCTile.amountText.SetText(string.Format("{0}x", matchingItem.amountInStack));
                        }
                    }
                }
            }
            guy.CosmeticHat = null;
            CheckCosmeticHatDisplay(guy);

            // Nothing is worn now, so the selector highlight is hidden before the menu is rebuilt
            // from page 0.
            cosmeticSelector.gameObject.SetActive(false);
            LittleGuy_OpenCosmeticsSelectionMenu(0, guy);
            littleGuyCosmetic_PopulatedMenu.gameObject.SetActive(true);
            return;
        }

        // The guard above ensures tile and its link are non-null here, so this resolves to the
        // tile's dataRef.
        CosmeticData cosmeticToEquip = tile != null && tile.unlockDataLink != null ? tile.unlockDataLink.dataRef : null;

        Debug.Log("Equip: " + cosmeticToEquip.cosmeticName + " onto " + guy.playerSetName);

        // Only hats are handled; any other cosmetic type skips straight to the display refresh.
        if (cosmeticToEquip.cosmeticType == CosmeticType.Hat)
        {
            // Clicking the hat already worn toggles it off and returns its unit to the clicked
            // item's stack.
            if(guy.CosmeticHat == cosmeticToEquip) //Remove cosmetic if its the one already equipped
            {
                if(item != null)
                {
                    item.amountInStack += 1;

                    UpdateItemDisplayInInventory(item);
                    if(tile.amountText != null)
                        tile.amountText.SetText(string.Format("{0}x", item.amountInStack));
                }
                
                guy.CosmeticHat = null;
            }
            else //Add cosmetic
            {
                //Check if the littleguy has a cosmetic already on
                if(guy.CosmeticHat != null)
                {
                    // Same return-to-inventory sequence as the unequip path, so swapping hats
                    // never loses the old one's unit.
                    var matchingItem = inventory.Find(x=>x.itemRef.linkedCosmetic == guy.CosmeticHat);
                    if (matchingItem != null)
                    {
                        matchingItem.amountInStack += 1;
                        UpdateItemDisplayInInventory(matchingItem);
                        var matchingCTile = allCosmeticTiles.Find(x => x != null && x.unlockDataLink != null && x.unlockDataLink.dataRef == guy.CosmeticHat);
                        if (matchingCTile != null && matchingCTile.amountText != null)
                            matchingCTile.amountText.SetText(string.Format("{0}x", matchingItem.amountInStack));
                    }
                    else
                    {
                        var item2 = availableItemsForShop.Find(x => x.linkedCosmetic == guy.CosmeticHat);
                        if(item2 !=  null)
                        {
                            var newItem = new LittleGuy.ItemHeld();
                            newItem.item = item2;
                            AddItems(new List<LittleGuy.ItemHeld> { newItem }, false);
                            matchingItem = inventory.Find(x => x.itemRef.linkedCosmetic == guy.CosmeticHat);
                            if (matchingItem != null)
                            {
                                var matchingCTile = allCosmeticTiles.Find(x => x != null && x.unlockDataLink != null && x.unlockDataLink.dataRef == guy.CosmeticHat);
                                if (matchingCTile != null && matchingCTile.amountText != null)
                                    matchingCTile.amountText.SetText(string.Format("{0}x", matchingItem.amountInStack));
                            }
                        }
                    }
                    guy.CosmeticHat = null;
                }
                //Equip the cosmetic

                bool canContinue = false;
                // When the stack is empty the previous hat has already been removed above, so the
                // guy ends up wearing nothing.
                if (item.amountInStack > 0)
                    canContinue = true;



                if(canContinue)
                {
                    guy.CosmeticHat = cosmeticToEquip;
                    item.amountInStack -= 1;
                    if(tile.amountText != null)
                        tile.amountText.SetText(string.Format("{0}x", item.amountInStack));
                    UpdateItemDisplayInInventory(item);
                }
            }
        }
        CheckCosmeticHatDisplay(guy);

        // The selector is moved onto the clicked tile when a hat is worn after the change,
        // otherwise hidden.
        if (guy.CosmeticHat != null)
        {
            cosmeticSelector.localPosition = tile.rect.localPosition;
            cosmeticSelector.gameObject.SetActive(true);
        }
        else
        {
            cosmeticSelector.gameObject.SetActive(false);
        }
        LittleGuy_OpenCosmeticsSelectionMenu(0, guy);
        littleGuyCosmetic_PopulatedMenu.gameObject.SetActive(true);
    }

    /// <summary>
    /// The preview image is found by a fixed child path under the cosmetics main menu. A null guy
    /// or no hat shows the base sprite tinted grey at 0.4; a worn hat shows its main sprite
    /// untinted.
    /// </summary>
    void CheckCosmeticHatDisplay(LittleGuy guy)
    {
        var img = littleGuyCosmetic_MainMenu.GetChild(1).GetChild(0).GetChild(0).GetComponent<Image>();
        var main = guy == null ? null : guy.CosmeticHat;
        img.sprite = main == null ? cosmeticHatSprite_Base : main.mainSprite;
        img.color = main == null ? new Color(0.4f, 0.4f, 0.4f, 1f) : Color.white;
    }

    /// <summary>
    /// Loops until stopped, keeping the cosmetics menus level with a slot while its parent scrolls.
    /// The slot's Y is read once; only the parent's movement is followed. Example: a menu height of
    /// 1000 gives min -800, and a carry value of -500 gives t = 300 / 600 = 0.5.
    /// </summary>
    IEnumerator LittleGuy_CheckMoveCosmetic(RectTransform targetSlot)
    {
        float slotPosY = targetSlot.anchoredPosition.y;
        float max = -200;
        var parent = targetSlot.parent;
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            var isVertical = CosmeticMenuVerticalCheck();

            // The main menu's Y is clamped between min and -200 so it stays inside the list area.
            var min = -(littleGuyMenuMain.rect.height - 200);
            var carryValue = (slotPosY + parent.localPosition.y);
            
            // t maps the carry value onto 0..1 across that range; Mathf.Lerp clamps t, so values
            // outside the range pin to an end.
            var t = (carryValue - min) / (max - min);
            // p is half the populated menu's height above 220. With a sizeDelta.y of 420, p = 100,
            // the lerp runs from 42.87 to -42.87, and t = 0.5 gives 0.
            var p = (littleGuyCosmetic_PopulatedMenu.sizeDelta.y - 220) / 2;
            
            var anchPosLTarget = Mathf.Lerp(-57.13f + p, -57.13f - p + (p > 0 ? 114.26f : 0), t);
            littleGuyCosmetic_MainMenu.anchoredPosition = new Vector2(CosmeticMenuXPos(isVertical), Mathf.Clamp(carryValue, min, max));
            littleGuyCosmetic_PopulatedMenu.anchoredPosition = new Vector2(-265, anchPosLTarget);
            

        }
    }

    /// <summary>
    /// Same slot-following loop for the upgrade menu, using a 215 margin and no second panel.
    /// </summary>
    IEnumerator LittleGuy_CheckMoveUpgrade(RectTransform targetSlot)
    {
        float slotPosY = targetSlot.anchoredPosition.y;

        var parent = targetSlot.parent;
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            littleGuyUpgradeMenu.anchoredPosition = new Vector2(UpgradeMenuXPos(), Mathf.Clamp(slotPosY + parent.localPosition.y, -(littleGuyMenuMain.rect.height - 215), -215));
        }
    }

    /// <summary>
    /// Before measuring, the duplicate rect copies the main canvas position and pivot and takes its
    /// size multiplied by the canvas scale factor. In vertical layout the menu sits at the right
    /// edge, xMax minus its width clamped to 635..995: xMax 1200 with width 300 gives 900, while
    /// xMax 800 gives 500, which is raised to 635. In horizontal layout it sits at the left edge
    /// plus both menu widths, at least -55.
    /// </summary>
    float CosmeticMenuXPos(bool vertical)
    {
        cosmeticCanvasMainDuplicate.position = mainCanvasRect.position;
        cosmeticCanvasMainDuplicate.pivot = mainCanvasRect.pivot;
        var scale = canvas.scaleFactor;
        var width = (mainCanvasRect.rect.width) * scale;
        var height = (mainCanvasRect.rect.height) * scale;
        cosmeticCanvasMainDuplicate.sizeDelta = (new Vector2(width, height));

        //Main menu
        var mainMenu = littleGuyCosmetic_MainMenu;
        var popMenu = littleGuyCosmetic_PopulatedMenu;
        // One corners array is reused for each GetWorldCorners call; corners 0 and 2 are
        // bottom-left and top-right, so their X difference is the world width.
        var corners = new Vector3[4];
        var wholeSpace = cosmeticCanvasMainDuplicate.rect;
        var xMax = wholeSpace.xMax;

        mainMenu.GetWorldCorners(corners);

        var mainWidth = corners[2].x - corners[0].x;

        popMenu.GetWorldCorners(corners);
        var popWidth = corners[2].x - corners[0].x;

        cosmeticCanvasMainDuplicate.GetWorldCorners(corners);

        var screenXMin = corners[0].x;

        var verticalAnchorPos = Mathf.Min(995, Mathf.Max(635, xMax - mainWidth));
        var horizontalAnchorPos = Mathf.Max(-55, (screenXMin + (mainWidth+popWidth)));

        return vertical ? verticalAnchorPos : horizontalAnchorPos;
    }

    /// <summary>
    /// Vertical layout is forced by a vertical strip, or chosen when the space beside the tab
    /// holder cannot fit 265 plus the populated menu. Example: 1000 minus 400 leaves 600, which is
    /// less than 265 + 400, so the result is true.
    /// </summary>
    bool CosmeticMenuVerticalCheck()
    {
        var mainSize = resizeUIMainHolder.rect.size.x;
        var expSize = tabHolderObject.rect.size.x;

        if(currentStripType == StripType.Vertical)
            return true;

        return mainSize - expSize < 265 + littleGuyCosmetic_PopulatedMenu.rect.size.x;
    }

    /// <summary>
    /// Same placement as CosmeticMenuXPos for the single upgrade menu, with a fixed 340 width
    /// threshold for switching to vertical.
    /// </summary>
    float UpgradeMenuXPos()
    {
        var mainSize = resizeUIMainHolder.rect.size.x;
        var expSize = tabHolderObject.rect.size.x;

        var isVertical = currentStripType == StripType.Vertical || mainSize - expSize < 340;

        upgradeCanvasMainDuplicate.position = mainCanvasRect.position;
        upgradeCanvasMainDuplicate.pivot = mainCanvasRect.pivot;
        var scale = canvas.scaleFactor;
        var width = (mainCanvasRect.rect.width) * scale;
        var height = (mainCanvasRect.rect.height) * scale;
        upgradeCanvasMainDuplicate.sizeDelta = (new Vector2(width, height));

        var corners = new Vector3[4];

        littleGuyUpgradeMenu.GetWorldCorners(corners);

        var mainWidth = corners[2].x - corners[0].x;

        upgradeCanvasMainDuplicate.GetWorldCorners(corners);

        var screenXMin = corners[0].x;
        var wholeSpace = upgradeCanvasMainDuplicate.rect;
        var xMax = wholeSpace.xMax;

        var verticalAnchorPos = Mathf.Min(995, Mathf.Max(635, xMax - mainWidth));
        var horizontalAnchorPos = Mathf.Max(-55, (screenXMin + (mainWidth)));
        
        return isVertical ? verticalAnchorPos : horizontalAnchorPos;
    }

    public void AutoLevelDefaultOnOff()
    {
        // Flips the default and immediately redraws the checkbox and its label.
        autoLevelDefault = !autoLevelDefault;
        AutoLevelDefaultCheck();
    }
    void AutoLevelDefaultCheck()
    {
        // Sprite index 1 is the checked box and 0 the unchecked one; ReloadKey reapplies the
        // translated text after the key changes.
        autoLevelDefaultCheckBox.sprite = focusButtonCheckBoxes[autoLevelDefault ? 1 : 0];
        autoLevelDefaultTranslator.partTwoKey = autoLevelDefault ? "autolevel.on" : "autolevel.off";
        autoLevelDefaultTranslator.ReloadKey();
    }

    /// <summary>
    /// A click on the slot already selected toggles the menu; a click on another slot always opens
    /// it. With a null targetSlot only the shown or hidden state and the button routine are
    /// changed.
    /// </summary>
    public void LittleGuy_OpenUpgradeMenu(RectTransform targetSlot, LittleGuy guy, bool clicked = false, bool active = true)
    {
        if(clicked)
        {
            if(targetSlot == littleGuySelectedSlot)
                active = !littleGuyUpgradeMenu.gameObject.activeSelf; //Open the window if not or closes if opened
            else
                active = true; //Always open the menu if clicking on a different little guy

            littleGuySelectedSlot = targetSlot;
        }

        // The cosmetics menu is closed first so the two popups are never open together.
        if(active)
            LittleGuy_OpenCosmeticsMenu(null, null, false, false); //Close this if we are trying to open something

        
        if(targetSlot != null)
        {
            if (active)
            {
                var slotPosY = targetSlot.anchoredPosition.y;

                // Placed immediately so the menu does not sit in its old spot until the follow
                // coroutine's first 0.02 second tick.
                littleGuyUpgradeMenu.anchoredPosition = new Vector2(UpgradeMenuXPos(), Mathf.Clamp(slotPosY + targetSlot.parent.localPosition.y, -(littleGuyMenuMain.rect.height - 215), -215));

                // The previous follower is stopped so the menu follows only the newest slot.
                if (littleGuyCheckForMoveUpgradeRoutine != null)
                    StopCoroutine(littleGuyCheckForMoveUpgradeRoutine);

                littleGuyCheckForMoveUpgradeRoutine = StartCoroutine(LittleGuy_CheckMoveUpgrade(targetSlot));

                // The upgrade panel's parts are found by fixed child indexes, so reordering the
                // prefab hierarchy breaks these lookups.
                var upgradePanel = littleGuyUpgradeMenu.GetChild(1);
                var carryPart = upgradePanel.GetChild(1);
                var speedPart = upgradePanel.GetChild(2);
                var carryText = carryPart.GetChild(0).GetComponent<TMP_Text>();
                var speedText =  speedPart.GetChild(0).GetComponent<TMP_Text>();

                var carryButton = carryPart.GetChild(1).GetComponent<Button>();
                var speedButton = speedPart.GetChild(1).GetComponent<Button>();

                var levelsLeftText = upgradePanel.GetChild(0).GetComponent<TMP_Text>();

                var expPanel = upgradePanel.GetChild(3);
                var expSlider = expPanel.GetChild(0).GetComponent<Slider>();
                var expSliderSlow = expPanel.GetChild(1).GetComponent<Slider>();
                var expSliderText1 = expPanel.GetChild(2).GetComponent<TMP_Text>();
                var expSliderText2 = expPanel.GetChild(3).GetComponent<TMP_Text>();

                // Upgrade buttons appear only while the guy has earned levels left unspent.
                if (guy.LevelUpUsedLevels < guy.LevelUpCurrentLevel)
                {
                    carryButton.gameObject.SetActive(true);
                    speedButton.gameObject.SetActive(true);
                }
                else
                {
                    carryButton.gameObject.SetActive(false);
                    speedButton.gameObject.SetActive(false);
                }

                expSlider.value = (float)guy.LevelUpExp / (float)guy.LevelUpTargetExp;
                // The slow slider shows a trailing experience value next to the live one.
                expSliderSlow.value = guy.LevelUpSlowExp / guy.LevelUpTargetExp;
                expSliderText1.SetText(string.Format("LVL {0}", guy.LevelUpCurrentLevel));
                expSliderText2.SetText(string.Format("LVL {0}", guy.LevelUpCurrentLevel + 1));

                if (littleGuyButtonCheckRoutine != null)
                    StopCoroutine(littleGuyButtonCheckRoutine);

                // The coroutine keeps references to these components and refreshes them for this
                // guy until it is stopped.
                littleGuyButtonCheckRoutine = StartCoroutine(LittleGuy_UpgradeButtonCheck(guy, speedButton, carryButton, levelsLeftText, expSlider, expSliderSlow, expSliderText1, expSliderText2, speedText, carryText));

                // Listeners are cleared before adding, so clicks on the reused buttons never reach
                // a guy shown earlier and reopening does not stack handlers.
                carryButton.onClick.RemoveAllListeners();
                carryButton.onClick.AddListener(() => LittleGuy_UpgradeCarry(carryText, guy, speedButton, carryButton, levelsLeftText));
                
                speedButton.onClick.RemoveAllListeners();
                speedButton.onClick.AddListener(() => LittleGuy_UpgradeSpeed(speedText, guy, speedButton, carryButton, levelsLeftText));


                CheckAutoLevel(guy);
                CheckLevelupAmount();

                autoLevelToggleButton.onClick.RemoveAllListeners();
                autoLevelToggleButton.onClick.AddListener(()=> ToggleAutoLevel(guy));
                // Unspent levels are shown as a number, and the label is left blank at zero or
                // below.
                var curleft = guy.LevelUpCurrentLevel - guy.LevelUpUsedLevels;
                levelsLeftText.SetText(curleft > 0 ? string.Format("{0}", curleft) : "");
                // The bonus percent is level × per-level add × 100; for example, level 3 with an
                // add of 0.05 shows 15% with (3) beside it.
                carryText.SetText(string.Format("<size=35>{0}%</size><size=15>({1})</size>", guy.LevelUpCarryLevel * guy.LevelUpCarryAdd * 100, guy.LevelUpCarryLevel));
                speedText.SetText(string.Format("<size=35>{0}%</size><size=15>({1})</size>", guy.LevelUpSpeedLevel * guy.LevelUpSpeedAdd * 100, guy.LevelUpSpeedLevel));

                var statTextIcon1 = upgradePanel.GetChild(4).GetChild(0).GetComponent<Image>();
                var statTextIcon2 = carryPart.GetChild(2).GetComponent<Image>();
                var statTextIcon3 = speedPart.GetChild(2).GetComponent<Image>();

                // The stat icons take the guy's sprite colour so the menu matches the guy it
                // belongs to.
                var littleGuyColor = guy.spriteRenderer.color;
                statTextIcon1.color = littleGuyColor;
                statTextIcon2.color = littleGuyColor;
                statTextIcon3.color = littleGuyColor;
            }
            else
            {
                if (littleGuyButtonCheckRoutine != null)
                    StopCoroutine(littleGuyButtonCheckRoutine);
            }
        }

        // Closing stops the button refresh routine before the menu is hidden.
        if (!active)
        {
            if (littleGuyButtonCheckRoutine != null)
                StopCoroutine(littleGuyButtonCheckRoutine);
        }

        littleGuyUpgradeMenu.gameObject.SetActive(active);
    }

    /// <summary>
    /// Spends the smaller of the unspent levels and levelupUpgradeAddAmount on carry. For example,
    /// 3 unspent with an add amount of 5 spends 3, while 10 unspent spends 5. Used levels rise by
    /// the same amount, so the buttons hide once everything is spent.
    /// </summary>
    public void LittleGuy_UpgradeCarry(TMP_Text carryText, LittleGuy guy, Button speedButton, Button carryButton, TMP_Text levelsLeftText)
    {
        var curLevel = guy.levelup_CurrentLevel - guy.levelup_UsedLevels;

        var targetHere = curLevel < levelupUpgradeAddAmount ? curLevel : levelupUpgradeAddAmount;
        guy.LevelUpCarryLevel += targetHere;
        guy.LevelUpUsedLevels += targetHere;

        carryText.SetText(string.Format("<size=35>{0}%</size><size=15>({1})</size>", guy.LevelUpCarryLevel * guy.LevelUpCarryAdd * 100, guy.LevelUpCarryLevel));
        LittleGuy_InternalCheckUpgradeButtons(guy, speedButton, carryButton, levelsLeftText);
    }

    /// <summary>
    /// Same spending rule as carry, applied to speed, followed by WalkSpeedBaseCheck so the guy's
    /// base walk speed reflects the new level.
    /// </summary>
    public void LittleGuy_UpgradeSpeed(TMP_Text speedText, LittleGuy guy, Button speedButton, Button carryButton, TMP_Text levelsLeftText)
    {
        var curLevel = guy.levelup_CurrentLevel - guy.levelup_UsedLevels;

        var targetHere = curLevel < levelupUpgradeAddAmount ? curLevel : levelupUpgradeAddAmount;
        guy.LevelUpSpeedLevel += targetHere;
        guy.LevelUpUsedLevels += targetHere;

        speedText.SetText(string.Format("<size=35>{0}%</size><size=15>({1})</size>", guy.LevelUpSpeedLevel * guy.LevelUpSpeedAdd * 100, guy.LevelUpSpeedLevel));
        LittleGuy_InternalCheckUpgradeButtons(guy, speedButton, carryButton, levelsLeftText);

        guy.WalkSpeedBaseCheck();
    }

    /// <summary>
    /// Every 0.02 seconds, refreshes the sliders and buttons for a guy whose experience may change
    /// while the menu is open.
    /// </summary>
    IEnumerator LittleGuy_UpgradeButtonCheck(LittleGuy guy, Button speedButton, Button carryButton, TMP_Text levelsLeftText, Slider slider1, Slider slider2, TMP_Text levelUpTextLeft, TMP_Text levelUpTextRight, TMP_Text speedText, TMP_Text carryText)
    {
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            LittleGuy_UpgradeEXPSliderCheck(guy, slider1, slider2, levelUpTextLeft, levelUpTextRight);
            LittleGuy_InternalCheckUpgradeButtons(guy, speedButton, carryButton, levelsLeftText);
            // Auto levelling can raise stats without any button click, so the stat text is redrawn
            // only while it is enabled.
            if (guy.autoLevelEnabled)
            {
                var speedLevel = guy.LevelUpSpeedLevel;
                var carryLevel = guy.LevelUpCarryLevel;

                speedText.SetText(string.Format("<size=35>{0}%</size><size=15>({1})</size>", speedLevel * guy.LevelUpSpeedAdd * 100, speedLevel));
                carryText.SetText(string.Format("<size=35>{0}%</size><size=15>({1})</size>", carryLevel * guy.LevelUpCarryAdd * 100, carryLevel));
            }
        }
    }

    void LittleGuy_UpgradeEXPSliderCheck(LittleGuy guy, Slider slider1, Slider slider2, TMP_Text levelUpTextLeft, TMP_Text levelUpTextRight)
    {
        slider1.value = (float)guy.LevelUpExp / (float)guy.LevelUpTargetExp;
        slider2.value = guy.LevelUpSlowExp / guy.LevelUpTargetExp;
        levelUpTextLeft.SetText(string.Format("LVL {0}", guy.LevelUpCurrentLevel));
        // Shows the current level on the left and the next level on the right of the experience
        // bar.
        levelUpTextRight.SetText(string.Format("LVL {0}", (guy.LevelUpCurrentLevel + 1))); //Plus 1 for next level text
    }

    /// <summary>
    /// Shared by the button handlers and the refresh loop so visibility and the unspent count
    /// follow the same rule as when the menu opens.
    /// </summary>
    void LittleGuy_InternalCheckUpgradeButtons(LittleGuy guy, Button speedButton, Button carryButton, TMP_Text levelsLeftText)
    {
        if (guy.LevelUpUsedLevels < guy.LevelUpCurrentLevel)
        {
            carryButton.gameObject.SetActive(true);
            speedButton.gameObject.SetActive(true);
        }
        else
        {
            carryButton.gameObject.SetActive(false);
            speedButton.gameObject.SetActive(false);
        }
        var curleft = guy.LevelUpCurrentLevel - guy.LevelUpUsedLevels;
        levelsLeftText.SetText(curleft > 0 ? string.Format("{0}", curleft) : "");
    }
}
