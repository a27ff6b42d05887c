using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The side menus (inventory, workers, shop, animals) and the sliding menu panels, the HUD fade,
/// the camera, the axe and sickle tools, and the easing curves the whole game uses.
/// </summary>
public partial class Manager : MonoBehaviour
{
    #region Side menus
    /// <summary>
    /// Keeps menuOpen in step with the side menus each frame: it is true while any one is open.
    /// </summary>
    void MenuOpen()
    {
        menuOpen = openInventory || openLittleGuyMenu || openShopMenu || openAnimalMenu;
    }

    /// <summary>
    /// Shows the side menus as their flags say, highlights the open one's button and slides the
    /// side bar in while one is open, out when none is.
    /// </summary>
    void CheckMenu()
    {
        MenuOpen();
        InventoryGroupActiveCheck();
        LittleGuyGroupActiveCheck();
        ShopGroupActiveCheck();
        AnimalGroupActiveCheck();
        // The gold is shown while selling or buying.
        GoldHeaderGroupActiveCheck(openInventory || openShopMenu);

        inventoryButton.color = openInventory ? ui_highlightedColor : ui_baseColor;
        littleGuyButton.color = openLittleGuyMenu ? ui_highlightedColor : ui_baseColor;
        shopButton.color = openShopMenu ? ui_highlightedColor : ui_baseColor;
        animalButton.color = openAnimalMenu ? ui_highlightedColor : ui_baseColor;

        if (menuOpen)
            SlideInMenu();
        else if (sideBarOpen || sideBarSliding)
            SlideOutMenu();
    }

    /// <summary>
    /// Closes every side menu but the one named ("inventory", "littleGuy", "shop", "animal"); ""
    /// closes them all. A closed menu's scroll stops being the active one. CheckMenu shows the
    /// result.
    /// </summary>
    void CloseOtherMenus(string menuToKeep = "")
    {
        if (menuToKeep != "inventory" && openInventory)
        {
            openInventory = false;
            if (activeScroll == inventoryScrollbar) activeScroll = null;
        }
        if (menuToKeep != "littleGuy" && openLittleGuyMenu)
        {
            openLittleGuyMenu = false;
            if (activeScroll == littleGuyMenuScrollbar) activeScroll = null;
        }
        if (menuToKeep != "shop" && openShopMenu)
        {
            openShopMenu = false;
            if (activeScroll == shopMenuScrollbar) activeScroll = null;
        }
        if (menuToKeep != "animal" && openAnimalMenu)
        {
            openAnimalMenu = false;
            if (activeScroll == animalMenuScrollbar) activeScroll = null;
        }
    }

    /// <summary>
    /// Makes an opened side menu the one the mouse wheel scrolls, from its top.
    /// </summary>
    void SetSideMenuScroll(MenuScrollbar scrollbar, RectTransform scrollable)
    {
        activeScroll = scrollbar;
        activeMenu = scrollable;
        ResetActiveScrollbar();
    }

    /// <summary>
    /// Applies openInventory (OpenInventory toggles it): an opened inventory closes the other side
    /// menus and shows the current tab.
    /// </summary>
    void InventoryOpenInternal()
    {
        if (openInventory)
        {
            CloseOtherMenus("inventory");
            SetSideMenuScroll(inventoryScrollbar, inventoryScrollable);
            if (sortHandler == null)
                sortHandler = SortingHandler.instance != null ? SortingHandler.instance : FindAnyObjectByType<SortingHandler>();
            sortHandler.SortInventoryItems(inventoryTabSelected);
        }
        CheckMenu();
    }

    /// <summary>
    /// Opens or closes the workers menu, as OpenInventory does the inventory.
    /// </summary>
    public void OpenLittleGuyMenu()
    {
        openLittleGuyMenu = !openLittleGuyMenu;
        if (openLittleGuyMenu)
        {
            CloseOtherMenus("littleGuy");
            SetSideMenuScroll(littleGuyMenuScrollbar, littleGuyMenuScrollable);
        }
        CheckMenu();
    }

