/*
 * Runs one placed beehive. Pollen counts per type grow through AddPollen and timed free additions.
 * Once a second, FixedUpdate calls CheckForHoneyProduction, which spends 20 pollen of one type to
 * start a Honey component on a free frame; finished honey items wait in honeyItemsReadyForHarvest
 * until Harvest spawns them. The same FixedUpdate keeps UI bee icons in step with the bees list,
 * boosts farm tiles around the hive every 30 seconds and fades the panel's canvas group. Levels 0
 * to 2 change bee count, frames, range, sprite and costs through CheckLevelDetails. When loading,
 * ExternalStart runs BaseStartStuff before Start, which then only refreshes, and spawned bees wait
 * for Start before they path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using MessagePack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class Beehive : MonoBehaviour
{
  /// <summary>
  /// The filled value last applied by CheckFilled; the popup and harvest registry are only touched
  /// when filled differs from this.
  /// </summary>
  private bool currentFill;
  [ReadOnly] private bool filled;
  [SerializeField] private GameObject popupMain;
  [SerializeField] private Image popupDisplay;

  public List<Bee> bees = new List<Bee>();

  [SerializeField] private HoneyPercentDisplayer honeyPercentDisplayer;

  [SerializeField] private int lvl = 0;

  private int baseRange = 3;
  [ReadOnly] public bool slidOutUI = false;
  public List<BuildingData> unlocksRequired = new List<BuildingData>();
  private Coroutine slideUIRoutine;

  public SpriteRenderer spriteRenderer;
  public GameObject beeInsideHivePrefab;

  [SerializeField] protected int heldPollenCount;

  /// <summary>
  /// Sentinel cell until ScanForTiles stores the hive's real farm-tilemap cell; CheckBeehiveUIStuff
  /// reads it for the range display.
  /// </summary>
  private Vector3Int homePos = new Vector3Int(-999, -999, -999);

  [ReadOnly] public List<Pollen> pollenTypes = new List<Pollen>();
  public float honeyCreationTime;
  public List<HoneyPrefab> honeyPrefabs = new List<HoneyPrefab>();
  /// <summary>
  /// One entry per honeyPrefabs element, appended by BaseStartStuff; CheckForHoneyProduction uses
  /// it to tell which progress-goal items are honeys.
  /// </summary>
  private List<Item> honeyItems = new List<Item>();
  public GameObject honeyPrefabObject;
  public GameObject beePrefabObject;
  public BuildingRef myRef;

  public AudioClip beeGoInside;
  public AudioClip beeLeave;
  public Sprite[] hiveSprites;

  [ReadOnly] public bool uIEnabled = false;
  public CanvasGroup group;
  public GameObject groupOb;
  [HideInInspector] public float boostNearbyPlants = 0;
  [HideInInspector] public bool scanned = false;

  [SerializeField] private List<int> indexs = new List<int>();

  /// <summary>
  /// Farm tile positions gathered by ScanForTiles and boosted one by one in BoostPlants.
  /// </summary>
  [SerializeField] private List<Vector2Int> indexPos = new List<Vector2Int>();

  /// <summary>
  /// How many frames of the current level accept honey; ExternalStart raises it to at least 1,
  /// AddFrame increments it, and it carries over when the level changes.
  /// </summary>
  [ReadOnly] public int honeyFramesActive = 1;
  /// <summary>
  /// One entry per level, indexed by lvl, so it needs at least lvl + 1 entries.
  /// </summary>
  public List<AllHoneyFrames> honeyFrames = new List<AllHoneyFrames>();

  /// <summary>
  /// Honey components added to this GameObject; idle ones are reused by CreateAHoney before a new
  /// one is added.
  /// </summary>
  [SerializeField] private List<Honey> allHoneyProducers = new List<Honey>();
  public List<Item> honeyItemsReadyForHarvest = new List<Item>();
  /// <summary>
  /// Child whose scale LateUpdate keeps at the inverse of the hive's scale.
  /// </summary>
  public Transform antiScaleTransform;

  public List<GameObject> beeHiveUIs = new List<GameObject>();

  //All UI
  public List<TMP_Text> addFrameTexts = new List<TMP_Text>();

  public List<TMP_Text> upgradeCostTexts = new List<TMP_Text>();
  public List<GameObject> slideOutButtons = new List<GameObject>();
  public List<RectTransform> slideUIs = new List<RectTransform>();

  private Transform tTransform;

  /// <summary>
  /// Set by GetLevelUpCost and GetFrameAddCost and charged by LevelUP and AddFrame, so each holds
  /// the price from the last refresh.
  /// </summary>
  private int levelUpCost;
  private int frameAddCost;

  //PollenType
  private Manager.PollenType requiredPollenType;
  /// <summary>
  /// Set by AddPollen whenever the added type matches requiredPollenType (the enum's default until
  /// CheckForHoneyProduction picks one); FixedUpdate clears it every 15 seconds.
  /// </summary>
  private bool pollenWasAddedDuringTimeframe;

  /// <summary>
  /// Both accumulate time in FixedUpdate: one triggers the 15-second conditional pollen add, the
  /// other the unconditional 30-second add.
  /// </summary>
  private float beehiveCheckTimer_ForceAdd1;
  private float beehiveCheckTimer_BaselineAdd;
  /// <summary>
  /// UI bee icons matched to bees by index: beeInHive[i] shows bees[i] while that bee is inside the
  /// hive.
  /// </summary>
  public List<BeeInHive> beeInHive = new List<BeeInHive>();
  /// <summary>
  /// Per-level movement area for the bee icons, indexed by lvl.
  /// </summary>
  public List<Rect> beeOnFrameMovementMask = new List<Rect>();
  public GameObject hoverUI;
  /// <summary>
  /// Set at the end of a successful BaseStartStuff so Start does not run it a second time after
  /// ExternalStart.
  /// </summary>
  private bool started = false;
  private Manager manager;
  /// <summary>
  /// Once a manager has been found, ManagerNullCheck stops looking and returns false without
  /// checking again.
  /// </summary>
  private bool ignoreManagerCheck = false;
  private bool hovered;
  /// <summary>
  /// Pool for a random required pollen type; when it is empty, Manager.PollenType.Base is used
  /// instead.
  /// </summary>
  private List<Manager.PollenType> availablePollenTypes = new List<Manager.PollenType>(128);

  public static int baseRangeEA = 3;

  public bool Filled
  {
    get => filled;
    set => filled = value;
  }

  public int Lvl
  {
    get => lvl;
    set => lvl = value;
  }

  public int BaseRange => baseRange;

  public Vector3Int HomePos => homePos;

  private bool ManagerNullCheck()
  {
    // Returns true only on a call that found manager null and searched for it, whether or not the
    // search succeeded.
    if (ignoreManagerCheck) return false;

    if (manager == null)
    {
      manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
      if (manager != null) ignoreManagerCheck = true;
      return true;
    }

    ignoreManagerCheck = true;
    return false;
  }

  private void Awake()
  {
    AudioManager.manualAddedFade.Add(gameObject);
    tTransform = transform;
  }

  private void Start()
  {
    if (tTransform == null)
    {
      tTransform = transform;
    }

    // If ExternalStart already ran BaseStartStuff while loading, Start only refreshes the level
    // and lets the bees fly.
    ManagerNullCheck();
    // Running BaseStartStuff again would append every honey item to honeyItems a second time and
    // roll a new audio pitch.
    if (started)
    {
      CheckLevelDetails();
      // Releases the WaitToPathBee coroutines of bees spawned during setup; they poll this flag
      // every 0.2 seconds.
      safeToPathBees = true;
      return;
    }

    BaseStartStuff();

    CheckFilled();
    safeToPathBees = true;
  }

  private bool safeToPathBees = false;

  private void BaseStartStuff()
  {
#region Try-Catch

    try
    {
      // At level 0 the panel starts at height 36, the collapsed height that SlideUIMovement
      // animates up to 78.
      if (lvl == 0)
      {
        RectTransform outDis = beeHiveUIs[lvl].GetComponent<RectTransform>();
        outDis.sizeDelta = new Vector2(outDis.sizeDelta.x, 36);
      }

      foreach (RectTransform rectTransform in slideUIs)
      {
        // 65 is the hidden x position that SlideUIMovement slides from to 1 when the panel opens.
        rectTransform.anchoredPosition = new Vector2(65, rectTransform.anchoredPosition.y);
      }

      GetComponent<AudioSource>().pitch = Random.Range(0.9f, 1.06f);

      foreach (HoneyPrefab hPre in honeyPrefabs)
      {
        // Each HoneyPrefab takes its item from the prefab's ItemRef, so every honey prefab must
        // carry that component.
        Item honeyItemToSet = hPre.prefabHoney.GetComponent<ItemRef>().itemRef;
        hPre.honeyItem = honeyItemToSet;
        honeyItems.Add(honeyItemToSet);
      }

      AdjustRange();

      CheckLevelDetails();
      started = true;
    }
    catch (Exception e)
    {
      StackTrace st = new StackTrace(e, true);
      // The line number comes from the last frame of the exception's stack trace. If this throws,
      // started stays false and Start runs the setup again.
      int lineLoc = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
      Debug.LogError($"Error in loading Beehive BaseStartStuff(): " +
                     $"Error, (source:{lineLoc}) " + e.Message);
    }

#endregion
  }

  public void ExternalStart()
  {
#region Try-Catch

    try
    {
      // Keeps at least one frame usable when loaded data holds zero or less.
      if (honeyFramesActive <= 0) honeyFramesActive = 1;
      BaseStartStuff();

      #region Load In Honeys

      AllHoneyFrames curHoneyFrames = honeyFrames[lvl];
      if (curHoneyFrames != null)
      {
        List<HoneyFrame> curFrames = curHoneyFrames.frames;
        if (curFrames != null)
        {
          int fCount = curFrames.Count;
          if (fCount > 0)
          {
            for (int i = 0; i < fCount; i++)
            {
              HoneyFrame curFrame = curFrames[i];
              if (curFrame != null)
              {
                // A frame is restored if it was marked in use or had partial progress;
                // CreateAHoneyFromLoadData keeps its saved prefab and progress.
                if (curFrame.currentlyInUse || curFrame.honeyProgress > 0)
                {
                  CreateAHoneyFromLoadData(curFrame);
                }
              }
            }
          }
        }
      }

      #endregion

      #region Counting Pollen

      // Adds the loaded per-type counts to heldPollenCount, the running total that
      // CheckForHoneyProduction compares against 20.
      int pollenTypesCount = pollenTypes.Count;
      for (int i = 0; i < pollenTypesCount; i++)
      {
        int num = pollenTypes[i].pollenCount;
        heldPollenCount += num;
      }

      #endregion

      //check for honey upgrade stats after loading in
      CheckHoneyFrameUpgrade();

      CheckFilled();
    }
    catch (Exception e)
    {
      StackTrace st = new StackTrace(e, true);
      int lineLoc = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
      Debug.LogError($"Error in loading Beehive ExternalStart(): " +
                     $"Error, (source:{lineLoc}) " + e.Message);
    }

#endregion
  }

  public void CheckBeehiveUIStuff(bool enable)
  {
    hovered = enable;
    if (enable)
    {
      AdjustRange();
      Vector3Int pos = homePos;
      GameObject displayerOb = honeyPercentDisplayer.gameObject;
      if (!displayerOb.activeSelf)
        displayerOb.SetActive(true);

      // The range grows with level: level 0 gives (3 + 0) * 2 = 6, level 1 gives (3 + 1) * 2 = 8,
      // level 2 gives (4 + 2) * 2 = 12. AdjustRange runs first so baseRange matches the current
      // level.
      honeyPercentDisplayer.CheckOnTiles(pos, false, (BaseRange + Lvl) * 2);
    }
    else
    {
      GameObject displayerOb = honeyPercentDisplayer.gameObject;
      if (displayerOb.activeSelf)
        displayerOb.SetActive(false);
    }
  }

  private void AdjustRange()
  {
    // Level 2 and above scan a 5x5 square, so the range base becomes 4; lower levels use 3.
    if (lvl >= 2)
    {
      baseRange = 4;
      return;
    }

    baseRange = 3;
  }

  private void FixedUpdate()
  {
    // Time.deltaTime inside FixedUpdate returns the fixed timestep, so all timers here advance in
    // fixed steps.
    float tD = Time.deltaTime;

    #region Beehive Honey Check
    beehiveCheckTimer_ForceAdd1 += tD;
    beehiveCheckTimer_BaselineAdd += tD;

    // Every 15 seconds one pollen of the required type is added, but only if none arrived since
    // the last check. The forced add sets the flag too, so the flag is cleared after it. When the
    // 30-second add below fires in the same step, its add sets the flag, and the next 15-second
    // check then adds nothing.
    if (beehiveCheckTimer_ForceAdd1 >= 15f)
    {
      beehiveCheckTimer_ForceAdd1 = 0;
      if (!pollenWasAddedDuringTimeframe)
        AddPollen(1, requiredPollenType);
      pollenWasAddedDuringTimeframe = false;
    }

    if (beehiveCheckTimer_BaselineAdd >= 30f)
    {
      beehiveCheckTimer_BaselineAdd = 0;
      AddPollen(1, requiredPollenType);
    }

    pollenCheckTimer += tD;
    if (pollenCheckTimer >= 1.0f)
    {
      pollenCheckTimer = 0;
      CheckForHoneyProduction();
    }
    #endregion

    #region Bee Stuff

    int beeCount = bees.Count;
    for (int i = 0; i < beeCount; i++)
    {
      Bee curBee = bees[i];

      if (curBee == null) continue;

      // Index i pairs each bee with beeInHive[i]. When the icon list is too short, all missing
      // icons (bees.Count minus icons) are created at once, hidden, and shown on a later step by
      // the else branch.
      if (curBee.insideHive)
      {
        int mInt = beeInHive.Count;
        // Null bees are skipped but still keep their index, so icon indices stay aligned with the
        // bees list.
        if (mInt <= i)
        {
          int howMuch = beeCount - mInt;
          GameObject frameOb = honeyFrames[lvl].frames[0].frameObj;
          for (int j = 0; j < howMuch; j++)
          {
            GameObject cloneOb = Instantiate(beeInsideHivePrefab, frameOb.transform.parent);
            BeeInHive beeTemp = new BeeInHive()
            {
              beeOb = cloneOb
            };
            cloneOb.SetActive(false);
            BeeUIWiggle wiggleScript = cloneOb.AddComponent<BeeUIWiggle>();
            beeTemp.wiggleScriptScr = wiggleScript;
            wiggleScript.rectTransform = cloneOb.GetComponent<RectTransform>();
            wiggleScript.frameTransform = frameOb.GetComponent<RectTransform>();
            wiggleScript.movementBounds = beeOnFrameMovementMask[lvl];
            wiggleScript.StartStuff();
            beeInHive.Add(beeTemp);
          }
        }
        else
        {
          BeeInHive beeTemp = beeInHive[i];
          BeeUIWiggle wiggleScript = beeTemp.wiggleScriptScr;
          if (wiggleScript == null)
          {
            GameObject frameOb = honeyFrames[lvl].frames[0].frameObj;
            GameObject cloneOb = beeTemp.beeOb;
            wiggleScript = cloneOb.AddComponent<BeeUIWiggle>();
            beeTemp.wiggleScriptScr = wiggleScript;
            wiggleScript.rectTransform = cloneOb.GetComponent<RectTransform>();
            wiggleScript.frameTransform = frameOb.GetComponent<RectTransform>();
            wiggleScript.movementBounds = beeOnFrameMovementMask[lvl];
            wiggleScript.StartStuff();
          }

          // A hidden icon is placed on a random active frame and shown. A visible icon placed at
          // another level is moved to this level's frames without changing its active state.
          if (!beeTemp.beeOb.activeSelf)
          {
            SetBeeOnFrame(beeTemp);
          }
          else if (wiggleScript.lvlEnabledWithin != lvl)
          {
            SetBeeOnFrame(beeTemp, false);
          }
        }
      }
      else
      {
        int mInt = beeInHive.Count;
        if (mInt <= i)
        {
          int howMuch = beeCount - mInt;
          AllHoneyFrames honeyFramesTemp = honeyFrames[lvl];
          for (int j = 0; j < howMuch; j++)
          {
            GameObject frameOb = honeyFramesTemp.frames[0].frameObj;
            GameObject cloneOb = Instantiate(beeInsideHivePrefab, frameOb.transform.parent);
            BeeInHive beeTemp = new BeeInHive()
            {
              beeOb = cloneOb
            };
            cloneOb.SetActive(false);
            BeeUIWiggle wiggleScript = cloneOb.AddComponent<BeeUIWiggle>();
            beeTemp.wiggleScriptScr = wiggleScript;
            wiggleScript.rectTransform = cloneOb.GetComponent<RectTransform>();
            wiggleScript.frameTransform = frameOb.GetComponent<RectTransform>();
            wiggleScript.movementBounds = beeOnFrameMovementMask[lvl];
            wiggleScript.StartStuff();
            beeInHive.Add(beeTemp);
          }
        }
        else
        {
          // Bees outside the hive have their icon hidden.
          GameObject ob = beeInHive[i].beeOb;
          if (ob.activeSelf)
          {
            ob.SetActive(false);
          }
        }
      }
    }

    #endregion

    #region Boost Nearby

    try
    {
      // Scans once after start or after LevelUP clears scanned, so the boost list matches the
      // current level's square.
      if (!scanned)
        ScanForTiles();

      boostNearbyPlants += tD;
      if (boostNearbyPlants >= BOOST_INTERVAL)
      {
        boostNearbyPlants = 0;
        // The running BoostPlants coroutine is stopped before a new one starts, so only one walks
        // indexPos at a time.
        if (boostCoroutine != null) StopCoroutine(boostCoroutine);
        boostCoroutine = StartCoroutine(BoostPlants());
      }
    }
    catch (Exception e)
    {
      Debug.LogError("Beehive.Update() Error : " + e.Message);
    }

    #endregion

    #region UI Group Canvas Group Stuff
    if (uIEnabled)
    {
      float alpha = group.alpha;
      if (alpha < 1)
      {
        if (!groupOb.activeSelf) groupOb.SetActive(true);
        // Alpha moves 10 units per second, so a full fade takes 0.1 seconds. The object is
        // activated before fading in and deactivated only once alpha reaches 0.
        alpha = Mathf.MoveTowards(alpha, 1, 10 * tD);
        if (alpha >= 1) group.alpha = 1;
        group.alpha = alpha;
      }
    }
    else
    {
      float alpha = group.alpha;
      if (alpha > 0)
      {
        alpha = Mathf.MoveTowards(alpha, 0, 10 * tD);
        if (alpha <= 0)
        {
          group.alpha = 0;
          groupOb.SetActive(false);
        }
        else group.alpha = alpha;
      }
    }
    #endregion
  }

  public Beehive()
  {

  }

  private void LateUpdate()
  {
    Vector3 parentScale = tTransform.localScale;
    Vector3 antiOneTime = antiScaleTransform.localScale;
    // Only x and y are inverted. A hive scaled to (2, 0.5) gives the child (0.5, 2), so its
    // contents keep their on-screen size.
    Vector3 anti = new Vector3(1f / parentScale.x, 1f / parentScale.y, 1f);
    if (antiOneTime != anti) antiScaleTransform.localScale = anti;
  }

  private float pollenCheckTimer = 0.0f;
  private const float POLLEN_CHECK_INTERVAL = 1f;

  private void CheckForHoneyProduction()
  {
    // Production needs 20 pollen in total and at least 20 of one single type; each honey consumes
    // exactly 20 of one type.
    int minPollen = 20;
    if (heldPollenCount >= minPollen)
    {
      bool checker = false;
      int popCount = pollenTypes.Count;
      for (int i = 0; i < popCount; i++)
      {
        if (pollenTypes[i].pollenCount >= minPollen)
        {
          checker = true;
          break;
        }
      }

      if (checker)
      {
        #region Past 60% progress unlock

        //Check if the Current Pollen that needs to be collect will also give updated progress
        HoneyPrefab canProgressPrefab = null;
        {
          ManagerNullCheck();
          ProgressLevelData goal = manager.GetActiveProgressGoal;
          List<ProgressLevelData> allProgResNew = manager.allProgressDatasNew;
          // While progress goals remain, the first honey item the active goal requires sets
          // requiredPollenType. That honey is made now only if its pollen type already holds 20.
          // If the goal needs no honey, requiredPollenType keeps its previous value.
          if (manager.progressDatasFinished.Count < allProgResNew.Count)
          {
            ProgressLevelData pDGoal = goal;
            Item rIToUnlock = pDGoal.requiredItemsToUnlock.Find((x) => honeyItems.Contains(x.item))?.item;

            if (rIToUnlock != null)
            {
              HoneyPrefab itemToCheckFor = honeyPrefabs.Find((x) => x.honeyItem == rIToUnlock);
              if (itemToCheckFor != null)
              {
                Pollen pollenOfType =
                  pollenTypes.Find((x) => x.type == itemToCheckFor.type);
                if (pollenOfType != null)
                {
                  requiredPollenType = pollenOfType.type;
                  if (pollenOfType.pollenCount >= minPollen)
                    canProgressPrefab = itemToCheckFor;
                }
                else
                {
                  // The goal's pollen type has no entry yet, so a random type from
                  // availablePollenTypes, or Base when that list is empty, becomes the required
                  // type.
                  requiredPollenType = availablePollenTypes.Count > 0
                    ? availablePollenTypes[Random.Range(0, availablePollenTypes.Count)]
                    : Manager.PollenType.Base;
                }
              }
            }
          }
          else
          {
            requiredPollenType = availablePollenTypes.Count > 0
              ? availablePollenTypes[Random.Range(0, availablePollenTypes.Count)]
              : Manager.PollenType.Base;
          }
        }
        #endregion

        int indexLowest = 0;
        int wasLowest = 0;
        bool found = false;

        // Fallback picks the type with the smallest count that is still at least 20. Counts [25,
        // 0, 40, 22] give 25 at index 0, skip 0, keep 25 over 40, then take 22 at index 3, whose
        // prefab is looked up at the last index.
        if (canProgressPrefab == null)
        {
          for (int i = 0; i < popCount; i++)
          {
            int pCount = pollenTypes[i].pollenCount;
            if (pCount > 0)
            {
              if (pCount < wasLowest || wasLowest == 0)
              {
                if (pCount >= minPollen)
                {
                  wasLowest = pCount;
                  indexLowest = i;
                  found = true;
                }
              }
            }

            //Pollen type not past 60%, use this one instead
            if (found && i == popCount - 1 && wasLowest > 0)
            {
              Pollen pollen = pollenTypes[indexLowest];
              canProgressPrefab = honeyPrefabs.Find((x) => x.type == pollen.type);
            }
          }
        }

        if (canProgressPrefab != null)
        {
          List<HoneyFrame> frames = honeyFrames[lvl].frames;
          int fCount = frames.Count;
          HoneyFrame availableFrame = null;
          for (int i = 0; i < fCount; i++)
          {
            HoneyFrame curFrame = frames[i];
            // A frame marked in use with zero progress and no usable prefab is freed here so it
            // can be picked again.
            if (curFrame.currentlyInUse && curFrame.honeyProgress == 0)
            {
              if (curFrame.honeyToProduce == null || curFrame.honeyToProduce.prefabHoney == null)
              {
                curFrame.currentlyInUse = false;
                curFrame.honeyProgress = 0;
                curFrame.honeyImage.fillAmount = 0;
              }
            }

            if (!curFrame.currentlyInUse)
            {
              //only frames within the active count
              if (i >= honeyFramesActive) continue;
              availableFrame = curFrame;
              break;
            }
          }

          if (availableFrame != null)
          {
            HoneyPrefab prefabToUse = canProgressPrefab;
            int pollenIndex = pollenTypes.FindIndex((x) => x.type == prefabToUse.type);
            // Pollen is deducted only after a free frame is found, so a full hive keeps its pollen
            // for a later check.
            if (pollenIndex < 0) pollenIndex = indexLowest;
            pollenTypes[pollenIndex].pollenCount -= minPollen;
            heldPollenCount -= minPollen;

            CreateAHoney(canProgressPrefab, availableFrame);
          }
        }
      }
    }
  }

  private void SetBeeOnFrame(BeeInHive beeTemp, bool useActive = true)
  {
    List<HoneyFrame> frames = honeyFrames[lvl].frames;
    int fsCount = frames.Count;
    // Random.Range with ints excludes the upper bound: 3 active frames out of 5 pick index 0, 1 or
    // 2.
    RectTransform frameRandom = frames[Random.Range(0,honeyFramesActive < fsCount ? honeyFramesActive : fsCount)].frameObj
      .GetComponent<RectTransform>();
    BeeUIWiggle wiggleScript = beeTemp.wiggleScriptScr;
    wiggleScript.movementBounds = beeOnFrameMovementMask[lvl];
    wiggleScript.frameTransform = frameRandom;
    wiggleScript.lvlEnabledWithin = lvl;
    GameObject cloneOb = beeTemp.beeOb;
    Transform cloneObTransform = cloneOb.transform;
    cloneObTransform.SetParent(frameRandom.parent);
    // Placing the icon right after the frame in the hierarchy draws it above that frame but below
    // later siblings.
    cloneObTransform.SetSiblingIndex(frameRandom.GetSiblingIndex() + 1);
    if (useActive) cloneOb.SetActive(true);
  }

  public void ShowHoneyType()
  {
    // Without an audio manager this returns before both the sound and the particles.
    if (!Manager.audioManagerSet) return;

    AudioManager audMan = Manager.audioManager;
    AudioClip interactClipLoc = audMan.beehive_interact;
    audMan.PlayAudio_SoundEffect(interactClipLoc, 0.65f, "beehive_interact", gameObject);

    HoneyPrefab prefCheck = honeyPrefabs.Find((x) => x.prefabHoney == honeyPrefabObject);
    bool foundHoney = prefCheck != null;

    // When no prefab matches honeyPrefabObject, the colours of the first honey prefab are used, so
    // honeyPrefabs must not be empty.
    HoneyPrefab nBeeDef = foundHoney ? null : honeyPrefabs[0];
    Color setRandomColorFrom = foundHoney ? prefCheck.honeyColorMin : nBeeDef.honeyColorMin;
    Color setRandomColorTo = foundHoney ? prefCheck.honeyColorMax : nBeeDef.honeyColorMax;

    ManagerNullCheck();
    if (manager != null && myRef.isProducing)
    {
      // Random.Range(7, 11) emits 7 to 10 particles, and only while the building is producing.
      manager.EmitParticles(manager.particle_Beehive, Random.Range(7, 11),
        tTransform.position + new Vector3(0, -0.10f, 0),
        setRandomColorFrom, setRandomColorTo);
    }
  }

  private void CheckHoneyFrameUpgrade()
  {
    AllHoneyFrames onCurLvl = honeyFrames[lvl];
    // Level 0 has no add-frame button handling. At other levels the button hides once every frame
    // of the level is active.
    if (lvl == 0) return;
    if (honeyFramesActive >= onCurLvl.frames.Count && onCurLvl.frameAddButton != null)
    {
      onCurLvl.frameAddButton.SetActive(false);
    }
  }

  private void GetLevelUpCost()
  {
    try
    {
      ManagerNullCheck();
      int slideOutBCount = slideOutButtons.Count;
      if (unlocksRequired != null)
      {
        // Upgrade buttons show only when unlocksRequired has a non-null entry for this level that
        // is also in the shop list; otherwise they are hidden and an open slide panel is closed.
        if (unlocksRequired.Count <= lvl || unlocksRequired[lvl] == null ||
            !manager.availableBuildingsForShop.Contains(unlocksRequired[lvl]))
        {
          if (slideOutBCount > 0)
          {
            for (int i = 0; i < slideOutBCount; i++)
            {
              slideOutButtons[i].SetActive(false);
            }
          }

          if (slidOutUI) SlideOutUI();
        }
        else
        {
          if (slideOutBCount > 0)
            for (int i = 0; i < slideOutBCount; i++)
            {
              slideOutButtons[i].SetActive(true);
            }
        }
      }
      else
      {
        if (slideOutBCount > 0)
          for (int i = 0; i < slideOutBCount; i++)
            slideOutButtons[i].SetActive(true);
      }

      // Level 0 costs 250 and level 1 costs 600; at level 2 the previous value stays, as LevelUP
      // refuses to go further.
      if (lvl == 0)
        levelUpCost = 250;
      else if (lvl == 1)
        levelUpCost = 600;

      if (upgradeCostTexts != null && upgradeCostTexts.Count > 0)
      {
        foreach (TMP_Text text in upgradeCostTexts)
        {
          if (text.TryGetComponent(out Translator translator))
          {
            translator.appendedString = levelUpCost.ToString();
            translator.ReloadKey();
          }
        }
      }
    }
    catch (Exception e)
    {
      Debug.LogError($"ERROR in Beehive.GetLevelUpCost() : " + e.Message);
    }
  }

  private void GetFrameAddCost()
  {
    try
    {
      // Each frame costs 50 more than the last: 1 active frame gives 150, 3 give 250.
      frameAddCost = 150 + (50 * (honeyFramesActive - 1));

      foreach (TMP_Text text in addFrameTexts)
      {
        if (text.TryGetComponent(out Translator translator))
        {
          translator.appendedString = frameAddCost.ToString();
          translator.ReloadKey();
        }
      }
    }
    catch (Exception e)
    {
      Debug.LogError($"ERROR in Beehive.GetFrameAddCost() : " + e.Message);
    }
  }

  public void LevelUP()
  {
    ManagerNullCheck();
    int maxLevel = 2;
    if (lvl >= maxLevel) return;

    // Needs the same unlock as GetLevelUpCost shows buttons for, and charges the levelUpCost
    // computed at the last refresh.
    if (unlocksRequired.Count > lvl && unlocksRequired[lvl] != null &&
        manager.availableBuildingsForShop.Contains(unlocksRequired[lvl]))
    {
      if (manager.GoldCurrency >= levelUpCost)
      {
        manager.GoldCurrency -= levelUpCost;
        lvl++;
        // Clearing scanned makes the next FixedUpdate rescan tiles for the new level's square.
        scanned = false;
        // Reaching level 2 hides the slide panel used by level 1, since no further upgrade exists.
        if (lvl >= maxLevel) slideUIs[lvl - 1].gameObject.SetActive(false);
        // Passing true copies frame state from the level below when the new level is 2.
        CheckLevelDetails(true);
      }
      else
      {
        manager.Popup_NotEnoughMoney();
      }
    }
    else
    {
      // Without the required unlock, the upgrade panel for this level is hidden instead.
      if (lvl < maxLevel) slideUIs[lvl].gameObject.SetActive(false);
    }
  }

  public void ChangeHiveSprite()
  {
    try
    {
      spriteRenderer.sprite = hiveSprites[lvl];
    }
    catch (Exception e)
    {
      Debug.LogError($"ERROR in Beehive.ChangeHiveSprite() : " + e.Message);
    }
  }

  public void CheckHiveStuff(bool needsToPassOverPreviousFrames = false)
  {
    try
    {
      // A honey takes 120 at level 0, 130 at level 1 and 140 at level 2, in whatever time unit the
      // Honey component uses.
      honeyCreationTime = 120;
      if (lvl == 1)
        honeyCreationTime = 130;
      else if (lvl == 2)
        honeyCreationTime = 140;

      foreach (GameObject beehive in beeHiveUIs)
      {
        beehive.SetActive(false);
      }

      beeHiveUIs[lvl].SetActive(true);
      int beeCount = bees != null ? bees.Count : 0;
      // Target bee count is 2 at level 0, 3 at level 1 and 5 at level 2. Only missing bees are
      // spawned; extra bees are never removed here.
      int fBee = 2 + lvl;
      if (lvl > 1) fBee += 1;
      int howMany = fBee - beeCount;
      for (int i = 0; i < howMany; i++)
      {
        SpawnABee();
      }

      if (lvl > 0)
      {
        int actFrames = honeyFrames[lvl].frames.Count;
        for (int i = 0; i < actFrames; i++)
        {
          HoneyFrame honeyFrame = honeyFrames[lvl].frames[i];
          if (i < honeyFramesActive)
          {
            if (needsToPassOverPreviousFrames)
            {
              HoneyFrame prevFrame = null;
              // Only at level 2 is the level-1 frame with the same index copied: progress, sprite
              // and prefab, and production restarts if it was in use. At level 1 nothing is copied
              // from level 0.
              if (lvl >= 2)
              {
                AllHoneyFrames lowerLvFrames = honeyFrames[lvl - 1];
                int lowerLVFCount = lowerLvFrames.frames.Count;
                if (i < lowerLVFCount)
                {
                  prevFrame = lowerLvFrames.frames[i];
                }
              }

              if (prevFrame != null)
              {
                bool curProduction = prevFrame.currentlyInUse;
                honeyFrame.honeyProgress = prevFrame.honeyProgress;
                honeyFrame.honeyImage.sprite = prevFrame.honeyImage.sprite;
                HoneyPrefab ho = prevFrame.honeyToProduce;
                honeyFrame.honeyToProduce = ho;
                if (curProduction) CreateAHoney(ho, honeyFrame);
              }
            }

            // Frames within honeyFramesActive are shown and the rest hidden. At level 0 this block
            // is skipped, so frames keep their current visibility.
            honeyFrame.frameObj.SetActive(true);
          }
          else honeyFrame.frameObj.SetActive(false);
        }
      }

      ChangeHiveSprite();
      GetLevelUpCost();
      GetFrameAddCost();
    }
    catch (Exception e)
    {
      StackTrace st = new StackTrace(e, true);
      int lineLoc = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
      Debug.LogError($"Error in loading Beehive CheckHiveStuff(): " +
                     $"Error, (source:{lineLoc}) " + e.Message);
    }
  }

  private void CheckLevelDetails(bool needsToPassOverPreviousFrames = false)
  {
    // Marks the slide panel closed before rebuilding, without running the slide animation.
    slidOutUI = false;

    CheckHiveStuff(needsToPassOverPreviousFrames);
  }

  private Coroutine boostCoroutine;
  private const float BOOST_INTERVAL = 30;

  private IEnumerator BoostPlants()
  {
    ManagerNullCheck();
    // Tiles are boosted in the order the Shuffle extension leaves them in.
    indexPos.Shuffle();
    float delta = 0.02f;
    float timer = 0;
    int currentIndex = 0;
    int count = indexPos.Count;
    bool delayFirstForPossibleLoadIssues = true;
    while (true)
    {
      yield return YieldCache._waitForSeconds0_02;
      timer += delta;
      // Ticks every 0.02 seconds and acts about every 0.2 seconds. The first action only checks
      // the list, rescanning and delaying again while it is empty. After that, one tile is boosted
      // per action, so 9 tiles finish roughly 2 seconds after the start.
      if (timer < 0.2f) continue;

      timer = 0;
      if (delayFirstForPossibleLoadIssues)
      {
        delayFirstForPossibleLoadIssues = false;
        if (count <= 0)
        {
          ScanForTiles();
          delayFirstForPossibleLoadIssues = true;
        }

        count = indexPos.Count;
        continue;
      }

      count = indexPos.Count;
      // Logs and stops if the list shrank below the current index between actions.
      if (currentIndex >= count)
      {
        Debug.LogError("TRIED TO BOOST PLANTS SURROUNDING BEEHIVE; but failed");
        yield break;
      }

      manager.BoostPlant(indexPos[currentIndex]);
      currentIndex++;
      if (currentIndex >= count) yield break;
    }
  }

  /// <summary>
  /// Collects farm tiles around the hive: a 3x3 square at levels 0 and 1 and 5x5 at level 2. The
  /// hive's cell is also stored as homePos.
  /// </summary>
  private void ScanForTiles()
  {
    indexPos.Clear();
    Vector3Int home = manager.farmTilemap.WorldToCell(tTransform.position);
    homePos = home;
    if (lvl <= 1)
    {
      for (int i = -1; i < 2; i++)
      {
        for (int j = -1; j < 2; j++)
        {
          Vector3Int newPos = home + new Vector3Int(i, j, 0);
          Manager.FarmTileData farmTile2 = manager.GetFarmTileAt(newPos.x, newPos.y);
          // Only cells where GetFarmTileAt returns data are collected, so a hive at a farm edge
          // gets fewer tiles.
          if (farmTile2 != null)
          {
            indexPos.Add(farmTile2.tilePos);
          }
        }
      }
    }
    else if (lvl == 2)
    {
      for (int i = -2; i < 3; i++)
      {
        for (int j = -2; j < 3; j++)
        {
          Vector3Int newPos = home + new Vector3Int(i, j, 0);
          Manager.FarmTileData farmTile2 = manager.GetFarmTileAt(newPos.x, newPos.y);
          if (farmTile2 != null)
          {
            indexPos.Add(farmTile2.tilePos);
          }
        }
      }
    }

    scanned = true;
  }

  private void CreateAHoney(HoneyPrefab honeyPrefab, HoneyFrame frame)
  {
    // Marks the building as producing before any Honey component starts.
    if (!myRef.isProducing)
    {
      myRef.StartProduction();
    }

    Honey curAvailableHoney = null;

    if (allHoneyProducers != null && allHoneyProducers.Count > 0)
    {
      // Reuses the first idle Honey component, so components only grow to the largest number of
      // honeys running at once.
      foreach (var honey in allHoneyProducers)
      {
        if (honey != null)
          if (honey.notProducing)
          {
            curAvailableHoney = honey;
            break;
          }
      }
    }
    else if (allHoneyProducers == null)
      allHoneyProducers = new List<Honey>();

    bool needsToBeAdded = curAvailableHoney == null;

    if (frame != null) frame.currentlyInUse = true;
    Honey honeyScriptLoc = needsToBeAdded ? gameObject.AddComponent<Honey>() : curAvailableHoney;

    honeyScriptLoc.hiveRef = this;
    honeyScriptLoc.myRef = myRef;
    honeyScriptLoc.honeyPrefab = honeyPrefab;
    // The frame remembers its prefab so CreateAHoneyFromLoadData and the level-2 copy in
    // CheckHiveStuff can restart it.
    frame.honeyToProduce = honeyPrefab;
    honeyScriptLoc.frameToDisplayProgress = frame;
    honeyScriptLoc.StartHoney();

    if (needsToBeAdded)
      allHoneyProducers.Add(honeyScriptLoc);
  }

  private void CreateAHoneyFromLoadData(HoneyFrame frame)
  {
    if (!myRef.isProducing)
    {
      myRef.StartProduction();
    }

    Honey curAvailableHoney = null;

    if (allHoneyProducers != null && allHoneyProducers.Count > 0)
    {
      foreach (var honey in allHoneyProducers)
      {
        if (honey != null)
          if (honey.notProducing)
          {
            curAvailableHoney = honey;
            break;
          }
      }
    }
    else if (allHoneyProducers == null)
      allHoneyProducers = new List<Honey>();

    bool needsToBeAdded = curAvailableHoney == null;

    if (frame != null) frame.currentlyInUse = true;
    Honey honeyScriptLoc = needsToBeAdded ? gameObject.AddComponent<Honey>() : curAvailableHoney;

    honeyScriptLoc.hiveRef = this;
    honeyScriptLoc.myRef = myRef;
    // Unlike CreateAHoney, the prefab comes from the frame's saved honeyToProduce, and its saved
    // progress is left as it is.
    honeyScriptLoc.honeyPrefab = frame.honeyToProduce;
    honeyScriptLoc.frameToDisplayProgress = frame;
    honeyScriptLoc.StartHoney();

    if (needsToBeAdded)
      allHoneyProducers.Add(honeyScriptLoc);
  }

  public void SpawnAHoney(HoneyPrefab honeyToProduce = null, Item honeyItem = null)
  {
    // A non-null prefab wins over the explicit item, so at least one of the two must be given.
    Item itemToDequey = honeyToProduce != null
      ? honeyToProduce.honeyItem
      : honeyItem;
    honeyItemsReadyForHarvest.Add(itemToDequey);
    // The popup shows the item's UI sprite when it has one, else its display sprite.
    popupDisplay.sprite = itemToDequey.displaySpriteUI != null ? itemToDequey.displaySpriteUI : itemToDequey.displaySprite;

    filled = true;
    CheckFilled();
  }

  public void CheckProducingStill()
  {
    bool producingCheck = false;
    // isProducing becomes true if any Honey component is still producing, and false when none is
    // or the list is empty.
    foreach (Honey honey in allHoneyProducers)
    {
      if (!honey.notProducing)
      {
        producingCheck = true;
        break;
      }
    }

    if (myRef.isProducing != producingCheck)
      myRef.isProducing = producingCheck;
  }

  private void SpawnABee()
  {
    try
    {
      bees.Add(Instantiate(beePrefabObject, tTransform.position, Quaternion.identity).GetComponent<Bee>());
      Bee lastBee = bees[^1];
      lastBee.hive = this;
      lastBee.StartStuff();
      StartCoroutine(WaitToPathBee(lastBee));
    }
    catch (Exception e)
    {
      StackTrace st = new StackTrace(e, true);
      int lineLoc = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
      Debug.LogError($"Error in loading Beehive SpawnABee(): " +
                     $"Error, (source:{lineLoc}) " + e.Message);
    }
  }

  private IEnumerator WaitToPathBee(Bee bee)
  {
    do
    {
      // A do-while always waits at least one 0.2-second tick, even when pathing is already
      // allowed.
      yield return YieldCache._waitForSeconds0_2;
    } while (!safeToPathBees);

    // Each bee starts its path at a point 0.2 units below the hive.
    bee.StartPath(tTransform.position - new Vector3(0, 0.2f, 0));
  }

  public void DestroyAllBees()
  {
    int beeC = bees.Count;
    for (int i = 0; i < beeC; i++)
    {
      Bee bee = bees[i];
      // Entries stay in bees after their objects are destroyed; Unity compares destroyed objects
      // equal to null, so FixedUpdate skips them.
      if (bee != null)
        Destroy(bee.gameObject);
    }
  }

  public void AddPollen(int pollenToAdd, Manager.PollenType type)
  {
    if (pollenTypes == null)
      pollenTypes = new List<Pollen>();

    Pollen pollenCheck =
      pollenTypes.Find((x) => x.type == type);

    // The first pollen of a type creates its entry. Either way, adding the required type sets the
    // flag that cancels the next forced 15-second add.
    if (pollenCheck != null)
    {
      pollenCheck.pollenCount += pollenToAdd;
      if (pollenCheck.type == requiredPollenType)
        pollenWasAddedDuringTimeframe = true;
    }
    else
    {
      var pollenToBe = new Pollen()
      {
        type = type,
        pollenCount = pollenToAdd
      };

      pollenTypes.Add(pollenToBe);
      if (pollenToBe.type == requiredPollenType) pollenWasAddedDuringTimeframe = true;
    }

    heldPollenCount += pollenToAdd;
  }

  public void Harvest()
  {
    if (honeyItemsReadyForHarvest != null)
    {
      int itemsReadyCount = honeyItemsReadyForHarvest.Count;
      if (itemsReadyCount > 0)
      {
        for (int i = 0; i < itemsReadyCount; i++)
        {
          Item item = honeyItemsReadyForHarvest[i];

          // Each ready item spawns 0.35 units below the hive with a random bounce between 0.15 and
          // 0.25.
          manager.SpawnItemWithBounce(0, transform.position - new Vector3(0, 0.35f, 0),
            Random.Range(0.15f, 0.25f),
            item: item);
          // filled is cleared only when at least one item was spawned; with an empty list it keeps
          // its value.
          filled = false;
        }
      }
    }

    honeyItemsReadyForHarvest.Clear();
    CheckFilled();
  }

  private void CheckFilled()
  {
    // Acts only on a change, so with filled still false at start nothing is registered with the
    // manager until the first change.
    if (currentFill != filled)
    {
      currentFill = filled;
      if (filled)
        popupMain.SetActive(true);
      else popupMain.SetActive(false);
      CheckHarvestableObject();
    }
  }

  private void CheckHarvestableObject()
  {
    ManagerNullCheck();
    GameObject obToTarget = gameObject;

    if (manager.findHarvestableObject == null)
      manager.findHarvestableObject = new Dictionary<GameObject, Manager.HarvestableObject>();
    if (manager.brain_HarvestableObjects == null)
      manager.brain_HarvestableObjects = new List<Manager.HarvestableObject>();

    // The first call adds this hive to both the manager's list and its dictionary keyed by this
    // GameObject. Later calls only refresh availableForHarvest from the ready list.
    if (!manager.findHarvestableObject.TryGetValue(obToTarget, out Manager.HarvestableObject objectEnvironment))
    {
      Manager.HarvestableObject harObTemp =
        new Manager.HarvestableObject()
        {
          scriptToAccess = this,
          objectRef = obToTarget,
          transformRef = transform,
          availableForHarvest = honeyItemsReadyForHarvest != null && honeyItemsReadyForHarvest.Count > 0,
          currentlyTargeted = false
        };

      manager.brain_HarvestableObjects.Add(harObTemp);
      manager.findHarvestableObject.Add(obToTarget,
        manager.brain_HarvestableObjects[^1]);
    }
    else
    {
      objectEnvironment.availableForHarvest = honeyItemsReadyForHarvest != null && honeyItemsReadyForHarvest.Count > 0;
    }
  }

  public void ForceCloseUI()
  {
    // EnableUI toggles the panel, so this closes it only when it is open.
    EnableUI();
    myRef.Interact();
  }

  public void SlideOutUI()
  {
    slidOutUI = !slidOutUI;
    // Restarting the coroutine leaves only one animation running, which moves toward the new
    // state.
    if (slideUIRoutine != null) StopCoroutine(slideUIRoutine);

    slideUIRoutine = StartCoroutine(SlideUIMovement());
  }

  private IEnumerator SlideUIMovement()
  {
    float timer = 0;

    RectTransform slideUI = lvl > 0 ? slideUIs[lvl - 1] : null;
    RectTransform rect = beeHiveUIs[lvl] == null
      ? null
      : beeHiveUIs[lvl].GetComponent<RectTransform>();
    // At level 0 the panel height is animated; at higher levels slideUIs[lvl - 1] slides
    // horizontally.
    RectTransform rectToAdjust = lvl == 0 ? rect : slideUI;

    int lvlCurrent = lvl;
    while (true)
    {
      yield return YieldCache._waitForSeconds0_02;
      timer += 0.02f;
      if (lvl != lvlCurrent)
      {
        // A level change mid-animation retargets the animation and restarts its timer.
        rectToAdjust = lvl == 0 ? rect : slideUI;
        lvlCurrent = lvl;
        timer = 0;
      }

      if (lvl == 0)
      {
        int start = slidOutUI ? 36 : 78;
        int end = slidOutUI ? 78 : 36;
        // The animation lasts 0.16 seconds, so after 8 ticks t is 0.5. Mathf.Lerp clamps t, so the
        // value lands on end and the loop stops once the eased value reaches 1.
        rectToAdjust.sizeDelta = new Vector2(rectToAdjust.sizeDelta.x, Mathf.Lerp(start, end,
                                                                         Manager.EaseOutCubic(timer / 0.16f)));
        if (rectToAdjust.sizeDelta.y == end)
          yield break;
      }
      else
      {
        int start = slidOutUI ? 65 : 1;
        int end = slidOutUI ? 1 : 65;
        Vector2 rectPos = rectToAdjust.anchoredPosition;
        rectToAdjust.anchoredPosition = new Vector2(Mathf.Lerp(start, end, Manager.EaseOutCubic(timer / 0.16f)),
          rectPos.y);

        if (rectToAdjust.anchoredPosition.x == end)
          break;
      }
    }
  }

  private void EnableUINoNotif()
  {
    bool lastEnabledBool = uIEnabled;
    // The hover UI takes the state from before the toggle, so it shows when the panel closes and
    // hides when it opens.
    hoverUI.SetActive(lastEnabledBool);
    uIEnabled = !uIEnabled;
    // The panel accepts input as soon as it is enabled, while FixedUpdate fades its alpha
    // separately.
    group.interactable = uIEnabled;
    group.blocksRaycasts = uIEnabled;
  }

  public void EnableUI()
  {
    EnableUINoNotif();
    // Closing the panel also collapses an open slide panel.
    if (!uIEnabled && slidOutUI)
      SlideOutUI();
    DisableAllOtherSameUIs();

    manager.ProductionBuildingMenuOpen(this, uIEnabled);
  }

  private void DisableAllOtherSameUIs()
  {
    var beehives = manager.allBeehives;
    foreach (Beehive hive in beehives)
    {
      if (hive == null || hive == this) continue;
      if (hive.hovered)
      {
        hive.DisableThisHoverUI();
      }

      if (hive.uIEnabled)
      {
        // Other hives are toggled without notifying the manager; only this hive reports through
        // ProductionBuildingMenuOpen.
        hive.EnableUINoNotif();
      }
    }
  }

  public void DisableThisHoverUI()
  {
    CheckBeehiveUIStuff(false);
  }

  public void AddFrame()
  {
    ManagerNullCheck();
    if (manager.GoldCurrency >= frameAddCost)
    {
      manager.GoldCurrency -= frameAddCost;
      honeyFramesActive++;
      // The rebuild through CheckLevelDetails shows the new frame and recomputes the next, higher
      // frame cost.
      CheckHoneyFrameUpgrade();
      CheckLevelDetails();
    }
    else
    {
      manager.Popup_NotEnoughMoney();
    }
  }

  [Serializable]
  public class BeeInHive
  {
    public GameObject beeOb;
    public BeeUIWiggle wiggleScriptScr;
  }

  [Serializable]
  [MessagePackObject]
  public class Pollen
  {
    /// <summary>
    /// MessagePack writes these fields by key number, so changing a key breaks reading saved pollen
    /// data.
    /// </summary>
    [Key(0)] public Manager.PollenType type;
    [Key(1)] public int pollenCount;
  }

  [Serializable]
  public class HoneyPrefab
  {
    public Manager.PollenType type;
    public GameObject prefabHoney;
    /// <summary>
    /// Filled by BaseStartStuff from the prefab's ItemRef.
    /// </summary>
    [ReadOnly] public Item honeyItem;
    public Sprite honeyFrameSprite;
    public Color honeyColorMin;
    public Color honeyColorMax;
  }

  [Serializable]
  public class HoneyFrame
  {
    public GameObject frameObj;
    public Image honeyImage;
    public float honeyProgress;
    public HoneyPrefab honeyToProduce;
    /// <summary>
    /// Marks the frame as holding a honey, so CheckForHoneyProduction will not assign it another.
    /// </summary>
    [ReadOnly] public bool currentlyInUse;
    [ReadOnly] public bool slidebackInProgress;
  }

  [Serializable]
  public class AllHoneyFrames
  {
    /// <summary>
    /// The button for buying frames at this level; CheckHoneyFrameUpgrade hides it once all frames
    /// are active.
    /// </summary>
    public GameObject frameAddButton;
    public List<HoneyFrame> frames = new List<HoneyFrame>();
  }
}
