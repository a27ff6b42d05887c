using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// The forest and the start-up: the fields and steps that PreStartStuff, AllStartStuff,
/// SetupForest and the main menu's start (SaveManager.StartStuffNoSave) use.
/// </summary>
public partial class Manager : MonoBehaviour
{
    #region Start-up
    public int startUpFrameRateCap = 240;
    Camera main;
    public Camera mainCam;
    int randomInt;
    ManageTime timeManager;

    public GameObject portalObject;
    Animator portalIdleAnim;
    GroundPortal groundPortalToSpawnAt;

    /// <summary>
    /// The gold a new farm is welcomed with (RunWelcomeFlow).
    /// </summary>
    int playerMoney;

    public TMP_Text versionNumberTMPLeft;
    public TMP_Text versionNumberTMPRight;

    /// <summary>
    /// A portal on the ground that the player can be sent to; preReqWarpPoint is shown once the
    /// farm has started.
    /// </summary>
    public class GroundPortal
    {
        public GameObject preReqWarpPoint;
    }
    #endregion

    #region Main menu
    public GameObject anchorObject;
    public List<GameObject> axeToolObjectList;
    public List<GameObject> sickleToolObjectList;
    public GameObject axeToolParentObject;
    public GameObject sickleToolParentObject;
    public Transform littleGuyHolder;

    [HideInInspector] public int zoomOutPercent;
    [HideInInspector] public int zoomOutPercentFromShift;
    [HideInInspector] public bool hasNotDisplayedFirstPopup;
    [HideInInspector] public bool displayingMainMenu;
    [HideInInspector] public bool displayingOnBoardWindow;

    /// <summary>
    /// Seconds the menu camera may take to ease onto the menu forest before it is put there.
    /// </summary>
    const float menuCameraTeleportTime = 1f;
    #endregion

    #region Forest
    public bool forest;
    public bool bigForest;
    public Tilemap forestTilemap;
    public PolygonCollider2D forestCol2D;
    public Tilemap treeGrid;
    public TileBase farmTile;
    public GameObject grassPrefab;
    public GameObject marketPrefab;
    public Transform testR;
    public GridSystem grid;
    public GridSystem gridSystem;
    public GridSystem gridSystemMarket;
    public Vector2 midTile_Pos_2;
    public List<TreeWalkingDetails> treeDetFromDataList;

    public FindResearcher researcher_PrefabSetter;
    FindResearcher researcher_Prefab;
    bool researcher_set;
    bool wasF;
    bool asyncTest;
    int asyncAmount;

    [HideInInspector] public List<FarmTileData> treeLogsForest;
    [HideInInspector] public List<Vector3Int> patchOfGrasses = new List<Vector3Int>();
    [HideInInspector] public List<Vector2Int> treesThatAreAlive = new List<Vector2Int>();
    [HideInInspector] public List<Vector2Int> treesThatAreAliveOnLoad = new List<Vector2Int>();
    [HideInInspector] public List<LifeForm> starTrees = new List<LifeForm>();
    [HideInInspector] public List<AlterWalkerCreature> animalCharacters = new List<AlterWalkerCreature>();
    [ReadOnly] public bool starTreeWalkersPTActive = true;

    /// <summary>
    /// How far around the market a new farm's land is cleared of forest.
    /// </summary>
    const int clearedForestRadius = 3;
    #endregion

    #region PreStartStuff
    /// <summary>
    /// A new farm: the player is welcomed with playerMoney gold.
    /// </summary>
    void RunWelcomeFlow()
    {
        GoldCurrency = playerMoney;
    }

    /// <summary>
    /// Hides the tutorial popups whose tutorials the loaded flags say are done.
    /// </summary>
    void LoadTutorialData()
    {
        HideDoneTutorial(tut_BuildMoveOb, tutorial_buildMoveDone);
        HideDoneTutorial(tut_BuildDestructionOb, tutorial_buildDestructionDone);
        HideDoneTutorial(tut_AxeExpandOb, tutorial_axeExpandDone);
        HideDoneTutorial(tut_SickleHarvestOb, tutorial_sickleHarvestDone);
        HideDoneTutorial(tut_MarkForHarvestOb, tutorial_markForHarvestDone);
        HideDoneTutorial(tut_AutoSeederOb, tutorial_autoSeederDone);
        HideDoneTutorial(tut_WaterPlantOb, tutorial_waterPlantDone);
        HideDoneTutorial(tut_FishingMinigamePart1Ob, tutorial_fishingMinigamePart1Done);
        HideDoneTutorial(tut_FishingMinigamePart2Ob, tutorial_fishingMinigamePart2Done);
        HideDoneTutorial(SeedTutorial_Popup, seedTutorialPart1 && seedTutorialPart2);
        CheckShowListTut();
    }

