using System;
using System.Collections.Generic;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using TMPro;
using MessagePack;
using MessagePack.Resolvers;
using Settings.InnerSettingControllers.Data;
using Settings.InnerSettingControllers;
using Settings.KeyMethods;
using Settings.VisualSetters;
using Settings.Sub_Settings.Graphics;
using Pathfinding;
using System.Linq;
using Settings;
using AYellowpaper.SerializedCollections;
using Steamworks;
using CTS;
using MaskTransitions;

public partial class Manager : MonoBehaviour
{
    private void Update()
    {
        float delta = Time.deltaTime;
        float t = Time.time;

        #region check if tabbed and closed etc
        try
        {            
            Update_MenuMoveHandler(delta);
        }
        catch (Exception e)
        {
            Debug.LogError("Update_MenuMoveHandler() : Error, " + e.Message);
        }
        #endregion

        #region Set Mouse Positions on different resolutions
        #region part 1 (beginning-ish)
        try
            {
                Update_MouseSetterPart1();
            }
            catch (Exception e)
            {
                Debug.LogError("Update_MouseSetterPart1() : Error, " + e.Message);
            }
        #endregion part 1
        #endregion Set Mouse Positions on different resolutions
        #region WindowResizeAndMove
            try
        {
            if (!forcedResize) //prevent move when forced resizing
            {
                if (mouseOverWindowBorder_Move || forcedMove)//move window
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        forcedMove = true; //force move for fast or out of area mouse movement
                        Vector3 monitorPos = ScreenToMonitorPosition(mouse_SCRPos);
                        Vector2Int clamped = new Vector2Int(Mathf.FloorToInt(monitorPos.x), Mathf.FloorToInt(monitorPos.y));
                        windowBorder_Start = clamped;                                               
                    }
                    else if (Input.GetMouseButton(0))
                    {
                        if (transparentWindow == null)
                        {
                            transparentWindow = TransparentWindow.instance != null ? TransparentWindow.instance : FindAnyObjectByType<TransparentWindow>();
                        }

                        Vector3 monitorPos = ScreenToMonitorPosition(mouse_SCRPos);
                        Vector2Int clamped = new Vector2Int(Mathf.FloorToInt(monitorPos.x), Mathf.FloorToInt(monitorPos.y));
                        windowBorder_Start = clamped;


                        Vector2Int value = windowBorder_Start;
                        transparentWindow.MoveWindowedWindow(value); ;
                    }

                }

            }
            if (!forcedMove)
            {
                if (mouseOverWindowBorder_Resize || forcedResize)//resize window
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        forcedResize = true; //force resize for fast or out of area mouse movement
                        Vector3 monitorPos = ScreenToMonitorPosition(mouse_SCRPos);
                        Vector2Int clamped = new Vector2Int(Mathf.FloorToInt(monitorPos.x), Mathf.FloorToInt(monitorPos.y));
                        windowBorder_Start = clamped;
                    }
                    else if (Input.GetMouseButton(0))
                    {
                        if (transparentWindow == null)
                        {
                            transparentWindow = TransparentWindow.instance != null ? TransparentWindow.instance : FindAnyObjectByType<TransparentWindow>();
                        }        

                        Vector3 monitorPos = ScreenToMonitorPosition(mouse_SCRPos);
                        Vector2Int clamped = new Vector2Int(Mathf.FloorToInt(monitorPos.x), Mathf.FloorToInt(monitorPos.y));

                        windowBorder_Delta = windowBorder_Start;
                        windowBorder_Start = clamped;

                        Vector2Int value = windowBorder_Start - windowBorder_Delta;
                        transparentWindow.ResizeWindowedWindow(value, resizeSideGrabbed); 
                    }
                }
            }



            if (Input.GetMouseButtonUp(0))
            {
                if (transparentWindow == null)
                {
                    transparentWindow = TransparentWindow.instance != null ? TransparentWindow.instance : FindAnyObjectByType<TransparentWindow>();
                }

                if (forcedMove)//move window
                {
                    transparentWindow.FinishMoving(windowBorder_Start);
                }


                forcedMove = false;
                forcedResize = false;
                resizeSideGrabbed = SideGrabbed.None;
            }

        }
        catch (Exception e)
        {
            Debug.LogError("Update_WindowMoveHandler() : Error, " + e.Message);
        }
        #endregion WindowResizeAndMove  
        #region UI Stuff
        #region Show "DescriptionPopup"
        try
        {
            Update_DisplayDescriptionPopup(delta);
        }
        catch (Exception e)
        {
            Debug.LogError("Update_DisplayDescriptionPopup() : Error, " + e.Message);
        }
        #endregion Show "DescriptionPopup"
        #region part 2
        #region Calculate Sound volume
        try
        {
            AudioFocusVolumeCheck(delta);
        }
        catch (Exception e)
        {
            Debug.LogError("AudioFocusVolumeCheck() : Error, " + e.Message);
        }
        #endregion Calculate Sound volume
        #region scale ui
        try
        {
            if (Screen.fullScreenMode == FullScreenMode.Windowed)
            {
                float num = 1 + Settings_UiScale.value;
                bool slightChange = false;
                Vector3 scaleMultiplier = slightChange ? new Vector3(1f, 0.985f, 0f) : Vector3.one;
                Vector3 finalScaleMult = scaleMultiplier * num;
                scalableRect.localScale = finalScaleMult;
                float widthMultiplier = windowed ? -22.4f : 0;
                float heightMultiplier = windowed ? -48.4f : 0;
                scalableRect.localPosition = new Vector2(0, windowed ? -11.2f : slightChange ? 16 : 0);

                Vector2 currentSizeDelta = scalableRect.sizeDelta;
                Vector2 base_size = mainCanvasRect.sizeDelta;
                Vector2 finalSizeDelta = new Vector2(base_size.x + widthMultiplier, base_size.y + heightMultiplier) / num;
                if (currentSizeDelta != finalSizeDelta)
                {
                    scalableRect.sizeDelta = finalSizeDelta;
                    AdjustUISizing();
                }
            }
            else
            {
                float num = 0.6f + Settings_UiScale.value;
                bool slightChange = false;
                Vector3 scaleMultiplier = slightChange ? new Vector3(1f, 0.99f, 0f) : Vector3.one;
                Vector3 finalScaleMult = scaleMultiplier * num;
                scalableRect.localScale = finalScaleMult;
                float widthMultiplier = windowed ? -22.4f : 0;
                float heightMultiplier = windowed ? -48.4f : 0;
                scalableRect.localPosition = new Vector2(0, windowed ? -11.2f : slightChange ? 14 : 0);

                Vector2 currentSizeDelta = scalableRect.sizeDelta;
                Vector2 base_size = mainCanvasRect.sizeDelta;
                Vector2 finalSizeDelta = new Vector2(base_size.x + widthMultiplier, base_size.y + heightMultiplier) / num;
                if (currentSizeDelta != finalSizeDelta)
                {
                    scalableRect.sizeDelta = finalSizeDelta;
                    AdjustUISizing();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Update().scale ui : Error, " + e.Message);
        }
        #endregion scale ui
        #endregion part 2
        #endregion UI Stuff
        #region Close And Fullscreen stuff
        try
            {
                Update_ResolutionHandler();
            }
            catch (Exception e)
            {
                Debug.LogError("Update_ResolutionHandler() : Error, " + e.Message);
            }

            try
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    EscapePressed();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("EscapePressed(); : Error, " + e.Message);
            }
        #endregion
        #region Check if game started
        if (!started) { return; }
        #endregion
        #region Audio Manager        
        if (!audioManagerSet)
        {
            audioManager = AudioManager.instance == null ? FindAnyObjectByType<AudioManager>() : AudioManager.instance;
            if (audioManager != null)
            {
                audioManagerSet = true;
            }
        }
        #endregion
        #region fishing disable timer
        if (fishingDisabledAtStart)
        {
            fishingDisableTimer += delta;
            if (fishingDisableTimer >= 300.0f)
            {
                fishingDisabledAtStart = false;
            }
        }
        #endregion
        #region Check for unlock fault                                           
        try
        {
            achievementCheckTimer += delta;
            if (achievementCheckTimer >= 1.0f)
            {
                achievementCheckTimer = 0.0f;
                #if !UNITY_EDITOR
                    Journal journalRef = Journal.instance; //this game uses a journal script to house unlock progression stuff of various kinds
                        if (journalRef != null)
                        {
                            List<Journal.AchieveHold> queuedHold = journalRef.achievementsQueueToUnlock;
                            if (queuedHold.Count > 0)
                            {
                                UnlockAchievement(queuedHold[0]);
                            }
                        }
                #endif
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Achievement Unlock Timer; : Error, " + e.Message);
        }
        #endregion
        #region Button Move From Background To Full Size
        try
            {
                if (openLittleGuyMenu)
                {
                    int count = littleGuyTabButtonsList.Count;
                    if (count > 0)
                    {
                        float num = tabHolderObject.rect.height - 28.0f;
                        for (int i = 0; i < count; i++)
                        {
                            RectTransform rect = littleGuyTabButtonsList[i];

                            Vector2 vecPos = rect.anchoredPosition;
                            float yValue = vecPos.y + rect.parent.parent.GetComponent<RectTransform>().anchoredPosition.y + littleGuyMenuScrollable.localPosition.y;

                            if (yValue < -275.0f && yValue > -num)
                            {
                                rect.anchoredPosition = new Vector2(Mathf.MoveTowards(vecPos.x, 34.99719f, 7.692308f), vecPos.y);
                            }
                            else
                            {
                                rect.anchoredPosition = new Vector2(Mathf.MoveTowards(vecPos.x, 96.0f, 25.0f), vecPos.y);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Open Little Guy Menu; : Error, " + e.Message);
            }
        #endregion
        #region Shop Up and Down Hover (Shop and LilGuy Menu)
        try
        {
            if (destroyHovering)
            {
                #region Manage Polish
                hov_sinWaveAdd = (float)Math.Sin(t) * 0.33f;
                hov_highlightPointer.position = hov_basePos + new Vector2(0, hov_sinWaveAdd);
                hov_highlightTextBox.position = hov_highlightPointer.position;
                #endregion Manage Polish
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Update().destroyHovering : Error, " + e.Message);
        }
        #endregion
        #region FarmNameChangerUI
        try
        {
            Update_FarmNameChangerUI(delta);
        }
        catch (Exception e)
        {
            Debug.LogError("Update().farmnamechangerui : Error, " + e.Message);
        }
        #endregion
        #region Middle Fade On Little Guy Menu Open
        try
            {
                if (!middleMousePosCheck || sideBarSliding)
                {
                    Camera mainCam = mainCamera;
                    Vector3 sideClosedPos = mainCam.WorldToScreenPoint(buttonListObject.transform.position) + new Vector3(-92, 0, 0);
                    Vector3 mousePos = mainCam.WorldToScreenPoint(middleMenuFade.transform.position);
                    if (mousePos.x >= sideClosedPos.x)
                    {
                        mm_isOverSideBar = true;
                    }
                    else
                    {
                        mm_isOverSideBar = false;
                    }
                    middleMousePosCheck = true;
                }
                if (menuOpen && mm_isOverSideBar)
                {
                    if (middleMenuFade.alpha != 0)
                    {
                        middleMenuFade.alpha = Mathf.MoveTowards(middleMenuFade.alpha, 0, delta * 7);
                        if (middleMenuFade.alpha <= 0) { mm_FullGroupToMove.parent.gameObject.SetActive(false); }
                    }
                }
                else
                {
                    if (middleMenuFade.alpha != 1)
                    {
                        middleMenuFade.alpha = Mathf.MoveTowards(middleMenuFade.alpha, 1, delta * 4);
                        if (middleMenuFade.alpha != 0) { mm_FullGroupToMove.parent.gameObject.SetActive(true); }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Update().middle fade on little guy menu open : Error, " + e.Message);
            }
        #endregion
        #region Scan Graph At Game Start
        try
        {
            if (initialGraphScanStarted && !graphScannedAtStart)
            {
                if (!aStarController.isScanning) { graphScannedAtStart = true; }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Update().initialGraphScanStarted : Error, " + e.Message);
        }
        #endregion
        #region RIGHT CLICK to cancel Build / Destruction / Sickle / Axe mode
        try
        {
            if (Input.GetMouseButtonDown(1))
            {
                #region Modes
                //buildmove
                if (buildMode && !buildMove_IsMoving)
                {
                    buildMode = false;
                    CheckBuildMode();
                    SelectTool(buildingModeToolImage, false);
                }
                else if (destructionMode)
                {
                    destructionMode = false;
                    CheckDestructionMode();
                    SelectTool(destructionToolImage, false);
                }
                //AxeSickle
                else if (sickleTool || axeTool)
                {
                    DisableAxeNSickle();
                }
                #endregion
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Update().cancelBuild/Destruct/sickle&AxeTools : Error, " + e.Message);
        }
        #endregion
        #region Multi Bus Hover Animation And Detail Display
        try
        {
            if (multi_HoverRef != null)
            {
                if (multi_HoveredShopObject) //controlls ui movement, then disables every frame to not show once no mouse over
                {
                    if (!multi_HoverRef.isBuilding) //not building
                    {
                        #region Detail Visuals
                        if (multi_HoveringShop && amountOfItemsToBuy > 1) //check if over shop and value or modifier held
                        {
                            //+++++_DISPLAY_TOTAL_COST_+++++
                            int amt = multi_HoverRef.cost * amountOfItemsToBuy; //num calc
                            string text = LanguageHandler.Instance.GetTranslation("ui.multibuycost");
                            if (string.IsNullOrEmpty(text)) { text = "Total cost: "; }
                            multi_totalCostText.SetText("<size=40>" + text + "</size> <br><color=#EDDF62>" + amt);

                            if (multiBuySpring.currentValue != 0f)
                            {
                                multi_HoverTimer = 0f;
                                SpringCalculation(multiBuySpring, 0, 0.02f);
                                multiBuyMenu.anchoredPosition = new Vector2(0f, multiBuySpring.currentValue);
                            }
                        }
                        else if (multi_HoverTimer >= 0.2f) //check timer
                        {
                            if (multiBuySpring.currentValue != multiBuyDockedPos)
                            {
                                SpringCalculation(multiBuySpring, multiBuyDockedPos, 0.02f);
                                multiBuyMenu.anchoredPosition = new Vector2(0f, multiBuySpring.currentValue);
                            }
                            else //disable
                            {
                                multi_HoveredShopObject = false;
                            }
                        }
                        else
                        {
                            multi_HoverTimer += delta;
                        }

                        if (multiBuyCrossout.gameObject.activeSelf) { multiBuyCrossout.gameObject.SetActive(false); }

                        int value = 0;
                        if (multiButtonsSpring.currentValue != value) //remove
                        {
                            SpringCalculation(multiButtonsSpring, value, 0.02f);
                            multi_buyButtonsMenu.anchoredPosition = new Vector2(0f, multiButtonsSpring.currentValue);
                        }
                        if (multi_buildingDelay != 0) { multi_buildingDelay = 0; }
                        #endregion
                    }
                    else //building
                    {
                        #region Building Visuals
                        if (multi_HoveringShop) //check if over cross-out
                        {
                            if (!multiBuyCrossout.gameObject.activeSelf) { multiBuyCrossout.gameObject.SetActive(true); }
                            if (multi_buildingDelay >= 0.3f)
                            {
                                int value = -130;
                                if (multiButtonsSpring.currentValue != value) //show
                                {
                                    SpringCalculation(multiButtonsSpring, value, 0.02f);
                                    multi_buyButtonsMenu.anchoredPosition = new Vector2(0f, multiButtonsSpring.currentValue);
                                }
                                else
                                {
                                    multi_buyButtonsMenu.anchoredPosition = new Vector2(0f, multiButtonsSpring.currentValue);
                                }
                            }
                            else
                            {
                                multi_buildingDelay += delta;
                            }

                            if (multi_HoverTimer >= 0.1f)
                            {
                                if (multiBuySpring.currentValue != multiBuyDockedPos)
                                {
                                    SpringCalculation(multiBuySpring, multiBuyDockedPos, 0.02f);
                                    multiBuyMenu.anchoredPosition = new Vector2(0f, multiBuySpring.currentValue);
                                }
                            }
                            else
                            {
                                multi_HoverTimer += delta;
                            }
                        }
                        else
                        {
                            if (multiBuyCrossout.gameObject.activeSelf) { multiBuyCrossout.gameObject.SetActive(false); }
                            if (multi_buildingDelay >= 0.3f)
                            {
                                int value = 0;
                                if (multiButtonsSpring.currentValue != value) //remove
                                {
                                    multi_bottomAlreadySliding = true;
                                    SpringCalculation(multiButtonsSpring, value, 0.02f);
                                    multi_buyButtonsMenu.anchoredPosition = new Vector2(0f, multiButtonsSpring.currentValue);
                                }
                                else
                                {
                                    multi_bottomAlreadySliding = false;
                                }
                            }
                            else
                            {
                                multi_bottomAlreadySliding = false;
                                multi_buildingDelay += delta;
                            }

                            if (multi_HoverTimer >= 0.2f) //check timer
                            {
                                if (multiBuySpring.currentValue != multiBuyDockedPos)
                                {
                                    SpringCalculation(multiBuySpring, multiBuyDockedPos, 0.02f);
                                    multiBuyMenu.anchoredPosition = new Vector2(0f, multiBuySpring.currentValue);
                                }
                                else //disable
                                {
                                    multi_HoveredShopObject = false;
                                }
                            }
                            else
                            {
                                multi_HoverTimer += delta;
                            }
                        }
                        #endregion
                    }
                }
            }
            else
            {
                if (multiBuyCrossout.gameObject.activeSelf) { multiBuyCrossout.gameObject.SetActive(false); }
                if (multi_buildingDelay >= 0.3f)
                {
                    int value = 0;
                    if (multiButtonsSpring.currentValue != value) //remove
                    {
                        multi_bottomAlreadySliding = true;
                        SpringCalculation(multiButtonsSpring, value, 0.02f);
                        multi_buyButtonsMenu.anchoredPosition = new Vector2(0f, multiButtonsSpring.currentValue);
                    }
                    else
                    {
                        multi_bottomAlreadySliding = false;
                    }
                }
                else
                {
                    multi_bottomAlreadySliding = false;
                    multi_buildingDelay += delta;
                }

                if (multi_HoverTimer >= 0.2f) //check timer
                {
                    if (multiBuySpring.currentValue != multiBuyDockedPos)
                    {
                        SpringCalculation(multiBuySpring, multiBuyDockedPos, 0.02f);
                        multiBuyMenu.anchoredPosition = new Vector2(0f, multiBuySpring.currentValue);
                    }
                    else //disable
                    {
                        multi_HoveredShopObject = false;
                    }
                }
                else
                {
                    multi_HoverTimer += delta;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Update().multiShopHover : Error, " + e.Message);
        }
        #endregion
        #region Menu Related        
        try
            {
            MenuOpen();
            }
            catch (Exception e)
            {
                Debug.LogError("MenuOpen() : Error, " + e.Message);
            }
        #endregion Menu Related
        #region Hovering Tile Stuff
        #region Set Text            
            try
            {
                Update_MouseDetailSetter();
            }
            catch (Exception e)
            {
                Debug.LogError("Update_MouseDetailSetter() : Error, " + e.Message);
            }
        #endregion
        #region Change Tile
        try
            {
                if (applicationFocused && !pauseMenuActive && !journalMenuActive)
                {
                    Update_HovererTileChangeHandler();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Update_HovererTileChangeHandler() : Error, " + e.Message);
            }
        #endregion
        #endregion Hovering Tile Stuff

        // MAIN GAME / WORLD INPUT CONTROLS ///     
        #region Deselection       
        try
        {
            Update_DeselectHeldBuilding();
        }
        catch (Exception e)
        {
            Debug.LogError("Update_DeselectHeldBuilding() : Error, " + e.Message);
        }
        #endregion
        #region Cursor Showing Items
        try
            {
                if (applicationFocused && !pauseMenuActive && !journalMenuActive)
                {
                    CursorShowHeldItem(delta);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("CursorShowHeldItem()  :  Error while showing!, " + e.Message);
            }
            #endregion
            #region Seed Showing
            try
            {
                Update_ManageUISeedDisplay(delta);
            }
            catch (Exception e)
            {
                Debug.LogError("Update_ManageUISeedDisplay()  :  Error while displaying!, " + e.Message);
            }
            #endregion
            #region Get Mouse Highlighter Box Pos
            Vector3Int tilePos = farmTilemap.WorldToCell(mousePos);
            Vector3 cellPos = tilePos + new Vector3(0.5f, 0.5f, 0);
            #endregion
            #region Check if Object being moved
            try
            {
                if (buildMove_IsMoving)
                {
                    CheckBeehiveUIStuff(buildMoveUI_Target.dataRef, tilePos);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("CheckBeehiveUIStuff() - While Moving Building : Error, " + e.Message);
            }
            #endregion
            #region Set Highlighter Visuals
            try
            {
                if (applicationFocused && !pauseMenuActive && !journalMenuActive)
                {
                    HighlighterPolish(cellPos, delta);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("HighlighterPolish() : Error, " + e.Message);
            }
            #endregion
            #region Check Mouse For Sorting Layer Visibility
            try
            {
                Update_SortingLayerHandler();
            }
            catch (Exception e)
            {
                Debug.LogError("Update_SortingLayerHandler() : Error, " + e.Message);
            }
            #endregion
            #region When A Tile Is Right Clicked, Do Action
            try
            {
                if (!autoSeederEditActive)
                {
                    if (hoveredData != null && earlyPopupClosed) //building handler
                    {
                        Update_BuildingSeedPlaceHandler(tilePos, cellPos, delta);
                    }
                    else //check if can fish
                    {
                        CheckRiverFishingMiniGameStart();
                    }
                }

                if (autoSeederEditActive || (hoveredData == null)) //check if animal or guy can be held and dropped
                {
                    if (Input.GetMouseButtonUp(0))
                    {
                        CheckNDropAnimalORGuy();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Update().BuildingSeedPlaceHandler : Error, " + e.Message);
            }
            #endregion
            #region Area Plant Handling
            try
            {
                bool notMobile = false;
                if ((notMobile && Input.touchCount < 2) || !notMobile) //plants
                    {
                        AreaPlantHandling();
                    }
                    else //mobile exception (can ignore if unlikely to release for android)
                    {
                        ap_waitingForConfirm = false;
                        ap_startedDrag = false;
                        ap_markedArea.enabled = false;
                        if (ap_confirmationPopup.activeSelf)
                        {
                            ap_confirmationPopup.SetActive(false);
                        }
                    }
            }
            catch (Exception e)
            {
                Debug.LogError("Update().areaplantHandler : Error, " + e.Message);
            }
            #endregion
            #region Mark Plant For Harvest Handler

            try
            {
                if (ap_wasMarked)
                {
                    #region Marking Plants To Visually Report To Player
                    if (allPlants != null)
                    {
                        int count = allPlants.Count;
                        if (count > 0) //try find and show possible marked tiles
                        {
                            for (int i = 0; i < count; i++)
                            {
                                PlantDataHolder plantHolder = allPlants[i];
                                if (plantHolder == null) //plant at index no longer exists
                                {
                                    continue;
                                }

                                FarmTileData data = plantHolder.dataRef;
                                if (data == null) { continue; }

                                if (data.isMarkedForHarvest) //is marked for harvest
                                {
                                    if (data.hasHarvestMark == false) //don't have marker, add marker
                                    {
                                        markedPlantTilemap.SetTile((Vector3Int)data.tilePos, markedForHarvestTile); //set marker to pos
                                        data.hasHarvestMark = true;
                                    }
                                }
                                else //not marked for harvest
                                {
                                    if (data.hasHarvestMark == true) //no marker, but still has marker true
                                    {
                                        markedPlantTilemap.SetTile((Vector3Int)data.tilePos, null); //remove marker
                                        data.hasHarvestMark = false;
                                    }
                                    //otherwise do nothing, no harvest mark either way
                                }
                            }
                        }
                    }
                    #endregion Marking Plants To Visually Report To Player
                    ap_wasMarked = false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Update().show marks on plants; : Error, " + e.Message);
            }
            #endregion

            #region Item Scroll Selection
            try
            {
                Update_ScrollHandler(); //MOUSE
                }
                catch (Exception e)
                {
                Debug.LogError("Update_ScrollHandler(); : Error, " + e.Message);
            }
            #endregion Item Scroll Selection
            #region Main Menu Bar Faders And Buttons
            try
                {
                    Update_CanvasFadeHandler(delta);
                }
                catch (Exception e)
                {
                    Debug.LogError("Update_CanvasFadeHandler(); : Error, " + e.Message);
                }
            #endregion Main Menu Bar Faders And Buttons
            #region Build Mode Spring, Image And Cost
            try
            {
                Update_BuildModeChangeHandler(delta);
            }
            catch (Exception e)
            {
                Debug.LogError("Update_BuildModeChangeHandler() : Error, " + e.Message);
            }
            #endregion
            #region Destruction Mode
            try
            {
                Update_DestructionMode(); //visuals
            }
            catch (Exception e)
            {
                Debug.LogError("Update_DestructionMode() : Error, " + e.Message);
            }
            #endregion Destruction Mode
            #region Hide Hud Handler
            HideHud();
            #endregion
            #region At Update End (done last always!)
            try
            {
                earlyPopupClosed = true;
            }
            catch (Exception e)
            {
                Debug.LogError("Update().earlyPopupClosed : Error, " + e.Message);
            }
            #endregion At Update End (done last always!)
            #region Check Inputs
            try
            {
                if (applicationFocused && !pauseMenuActive)
                {
                    #region setup        
                    if (saveManager == null)
                    {
                        saveManager = SaveManager.instance != null ? SaveManager.instance : FindAnyObjectByType<SaveManager>();
                    }
                    #endregion
                    #region Inputs
                    #region Open Sub Menus
                    if (!journalMenuActive && !recipeMenuActive)
                    {
                        #region While Menu's Aren't Open
                        if (GetKeyDown(saveManager.key_journal.keycode)) { Settings_CloseJournal(); }
                        if (GetKeyDown(saveManager.key_recipe.keycode)) { Settings_CloseRecipes(); }
                        if (GetKeyDown(saveManager.key_inventory.keycode)) { OpenInventory(); }
                        if (GetKeyDown(saveManager.key_littleGuy.keycode)) { OpenLittleGuyMenu(); }
                        if (GetKeyDown(saveManager.key_shop.keycode)) { OpenShopMenu(); }
                        if (GetKeyDown(saveManager.key_animal.keycode)) { OpenAnimalMenu(); }
                        if (GetKeyDown(saveManager.key_axeTool.keycode)) { Enable_AxeTool(); }
                        if (GetKeyDown(saveManager.key_sickleTool.keycode)) { Enable_SickleTool(); }
                        if (GetKeyDown(saveManager.key_plantingMethod.keycode)) { AreaPlantButton_Internal(); }
                        if (GetKeyDown(saveManager.key_destructionMode.keycode)) { DestructionModeButton(); }
                        #endregion
                        #region Quick Sorting Layers
                        if (GetKeyDown(saveManager.key_quickSort0.keycode))
                        {
                            sorting = true;
                            SetSortingVisibility();
                            sortingGroup = 0;
                            SetSortingLayerText();
                        }
                        if (GetKeyDown(saveManager.key_quickSort1.keycode))
                        {
                            sorting = true;
                            SetSortingVisibility();
                            sortingGroup = 1;
                            SetSortingLayerText();
                        }
                        if (GetKeyDown(saveManager.key_quickSort2.keycode))
                        {
                            sorting = true;
                            SetSortingVisibility();
                            sortingGroup = 2;
                            SetSortingLayerText();
                        }

                        if (GetKeyDown(saveManager.key_sortVisibilityToggle.keycode)) { SortingVisible(); }
                        #endregion
                        #region Toggleable Menus
                        if (GetKeyDown(saveManager.key_progressGoal.keycode)) { progressRefHolder.OpenProgress(); }
                        #endregion
                        #region Adjusting Mode
                        if (GetKey(saveManager.key_adjustMode.keycode))
                        {
                            if (openInventory || openShopMenu || !menuOpen)//open inventory or shopmenu
                            {
                                adjustingSellNBuyValues = true;
                                int mouseScroll = (int)Math.Round(Input.mouseScrollDelta.y);
                                if (mouseScroll != 0)
                                {
                                    if (!menuOpen)
                                    {
                                        GrabPlant(Mathf.RoundToInt(mouseScroll));
                                    }
                                    else
                                    {
                                        if (openInventory)
                                        {
                                            ChangeAmountToSell(mouseScroll); //inventory
                                        }
                                        else
                                        {
                                            ChangeAmountToBuy(mouseScroll); //shop
                                        }
                                    }
                                }
                            }
                            else
                            {
                                adjustingSellNBuyValues = false;
                            }
                        }
                        else
                        {
                            adjustingSellNBuyValues = false;
                        }
                        #endregion
                    }
                    else
                    {
                        #region Currently In Menu
                        if (!journalMenuActive)
                        {
                            if (GetKeyDown(saveManager.key_journal.keycode)) { Settings_CloseJournal(); }
                        }

                        if (!recipeMenuActive)
                        {
                            if (GetKeyDown(saveManager.key_recipe.keycode)) { Settings_CloseRecipes(); }
                        }
                        #endregion
                    }
                    #endregion
                    #endregion Inputs
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Update().inputChecks : Error, " + e.Message);
            }
            #endregion
            #region Check currency to buy tool confirmation unclick prevent
            if (currencyTooLowCheck)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    currencyTooLowCheck = false;
                }
            }
            #endregion
            #region Animal Name Input Handler
            try
            {
                if (animalNameMenuField.gameObject.activeInHierarchy)
                {
                    if (animalDeselected)
                    {
                        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                        {
                            SubmitAnimalName(""); //name animal same as default, sets back to default or null
                        }
                    }

                    if (!animalSelected && animalNeeded)
                    {
                        animalNameMenuField.Select();
                        if (animalSelected) { animalNeeded = false; }
                    }
                }
                else
                {
                    animalInputDisable = false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Update().animalNameField : Error, " + e.Message);
            }
            #endregion
            #region UI Sinecurve Heart
            timeSinceLastPetal += delta;
            #endregion
            #region Check If Targetted DP Is Active
            if (dp_targettedObj != null)
            {
                if (!dp_targettedObj.activeInHierarchy) { dp_targettedObj = null; dp_descriptionPopupActive = false; }
            }
            #endregion
        }
}
