using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Tilemaps;
using System.Linq;
using Pathfinding;

public partial class Manager : MonoBehaviour
{
    private bool IsLikelySteamDeck()
    {
        bool isSteamOs = Environment.OSVersion.Platform == PlatformID.Unix;

        // Can't directly check arch without P/Invoke — fallback to heuristic
        int width = Screen.currentResolution.width;
        int height = Screen.currentResolution.height;

        bool isDeckResolution = (width == 1280 && height == 800);

        return isSteamOs && isDeckResolution;
    }

    private void DealWithSteamDeckNMobileFirstLoad()
    {
        if (!fullScreen)
        {
            Settings_EnableFullScreen();
        }
    }

    public async Awaitable PreStartStuff(bool loaded, Stopwatch watch = null)
    {
        Application.targetFrameRate = startUpFrameRateCap;
        main = Camera.main;
        randomInt = UnityEngine.Random.Range(0, 10000);
        timeManager = ManageTime.instance;
        portalIdleAnim = portalObject.GetComponent<Animator>();
        if (groundPortalToSpawnAt != null)
        {
            groundPortalToSpawnAt.preReqWarpPoint.SetActive(true);
        }
        playerMoney = 10;
        ShowMoney();
        ShowLevel();

        if (!loaded)
        {
            RunWelcomeFlow();
        }
        else
        {
            LoadTutorialData();
            await UnityEngine.Awaitable.BackgroundThreadAsync();
            LoadFarmTileData(false);
            await UnityEngine.Awaitable.MainThreadAsync();
        }

        if (loaded)
        {
            CheckFarmTileData();
            CheckPlayerMessages();
        }
        await InitializeGameWorldAsync(watch);
        await LoadAllBuildingsAndLGAsync(watch, loaded);
        await GeneratePossibleHarvestableTileList(0.02f, true, watch);
        await UnityEngine.Awaitable.MainThreadAsync();
    }

    public async Awaitable PostStartStuff(Stopwatch watch = null)
    {
        if(LicenseAgreement.allLicensesAccepted)
        {
            // Setup version number
            versionNumberTMPRight.text = GameSaveVersion.Load().ToStringNoB();
            versionNumberTMPLeft.text = VersionNoData.versionNoFileLoader.ToStringNoB();
        }
    }

