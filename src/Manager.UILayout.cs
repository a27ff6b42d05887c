/*
 * Lays out the sidebar UI: the pull tabs on the little guy slots, tutorial panel fitting, tool
 * highlighting, safe-area checks and the menu slide animations. CheckPullTabFellasSlot compares
 * the scrollbar handle with the first slot's right edge and calls CheckPastRightSideAdjustment
 * only when that state or the slot count changes; the adjustment sets the open position that
 * OpenPullTabs toggles to. MenuSlideIn and MenuSlideOut each move the top offset of
 * tabHolderObject by one step per call and share cacheSlide, slideTimer, slideSpeed and
 * sideBarSliding, cancelling their own invocations when they arrive. CheckUIStuffUponChange
 * restarts whichever slide matches menuOpen.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Michsky.MUIP;


using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public partial class Manager : MonoBehaviour
{
    void CheckPullTabFellasSlot()
    {
        LittleGuySlots slot = littleGuySlots != null && littleGuySlots.Count > 0 ? littleGuySlots[0] : null;
        if (slot == null) { return; }
        
        
        RectTransform slotRT;
        slotRT = slot.slotRect;
        if (slotRT == null) { return; }

        // World corners come back as bottom-left, top-left, top-right, bottom-right, so corners[3]
        // is the slot's right edge, and after the array is reused corners[0] is the handle's left
        // edge.
        Vector3[] corners = new Vector3[4];
        slotRT.GetWorldCorners(corners);
        Vector3 right = corners[3];

        //first get our scroll handler
        littleGuyMenuScrollbar.scrollbar.handleRect.GetWorldCorners(corners);
        Vector3 handleStart = corners[0];

        // The slots count as past the right side when the handle starts left of the first slot's
        // right edge; the layout is rebuilt only when that state or the slot count changes, and
        // tabCountLastCheck holds that count.
        if (handleStart.x < right.x)
        {
            if (!fellasFocusPastRightSide || tabCountLastCheck != littleGuySlots.Count) { CheckPastRightSideAdjustment(slotRT, true); }
            fellasFocusPastRightSide = true;
        }
        else
        {
            if (fellasFocusPastRightSide || tabCountLastCheck != littleGuySlots.Count) { CheckPastRightSideAdjustment(slotRT, false); }
            fellasFocusPastRightSide = false;
        }
    }

    /// <summary>
    /// Walks every slot and recounts tabCountLastCheck. Each slot either shows its pull tab, with
    /// the focus group moved onto the tab and both masks pulled in, or hides the tab and puts
    /// everything back. Child 0 is used as the content and child 2 as the container holding PullTab
    /// and FocusGroup.
    /// </summary>
    void CheckPastRightSideAdjustment(RectTransform firstSlot, bool isPassed)
    {
        float xR = 0f;

        tabCountLastCheck = 0;

        foreach (LittleGuySlots slotSet in littleGuySlots)
        {
            tabCountLastCheck++;

            RectTransform slotRT = slotSet.slotRect;
            RectTransform contentRT = slotRT.GetChild(0) as RectTransform;
            RectTransform additional = slotRT.GetChild(2) as RectTransform;

            // The references are looked up once and cached on the slot, so the click listener is
            // added only the first time a slot is seen.
            if (slotSet.pullTabRef == null)
            {
                Transform pullTabTransform = additional.Find("PullTab");
                slotSet.pullTabRef = pullTabTransform as RectTransform;
                pullTabTransform.GetComponent<Button>().onClick.AddListener(delegate { OpenPullTabs(); });
            }

            if(slotSet.focusGroupRef == null)
            {
                Transform focusGroupTransform = additional.Find("FocusGroup");
                slotSet.focusGroupRef = focusGroupTransform as RectTransform;
            }

            if (isPassed == true)
            {
                // xR comes from the width of the first slot's focus group and is reused for every
                // slot: a width of 120 puts pullTabOpenPos 120 left of pullTabStartPos and insets
                // both masks by 120 on the right.
                if (slotRT == firstSlot)
                {
                    RectTransform focusGroupRT = slotSet.focusGroupRef.GetChild(0) as RectTransform;
                    xR = focusGroupRT.sizeDelta.x;
                    pullTabOpenPos = pullTabStartPos + new Vector2(-xR, 0);
                }
                //get my tab
                RectTransform pullTabRef_RT = slotSet.pullTabRef;
                //and move it to proper pos
                pullTabRef_RT.anchoredPosition = pullTabStartPos;
                //make it active
                GameObject tabRef_OB = pullTabRef_RT.gameObject;
                if (tabRef_OB.activeSelf == false) { tabRef_OB.SetActive(true); }

                //and move the focus group overlay so it can cover the right side
                RectTransform focusRef_RT = slotSet.focusGroupRef;
                // Parenting the focus group to the pull tab makes it move with the tab, and
                // SetAsLastSibling draws it above the tab's other children.
                if (focusRef_RT.parent != pullTabRef_RT)
                {
                    focusRef_RT.SetParent(pullTabRef_RT);
                }
                focusRef_RT.SetAsLastSibling();

                //move the mask so you can see the right side through it
                additional.offsetMax = new Vector2(-xR, additional.offsetMax.y);
                contentRT.offsetMax = new Vector2(-xR, contentRT.offsetMax.y);
            }
            else
            {
                //get my tab
                RectTransform pullTabRef_RT = slotSet.pullTabRef;
                //and move it to proper pos
                pullTabRef_RT.anchoredPosition = pullTabStartPos;
                //hide it
                GameObject tabRef_OB = pullTabRef_RT.gameObject;
                if (tabRef_OB.activeSelf == true) { tabRef_OB.SetActive(false); }

                //undo it all
                RectTransform focusRef_RT = slotSet.focusGroupRef;
                // The focus group goes back to its container and the right insets return to zero,
                // so a later pass starts from the plain layout.
                if (focusRef_RT.parent != additional)
                {
                    focusRef_RT.SetParent(additional);
                }
                focusRef_RT.SetAsLastSibling();

                //reset the mask
                additional.offsetMax = new Vector2(0, additional.offsetMax.y);
                contentRT.offsetMax = new Vector2(0, contentRT.offsetMax.y);
            }
        }
    }

    /// <summary>
    /// Flips every slot's tab between the open and start positions; all tabs share one position, so
    /// they move together.
    /// </summary>
    public void OpenPullTabs()
    {
        pullTabOpen = !pullTabOpen;
        //get pos
        Vector2 p = pullTabOpen ? pullTabOpenPos : pullTabStartPos;
        //do for all slots
        foreach (LittleGuySlots slotSet in littleGuySlots)
        {
            if (slotSet == null || slotSet.slotRef == null) { continue; }
            slotSet.pullTabRef.anchoredPosition = p;
        }
    }

    //help text in a single place
    void AdjustTutorialSizes(bool reset = false)
    {
        // With reset, each panel goes back to a 1.05 scale. Otherwise each panel is shrunk and
        // clamped to the main canvas, with margins of 70 for the journal and recipe menus, 30 for
        // the axe tutorial and the default 50 for the rest. Fitting multiplies the current scale,
        // so a reset restores the starting scale before the next fit.
        RectTransform rt;
        //journal and ecipe menu
        rt = journalMenuMain;
        if (rt != null) {
            if (reset) { rt.localScale = Vector3.one * 1.05f; }
            else { FitRectTransformToCanvas(rt, mainCanvasTransform, 70); }
        }
        rt = recipeMenuMain;
        if (rt != null) {
            if (reset) { rt.localScale = Vector3.one * 1.05f; }
            else { FitRectTransformToCanvas(rt, mainCanvasTransform, 70); }
        }
        //tool tutorials
        if (tut_AxeExpandOb.transform.GetChild(0).TryGetComponent<RectTransform>(out RectTransform axeExpandRT))
        {
            if (reset) { axeExpandRT.localScale = Vector3.one * 1.05f; }
            else { FitRectTransformToCanvas(axeExpandRT, mainCanvasTransform, 30); }
        }
        if (tut_SickleHarvestOb.transform.GetChild(0).TryGetComponent<RectTransform>(out RectTransform sickleHarvestRT))
        {
            if (reset) { sickleHarvestRT.localScale = Vector3.one * 1.05f; }
            else { FitRectTransformToCanvas(sickleHarvestRT, mainCanvasTransform); }
        }
        if (tut_BuildMoveOb.transform.GetChild(0).TryGetComponent<RectTransform>(out RectTransform buildMoveRT))
        {
            if (reset) { buildMoveRT.localScale = Vector3.one * 1.05f; }
            else { FitRectTransformToCanvas(buildMoveRT, mainCanvasTransform); }
        }
        if (tut_BuildDestructionOb.transform.GetChild(0).TryGetComponent<RectTransform>(out RectTransform buildKillRT))
        {
            if (reset) { buildKillRT.localScale = Vector3.one * 1.05f; }
            else { FitRectTransformToCanvas(buildKillRT, mainCanvasTransform); }
        }
        Transform harvestTrans = tut_MarkForHarvestOb.transform.GetChild(0);
        if (harvestTrans.TryGetComponent<RectTransform>(out RectTransform harvestRT))
        {
            if (reset) { harvestRT.localScale = Vector3.one * 1.05f; }
            else { FitRectTransformToCanvas(harvestRT, mainCanvasTransform); }
        }
        if (tut_FishingMinigamePart2Ob.transform.GetChild(0).TryGetComponent<RectTransform>(out RectTransform fishMinigamePart2RT))
        {
            if (reset) { fishMinigamePart2RT.localScale = Vector3.one * 1.05f; }
            else { FitRectTransformToCanvas(fishMinigamePart2RT, mainCanvasTransform); }
        }
        Transform markHarvestTuturialBubbleThing = tut_MarkForHarvestOb.transform.GetChild(0);
        if (markHarvestTuturialBubbleThing.TryGetComponent<RectTransform>(out RectTransform markHarvestRT))
        {
            if (reset) { markHarvestRT.localScale = Vector3.one * 1.05f; }
            else { FitRectTransformToCanvas(markHarvestRT, mainCanvasTransform); }
        }
    }

    /// <summary>
    /// Selecting any tool other than the area plant button clears every other highlighted tool
    /// except that button. With area plant and hoe selected, choosing axe leaves area plant and
    /// axe.
    /// </summary>
    public void SelectTool(Image image, bool active)
    {
        if (ap_areaPlantButtonImage == null) { ap_areaPlantButtonImage = ap_areaPlantButton.GetComponent<Image>(); }

        if (active)
        {
            if (!selectedTools.Contains(image))
            {
                // Iterating a copy lets entries be removed from selectedTools inside the loop.
                List<Image> copyList = new List<Image>(selectedTools);
                //so we don't just randomly get deselected
                //and it's also so we don't bork the actual cursor tip stuff
                if (image != ap_areaPlantButtonImage && copyList != null && copyList.Count > 0)
                {
                    foreach (Image tempImage in copyList)
                    {
                        if (tempImage != ap_areaPlantButtonImage)
                        {
                            tempImage.color = ui_baseColor;
                            selectedTools.Remove(tempImage);
                        }
                    }
                }

                image.color = ui_highlightedColor;
                selectedTools.Add(image);
            }
        }
        else
        {
            if (selectedTools.Contains(image))
            {
                image.color = ui_baseColor;
                selectedTools.Remove(image);
            }
        }
    }

    //utility for change
    void FitRectTransformToCanvas(RectTransform rt, RectTransform canvas, float marginPx = 50f, bool clampPosition = true)
    {
        // Find canvas to adjust scale by scaleFactor if possible.
        Canvas cnv = canvas.GetComponent<Canvas>();
        // The margin is given in screen pixels; for a root canvas it is divided by scaleFactor to
        // get canvas units, so 50 px at a scale factor of 2 becomes 25.
        float canvasDpiScale = cnv != null && cnv.isRootCanvas ? (marginPx / cnv.scaleFactor) : marginPx;

        Vector3[] corners = new Vector3[4];
        Vector2[] local2 = new Vector2[4];

        // The four world corners are brought into canvas space and reduced to a bounding box,
        // which also covers rotated panels.
        rt.GetWorldCorners(corners);
        for (int i = 0; i < 4; ++i)
        {
            local2[i] = (Vector2)canvas.InverseTransformPoint(corners[i]);
        }

        Vector2 minL = local2[0], maxL = local2[0];
        for (int i = 1; i < 4; ++i)
        {
            minL = Vector2.Min(minL, local2[i]);
            maxL = Vector2.Max(maxL, local2[i]);
        }

        float width = maxL.x - minL.x;
        float height = maxL.y - minL.y;

        // Available space never drops below 1 unit. On a 1920 by 1080 canvas with a margin of 50,
        // availW is 1820, so a panel 2000 wide gets a scale of 0.91, and no panel is ever scaled
        // above 1.
        float availW = Mathf.Max(1f, canvas.rect.width - 2f * canvasDpiScale);
        float availH = Mathf.Max(1f, canvas.rect.height - 2f * canvasDpiScale);

        //only scale down, only up to 1 at max
        float scale = Mathf.Min(1f, availW / width, availH / height);

        if (scale < 1f)
        {
            Vector3 curScale = rt.localScale;
            rt.localScale = new Vector3(curScale.x * scale, curScale.y * scale, curScale.z);

            // Bounds are measured again after the scale change so the clamp works on the new size.
            rt.GetWorldCorners(corners);
            for (int i = 0; i < 4; ++i) local2[i] = (Vector2)canvas.InverseTransformPoint(corners[i]);
            minL = local2[0]; maxL = local2[0];
            for (int i = 1; i < 4; ++i) { minL = Vector2.Min(minL, local2[i]); maxL = Vector2.Max(maxL, local2[i]); }
        }

        if (!clampPosition) return;

        // The allowed area is the canvas rect inset by the margin, and each side that crosses it
        // adds a correcting offset: a left edge at -1000 against a minX of -910 moves the panel
        // right by 90.
        float minX = canvas.rect.xMin + canvasDpiScale;
        float maxX = canvas.rect.xMax - canvasDpiScale;
        float minY = canvas.rect.yMin + canvasDpiScale;
        float maxY = canvas.rect.yMax - canvasDpiScale;

        Vector2 offset = Vector2.zero;

        //left check
        if (minL.x < minX) offset.x += (minX - minL.x);

        //right check
        if (maxL.x > maxX) offset.x -= (maxL.x - maxX);

        //bottom check
        if (minL.y < minY) offset.y += (minY - minL.y);

        //top check
        if (maxL.y > maxY) offset.y -= (maxL.y - maxY);

        if (offset != Vector2.zero)
        {
            //turn canvas unit offset into world, then into parent's local.
            Vector3 worldOffset = canvas.TransformVector(offset);
            // The canvas-space offset becomes a world vector and then a vector in the parent's
            // local space, so the shift comes out right whatever scaling the parents carry.
            Vector3 parentLocalOffset = rt.parent.InverseTransformVector(worldOffset);
            rt.localPosition += parentLocalOffset;
        }
    }


    public static bool HasDisplayCutout()
    {
        return Screen.cutouts != null && Screen.cutouts.Length > 0;
    }

    public static bool HasSafeAreaInset()
    {
        // Also stores the safe area in the static safeArea field; a non-zero origin or a size
        // smaller than the screen counts as an inset.
        safeArea = Screen.safeArea;

        // This is a good cross-platform check for a visible inset (notch, punch-hole, dynamic island etc.)
        if (safeArea.x > 0f || safeArea.y > 0f) return true;
        if (safeArea.width < Screen.width) return true;
        if (safeArea.height < Screen.height) return true;

        return false;
    }

    void CheckUIStuffUponChange()
    {
        // Runs the matching slide step at once, then replaces any pending invocation with one due
        // about two frames later, so repeated changes don't stack calls.
        if (menuOpen)
        {
            SlideInMenu();
            if (IsInvoking(slideInMenu)) { CancelInvoke(slideInMenu); }
            Invoke(slideInMenu, Time.deltaTime * 2);
        }
        else
        {
            SlideOutMenu();
            if (IsInvoking(slideOutMenu)) { CancelInvoke(slideOutMenu); }
            Invoke(slideOutMenu, Time.deltaTime * 2);
        }

        AdjustPopupMenuMain();

        if (!started) { OrthoAdjustMenu(10f, true); }
    }

    /// <summary>
    /// For a vertical strip, the slid-in height stays at least 838 units or 40 percent of the
    /// holder height below the top: a height of 2400 gives 2400 - 960 = 1440, and 1600 gives 1600 -
    /// 838 = 762. Other strip types use a fixed 242, and x is fixed.
    /// </summary>
    public Vector2 menuSlideInPos()
    {
        Vector2 refSize = resizeUIMainHolder.rect.size;

        bool AboveThreshold = currentStripType == StripType.Vertical;
        bool cases = false;

        const float minOffset = 838f;
        float offsetMax = Mathf.Max(minOffset, refSize.y * 0.4f);

        return new Vector3(-534.5699f, AboveThreshold ? refSize.y - (offsetMax + (cases ? refSize.y * 0.1f : 0)) : 242, 0);
    }

    void MenuSlideIn()
    {
        bool aboveThreshold = currentStripType == StripType.Vertical;

        Vector2 menuSlideInPos_ = menuSlideInPos();
        // The goal is negated because it is applied to offsetMax.y of the tab holder.
        float slideGoal = -menuSlideInPos_.y;

        if (cacheSlide == false)
        {
            cacheSlide = true;
            cacheSlidePos = -menuSlideInPos_.y;
        }

        // Steps by fixedDeltaTime, not frame time; slideSpeed is raised here and eased back down
        // to baseSlideSpeed by MenuSlideOut.
        float delta = Time.fixedDeltaTime;

        dp_descriptionPopupActive = false;
        dp_set = false;

        slideSpeed += (delta * baseSlideSpeed * 2);
        RectTransform rt = tabHolderObject;

        if (rt == null) { Debug.LogError("Error : MenuSlideIn(), buttonListObject.rect == null"); return; }

        // Horizontal layouts anchor the progress holder to the bottom-left corner, vertical ones
        // to the bottom-right.
        if (!aboveThreshold)
        {
            progressHolderToMove.anchorMax = Vector2.zero;
            progressHolderToMove.anchorMin = Vector2.zero;
            progressHolderToMove.anchoredPosition = new Vector2(6f, -781 + progressGoalHeightAdjust);
            //progressbar brain icon
            taskBrainButton.anchoredPosition = new Vector2(-46.8f, 503 + progressGoalHeightAdjust);
        }
        else
        {
            progressHolderToMove.anchorMax = new Vector2(1, 0);
            progressHolderToMove.anchorMin = new Vector2(1, 0);
            progressHolderToMove.anchoredPosition = new Vector2(0, 0 + progressGoalHeightAdjust);
            //progressbar brain icon
            taskBrainButton.anchoredPosition = new Vector2(-46.8f, 503 + progressGoalHeightAdjust);
        }

        Vector2 newPos = rt.offsetMax;

        slideTimer += delta;
        // The ease input reaches 1 once slideTimer hits 0.18 seconds, which is nine calls at a
        // 0.02 fixed step.
        newPos.y = FastLerp(newPos.y, slideGoal, EaseInQuart(slideTimer / 0.18f));
        rt.offsetMax = newPos;

        // Within half a unit the slide counts as done: the timer and cache are reset and further
        // invocations of this method are cancelled.
        if (Mathf.Abs(newPos.y - slideGoal) < 0.5f)
        {
            slideTimer = 0f;
            sideBarSliding = false;
            cacheSlide = false;
            scrollHappened = true;
            CancelInvoke("MenuSlideIn");
        }
        scrollHappened = true;
    }

    void MenuSlideOut()
    {
        // Slides the tab holder fully out by moving its top offset toward minus the holder height
        // at a steady rate.
        Vector2 refSize = resizeUIMainHolder.rect.size;

        if (cacheSlide == false)
        {
            cacheSlide = true;
            cacheSlidePos = -refSize.y;
        }

        float delta = Time.fixedDeltaTime;
        float slideGoal = -refSize.y;

        // Speed left over from sliding in decays by 2.5 times baseSlideSpeed per second and stops
        // at baseSlideSpeed; with a base of 400 that is 20 per call at a 0.02 step.
        if (slideSpeed > baseSlideSpeed)
        {
            slideSpeed -= delta * (baseSlideSpeed * 2.5f);
            if (slideSpeed <= baseSlideSpeed) { slideSpeed = baseSlideSpeed; }
        }

        dp_descriptionPopupActive = false;
        dp_set = false;

        RectTransform rt = tabHolderObject;

        if (rt == null) { Debug.LogError("Error : MenuSlideOut(), buttonListObject.rect == null"); return; }


        if (currentStripType != StripType.Vertical)
        {
            progressHolderToMove.anchorMax = new Vector2(1, 0);
            progressHolderToMove.anchorMin = new Vector2(1, 0);
            progressHolderToMove.anchoredPosition = new Vector2(0, 100 + progressGoalHeightAdjust);
            //progressbar brain icon
            taskBrainButton.anchoredPosition = new Vector2(-46.8f, 603 + progressGoalHeightAdjust);
        }
        else
        {
            progressHolderToMove.anchorMax = new Vector2(1, 0);
            progressHolderToMove.anchorMin = new Vector2(1, 0);
            progressHolderToMove.anchoredPosition = new Vector2(0, 0 + progressGoalHeightAdjust);
            //progressbar brain icon
            taskBrainButton.anchoredPosition = new Vector2(-46.8f, 503 + progressGoalHeightAdjust);
        }

        Vector2 newPos = rt.offsetMax;

        // MoveTowards never overshoots, so the holder lands exactly on the goal; at a slideSpeed
        // of 400 and a 0.02 step it moves 12 units per call.
        newPos.y = Mathf.MoveTowards(newPos.y, slideGoal, slideSpeed * 1.5f * delta);
        rt.offsetMax = newPos;

        // Finishing also marks the sidebar closed and clears the forced slide flag.
        if (Mathf.Abs(newPos.y - slideGoal) < 0.5f)
        {
            mm_ForceSlideSidebar = false;
            sideBarOpen = false;
            sideBarSliding = false;
            cacheSlide = false;
            CancelInvoke("MenuSlideOut");
        }
    }

    public void MouseHoverResizeTab_Enable() { resizingTabHovered = true; }
    public void MouseHoverResizeTab_Disable() { resizingTabHovered = false; }

}