    void HideDoneTutorial(GameObject tutorialOb, bool done)
    {
        if (done && tutorialOb != null)
        {
            tutorialOb.SetActive(false);
        }
    }

    /// <summary>
    /// Runs off the main thread, on the loaded tile data only. A loaded farm starts with no tile
    /// targeted by a worker or an animal and none under a cloud, unless keepTargets.
    /// </summary>
    void LoadFarmTileData(bool keepTargets)
    {
        if (tileData == null || keepTargets)
        {
            return;
        }
        foreach (FarmTileData data in tileData)
        {
            if (data == null)
            {
                continue;
            }
            data.currentlyTargeted = false;
            data.currentlyClouded = false;
        }
    }

    /// <summary>
    /// Fills every cell of the grid that the load left empty from the farm tilemap, so
    /// GetFarmTileAt finds a tile everywhere on the grid. A forest cell, or a cell with no tile,
    /// is locked.
    /// </summary>
    void CheckFarmTileData()
    {
        if (tileData == null)
        {
            return;
        }
        int width = tileData.GetLength(0);
        int height = tileData.GetLength(1);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (tileData[x, y] != null)
                {
                    continue;
                }
                Vector2Int pos = new Vector2Int(x + minX, y + minY);
                TileBase tile = farmTilemap.GetTile((Vector3Int)pos);
                tileData[x, y] = new FarmTileData()
                {
                    valuesSet = true,
                    tilePos = pos,
                    locked = tile == null || tile == forestTile,
                };
            }
        }
    }

    /// <summary>
    /// Shows the player's message setting: the bell shows whether notices are turned off.
    /// </summary>
    void CheckPlayerMessages()
    {
        CheckBellNotification();
    }

    void ShowMoney()
    {
        SetGoldText();
    }

    /// <summary>
    /// The progress goals show only while one is left to reach.
    /// </summary>
    void ShowLevel()
    {
        if (progressRefHolder == null || progressRefHolder.transform.parent == null || progressDatasFinished == null || allProgressDatasNew == null)
        {
            return;
        }
        progressRefHolder.transform.parent.gameObject.SetActive(progressDatasFinished.Count < allProgressDatasNew.Count);
    }
    #endregion

    #region AllStartStuff
    public void StartCurrentFarmName(string farmName)
    {
        currentSetFarmName = farmName;
        if (farmNameChanger != null)
        {
            farmNameChanger.text = farmName;
        }
    }

    /// <summary>
    /// Shows the page of seven building slots that starts at firstIndex.
    /// </summary>
    void CheckBuildingMMMoveable(int firstIndex)
    {
        ShowMiddleMenuPage(buildingScrollSection, buildingScrollButtons, firstIndex, buildingScrollSection != null ? buildingScrollSection.childCount : 0);
    }

    /// <summary>
    /// Shows the page of seven seed slots that starts at firstIndex.
    /// </summary>
    void CheckSeedMMMoveable(int firstIndex)
    {
        ShowMiddleMenuPage(seedScrollSection, seedScrollButtons, firstIndex, availableSeeds != null ? availableSeeds.Count : 0);
    }

    /// <summary>
    /// The middle menu shows seven slots a page: the children of section from firstIndex to
    /// firstIndex + 6 are shown and the others hidden. Scroll button 0 (back) shows when there is
    /// a page before, button 1 (forward) when there is one after.
    /// </summary>
    void ShowMiddleMenuPage(Transform section, List<GameObject> scrollButtons, int firstIndex, int count)
    {
        if (section != null)
        {
            int childCount = section.childCount;
            for (int i = 0; i < childCount; i++)
            {
                section.GetChild(i).gameObject.SetActive(i >= firstIndex && i < firstIndex + 7);
            }
        }
        if (scrollButtons != null)
        {
            if (scrollButtons.Count > 0 && scrollButtons[0] != null)
            {
                scrollButtons[0].SetActive(firstIndex > 0);
            }
            if (scrollButtons.Count > 1 && scrollButtons[1] != null)
            {
                scrollButtons[1].SetActive(firstIndex + 7 < count);
            }
        }
    }

    /// <summary>
    /// Scrolls the seed middle menu by pages of seven (positive forward), kept within the pages
    /// that the available seeds fill.
    /// </summary>
    public void ScrollSeedMM(int pages)
    {
        int seedCount = availableSeeds != null ? availableSeeds.Count : 0;
        int lastPage = Mathf.Max(0, Mathf.CeilToInt(seedCount / 7f) - 1);
        saveSeedScroll = Mathf.Clamp(saveSeedScroll + pages, 0, lastPage);
        CheckSeedMMMoveable(saveSeedScroll * 7);
    }

    /// <summary>
    /// Sets the game camera's size, at once or eased over a quarter of a second.
    /// </summary>
    void OrthoAdjust(float size, bool instant)
    {
        if (orthoAdjustRoutine != null)
        {
            StopCoroutine(orthoAdjustRoutine);
            orthoAdjustRoutine = null;
        }
        if (instant)
        {
            mainCamera.orthographicSize = size;
            return;
        }
        orthoAdjustRoutine = StartCoroutine(OrthoAdjustEased(size, 0.25f));
    }

    Coroutine orthoAdjustRoutine;

    IEnumerator OrthoAdjustEased(float size, float duration)
    {
        float start = mainCamera.orthographicSize;
        float timer = 0f;
        while (timer < duration)
        {
            timer += Time.deltaTime;
            mainCamera.orthographicSize = Mathf.Lerp(start, size, Mathf.SmoothStep(0f, 1f, timer / duration));
            yield return null;
        }
        orthoAdjustRoutine = null;
    }

    /// <summary>
    /// Slides the side bar off the screen: MenuSlideOut runs every fixed step until it is hidden.
    /// </summary>
    public void SlideOutMenu()
    {
        CancelInvoke("MenuSlideIn");
        cacheSlide = false;
        sideBarSliding = true;
        if (!IsInvoking("MenuSlideOut"))
        {
            InvokeRepeating("MenuSlideOut", 0f, Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// Marks the land that can be bought: a locked tile next to (left, right, above or below) an
    /// owned one.
    /// </summary>
    void CheckPurchasableLand()
    {
        if (tileData == null)
        {
            return;
        }
        int width = tileData.GetLength(0);
        int height = tileData.GetLength(1);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                FarmTileData data = tileData[x, y];
                if (data == null)
                {
                    continue;
                }
                data.purchasable = data.locked && (IsOwnedCell(x - 1, y, width, height) || IsOwnedCell(x + 1, y, width, height) || IsOwnedCell(x, y - 1, width, height) || IsOwnedCell(x, y + 1, width, height));
            }
        }
        checkedPurchasable = true;
    }

    bool IsOwnedCell(int x, int y, int width, int height)
    {
        if (x < 0 || y < 0 || x >= width || y >= height)
        {
            return false;
        }
        FarmTileData data = tileData[x, y];
        return data != null && !data.locked;
    }
    #endregion

    #region SetupForest
    /// <summary>
    /// Clears the forest around center (within clearedForestRadius): the farm's forest tiles there
    /// become owned, empty farm land, and the land that can be bought is marked again.
    /// </summary>
    void CallClearSurroundingForest(Vector2 center)
    {
        Vector2Int mid = new Vector2Int(Mathf.FloorToInt(center.x), Mathf.FloorToInt(center.y));
        for (int x = -clearedForestRadius; x <= clearedForestRadius; x++)
        {
            for (int y = -clearedForestRadius; y <= clearedForestRadius; y++)
            {
                Vector2Int pos = mid + new Vector2Int(x, y);
                if (farmTilemap.GetTile((Vector3Int)pos) != forestTile)
                {
                    continue;
                }
                farmTilemap.SetTile((Vector3Int)pos, farm_Empty);
                FarmTileData data = GetFarmTileAt(pos.x, pos.y);
                if (data != null)
                {
                    data.locked = false;
                    data.purchasable = false;
                }
            }
        }
        CheckPurchasableLand();
    }

    /// <summary>
    /// Runs a start-up step by its method name and counts it in the load progress.
    /// </summary>
    void CallProgressLevel(string stepMethodName)
    {
        Invoke(stepMethodName, 0f);
        SaveManager.CheckLoadProgress(1);
    }

    /// <summary>
    /// A researcher placed where the tree pb was picked is named after it and blocks the left mouse
    /// button like the forest (SetupForest turns it into a square of the forest collider).
    /// </summary>
    void HandleRespurcher(GameObject researcher, PlantData pb)
    {
        researcher.name = "Researcher_" + pb.treeName;
        if (!researcher.TryGetComponent(out CheckForestLMB_Collision _))
        {
            researcher.AddComponent<CheckForestLMB_Collision>();
        }
    }

    /// <summary>
    /// The available logs of a wood tree kind are reset: they leave treeLogsForest.
    /// </summary>
    void ClearTreeAvailables(string treeName)
    {
        ClearForestLogs(treeName);
    }

    /// <summary>
    /// The available logs of a stone tree kind are reset: they leave treeLogsForest.
    /// </summary>
    void ClearStoneTreeAvailables(string treeName)
    {
        ClearForestLogs(treeName);
    }

    /// <summary>
    /// The available logs of a marble tree kind are reset: they leave treeLogsForest.
    /// </summary>
    void ClearMarbleTreeAvailables(string treeName)
    {
        ClearForestLogs(treeName);
    }

    void ClearForestLogs(string treeName)
    {
        if (treeLogsForest != null)
        {
            treeLogsForest.RemoveAll(x => x.cropData != null && x.cropData.treeName == treeName);
        }
    }

    /// <summary>
    /// Shows or hides the holder of the forest's researchers.
    /// </summary>
    void ToggleTestHolderForest(bool show)
    {
        if (testR != null)
        {
            testR.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// The forest collider is on only while it has squares.
    /// </summary>
    void CheckForestCollision()
    {
        forestCol2D.enabled = forestCol2D.shapeCount > 0;
    }

    /// <summary>
    /// True when the spot is taken: a market stands within two tiles of the middle of cell pos,
    /// or, with checkTile, the farm tile there is locked or occupied.
    /// </summary>
    bool CheckMidPointsIfFree(Vector3Int pos, bool checkTile)
    {
        Vector2 middle = new Vector2(pos.x + 0.5f, pos.y + 0.5f);
        foreach (GameObject market in markets)
        {
            if (market != null && Vector2.Distance(market.transform.position, middle) < 2f)
            {
                return true;
            }
        }
        if (checkTile)
        {
            FarmTileData data = GetFarmTileAt(pos.x, pos.y);
            if (data != null && (data.locked || data.isOccupied))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region Main menu (SaveManager.StartStuffNoSave)
    public void CallShowMainMenu()
    {
        mainMenu.gameObject.SetActive(true);
    }

    /// <summary>
    /// The list tutorial stays hidden once it has been seen.
    /// </summary>
    public void CheckShowListTut()
    {
        if (saveShowListTut && showListTutorialOb != null)
        {
            showListTutorialOb.SetActive(false);
        }
    }

    /// <summary>
    /// Applies the loaded settings to the settings menu and the game.
    /// </summary>
    public void LoadSettings()
    {
        QualitySettings.vSyncCount = vsyncEnable ? 1 : 0;
        CheckVsync();
        CheckFPS();
        CheckEdgeScroll();
        CheckFullScreen();
        CheckWindowed();
        CheckTopMost();
        SettingsHolder holder = SettingsHolder.instance != null ? SettingsHolder.instance : FindAnyObjectByType<SettingsHolder>();
        if (holder != null)
        {
            holder.CheckSettings();
        }
    }

    /// <summary>
    /// Deselects what is selected: with DisplayType.all, the held seed or building.
    /// </summary>
    public void ClickDeselectDisplayType(DisplayType type)
    {
        if (type == DisplayType.all)
        {
            ClearItemSelection();
        }
    }

    /// <summary>
    /// On the main menu none of the farm's windows is open: an open pause menu, journal or recipe
    /// book is closed.
    /// </summary>
    public void CheckDefaultOpenWindows()
    {
        if (pauseMenuActive)
        {
            Settings_ClosePause();
        }
        if (journalMenuActive)
        {
            Settings_CloseJournal();
        }
        if (recipeMenuActive)
        {
            Settings_CloseRecipes();
        }
    }

    /// <summary>
    /// The menu camera eases onto the menu forest; if it has not arrived after
    /// menuCameraTeleportTime seconds it is put there at once.
    /// </summary>
    public void CheckTeleportInstantAfterXTime()
    {
        StartCoroutine(TeleportMenuCameraAfter(menuCameraTeleportTime));
    }

    IEnumerator TeleportMenuCameraAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Vector3 target = new Vector3(treeMenuCenter.x, treeMenuCenter.y, cameraTransform.position.z);
        if (cameraTransform.position != target)
        {
            cameraTransform.position = target;
        }
    }
    #endregion
}