    public void AllStartStuff(bool loaded, float delta)
    {
        try
        {
            SetupProgressData();

            // Check if user is playing on Steam Deck
            bool isSteamDeck = CheckSteamDeckNForceFullscreenIfSo();

            // Grab the global scale factor stuff
            SettingsHolder holder = SettingsHolder.instance != null ? SettingsHolder.instance : FindAnyObjectByType<SettingsHolder>();
            

            List<TutorialDetails> alllTutos;
            TutorialDetails firstTutTD;
            if (!loaded)
            {
                fishingDisabledAtStart = true;
                StartCurrentFarmName("Untitled Terrace");
                if(!mainLoaded)
                {
                    if(mainMenu.gameObject.activeSelf == false)
                    {
                        currentStripType = StripType.Horizontal;
                    }
                    if (isSteamDeck == false)
                    {
                        CallStrip();
                    }
                    if (isSteamDeck == true)
                    {
                        currentStripType = StripType.FullScreen;
                        CallStrip();
                    }
                }
                if (SaveManager.loadedMainMenuFile == false)
                {
                    float mainMenuCamZoom = 0.02f;
                    Settings_UiScale.value = isSteamDeck ? -0.02f : mainMenuCamZoom;
                }
                if(isSteamDeck)
                {
                    if (holder != null)
                    {
                        holder.ChangeResolutionScale(0.65f); // Change camera resolution, but not the UI one
                    }
                    
                }
                if (isSteamDeck == true)
                {
                    DealWithSteamDeckNMobileFirstLoad();
                }

                #region Check is everything is clean
                GameObject[] allb = SaveManager.FindGameObjectsWithLayer(6);
                if (allb.Length > 0)
                {
                    foreach (GameObject go in allb)
                    {
                        if (go.CompareTag("Building"))
                        {
                            if (markets.Count == 0)
                            {
                                if (go.TryGetComponent<BuildingRef>(out BuildingRef br))
                                {
                                    if (br.dataRef != null)
                                    {
                                        if (br.dataRef.buildingName == "Storage")
                                        {
                                            br.isPlaced = true;
                                            go.SetActive(true);
                                            markets.Add(go);
                                        }
                                        else
                                        {
                                            go.SetActive(false);
                                        }
                                    }
                                    else
                                    {
                                        go.SetActive(false);
                                    }
                                }
                                else
                                {
                                    go.SetActive(false);
                                }
                            }
                            else
                            {
                                go.SetActive(false);
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                if (isSteamDeck == true && !fullScreen)
                {
                    Settings_EnableFullScreen();
                }
            }

            CheckBuildingTiles();
            
            if (amountOfItemsToSell < 0)
            {
                amountOfItemsToSell = 1;
            }

            ChangeAmountToSell(0);
            ChangeAmountToBuy(0);
           

            alllTutos = Resources.LoadAll<TutorialDetails>("Tutorials").ToList();
            TutorialHandler th = TutorialHandler.instance != null ? TutorialHandler.instance : FindFirstObjectByType<TutorialHandler>();
            firstTutTD = th.startTutorial;
            th.SetupATutorial(firstTutTD == null ? alllTutos.Find(x => x.index == 0) : firstTutTD);

            


            #region Carry Wierd Shit...
            GameObject[] alll = GameObject.FindGameObjectsWithTag("Carry");
            int hCountTemp = alll.Length;
            int hCountInitial = 100;
            int hCountToUse = hCountTemp < hCountInitial ? hCountInitial : hCountTemp;

            if (itemsToCarry == null)
            {
                itemsToCarry = new List<CarryItem>(hCountToUse);
            }

            for (int i = 0; i < alll.Length; i++)
            {
                GameObject gj = alll[i];
                Transform trans = gj.transform;

                CarryItem newCI = new CarryItem
                {
                    transRef = trans,
                    obToCarry = gj,
                    lastKnownPosition = trans.position,
                    setPos = true
                };

                AddCarryItem(newCI);
            }
            #endregion

            if (allPlants != null && allPlants.Count > 0)
            {
                int pCount = allPlants.Count;
                for (int i = 0; i < pCount; i++)
                {
                    CalculateTileShakes(allPlants[i]);
                }
            }

            if (plantsInForest != null && plantsInForest.Count > 0)
            {
                int pCount = plantsInForest.Count;
                for (int i = 0; i < pCount; i++)
                {
                    CalculateTileShakes(plantsInForest[i]);
                }
            }

            sorting = false;
            if (maxSortGroup > 2)
            {
                maxSortGroup = 2;
            }
            sortingGroup = maxSortGroup;
            SetSortingLayerText();
            SetSortingVisibility();
            SortingChangeLayer(0);
            currentRainIntensity = 0;
            targetRainIntensity = 0;
            thunderSoundTime = 0f;

            try
            {
                if (audioManagerSet == false)
                {
                    audioManager = AudioManager.instance == null ? FindAnyObjectByType<AudioManager>() : AudioManager.instance;
                    
                    if (audioManager != null)
                    {
                        audioManagerSet = true;
                    }
                }
                else
                {
                    if (audioManager == null)
                    {
                        audioManagerSet = false;
                    }
                }

                if (audioManagerSet == true)
                {
                    audioManager.DayNightAmbientSwap(DayNightHandler.instance.nightTime);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Error " + ex.Message);
            }

            if (sortHandler == null)
            {
                sortHandler = SortingHandler.instance != null ? SortingHandler.instance : FindAnyObjectByType<SortingHandler>();
            }
            sortHandler.LGH_SortLittleGuys((int)LittleGuyHandler.SortGuyType.ByName);
            LGH_CheckButtonStuff(lgh_currentSortGuyType);
            LGH_SetGuyAmountText();

            CheckKeyInHoverString();

            AreaPlantCheckSprite();
            AP_CheckSeeds();
            ap_wasMarked = true;
            sortHandler.SortInventoryItems(inventoryTabSelected);
            sortHandler.SortShopItems(shopTabSelected);
            ResetActiveScrollbar();
            CheckEdgeScroll();
            CheckFullScreen();
            CheckWindowed();
            CheckTopMost();
            CheckDestructionLayers();
            CheckShopSlotNotifications();

            RefreshDisplays();

            CheckMainDisplayName();

            Invoke("StartJournalNLanguage", 0.05f);

            if (animalButton.gameObject.activeSelf == false)
            {
                // If we already have animal slots in the list, all we need to do is have the button active again :)
                if (animalSlots != null && animalSlots.Count > 0 || unlockedAnimals != null && unlockedAnimals.Count > 0)
                {
                    animalButton.gameObject.SetActive(true);
                }
            }

            if (animalSlots == null || animalSlots != null && animalSlots.Count <= 0)
            {
                SortAnimalSlots(null, 0);
            }

            int bsc = saveBuildingScroll != 0 ? saveBuildingScroll * 7 : 0;
            CheckBuildingMMMoveable(bsc);
            int csc = saveSeedScroll != 0 ? saveSeedScroll * 7 : 0;
            CheckSeedMMMoveable(csc);

            started = true;
            mainLoaded = true;

            if(loaded)
            {
                OrthoAdjust(preOrthoAdjust, true);
            }

            if(!loaded)
            {
                foreach (InventoryItem inv in inventory)
                {
                    inventorySlotFinder.TryAdd(inv.itemRef, new InventoryInternalTracker { inventorySlotRef = inv });
                }
            }

            GrabPlant(0);

            CheckForAllWaterTiles();
            CheckForShorelineTiles();
            
            UIAdjust();
            CheckPurchasableLand();

            if (areaPlant == true)
            {
                if (ap_areaPlantButtonImage == null)
                {
                    ap_areaPlantButtonImage = ap_areaPlantButton.GetComponent<Image>();
                }
                SelectTool(ap_areaPlantButtonImage, true);
            }

            SlideOutMenu();

            if (hasEverOpenedProgressButton == true)
            {
                shimmerProgress.SetActive(false);
            }

            if (hasEverOpenedInventoryButton == false)
            {
                Invoke("EnableAnimOfShimmerInventoryButton", 2f);
            }
            else
            {
                shimmerInventory.SetActive(false);
            }

            CheckBellNotification();

            ScrollSeedDisplayAtStart();

            LGH_SetGuyAmountText();
            sortHandler.LGH_SortLittleGuys((int)lgh_currentSortGuyType);

            CheckPullTabFellasSlot();

            AutoLevelDefaultCheck();
            if (holder != null)
            {
                holder.CheckSettings();
            }

            CheckVsync();
            CheckFPS();
        }
        catch (Exception ex)
        {
            StackTrace st = new StackTrace(ex, true); // true = load source info
            int line = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError(string.Format("Error in Manager.AllStartStuff() : Error, (source:{0}) ", line) + ex.Message);
        }
    }

    private void ScrollSeedDisplayAtStart()
    {
        // Scroll so you see your current seed
        if (plantToPlant != null && plantToPlant.itemRef != null)
        {
            Item its = plantToPlant.itemRef;
            if (availableSeeds != null && availableSeeds.Count > 0 && middleSlotHolders != null && middleSlotHolders.Count > 0)
            {
                InventoryItem itsSeedItem = availableSeeds.Find(x => x.itemRef == its);
                if (itsSeedItem != null && itsSeedItem.itemRef != null)
                {
                    int indexOfSeed = availableSeeds.IndexOf(itsSeedItem);
                    MiddleSlotHolders mshh = middleSlotHolders.Find(x => x.item == its);
                    if (mshh != null)
                    {
                        selectedHighlighter.SetParent(seedDisplayParent);
                        highlighterSlotTarget = mshh.slotRef;
                        selectedHighlighter.position = highlighterSlotTarget.position;

                        int attempts = 0;
                        while (true)
                        {
                            int seedToCheckLowNum = saveSeedScroll != 0 ? saveSeedScroll * 7 : 0;
                            bool largerThanLow = indexOfSeed >= seedToCheckLowNum;
                            bool smallerThanLow = indexOfSeed < seedToCheckLowNum + 7;

                            if (largerThanLow && smallerThanLow == false)
                            {
                                ScrollSeedMM(1);
                            }
                            else if (largerThanLow == false && smallerThanLow)
                            {
                                ScrollSeedMM(-1);
                            }

                            if (cs_Empty)
                            {
                                ScrollSeedMM(-saveSeedScroll);
                            }

                            if (largerThanLow && smallerThanLow || cs_Empty)
                            {
                                break;
                            }

                            attempts++;

                            if (attempts >= 10)
                            {
                                break;
                            }
                        }
                        selectedHighlighter.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    private void StartJournalNLanguage()
    {
        try
        {
            LanguageHandler lh = LanguageHandler.Instance == null ? FindAnyObjectByType<LanguageHandler>() : LanguageHandler.Instance;
            lh.SelectLanguage();
        }
        catch(Exception e)
        {
            Debug.LogError("StartJournalNLanguage() : Error while starting journal and language");
        }
    }

    public static void CheckKeyInHoverString()
    {
        SaveManager sm = instance.saveManager;
        if (sm == null)
        {
            sm = SaveManager.instance ? SaveManager.instance : FindAnyObjectByType<SaveManager>();
        }

        ButtonHover[] buttonHover = FindObjectsByType<ButtonHover>(FindObjectsSortMode.None);
        foreach (ButtonHover bh in buttonHover)
        {
            if (bh.id != default(KeyID))
            {
                if (bh.textRef != null)
                {
                    HotKey name = (HotKey)sm.GetType().GetField("key_" + bh.id).GetValue(sm);
                    if (name != null)
                    {
                        bh.textRef.text = name.KeyName;
                    }
                }
                else
                {
                    if (bh.hoverText.Contains(")"))
                    {
                        HotKey name = (HotKey)sm.GetType().GetField("key_" + bh.id).GetValue(sm);
                        if (name != null)
                        {
                            string ini = "(" + name.KeyName;
                            int em = bh.hoverText.IndexOf(')');
                            string endSubstring = bh.hoverText.Substring(em, bh.hoverText.Length - em);

                            bh.hoverText = ini + endSubstring;
                        }
                    }
                    else
                    {
                        HotKey name = (HotKey)sm.GetType().GetField("key_" + bh.id).GetValue(sm);
                        if (name != null)
                        {
                            string ini = "(" + name.KeyName + ") ";
                            string end = bh.hoverText;

                            bh.hoverText = ini + end;
                        }
                    }
                }
            }
        }
    }

#if false
    private async Awaitable ScanAsync(AstarPath astar, NavGraph[] graphs = null, int stepsPerFrame = 8)
    {
        if (graphs == null)
            graphs = astar.graphs;

        var p = astar.ScanAsync(graphs);

        int framesWaited = 0;

        while (p.MoveNext())
        {
            framesWaited++;
            await UnityEngine.Awaitable.NextFrameAsync();
        }
    }
#endif

    public async Awaitable TotalGraphScanAsync(bool fast)
    {
        float spf = aStarController.rspf;
        if (fast)
        {
            aStarController.rspf = 120;
        }

        await ScanAsync(aStarController, null, 4);
        aStarController.rspf = spf;
    }

    private void TotalGraphScan()
    {
        if (aStarController == null)
        {
            aStarController = AstarPath.active == null ? FindAnyObjectByType<AstarPath>() : AstarPath.active;
        }
        initialGraphScanStarted = true;
        aStarController.Scan();
    }

    public void SetupMenuForest(float delta)
    {
        if (menuTreeData == null)
        {
            menuTreeData = new List<FarmTileData>();
        }

        MenuButterflies();

        int maxY = 0;
        int minY = 0;
        bool firstTime = true;

        int currentCheck = 0;

        var boundsInt = mainMenuTilemap.cellBounds;

        int minX = boundsInt.xMin;
        int minZ = boundsInt.yMin;
        int maxX = boundsInt.xMax;
        int maxZ = boundsInt.yMax;

        bool doHorizGrasses = false;
        for (int x = minX; x < maxX; x++)
        {
            for (int z = minZ; z < maxZ; z++)
            {
                Vector2Int tilePos = new Vector2Int(x, z);
                TileBase tb = mainMenuTilemap.GetTile((Vector3Int)tilePos);
                if (tb == null)
                {
                    continue;
                }

                if (tb == forestTile)
                {
                    if (firstTime)
                    {
                        minY = z;
                        firstTime = false;
                    }
                    if (z > maxY)
                    {
                        maxY = z;
                    }

                    if (doHorizGrasses)
                    {
                        doHorizGrasses = false;
                        if (UnityEngine.Random.value < 0.6f)
                        {
                            GameObject newObj = new GameObject();
                            SpriteRenderer coolSprend = newObj.AddComponent<SpriteRenderer>();
                            coolSprend.sprite = menuBushSprites[UnityEngine.Random.Range(0, menuBushSprites.Count)];
                            coolSprend.spriteSortPoint = SpriteSortPoint.Pivot;
                            newObj.transform.position = (Vector2)tilePos + new Vector2(0.5f + UnityEngine.Random.Range(-0.4f, 0.4f), 0.5f + UnityEngine.Random.Range(-0.3f, -0.55f));
                            newObj.transform.SetParent(menuTreeHolder);
                        }
                    }

                    currentCheck++;
                    if (currentCheck != 2)
                    {
                        doHorizGrasses = true;
                        if (UnityEngine.Random.value < 0.3f)
                        {
                            GameObject newObj = new GameObject();
                            SpriteRenderer coolSprend = newObj.AddComponent<SpriteRenderer>();
                            coolSprend.sprite = menuGrassSprites[UnityEngine.Random.Range(0, menuGrassSprites.Count)];
                            coolSprend.spriteSortPoint = SpriteSortPoint.Pivot;
                            newObj.transform.position = (Vector2)tilePos + new Vector2(0.5f + UnityEngine.Random.Range(-0.35f, 0.35f), 0.5f + UnityEngine.Random.Range(-0.35f, 0.35f));
                            newObj.transform.SetParent(menuTreeHolder);
                        }
                    }
                    else
                    {
                        currentCheck = 0;
                        FarmTileData tileD = new()
                        {
                            valuesSet = true,
                            tilePos = tilePos,
                            locked = true,
                        };
                        menuTreeData.Add(tileD);
                    }
                }
                else if (tb == pondTile)
                {
                    PondDetailManager pondManager = PondDetailManager.Instance != null ? PondDetailManager.Instance : FindAnyObjectByType<PondDetailManager>();
                    pondManager.CheckPondTile(new Vector3Int(tilePos.x, tilePos.y, 0), true, false);
                }
                else
                {
                    doHorizGrasses = true;
                    if (UnityEngine.Random.value < 0.4f)
                    {
                        bool side = UnityEngine.Random.value < 0.5f;
                        GameObject newObj = new GameObject();
                        SpriteRenderer coolSprend = newObj.AddComponent<SpriteRenderer>();
                        coolSprend.sprite = menuGrassSprites[UnityEngine.Random.Range(0, menuGrassSprites.Count)];
                        coolSprend.spriteSortPoint = SpriteSortPoint.Pivot;
                        newObj.transform.position = (Vector2)tilePos + new Vector2(0.5f + UnityEngine.Random.Range(-0.35f, -0.2f), 0.5f + (side ? UnityEngine.Random.Range(-0.25f, -0.4f) : UnityEngine.Random.Range(0.25f, 0.4f)));
                        newObj.transform.SetParent(menuTreeHolder);

                        GameObject newObj2 = new GameObject();
                        SpriteRenderer coolSprend2 = newObj2.AddComponent<SpriteRenderer>();
                        coolSprend2.sprite = menuGrassSprites[UnityEngine.Random.Range(0, menuGrassSprites.Count)];
                        coolSprend2.spriteSortPoint = SpriteSortPoint.Pivot;
                        newObj2.transform.position = (Vector2)tilePos + new Vector2(0.5f + UnityEngine.Random.Range(0.2f, 0.35f), 0.5f + (side ? UnityEngine.Random.Range(-0.25f, -0.4f) : UnityEngine.Random.Range(0.25f, 0.4f)));
                        newObj2.transform.SetParent(menuTreeHolder);

                        GameObject newObj3 = new GameObject();
                        SpriteRenderer coolSprend3 = newObj3.AddComponent<SpriteRenderer>();
                        coolSprend3.sprite = menuGrassSprites[UnityEngine.Random.Range(0, menuGrassSprites.Count)];
                        coolSprend3.spriteSortPoint = SpriteSortPoint.Pivot;
                        newObj3.transform.position = (Vector2)tilePos + new Vector2(0.5f + UnityEngine.Random.Range(-0.2f, 0.2f), 0.5f + (side ? UnityEngine.Random.Range(0.25f, 0.4f) : UnityEngine.Random.Range(-0.25f, -0.4f)));
                        newObj3.transform.SetParent(menuTreeHolder);
                    }
                    else
                    {
                        GameObject newObj = new GameObject();
                        SpriteRenderer coolSprend = newObj.AddComponent<SpriteRenderer>();
                        coolSprend.sprite = menuGrassSprites[UnityEngine.Random.Range(0, menuGrassSprites.Count)];
                        coolSprend.spriteSortPoint = SpriteSortPoint.Pivot;
                        newObj.transform.position = (Vector2)tilePos + new Vector2(0.5f + UnityEngine.Random.Range(-0.35f, 0.35f), 0.5f + UnityEngine.Random.Range(-0.35f, 0.35f));
                        newObj.transform.SetParent(menuTreeHolder);
                    }

                }
            }
        }

        Vector2Int centerOfMenuTrees = menuTreeData[Mathf.FloorToInt(menuTreeData.Count / 2f)].tilePos;
        treeMenuCenter = new Vector3(centerOfMenuTrees.x, Mathf.Floor((maxY + minY) / 2f));
        foreach (FarmTileData td in menuTreeData)
        {
            if (td.locked == false)
            {
                continue;
            }
            int ranspawn = UnityEngine.Random.Range(0, 6);
            Vector3 tpos = (Vector2)td.tilePos + new Vector2(0.5f, 0.5f);
            var prefabF = forestPlants[ranspawn];
            CreateGrownPlant(td, prefabF, tpos, true, delta, true, menuTreeHolder, 1f, true);
        }
        menuForestSetup = true;
    }

    public Vector3Int MenuForestBounds()
    {
        var boundsInt = mainMenuTilemap.localBounds;
        return new Vector3Int(Mathf.FloorToInt(UnityEngine.Random.Range(boundsInt.min.x, boundsInt.max.x)), Mathf.FloorToInt(UnityEngine.Random.Range(boundsInt.min.y, boundsInt.max.y)));
    }

    private void MenuButterflies()
    {
        if (!spawnedMenuButterflies)
        {
            for (int i = 0; i < 50; i++)
            {
                GameObject butterflyObject2 = Instantiate(prefabButterfly, MenuForestBounds(), Quaternion.identity);
                butterflyObject2.transform.localScale = Vector3.one * (UnityEngine.Random.Range(0.9f, 1.1f));
                SpriteRenderer butterflyRenderer = butterflyObject2.GetComponent<SpriteRenderer>();
                float rHue = UnityEngine.Random.value;
                butterflyRenderer.color = Color.HSVToRGB(rHue, 1f, 1f);

                butterflyObject2.transform.SetParent(menuTreeHolder);
                butterflyObject2.GetComponent<Butterfly>().menuButter = true;
            }
            return;
        }
    }

    private async Awaitable SetupForest(float delta, bool async = true, Stopwatch watch = null)
    {
        treeLogsForest = new List<FarmTileData>();

        Vector3 middleSpot = Vector3.zero;
        Vector2 midBuildPos = Vector2.zero;
        Vector2 buildingInMiddlePos = Vector2.zero;

        if (wasF == false)
        {
            if (researcher_set == false)
            {
                GameObject[] researchers = GameObject.FindGameObjectsWithTag("Researcher");
                if (researchers.Length > 0)
                {
                    foreach (GameObject go in researchers)
                    {
                        if (go.TryGetComponent<FindResearcher>(out FindResearcher fr))
                        {
                            researcher_Prefab = fr;
                            researcher_set = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (researcher_Prefab == null)
                {
                    researcher_set = false;
                }
            }

            if (researcher_set == false)
            {
                if(researcher_PrefabSetter != null)
                {
                    researcher_Prefab = researcher_PrefabSetter;
                    researcher_set = true;
                }
                
            }
            
#if UNITY_EDITOR
            forestTilemap.ClearAllTiles();
#endif
            
            middleSpot = new Vector3(0, 0);
            midBuildPos = (Vector2Int)forestTilemap.WorldToCell(middleSpot);
            bool noMarkets = markets.Count == 0;
            buildingInMiddlePos = noMarkets ? midBuildPos + new Vector2(0, 1) : FindOutBuildingPos();
            #region Markets Spawn In Forest
            if (noMarkets)
            {
                GameObject newMarket = Instantiate(marketPrefab, middleSpot + new Vector3(0f, 1f), Quaternion.identity);
                markets.Add(newMarket);
                newMarket.SetActive(true);
                BuildingRef newMarketRef = newMarket.GetComponent<BuildingRef>();
                newMarketRef.isPlaced = true;
                TreeWalkingDetails starTreeDetails = treeDetFromDataList.Find(x => x.data.treeName == "TreeStar");
                newMarketRef.holderTrans = starTreeDetails.holderTrans;
                CallProgressLevel("TotalGraphScan");

                CallClearSurroundingForest(buildingInMiddlePos);
            }
            #endregion
        }

        // Move camera to buildingInMiddle
        mainCam.transform.position = new Vector3(buildingInMiddlePos.x, buildingInMiddlePos.y, 0);

        float zscale = UnityEngine.Random.value;
        float zminscale = 0.25f;
        int gridSpace = 20;
        float scaleToUse = bigForest ? 0.8f + (zscale * 0.4f) : zminscale + (zscale * (1 - zminscale));
        int skipNumberV = bigForest ? 1 : 2;
        int skipNumberH = bigForest ? 2 : 4;

        for (int x = -gridSpace; x < gridSpace; x += skipNumberV)
        {
            for (int y = -gridSpace; y < gridSpace; y += skipNumberH)
            {
                // Skip the center cell
                if (x == buildingInMiddlePos.x && y == buildingInMiddlePos.y) continue;

                // Calculate distance from center
                float distance = Vector2.Distance(buildingInMiddlePos, new Vector2(x, y));

                // Probability decreases with distance (adjust curve as needed)
                float spawnChance = Mathf.InverseLerp(gridSpace, 0, distance);

                if (UnityEngine.Random.value < spawnChance)
                {
                    SpawnObject(x, y, scaleToUse);
                }
            }
        }

        await UnityEngine.Awaitable.MainThreadAsync();

        GameObject[] researchers2 = GameObject.FindGameObjectsWithTag("Researcher");
        if (researchers2.Length > 0)
        {
            foreach (GameObject go in researchers2)
            {
                if (go.TryGetComponent<CheckForestLMB_Collision>(out CheckForestLMB_Collision cflmbC))
                {
                    forestCol2D.shapeCount++;
                    Transform spTrans = go.transform;
                    Vector3Int posToCheck = forestTilemap.WorldToCell(new Vector3(spTrans.position.x, spTrans.position.y));
                    Vector2 ToV2 = (Vector2Int)posToCheck;
                    forestCol2D.SetPath(forestCol2D.shapeCount - 1, new Vector2[]
                    {
                        ToV2 + new Vector2(0.25f, 0.25f),
                        ToV2 + new Vector2(0.75f, 0.25f),
                        ToV2 + new Vector2(0.75f, 0.75f),
                        ToV2 + new Vector2(0.25f, 0.75f),
                    });

                    Destroy(go);
                    await UnityEngine.Awaitable.WaitForSecondsAsync(0.0001f);
                    await UnityEngine.Awaitable.MainThreadAsync();
                    continue;
                }
                Destroy(go);
            }
        }

        researcher_set = false;
        researcher_Prefab = null;

        GameObject CreateResearcher(Vector3 tapPos)
        {
            if (researcher_set == false)
            {
                researcher_Prefab = researcher_PrefabSetter;
                researcher_set = true;
            }

            GameObject newResearcher = Instantiate(researcher_PrefabSetter.gameObject, tapPos, researcher_PrefabSetter.transform.rotation);
            newResearcher.SetActive(true);
            return newResearcher;
        }

        void SpawnObject(int x, int y, float s)
        {
            if (!forestTilemap.HasTile(new Vector3Int(x, y, 0)))
            {
                int radiusAddend = bigForest ? 14 : 11;
                int midAddend = bigForest ? -1 : 1;
                
                if (Vector2Int.Distance(new Vector2Int(x, y), new Vector2Int((int)midBuildPos.x, (int)midBuildPos.y)) <= radiusAddend)
                {
                    // Manhattan distance from building
                    bool wrongSpot = Mathf.Abs(midBuildPos.x - x) < 3 || Mathf.Abs(midBuildPos.y - y) < 2 || (0f <= Vector2.Distance(midBuildPos, new Vector2(x, y)) && Vector2.Distance(midBuildPos, new Vector2(x, y)) <= 5f);
                    if (wrongSpot == false)
                    {
                        Vector3 originalPosition = middleSpot + new Vector3(zscale + x, zscale + y);
                        if (UnityEngine.Random.Range(0, 2) == 1)
                        {
                            GameObject researcher2 = CreateResearcher(originalPosition);
                            researcher2.transform.SetParent(testR);
                            return;
                        }
                        PlantData pbResearcher;
                        if (UnityEngine.Random.Range(0, 2) == 1)
                        {
                            pbResearcher = HandleForestTreeType(new Vector2(x, y), scaleToUse);
                        }
                        else
                        {
                            pbResearcher = HandleForestTreeType(new Vector2(x, y), scaleToUse);
                        }
                        if (pbResearcher == null)
                        {
                            return;
                        }

                        GameObject researcher = CreateResearcher(originalPosition);

                        HandleRespurcher(researcher, pbResearcher);
                        researcher.transform.SetParent(testR);
                        return;
                    }
                    
                }
                PlantData pb = HandleForestTreeType(new Vector2(x, y), scaleToUse);
                if (pb == null)
                {
                    return;
                }
                Vector3 tPos = middleSpot + new Vector3(zscale + x, zscale + y);
                tPos += wasF ? Vector3.zero : new Vector3(midBuildPos.x, midBuildPos.y);

                Vector3Int cellPosInt = forestTilemap.WorldToCell(tPos);
                if (forestTilemap.HasTile(cellPosInt) == false && markets.Count > 0)
                {
                    patchOfGrasses.Add(cellPosInt);
                }
                
                GameObject treeObj;
                GameObject treeType = pb.prefab;
                if (treeType != null)
                {
                    treeObj = Instantiate(treeType, Vector3.zero, Quaternion.identity);
                }
                else
                {
                    treeObj = Instantiate(grassPrefab, Vector3.zero, Quaternion.identity);
                }

                if(pb.forest == false)
                {
                    gridSystemMarket.SetUpGrid(treeObj.transform, 0.15f, 0f, GridSystem.market_instance);
                    treeObj.GetComponent<TREEPOS>().UniqueStart(tPos, new Vector3(0.5f, 0.5f, 0f), true);
                    
                }
                else
                {
                    gridSystem.SetUpGrid(treeObj.transform);
                    treeObj.GetComponent<TREEPOS>().UniqueStart(tPos, new Vector3(0.5f, 0.5f, 0f));
                    
                }

                TreeWalkingDetails tempD = treeDetFromDataList.Find(x => x.data == pb);
                SpriteRenderer[] sprites = treeObj.GetComponentsInChildren<SpriteRenderer>();
                foreach (SpriteRenderer sp in sprites)
                {
                    sp.transform.localScale *= scaleToUse;
                }

                BoxCollider2D boxC = treeObj.GetComponent<BoxCollider2D>();
                if (boxC != null)
                {
                    boxC.size *= (scaleToUse + 1) - 1f;
                    if (tempD.data.forest == false)
                    {
                        if (tempD.data.treeName != "TreeStar")
                        {
                            boxC.size *= 0.75f;
                        }
                    }

                    
                }
                TreeScaleAdjust[] scaleAdjusts = treeObj.GetComponentsInChildren<TreeScaleAdjust>();
                if (scaleAdjusts != null && scaleAdjusts.Length > 0)
                {
                    foreach (TreeScaleAdjust scaleAdjust in scaleAdjusts)
                    {
                        scaleAdjust.savedScale = scaleToUse;
                    }

                }

                if (asyncTest)
                {
                    asyncAmount++;
                    return;
                }

                if (forest == false)
                {
                    grid.InsertObject(tPos, treeObj, 0.15f);
                    treeObj.transform.SetParent(grid.holder.transform);
                }
                

                LifeForm lfObj = treeObj.GetComponent<LifeForm>();


                lfObj.dontShakeOnStart = false;
                lfObj.rootPosInt = new Vector2Int((int)tPos.x, (int)tPos.y);
                lfObj.LifeStart();
                lfObj.currentDay = 0;

                lfObj.GrowLife(0, true, true);
                lfObj.lf_Rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
                lfObj.MinimalStart();
#if false
                forestPlants.Add(lfObj);
#endif
                lfObj.treeParentRef = treeObj.transform;
                lfObj.allowedToWalk = true;
                lfObj.forrestGuy = true;
                //------------------------------------------------------- THAT UNIQUE ONE
                if (tempD.data.startTreeStat == 3)
                {
                    lfObj.currentTreeStat = 3;
                    lfObj.HandleTreeState();
                    lfObj.InitialSetupForGrown(lfObj.currentDay);
                    if (pb.forest == false)
                    {
                        Vector3Int newPos = treeGrid.WorldToCell((Vector2)lfObj.rootPosInt);
                        if (!treeGrid.HasTile(newPos))
                        {
                            treeGrid.SetTile(newPos, farmTile);
                        }
                    }

                    if (pb.treeName == "TreeStar")
                    {
                        treesThatAreAliveOnLoad.Add(lfObj.gridPos);
                        treesThatAreAlive.Add(lfObj.gridPos);

                        starTrees.Add(lfObj);
                        lfObj.coolIdentifier = treesThatAreAlive.Count - 1;
                        lfObj.uniqueIdentSet = true;
                        if (lfObj.checkingForStars == false)
                        {
                            lfObj.checkingForStars = true;
                            StartCoroutine(lfObj.StarTreeChecker(0.5f));
                        }

                        LifeForm lfT = tempD.GetLifeForm(lfObj.treeParentRef);

                        if (TreeAnimalHandler.instance.TryGetAnimalFromList(tempD.creatureAnimalName, out Item item))
                        {
                            tempD.creature = Instantiate(item.itemStoragePrefab, lfT.pointofuse_position, Quaternion.identity);
                        }

                        if (tempD.creature == null)
                        {
                            Debug.Log("Tree Star Creature (Walker) was banned...");
                            starTreeWalkersPTActive = false;
                        }
                        else
                        {
                            Transform animTrans = tempD.creature.transform;
                            animTrans.SetParent(lfT.animalSlot);
                            Destroy(animTrans.GetComponent<Animator>());
                            if (forest == true)
                            {
                                animTrans.localPosition += new Vector3(10, 10, 0) + new Vector3(UnityEngine.Random.Range(0f, 0.2f), UnityEngine.Random.Range(0f, 0.2f), 0);
                            }
                            AlterWalkerCreature aw = tempD.creature.GetComponent<AlterWalkerCreature>();
                            aw.treeDetails = tempD;
                            aw.isForestGuy = true;
                            aw.canMove = true;
                            if (!animalCharacters.Contains(aw))
                            {
                                animalCharacters.Add(aw);
                            }

                            tempD.SetupBaseForAnimalGroupsAndMore();
                        }

                    }
                    else if (pb.treeName == "TreeMarble")
                    {
                        TreeWalkingDetails treeDetails = treeDetFromDataList.Find(x => x.data.treeName == "TreeMarble");
                        if (treeDetails.timeToResetMarble)
                        {
                            ClearMarbleTreeAvailables(pb.treeName);
                            treeDetails.timeToResetMarble = false;
                        }

                        if (treeDetails.fish != null)
                        {
                            treeDetails.fish.SetActive(true);
                        }
                    }
                    else if (pb.treeName == "TreeWood")
                    {
                        TreeWalkingDetails treeDetails = treeDetFromDataList.Find(x => x.data.treeName == "TreeWood");
                        if (treeDetails.timeToResetWoods)
                        {
                            ClearTreeAvailables(pb.treeName);
                            treeDetails.timeToResetWoods = false;
                        }

                        if (treeDetails.fish != null)
                        {
                            treeDetails.fish.SetActive(true);
                        }
                    }
                    else if (pb.treeName == "TreeStone")
                    {
                        TreeWalkingDetails treeDetails = treeDetFromDataList.Find(x => x.data.treeName == "TreeStone");
                        if (treeDetails.timeToResetStone)
                        {
                            ClearStoneTreeAvailables(pb.treeName);
                            treeDetails.timeToResetStone = false;
                        }

                        if (treeDetails.fish != null)
                        {
                            treeDetails.fish.SetActive(true);
                        }
                    }
                }
            }
        }
        
        ToggleTestHolderForest(true);
        if (asyncTest == true)
        {
            asyncTest = false;
            await UnityEngine.Awaitable.MainThreadAsync();
        }
        CheckForestCollision();
    }

    public Vector2Int FindOutBuildingPos()
    {
        int counter = 0;
        while (true)
        {
            counter++;
            Vector3Int randomForestPoint = Vector3Int.FloorToInt(UnityEngine.Random.insideUnitSphere * 7f);

            if (forestTilemap.HasTile(randomForestPoint))
            {
                continue;
            }

            Vector3Int adjustedPos = randomForestPoint + new Vector3Int((int)midTile_Pos_2.x, (int)midTile_Pos_2.y);
            bool dontContinue = CheckMidPointsIfFree(adjustedPos, false);
            if (dontContinue)
            {
                continue;
            }

            return new Vector2Int(adjustedPos.x, adjustedPos.y);
        }
    }

    private PlantData HandleForestTreeType(Vector2 tilePos, float distance)
    {
        PlantData selectedPlant = null;
        if (newForestGen == true)
        {
            float x = tilePos.x;
            float y = tilePos.y;
            float value1 = Mathf.PerlinNoise(x * perl1Scale + perl1ForestOffset.x, y * perl1Scale + perl1ForestOffset.y) * perl1Amp;
            float value2 = Mathf.PerlinNoise(x * perl2Scale + perl2ForestOffset.x, y * perl2Scale + perl2ForestOffset.y) * perl2Amp;
            float value3 = Mathf.PerlinNoise(x * perl3Scale + perl3ForestOffset.x, y * perl3Scale + perl3ForestOffset.y) * perl3Amp;
            float value4 = Mathf.PerlinNoise(x * perl4Scale + perl4ForestOffset.x, y * perl4Scale + perl4ForestOffset.y) * perl4Amp;
            float value5 = Mathf.PerlinNoise(x * perlEmptyForestScale + perlEmptyForestOffset.x, y * perlEmptyForestScale + perlEmptyForestOffset.y) * perlEmptyForestAmp;

            float combinedValue = (value1 + value2 + value3) / 3f;

            if ((x + y) % 2 != 0)
            {
                if (value5 <= (0.6f * perlEmptyForestAmp))
                {
                    if (combinedValue < 0.65f)
                    {
                        if (saveManager == null)
                        {
                            saveManager = SaveManager.instance != null ? SaveManager.instance : FindAnyObjectByType<SaveManager>();
                        }

                        farmTilemap.SetTile(new Vector3Int((int)System.Math.Round(x), (int)System.Math.Round(y)), saveManager.allTiles[33]);
                    }
                    return selectedPlant;
                }
            }

            if (combinedValue >= 0.9f)
            {
                selectedPlant = forestPlants[UnityEngine.Random.Range(0, 3)];
            }
            else if (combinedValue >= 0.7f)
            {
                selectedPlant = forestPlants[UnityEngine.Random.Range(0, 6)];
            }
            else if (combinedValue >= 0.62f)
            {
                selectedPlant = forestPlants[6];
            }
            else if (combinedValue >= 0.56f)
            {
                selectedPlant = forestPlants[7];
            }
            else if (combinedValue >= 0.4f)
            {
                if (combinedValue < 0.48f)
                {
                    selectedPlant = forestPlants[UnityEngine.Random.Range(0, 6)];
                }
                else
                {
                    selectedPlant = forestPlants[8];
                }

            }
            else if (combinedValue <= 0.3f)
            {
                selectedPlant = forestPlants[UnityEngine.Random.Range(0, 6)];
            }

            if (combinedValue < 0.65f)
            {
                if(saveManager == null)
                {
                    saveManager = SaveManager.instance != null ? SaveManager.instance : FindAnyObjectByType<SaveManager>();
                }
                farmTilemap.SetTile(new Vector3Int((int)Math.Round(x), (int)Math.Round(y)), saveManager.allTiles[33]);
            }
            

            return selectedPlant;
        }

        float chance = UnityEngine.Random.value;
            if (distance <= 10)
        {
            if (chance <= 0.7f)
            {
                selectedPlant = forestPlants[UnityEngine.Random.Range(0, 3)];
            }
            else
            {
                selectedPlant = forestPlants[UnityEngine.Random.Range(3, 6)];
            }
        }
        else if (distance > 10 && distance < 28)
        {
            float t = distance / 28f;

            // Tips on which of the forest scalings you use (60% of spawning between 0-3)
            float value = Mathf.Lerp(0.7f, 0.5f, t);

            if (chance <= value)
            {
                selectedPlant = forestPlants[UnityEngine.Random.Range(0, 3)];
            }
            else
            {
                selectedPlant = forestPlants[UnityEngine.Random.Range(3, 6)];
            }
        }
        else
        {
            selectedPlant = forestPlants[UnityEngine.Random.Range(0, 6)];
        }

        return selectedPlant;

        
    }

    public ProgressLevelData GetActiveProgressGoal
    {
        get
        {
            return activeProgressGoal;
        }
    }

    private void SortProgressDatas()
    {
        int currentIndexToCheckFor = 0;
        int totalProgressDatas = allProgressDatas.Count;
        List<ProgressLevelData> tempList = new List<ProgressLevelData>();
        while(true)
        {
            if(currentIndexToCheckFor >= totalProgressDatas)
            {
                break;
            }

            ProgressLevelData plData = allProgressDatas.Find(x => x.progressOrderID == currentIndexToCheckFor);
            if (plData == null)
            {
                Debug.LogError("SortProgressDatas() : We missing ID: " + currentIndexToCheckFor + " in the progress datas list");
                break;
            }
            tempList.Add(plData);
            currentIndexToCheckFor++;
        }
        allProgressDatas = tempList;
    }
}
