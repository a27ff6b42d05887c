/*
 * Gives a UI element hover behaviour. Pointer enter and exit call Hover and UnHover, which set
 * flags and references on the shared Manager (description popup, shop hover, camera moves,
 * slide-in menu) and on CursorHandler. Hover and UnHover only set targets. FixedUpdate then eases
 * the wiggle rotation, the springy pop-in scale and the CanvasGroup alpha toward those targets
 * each physics tick, and the HoverScale coroutine steps localScale toward targetScale. Hovering an
 * inventory slot first unhovers the previous one, which is kept in a static field. If the object
 * is disabled or destroyed while hovered, UnHover runs so the Manager flags are cleared.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Random = UnityEngine.Random;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using System;
using NotificationSystem;
using Quaternion = UnityEngine.Quaternion;
using Rect = UnityEngine.Rect;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public class ButtonHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    /// <summary>
    /// FixedUpdate moves the CanvasGroup alpha toward fadeValue when not hovered, and toward
    /// fadeHighValue when hovered or when fadeToggled is true.
    /// </summary>
    [Range(0, 1)] public float fadeValue = 0.5f;
    [Range(0, 1)] public float fadeHighValue = 1f;
    /// <summary>
    /// Target Z rotation for the wiggle spring while hovered; UnHover sets the target back to 0.
    /// </summary>
    [Range(0.35f, 15)] public float wiggleStrength = 8f;
    public bool isInWorldCanvas = false;
    public KeyID id;
    public TMP_Text textRef;

    public string hoverText = "";
    public Manager.DPForceSide forceDir;
    public bool ignoreNoise;
    /// <summary>
    /// Fractional growth on hover: targetScale = baseScale * (1 + scaleTarget), so 0.15 on (1,1,1)
    /// gives (1.15,1.15,1.15). Zero turns hover scaling off, and the value also sets the step size
    /// in HoverScale.
    /// </summary>
    public float scaleTarget = 0.15f;
    /// <summary>
    /// Delay after UnHover before HoverScale starts shrinking; with 0.02 s ticks, 0.08 is about
    /// four ticks.
    /// </summary>
    private float waitTime = 0.08f;
    [Space(20f)]
    public bool fade;
    public bool hasWiggle;
    public Sprite baseSprite;
    public Sprite hoveredSprite;
    public bool swapSpriteOnHover;
    public bool enableObjectOnHover;
    public GameObject objectToEnable;

    // ---- SPRINGY UI BITES ----
    public bool enableSpringy = false;
    /// <summary>
    /// Springs that drive objectToEnable's X and Y scale from 60% of enableBaseSize up to full
    /// size; springSet becomes true on the first Hover and gates this work in FixedUpdate.
    /// </summary>
    private Manager.SpringValue enableSpringX;
    private Manager.SpringValue enableSpringY;
    private Vector2 enableBaseSize;
    private bool springSet = false;
    // --------------------------------
    [ReadOnly] public Vector3 currentScale;
    [ReadOnly] public Vector3 targetScale;
    [ReadOnly] public Vector3 baseScale;
    [ReadOnly] public bool currentlyScaling;
    /// <summary>
    /// hovered and unhovered are always set as opposites by Hover and UnHover; while unhovered is
    /// true, HoverScale waits waitTime before moving.
    /// </summary>
    [ReadOnly] public bool hovered;
    [ReadOnly] public bool unhovered;

    [Header("Notification Shop Stuff")]
    [ReadOnly] public bool shopButton;
    [ReadOnly] public bool notification_Building;
    [ReadOnly] public Item notification_ItemRef;
    [ReadOnly] public BuildingData notification_BuildingRef;
    /// <summary>
    /// Holds the return value of ShopNotificationRemove; once it is true, later hovers skip that
    /// call.
    /// </summary>
    private bool alreadyInteractedFirstTime;

    public bool shopSlotForHoverCheck = false;
    public ShopSlotRefHolder shopRef;

    public bool progressButton;
    public ProgressRefHolder refHolder;
    public bool middleMenuSlider;
    public bool littlePersonCreatorCanvas;
    public bool littlePersonButton;
    public bool enableUIOnHover;
    /// <summary>
    /// True when uiToEnableOnHover was already active at Hover, so UnHover leaves it on; UnHover
    /// always resets it to false.
    /// </summary>
    bool wasAlreadyEnabled;
    public GameObject uiToEnableOnHover;
    /// <summary>
    /// Reset to 0 by each Hover and UnHover; HoverScale adds 0.02 per tick and compares the total
    /// against waitTime.
    /// </summary>
    float pauseTimer;

    private Manager manager;

    /// <summary>
    /// Wiggle spring, created lazily in FixedUpdate; springTarget is wiggleStrength while hovered
    /// and 0 otherwise.
    /// </summary>
    Manager.SpringValue spring;
    private float springTarget; 

    /// <summary>
    /// Fetched from this GameObject the first time the fade code needs it.
    /// </summary>
    public CanvasGroup render;

    private Image imag;

    public bool isFarmNameChangerUI;
    public bool moveCameraOnHover;
    public Vector3 cameraWorldPosOfHover;

    public string destroyHover_buildingName;
    public bool destroyHover_hoverCheckMenu;

    public Translator translatorToReloadUponHover;

    /// <summary>
    /// hovering is set before Hover's early returns, so OnDisable and OnDestroy still call UnHover.
    /// disableDestroy stops UnHover from starting HoverScale while the object is being disabled or
    /// destroyed.
    /// </summary>
    bool hovering;
    bool disableDestroy;

    public bool inventorySlot = false;
    public bool inventoryHoverItem = false;
    public bool ignoreClickCheck = false;

    public GameObject inventorySellUnderlayOb;
    /// <summary>
    /// Shared by all instances; Hover on an inventory slot unhovers the slot stored here if it is a
    /// different one.
    /// </summary>
    public static ButtonHover lastTouchedInventorySlot;

    /// <summary>
    /// OnPointerClick invokes the onClick of this slot's buttonToInvokeOnClickOfAboveHover.
    /// </summary>
    public ButtonHover belowSlotToHoverAtSameTime;
    public Button buttonToInvokeOnClickOfAboveHover;

    public MonoBehaviour buildingRef;

    /// <summary>
    /// While true, the fade target stays at fadeHighValue even when not hovered.
    /// </summary>
    [ReadOnly]
    public bool fadeToggled = false;
    [ReadOnly]
    public bool ignoreFadeIgnore = false;
    /// <summary>
    /// Flips fadeToggled unless buildingRef is a CookingPot, JuiceBarrel, Oven, Windmill,
    /// FermentationRock or UsefulBarrel whose producing flag is true; in that case it returns with
    /// no change. A null buildingRef, a building of any other type, or ignoreFadeIgnore set to true
    /// always toggles.
    /// </summary>
    public void ToggleFadeForce()
    {
        if (!ignoreFadeIgnore && buildingRef != null)
        {
            var asCookingPot = buildingRef as CookingPot;
            if (asCookingPot != null) 
            { 
                if (asCookingPot.producing) return; 
            }
            var asJuiceBarrel = buildingRef as JuiceBarrel;
            if (asJuiceBarrel != null)
            {
                if (asJuiceBarrel.producing) return;
            }
            var asOven = buildingRef as Oven;
            if (asOven != null)
            {
                if (asOven.producing) return;
            }
            var asWindmill = buildingRef as Windmill;
            if (asWindmill != null)
            {
                if (asWindmill.producing) return;
            }
            var asFermentationRock = buildingRef as FermentationRock;
            if (asFermentationRock != null)
            {
                if (asFermentationRock.producing) return;
            }
            var asUsefulBarrel = buildingRef as UsefulBarrel;
            if (asUsefulBarrel != null)
            {
                if (asUsefulBarrel.producing) return;
            }
        }

        
        fadeToggled = !fadeToggled;
    }

    /// <summary>
    /// Returns true only on the call that finds manager null and assigns it, preferring
    /// Manager.instance over a scene search. UnHover uses this to bail out on that first lookup.
    /// </summary>
    bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = (Manager.instance != null) ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }

        return false;
    }

    private Transform tTransform;

    /// <summary>
    /// Caches the transform, records the starting localScale as the base for hover scaling, and
    /// takes the Image's current sprite as baseSprite if none is assigned, so UnHover can restore
    /// it.
    /// </summary>
    private void Awake()
    {
        tTransform = transform;
        currentScale = tTransform.localScale;
        baseScale = currentScale;

        imag = GetComponent<Image>();
        if (baseSprite == null && imag != null)
        {
            baseSprite = imag.sprite;
        }
    }

    private float prevSpringVal;
    private float prevSpringXVal;
    private float prevSpringYVal;
    private Vector2 prevBaseSize;

    /// <summary>
    /// The springs step with a fixed 0.02 s. The fade uses Time.deltaTime, which inside FixedUpdate
    /// is the fixed step, so alpha changes by at most 1 per second: going from 0.5 to 1 takes 0.5
    /// s.
    /// </summary>
    private void FixedUpdate()
    {
        // Wiggle rotation
        if (hasWiggle)
        {
            // The tick that creates the spring does not step it; stepping starts on the next tick.
            if (spring == null)
            {
                spring = new Manager.SpringValue
                {
                    stiffness = 2510f,
                    damping = 17.2f
                };
            }
            else
            {
                Manager.SpringCalculation(spring, springTarget, 0.02f);
                float wiggle = spring.currentValue;
                // The transform is written only when the spring value changes. Writing eulerAngles
                // also sets X and Y rotation to 0.
                if (wiggle != prevSpringVal)
                {
                    tTransform.eulerAngles = new Vector3(0f, 0f, wiggle);
                    prevSpringVal = wiggle;
                }
            }
        }

        // Springy behavior for enabled UI objects
        if (enableSpringy && springSet)
        {
            // While hovered, both axes spring toward enableBaseSize; once unhovered, the scale
            // snaps to enableBaseSize a single time, tracked by prevBaseSize.
            if (hovered)
            {
                Manager.SpringCalculation(enableSpringX, enableBaseSize.x, 0.02f);
                Manager.SpringCalculation(enableSpringY, enableBaseSize.y, 0.02f);

                float springX = enableSpringX.currentValue;
                float springY = enableSpringY.currentValue;

                if (prevSpringXVal != springX || prevSpringYVal != springY)
                {
                    objectToEnable.transform.localScale = new Vector3(springX, springY, 1f);
                    prevSpringXVal = springX;
                    prevSpringYVal = springY;
                }
            }
            else if (prevBaseSize != enableBaseSize)
            {
                objectToEnable.transform.localScale = enableBaseSize;
                prevBaseSize = enableBaseSize;
            }
        }

        // Fade code
        if (fade)
        {
            float newFade;
            if (hovered || fadeToggled)
            {
                // If render is null, the CanvasGroup is fetched and the fade step is skipped for
                // this tick. Without a CanvasGroup the fetch repeats every tick and no fade
                // happens.
                if (render == null)
                {
                    render = base.gameObject.GetComponent<CanvasGroup>();
                    return;
                }
                newFade = Mathf.MoveTowards(render.alpha, fadeHighValue, Time.deltaTime);
                render.alpha = newFade;
            }
            else
            {
                if (render == null)
                {
                    render = base.gameObject.GetComponent<CanvasGroup>();
                    return;
                }
                newFade = Mathf.MoveTowards(render.alpha, fadeValue, Time.deltaTime);
                render.alpha = newFade;
            }
        }
    }

    /// <summary>
    /// mobile is false here, so only inventoryHoverItem elements get past the first check and the
    /// below slot's ClickCheck branch is not taken. Hover is then toggled only if this element is
    /// also an inventorySlot and ignoreClickCheck is off.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        bool mobile = false;
        if (!mobile && !inventoryHoverItem) return;
        
        if (belowSlotToHoverAtSameTime != null)
        {
            if (mobile)
            {
                belowSlotToHoverAtSameTime.ClickCheck();
            }

            if (belowSlotToHoverAtSameTime.buttonToInvokeOnClickOfAboveHover != null)
            {
                belowSlotToHoverAtSameTime.buttonToInvokeOnClickOfAboveHover.onClick.Invoke();
            }
        }

        if (!inventorySlot) return;
        if (!ignoreClickCheck) ClickCheck();
    }

    /// <summary>
    /// Toggles between Hover and UnHover; any exception is logged and not rethrown.
    /// </summary>
    public void ClickCheck()
    {
        try
        {
            if (hovered)
            {
                UnHover();
            }
            else
            {
                Hover();
            }

        }
        catch (Exception ex)
        {
            Debug.LogError("ButtonHover.OnPointerClick() Error, message: " + ex.Message);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        bool mobile = false;
        // With mobile false the early return is not taken, so every pointer enter reaches Hover.
        if (inventorySlot && mobile) return;
        try
        {
            Hover();
        }
        catch (Exception ex)
        {
            Debug.LogError("ButtonHover.OnPointerEnter() Error, message: " + ex.Message);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        bool mobile = false;
        if (inventorySlot && mobile) return;
        try { 
        UnHover();
        }
        catch (Exception ex)
        {
            Debug.LogError("ButtonHover.OnPointerExit() Error, message: " + ex.Message);
        }
    }

    private void OnEnable()
    {
        disableDestroy = false;
    }

    /// <summary>
    /// Sets disableDestroy before UnHover so the shrink coroutine is not started on an object that
    /// is going inactive.
    /// </summary>
    private void OnDisable()
    {
        disableDestroy = true;
        if (hovering)
        {
            UnHover();
        }
    }

    private void OnDestroy()
    {
        disableDestroy = true;
        if (hovering)
        {
            UnHover();
        }
    }

    /// <summary>
    /// Order matters here. hovering and the inventory underlay are set before the Button check, so
    /// a non-interactable button returns with hovering true but hovered false and no popup, sound
    /// or scaling. littlePersonCreatorCanvas also returns early, skipping everything after it.
    /// </summary>
    public void Hover() {

        var cam = Manager.mainCamera;

        if (inventorySlot)
        {
            // Keeps a single inventory slot highlighted by unhovering the previous one.
            if (lastTouchedInventorySlot != null && lastTouchedInventorySlot != this) lastTouchedInventorySlot.UnHover();
            lastTouchedInventorySlot = this;
            if (inventorySellUnderlayOb != null) inventorySellUnderlayOb.SetActive(true);
        }

        bool alreadyVisible = false;

        hovering = true;

        ManagerNullCheck();

        Button button;
        if (base.gameObject.TryGetComponent(out button))
        {
            if (!button.interactable)
            {
                return;
            }
        }

        if (littlePersonButton)
        {
            manager.wasAbovePersonCreatorUI = true;
        }

        if (littlePersonCreatorCanvas)
        {
            manager.mouseOverPersonCreateUI = true;
            return;
        }

        // alreadyVisible suppresses the hover sound in two cases: the UI was already active, or it
        // is still inactive in the hierarchy after SetActive(true) because a parent is inactive.
        if (enableUIOnHover)
        {
            if (uiToEnableOnHover.activeSelf)
            {
                wasAlreadyEnabled = true;
                alreadyVisible = true;
            }
            else
            {
                uiToEnableOnHover.SetActive(true);
                if (!uiToEnableOnHover.activeInHierarchy)
                {
                    alreadyVisible = true;
                }
            }
        }

        if (shopSlotForHoverCheck)
        {
            manager.multi_HoveringShop = true;
            manager.multi_HoveredShopObject = true;
            manager.multi_HoverRef = shopRef;
        }

        CursorHandler.instance.hoveringUI = true;

        if (!ignoreNoise && !alreadyVisible)
        {
            if (Manager.audioManagerSet)
            {
                // Random.Range with int arguments excludes the upper bound, so any index into
                // blips can be picked.
                AudioClip[] clips = Manager.audioManager.blips;
                Manager.audioManager.PlayAudio_SoundEffect(clips[UnityEngine.Random.Range(0, clips.Length)], 0.56f, "button_hover", null, null, false, false, 2f);
            }
        }

        if (destroyHover_hoverCheckMenu)
        {
            manager.hov_hoveringList = true;
            manager.activeScroll = manager.hov_destructScrollbar;
        }

        if (base.gameObject.CompareTag("InWorldUI"))
        {
            manager.inWorldHoveredUI = base.gameObject;
        }

        if (isFarmNameChangerUI)
        {
            manager.hasInteractedWithFarmNameUI = true;
            manager.hoveringFarmNameUI = true;
            manager.farmNameTimer = 0f;
        }

        if (hasWiggle)
        {
            springTarget = wiggleStrength;
        }

        hovered = true;
        unhovered = false;

        // The first camera hover from the home position saves the camera position for UnHover to
        // return to. Any running camera coroutine is stopped before a new one starts. Only x and y
        // change; the camera keeps its z.
        if (moveCameraOnHover)
        {
            if (manager.dl_atHomePos)
            {
                manager.dl_snapbackCameraPos = cam.transform.position;
                manager.dl_atHomePos = false;
            }

            if (manager.moveCamRoutine != null) manager.StopCoroutine(manager.moveCamRoutine);
            manager.movingCam = true;

            var camWorldPos = cam.transform.position;
            camWorldPos.x = cameraWorldPosOfHover.x;
            camWorldPos.y = cameraWorldPosOfHover.y;
            manager.moveCamRoutine = manager.StartCoroutine(manager.MoveCameraOverTime(destroyHover_buildingName, camWorldPos, false));
        }

        // An empty hoverText means no popup. Elements on a world canvas convert their position to
        // screen space; other elements pass transform.position as it is.
        if (hoverText != "") {
            if (translatorToReloadUponHover != null)
            {
                translatorToReloadUponHover.ReloadKey();
            }

            manager.mouseOverUI = true;
            manager.dp_currentDescription = hoverText;
            manager.dp_InWorldPos = isInWorldCanvas ? cam.WorldToScreenPoint(transform.position) : transform.position;
            manager.dp_descriptionPopupActive = true;
            manager.dp_set = false;
            manager.DP_ForceSide(forceDir);

            manager.dp_targettedObj = base.gameObject;
        }

        

        if (shopButton && !alreadyInteractedFirstTime)
        {
            alreadyInteractedFirstTime = manager.ShopNotificationRemove(tTransform, notification_Building, notification_ItemRef, notification_BuildingRef);
        }

        if (progressButton)
        {
            refHolder.sliding = true;
        }

        // A coroutine that is already running picks up the new targetScale, so a new one starts
        // only when none is active.
        if (scaleTarget != 0)
        {
            targetScale = baseScale * (1f + scaleTarget);
            pauseTimer = 0f;
            if (!currentlyScaling)
            {
                StartCoroutine(HoverScale());
            }
        }

        if (middleMenuSlider)
        {
            manager.mm_SlideIn = true;
        }

        if (swapSpriteOnHover && imag != null && hoveredSprite != null)
        {
            imag.sprite = hoveredSprite;
        }

        if (enableObjectOnHover && objectToEnable != null)
        {
            objectToEnable.SetActive(true);
        }

        // ---------------------------
        // SPRINGY ANIMATION SETTINGS
        if (enableSpringy)
        {
            // enableBaseSize is taken from objectToEnable's scale only while it is still zero.
            // Every hover then sets the scale to 60% of it and resets both springs to that value,
            // so the pop-in restarts each time.
            if (enableBaseSize == Vector2.zero) // base size gets set once, here.
            {
                enableBaseSize = objectToEnable.transform.localScale;
            }

            springSet = true;
            objectToEnable.transform.localScale = enableBaseSize * 0.6f;

            var objScale = objectToEnable.transform.localScale;

            if (enableSpringX == null)
            {
                enableSpringX = new Manager.SpringValue
                {
                    stiffness = 1200f,
                    damping = 18f,
                    currentValue = objScale.x
                };
            }
            else
            {
                enableSpringX.currentValue = objScale.x;
            }

            if (enableSpringY == null)
            {
                enableSpringY = new Manager.SpringValue
                {
                    stiffness = 1200f,
                    damping = 18f,
                    currentValue = objScale.y
                };
            }
            else
            {
                enableSpringY.currentValue = objScale.y;
            }
        }
        // ----------------------------
    }

    /// <summary>
    /// Undoes what Hover set. The whole body is inside a try, and exceptions are logged with a line
    /// number instead of being thrown.
    /// </summary>
    public void UnHover() {
        try { 
        if (inventorySlot && inventorySellUnderlayOb != null) inventorySellUnderlayOb.SetActive(false);

        hovering = false;

        // On the call that first finds the Manager, this returns after only clearing the underlay
        // and hovering.
        if (ManagerNullCheck())
        {
            return;
        }

        bool downclick = false;

        CursorHandler cursorManager = CursorHandler.instance;

        if (cursorManager != null)
        {
            cursorManager.hoveringUI = false;
        }

        if (littlePersonButton)
        {
            manager.wasAbovePersonCreatorUI = true;
        }

        if (littlePersonCreatorCanvas)
        {
            manager.mouseOverPersonCreateUI = false;

            // Hides the popup only if it still shows this element's text, so another element's
            // popup is not closed.
            if (manager.dp_descriptionPopupActive && manager.dp_currentDescription == hoverText)
            {
                manager.dp_descriptionPopupActive = false;
            }
            return;
        }

        // Hides the UI only if Hover turned it on.
        if (enableUIOnHover && !wasAlreadyEnabled)
        {
            uiToEnableOnHover.SetActive(false);
        }
        wasAlreadyEnabled = false;

        if (shopSlotForHoverCheck)
        {
            manager.multi_HoveringShop = false;

            ShopSlotRefHolder prev;
            prev = manager.multi_HoverRef;
            // multi_buildingDelay resets to 0 when the bottom panel is not already sliding, or
            // when the slot being left is not a building slot.
            if (!manager.multi_bottomAlreadySliding || (prev != null && !prev.isBuilding))
            {
                manager.multi_buildingDelay = 0f;
            }
            manager.multi_HoverRef = null;
        }

        if (moveCameraOnHover)
        {
            // Returns the camera to the saved snapback position only if a hover moved it away from
            // home.
            if (!manager.dl_atHomePos)
            {
                if (manager.moveCamRoutine != null) manager.StopCoroutine(manager.moveCamRoutine);
                manager.movingCam = true;
                manager.moveCamRoutine = manager.StartCoroutine(manager.MoveCameraOverTime("", manager.dl_snapbackCameraPos, true));
            }
        }

        if (isFarmNameChangerUI)
        {
            manager.hasInteractedWithFarmNameUI = true;
            manager.hoveringFarmNameUI = false;
            manager.farmNameTimer = 0f;
        }

        if (destroyHover_hoverCheckMenu)
        {
            manager.hov_hoveringList = false;
        }

        if (hasWiggle)
        {
            springTarget = 0f;
        } 

        if (gameObject.CompareTag("InWorldUI") && manager.inWorldHoveredUI == gameObject)
        {
            manager.inWorldHoveredUI = null;
        }

        hovered = false;
        unhovered = true;

        if (scaleTarget != 0)
        {
            targetScale = baseScale;
            pauseTimer = 0f;
            // While the object is being disabled or destroyed, targetScale still resets but the
            // coroutine is not started.
            if (!disableDestroy)
            {
                if (!currentlyScaling)
                {
                    StartCoroutine(HoverScale());
                }
            }
        }

        string string_stopSlide = "StopSlide";
        // StopSlide runs 0.15 s later and clears sliding only if the element is still not hovered,
        // so hovering again within that window keeps it sliding.
        if (progressButton)
        {
            if (!IsInvoking(string_stopSlide))
            {
                Invoke(string_stopSlide, 0.15f);
            }
        }

        if (hoverText != "") {
            // downclick is false here, so this condition is always true. The popup is cleared
            // whenever it still shows this element's hoverText.
            if (!downclick || (downclick && (!inventoryHoverItem || !gameObject.activeInHierarchy))) {
                if (manager.dp_currentDescription == hoverText)
                {
                    manager.dp_targettedObj = null;
                    manager.dp_descriptionPopupActive = false;
                }
            }
        }

        if (middleMenuSlider)
        {
            manager.mm_SlideIn = false;
        }

        if (swapSpriteOnHover && imag != null && baseSprite != null)
        {
            imag.sprite = baseSprite;
        }

        if (enableObjectOnHover && objectToEnable != null)
        {
            objectToEnable.SetActive(false);
        }
        }
        catch (Exception ex)
        {
            // Logs the line number from the last frame of the exception's stack trace; the message
            // names OnPointerExit whichever caller triggered it.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(ex, true);
            var line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError($"ButtonHover.OnPointerExit() : Error, (source:{line}) " + ex.Message);
        }
    }

    /// <summary>
    /// Invoked by name from UnHover through Invoke.
    /// </summary>
    private void StopSlide()
    {
        if (!hovered)
        {
            refHolder.sliding = false;
        }
    }

    /// <summary>
    /// speed = scaleTarget * 50 * 0.02 = scaleTarget per tick. With 0.15 and a base of (1,1,1), the
    /// distance to (1.15,1.15,1.15) is about 0.26, so growing takes two ticks.
    /// </summary>
    IEnumerator HoverScale()
    {
        currentlyScaling = true;
        float delta = 0.02f;
        float speed = scaleTarget * 50f * delta;
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            bool proceed = true;
            pauseTimer += delta;

            // After UnHover, movement waits until pauseTimer reaches waitTime. Hover resets
            // pauseTimer and clears unhovered, so growing resumes on the next tick.
            if (unhovered)
            {
                if (pauseTimer < waitTime)
                    proceed = false;
            }
            if (proceed)
            {
                currentScale = Vector3.MoveTowards(currentScale, targetScale, speed);
                tTransform.localScale = currentScale;
                // Exact equality works because MoveTowards returns the target itself once it is
                // within the step distance.
                if (currentScale == targetScale)
                {
                    break;
                }
            }
        }
        currentlyScaling = false;
    }

}