    /// <summary>
    /// Opens or closes the shop, as OpenInventory does the inventory; an opened shop shows its
    /// current tab.
    /// </summary>
    public void OpenShopMenu()
    {
        openShopMenu = !openShopMenu;
        if (openShopMenu)
        {
            CloseOtherMenus("shop");
            SetSideMenuScroll(shopMenuScrollbar, shopMenuScrollable);
            if (sortHandler == null)
                sortHandler = SortingHandler.instance != null ? SortingHandler.instance : FindAnyObjectByType<SortingHandler>();
            sortHandler.SortShopItems(shopTabSelected);
        }
        CheckMenu();
    }

    /// <summary>
    /// Opens or closes the animals menu, which exists only once its button is shown (an animal is
    /// owned or unlocked).
    /// </summary>
    public void OpenAnimalMenu()
    {
        if (!openAnimalMenu && !animalButton.gameObject.activeSelf)
            return;
        openAnimalMenu = !openAnimalMenu;
        if (openAnimalMenu)
        {
            CloseOtherMenus("animal");
            SetSideMenuScroll(animalMenuScrollbar, animalMenuScrollable);
        }
        CheckMenu();
    }

    private void AnimalGroupActiveCheck()
    {
        GameObject gOb = animalMenuMain.gameObject;
        if (gOb.activeSelf != openAnimalMenu)
            gOb.SetActive(openAnimalMenu);
    }

