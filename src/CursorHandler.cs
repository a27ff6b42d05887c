/*
 * Drives the game's custom cursor and the hover info panel beside it. Each frame Update moves a
 * world-space and a screen-space cursor sprite to the Manager's mouse positions. It also eases
 * their scale toward targets that CheckCursorSize sets on left or middle button press and release,
 * and bobs a held sprite. Each FixedUpdate picks a CursorType from hover, tool, mode and
 * window-border flags, then swaps the sprite or the OS cursor; one looping coroutine steps through
 * animated frames unless CheckPaused halts it. ShowDetails, given a hovered tile, fills numbered
 * detail texts, places the panel above or below the tile, starts a quarter-second refresh
 * coroutine that follows the shared continueData, and has SortDetailTexts stack the rows and size
 * the background.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autofill;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CursorHandler : MonoBehaviour
{
    /// <summary>
    /// Screen-space cursor image; SetSprite disables it whenever an OS hardware cursor is in use
    /// instead.
    /// </summary>
    public Image cursorUISpr;
    /// <summary>
    /// World-space cursor renderer; it receives the same sprite as cursorUISpr and follows
    /// manager.mousePos.
    /// </summary>
    public SpriteRenderer cursorSpr;
    /// <summary>
    /// Optional sprite shown above the cursor; while its object is active, Update bobs it
    /// vertically.
    /// </summary>
    public SpriteRenderer heldSpr;

    [Space(30)]
    public Sprite baseCursor;
    public Sprite hoveringCursor;
    public Sprite holdingCursor;
    public Sprite movingCursor;
    public Sprite resizingHorizontalCursor;
    public Sprite resizingVerticalCursor;
    /// <summary>
    /// Textures handed to Cursor.SetCursor for window-border moving and resizing, where the OS
    /// cursor replaces the sprite cursor.
    /// </summary>
    public Texture2D tex_cursor_Move;
    public Texture2D tex_cursor_ResizeVert;
    public Texture2D tex_cursor_ResizeHorz;

    // Separated Lists to keep track of all combinations!
    public List<Sprite> buildMoveCursor_Anim;
    public List<Sprite> destructionCursor_Anim;
    public List<Sprite> expansionAxeCursor_Anim;
    /// <summary>
    /// Each of these four lists is copied into cursorSprites once, so edits to them after the first
    /// FixedUpdate do not reach the animation.
    /// </summary>
    public List<Sprite> harvestSickleCursor_Anim;

    /// <summary>
    /// Detail rows in hierarchy order. ShowDetails and the growth coroutine address them by index 0
    /// to 6 (title, stage or price, growth time, regrowths, production, fertilization, tree tap),
    /// so the child order under the panel fixes their meaning.
    /// </summary>
    public List<TMP_Text> details;
    /// <summary>
    /// Root of the hover panel; Update ties its scale to the UI cursor scale, and its first child
    /// holds the detail texts.
    /// </summary>
    public Transform textParent;
    /// <summary>
    /// Panel background whose height SortDetailTexts recomputes from the active rows.
    /// </summary>
    public RectTransform resizableBackground;
    /// <summary>
    /// Tile the growth coroutine keeps refreshing. ShowDetails sets it to the hovered unlocked tile
    /// and clears it for purchasable land, which makes the coroutine exit at its next tick.
    /// </summary>
    private Manager.FarmTileData continueData;

    [Header("Debugs")]
    [ReadOnly] public bool showDetails;
    [ReadOnly] public bool hoveringUI;
    /// <summary>
    /// FindCursorTypeNeeded and CheckPaused read these flags each fixed step to pick the cursor and
    /// decide whether it animates.
    /// </summary>
    [ReadOnly] public bool hoveringInteractible;
    [ReadOnly] public bool holdingInteractible;
    /// <summary>
    /// True after a release, when the scale grows back after a short pause at high speed; false
    /// after a press, when it shrinks slowly at once.
    /// </summary>
    [ReadOnly] public bool scalingDown;
    [ReadOnly] public bool continuingGrowth;

    // Smoothing Variables
    [ReadOnly] public float currentCursorScale = 0.75f;
    [ReadOnly] public float targetCursorScale = 0.75f;
    private float spacing = 50f;
    /// <summary>
    /// Seconds to wait after a release before the scale starts easing back.
    /// </summary>
    private float pauseBeforeCursorScale = .03f;
    /// <summary>
    /// Time since the last release; it counts only while a scale is still moving.
    /// </summary>
    private float scaleTimer;
    private float currentUICursorScale = 1f;
    private float targetUICursorScale = 1f;
    /// <summary>
    /// Price of the hovered land, compared against gold by MoneyChangeColor.
    /// </summary>
    private int purchasePrice;

    // Speed
    private Transform cursor;
    private Transform cursorUI;
    private CursorType current;
    /// <summary>
    /// Set in Awake; with more than one handler, the last to wake is the one reachable here.
    /// </summary>
    public static CursorHandler instance;
    /// <summary>
    /// Found lazily by ManagerNullCheck; CheckCursorSize, CheckPaused and the cursor-type logic
    /// read it directly.
    /// </summary>
    private Manager manager = null;

    /// <summary>
    /// Returns true only when manager was null on entry, whether or not the lookup found one.
    /// Update uses that to skip the frame in which Manager is first fetched, and to retry on later
    /// frames if none exists yet.
    /// </summary>
    private bool ManagerNullCheck()
    {
        if (manager == null)
        {
            // Prefers the static Manager.instance and falls back to a scene search when it is
            // unset.
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }
        return false;
    }

    private void Awake()
    {
        instance = this;

        // Requires cursorSpr and cursorUISpr to be assigned; their transforms are cached for the
        // per-frame position writes.
        cursor = cursorSpr.transform;
        cursorUI = cursorUISpr.transform;
        // manager is still null here, so with no textParent assigned this leaves textParent null.
        // Update later fills it from the Manager's cursor canvas and gathers the texts then.
        FindDetailTexts();
    }

    private void Start()
    {
        // Looks up Manager after Awake; Update retries every frame until it is found.
        ManagerNullCheck();
    }

    /// <summary>
    /// Hiding turns off both the background and the screen-space cursor image; the world-space
    /// sprite is left as it is.
    /// </summary>
    public void CursorHidden(bool hide)
    {
        if (resizableBackground != null) resizableBackground.gameObject.SetActive(!hide);
        if (cursorUISpr != null) cursorUISpr.gameObject.SetActive(!hide);
    }

    private bool mouseDown = false;
    private GameObject heldSprOb;
    private Transform heldSprTrans;
    private GameObject textParentOb;

    private void Update()
    {
        // Skips the frame in which Manager is first fetched, or any frame where it is still
        // missing.
        if (ManagerNullCheck()) return;
        // Without a panel root, takes the Manager's cursor canvas, gathers its detail texts and
        // waits for the next frame.
        if (textParent == null) { textParent = manager.mainCursorCanvas; FindDetailTexts(); return; }
        // No cursor work while the application window lacks focus.
        if (Manager.applicationFocused == false) return;

        float delTime = Time.deltaTime;

        // The world sprite follows the world mouse point and the UI image follows the screen
        // point.
        cursor.position = manager.mousePos;
        cursorUI.position = manager.mouse_SCRPos;

        // Cached once; textParent is known to be non-null by this point.
        if (textParentOb == null) textParentOb = textParent.gameObject;
        // The panel hides when the mouse is over UI with no in-world UI hovered, or when the pause
        // menu is up, and shows otherwise. Both toggles apply only while showDetails is on, so a
        // panel that ShowDetails hid stays hidden.
        if ((manager.mouseOverUI && manager.inWorldHoveredUI == null) || manager.pauseMenuActive)
        {
            if (showDetails)
                textParentOb.SetActive(false);
        }
        else
        {
            if (showDetails)
                textParentOb.SetActive(true);
        }

        // Left and middle buttons both shrink the cursor; the right button does not.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(2))
        {
            mouseDown = true;
            CheckCursorSize();
            // On a press, the shrink starts at once at the slow speed.
            scalingDown = false;
        }
        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(2))
        {
            mouseDown = false;
            CheckCursorSize();
            scalingDown = true;
            // On a release, the timer resets so that growth waits pauseBeforeCursorScale.
            scaleTimer = 0f;
        }

        // The timer and easing run only while a scale differs from its target.
        if (currentCursorScale != targetCursorScale || currentUICursorScale != targetUICursorScale)
        {
            scaleTimer += delTime;

            // The world scale moves 35 units/s after a release and 2.5 after a press. The UI scale
            // below moves twice as fast, so a press takes it from 1 to 0.8 in about 0.04 s.
            float scaleSpeed = scalingDown ? 35f : 2.5f;

            // Handle scaling based on state
            if (scalingDown && scaleTimer >= pauseBeforeCursorScale || !scalingDown)
            {
                // The condition reads as (scalingDown && timer past pause) || !scalingDown, so
                // nothing moves during the first 0.03 s after a release.
                currentCursorScale = Mathf.MoveTowards(currentCursorScale, targetCursorScale, scaleSpeed * delTime);
                currentUICursorScale = Mathf.MoveTowards(currentUICursorScale, targetUICursorScale, scaleSpeed * 2f * delTime);
                // The UI scale is the eased value times 0.65, giving 0.65 at rest and 0.52 while
                // the button is held.
                cursorUI.localScale = currentUICursorScale * 0.65f * Vector3.one;
            }
        }

        // Panel scale follows the UI cursor: 0.00625 + 0.65 × 0.0028 ≈ 0.00807 at rest, and
        // 0.00625 + 0.52 × 0.0028 ≈ 0.00771 while pressed.
        float goalCursorScale = 0.00625f + cursorUI.localScale.x * 0.0028f;
        // Writes only on a change, so the transform is not touched every frame.
        if (textParent.localScale.x != goalCursorScale) textParent.localScale = Vector3.one * goalCursorScale;

        if (heldSpr != null)
        {
            if (heldSprOb == null) heldSprOb = heldSpr.gameObject;
            if (heldSprTrans == null) heldSprTrans = heldSpr.transform;

            // Height runs from 0.86 to 1.14 with a period of 2π/1.1 ≈ 5.7 s.
            if (heldSprOb.activeSelf)
            {
                float baseY = 1f;
                float speed = 1.1f;
                float amp = .14f;
                heldSprTrans.localPosition = new Vector2(0f, baseY + Mathf.Sin(Time.time * speed) * amp);
            }
        }
    }

    /// <summary>
    /// The cursor type is re-evaluated at the physics rate, not on each rendered frame.
    /// </summary>
    private void FixedUpdate() { CheckCursorStuff(); }

    /// <summary>
    /// Called only on press and release, so a strip type change shows at the next click. Horizontal
    /// strips use full size and others 0.8, and a press scales by a further 0.84. For example,
    /// baseCursorSize 1 on a non-horizontal strip targets 0.8 at rest and 0.672 pressed.
    /// </summary>
    public void CheckCursorSize()
    {
        float scale = manager.currentStripType == StripType.Horizontal ? 1.0f : 0.8f;

        if (mouseDown)
        {
            targetUICursorScale = 0.8f;
            targetCursorScale = manager.baseCursorSize * 0.84f * scale;
        }
        else
        {
            targetUICursorScale = 1f;
            targetCursorScale = manager.baseCursorSize * scale;
        }
    }

    /// <summary>
    /// Run by InvokeRepeating every 0.02 s while purchasable land is shown: pale gold when gold
    /// covers purchasePrice, red otherwise.
    /// </summary>
    private void MoneyChangeColor()
    {
        if (details[1] != null)
            details[1].color = manager.GoldCurrency >= purchasePrice ? new Color(1f, 0.942f, 0.618f, 1f) : Color.red;
    }

    private List<List<Sprite>> cursorSprites; // This is the LIST of cursor sprites, splitting the base cursor and anim cursors

    private void GatherAllCursorSprites()
    {
        // Builds one list per enum member, in Enum.GetValues order (ascending value). Static
        // cursors get single-sprite lists; animated ones get copies of their frame lists.
        cursorSprites = new List<List<Sprite>>();
        CursorType[] enumType = (CursorType[])System.Enum.GetValues(typeof(CursorType));
        for (int i = 0; i < enumType.Length; i++)
        {
            CursorType temp = enumType[i];
            if (temp == CursorType.Base)
            {
                cursorSprites.Add(new List<Sprite>() { baseCursor });
            }
            else if (temp == CursorType.Hovering)
            {
                cursorSprites.Add(new List<Sprite>() { hoveringCursor });
            }
            else if (temp == CursorType.Holding)
            {
                cursorSprites.Add(new List<Sprite>() { holdingCursor });
            }
            else if (temp == CursorType.Moving)
            {
                cursorSprites.Add(new List<Sprite>() { movingCursor });
            }
            else if (temp == CursorType.ResizeHorizontal)
            {
                cursorSprites.Add(new List<Sprite>() { resizingHorizontalCursor });
            }
            else if (temp == CursorType.ResizeVertical)
            {
                cursorSprites.Add(new List<Sprite>() { resizingVerticalCursor });
            }
            else if (temp == CursorType.BuildMove)
            {
                cursorSprites.Add(new List<Sprite>(buildMoveCursor_Anim));
            }
            else if (temp == CursorType.Destruction)
            {
                cursorSprites.Add(new List<Sprite>(destructionCursor_Anim));
            }
            else if (temp == CursorType.SickleHarvest)
            {
                cursorSprites.Add(new List<Sprite>(harvestSickleCursor_Anim));
            }
            else if (temp == CursorType.AxeExpand)
            {
                cursorSprites.Add(new List<Sprite>(expansionAxeCursor_Anim));
            }
        }
    }

    /// <summary>
    /// Type currently shown; it starts at the enum's zero value.
    /// </summary>
    private CursorType alreadySetType;
    /// <summary>
    /// Index into cursorSprites for alreadySetType, read by the animation coroutine.
    /// </summary>
    private int selectedSpriteType;

    private void CheckCursorStuff()
    {
        // Built lazily on the first fixed step.
        if (cursorSprites == null) { GatherAllCursorSprites(); }

        CursorType tempType = FindCursorTypeNeeded();
        // default is the zero value, so pausing is not evaluated until a type has been assigned.
        // After that, CheckPaused decides each step whether the coroutine may advance frames.
        if (alreadySetType != default(CursorType)) CheckPaused();

        // The first frame is applied only when the type changes.
        if (alreadySetType != tempType)
        {
            alreadySetType = tempType;
            // The list index is the enum value minus one. That matches the list built for the
            // member only when values are consecutive from 1 and each has a list; for example,
            // value 3 reads cursorSprites[2].
            selectedSpriteType = (int)tempType - 1;
            Sprite tempSprite = cursorSprites[selectedSpriteType][0];

            if (cursorSpr.sprite != tempSprite) SetSprite(tempSprite);

            // One coroutine serves every type and reads selectedSpriteType on each step, so it is
            // never restarted.
            if (animatedRoutine == null)
            {
                animatedRoutine = StartCoroutine(AnimatedCursor());
            }
        }
    }

    /// <summary>
    /// Written by CheckPaused each fixed step and read by the coroutine.
    /// </summary>
    private bool paused;

    /// <summary>
    /// Build and destroy animate only over an interactible. The axe animates only over locked
    /// purchasable land, and the sickle only over a planted crop that is harvestable or producable;
    /// every other type is paused. With no hovered tile, the axe and sickle keep their previous
    /// paused state.
    /// </summary>
    private void CheckPaused()
    {
        if (alreadySetType == CursorType.BuildMove || alreadySetType == CursorType.Destruction)
        {
            if (hoveringInteractible)
            {
                paused = false;
            }
            else paused = true;
        }
        else if (alreadySetType == CursorType.AxeExpand)
        {
            Manager.FarmTileData tempData = manager.hoveredData;
            if (tempData != null)
            {
                if (tempData.purchasable && tempData.locked)
                {
                    paused = false;
                }
                else paused = true;
            }
        }
        else if (alreadySetType == CursorType.SickleHarvest)
        {
            Manager.FarmTileData tempData = manager.hoveredData;
            if (tempData != null)
            {
                if (tempData.isPlanted && (tempData.isHarvestable || tempData.isProducable))
                {
                    paused = false;
                }
                else paused = true;
            }
        }
        else paused = true;
    }

    private bool setHardwareCursor;
    private Coroutine animatedRoutine;
    /// <summary>
    /// Frame position in the current list. It is not reset on a type change; the coroutine wraps it
    /// to 0 once it passes the end of the list.
    /// </summary>
    private int usedSpriteIndex = 0;
    private bool overrideAnimatedSprite = false;

    public bool OverrideEnabled => overrideAnimatedSprite;

    private CursorType FindCursorTypeNeeded()
    {
        // Cleared on each call; only the window-border branch sets it, which tells SetSprite to
        // use the OS cursor.
        setHardwareCursor = false;

        ManagerNullCheck();
        // The order of checks sets priority: holding, then an interactible under the cursor (with
        // build/destroy variants), then UI, sickle, axe, build/destroy mode, window border, and
        // Base last.
        if (holdingInteractible) return CursorType.Holding;
        else if (hoveringInteractible)
        {
            if (manager.buildMode || manager.destructionMode)
            {
                if (manager.buildMode) return CursorType.BuildMove;
                else return CursorType.Destruction;
            }
            else
                return CursorType.Hovering;
        }
        else if (hoveringUI) return CursorType.Hovering;
        // Check if player is holding down tool
        else if (manager.sickleTool) return CursorType.SickleHarvest;
        else if (manager.axeTool) return CursorType.AxeExpand;
        else if (!hoveringInteractible && !hoveringUI)
        {
            if (manager.buildMode || manager.destructionMode)
            {
                if (manager.buildMode) return CursorType.BuildMove;
                else return CursorType.Destruction;
            }
            else if (manager.mouseOverWindowBorder_Resize || manager.mouseOverWindowBorder_Move)
            {
                setHardwareCursor = true;
                if (!manager.mouseOverWindowBorder_Move)
                {
                    // Top or bottom edges resize vertically; any other grabbed side gives the
                    // horizontal cursor.
                    if (manager.resizeSideGrabbed == SideGrabbed.Top || manager.resizeSideGrabbed == SideGrabbed.Bottom)
                        return CursorType.ResizeVertical;
                    else return CursorType.ResizeHorizontal;
                }
                else return CursorType.Moving;
            }
            else return CursorType.Base;
        }
        else return CursorType.Base;
    }


    /// <summary>
    /// Runs for the component's lifetime once started.
    /// </summary>
    private IEnumerator AnimatedCursor()
    {
        float timer = 0f;
        while (true)
        {
            // Ticks every 0.04 s. While paused, the timer does not advance, so the current frame
            // holds.
            yield return YieldCache._waitForSeconds0_04;
            if (paused == true) continue;

            timer += 0.04f;

            // Six ticks make one frame step, about 0.24 s. For a one-sprite list, the index goes
            // to 1, wraps to 0, and the same sprite is applied again.
            if (timer >= 0.24f)
            {
                timer = 0f;
                usedSpriteIndex++;
                List<Sprite> list = cursorSprites[selectedSpriteType];
                if (usedSpriteIndex >= list.Count)
                {
                    usedSpriteIndex = 0;
                }
                SetSprite(list[usedSpriteIndex]);
            }
        }
    }

    private bool within;
    /// <summary>
    /// Texture last passed to Cursor.SetCursor, or null while the default cursor is active.
    /// </summary>
    private Texture cursorTexture;

    /// <summary>
    /// With force true (SetSprite passes setHardwareCursor), installs an OS cursor texture: Moving
    /// gets the move texture, ResizeHorizontal the horizontal one, and any other type the vertical
    /// one. cursorTexture caches the texture in use, so SetCursor runs only on a change. With force
    /// false, the default cursor is restored once.
    /// </summary>
    public void CheckHarwareCursor(bool force = false)
    {
        if (force)
        {
            if (!within) within = true;

            if (setHardwareCursor)
            {
                Texture2D tempTex = alreadySetType == CursorType.Moving ? tex_cursor_Move : alreadySetType == CursorType.ResizeHorizontal ? tex_cursor_ResizeHorz : tex_cursor_ResizeVert;
                if (cursorTexture != tempTex)
                {
                    // Hotspot (16,16) is the texture point aligned to the mouse.
                    Cursor.SetCursor(tempTex, new Vector2(16, 16), CursorMode.Auto);

                    cursorTexture = tempTex;
                }
            }
        }
        else
        {
            if (cursorTexture != null)
            {
                // A null texture gives back the system cursor.
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                cursorTexture = null;
            }

            if (within)
            {
                within = false;
            }
        }
    }

    private RectTransform cursorUISprRectTransform;
    private LanguageHandler language;

    /// <summary>
    /// Called after alreadySetType is updated, so the hardware texture choice sees the new type.
    /// </summary>
    private void SetSprite(Sprite sprite)
    {
        // Sprite.pivot is in pixels; dividing by pixelsPerUnit gives the value used as the UI
        // pivot. For example, a 16-pixel pivot at 32 pixels per unit becomes 0.5.
        Vector2 realPivot = sprite.pivot / sprite.pixelsPerUnit;
        CheckHarwareCursor(setHardwareCursor);
        // With an OS cursor active, the UI image is hidden so that two cursors are not drawn.
        if (setHardwareCursor)
            cursorUISpr.enabled = false;
        else
            cursorUISpr.enabled = true;

        cursorSpr.sprite = sprite;

        cursorUISpr.sprite = sprite;
        if (cursorUISprRectTransform == null) cursorUISprRectTransform = cursorUISpr.rectTransform;
        cursorUISprRectTransform.pivot = realPivot;
    }

    /// <summary>
    /// Returns a formatted remaining time, and through currentSeconds the raw seconds that callers
    /// test to hide the row. A harvestable producer that is not yet producable counts down its
    /// produce time; anything else counts down growth. Values round up: growth of 120 s with
    /// growthAmount 37.4 gives ceil(82.6) = 83, and past due the result is zero or negative. A
    /// missing tile or crop gives an empty string and 0.
    /// </summary>
    private string ShowGrowthTimeLeft(Manager.FarmTileData data, out float currentSeconds)
    {
        currentSeconds = 0f;
        if (data == null || data.cropData == null)
            return "";

        PlantData plant = data.cropData;

        float totalSeconds;

        if (data.isHarvestable && plant.producer && !data.isProducable)
        {
            totalSeconds = Mathf.Ceil(plant.produceTimeInSeconds - data.produceTime);
        }
        else
        {
            totalSeconds = Mathf.Ceil(plant.growthTimeInSeconds - data.growthAmount);
        }

        currentSeconds = totalSeconds;

        return Manager.TimeFromSeconds(totalSeconds);
    }

    /// <summary>
    /// Picks one of five translated labels. A harvestable producer that is not producable, with
    /// produceTime below its total, reads as producing if watered and needs-water otherwise; any
    /// other harvestable tile reads as harvest. A tile not yet harvestable reads as growing if
    /// watered or on a water tile, else needs-water. All five lookups run on every call, including
    /// each coroutine tick.
    /// </summary>
    private string ShowGrowthStage(Manager.FarmTileData data)
    {
        if (language == null)
            language = LanguageHandler.Instance == null ?
            FindAnyObjectByType<LanguageHandler>() : LanguageHandler.Instance;

        string transOne = language.GetTranslation("ui.inworld.producing");
        string transTwo = language.GetTranslation("ui.inworld.water");
        string transThree = language.GetTranslation("ui.inworld.growing");
        string transFour = language.GetTranslation("ui.inworld.harvest");
        string transFive = language.GetTranslation("ui.inworld.waitingplant");

        PlantData plant = data.cropData;

        string growthStage =
                data.isHarvestable ?
                plant.producer && !data.isProducable && data.produceTime / plant.produceTimeInSeconds < 1f ?
                data.isWatered ? transOne : transTwo : transFour :
                data.isWatered || data.isWaterTile ? transThree : transTwo;

        // Checked after the ternary, so an unplanted tile always reads as waiting, whatever the
        // other flags say.
        if (!data.isPlanted)
        {
            return transFive;
        }

        return growthStage;
    }

    /// <summary>
    /// The panel hides, and the refresh coroutine and price colouring stop, when middle mouse is
    /// held or there is no tile. It also hides when the tile is locked and not buyable with the axe
    /// in hand, has neither crop nor fertilizer, or manager.holdingAnimalOrGuy is set.
    /// </summary>
    public void ShowDetails(Manager.FarmTileData data)
    {
        try
        {
            // Hide all text, unnecessary
            if (Input.GetMouseButton(2) || data == null ||
                (data.locked && ((!data.purchasable) || (data.purchasable && !manager.axeTool))) ||
                ((data.cropData == null && !data.isFertilized) || manager.holdingAnimalOrGuy))
            {
                showDetails = false;
                if (textParent != null)
                {
                    if (textParentOb == null) textParentOb = textParent.gameObject;
                    textParentOb.SetActive(false);
                }
                if (continuingGrowth && continueRoutine != null)
                {
                    continuingGrowth = false;
                    StopCoroutine(continueRoutine);
                }
                if (IsInvoking(moneyChangeFunction))
                {
                    CancelInvoke(moneyChangeFunction);
                }
                return;
            }

            // Does nothing without a Manager or its cursor canvas.
            if (manager == null || (manager != null && manager.mainCursorCanvas == null)) return;
            if (language == null) language = LanguageHandler.Instance == null ? FindFirstObjectByType<LanguageHandler>() : LanguageHandler.Instance;

            Transform currentCursorTrans = manager.mainCursorCanvas;

            // Snaps the panel to the hovered cell's centre: mouse (3.7, -1.2) falls in cell (3,
            // -2), so the panel goes to (3.5, -1.5).
            currentCursorTrans.position = (Vector3)manager.farmTilemap.WorldToCell(manager.mousePos) + new Vector3(.5f, .5f, 0f);

            showDetails = true;

            // A tile in the upper half of the viewport, or a panel at world y of 12 or more, puts
            // the panel below the tile (pivot at top, 185 down). Otherwise the panel sits above
            // the tile with its pointer mirrored.
            if (Manager.mainCamera.WorldToViewportPoint((Vector2)data.tilePos).y >= 0.5f || currentCursorTrans.position.y >= 12f)
            {
                // Assumes the canvas's first child is the holder, with the pointer shadow as its
                // child 0 and the pointer as child 2; each is found once and cached.
                if (rectHolder == null)
                    rectHolder = currentCursorTrans.GetChild(0).GetComponent<RectTransform>();
                if (pointShad == null)
                    pointShad = rectHolder.GetChild(0).GetComponent<RectTransform>();
                if (point == null)
                    point = rectHolder.GetChild(2).GetComponent<RectTransform>();

                // Change pivot of cursor hover thingy
                Vector2 topAnchoring = new Vector2(.5f, 1f); // Top center
                pointShad.anchorMax = topAnchoring;
                pointShad.anchorMin = topAnchoring;
                point.anchorMax = topAnchoring;
                point.anchorMin = topAnchoring;
                pointShad.localScale = new Vector3(1f, 1f, 1f);
                point.localScale = new Vector3(1f, 1f, 1f);
                pointShad.anchoredPosition = new Vector2(0f, 30.5f);
                point.anchoredPosition = new Vector2(0f, 36.5f);

                // Then the holder object
                rectHolder.pivot = new Vector2(.5f, 1f);
                rectHolder.localPosition = new Vector3(0f, -185f, 0f);
            }
            else
            {
                if (rectHolder == null)
                    rectHolder = currentCursorTrans.GetChild(0).GetComponent<RectTransform>();
                if (pointShad == null)
                    pointShad = rectHolder.GetChild(0).GetComponent<RectTransform>();
                if (point == null)
                    point = rectHolder.GetChild(2).GetComponent<RectTransform>();

                // Change pivot of cursor hover thingy
                Vector2 botAnchoring = new Vector2(.5f, 0f); // Bottom center
                pointShad.anchorMax = botAnchoring;
                pointShad.anchorMin = botAnchoring;
                point.anchorMax = botAnchoring;
                point.anchorMin = botAnchoring;
                // Mirrors the pointer and its shadow vertically for the above-the-tile placement.
                pointShad.localScale = new Vector3(1f, -1f, 1f);
                point.localScale = new Vector3(1f, -1f, 1f);
                pointShad.anchoredPosition = new Vector2(0f, -42.34f);
                point.anchoredPosition = new Vector2(0f, -36.34f);

                // Then the holder object
                rectHolder.pivot = new Vector2(.5f, 0f);
                rectHolder.localPosition = new Vector3(0f, 185f, 0f);
            }

            // Fixed mapping from the index order gathered in FindDetailTexts; the bool flags below
            // let null entries be skipped.
            TMP_Text ownFarmTitle = details[0];
            TMP_Text ownFarmDetails = details[1];
            TMP_Text ownFarmGrowth = details[2];
            TMP_Text ownFarmRegrowth = details[3];
            TMP_Text ownFarmProduction = details[4];
            TMP_Text ownFarmFertilization = details[5];
            TMP_Text ownFarmSpecialBuilding = details[6];

            bool ownFarmTitleBool = ownFarmTitle != null;
            bool ownFarmDetailsBool = ownFarmDetails != null;
            bool ownFarmGrowthBool = ownFarmGrowth != null;
            bool ownFarmRegrowthBool = ownFarmRegrowth != null;
            bool ownFarmProductionBool = ownFarmProduction != null;
            bool ownFarmFertilizationBool = ownFarmFertilization != null;
            bool ownFarmSpecialBuildingBool = ownFarmSpecialBuilding != null;

            GameObject ownFarmTitleOb = ownFarmTitleBool ? ownFarmTitle.gameObject : null;
            GameObject ownFarmDetailsOb = ownFarmDetailsBool ? ownFarmDetails.gameObject : null;
            GameObject ownFarmGrowthOb = ownFarmGrowthBool ? ownFarmGrowth.gameObject : null;
            GameObject ownFarmRegrowthOb = ownFarmRegrowthBool ? ownFarmRegrowth.gameObject : null;
            GameObject ownFarmProductionOb = ownFarmProductionBool ? ownFarmProduction.gameObject : null;
            GameObject ownFarmFertilizationOb = ownFarmFertilizationBool ? ownFarmFertilization.gameObject : null;
            GameObject ownFarmSpecialBuildingOb = ownFarmSpecialBuildingBool ? ownFarmSpecialBuilding.gameObject : null;

            // -------------- New Land:
            //      Title              -----    'New Land'
            //      Gold? Details      -----    'x gold'
            if (data.locked && data.purchasable) // LOCKED PURCHASEABLE AREA
            {
                if (!manager.axeTool)
                {
                    continueData = null;
                    if (ownFarmTitleBool) ownFarmTitleOb.SetActive(false);
                    if (ownFarmDetailsBool) ownFarmDetailsOb.SetActive(false);
                }
                else
                {
                    // Clearing continueData makes a running refresh coroutine exit at its next
                    // tick.
                    continueData = null;
                    if (ownFarmTitleBool)
                    {
                        ownFarmTitleOb.SetActive(true);
                        ownFarmTitle.text = language.GetTranslation("ui.inworld.purchaseland");
                    }

                    // The price is re-read on each call. MoneyChangeColor polls gold every 0.02 s,
                    // so the colour follows spending between ShowDetails calls.
                    purchasePrice = manager.GetLandPurchasePrice();
                    if (ownFarmDetailsBool)
                    {
                        ownFarmDetailsOb.SetActive(true);
                        ownFarmDetails.text = purchasePrice.ToString() + " <sprite name=Money>";
                    }
                    // Started only once; the invoke is cancelled when an unlocked tile is shown or
                    // the panel hides.
                    if (!IsInvoking(moneyChangeFunction))
                        InvokeRepeating(moneyChangeFunction, 0f, .02f);

                    if (ownFarmGrowthBool)
                    {
                        ownFarmGrowthOb.SetActive(false);
                        ownFarmGrowth.text = "";
                    }
                }
                if (ownFarmRegrowthBool) ownFarmRegrowthOb.SetActive(false);
                if (ownFarmProductionBool) ownFarmProductionOb.SetActive(false);
                if (ownFarmFertilizationBool) ownFarmFertilizationOb.SetActive(false);
                if (ownFarmSpecialBuildingBool) ownFarmSpecialBuildingOb.SetActive(false);
            }
            else // NON LOCKED AREA
            {
                if (IsInvoking(moneyChangeFunction))
                    CancelInvoke(moneyChangeFunction);

                // This tile becomes the one the refresh coroutine follows.
                continueData = data;
                bool shouldContinue = false;

                PlantData cropData = data.cropData;
                bool nullCrop = cropData == null;

                // Title, Regrowth is disabled if no plant or cropData
                if (ownFarmTitleBool && !nullCrop)
                {
                    // The translation key is parsed from the asset name: the text after the first
                    // underscore, up to the next one, lower-cased. For example,
                    // 'Seed_AppleTree_01' becomes 'appletree', a tree, with key 'item.apple' plus
                    // 'label.tree'. 'X_HabaneroPepper' gives 'item.habanero', and 'X_Coffee' gives
                    // 'item.coffeebean'.
                    string itemName = cropData.name;
                    int indJunk = itemName.IndexOf('_');
                    string s_Name = indJunk < 0 ? itemName : itemName.Substring(indJunk + 1);
                    int indOne = s_Name.IndexOf('_');
                    string noDashPostfix = (indOne >= 0 ? s_Name.Substring(0, indOne) : s_Name).ToLower();
                    bool isTree = noDashPostfix.Contains("tree");
                    string cleanedName = noDashPostfix.Replace("tree", "")
                        .Replace(" ", "");
                    string habaneroRepCleaned = noDashPostfix.Contains("habanero") ? cleanedName.Replace("pepper", "") : cleanedName;

                    // Reuses or adds a Translator on the title, then reloads it with the new keys.
                    if (!ownFarmTitleOb.TryGetComponent(out Translator translator)) translator = ownFarmTitleOb.AddComponent<Translator>();
                    string storeBaseKey = "item." + habaneroRepCleaned + (habaneroRepCleaned.Contains("coffee") ? "bean" : "");
                    translator.storeBaseKey = storeBaseKey;
                    translator.partTwoKey = isTree ? "label.tree" : "";
                    translator.ReloadKey();
                }
                if (ownFarmTitleBool) ownFarmTitleOb.SetActive(true);

                if (ownFarmDetailsBool)
                {
                    // The stage text colour is reset here because MoneyChangeColor may have tinted
                    // this same row red or gold for a land price.
                    ownFarmDetails.text = ShowGrowthStage(data);
                    ownFarmDetails.color = manager.ui_shadowColor;
                    ownFarmDetailsOb.SetActive(true);
                }

                bool plant = data.isPlanted;
                bool fertilized = data.isFertilized;

                if (plant) // This tile has a plant on it
                {
                    // Display Growth timer in seconds, which are converted to the Manager.cs to reflect time
                    string s = ShowGrowthTimeLeft(data, out float seconds);
                    if (ownFarmGrowthBool)
                    {
                        // The row hides once time runs out, but its text is still written.
                        if (seconds <= 0f) ownFarmGrowthOb.SetActive(false);
                        else ownFarmGrowthOb.SetActive(true);
                        ownFarmGrowth.text = s;
                    }

                    if (ownFarmRegrowthBool && !nullCrop)
                    {
                        ownFarmRegrowthOb.SetActive(data.regrowthsLeft > 0);
                        ownFarmRegrowth.text = language.GetTranslation("cursor.hover.regrowths") + $" {data.regrowthsLeft}";
                    }

                    // Remaining productions: produceAmount 5 after 2 productions gives 3. The row
                    // shows only for finite-regrow producing crops with some productions left.
                    int producer = nullCrop ? 3 - data.producedXTimes : cropData.produceAmount - data.producedXTimes;
                    if (ownFarmProductionBool && !nullCrop)
                    {
                        ownFarmProductionOb.SetActive(!cropData.infiniteRegrow && cropData.producer && producer > 0);
                        ownFarmProduction.text = $"{language.GetTranslation("cursor.hover.produces")} {producer}";
                    }
                    if (ownFarmFertilizationBool)
                    {
                        ownFarmFertilizationOb.SetActive(data.isFertilized);
                        if (fertilized)
                        {
                            string multToDisplay = ReturnFertilizedText(data);
                            ownFarmFertilization.SetText(language.GetTranslation("cursor.hover.fertilized") + " " + multToDisplay);
                        }
                    }
                    if (ownFarmSpecialBuildingBool)
                    {
                        // The tree tap row shows only for a tree crop whose tile holds a building
                        // of type TreeTap.
                        if (!nullCrop
                        && cropData.pollenType == Manager.PollenType.Tree
                        && data.buildingData != null
                        && data.buildingData.data != null
                        && data.buildingData.data.specialBuildingType == SpecialBuildingType.TreeTap)
                        {
                            ownFarmSpecialBuildingOb.SetActive(true);

                            if (data.buildRef.TryGetComponent<TreeTapController>(out var treeTapController))
                            {
                                // Fill percentage floors timer over fill time, so 4.5 s of a 6 s
                                // fill gives 75%. The text reads ready when filled, the percentage
                                // once the tree was full grown, and waiting otherwise.
                                int percentDone = Mathf.FloorToInt((treeTapController.timer / TreeTapController.tapFillTime) * 100);
                                string percentComplete = (treeTapController.Filled ? language.GetTranslation("cursor.hover.treetapready") : (data.wasFullGrown ? percentDone.ToString() + "%" : language.GetTranslation("cursor.hover.treetapwaiting"))) ?? "";
                                ownFarmSpecialBuilding.SetText(language.GetTranslation("building.treetap.title") + ": " + percentComplete);
                            }
                        }
                        else ownFarmSpecialBuildingOb.SetActive(false);
                    }

                    // Only planted tiles need periodic refresh.
                    shouldContinue = true;
                }
                else // Not Planted
                {
                    if (fertilized)
                    {
                        string multToDisplay = ReturnFertilizedText(data);
                        ownFarmFertilization.SetText(language.GetTranslation("cursor.hover.fertilized") + " " + multToDisplay);
                        if (ownFarmFertilizationBool) ownFarmFertilizationOb.SetActive(true);
                    }
                    else if (ownFarmFertilizationBool)
                        ownFarmFertilizationOb.SetActive(false);

                    // Set to false
                    if (ownFarmDetailsBool) ownFarmDetailsOb.SetActive(true);
                    if (ownFarmGrowthBool) ownFarmGrowthOb.SetActive(false);
                    if (ownFarmRegrowthBool) ownFarmRegrowthOb.SetActive(false);
                    if (ownFarmProductionBool) ownFarmProductionOb.SetActive(false);
                    if (ownFarmSpecialBuildingBool) ownFarmSpecialBuildingOb.SetActive(false);
                }

                // A bare fertilized tile shows only the fertilizer line. Title and stage are
                // turned off here after the branch above turned the stage on.
                if (!plant && fertilized && nullCrop) // No crop data (aka no planted plant seed)
                {
                    string multToDisplay = ReturnFertilizedText(data);
                    ownFarmFertilization.SetText(language.GetTranslation("cursor.hover.fertilized") + " " + multToDisplay);
                    if (ownFarmFertilizationBool) ownFarmFertilizationOb.SetActive(true);

                    if (ownFarmTitleBool) ownFarmTitleOb.SetActive(false);
                    if (ownFarmDetailsBool) ownFarmDetailsOb.SetActive(false);
                }

                if (textParentOb == null) textParentOb = textParent.gameObject;
                textParentOb.SetActive(true);
                // The coroutine sets continuingGrowth before its first yield, so the flag is
                // already true when StartCoroutine returns and a later call will not start a
                // second one.
                if (!continuingGrowth && shouldContinue)
                {
                    continueRoutine = StartCoroutine(ContinueToUpdateGrowthDetails());
                }
                else if (!shouldContinue && continueRoutine != null)
                {
                    // An unplanted tile stops any refresh still running.
                    continuingGrowth = false;
                    StopCoroutine(continueRoutine);
                }
            }

            // Re-stacks the rows after the visibility changes above.
            SortDetailTexts();
        }
        catch (System.Exception ex)
        {
            // Takes the last frame of the exception's trace, which is this method, so sourceLine
            // is the ShowDetails line that led to the throw; it is 0 when no file info is
            // available.
            StackTrace st = new StackTrace(ex, true);
            int sourceLine = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            UnityEngine.Debug.LogError($"CursorHandler.ShowDetails() : Error Saving Tiles, (source:{sourceLine}) " + ex.Message);
        }
    }

    /// <summary>
    /// High quality shows 2x, medium 1.5x, and any other type 1.16x; the growth coroutine repeats
    /// this mapping inline.
    /// </summary>
    private string ReturnFertilizedText(Manager.FarmTileData data)
    {
        return data.fertilizerData.data.linkedItem.fertilizerType switch
        {
            Manager.FertilizerType.highQuality => "2x",
            Manager.FertilizerType.mediumQuality => "1.5x",
            _ => "1.16x"
        };
    }

    /// <summary>
    /// Refreshes the panel every 0.25 s for continueData, which ShowDetails may point at another
    /// tile between ticks. The loop ends when the tile or its crop is gone. For a planted tile, it
    /// also ends when time is up and no regrowth, production or tree tap row remains on a crop
    /// without infinite regrowth.
    /// </summary>
    private IEnumerator ContinueToUpdateGrowthDetails()
    {
        continuingGrowth = true;

        // Display growth stage strings
        // At 0f mark the 'growth needed' gameobject to be set to false IF the fert function to display doesnt trigger
        // otherwise check to make sure other vars dont need the obj to stay active
        while (true)
        {
            // With this tick interval, a tile swap made in ShowDetails shows here within 0.25 s.
            yield return YieldCache._waitForSeconds0_25;

            if (continueData == null || continueData.cropData == null) break;

            // Needs to be the reference from the cursor and not any designated old variable
            details[1].text = ShowGrowthStage(continueData);

            // Plant Details
            if (continueData.isPlanted)
            {
                // Growth Time Left
                string s = ShowGrowthTimeLeft(continueData, out float seconds);
                // The growth row toggles and re-stacks only when its visibility flips.
                if (details[2] != null)
                {
                    if (seconds <= 0f)
                    {
                        GameObject forL = details[2].gameObject;
                        if (forL.activeSelf)
                        {
                            forL.SetActive(false);
                            SortDetailTexts();
                        }
                    }
                    else
                    {
                        GameObject forL = details[2].gameObject;
                        if (!forL.activeSelf)
                        {
                            forL.SetActive(true);
                            SortDetailTexts();
                        }
                    }

                    details[2].text = s;
                }

                // Regrowth visibility also feeds the exit test below.
                bool regrowObjActive = continueData.regrowthsLeft > 0;
                if (details[3] != null && continueData.cropData != null)
                {
                    GameObject forL = details[3].gameObject;
                    if (forL.activeSelf != regrowObjActive)
                    {
                        forL.SetActive(regrowObjActive);
                        details[3].text = $"{language.GetTranslation("cursor.hover.regrowths")} {continueData.regrowthsLeft}";
                        SortDetailTexts();

                    }
                    else
                    {
                        details[3].text = $"{language.GetTranslation("cursor.hover.regrowths")} {continueData.regrowthsLeft}";
                        // Re-stacks on every tick, even without a visibility change.
                        SortDetailTexts();
                    }
                }

                bool produceObjActive = false;
                // For infinite-regrow crops, the production row is left untouched and
                // produceObjActive stays false.
                if (details[4] != null && continueData.cropData != null && !continueData.cropData.infiniteRegrow)
                {
                    int producer = continueData.cropData.produceAmount - continueData.producedXTimes;
                    produceObjActive = continueData.cropData.producer && producer > 0;
                    GameObject forL = details[4].gameObject;
                    if (forL.activeSelf != produceObjActive)
                    {
                        forL.SetActive(produceObjActive);
                        details[4].text = $"{language.GetTranslation("cursor.hover.produces")} {producer}";
                        SortDetailTexts();
                    }
                    else
                    {
                        details[4].text = $"{language.GetTranslation("cursor.hover.produces")} {producer}";
                        SortDetailTexts();
                    }
                }

                if (details[5] != null)
                {
                    details[5].gameObject.SetActive(continueData.isFertilized);
                    if (continueData.isFertilized)
                    {
                        Manager.FertilizerType fertilizerType = continueData.fertilizerData.data.linkedItem.fertilizerType;
                        string multToDisplay = fertilizerType == Manager.FertilizerType.highQuality
                            ? "2x" : fertilizerType == Manager.FertilizerType.mediumQuality ? "1.5x" : "1.16x";
                        details[5].SetText(language.GetTranslation("cursor.hover.fertilized") + " " + multToDisplay);
                    }
                }

                bool forSpecialBuildingDisplay = false;
                if (details[6] != null)
                {
                    PlantData cropData = continueData.cropData;
                    Manager.BuildingRefInTile buildingData = continueData.buildingData;
                    if (cropData != null
                    && cropData.pollenType == Manager.PollenType.Tree
                    && buildingData != null
                    && buildingData.data != null
                    && buildingData.data.specialBuildingType == SpecialBuildingType.TreeTap)
                    {
                        forSpecialBuildingDisplay = true;
                        details[6].gameObject.SetActive(true);

                        // Uses GetComponent with a null check; the text rules are the same as in
                        // ShowDetails.
                        TreeTapController treeTapC = continueData.buildRef.GetComponent<TreeTapController>();

                        if (treeTapC != null)
                        {
                            int percentDone = Mathf.FloorToInt((treeTapC.timer / TreeTapController.tapFillTime) * 100);
                            string percentComplete = (treeTapC.Filled ? language.GetTranslation("cursor.hover.treetapready") : (continueData.wasFullGrown ? percentDone.ToString() + "%" : language.GetTranslation("cursor.hover.treetapwaiting"))) ?? "";
                            details[6].SetText(language.GetTranslation("building.treetap.title") + ": " + percentComplete);
                        }
                    }
                    else details[6].gameObject.SetActive(false);
                }

                // Exit test: nothing is left to count down on this tile. Infinite-regrow crops
                // never pass it, so their refresh runs until the tile changes or loses its crop.
                if (seconds <= 0f && !forSpecialBuildingDisplay && !produceObjActive && !regrowObjActive && (continueData.cropData == null || (continueData.cropData != null && !continueData.cropData.infiniteRegrow)))
                {
                    // Final Update
                    details[2].gameObject.SetActive(false);
                    SortDetailTexts();
                    break;
                }
            }
        }

        // Lets the next ShowDetails start a fresh coroutine.
        continuingGrowth = false;
    }

    #region Interface Handler
    /// <summary>
    /// Handle of the growth refresh coroutine, used to stop it.
    /// </summary>
    private Coroutine continueRoutine;
    /// <summary>
    /// Method name used with the Invoke helpers; it must match MoneyChangeColor exactly.
    /// </summary>
    private string moneyChangeFunction = "MoneyChangeColor";
    /// <summary>
    /// Panel holder and its pointer parts, cached by the first ShowDetails that positions the
    /// panel.
    /// </summary>
    private RectTransform rectHolder;
    private RectTransform pointShad;
    private RectTransform point;
    #endregion

    #region Multi-Purpose Detail Handling

    /// <summary>
    /// Without a panel root, this borrows the Manager's cursor canvas when Manager is known but
    /// gathers nothing. With a root, it collects every TMP_Text under the first child, inactive
    /// ones included, in hierarchy order; that order fixes the detail indices.
    /// </summary>
    private void FindDetailTexts()
    {
        if (textParent == null)
        {
            textParent = manager != null ? manager.mainCursorCanvas : null;
        }
        else
        {
            // Gather detail texts
            details = textParent.GetChild(0).GetComponentsInChildren<TMP_Text>(true).ToList();
            SortDetailTexts();
        }
    }

    private void AddDetailTexts()
    {
        // The name carries the index the new entry will take, e.g. Detail_7 when seven already
        // exist.
        GameObject newTextOb = new GameObject(); newTextOb.name = $"Detail_{details.Count}";
        newTextOb.transform.SetParent(textParent);
        TMP_Text newText = newTextOb.AddComponent<TMP_Text>();

        details.Add(newText);
        SortDetailTexts();
    }

    /// <summary>
    /// Every entry in details, and resizableBackground, must be non-null. The height is the sum of
    /// (row height + 10) over active rows plus a 50 margin; rows are then placed top-down from that
    /// height after half the margin. For example, two active rows 40 high give 50 + 50 + 50 = 150
    /// for the background, the first row at 150 − 25 − 50 = 75 and the second at 25, leaving half
    /// the margin below.
    /// </summary>
    private void SortDetailTexts()
    {
        // Calculate total height needed for all active elements
        float totalHeight = 0f;
        float originalSpacing = 10f;
        int count = details.Count;

        for (int i = 0; i < count; i++)
        {
            TMP_Text text = details[i];
            if (text.gameObject.activeSelf)
            {
                float height = text.rectTransform.sizeDelta.y;
                totalHeight += height + originalSpacing;
            }
        }

        // Add margin at top and bottom
        float margin = 50f;
        totalHeight += margin;

        // Resize background to fit
        Vector2 originalSizeDelta = resizableBackground.sizeDelta;
        // Only the height changes; the width is kept.
        resizableBackground.sizeDelta = new Vector2(originalSizeDelta.x, totalHeight);

        bool half = false;
        for (int i = 0; i < count; i++)
        {
            TMP_Text textObj = details[i];
            if (textObj.gameObject.activeSelf)
            {
                RectTransform text = textObj.rectTransform;

                if (!half)
                {
                    // Half the margin is taken only once, before the first active row.
                    totalHeight -= margin / 2f;
                    half = true;
                }

                float height = text.sizeDelta.y;
                totalHeight -= (height + originalSpacing);
                text.anchoredPosition = new Vector2(0, totalHeight);
            }
        }
    }

    #endregion
}
