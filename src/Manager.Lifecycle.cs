/*
 * Sets up the game's central manager when the scene loads and provides farm-grid lookups, Steam
 * Deck on-screen keyboard handling and main-menu teardown. Unity runs Awake before Start, and
 * Start relies on Awake's work: it reads the camera cached there. Awake resolves scene references,
 * switches the canvases to screen-space overlay, seeds gold and prepares the multi-buy menu
 * springs. Start fills the trunk/shadow pool that RemoveAllMenuObjects later returns objects to,
 * and registers the Steam keyboard callback that OnDisable disposes. Farm tiles sit in a 2D array
 * offset by minX/minY, while river tiles are kept in a separate list.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Steamworks;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class Manager : MonoBehaviour
{
    public bool OverrideUnlockShop
    {
        get => overrideUnlockShop;
        // Besides storing the value, the setter raises swapOverrideShop and mirrors the value into
        // currentShopOverride. It rebuilds the shop only in play mode, so setting it outside play
        // mode changes fields only.
        set
        {
            overrideUnlockShop = value;
            swapOverrideShop = true;
            currentShopOverride = value;

            if (Application.isPlaying)
                GenerateShopItems();
        }
    }

    // Gold Currency Related Stuff.
    [HideInInspector]
    public int GoldCurrency
    {
        get { return _gold; }
        // goldSpend becomes true only when the new amount is strictly lower; for example, 100 to
        // 80 gives true, while 100 to 100 or 100 to 120 gives false. The gold text refreshes on
        // every assignment, even when the value is unchanged.
        set
        {
            if (value < _gold)
                goldSpend = true;
            else
                goldSpend = false;
            _gold = value;
            SetGoldText();
        }
    }

    public int callbackOrder { get { return 0; } }

    [Obsolete]
    public int GetProgressLevel { get { return currentProgressLevel; } }
    [Obsolete]
    public int SetProgressLevel { set { if (value > currentProgressLevel) currentProgressLevel = value; } }

    public bool Started { get { return started; } }
    /// <summary>
    /// Any assigned value clears started; the value itself is ignored.
    /// </summary>
    public bool ResetStart { set {started = false; } }
    public int SetSeedIndex { get { return saveSeedIndex; } 
        set { 
            saveSeedIndex = value; 
        }
    }

    /// <summary>
    /// Steam invokes this when the floating keyboard closes. It deactivates the field that
    /// ShowKeyboard stored, then clears the EventSystem selection so focus does not stay on that
    /// field.
    /// </summary>
    private void OnKeyboardDismissed(FloatingGamepadTextInputDismissed_t result)
    {
        if (selectedSteamDeckInputField != null)
        {
            selectedSteamDeckInputField.DeactivateInputField();
            selectedSteamDeckInputField = null;
        }
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void ShowKeyboard(TMP_InputField inputField)
    {
        // Off a Steam Deck nothing happens. The field is stored before the keyboard opens so that
        // OnKeyboardDismissed can find it; the numbers give the text field's x, y, width and
        // height.
        if (!SteamUtils.IsSteamRunningOnSteamDeck())
        {
            return;
        }
        selectedSteamDeckInputField = inputField;
        SteamUtils.ShowFloatingGamepadTextInput(EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeSingleLine, 0, 0, 300, 50);
    }

    private void Awake()
    {
        // The list is created only when it is null, so an existing list is kept.
        if (destructionList == null)
            destructionList = new List<DestructionListItem>();

        CheckChineseIOS();

        mainCamera = Camera.main;

        sortingLayerIdGround = SortingLayer.NameToID("Ground");
        sortingLayerIdDefault = SortingLayer.NameToID("Default");
        sortingLayerIdHovering = SortingLayer.NameToID("Hovering");

        instance = this;

        mainCanvasRect.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

        if (cursor == null)
        {
            // Prefers the CursorHandler singleton and otherwise searches the scene, including
            // inactive objects. If neither finds one, the next line throws.
            cursor = CursorHandler.instance != null ? CursorHandler.instance : FindAnyObjectByType<CursorHandler>(FindObjectsInactive.Include);
        }
        cursor.cursorSpr.enabled = false;

        cursorUIVersion.gameObject.SetActive(true);
        cursorUIVersion.parent.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

        transitionCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // This flag chooses which child of each tutorial panel becomes visible; for the fishing
        // part 2 panel, the index is the opposite of the other panels.
        bool printTotalItems = false;

        // If a panel lacks the expected children, GetChild throws; the error is logged so the rest
        // of Awake still runs.
        try
        {
            if (printTotalItems)
            {
                var logObFirst = tut_BuildDestructionOb.transform.GetChild(0).GetChild(1).gameObject;
                logObFirst.SetActive(true);
                var logObSec = tut_BuildMoveOb.transform.GetChild(0).GetChild(1).gameObject;
                logObSec.SetActive(true);
                var logObThird = tut_SickleHarvestOb.transform.GetChild(0).GetChild(1).gameObject;
                logObThird.SetActive(true);
                var logObFour = tut_AxeExpandOb.transform.GetChild(0).GetChild(1).gameObject;
                logObFour.SetActive(true);
                var logObFive = tut_AutoSeederOb.transform.GetChild(0).GetChild(1).gameObject;
                logObFive.SetActive(true);

                var logObSix = tut_FishingMinigamePart2Ob.transform.GetChild(0).GetChild(0);
                logObSix.gameObject.SetActive(true);
            }
            else
            {
                var regObFirst = tut_BuildDestructionOb.transform.GetChild(0).GetChild(0).gameObject;
                regObFirst.SetActive(true);
                var regObSec = tut_BuildMoveOb.transform.GetChild(0).GetChild(0).gameObject;
                regObSec.SetActive(true);
                var regObThird = tut_SickleHarvestOb.transform.GetChild(0).GetChild(0).gameObject;
                regObThird.SetActive(true);
                var regOb = tut_AxeExpandOb.transform.GetChild(0).GetChild(0).gameObject;
                regOb.SetActive(true);
                var regObFour = tut_AutoSeederOb.transform.GetChild(0).GetChild(0).gameObject;
                regObFour.SetActive(true);

                var regObFive = tut_FishingMinigamePart2Ob.transform.GetChild(0).GetChild(1).gameObject;
                regObFive.SetActive(true);
            }
        }
        catch(Exception e)
        {
            Debug.LogError("Error with Tutorial Stuff in Awake(), " + e.Message);
        }
        
        // This goes through the GoldCurrency setter, so goldSpend is computed against the current
        // _gold and the gold text is drawn.
        GoldCurrency = 1;

        aStarController = FindFirstObjectByType<AstarPath>();

        var vString = "v " + Application.version;

        versionText.text = vString;
        versionTextMainMenu.text = vString;
        versionTextPauseMenu.text = vString;

        // The List constructor copies the elements, so later changes to littleGuys do not alter
        // baseGuys.
        baseGuys = new List<LittleGuy>(littleGuys);

        visibilityButtonOrigin = visibilityButton.anchoredPosition;
        lockButtonOrigin = lockButton.anchoredPosition;

        // Every Button, including inactive ones, ends up with a ButtonHover, and buttons that
        // already have one do not get a second.
        var buttonHovers = FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var buttonHover in buttonHovers)
        {
            if (buttonHover.GetComponent<ButtonHover>() == null)
            {
                buttonHover.AddComponent<ButtonHover>();
            }
        }

        // The current resolution comes from the main window's display before
        // Settings_CheckResolution runs.
        currentRes = new Vector2Int(Screen.mainWindowDisplayInfo.width, Screen.mainWindowDisplayInfo.height);
        Settings_CheckResolution();

        currentHighFade = 0f;
        currentHighScale = 0.8f;
        baseCursorSize = 0.75f;


        // Both springs start at rest at this docked y, with the same stiffness of 1200 and damping
        // of 18.
        multiBuyDockedPos = multiBuyMenu.anchoredPosition.y;

        SpringValue springValue = new SpringValue
        {
            stiffness = 1200f,
            damping = 18f,
            currentValue = multiBuyDockedPos
        };
        multiBuySpring = springValue;

        SpringValue buttons = new SpringValue
        {
            stiffness = 1200f,
            damping = 18f,
            currentValue = multiBuyDockedPos
        };
        multiButtonsSpring = buttons;

        if (buildMoveUI_Ob)
        {
            buildMoveUI_Transform = buildMoveUI_Ob.transform;
            buildMoveUI_Button = buildMoveUI_Ob.GetComponent<Button>();
        }

        allCosmeticDatas = Resources.LoadAll<CosmeticData>("Cosmetics").ToList();

        // Combined bitmask of the Interactibles and Buildings layers.
        mask = LayerMask.GetMask("Interactibles", "Buildings");
    }
    private void Start()
    {
        //move up the slider handles on the settings menu, to match up with the larger tabs for mobile.
        foreach(RectTransform rt in slidersToAdjustForMobile)
        {
            // Each slider becomes 65 units tall, and each handle is inset 8 units at the top and
            // bottom, so it ends up 16 units shorter.
            var newSD = rt.sizeDelta;
            newSD.y = 65f;
            rt.sizeDelta = newSD;
        }

        foreach(RectTransform rt in sliderHandles)
        {
            rt.offsetMin = new Vector2(rt.offsetMin.x, rt.offsetMin.y + 8f);
            rt.offsetMax = new Vector2(rt.offsetMax.x, rt.offsetMax.y - 8f);
        }

        // The camera size is saved before OrthoAdjustMenu(10f, true) changes it, so the earlier
        // size stays available.
        preOrthoAdjust = mainCamera.orthographicSize;

        OrthoAdjustMenu(10f, true);

        var _particleHandler = ParticleHandler.instance != null ? ParticleHandler.instance : FindAnyObjectByType<ParticleHandler>();
        // Spawns 300 white particles at random points within radius 15 of the origin, each with a
        // random second argument between 0.5 and 3.
        for (int i = 0; i < 300; i++)
        {
            var newPos = UnityEngine.Random.insideUnitCircle * 15f;

            _particleHandler.CreateParticle(newPos, UnityEngine.Random.Range(0.5f, 3f), 0f, false, Color.white, null);
        }
        StartCoroutine(PostFixedUpdate());

        // Falls back to the building tile from pergolaData when no tile was assigned.
        if (pergolaTile == null)
        {
            pergolaTile = pergolaData.buildingTile;
        }

        CheckSaveTimerForSaveButton();

        // Creating and returning 500 trunk/shadow objects at once fills the pool before any tree
        // needs one.
        for (int i = 0; i < 500; i++)
        {
            ReturnTrunkOrShadow(CreateTrunkOrShadow());
        }

        // The callback handle is kept in a field so OnDisable can dispose it.
        dismissCallback = Callback<FloatingGamepadTextInputDismissed_t>.Create(OnKeyboardDismissed);
        TryAddShowKeyboardListenerForSteamDeck(farmNameChanger);
        TryAddShowKeyboardListenerForSteamDeck(animalNameMenuField);
        TryAddShowKeyboardListenerForSteamDeck(invenSearch);
        TryAddShowKeyboardListenerForSteamDeck(shopSearch);
        TryAddShowKeyboardListenerForSteamDeck(recipeSearch);
    }

    public void TryAddShowKeyboardListenerForSteamDeck(TMP_InputField inputField)
    {
        // Checked once per field: the listener is added only when Steam is initialized and running
        // on a Deck.
        if (SteamManager.Initialized && SteamUtils.IsSteamRunningOnSteamDeck())
            inputField.onSelect.AddListener(a => { ShowKeyboard(inputField); });
    }

    private void OnDisable()
    {
        dismissCallback?.Dispose();
    }

    Vector3 ScreenToMonitorPosition(Vector3 screenPos)
    {
        float flippedY;
        var mWPosition = Screen.mainWindowPosition;
        // Unity screen y counts from the bottom, so it is flipped to count from the top and then
        // offset by the window position. For example, with height 1080, y 1000 and the window at
        // (100, 50), the result is (x + 100, 130).
        flippedY = Screen.height - screenPos.y + mWPosition.y;
        return new Vector3(screenPos.x + mWPosition.x, flippedY);
    }

    void ApplySafeArea(RectTransform rt)
    {
        Rect safeArea = Screen.safeArea;

        // Uses the canvas scale factor unless the canvas is missing or world-space, in which case
        // it uses 1.
        float scaleFactor = canvas && canvas.renderMode != RenderMode.WorldSpace
            ? canvas.scaleFactor
            : 1f;

        float left = safeArea.xMin;
        // Each inset is the gap between the screen edge and the safe area. For example, width 2400
        // with safeArea.xMax 2300 gives right = 100; at scale factor 2 this sets offsetMax.x to
        // -50.
        float right = Screen.width - safeArea.xMax;
        float bottom = safeArea.yMin;
        float top = Screen.height - safeArea.yMax;

        rt.offsetMin = new Vector2(left / scaleFactor, bottom / scaleFactor);
        rt.offsetMax = new Vector2(-right / scaleFactor, -top / scaleFactor);
    }

    public void RemoveAllMenuObjects()
    {
        Destroy(mainMenuTilemap.gameObject);
        Destroy(mainMenuWaterTilemap.gameObject);

        menuTreeData.Clear();

        foreach (Transform tree in menuTreeHolder)
        {
            var obTree = tree.gameObject;

            if (tree.childCount > 0)
            {
                // The loop walks backwards because SetParent(null) removes the child and shifts
                // the indices. Pooled trunk/shadow children are detached so they survive the
                // tree's Destroy and go back to the pool; any other children are destroyed with
                // the tree.
                for (int i = tree.childCount - 1; i >= 0; i--)
                {
                    var child = tree.GetChild(i);
                    var childOb = child.gameObject;
                    if (findTrunkOb.TryGetValue(childOb, out var trunkShad))
                    {
                        child.SetParent(null);
                        ReturnTrunkOrShadow(trunkShad);
                    }
                }
            }
            // Destroy is deferred until the end of the frame, so enumerating menuTreeHolder is not
            // disturbed.
            Destroy(obTree);
        }
    }

    public void DisableSplashScreenOnMenuReEnter()
    {
        splashScreenHolder.SetActive(false);
    }

    public FarmTileData GetFarmTileAt(int x, int y)
    {
        // World coordinates are shifted into array indices; for example, minX -10 and x -7 give
        // mapX 3. Anything outside the grid returns null.
        var mapX = x - minX;
        var mapY = y - minY;
        if (mapX >= 0 && mapX < gridWidth && mapY >= 0 && mapY < gridHeight)
        {
            return tileData[mapX, mapY];
        }
        return null;
    }

    public FarmTileData GetRiverTileAt(int x, int y)
    {
        var vect2 = new Vector2Int(x, y);
        // This is a linear search that returns null when the list is null or empty, or when no
        // tile matches.
        if (riverData != null && riverData.Count > 0)
        {
            return riverData.Find(a => a.tilePos == vect2);
        }
        return null;
    }

    public void SetFarmTileAt(int x, int y, FarmTileData dataRef)
    {
        var mapX = x - minX;
        var mapY = y - minY;
        // Out-of-range coordinates only log a message; nothing is stored.
        if (mapX >= 0 && mapX < gridWidth && mapY >= 0 && mapY < gridHeight)
        {
            tileData[mapX, mapY] = dataRef;
        }
        else
        {
            Debug.Log("didn't find a tile to set");
        }
    }

    public void BellNotificationEnable()
    {
        // Toggles the flag. CheckBellNotification then shows the disabled icon when the flag is
        // true and rings the bell in both cases.
        normalNotificationsDisabled = !normalNotificationsDisabled;
        CheckBellNotification();
    }

    private void CheckBellNotification()
    {
        //true means its disabled
        bellNotificationDisabled.SetActive(normalNotificationsDisabled);
        bellNotificationAnim.SetTrigger("ringBell");
    }

    void EnableAnimOfShimmerInventoryButton()
    {
        // The animator is enabled only if the shimmer object has one; this method never disables
        // it.
        var shimmerAnim = shimmerInventory.GetComponent<Animator>();
        if(shimmerAnim != null)
        {
            shimmerAnim.enabled = true;
        }
    }

    public void CheckChineseIOS()
    {
    }
}