    /// <summary>
    /// Slides the side bar onto the screen: MenuSlideIn runs every fixed step until it is there.
    /// </summary>
    public void SlideInMenu()
    {
        CancelInvoke("MenuSlideOut");
        sideBarOpen = true;
        if (!IsInvoking("MenuSlideIn"))
        {
            cacheSlide = false;
            sideBarSliding = true;
            InvokeRepeating("MenuSlideIn", 0f, Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// Smallest width, in canvas units, that the side menu can be dragged to.
    /// </summary>
    const float popupMenuMinWidth = 380f;

    /// <summary>
    /// Moves the side menu's left edge (tabHolderObject.offsetMin.x, which the save keeps) by dif,
    /// given in canvas units, or in screen pixels (the resize tab's mouse drag) when canvasUnits
    /// is false. The menu is kept within the UI holder and no narrower than popupMenuMinWidth.
    /// </summary>
    public void AdjustPopupMenuMain(bool canvasUnits = true, float dif = 0f)
    {
        if (!canvasUnits && canvas != null && canvas.scaleFactor > 0f)
            dif /= canvas.scaleFactor;

        RectTransform rt = tabHolderObject;
        Vector2 min = rt.offsetMin;
        float maxLeft = Mathf.Max(0f, resizeUIMainHolder.rect.width - popupMenuMinWidth);
        min.x = Mathf.Clamp(min.x + dif, 0f, maxLeft);
        if (min != rt.offsetMin)
            rt.offsetMin = min;
    }

    /// <summary>
    /// A loaded side menu width is fitted to the current screen.
    /// </summary>
    public void AdjustPopupMenuSizeStart()
    {
        AdjustPopupMenuMain();
    }

    /// <summary>
    /// The inventory and shop are sorted again after the UI changed scale or shape.
    /// </summary>
    void CheckSorting_OnUIScaleChange()
    {
        if (sortHandler == null)
            sortHandler = SortingHandler.instance != null ? SortingHandler.instance : FindAnyObjectByType<SortingHandler>();
        if (sortHandler == null)
            return;
        sortHandler.SortInventoryItems(inventoryTabSelected);
        sortHandler.SortShopItems(shopTabSelected);
    }

    /// <summary>
    /// The bottom tool bar is scaled down (never up) to fit the UI holder's width, less margin.
    /// </summary>
    void AdjustBottomMenuToolsInternal(float margin)
    {
        float needed = allToolHolder.rect.width;
        float available = resizeUIMainHolder.rect.width - margin;
        float scale = needed > 0f ? Mathf.Clamp01(available / needed) : 1f;
        if (allToolHolder.localScale.x != scale)
            allToolHolder.localScale = Vector3.one * scale;
    }

    /// <summary>
    /// Shows or hides the middle menu's seed and building selectors; shown, its seed slots are
    /// brought up to date.
    /// </summary>
    public void EnableSeedNBuildSelector()
    {
        bool show = !seedDisplayParent.gameObject.activeSelf;
        seedDisplayParent.gameObject.SetActive(show);
        buildingDisplayParent.gameObject.SetActive(show);
        if (show)
            CheckSeedsInMiddleMenu();
    }

    /// <summary>
    /// The name typed in the farm name field is the farm's name (the save keeps
    /// currentSetFarmName). The field shows fully while hovered, until it has first been used and
    /// for 3 s after the pointer leaves it, then dims to half.
    /// </summary>
    void Update_FarmNameChangerUI(float delta)
    {
        if (farmNameChanger.text != currentSetFarmName)
            currentSetFarmName = farmNameChanger.text;

        farmNameTimer += delta;
        CanvasGroup group = farmNameUIMenu.GetComponent<CanvasGroup>();
        float target = hoveringFarmNameUI || !hasInteractedWithFarmNameUI || farmNameTimer < 3f ? 1f : 0.5f;
        if (group.alpha != target)
            group.alpha = Mathf.MoveTowards(group.alpha, target, 2f * delta);
    }
    #endregion

    #region Menu panels
    // Where the settings panels rest on and off the screen; their DoMove takes them with the move.
    [HideInInspector] public Vector3 creditsMenuMainInitialPos, creditsMenuMainOffScreenPos;
    [HideInInspector] public Vector3 controlsMenuMainInitialPos, controlsMenuMainOffScreenPos;
    [HideInInspector] public Vector3 settingsMenuMainInitialPos, settingsMenuMainOffScreenPos;
    [HideInInspector] public Vector3 otherMenuMainInitialPos, otherMenuMainOffScreenPos;
    [HideInInspector] public Vector3 saveResetConfirmMenuMainInitialPos, saveResetConfirmMenuMainOffScreenPos;

    /// <summary>
    /// Moves a menu panel onto or off the screen by one step. The first call registers the mover
    /// in currentlyMoving, and Update_MenuMoveHandler steps it each frame until moverDone. A
    /// stretchy rect springs its width and height (shown as its scale) from nothing to sizeDelta,
    /// or back to nothing; a background fades its own CanvasGroup. The canvases behind it
    /// (groupsToFade) fade out and stop taking clicks while it is on screen, and come back as it
    /// leaves. A panel that has left ends inactive, so its active state tells whether it is open.
    /// </summary>
    void MoveMenuPolish(MenuMover mover, float delta)
    {
        RectTransform rt = mover.transform;
        if (rt == null)
            return;

        if (!mover.setUp)
        {
            mover.setUp = true;
            bool wasShown = rt.gameObject.activeSelf;
            if (mover.moveOntoScreen && !wasShown)
                rt.gameObject.SetActive(true);

            // A move that reverses one under way starts from the panel's present size, so it
            // does not jump; an opening panel otherwise grows from nothing.
            Vector3 scale = rt.localScale;
            if (mover.moveOntoScreen && (!wasShown || scale.x >= 1f))
                scale = Vector3.zero;
            if (!mover.stretchy && mover.moveOntoScreen && (!wasShown || rt.GetComponent<CanvasGroup>().alpha >= 1f))
                rt.GetComponent<CanvasGroup>().alpha = 0f;
            mover.targetSize = mover.moveOntoScreen ? mover.sizeDelta : Vector2.zero;
            mover.setWidth = new SpringValue { stiffness = 300f, damping = 22f, currentValue = scale.x * mover.sizeDelta.x, valueThreshold = 1f, velocityThreshold = 5f };
            mover.setHeight = new SpringValue { stiffness = 300f, damping = 22f, currentValue = scale.y * mover.sizeDelta.y, valueThreshold = 1f, velocityThreshold = 5f };

            if (!currentlyMoving.ContainsKey(rt))
                currentlyMoving.Add(rt, mover);
        }

        bool done;
        if (mover.stretchy)
        {
            SpringCalculation(mover.setWidth, mover.targetSize.x, delta);
            SpringCalculation(mover.setHeight, mover.targetSize.y, delta);
            float full = mover.moveOntoScreen ? 1f : 0f;
            float x = mover.sizeDelta.x > 0f ? Mathf.Max(0f, mover.setWidth.currentValue / mover.sizeDelta.x) : full;
            float y = mover.sizeDelta.y > 0f ? Mathf.Max(0f, mover.setHeight.currentValue / mover.sizeDelta.y) : full;
            rt.localScale = new Vector3(x, y, 1f);
            done = mover.setWidth.currentValue == mover.targetSize.x && mover.setHeight.currentValue == mover.targetSize.y
                   && mover.setWidth.currentVelocity == 0f && mover.setHeight.currentVelocity == 0f;
        }
        else
        {
            // A background fades in or out over 0.2 s.
            CanvasGroup own = rt.GetComponent<CanvasGroup>();
            float target = mover.moveOntoScreen ? 1f : 0f;
            own.alpha = Mathf.MoveTowards(own.alpha, target, delta / 0.2f);
            done = own.alpha == target;
        }

        float behind = mover.moveOntoScreen ? 0f : 1f;
        foreach (CanvasGroup group in mover.groupsToFade)
        {
            if (group == null)
                continue;
            group.alpha = Mathf.MoveTowards(group.alpha, behind, delta / 0.2f);
            group.interactable = !mover.moveOntoScreen;
            group.blocksRaycasts = !mover.moveOntoScreen;
            done &= group.alpha == behind;
        }

        if (done)
        {
            mover.moverDone = true;
            if (!mover.moveOntoScreen && rt.gameObject.activeSelf)
                rt.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fades the HUD (fadeOutGroup) out, or back in, from where it is; Update_CanvasFadeHandler
    /// runs the fade. A faded HUD takes no clicks.
    /// </summary>
    public void StartFadeCanvas(bool fade)
    {
        currentFade = fadeOutGroup.alpha;
        isFading = fade;
        desiredFade = fade ? 0f : 1f;
        fadeOutGroup.interactable = !fade;
        fadeOutGroup.blocksRaycasts = !fade;
    }

    /// <summary>
    /// The display each entry of the display list moves the window to, in m_Displays' order.
    /// </summary>
    List<DisplayInfo> m_targetWindowLoc => m_Displays;

    /// <summary>
    /// Moves the window onto display at placement and waits for the move (MoveWindowRoutine).
    /// </summary>
    IEnumerator MoveCloseToSpot(DisplayInfo display, Vector2Int placement)
    {
        return MoveWindowRoutine(m_Displays.IndexOf(display), placement);
    }
    #endregion

    #region Camera
    /// <summary>
    /// Orthographic sizes the wheel zooms between; currentZoom is 0 at the nearest, 1 at the
    /// farthest.
    /// </summary>
    const float cameraZoomMin = 4f;
    const float cameraZoomMax = 14f;

    /// <summary>
    /// Moves the camera from the move keys (the Horizontal and Vertical axes) and, when
    /// panCameraWithEdge is on, from the mouse at a screen edge, at cameraMoveSpeed world units a
    /// second; with no input it follows cameraFollowOb while isFollowing. Any input ends the
    /// follow. The camera stays within cameraClampX/cameraClampY (min, max). A camera glide
    /// (movingCam) takes no input.
    /// </summary>
    void CameraMovement(float delta)
    {
        if (movingCam)
            return;

        Vector2 input = new Vector2(GetAxisRaw("Horizontal"), GetAxisRaw("Vertical"));
        if (panCameraWithEdge && applicationFocused && !mouseOutsideGame)
        {
            const float edge = 10f;
            if (mouse_SCRPos.x <= edge) input.x = -1f;
            else if (mouse_SCRPos.x >= Screen.width - edge) input.x = 1f;
            if (mouse_SCRPos.y <= edge) input.y = -1f;
            else if (mouse_SCRPos.y >= Screen.height - edge) input.y = 1f;
        }

        Vector3 pos = cameraTransform.position;
        if (input != Vector2.zero)
        {
            isFollowing = false;
            pos += (Vector3)(input.normalized * (cameraMoveSpeed * delta));
        }
        else if (isFollowing)
        {
            if (cameraFollowOb == null)
            {
                isFollowing = false;
            }
            else
            {
                Vector3 target = cameraFollowOb.position;
                pos = Vector3.Lerp(pos, new Vector3(target.x, target.y, pos.z), 1f - Mathf.Exp(-5f * delta));
            }
        }

        pos.x = Mathf.Clamp(pos.x, cameraClampX.x, cameraClampX.y);
        pos.y = Mathf.Clamp(pos.y, cameraClampY.x, cameraClampY.y);
        if (pos != cameraTransform.position)
            cameraTransform.position = pos;
    }

    /// <summary>
    /// Zooms with the mouse wheel: forward zooms in by zoomSpeed per notch, between cameraZoomMin
    /// and cameraZoomMax.
    /// </summary>
    void CameraZoom(float scrollAmount)
    {
        if (movingCam)
            return;
        float size = Mathf.Clamp(mainCamera.orthographicSize - scrollAmount * zoomSpeed, cameraZoomMin, cameraZoomMax);
        mainCamera.orthographicSize = size;
        currentZoom = Mathf.InverseLerp(cameraZoomMin, cameraZoomMax, size);
    }

    /// <summary>
    /// The camera follows target (an animal's follow button); the same target again stops it.
    /// </summary>
    public void FollowObject(Transform target)
    {
        if (isFollowing && cameraFollowOb == target)
        {
            isFollowing = false;
            cameraFollowOb = null;
            return;
        }
        cameraFollowOb = target;
        isFollowing = target != null;
    }

    /// <summary>
    /// The menu camera's size (OrthoAdjust): a window narrower than 16:9 is given a larger size,
    /// so the menu scene keeps its width.
    /// </summary>
    void OrthoAdjustMenu(float size, bool instant)
    {
        float aspect = (float)Screen.width / Mathf.Max(1, Screen.height);
        const float wide = 16f / 9f;
        OrthoAdjust(aspect < wide ? size * wide / aspect : size, instant);
    }

    /// <summary>
    /// A point just outside the camera's view (left, bottom or right), where butterflies fly in
    /// from.
    /// </summary>
    Vector2 GetOffScreenPosition()
    {
        Vector3 bottomLeft = mainCamera.ScreenToWorldPoint(Vector3.zero);
        Vector3 topRight = mainCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0f));
        return GetRandomPointOutsideStaple(topRight.y, bottomLeft.y, bottomLeft.x, topRight.x, out OutsideSide _);
    }
    #endregion

    #region Tools
    /// <summary>
    /// Takes up or puts down the axe, which buys land: build and destruction modes and the sickle
    /// are put away first.
    /// </summary>
    public void Enable_AxeTool()
    {
        bool enable = !axeTool;
        ResetBuildingsNTools();
        axeTool = enable;
        SelectTool(axeToolImage, axeTool);
        axeToolParentObject.SetActive(axeTool);
        if (axeTool && !tutorial_axeExpandDone)
            Enable_Tutorial_AxeExpand(true);
    }

    /// <summary>
    /// Takes up or puts down the sickle, which harvests: build and destruction modes and the axe
    /// are put away first.
    /// </summary>
    public void Enable_SickleTool()
    {
        bool enable = !sickleTool;
        ResetBuildingsNTools();
        sickleTool = enable;
        SelectTool(sickleToolImage, sickleTool);
        sickleToolParentObject.SetActive(sickleTool);
        if (sickleTool && !tutorial_sickleHarvestDone)
            Enable_Tutorial_SickleHarvest(true);
    }

    public void DisableAxeNSickle()
    {
        axeTool = false;
        sickleTool = false;
        SelectTool(axeToolImage, false);
        SelectTool(sickleToolImage, false);
        axeToolParentObject.SetActive(false);
        sickleToolParentObject.SetActive(false);
    }

    /// <summary>
    /// Before a seed or building is picked up: build and destruction modes end and the tools are
    /// put away.
    /// </summary>
    void ResetBuildingsNTools()
    {
        if (buildMode)
        {
            buildMode = false;
            CheckBuildMode();
        }
        if (destructionMode)
        {
            destructionMode = false;
            CheckDestructionMode();
            SelectTool(destructionToolImage, false);
        }
        DisableAxeNSickle();
    }

    /// <summary>
    /// The held seed or building shows at the cursor (CursorHandler.heldSpr), except over the UI,
    /// while an animal or worker is carried and in build or destruction mode. It grows in when
    /// shown and is smaller where it cannot be placed.
    /// </summary>
    void CursorShowHeldItem(float delta)
    {
        if (cursor == null)
            return;
        SpriteRenderer held = cursor.heldSpr;
        Sprite sprite = buildingToPlace != null ? buildingToPlace.sprite
            : plantToPlant != null && plantToPlant.itemRef != null ? plantToPlant.itemRef.displaySprite : null;
        bool show = sprite != null && !mouseOverUI && !holdingAnimalOrGuy && !buildMode && !destructionMode;
        GameObject heldOb = held.gameObject;
        if (!show)
        {
            if (heldOb.activeSelf)
                heldOb.SetActive(false);
            cursorHeldSprWasHidden = true;
            return;
        }

        if (held.sprite != sprite)
            held.sprite = sprite;
        if (!heldOb.activeSelf)
            heldOb.SetActive(true);
        if (cursorHeldSprWasHidden)
        {
            cursorHeldSprWasHidden = false;
            currentHeldPlacableScale = 0f;
        }
        targetHeldPlacableScale = placable ? 1f : 0.7f;
        currentHeldPlacableScale = Mathf.MoveTowards(currentHeldPlacableScale, targetHeldPlacableScale, 5f * delta);
        held.transform.localScale = Vector3.one * currentHeldPlacableScale;
    }

    /// <summary>
    /// The tile highlighter glides to the hovered cell's centre, grows back to full size over
    /// 0.15 s after each tile change (CheckTileChange_Inner restarts it at 0.8) and is shown only
    /// over the farm and not over the UI.
    /// </summary>
    void HighlighterPolish(Vector3 cellPos, float delta)
    {
        if (highlightRender == null)
            highlightRender = highlighterObject.GetComponent<SpriteRenderer>();

        targetHighlightPos = cellPos;
        currentHighlightPos = Vector2.Lerp(currentHighlightPos, targetHighlightPos, 1f - Mathf.Exp(-30f * delta));
        highlighterObject.transform.position = new Vector3(currentHighlightPos.x, currentHighlightPos.y, highlighterObject.transform.position.z);

        targetHighScale = 1f;
        highScaleTimer += delta;
        currentHighScale = Mathf.Lerp(0.8f, targetHighScale, EaseOutCubic(Mathf.Clamp01(highScaleTimer / 0.15f)));
        highlighterObject.transform.localScale = Vector3.one * currentHighScale;

        targetHighFade = hoveredData != null && !mouseOverUI ? 1f : 0f;
        currentHighFade = Mathf.MoveTowards(currentHighFade, targetHighFade, 6f * delta);
        Color color = highlightRender.color;
        color.a = currentHighFade;
        highlightRender.color = color;
    }
    #endregion

    #region Easing
    public static float EaseInCubic(float t) => t * t * t;

    public static float EaseOutCubic(float t) => 1f - (1f - t) * (1f - t) * (1f - t);

    public static float EaseInQuart(float t) => t * t * t * t;

    public static float EaseOutQuart(float t) => 1f - (1f - t) * (1f - t) * (1f - t) * (1f - t);

    public static float EaseOutSine(float t) => (float)Math.Sin(t * Math.PI / 2);

    /// <summary>
    /// Pulls back below 0 before rising and overshoots past 1 before settling.
    /// </summary>
    public static float EaseInOutBack(float t)
    {
        const float c2 = 1.70158f * 1.525f;
        return t < 0.5f
            ? (2f * t) * (2f * t) * ((c2 + 1f) * 2f * t - c2) / 2f
            : ((2f * t - 2f) * (2f * t - 2f) * ((c2 + 1f) * (2f * t - 2f) + c2) + 2f) / 2f;
    }

    public static float EaseInOutBounce(float t)
    {
        return t < 0.5f ? (1f - EaseOutBounce(1f - 2f * t)) / 2f : (1f + EaseOutBounce(2f * t - 1f)) / 2f;
    }

    static float EaseOutBounce(float t)
    {
        const float n1 = 7.5625f;
        const float d1 = 2.75f;
        if (t < 1f / d1) return n1 * t * t;
        if (t < 2f / d1) { t -= 1.5f / d1; return n1 * t * t + 0.75f; }
        if (t < 2.5f / d1) { t -= 2.25f / d1; return n1 * t * t + 0.9375f; }
        t -= 2.625f / d1;
        return n1 * t * t + 0.984375f;
    }

    /// <summary>
    /// 0 to 1 and back over t in 0..1: a parabola rises to 1 at riseEnd, it holds 1 until
    /// fallStart, and a parabola falls back to exactly 0 at t = 1.
    /// </summary>
    float ParabolicPlateau(float t, float riseEnd, float fallStart)
    {
        if (t < riseEnd)
        {
            float r = 1f - t / riseEnd;
            return 1f - r * r;
        }
        if (t <= fallStart)
            return 1f;
        float f = (t - fallStart) / (1f - fallStart);
        return 1f - f * f;
    }
    #endregion
}
