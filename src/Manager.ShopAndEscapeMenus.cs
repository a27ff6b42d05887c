/*
 * Handles the shop, inventory selling, the bottom selection bar, audio muting on focus loss,
 * window strip shape and UI scale, and the Escape key for the game's manager. Buying and selecting
 * write shared selection state (buildingToPlace, plantToPlant, placingPergola,
 * highlighterSlotTarget), which the placement code then reads. Escape walks a fixed priority chain
 * and closes only the topmost open layer per press. Each menu-closing method toggles its own
 * active flag and hands a MenuMover to MoveMenuPolish, which slides the panel on or off screen.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Rendering.Universal;
using static PopupController;
using Autofill;
using MessagePack;
using static SaveManager;
using Pathfinding;
using System.IO.Compression;
using UnityEngine.Rendering;
using UnityEngine;


public partial class Manager : MonoBehaviour
{




    /// <summary>
    /// Selects a building for placement and moves the highlighter onto its bottom-bar slot;
    /// middlebar true means the call came from that bar, so slot must be non-null there because its
    /// position is read.
    /// </summary>
    public void SelectBuilding(BuildingData buildingData, Transform slot = null, bool middlebar = false)
    {
        // Tools and any earlier building selection are cleared first, so only one placement mode
        // is active afterwards.
        ResetBuildingsNTools();

        // A building and a plant are never both selected; picking a building drops any pending
        // plant.
        if (plantToPlant != null)
        {
            plantToPlant = null;
        }

        buildingToPlace = buildingData;



        // Pergola tiles get their own flag, which is recomputed on every call so it never stays
        // set from an earlier selection.
        if (buildingToPlace.isTile && buildingToPlace.buildingTile == pergolaTile) placingPergola = true;
        else placingPergola = false;


        // Without a slot, the inventory entry is found as the first item marked forBuilding whose
        // linkedBuilding is this building; when none matches, only an error is logged and
        // buildingLinkedToInventorySlot keeps its previous value.
        if (slot == null)
        {
            var item = inventory.Find(x => x.itemRef.forBuilding && x.itemRef.linkedBuilding == buildingToPlace);

            if (item != null)
            {
                buildingLinkedToInventorySlot = item;
            }
            else
            {
                Debug.LogError("Cant Find Building Linked Items' slot in inventory.");
            }
        }

        // Shop slot clicks (not the bottom bar) clear that slot's notification and record the
        // building as interacted with.
        if (middlebar == false)
        {
            if (slot != null)
            {
                ShopNotificationRemove(slot, true, null, buildingData);
            }
        }



        if (middlebar)
        {
            selectedHighlighter.SetParent(buildingDisplayParent);
            highlighterSlotTarget = slot;
            selectedHighlighter.position = highlighterSlotTarget.position;
            selectedHighlighter.gameObject.SetActive(true);
        }
        else
        {
            // From the shop, the highlighter can only be shown if the bottom bar holds a slot for
            // this building; otherwise it is left where it was.
            var item2 = middleSlotHolders.Find(x => x.data == buildingData);
            if (item2 != null)
            {
                selectedHighlighter.SetParent(buildingDisplayParent);
                highlighterSlotTarget = item2.slotRef;
                selectedHighlighter.position = highlighterSlotTarget.position;
                selectedHighlighter.gameObject.SetActive(true);
            }
        }

    }

    /// <summary>
    /// Snaps the highlighter back onto its target slot, so it follows the slot if that moves; does
    /// nothing while no target is set.
    /// </summary>
    void SelectorHightlightCheck()
    {
        if (highlighterSlotTarget != null)
        {
            selectedHighlighter.position = highlighterSlotTarget.position;
        }
    }

    /// <summary>
    /// Sells the chosen amount from one inventory stack, or the whole stack when it holds fewer,
    /// and credits gold at the item's price.
    /// </summary>
    void SellItem(Manager.InventoryItem item)
    {
        // A zero or negative amount is raised to 1 before selling, and ChangeAmountToSell is
        // called with 0.
        if (amountOfItemsToSell < 1)
        {
            amountOfItemsToSell = 1;
            ChangeAmountToSell(0);
        }

        if (item.amountInStack >= amountOfItemsToSell)
        {
            Item stats = item.itemRef;
            // The unit price is itemSetValue when setValueViaItem is set, otherwise value.
            int set = stats.setValueViaItem ? stats.itemSetValue : stats.value;

            int newValue = amountOfItemsToSell * set; //itemvalue

            GoldCurrency += newValue;
            item.amountInStack -= amountOfItemsToSell;

            Journal.UpAchievementStat(AchievementStat.itemsSold, amountOfItemsToSell);
            Journal.UpAchievementStat(AchievementStat.moneyMade, newValue);

            UpdateItemDisplayInInventory(item);
        }
        else if (item.amountInStack < amountOfItemsToSell)
        {
            Item stats = item.itemRef;
            int set = stats.setValueViaItem ? stats.itemSetValue : stats.value;

            int newValue = item.amountInStack * set; //itemvalue
            GoldCurrency += newValue;

            // Achievement stats count only what was actually sold, not the requested amount.
            Journal.UpAchievementStat(AchievementStat.itemsSold, item.amountInStack);
            Journal.UpAchievementStat(AchievementStat.moneyMade, newValue);

            item.amountInStack 
                = 0;

            UpdateItemDisplayInInventory(item);
        }
    }


    /// <summary>
    /// Buys amountOfItemsToBuy of an item, or as many as the gold allows, adds them to the
    /// inventory and auto-selects seeds for planting.
    /// </summary>
    void PurchaseItem(Item itemRef, Transform slot)
    {
        // multiBuy is decided by the requested amount and is passed on to AddItems in both buying
        // branches, even when fewer are bought.
        bool multiBuy = amountOfItemsToBuy > 1;
        int originalCost = itemRef.cost;
        int info = multiBuy ? amountOfItemsToBuy * originalCost : originalCost;


        // The full order is bought only when the total cost is affordable.
        if (GoldCurrency >= info)
        {
            GoldCurrency -= info;
           
            LittleGuy.ItemHeld item = new LittleGuy.ItemHeld { item = itemRef };

            List<LittleGuy.ItemHeld> tfrItemList = new() { item };
            AddItems(tfrItemList,  multiBuy, amountOfItemsToBuy);


            // Seed selection runs after AddItems, so the new inventory slot can already be looked
            // up; any exception is logged and does not stop the notification and highlighter steps
            // below.
            try
            {
                // check if item is a plant to automatically select it if its purchased
                if (item.item.forPlanting)
                {
                    // TryGetValue leaves tracker null on a miss, so nothing is selected when the
                    // item has no tracked slot.
                    inventorySlotFinder.TryGetValue(item.item, out var tracker);
                    InventoryItem item2 = tracker != null ? tracker.inventorySlotRef : null;

                    if (item2 != null)
                    {
                        cs_Empty = false;

                        // deactivate buildings
                        buildingToPlace = null;
                        placingPergola = false;

                        // activate plant (if it exists)

                        plantToPlant = item2;
                        // saveSeedIndex records where the selected seed sits in the inventory
                        // list.
                        saveSeedIndex = inventory.IndexOf(plantToPlant);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error with seed forced selection on purchase, message: {e.Message}");
            }
        }
        else if (GoldCurrency >= originalCost)
        {
            // Partial buy: with 25 gold, a cost of 10 and 5 requested, the total of 50 is
            // unaffordable, so floor(25 / 10) = 2 are bought for 20, leaving 5 gold.
            int amountToBuy = Mathf.FloorToInt(GoldCurrency / originalCost);
            int totalcost = amountToBuy * originalCost;

            Debug.Log("Purchased some Items From Shop _ Cost: " + totalcost.ToString());

            GoldCurrency -= totalcost;

            LittleGuy.ItemHeld item = new LittleGuy.ItemHeld { item = itemRef };

            List<LittleGuy.ItemHeld> tfrItemList = new() { item };
            AddItems(tfrItemList, multiBuy, amountToBuy);


            try
            {
                // check if item is a plant to automatically select it if its purchased
                if (item.item.forPlanting)
                {
                    inventorySlotFinder.TryGetValue(item.item, out var tracker);
                    InventoryItem item2 = tracker != null ? tracker.inventorySlotRef : null;

                    if (item2 != null)
                    {
                        cs_Empty = false;

                        // deactivate buildings
                        buildingToPlace = null;
                        placingPergola = false;

                        // activate plant (if it exists)

                        plantToPlant = item2;
                        saveSeedIndex = inventory.IndexOf(plantToPlant);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error with seed forced selection on purchase, message: {e.Message}");
            }
        }
        else
        {
            // Reached only when not even one unit is affordable.
            Popup_NotEnoughMoney();
        }


        // The notification is cleared and the item recorded as interacted with whether or not
        // anything was bought.
        ShopNotificationRemove(slot, false, itemRef);


        // The highlighter moves to the item's bottom-bar slot, under the seed display parent, only
        // if that bar shows this item.
        var item3 = middleSlotHolders.Find(x => x.item == itemRef);
        
        if(item3 != null)
        {
            selectedHighlighter.SetParent(seedDisplayParent);
            highlighterSlotTarget = item3.slotRef;
            selectedHighlighter.position = highlighterSlotTarget.position;
            selectedHighlighter.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hides a shop slot's notification badge and records the item (building false) or building
    /// (building true) as interacted with, each at most once; always returns true.
    /// </summary>
    public bool ShopNotificationRemove(Transform slot, bool building, Item itemRef = null, BuildingData buildingData = null)
    {
        slot.GetComponent<ShopSlotRefHolder>().notif.SetActive(false);

        // The remove runs only when the slot object is in the list.
        if (shopObsWithNotification.Contains(slot.gameObject))
        {
            shopObsWithNotification.Remove(slot.gameObject);
        }

        if (building == false)
        {
            if (shopItemsInteractedWith.Contains(itemRef) == false)
            {
                shopItemsInteractedWith.Add(itemRef);
            }
        }
        else if (building == true)
        {
            if (shopBuildingsInteractedWith.Contains(buildingData) == false)
            {
                shopBuildingsInteractedWith.Add(buildingData);
            }
        }


        // notificationChange flags that the notification state has changed.
        notificationChange = true;

        return true;
    }

    public void RightClickTutorialClose()
    {
        // This flips saveRightClickTut rather than setting it, so a second call sets it back.
        saveRightClickTut = !saveRightClickTut;

        rightClickTutorialOb.SetActive(false);
    }
    public void ShowListTutorialClose()
    {
        saveShowListTut = true;

        showListTutorialOb.SetActive(false);
    }

    /// <summary>
    /// Eases mixer volumes down while the application is unfocused and back up when it regains
    /// focus; delta is the largest step lerpTime may move per call.
    /// </summary>
    public void AudioFocusVolumeCheck(float delta)
    {

        // Before the game has started, this only runs while the main menu is showing.
        if (started == false)
        {
            if (mainMenu.gameObject.activeSelf == false)
            {
                return;
            }
        }

        // The audio manager is looked up through its static instance or a scene search until one
        // is found, then cached; with none found nothing below runs.
        if (!audioManagerSet)
        {
            audioManager = AudioManager.instance == null ? FindAnyObjectByType<AudioManager>() : AudioManager.instance;

            if (audioManager != null)
            {
                audioManagerSet = true;
            }
        }

        if (!audioManagerSet)
        {
            return;
        }

        // lerpTime heads to 1 when focused and 0 when not; with a delta of 0.25, a full fade takes
        // four calls.
        lerpTimeTarget = applicationFocused ? 1 : 0;
        if (lerpTime != lerpTimeTarget)
        {
            lerpTime = Mathf.MoveTowards(lerpTime, lerpTimeTarget, delta);
        }


        // Linear volume is turned into decibels by 20 * log10; the 0.0001 floor gives -80 dB at
        // lerpTime 0, and with a volume of 1 and lerpTime 0.5 the level is about -6 dB. A channel
        // is only written once its own fade is done and its mute-on-unfocus option is enabled.
        if (audioManager.ma_fadeDone && muteMasterOnUnfocus) audioMixer.SetFloat("Master", Mathf.Log10(Mathf.Lerp(0.0001f, audioManager.masterVol, (lerpTime))) * 20);
        if (audioManager.m_fadeDone && muteMusicOnUnfocus) audioMixer.SetFloat("Music", Mathf.Log10(Mathf.Lerp(0.0001f, audioManager.musicVol, (lerpTime))) * 20);
        if (audioManager.s_fadeDone && muteSFXOnUnfocus) audioMixer.SetFloat("SFX", Mathf.Log10(Mathf.Lerp(0.0001f, audioManager.sfxVol, (lerpTime))) * 20);
        if (audioManager.w_fadeDone && muteWeatherOnUnfocus) audioMixer.SetFloat("Weather", Mathf.Log10(Mathf.Lerp(0.0001f, audioManager.weatherVol, (lerpTime))) * 20);
    }


    /// <summary>
    /// Refreshes all four checkbox sprites (0 master, 1 music, 2 SFX, 3 weather);
    /// CheckIndividualMutes indexes audioMuteButtons directly, so all four entries must exist.
    /// </summary>
    public void CheckAllMutesAtStart()
    {
        CheckIndividualMutes(0);
        CheckIndividualMutes(1);
        CheckIndividualMutes(2);
        CheckIndividualMutes(3);
    }

    /// <summary>
    /// Toggles the mute-on-unfocus option picked by check (0 master, 1 music, 2 SFX, 3 weather) and
    /// updates its checkbox sprite.
    /// </summary>
    public void Settings_MuteAudioOnUnfocus(int check = 0)
    {
        if (check == 0)
        {
            muteMasterOnUnfocus = !muteMasterOnUnfocus;
        }

        if (check == 1)
        {
            muteMusicOnUnfocus = !muteMusicOnUnfocus;
        }
        else if (check == 2)
        {
            muteSFXOnUnfocus = !muteSFXOnUnfocus;
        }
        else if (check == 3)
        {
            muteWeatherOnUnfocus = !muteWeatherOnUnfocus;
        }


        CheckMute(check);
    }

    /// <summary>
    /// The sprite is updated only when the button list exists, is non-empty and has a non-null
    /// entry at check.
    /// </summary>
    void CheckMute(int check = 0, bool forceAll = false)
    {
        if (audioMuteButtons != null && audioMuteButtons.Count > 0 && audioMuteButtons[check] != null)
        {
            CheckIndividualMutes(check);
        }
    }

    /// <summary>
    /// Picks checkbox sprite index 1 when the option is on and 0 when it is off.
    /// </summary>
    void CheckIndividualMutes(int check)
    {
        if (check == 0)
        {
            audioMuteButtons[check].sprite = focusButtonCheckBoxes[muteMasterOnUnfocus ? 1 : 0];
        }
        else if (check == 1)
        {
            audioMuteButtons[check].sprite = focusButtonCheckBoxes[muteMusicOnUnfocus ? 1 : 0];
        }
        else if (check == 2)
        {
            audioMuteButtons[check].sprite = focusButtonCheckBoxes[muteSFXOnUnfocus ? 1 : 0];
        }
        else if (check == 3)
        {
            audioMuteButtons[check].sprite = focusButtonCheckBoxes[muteWeatherOnUnfocus ? 1 : 0];
        }
    }

    /// <summary>
    /// Advances the window strip type to the next enum value and wraps past the highest value, then
    /// applies it.
    /// </summary>
    public void Settings_SetStripType()
    {
        currentStripType++;

        // The highest defined StripType is found by value over all enum members.
        StripType findMax = System.Enum.GetValues(typeof(StripType)).Cast<StripType>().Max();

        var inBetween = false;

        // inBetween is false here, so stepping past the last type wraps to Horizontal.
        if (currentStripType > findMax)
        {
            currentStripType = inBetween ? StripType.Square : StripType.Horizontal;
        }

        CallStrip();
    }

    /// <summary>
    /// Applies the current strip type to the window, then rescales and re-sorts the UI.
    /// </summary>
    public void CallStrip()
    {
        // Text shaders are re-adjusted only after the initial save load has finished.
        if (SaveManager.doneWithInitialLoad)
        {
            var fontManager = FontManager.Instance;
            if (fontManager == null)
            {
                fontManager = FindAnyObjectByType<FontManager>();
            }

            if (fontManager != null)
            {
                fontManager.ForceShaderAdjustForText();
            }
        }

        // The window is found through its static instance or a scene search, and is used without a
        // null check.
        var windowEditor = TransparentWindow.instance == null ? FindFirstObjectByType<TransparentWindow>() : TransparentWindow.instance;
        windowEditor.HandleWindowChange(currentStripType);
        UIAdjust();
    }

    public void UIAdjust() //and others when adjusting shape
    {
        AdjustUISizing();
        CheckSorting_OnUIScaleChange();
    }


    /// <summary>
    /// Scales the popup UI to suit the current strip type, then refreshes dependent UI.
    /// </summary>
    public void AdjustUISizing()
    {

        // newerHorVer is false here, so the progress menu parent is always rescaled and the final
        // branch takes the 300 path.
        bool newerHorVer = false;

        var uiPopupScale = (PopupController.instance == null ? FindFirstObjectByType<PopupController>() : PopupController.instance);

        if (currentStripType == StripType.Horizontal)
        {
            var pr = uiPopupScale.popupUIParent;
            float width = pr.sizeDelta.x;
            // Horizontal and vertical strips scale the popup parent so its width shows as 360
            // units; a width of 720 gives a scale of 0.5.
            float uiScale = 360 / width;
            pr.localScale = Vector3.one * uiScale;
            // Horizontal strips also enlarge the early popup to 1.7 and the progress menu parent
            // to 1.3.
            earlyPopupRect.localScale = Vector3.one * 1.7f;


            if (!newerHorVer)
            {
                progressDataMenu.parent.localScale = Vector3.one * 1.3f;
            }
        }
        else if (currentStripType == StripType.Vertical)
        {
            // Vertical strips reset both of those back to a scale of 1.
            Vector3 defScale = Vector3.one * 1;
            
            var pr = uiPopupScale.popupUIParent;
            float width = pr.sizeDelta.x;
            float uiScale = 360 / width;
            pr.localScale = Vector3.one * uiScale;
            earlyPopupRect.localScale = defScale;

            if (!newerHorVer)
            {
                progressDataMenu.parent.localScale = defScale;
            }
        }
        else
        {
            Vector3 defScale = Vector3.one * 1;

            if (newerHorVer)
            {
                var pr = uiPopupScale.popupUIParent;
                float width = pr.sizeDelta.x;
                float uiScale = 360 / width;
                pr.localScale = Vector3.one * uiScale;
            }
            else
            {
                var pr = uiPopupScale.popupUIParent;
                float width = pr.sizeDelta.x;
                // Other strip types fit the width to 300 units; a width of 600 gives 0.5.
                float uiScale = 300 / width;
                pr.localScale = Vector3.one * uiScale;
            }


            earlyPopupRect.localScale = defScale;

            if (!newerHorVer)
            {
                progressDataMenu.parent.localScale = defScale;
            }
        }


        CheckUIStuffUponChange();
    }


    /// <summary>
    /// Hides the destruction selection panel and forgets the selected building and tile.
    /// </summary>
    void UnSelectDestructionObj()
    {
        destructionSelectUI.SetActive(false);
        selectedBuilding = null;
        selectedTile = null;
    }

    /// <summary>
    /// After clearing the selection, sorting visibility is re-applied if destruction mode had
    /// enabled sorting while sorting is on.
    /// </summary>
    void ResetDestructionMode()
    {
        UnSelectDestructionObj();

        if (destructionEnabledSorting)
        {
            destructionEnabledSorting = false;

            if (sorting)
            {
                SortingVisible();
            }
        }
    }

    /// <summary>
    /// Records which production building's menu is open; closing clears the stored building
    /// whatever is passed in.
    /// </summary>
    public void ProductionBuildingMenuOpen(MonoBehaviour building, bool open)
    {
        if(open == false)
        {
            productionBuildingMenuOpen = open;
            productionBuildingOpen = null;
            return;
        }

        productionBuildingOpen = building;
        productionBuildingMenuOpen = open;
    }

    /// <summary>
    /// Force-closes the open production building's UI by checking its concrete type; a type not
    /// listed here is not closed, but the stored reference is always cleared.
    /// </summary>
    void CheckCloseAnyProductionBuildingMenu()
    {
        if (productionBuildingOpen is JuiceBarrel juiceBarrel)
        {
            juiceBarrel.ForceCloseUI();
        }
        else if (productionBuildingOpen is CookingPot cookingPot)
        {
            cookingPot.ForceCloseUI();
        }
        else if(productionBuildingOpen is Oven oven)
        {
            oven.ForceCloseUI();
        }
        else if( productionBuildingOpen is Windmill windmill)
        {
            windmill.ForceCloseUI();
        }
        else if (productionBuildingOpen is Beehive beehive)
        {
            beehive.ForceCloseUI();
        }
        else if (productionBuildingOpen is CompostHeap compost)
        {
            compost.ForceCloseUI();
        }
        else if (productionBuildingOpen is AutoSeeder seeder)
        {
            seeder.ForceCloseUI();
        }
        else if (productionBuildingOpen is PersonCreator npcMaker)
        {
            npcMaker.ForceCloseUI();
        }
        else if (productionBuildingOpen is UsefulBarrel usefulBarrel)
        {
            usefulBarrel.ForceCloseUI();
        }
        else if (productionBuildingOpen is FermentationRock rock)
        {
            rock.ForceCloseUI();
        }

        productionBuildingOpen = null;
    }

    /// <summary>
    /// Closes the topmost open layer on each Escape press; every handled case returns, so the order
    /// of checks sets the priority.
    /// </summary>
    void EscapePressed()
    {
        // Before the game starts, an ongoing fade is stopped first, then one main-menu submenu is
        // closed; nothing else runs there.
        if (started == false)
        {
            if (isFading)
            {
                StartFadeCanvas(false);
                return;
            }

            // Both the flag and the panel's own active state are checked, so a panel that is
            // visible while its flag says closed still closes.
            if (controlsMenuActive || controlsMenuMain.gameObject.activeSelf)
            {
                Settings_CloseControls();
                return;
            }
            else if (settingsMenuActive || settingsMenuMain.gameObject.activeSelf)
            {
                Settings_CloseSettings();
                return;
            }
            else if (exitMenuActive || exitMenuMain.gameObject.activeSelf)
            {
                Settings_CloseExit();
                return;
            }
            else if (saveResetConfirmMenuActive || saveResetConfirmMenuMain.gameObject.activeSelf)
            {
                Settings_CloseSaveResetConfirmation();
                return;
            }
            else if (otherMenuActive || otherMenuMain.gameObject.activeSelf)
            {
                Settings_CloseOther();
                return;
            }
            else if (deleteSavesMenuActive || deleteSavesMenuMain.gameObject.activeSelf)
            {
                Settings_CloseDeleteSaves();
                return;
            }
            else if (saveSlotsMenuActive || saveSlotsMenuMain.gameObject.activeSelf)
            {
                Settings_CloseSaveSlots();
                return;
            }
            else if (creditsMenuActive || creditsMenuMain.gameObject.activeSelf)
            {
                Settings_CloseCredits();
                return;
            }


            return; //because the menu is open already
        }


        // In game, a running tutorial (its transparent background showing) is cancelled ahead of
        // every other layer.
        if (TutorialHandler.instance != null && TutorialHandler.instance.scr_TransparentBackground.activeSelf)
        {
            TutorialHandler.instance.CancelTutorial();
            return;
        }

        // Destruction is backed out in two presses: the first clears the selected object, the next
        // leaves destruction mode.
        if (destructionSelectUI.activeSelf)
        {
            ResetDestructionMode();
            return;
        }
        else if (destructionMode)
        {
            destructionMode = false;
            CheckDestructionMode();
            SelectTool(destructionToolImage, false);
            return;
        }

        // A building being moved is cancelled before build mode itself is left.
        if (buildMove_IsMoving)
        {
            ResetBuildingMove();
            SelectTool(buildingModeToolImage, false);
            return;
        }
        else if (buildMode)
        {
            buildMode = false;
            CheckBuildMode();
            return;
        }

        // A pending area-plant confirmation is denied before tools are put away.
        if (areaPlant == true && ap_waitingForConfirm == true)
        {
            AP_DenyPlant();
            return;
        }

        // Sickle, axe and sub-area drag are all turned off together.
        if (sickleTool == true || axeTool == true || subAreaDragMode == true)
        {
            DisableSubAreaDrag();
            DisableAxeNSickle();
            return;
        }


        if (menuOpen == true)
        {
            CloseOtherMenus();
            CheckMenu();
            return;
        }
        else if (journalMenuActive == true)
        {
            Settings_CloseJournal();
            return;
        }
        else if (recipeMenuActive == true)
        {
            Settings_CloseRecipes();
            return;
        }
        else if (autoSeederEditActive == true)
        {
            DisableAutoSeederEdit();
            return;
        }
        else if (fishingMiniGameOpen)
        {
            // The minigame is found through its static instance or a scene search; when none is
            // found, the press is still used up.
            var single = FishingMinigame.instance;
            var findSingle = single != null ? single : FindAnyObjectByType<FishingMinigame>();
            if (findSingle != null)
            {
                findSingle.StopFishingMinigame();
            }

            return;
        }
        else if (recipeGridActive == true)
        {
            recipeGrid.DisableRecipeGrid();
            return;
        }
        else if (productionBuildingMenuOpen)
        {
            CheckCloseAnyProductionBuildingMenu();
            return;
        }
        else if (seedDisplayParent.gameObject.activeSelf == true)
        {
            EnableSeedNBuildSelector();
            return;
        }

        // With nothing else open and no fade running, the pause menu is neither active nor shown,
        // so Settings_ClosePause is called.
        if (pauseMenuActive == false && pauseMenuMain.gameObject.activeSelf == false && isFading == false)
        {
            Settings_ClosePause();
            return;
        }
        else
        {
            if (isFading)
            {
                StartFadeCanvas(false);
                return;
            }

            if (controlsMenuActive || controlsMenuMain.gameObject.activeSelf)
            {
                Settings_CloseControls();
                return;
            }
            else if (settingsMenuActive || settingsMenuMain.gameObject.activeSelf)
            {
                Settings_CloseSettings();
                return;
            }
            else if (exitMenuActive || exitMenuMain.gameObject.activeSelf)
            {
                Settings_CloseExit();
                return;
            }
            else if (saveResetConfirmMenuActive || saveResetConfirmMenuMain.gameObject.activeSelf)
            {
                Settings_CloseSaveResetConfirmation();
                return;
            }
            else if (otherMenuActive || otherMenuMain.gameObject.activeSelf)
            {
                Settings_CloseOther();
                return;
            }

            // Otherwise Settings_ClosePause runs only when no creature popup is active.
            if (creaturePopupActive == false)
            {
                Settings_ClosePause();
            }
        }
    }

    /// <summary>
    /// Toggles the credits panel and slides it on or off screen while fading the main menu canvas.
    /// </summary>
    public void Settings_CloseCredits()
    {
        // The toggle trusts the panel's real state: when the flag agrees with activeSelf it is
        // flipped, and when they disagree it becomes the opposite of activeSelf; a true flag with
        // a hidden panel stays true, so the panel opens.
        creditsMenuActive = creditsMenuMain.gameObject.activeSelf != creditsMenuActive ? !creditsMenuMain.gameObject.activeSelf : !creditsMenuActive;

        var editTime = Time.deltaTime;

        // Builds a MenuMover for the panel and starts it with this frame's delta time; normalPos,
        // offScreenPos, posSecond and heightSecond are not read in the body.
        void DoMove(RectTransform transform, float moveTime, List<CanvasGroup> groups, Vector3 normalPos, Vector3 offScreenPos, bool open, RectTransform posSecond = null, RectTransform heightSecond = null)
        {
            var corners = new Vector3[4];
            transform.GetLocalCorners(corners);

            Vector2 sizeDelta;

            // A zero sizeDelta (as with fully stretched anchors) is replaced by the measured rect:
            // local corners run bottom-left, top-left, top-right, bottom-right, so corners 1 to 2
            // give the width and 0 to 1 the height.
            if (transform.sizeDelta.x == 0 && transform.sizeDelta.y == 0)
            {
                sizeDelta = new Vector2(Vector3.Distance(corners[0 + 1], corners[1 + 1]), Vector3.Distance(corners[0], corners[0 + 1]));
            }
            else
            {
                sizeDelta = transform.sizeDelta;
            }

            MenuMover moveData = new()
            {
                moveOntoScreen = open,
                transform = transform,
                stretchy = true,
                groupsToFade = groups,
                sizeDelta = sizeDelta
            };


            // Any move already tracked for this transform is dropped from currentlyMoving before
            // the new move starts; both paths end in MoveMenuPolish.
            if (currentlyMoving.TryGetValue(transform, out var menuMove))
            {
                if (currentlyMoving.Count > 0 && menuMove != null)
                {
                    currentlyMoving.Remove(transform);
                    MoveMenuPolish(moveData, moveTime);
                    return;
                }
            }

            MoveMenuPolish(moveData, moveTime);
        }

        DoMove(creditsMenuMain, editTime, new List<CanvasGroup> { canvas_MainMenu }, creditsMenuMainInitialPos, creditsMenuMainOffScreenPos, creditsMenuActive);
    }
    /// <summary>
    /// Toggles the controls panel, fading the pause menu canvas, using the same flag rule and move
    /// helper as the credits panel.
    /// </summary>
    public void Settings_CloseControls()
    {
        controlsMenuActive = controlsMenuMain.gameObject.activeSelf != controlsMenuActive ? !controlsMenuMain.gameObject.activeSelf : !controlsMenuActive;

        var editTime = Time.deltaTime;

        void DoMove(RectTransform transform, float moveTime, List<CanvasGroup> groups, Vector3 normalPos, Vector3 offScreenPos, bool open, RectTransform posSecond = null, RectTransform heightSecond = null)
        {
            var corners = new Vector3[4];
            transform.GetLocalCorners(corners);

            Vector2 sizeDelta;

            if(transform.sizeDelta.x == 0 && transform.sizeDelta.y == 0)
            {
                sizeDelta = new Vector2(Vector3.Distance(corners[0 + 1], corners[1 + 1]), Vector3.Distance(corners[0], corners[0 + 1]));
            }
            else
            {
                sizeDelta = transform.sizeDelta;
            }

            MenuMover moveData = new()
            {
                moveOntoScreen = open,
                transform = transform,
                stretchy = true,
                groupsToFade = groups,
                sizeDelta = sizeDelta
            };


            if (currentlyMoving.TryGetValue(transform, out var menuMove))
            {
                if (currentlyMoving.Count > 0 && menuMove != null)
                {
                    currentlyMoving.Remove(transform);
                    MoveMenuPolish(moveData, moveTime);
                    return;
                }
            }

            MoveMenuPolish(moveData, moveTime);
        }

        DoMove(controlsMenuMain, editTime, new List<CanvasGroup> { canvas_PauseMenu }, controlsMenuMainInitialPos, controlsMenuMainOffScreenPos, controlsMenuActive);
    }

    /// <summary>
    /// Toggles the settings panel; the canvas faded is the main menu's when it is showing,
    /// otherwise the pause menu's.
    /// </summary>
    public void Settings_CloseSettings()
    {
        settingsMenuActive = settingsMenuMain.gameObject.activeSelf != settingsMenuActive ? !settingsMenuMain.gameObject.activeSelf : !settingsMenuActive;

        var editTime = Time.deltaTime;

        // Displays are refreshed only when opening, so the panel shows current values.
        if (settingsMenuActive)
        {
            RefreshDisplays();
        }

        void DoMove(RectTransform transform, float moveTime, List<CanvasGroup> groups, Vector3 normalPos, Vector3 offScreenPos, bool open, RectTransform posSecond = null, RectTransform heightSecond = null)
        {
            var corners = new Vector3[4];
            transform.GetLocalCorners(corners);

            Vector2 sizeDelta;

            if (transform.sizeDelta.x == 0 && transform.sizeDelta.y == 0)
            {
                sizeDelta = new Vector2(Vector3.Distance(corners[0 + 1], corners[1 + 1]), Vector3.Distance(corners[0], corners[0 + 1]));
            }
            else
            {
                sizeDelta = transform.sizeDelta;
            }

            MenuMover moveData = new()
            {
                moveOntoScreen = open,
                transform = transform,
                stretchy = true,
                groupsToFade = groups,
                sizeDelta = sizeDelta
            };


            if (currentlyMoving.TryGetValue(transform, out var menuMove))
            {
                if (currentlyMoving.Count > 0 && menuMove != null)
                {
                    currentlyMoving.Remove(transform);
                    MoveMenuPolish(moveData, moveTime);
                    return;
                }
            }

            MoveMenuPolish(moveData, moveTime);
        }


        DoMove(settingsMenuMain, editTime, new List<CanvasGroup>{ mainMenu.gameObject.activeSelf ? canvas_MainMenu : canvas_PauseMenu }, settingsMenuMainInitialPos, settingsMenuMainOffScreenPos, settingsMenuActive);

        // Menu settings are saved each time the panel closes, after its slide-out has started.
        if(settingsMenuActive == false)
        {
            DoSave(SaveType.Menu);
        }
    }
    /// <summary>
    /// Toggles the other-options panel over the pause menu canvas, in the same way as the controls
    /// panel.
    /// </summary>
    public void Settings_CloseOther()
    {
        otherMenuActive = otherMenuMain.gameObject.activeSelf != otherMenuActive ? !otherMenuMain.gameObject.activeSelf : !otherMenuActive;

        var editTime = Time.deltaTime;

        void DoMove(RectTransform transform, float moveTime, List<CanvasGroup> groups, Vector3 normalPos, Vector3 offScreenPos, bool open, RectTransform posSecond = null, RectTransform heightSecond = null)
        {
            var corners = new Vector3[4];
            transform.GetLocalCorners(corners);

            Vector2 sizeDelta;

            if (transform.sizeDelta.x == 0 && transform.sizeDelta.y == 0)
            {
                sizeDelta = new Vector2(Vector3.Distance(corners[0 + 1], corners[1 + 1]), Vector3.Distance(corners[0], corners[0 + 1]));
            }
            else
            {
                sizeDelta = transform.sizeDelta;
            }

            MenuMover moveData = new()
            {
                moveOntoScreen = open,
                transform = transform,
                stretchy = true,
                groupsToFade = groups,
                sizeDelta = sizeDelta
            };


            if (currentlyMoving.TryGetValue(transform, out var menuMove))
            {
                if (currentlyMoving.Count > 0 && menuMove != null)
                {
                    currentlyMoving.Remove(transform);
                    MoveMenuPolish(moveData, moveTime);
                    return;
                }
            }

            MoveMenuPolish(moveData, moveTime);
        }

        DoMove(otherMenuMain, editTime, new List<CanvasGroup> { canvas_PauseMenu }, otherMenuMainInitialPos, otherMenuMainOffScreenPos, otherMenuActive);
    }

    /// <summary>
    /// Toggles the save-reset confirmation panel; unlike the other panels it fades the other-menu
    /// canvas.
    /// </summary>
    public void Settings_CloseSaveResetConfirmation()
    {
        saveResetConfirmMenuActive = saveResetConfirmMenuMain.gameObject.activeSelf != saveResetConfirmMenuActive ? !saveResetConfirmMenuMain.gameObject.activeSelf : !saveResetConfirmMenuActive;

        var editTime = Time.deltaTime;

        void DoMove(RectTransform transform, float moveTime, List<CanvasGroup> groups, Vector3 normalPos, Vector3 offScreenPos, bool open, RectTransform posSecond = null, RectTransform heightSecond = null)
        {
            var corners = new Vector3[4];
            transform.GetLocalCorners(corners);

            Vector2 sizeDelta;

            if (transform.sizeDelta.x == 0 && transform.sizeDelta.y == 0)
            {
                sizeDelta = new Vector2(Vector3.Distance(corners[0 + 1], corners[1 + 1]), Vector3.Distance(corners[0], corners[0 + 1]));
            }
            else
            {
                sizeDelta = transform.sizeDelta;
            }

            MenuMover moveData = new()
            {
                moveOntoScreen = open,
                transform = transform,
                stretchy = true,
                groupsToFade = groups,
                sizeDelta = sizeDelta
            };


            if (currentlyMoving.TryGetValue(transform, out var menuMove))
            {
                if (currentlyMoving.Count > 0 && menuMove != null)
                {
                    currentlyMoving.Remove(transform);
                    MoveMenuPolish(moveData, moveTime);
                    return;
                }
            }

            MoveMenuPolish(moveData, moveTime);
        }

        DoMove(saveResetConfirmMenuMain, editTime, new List<CanvasGroup> { canvas_OtherMenu }, saveResetConfirmMenuMainInitialPos, saveResetConfirmMenuMainOffScreenPos, saveResetConfirmMenuActive);
    }
}
