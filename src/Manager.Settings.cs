/*
 * Drives the settings and overlay menus of the Manager class. Each menu toggle flips its active
 * flag, builds MenuMover descriptions for the panel and its background or scroll child, and hands
 * them to MoveMenuPolish, using the shared currentlyMoving dictionary to decide whether an
 * in-flight move is dropped first. Display handling keeps m_Displays and
 * TransparentWindow.displayInfos in the same order and moves the window through the MoveToDisplay
 * coroutine, queuing requests while m_MoveWindowInProgress is set. Vsync, FPS, fullscreen,
 * windowed, top-most and anchor changes mostly finish by calling CallStrip. One-shot tutorial
 * popups and volume sliders routed to AudioManager and the audio mixer are also handled here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Autofill;

public partial class Manager : MonoBehaviour {
    
    public void Settings_ClosePause() {
        // Both branches give the inverse of the panel's activeSelf. If the flag disagrees with
        // activeSelf it becomes !activeSelf, and if they agree, !pauseMenuActive equals
        // !activeSelf. So the flag always ends up opposite to what is visible now, which also
        // resyncs it if it had drifted.
        pauseMenuActive = (pauseMenuMain.gameObject.activeSelf != pauseMenuActive ? !pauseMenuMain.gameObject.activeSelf : !pauseMenuActive);
        float dt = Time.deltaTime;
        if (pauseMenuActive)
            dp_descriptionPopupActive = false;
        // The panel mover and the scroll mover get this same list, so both fade the one canvas.
        List<CanvasGroup> groupsToFade = new List<CanvasGroup>() { canvas_MainScreenMenu };
        bool moveOntoScreen = pauseMenuActive;
        RectTransform mainMenuRect = pauseMenuMain;
        Vector3[] corners = new Vector3[4];
        mainMenuRect.GetLocalCorners(corners);
        // A zero sizeDelta occurs when the rect stretches to its anchors, so the size is measured
        // from the local corners instead. GetLocalCorners returns bottom-left, top-left,
        // top-right, bottom-right, so corners 1 to 2 is the width and corners 0 to 1 is the
        // height. For example, a stretched 400x300 panel with sizeDelta (0,0) gets (400,300).
        MenuMover mainMenuMover = new MenuMover{moveOntoScreen = moveOntoScreen, transform = mainMenuRect, groupsToFade = groupsToFade, background = true, sizeDelta = (mainMenuRect.sizeDelta.x == 0.0f && mainMenuRect.sizeDelta.y == 0.0f) ? new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : mainMenuRect.sizeDelta };
        // The first child of the pause panel is taken as the scrollable content. The corners array
        // is reused and overwritten for it on the next line.
        RectTransform scrollableRect = mainMenuRect.GetChild(0).GetComponent<RectTransform>();
        scrollableRect.GetLocalCorners(corners);
        MenuMover scrollableMover = new MenuMover{moveOntoScreen = moveOntoScreen, transform = scrollableRect, stretchy = true, groupsToFade = groupsToFade, sizeDelta = (scrollableRect.sizeDelta.x == 0.0f && scrollableRect.sizeDelta.y == 0.0f) ? new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : scrollableRect.sizeDelta };
        
        // Get current moving item
        currentlyMoving.TryGetValue(mainMenuRect, out MenuMover moving);
        // TryGetValue leaves the out value null when the rect is not currently animating.
        currentlyMoving.TryGetValue(scrollableRect, out MenuMover movingScroll);

        bool moveFlag = moving == null, moveFlagScroll = movingScroll == null;
        // New moves start only when neither rect is already in currentlyMoving. Unlike the other
        // menus, there is no else branch, so a call made mid-animation changes the flag but starts
        // no move.
        if (currentlyMoving.Count <= 0 || (moveFlag && moveFlagScroll)) {
            MoveMenuPolish(mainMenuMover, dt);
            MoveMenuPolish(scrollableMover, dt);
        }
        // The save button is refreshed immediately. The checkingSaveTimer flag ensures only one
        // UpdateSaveButtonTimer coroutine is started however often the pause menu is toggled.
        CheckSaveTimerForSaveButton();
        if (!checkingSaveTimer) { checkingSaveTimer = true; StartCoroutine(UpdateSaveButtonTimer()); }
    }

    public void Settings_CloseJournal() {
        // Same derivation as the pause menu: the flag becomes the inverse of journalMenuMain's
        // current activeSelf.
        journalMenuActive = (journalMenuMain.gameObject.activeSelf != journalMenuActive ? !journalMenuMain.gameObject.activeSelf : !journalMenuActive);
        float dt = Time.deltaTime;
        if (journalMenuActive)
            dp_descriptionPopupActive = false;
        List<CanvasGroup> groupsToFade = new List<CanvasGroup>() { canvas_MainScreenMenu };
        bool moveOntoScreen = journalMenuActive;
        // The background is the first child of the journal panel's parent, which is a sibling of
        // the journal panel rather than its child.
        RectTransform backgroundRect = journalMenuMain.parent.GetChild(0).GetComponent<RectTransform>();
        Vector3[] corners = new Vector3[4];
        backgroundRect.GetLocalCorners(corners);
        MenuMover backgroundMover = new MenuMover{moveOntoScreen = moveOntoScreen, transform = backgroundRect, groupsToFade = groupsToFade, background = true, sizeDelta = (backgroundRect.sizeDelta.x == 0.0f && backgroundRect.sizeDelta.y == 0.0f) ? new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : backgroundRect.sizeDelta };
        RectTransform journalRect = journalMenuMain;
        journalRect.GetLocalCorners(corners);
        MenuMover journalMover = new MenuMover{moveOntoScreen = moveOntoScreen, transform = journalRect, stretchy = true, groupsToFade = groupsToFade, sizeDelta = (journalRect.sizeDelta.x == 0.0f && journalRect.sizeDelta.y == 0.0f) ? new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : journalRect.sizeDelta };
        
        // Get current moving item
        currentlyMoving.TryGetValue(journalRect, out MenuMover moving);
        // Despite its name, movingScroll here holds the background's in-flight mover.
        currentlyMoving.TryGetValue(backgroundRect, out MenuMover movingScroll);

        bool moveFlag = moving == null, moveFlagScroll = movingScroll == null;
        // With nothing in flight, both moves start directly.
        if (currentlyMoving.Count <= 0 || (moveFlag && moveFlagScroll)) {
            MoveMenuPolish(journalMover, dt);
            MoveMenuPolish(backgroundMover, dt);
        }
        else {
            // With a move in flight, each entry is removed before its new mover is started, so the
            // new direction replaces the running animation instead of stacking on it.
            currentlyMoving.Remove(journalRect);
            MoveMenuPolish(journalMover, dt);
            currentlyMoving.Remove(backgroundRect);
            MoveMenuPolish(backgroundMover, dt);
        }
        
        // Opening the journal closes the other menus and rechecks menu state. Closing it clears
        // activeScroll, so scroll input no longer has a target from the journal.
        if (journalMenuActive) {
            CloseOtherMenus("");
            CheckMenu();
        }
        else
            activeScroll = null;
        // The static journalOpen flag mirrors the menu state even when no Journal instance exists.
        // CheckPlants runs only when one does.
        Journal.journalOpen = journalMenuActive;
        if (Journal.instance != null) {
            Journal.instance.CheckPlants();
        }
    }

    public void Settings_CloseRecipes() {
        // Same derivation as the other menus: the flag becomes the inverse of recipeMenuMain's
        // current activeSelf.
        recipeMenuActive = (recipeMenuMain.gameObject.activeSelf != recipeMenuActive ? !recipeMenuMain.gameObject.activeSelf : !recipeMenuActive);
        // Update filtered recipes when menu is closed
        if (!recipeMenuMain.gameObject.activeSelf) {
            if (recipeBook == null) {
                // The recipe book is looked up once and cached, preferring the static instance and
                // falling back to a scene search. If both are null, the re-sort is skipped and the
                // lookup is tried again next call.
                recipeBook = RecipeBookHandler.instance != null ? RecipeBookHandler.instance : FindAnyObjectByType<RecipeBookHandler>();
            }
            if (recipeBook != null)
                recipeBook.SortBySearch("");
        }
        float dt = Time.deltaTime;
        if (recipeMenuActive)
            dp_descriptionPopupActive = false;
        List<CanvasGroup> groupsToFade = new List<CanvasGroup>() { canvas_MainScreenMenu };
        bool moveOntoScreen = recipeMenuActive;
        RectTransform backgroundRect = recipeMenuMain.parent.GetChild(0).GetComponent<RectTransform>();
        Vector3[] corners = new Vector3[4];
        backgroundRect.GetLocalCorners(corners);
        // Background and recipe movers follow the same size fallback as the pause menu. Only the
        // recipe mover is stretchy, and only the background mover is marked as background.
        MenuMover backgroundMover = new MenuMover{moveOntoScreen = moveOntoScreen, transform = backgroundRect, groupsToFade = groupsToFade, background = true, sizeDelta = (backgroundRect.sizeDelta.x == 0.0f && backgroundRect.sizeDelta.y == 0.0f) ? new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : backgroundRect.sizeDelta };
        RectTransform recipeRect = recipeMenuMain;
        recipeRect.GetLocalCorners(corners);
        MenuMover recipeMover = new MenuMover{moveOntoScreen = moveOntoScreen, transform = recipeRect, stretchy = true, groupsToFade = groupsToFade, sizeDelta = (recipeRect.sizeDelta.x == 0.0f && recipeRect.sizeDelta.y == 0.0f) ? new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : recipeRect.sizeDelta };
        
        // Get current moving item
        currentlyMoving.TryGetValue(recipeRect, out MenuMover moving);
        currentlyMoving.TryGetValue(backgroundRect, out MenuMover movingScroll);

        bool moveFlag = moving == null, moveFlagScroll = movingScroll == null;
        // Same replace-or-start logic as the journal, with the recipe panel moved before its
        // background.
        if (currentlyMoving.Count <= 0 || (moveFlag && moveFlagScroll)) {
            MoveMenuPolish(recipeMover, dt);
            MoveMenuPolish(backgroundMover, dt);
        }
        else {
            currentlyMoving.Remove(recipeRect);
            MoveMenuPolish(recipeMover, dt);
            currentlyMoving.Remove(backgroundRect);
            MoveMenuPolish(backgroundMover, dt);
        }
        
        // On the first open, the scroll target and menu that were active before are saved.
        // previousSet keeps repeated opens from overwriting that saved pair with the recipe menu's
        // own.
        if (!previousSet && recipeMenuActive) {
            previousSet = true;
            previousMenuScrollbar = activeScroll;
            previousRectTransform = activeMenu;
        }
        // The recipe scrollbar becomes active on every call, including when closing. The close
        // branch below then replaces it with null or with the saved pair.
        activeScroll = recipeMenuScrollbar;
        activeMenu = recipeMenuScrollable;
        if (recipeMenuActive) {
            CloseOtherMenus("");
            CheckMenu();
        }
        else {
            activeScroll = null;
            // Closing restores the scroll target and menu saved on open and clears previousSet so
            // the next open saves afresh.
            if (previousSet) {
                previousSet = false;
                activeScroll = previousMenuScrollbar;
                activeMenu = previousRectTransform;
            }
        }
    }
    public void SetFishingMenusScrollable(MenuScrollbar scrollbar, RectTransform scrollableMenu) {
        // Fishing menus take over scroll input by pointing activeScroll and activeMenu at the
        // supplied scrollbar and rect. The scrollbar is reset before the other menus are closed.
        fishingMenuOpen = true;
        activeScroll = scrollbar;
        activeMenu = scrollableMenu;
        ResetActiveScrollbar();
        CloseOtherMenus("");
        CheckMenu();
    }

    public void Settings_CloseExit() {
        exitMenuActive = (exitMenuMain.gameObject.activeSelf != exitMenuActive ? !exitMenuMain.gameObject.activeSelf : !exitMenuActive);
        float dt = Time.deltaTime;
        // The canvas to fade depends on where the exit dialog was opened: the main menu canvas if
        // the main menu is visible, otherwise the pause canvas.
        List<CanvasGroup> groupsToFade = new List<CanvasGroup>() { mainMenu.gameObject.activeSelf ? canvas_MainMenu : canvas_PauseMenu };
        bool moveOntoScreen = exitMenuActive;
        RectTransform menuRect = exitMenuMain;
        Vector3[] corners = new Vector3[4];
        menuRect.GetLocalCorners(corners);
        MenuMover menuMover = new MenuMover{moveOntoScreen = moveOntoScreen, transform = menuRect, stretchy = true, groupsToFade = groupsToFade, sizeDelta = (menuRect.sizeDelta.x == 0.0f && menuRect.sizeDelta.y == 0.0f) ? new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : menuRect.sizeDelta };
        
        // Get current moving item
        currentlyMoving.TryGetValue(menuRect, out MenuMover moving);
        
        bool moveFlag = moving == null;
        // Both branches call MoveMenuPolish with the new mover. They differ only in whether a
        // running entry for the rect is removed from currentlyMoving first.
        if (currentlyMoving.Count > 0 && !moveFlag) {
            currentlyMoving.Remove(menuRect);
            MoveMenuPolish(menuMover, dt);
        }
        else
            MoveMenuPolish(menuMover, dt);
    }

    public void QuitToMainMenu() {
        // started is cleared and the fade group is made non-interactive before the cloud
        // transition, so the UI does not take clicks during it. The middle section is set before
        // StartCloudTransition is called.
        started = false;
        fadeOutGroup.interactable = false;
        CloudTransitions.instance.SetMiddleSectionOfTransition(null, null, "", -1, true);
        CloudTransitions.instance.StartCloudTransition();
    }

    public void Settings_CloseSaveSlots() {
        saveSlotsMenuActive = (saveSlotsMenuMain.gameObject.activeSelf != saveSlotsMenuActive ? !saveSlotsMenuMain.gameObject.activeSelf : !saveSlotsMenuActive);
        float dt = Time.deltaTime;
        // The save-slot panel always fades the main menu canvas and has a single stretchy mover,
        // with no background.
        List<CanvasGroup> groupsToFade = new List<CanvasGroup>() { canvas_MainMenu };
        bool moveOntoScreen = saveSlotsMenuActive;
        RectTransform menuRect = saveSlotsMenuMain;
        Vector3[] corners = new Vector3[4];
        menuRect.GetLocalCorners(corners);
        MenuMover menuMover = new MenuMover{moveOntoScreen = moveOntoScreen, transform = menuRect, stretchy = true, groupsToFade = groupsToFade, sizeDelta = (menuRect.sizeDelta.x == 0.0f && menuRect.sizeDelta.y == 0.0f) ? new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : menuRect.sizeDelta };
        
        // Get current moving item
        currentlyMoving.TryGetValue(menuRect, out MenuMover moving);
        
        bool moveFlag = moving == null;
        // Same remove-then-move logic as the exit dialog.
        if (currentlyMoving.Count > 0 && !moveFlag) {
            currentlyMoving.Remove(menuRect);
            MoveMenuPolish(menuMover, dt);
        }
        else
            MoveMenuPolish(menuMover, dt);
    }

    public void Settings_CloseDeleteSaves() {
        deleteSavesMenuActive = (deleteSavesMenuMain.gameObject.activeSelf != deleteSavesMenuActive ? !deleteSavesMenuMain.gameObject.activeSelf : !deleteSavesMenuActive);
        float dt = Time.deltaTime;
        // An empty list means this dialog fades no canvas.
        List<CanvasGroup> groupsToFade = new List<CanvasGroup>();
        bool moveOntoScreen = deleteSavesMenuActive;
        RectTransform background = deleteSavesMenuMain;
        Vector3[] corners = new Vector3[4];
        background.GetLocalCorners(corners);
        MenuMover bgMover = new MenuMover{moveOntoScreen = moveOntoScreen, transform = background, groupsToFade = groupsToFade, background = true, sizeDelta = (background.sizeDelta.x == 0.0f && background.sizeDelta.y == 0.0f) ? new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : background.sizeDelta };
        // The dialog root acts as the background, and its first child is the stretchy panel. The
        // background mover runs first in both branches.
        RectTransform menuRect = deleteSavesMenuMain.GetChild(0).GetComponent<RectTransform>();
        menuRect.GetLocalCorners(corners);
        MenuMover menuMover = new MenuMover{moveOntoScreen = moveOntoScreen, transform = menuRect, stretchy = true, groupsToFade = groupsToFade, sizeDelta = (menuRect.sizeDelta.x == 0.0f && menuRect.sizeDelta.y == 0.0f) ? new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : menuRect.sizeDelta };
        
        // Get current moving item
        currentlyMoving.TryGetValue(background, out MenuMover moving);
        currentlyMoving.TryGetValue(menuRect, out MenuMover movingScroll);
        
        bool moveFlag = moving == null, moveFlagScroll = movingScroll == null;
        if (currentlyMoving.Count <= 0 || (moveFlag && moveFlagScroll)) {
            MoveMenuPolish(bgMover, dt);
            MoveMenuPolish(menuMover, dt);
        }
        else {
            currentlyMoving.Remove(background);
            MoveMenuPolish(bgMover, dt);
            currentlyMoving.Remove(menuRect);
            MoveMenuPolish(menuMover, dt);
        }
    }

    public void Settings_SetCurrentMonitor(DisplayInfo monitor) {
        // This is a linear match by display name with no early exit. With duplicate names, the
        // last match wins and CheckMainDisplayName runs once per match. With no match,
        // currentMonitor keeps its old value.
        List<DisplayInfo> displays = m_Displays;
        int i = 0, len = displays.Count;
        while (i < len) {
            DisplayInfo d = displays[i];
            if (d.name == monitor.name) {
                currentMonitor = i;
                CheckMainDisplayName();
            }
            ++i;
        }
    }

    public void Settings_ChangeMainDisplay(int num) {
        // Requests made while a window move is running are ignored here rather than queued.
        if (m_MoveWindowInProgress)
            return;
        
        int count = m_Displays.Count;
        // The index wraps to the opposite end instead of using a modulo. With 3 displays, index 2
        // plus 1 gives 0, and index 0 minus 1 gives 2. Index 0 plus 5 also gives 0.
        currentMonitor += num;
        if (currentMonitor < 0)
            currentMonitor = count - 1;
        else if (currentMonitor >= count)
            currentMonitor = 0;
        
        // The window keeps the size stored in TransparentWindow's static placement fields when it
        // changes display.
        MoveToDifferentDisplay(currentMonitor, new Vector2Int(TransparentWindow.setPlaceWidth, TransparentWindow.setPlaceHeight));
    }

    public void JournalMenuClose(GameObject ob) {
        // Flips the given object's active state, so the same call both opens and closes it.
        ob.SetActive(!ob.activeSelf);
    }

    public void Enable_VSync() {
        vsyncEnable = !vsyncEnable;
        // In Unity, a vSyncCount of 1 syncs each frame to the display refresh and 0 turns vsync
        // off.
        QualitySettings.vSyncCount = vsyncEnable ? 1 : 0;
        CheckVsync();
    }

    public void CheckVsync() {
        if (vsyncImage == null)
            return;
        // The check-box sprites are indexed by the setting, with 1 for on and 0 for off. The same
        // convention is used by every check box in this class.
        vsyncImage.sprite = focusButtonCheckBoxes[vsyncEnable ? 1 : 0];
        
        // The FPS picker is hidden while vsync is on, since Unity on desktop ignores
        // targetFrameRate when vSyncCount is non-zero.
        if (fpsSetting != null)
            fpsSetting.SetActive(!vsyncEnable);
    }

    void CheckFPSList() {
        // The default list is filled lazily whenever it is null or empty, so every FPS method
        // calls this first and can then index the list.
        if (fpsAvailable == null || fpsAvailable.Count == 0)
            fpsAvailable = new List<int>() { 30, 60, 90, 120, 240 };
    }
    public void ChangeFPS(int add) {
        CheckFPSList();
        savedFPS = true;
        // The index wraps at both ends. With five entries, index 4 plus 1 becomes 0 (30 fps), and
        // index 0 minus 1 becomes 4 (240 fps). savedFPS records that the player has picked a
        // value.
        saveFPSIndex += add;
        if (saveFPSIndex < 0)
            saveFPSIndex = fpsAvailable.Count-1;
        else if (saveFPSIndex >= fpsAvailable.Count)
            saveFPSIndex = 0;
        CheckFPS();
    }

    public void CheckFPS() {
        CheckFPSList();
        int fps = GetFPS();
        // The chosen rate is applied to the engine and shown in the label together.
        Application.targetFrameRate = fps;
        fpsText.SetText(fps.ToString());
    }

    public int GetFPS() {
        CheckFPSList();
        // The index is used as is; ChangeFPS is what keeps it within the list bounds.
        return (fpsAvailable[saveFPSIndex]);
    }

    // Position change
    
    public void MoveToDifferentDisplay(int target, Vector2Int placement) {
        // An out-of-range target is logged, and the window is asked to reapply its position
        // through WindowPosSet instead of moving.
        int count = m_Displays.Count;
        if (target >= count || target < 0) {
            Debug.Log($"MoveToDifferentDisplay() : target display ({target}) is not within the m_Displays list ({count})");
            var window = TransparentWindow.instance != null ? TransparentWindow.instance : FindAnyObjectByType<TransparentWindow>();
            if (window != null) {
                window.WindowPosSet();
            }
            return;
        }

        if (m_MoveWindowInProgress) {
            // While a move is running, only the latest differing request is kept in the pending
            // fields, and m_PendingDisplayMove receives the placement as well.
            if (target != m_PendingDisplayTarget || placement != m_PendingDisplayPlacement) {
                m_PendingDisplayTarget = target;
                m_PendingDisplayPlacement = placement;
                m_PendingDisplayMove = placement;
            }
            return;
        }
        // The coroutine handle is kept so the routine can be tracked. MoveToDisplay sets it back
        // to null when it finishes.
        moveDisplayRoutine = StartCoroutine(MoveToDisplay(target, placement));
    }

    public void CheckMainDisplayName() {
        // The label shows the display the window is currently on, read from Unity, not the entry
        // selected by currentMonitor.
        string name = Screen.mainWindowDisplayInfo.name;
        displayText.SetText(name);
    }

    public void RefreshDisplays() {
        // GetDisplayLayout fills m_Displays with the connected displays.
        Screen.GetDisplayLayout(m_Displays);
        
        if (m_Displays.Count == 0) {
            // No displays detected. Add a dummy display.
            var res = Screen.currentResolution;
            // The placeholder uses the current resolution for both size and work area. A
            // refreshRate denominator of 1 makes the rate read as 0/1 rather than 0/0.
            var displayInfo = new DisplayInfo {
                name = "Fake display",
                width = res.width,
                height = res.height,
                workArea = new RectInt(0, 0, res.width, res.height),
                refreshRate = {
                    denominator = 1,
                }
            };
            m_Displays.Add(displayInfo);
        }
        
        // The saved rects are copied so matches can be removed without touching
        // TransparentWindow.displayInfos while it is being read.
        List<RectInt> sortedByResolutionInfo = new List<RectInt>(TransparentWindow.displayInfos); // 1st: Saved dynamic ones | 2nd: Static original
        List<RectInt> newlySortedDisplays = new List<RectInt>();
        for(int i=0;i<m_Displays.Count;++i) {
            Debug.Log($"Display[i] = {m_Displays[i].name} + workArea: {m_Displays[i].workArea}");
            // Once the copy runs out, later displays get no entry, so the sorted list can be
            // shorter than m_Displays.
            if (sortedByResolutionInfo.Count > 0) {
                // The saved rects are reordered to follow m_Displays by matching width and height.
                // Each match is removed, so two monitors of the same size get separate entries.
                // List.Find returns a default all-zero RectInt when nothing matches. For example,
                // saved [1920x1080, 2560x1440] against displays [2560x1440, 1920x1080] becomes
                // [2560x1440, 1920x1080].
                RectInt display = sortedByResolutionInfo.Find(x => x.width == m_Displays[i].width && x.height == m_Displays[i].height);
                newlySortedDisplays.Add(display);
                sortedByResolutionInfo.Remove(display);
            }
        }

        if (newlySortedDisplays.Count == TransparentWindow.displayInfos.Count)
            TransparentWindow.displayInfos = newlySortedDisplays;
        
        for(int i=0;i<newlySortedDisplays.Count;++i) {
            // This diagnostic loop reads displayInfos after the possible replacement above and
            // logs it beside the sorted entry and the display.
            RectInt i_saved = TransparentWindow.displayInfos[i];
            RectInt i_new = newlySortedDisplays[i];
            Debug.Log($"Display[i] = Named:{m_Displays[i].name} | ({i_saved.width}, {i_saved.height}) [Sorted[i] = ({i_new.width}, {i_new.height})] || m_Displays: ({m_Displays[i].width}, {m_Displays[i].height}) workArea: {m_Displays[i].workArea}");
        }
        // The sorted list replaces the saved one here whether or not the counts matched.
        TransparentWindow.displayInfos = newlySortedDisplays;
    }

    IEnumerator MoveToDisplay(int index, Vector2Int placement) {
        // The target position comes from m_targetWindowLoc at the same index as m_Displays. The
        // routine waits on MoveCloseToSpot before clearing the handle.
        yield return MoveCloseToSpot(m_targetWindowLoc[index], placement);
        
        moveDisplayRoutine = null;
    }

    // Camera pan setting

    public void Settings_EnableEdgeScroll() {
        panCameraWithEdge = !panCameraWithEdge;
        CheckEdgeScroll();
    }
    public void CheckEdgeScroll() {
        if (panCameraImage == null)
            return;
        // Only the check-box sprite is updated; the panCameraWithEdge flag itself is what other
        // code reads.
        panCameraImage.sprite = focusButtonCheckBoxes[panCameraWithEdge ? 1 : 0];
    }

    // Window Mode Stuff
    public void Settings_EnableFullScreen() {
        fullScreen = !fullScreen;
        // Fullscreen and windowed are mutually exclusive, so windowed is cleared and its UI
        // refreshed first.
        if (windowed) {
            windowed = false;
            CheckWindowed();
        }
        // The strip type is remembered before fullscreen overrides it, so turning fullscreen off
        // restores it. For example, Vertical becomes FullScreen on, then Vertical again on off.
        if (fullScreen)
            previousStripType = currentStripType;
        currentStripType = fullScreen ? StripType.FullScreen : previousStripType;
        CheckFullScreen();
        if (fullScreen) {
            // The windowed options are hidden on entering fullscreen. Leaving it does not show
            // them again here.
            windowedHolder.SetActive(false);
        }
        CallStrip();
    }
    public void CheckFullScreen() {
        if (fullscreenCheckBox == null)
            return;
        fullscreenCheckBox.sprite = focusButtonCheckBoxes[fullScreen ? 1 : 0];
        // When not fullscreen, the windowed UI is refreshed too, then the layout is adjusted by
        // CheckAnchorHide.
        if (!fullScreen)
            CheckWindowed();
        CheckAnchorHide();
    }
    public void Settings_EnableWindowed() {
        windowed = !windowed;
        // Turning windowed on or off always clears fullscreen. The strip type is not restored
        // here; it stays whatever it currently is.
        if (fullScreen) {
            fullScreen = false;
            CheckFullScreen();
        }
        CheckWindowed();
        CallStrip();
    }

    public void CheckWindowed() {
        if (windowedCheckBox == null)
            return;
        windowedCheckBox.sprite = focusButtonCheckBoxes[windowed ? 1 : 0];
        windowedHolder.SetActive(windowed);
        CheckAnchorHide();
    }

    public void Settings_EnableTopMost() {
        forcedTopMost = !forcedTopMost;
        CheckTopMost();
        CallStrip();
        // The strip is applied immediately and again 0.02 seconds later. Invoke finds the method
        // by name, so CallStrip must keep that name and take no parameters.
        Invoke(nameof(CallStrip), 0.02f);
    }

    public void CheckTopMost() {
        if (topMostCheckBox == null)
            return;
        topMostCheckBox.sprite = focusButtonCheckBoxes[forcedTopMost ? 1 : 0];
    }

    void CheckAnchorHide() {
        // The anchor options are hidden in both windowed and fullscreen modes, and the top-most
        // options only in fullscreen. The two position vectors move the remaining settings to fill
        // the gap left by the hidden groups.
        if (windowed || fullScreen) {
            anchorStuffToDisable.SetActive(false);
            settingsToMoveUponDisable.localPosition = new Vector3(403, 219, 0);
            if (fullScreen) {
                topMostStuffToDisable.SetActive(false);
                settingsMoveUnderTopMost.localPosition = new Vector3(0.0f, 85, 0);
            }
            else {
                topMostStuffToDisable.SetActive(true);
                settingsMoveUnderTopMost.localPosition = new Vector3(0.0f, 0.0f, 0);
            }
            return;
        }
        
        // In the default strip mode, all groups are shown and both settings blocks return to their
        // default positions.
        anchorStuffToDisable.SetActive(true);
        settingsToMoveUponDisable.localPosition = new Vector3(403, 34, 0);
        topMostStuffToDisable.SetActive(true);
        settingsMoveUnderTopMost.localPosition = new Vector3(0.0f, 0.0f, 0);
    }

    // Tutorial stuff
    public void Enable_Tutorial_BuildMove(bool enable) {
        // Each tutorial popup follows this latch: hiding it marks it done, and once done, requests
        // to show it are ignored. Hiding is always allowed, so a later hide still deactivates the
        // object.
        if (tutorial_buildMoveDone && enable)
            return;
        tut_BuildMoveOb.SetActive(enable);
        if (!enable)
            tutorial_buildMoveDone = true;
    }
    public void Enable_Tutorial_WaterPlant(bool enable) {
        if (tutorial_waterPlantDone && enable)
            return;
        tut_WaterPlantOb.SetActive(enable);
        if (!enable)
            tutorial_waterPlantDone = true;
    }
    public void Enable_Tutorial_FishingMinigamePart1(bool enable) {
        if (tutorial_fishingMinigamePart1Done && enable)
            return;
        tut_FishingMinigamePart1Ob.SetActive(enable);
        if (!enable)
            tutorial_fishingMinigamePart1Done = true;
    }
    public void Enable_Tutorial_FishingMinigamePart2(bool enable) {
        if (tutorial_fishingMinigamePart2Done && enable)
            return;
        tut_FishingMinigamePart2Ob.SetActive(enable);
        if (!enable)
            tutorial_fishingMinigamePart2Done = true;
    }
    public void Enable_Tutorial_BuildDestruction(bool enable) {
        if (tutorial_buildDestructionDone && enable)
            return;
        tut_BuildDestructionOb.SetActive(enable);
        if (!enable)
            tutorial_buildDestructionDone = true;
    }
    public void Enable_Tutorial_AxeExpand(bool enable) {
        if (tutorial_axeExpandDone && enable)
            return;
        tut_AxeExpandOb.SetActive(enable);
        if (!enable)
            tutorial_axeExpandDone = true;
    }
    public void Enable_Tutorial_SickleHarvest(bool enable) {
        if (tutorial_sickleHarvestDone && enable)
            return;
        tut_SickleHarvestOb.SetActive(enable);
        if (!enable)
            tutorial_sickleHarvestDone = true;
    }
    public void Enable_Tutorial_MarkForHarvest(bool enable) {
        if (tutorial_markForHarvestDone && enable)
            return;
        tut_MarkForHarvestOb.SetActive(enable);
        if (!enable)
            tutorial_markForHarvestDone = true;
    }
    public void Enable_Tutorial_AutoSeeder(bool enable) {
        if (tutorial_autoSeederDone && enable)
            return;
        // Same latch as the other tutorials, for the auto-seeder popup.
        tut_AutoSeederOb.SetActive(enable);
        if (!enable)
            tutorial_autoSeederDone = true;
    }
    
    public void Settings_FULLYCLOSETHEGAME() {
        Debug.Log("Game Should Be Closed");
        // Application.Quit has no effect in the Unity editor, so the log line is the only visible
        // result there.
        Application.Quit();
    }

    public void Settings_FullScreenWindowed() {
        windowedMode = !windowedMode;

        // The button label shows the mode now active after the flip. The resolution check only
        // reapplies the strip.
        fullscreenWindowedButton.text = windowedMode ? "Windowed" : "Fullscreen";
        Settings_CheckResolution();
    }

    public void Settings_ChangeWidth(float value) {
        // The slider value is only stored, and the altering flag is raised. Nothing is applied to
        // the window here.
        windowWidthPercent = value;
        if (!currentlyAlteringResolution)
            currentlyAlteringResolution = true;
    }
    
    public void Settings_ChangeHeight(float value) {
        windowHeightPercent = value;
        if (!currentlyAlteringResolution)
            currentlyAlteringResolution = true;
    }

    public void Settings_CheckWindowWidthNHeight() {
        // The stored percentages are pushed back into the sliders, for example after loading
        // settings.
        windowWidthSlider.value = windowWidthPercent;
        windowHeightSlider.value = windowHeightPercent;
    }

    public void Settings_CheckResolution() {
        CallStrip();
    }

    void MoveWindowPos() {
        // The position comes from the work area's size only; its x and y offsets are not added.
        RectInt workArea = Screen.mainWindowDisplayInfo.workArea;
        Vector2Int current = Vector2Int.zero;
        int width = workArea.width;
        int height = workArea.height;
        // Anchors 0 and 2 centre horizontally, and anchor 2 pushes the window to the bottom by
        // subtracting its height. For example, with a work area of 1920x1040 and a 200-pixel-high
        // window, the bottom anchor gives (960, 840). Right uses the work area width minus the
        // window width.
        if (anchorIndex == 0) {
            // Top screen
            current = new Vector2Int((int)Math.Round(width / 2.0f), 0);
        }
        else if (anchorIndex == 2) {
            // Bottom screen
            current = new Vector2Int((int)Math.Round(width / 2.0f), height - Screen.height);
        }
        else if (anchorIndex == 1) {
            // Right screen
            current = new Vector2Int(width - Screen.width, 0);
        }
        else if (anchorIndex == 3) {
            // Left screen
            current = new Vector2Int(0, 0);
        }
        else {
            // An unknown anchor is logged, and windowPos falls back to (0, 0).
            Debug.LogError("MoveWindowPos() : Missing the anchor index");
        }

        windowPos = current;
    }

    public Vector2Int ChangeResolution(Vector2Int res) {
        // Returns the requested resolution unchanged.
        return res;
    }

    public void Settings_ChangeAnchorPos(int anchor) {
        float x = 0.0f, y = 0.0f;
        // Top and bottom set the y sign (-1 and 1) and keep the previous x. Right and left set the
        // x sign (1 and -1) and keep the previous y. The strip orientation follows: horizontal for
        // top and bottom, vertical for right and left.
        if (anchor == 0) { // Top
            x = anchorPos.x;
            y = -1;
            currentStripType = StripType.Horizontal;
        }
        else if (anchor == 1) { // Right
            x = 1;
            y = anchorPos.y;
            currentStripType = StripType.Vertical;
        }
        else if (anchor == 2) { // Bottom
            x = anchorPos.x;
            y = 1;
            currentStripType = StripType.Horizontal;
        }
        else if (anchor == 3) { // Left
            x = -1;
            y = anchorPos.y;
            currentStripType = StripType.Vertical;
        }

        // Neither component may stay 0. For example, an unknown anchor leaves both at 0, which
        // gives (1, 1) with the strip type unchanged, while anchorIndex still takes the unknown
        // value.
        if (x == 0.0f)
            x = 1;
        if (y == 0.0f)
            y = 1;
        anchorIndex = anchor;
        anchorPos = new Vector2(x, y);
        CallStrip();
    }

    public void OpenURL(string url) {
        Application.OpenURL(url);
    }
    void ScrollControlWithMouse(float scrollDelta) {
        // A positive scroll delta lowers the scrollbar value, scaled by a tenth of scrollSpeed,
        // and the result is clamped to 0..1. For example, with scrollSpeed 10 and a delta of 0.1,
        // a value of 0.5 becomes 0.4.
        float newValue = controlScroll.scrollbar.value - (scrollDelta * (scrollSpeed / 10));
        controlScroll.scrollbar.value = Mathf.Clamp01(newValue);
    }
    public void ScrollControls(float value) {
        // Scrollbar values 0..1 map linearly to a vertical offset from 0 to controlsScrollMax. For
        // example, 0.5 gives half of the maximum.
        float newY = Mathf.Lerp(0, controlsScrollMax, value);
        controlsRect.localPosition = new Vector3(0, newY, 0);
    }

    public void Settings_ChangeMasterVol(float vol) {
        // Volume changes are ignored until the game has started, unless the main menu is showing.
        if (!started && !mainMenu.gameObject.activeSelf)
            return;
        // The AudioManager is looked up lazily and cached. audioManagerSet stays false, and the
        // lookup is retried next call, while none is found.
        if (!audioManagerSet) {
            audioManager = AudioManager.instance == null ? FindAnyObjectByType<AudioManager>() : AudioManager.instance;
            if (audioManager != null)
                audioManagerSet = true;
        }
        if (!audioManagerSet)
            return;

        // The volume is always stored on the AudioManager. It reaches the mixer only when the
        // master fade has finished; otherwise only the stored value changes.
        audioManager.masterVol = vol;
        if (audioManager.ma_fadeDone)
            ChangeMasterVol(vol);
    }
    public void ChangeMasterVol(float vol) {
        // Converts a linear 0..1 volume to decibels for the mixer's Master parameter: 1 gives 0
        // dB, 0.5 about -6 dB and 0.1 gives -20 dB. A volume of 0 gives negative infinity, since
        // Log10(0) is negative infinity.
        audioMixer.SetFloat("Master", Mathf.Log10(vol) * 20);
    }
    /// <summary>
    /// Same gating and lazy lookup as the master volume, but the value is stored as sfxVol and the
    /// mixer is updated only when the SFX fade has finished.
    /// </summary>
    public void Settings_ChangeSFXVol(float vol) {
        if (!started && !mainMenu.gameObject.activeSelf)
            return;
        if (!audioManagerSet) {
            audioManager = AudioManager.instance == null ? FindAnyObjectByType<AudioManager>() : AudioManager.instance;
            if (audioManager != null)
                audioManagerSet = true;
        }
        if (!audioManagerSet)
            return;

        audioManager.sfxVol = vol;
        if (audioManager.s_fadeDone)
            ChangeSFXVol(vol);
    }
}
