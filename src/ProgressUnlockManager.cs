/*
 * Plays the full-screen animation shown when a progress goal is completed, and puts it away again.
 * StartProgressGoal fills pooled tiles with the goal's unlocked items, buildings, cosmetics and
 * animals. It then runs a coroutine that steps the intro every 0.02 s through a chain of stages,
 * each waiting on the one before: holder slide, middle slide and shrink, grow, banner and text
 * pop-in, then the okay button. Once the banner passes 30% scale, SlideDisplays lays the tiles out
 * and keeps re-spacing them around whichever tile is hovered. StopProgressGoal runs the exit
 * slide, which ends by stopping every coroutine on this component and setting
 * progressUnlockUIDone.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ProgressUnlockManager : MonoBehaviour
{
    /// <summary>
    /// mainGroup is faded out while the banner shows and faded back in by the exit slide;
    /// bannerGroup does the reverse and only takes input while the banner is up.
    /// </summary>
    [SerializeField] private CanvasGroup mainGroup, bannerGroup;
    [SerializeField] private RectTransform mainHolderRect, mainMiddleRect, bannerRect, text0Rect, text1Rect, cloudBlocker, okayButton;
    [SerializeField] private GameObject prefabUnlockItemDisplay;
    [SerializeField] private Image mainImage;
    [SerializeField] private GameObject middleSection;

    /// <summary>
    /// Tiles in use for the current goal, in fill order: items, then buildings, cosmetics and
    /// animals. SlideDisplays assigns its slots by this order.
    /// </summary>
    [SerializeField] private List<RectTransform> unlockedItemDisplays = new List<RectTransform>();
    /// <summary>
    /// Pool of tile objects, where an inactive entry counts as free. It only grows, since
    /// GetDisplayTile appends new instances and nothing here removes them.
    /// </summary>
    [SerializeField] private List<RectTransform> holderPreSpawnedDisplays = new List<RectTransform>();

    /// <summary>
    /// False from StartProgressGoal until the exit slide has fully finished, not just until
    /// StopProgressGoal is called.
    /// </summary>
    [ReadOnly] public bool progressUnlockUIDone = true;

    /// <summary>
    /// Spring state kept across runs: the two rotation springs are driven by CommitShake, and
    /// mainMiddleScale gives the bounce from 1.5 back to 1.
    /// </summary>
    Manager.SpringValue mainMiddleRot, mainMiddleScale, bannerScale, bannerRot;

    public static ProgressUnlockManager instance;

    /// <summary>
    /// Set by StartProgressGoal and cleared at once by StopProgressGoal, while the exit animation
    /// may still be playing.
    /// </summary>
    public static bool progressUnlockActive;

    /// <summary>
    /// Puts the banner into its hidden state so nothing shows before the first goal;
    /// ProgressGoalHandler sets each of these back when it starts.
    /// </summary>
    private void Awake()
    {
        instance = this;

        bannerGroup.alpha = 0;
        mainImage.enabled = false;

        bannerRect.localScale = Vector3.zero;

        middleSection.SetActive(false);
    }

    private void Start()
    {
        // Springs are built at once, so a goal started soon after the scene loads has them.
        StartStuff();
    }


    /// <summary>
    /// Each animated property gets its own instance because a spring keeps its own value and
    /// velocity between calls.
    /// </summary>
    void StartStuff()
    {
        Manager.SpringValue value = new() { stiffness = 1200, damping = 18 };
        Manager.SpringValue value1 = new() { stiffness = 1400, damping = 25 };
        Manager.SpringValue value2 = new() { stiffness = 1200, damping = 18 };
        Manager.SpringValue value3 = new() { stiffness = 1200, damping = 18 };

        mainMiddleRot = value;
        mainMiddleScale = value1;
        bannerScale = value2;
        bannerRot = value3;
    }

    /// <summary>
    /// The exit runs on this component alongside anything still playing; if the intro is
    /// unfinished, both move the same rects until the exit's StopAllCoroutines ends the intro.
    /// </summary>
    public void StopProgressGoal()
    {
        StartCoroutine(SlideAwayDisplay());

        progressUnlockActive = false;
    }

    /// <summary>
    /// The done flag is cleared before the coroutine starts, so callers polling
    /// progressUnlockUIDone see the UI as busy from this call on.
    /// </summary>
    public void StartProgressGoal(ProgressLevelData currentUnlock)
    {
        progressUnlockUIDone = false;

        progressUnlockActive = true;

        okayButton.gameObject.SetActive(true);

        StartCoroutine(ProgressGoalHandler(currentUnlock));
    }

    /// <summary>
    /// Hands out a free tile: the first inactive pooled one, activated, or else a new prefab
    /// instance under bannerRect that is added to the pool. Because ProgressGoalHandler deactivates
    /// the whole pool first, a goal with 5 unlocks after one with 3 reuses the 3 old tiles and
    /// creates 2.
    /// </summary>
    void GetDisplayTile(out RectTransform displayToUse)
    {
        displayToUse = null;

        for (int i = 0; i < holderPreSpawnedDisplays.Count; i++)
        {
            RectTransform tile = holderPreSpawnedDisplays[i];

            if (!tile.gameObject.activeSelf)
            {
                tile.gameObject.SetActive(true);

                displayToUse = tile;

                break;
            }
        }

        if (displayToUse == null)
        {
            GameObject spawned = Instantiate(prefabUnlockItemDisplay, bannerRect);

            // The prefab may be saved inactive, and an inactive instance would be taken as free by
            // the next call and handed out twice.
            if (!spawned.activeSelf)
            {
                spawned.SetActive(true);
            }

            RectTransform newRect = spawned.GetComponent<RectTransform>();

            displayToUse = newRect;

            holderPreSpawnedDisplays.Add(newRect);
        }
    }

    /// <summary>
    /// Intro coroutine. Each pass waits 0.02 s and advances every timer by the fixed delta rather
    /// than real time. Stage gates use yield return null and continue, which adds one more frame to
    /// that pass. A stage starts only once an earlier one has landed exactly on its end value,
    /// which relies on Vector2.Lerp and Vector3.Lerp clamping their factor to 1.
    /// </summary>
    IEnumerator ProgressGoalHandler(ProgressLevelData currentUnlock)
    {
        float delta = 0.02f;
        float fadeAmount = 1;
        bool middleShake = false;
        bool bannerShake = false;
        float middleScaleTimer = 0;
        bool middleShrunked = false;
        bool timedShrunk = false;
        bool middleGrewed = false;
        bool startedDisplaySlide = false;

        // Start positions below rest; the holder and middle slide up to zero from here.
        mainHolderRect.anchoredPosition = new Vector2(0, -60);
        mainMiddleRect.anchoredPosition = new Vector2(0, -100);
        bannerRect.localScale = Vector3.zero;
        bannerRect.localEulerAngles = new Vector3(0, 0, -4);
        float moveHoldTimer = 0;
        float moveMiddleTimer = 0;
        float bannerGrowthTimer = 0;
        float moveInTextsTimer = 0;

        mainImage.enabled = true;
        middleSection.SetActive(true);

        // The middle panel's size goes from 190x190, to 650x250 while growing, to 740x550 once
        // grown.
        Vector2 targetMiddleSize = new Vector2(740, 550);
        Vector2 midMiddleSize = new Vector2(650, 250);
        Vector2 startMiddleSize = new Vector2(190, 190);
        mainMiddleRect.sizeDelta = startMiddleSize;

        // Rest positions are read from the rects as they stand, so the texts must be at their
        // layout positions when a goal starts; both then start from (0, 141).
        Vector3 targetText0Pos = text0Rect.anchoredPosition;
        Vector3 targetText1Pos = text1Rect.anchoredPosition;
        Vector3 startTextPos = new Vector2(0, 141);

        text0Rect.anchoredPosition = startTextPos;
        text1Rect.anchoredPosition = startTextPos;

        text0Rect.gameObject.SetActive(false);
        text1Rect.gameObject.SetActive(false);

        List<Item> itemsToUnlock = currentUnlock.itemsToUnlock;
        List<BuildingData> buildingsToUnlock = currentUnlock.buildingsToUnlock;
        List<CosmeticData> cosmeticsToUnlock = currentUnlock.cosmeticsToUnlock;
        List<AnimalData> animalsToUnlock = currentUnlock.animalsToUnlock;
        int itemCount = itemsToUnlock.Count;
        int buildingCount = buildingsToUnlock.Count;
        int cosmeticCount = cosmeticsToUnlock.Count;
        int animalCount = animalsToUnlock.Count;
        int totalCount = itemCount + buildingCount + cosmeticCount + animalCount;

        // Clearing the list and deactivating the pool frees every tile for reuse by
        // GetDisplayTile.
        unlockedItemDisplays.Clear();

        //disable all displays first
        foreach (RectTransform tile in holderPreSpawnedDisplays)
        {
            tile.gameObject.SetActive(false);
        }

        Manager manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();

        // Each tile's first child holds the Image and the tile itself holds the Translator, so a
        // prefab without that layout fails here.
        if (itemCount > 0)
        {
            for (int i = 0; i < itemCount; i++)
            {
                Item itemData = itemsToUnlock[i];
                GetDisplayTile(out RectTransform tile);

                RectTransform childRect = tile.GetChild(0).GetComponent<RectTransform>();

                // Prefers the UI sprite and falls back to the plain display sprite when none is
                // set.
                childRect.GetComponent<Image>().sprite = itemData.displaySpriteUI != null ? itemData.displaySpriteUI : itemData.displaySprite;

                var tr = tile.GetComponent<Translator>();

                Manager.ReturnBaseNSecondaryTranslateKeys(itemData, out string key1, out string key2);

                tr.storeBaseKey = key1;
                tr.partTwoKey = key2;
                tr.ReloadKey();

                unlockedItemDisplays.Add(tile);
            }
        }

        if (buildingCount > 0)
        {
            for (int i = 0; i < buildingCount; i++)
            {
                BuildingData buildingData = buildingsToUnlock[i];
                GetDisplayTile(out RectTransform tile);

                RectTransform childRect = tile.GetChild(0).GetComponent<RectTransform>();

                childRect.GetComponent<Image>().sprite = buildingData.sprite;

                var tr = tile.GetComponent<Translator>();

                // Buildings use one key, the translator string plus ".title", so the second key is
                // cleared in case the reused tile still held one.
                string bought = manager.BuildingNameToTranslatorString(buildingData.buildingName);
                tr.storeBaseKey = bought + ".title";
                tr.partTwoKey = "";
                tr.ReloadKey();

                unlockedItemDisplays.Add(tile);
            }
        }

        if (cosmeticCount > 0)
        {
            for (int i = 0; i < cosmeticCount; i++)
            {
                CosmeticData cosmeticData = cosmeticsToUnlock[i];
                GetDisplayTile(out RectTransform tile);

                RectTransform childRect = tile.GetChild(0).GetComponent<RectTransform>();

                childRect.GetComponent<Image>().sprite = cosmeticData.mainSprite;

                var tr = tile.GetComponent<Translator>();

                // Cosmetics show their own sprite but take their name from the linked item's keys.
                Manager.ReturnBaseNSecondaryTranslateKeys(cosmeticData.linkedItem, out string key1, out string key2);

                tr.storeBaseKey = key1;
                tr.partTwoKey = key2;
                tr.ReloadKey();

                unlockedItemDisplays.Add(tile);
            }
        }


        if (animalCount > 0)
        {
            for (int i = 0; i < animalCount; i++)
            {
                AnimalData animalData = animalsToUnlock[i];
                GetDisplayTile(out RectTransform tile);

                RectTransform childRect = tile.GetChild(0).GetComponent<RectTransform>();

                childRect.GetComponent<Image>().sprite = animalData.prefabAnimal.GetComponent<SpriteRenderer>()?.sprite;

                var tr = tile.GetComponent<Translator>();

                // The key comes from the asset name: every "a_" is removed and the rest is
                // lowercased, so an asset named a_Cow gives animal.cow.
                string animalName = animalData.name.Replace("a_", "");
                string keyValuePair = "animal." + animalName.ToLower();

                tr.storeBaseKey = keyValuePair;
                tr.partTwoKey = "";
                tr.ReloadKey();

                unlockedItemDisplays.Add(tile);
            }
        }

        var banner0Text = text0Rect.GetComponentInChildren<TMPro.TMP_Text>();
        var banner1Text = text1Rect.GetComponentInChildren<TMPro.TMP_Text>();

        var lh = LanguageHandler.Instance != null ? LanguageHandler.Instance : FindAnyObjectByType<LanguageHandler>();

        if (lh != null)
        {
            string baseText = lh.GetTranslation("progress.goalcomplete");
            string moreText = lh.GetTranslation("progress.unlockeditems");

            // The "<>" placeholder takes the goal number, which is the goal's position in
            // allProgressDatasNew plus one, and the total unlock count. The third entry gives 3,
            // and an entry not in the list gives 0.
            string combinedBaseText = baseText.Replace("<>", $"{manager.allProgressDatasNew.IndexOf(currentUnlock) + 1}");
            string combinedMoreText = moreText.Replace("<>", $"{totalCount}");

            banner0Text.SetText(combinedBaseText);
            banner1Text.SetText(combinedMoreText);

            if (okayButton.TryGetComponent(out TMPro.TMP_Text okayText))
            {
                okayText.SetText(lh.GetTranslation("progress.okay"));
            }
        }
        else
        {
            // Without a LanguageHandler, the English text is built directly with the same numbers.
            banner0Text.SetText("Goal " + (manager.allProgressDatasNew.IndexOf(currentUnlock) + 1) + " Completed!");
            banner1Text.SetText("Unlocked " + totalCount + " Items");
        }

        bannerGroup.interactable = true;
        bannerGroup.blocksRaycasts = true;
        float openWaitTime = 0;
        float buttonScaleTime = 0;

        okayButton.localScale = Vector3.zero;

        List<PersonCreator> pCreators = manager.allPersonCreators;

        if (pCreators != null && pCreators.Count > 0)
        {
            foreach(var personCreator in pCreators)
            {
                personCreator.CheckAvailableRecipes();
            }
        }


        AudioManager audioManager = AudioManager.instance != null ? AudioManager.instance : FindAnyObjectByType<AudioManager>();

        if (audioManager != null)
        {
            audioManager.PlayAudio_SoundEffect(audioManager.progress_SlideIn);
        }

        bool playedStretch = false;
        bool playedPopin = false;
        bool playedBannerSound = false;
        bool playedText1Sound = false;
        bool playedText2Sound = false;
        bool playedOpenButtonSound = false;

        int unlockPopinsPlayed = 0;

        float unlockPopinTimer = 0;
        // At most 4 pop-in sounds play, however many tiles there are: 6 tiles give 4, and 2 tiles
        // give 2.
        int unlockSoundMax = unlockedItemDisplays.Count > 4 ? 4 : unlockedItemDisplays.Count;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            if (fadeAmount > 0)
            {
                // The fade drops by 0.02*2/0.7, about 0.057 per pass, so mainGroup reaches 0 after
                // 18 passes while bannerGroup rises from just over 0.5 to 1.
                fadeAmount -= (delta * 2f) / 0.7f;

                if (fadeAmount < 0)
                {
                    fadeAmount = 0;
                }
            }

            mainGroup.alpha = fadeAmount;
            bannerGroup.alpha = 1 - (fadeAmount / 2f);

            moveHoldTimer += delta;

            // The lerp starts from the current position each pass, so the move compounds; once the
            // eased factor reaches 1, Lerp puts the holder exactly at zero.
            mainHolderRect.anchoredPosition = Vector2.Lerp(mainHolderRect.anchoredPosition, Vector2.zero, Manager.EaseOutCubic(moveHoldTimer / 0.2f));

            // Nothing else moves until the holder has risen past -30, halfway up from its -60
            // start.
            if (mainHolderRect.anchoredPosition.y < -30)
            {
                yield return null;
                continue;
            }

            if (audioManager != null)
            {
                if (!playedStretch)
                {
                    playedStretch = true;
                    audioManager.PlayAudio_SoundEffect(audioManager.progress_InitialStretch);
                }
            }

            moveMiddleTimer += delta;

            mainMiddleRect.anchoredPosition = Vector2.Lerp(mainMiddleRect.anchoredPosition, Vector2.zero, Manager.EaseOutCubic(moveMiddleTimer / 0.15f));

            middleScaleTimer += delta;

            // The shrink lerps from a fixed 1 to 0.7 rather than compounding. Once the scale is
            // exactly 0.7, the timer restarts for a 0.2 s hold before the grow stage.
            if (!middleShrunked)
            {
                Vector3 targetScale = Vector3.one * 0.7f;
                mainMiddleRect.localScale = Vector3.Lerp(Vector3.one, targetScale, Manager.EaseOutCubic(middleScaleTimer / 0.35f));

                if (mainMiddleRect.localScale == targetScale)
                {
                    middleShrunked = true;
                    middleScaleTimer = 0;
                }
            }
            else if (!timedShrunk && middleScaleTimer >= 0.2f)
            {
                timedShrunk = true;
                middleScaleTimer = 0;
            }

            // The grow stage waits for the middle to sit exactly at zero and for both the shrink
            // and the hold to finish.
            if (mainMiddleRect.anchoredPosition.y != 0)
            {
                yield return null;
                continue;
            }

            if (!middleShrunked || !timedShrunk)
            {
                yield return null;
                continue;
            }

            if (audioManager != null)
            {
                if (!playedPopin)
                {
                    playedPopin = true;
                    audioManager.PlayAudio_SoundEffect(audioManager.progress_InitialPop);
                }
            }

            // Scale grows from 0.7 to 1.5 and size to 650x250 over 0.25 s on an ease-in curve. On
            // reaching 1.5, the scale spring is seeded with 1.5, so the spring pulling toward 1
            // below produces the bounce back.
            if (!middleGrewed)
            {
                Vector3 targetScale = Vector3.one * 1.5f;
                mainMiddleRect.localScale = Vector3.Lerp(Vector3.one * 0.7f, targetScale, Manager.EaseInCubic(middleScaleTimer / 0.25f));
                mainMiddleRect.sizeDelta = Vector3.Lerp(startMiddleSize, midMiddleSize, Manager.EaseInCubic(middleScaleTimer / 0.25f));

                if (mainMiddleRect.localScale == targetScale)
                {
                    middleGrewed = true;
                    mainMiddleScale.currentValue = targetScale.x;
                    middleScaleTimer = 0;
                }
            }

            if (!middleGrewed)
            {
                yield return null;
                continue;
            }

            if (audioManager != null)
            {
                if (!playedBannerSound)
                {
                    playedBannerSound = true;
                    audioManager.PlayAudio_SoundEffect(audioManager.progress_TextPopin);
                }
            }

            if (!middleShake)
            {
                middleShake = true;

                // Started once; from here the shake coroutine drives the middle's Z rotation
                // alongside this loop.
                StartCoroutine(CommitShake(-4, 4, mainMiddleRot, mainMiddleRect));
            }

            // The timer was reset when growth finished, so the size reaches 740x550 within 0.06 s
            // while the spring settles the scale.
            mainMiddleRect.sizeDelta = Vector3.Lerp(midMiddleSize, targetMiddleSize, Manager.EaseOutCubic(middleScaleTimer / 0.06f));

            float target = 1;

            Manager.SpringCalculation(mainMiddleScale, target, delta);

            mainMiddleRect.localScale = Vector3.one * mainMiddleScale.currentValue;

            bannerGrowthTimer += delta;

            bannerRect.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, Manager.EaseInCubic(bannerGrowthTimer / 0.2f));

            // At 30% banner scale, the banner shake, the tile layout and the first pop-in sound
            // each start once.
            if (bannerRect.localScale.y >= 0.3f)
            {
                if (!bannerShake)
                {
                    bannerShake = true;

                    StartCoroutine(CommitShake(-10, 10, bannerRot, bannerRect));
                }

                if (!startedDisplaySlide)
                {
                    if (audioManager != null)
                    {
                        // The first pop-in is counted so the timed pop-ins below stop at
                        // unlockSoundMax including it.
                        unlockPopinsPlayed = 1;
                        audioManager.PlayAudio_SoundEffect(audioManager.progress_Popin[Random.Range(0, audioManager.progress_Popin.Length)]);
                    }

                    startedDisplaySlide = true;
                    StartCoroutine(SlideDisplays());
                }
            }

            unlockPopinTimer += delta;

            // Further pop-ins play every 0.1 s of timer until unlockSoundMax is reached; with no
            // AudioManager, the count never rises.
            if (unlockPopinsPlayed < unlockSoundMax && unlockPopinTimer >= 0.1f)
            {
                unlockPopinTimer = 0;

                if (audioManager != null)
                {
                    unlockPopinsPlayed++;
                    audioManager.PlayAudio_SoundEffect(audioManager.progress_Popin[Random.Range(0, audioManager.progress_Popin.Length)]);
                }
            }

            // The texts appear once the banner shake has started. text1 takes 0.54 s against
            // text0's 0.32 s, so it lands later. The cloud blocker pulses from 0.8 to 1.4 and is
            // hidden after 0.28 s.
            if (bannerShake)
            {
                text0Rect.gameObject.SetActive(true);
                text1Rect.gameObject.SetActive(true);

                if (audioManager != null)
                {
                    if (!playedText1Sound)
                    {
                        playedText1Sound = true;
                        audioManager.PlayAudio_SoundEffect(audioManager.progress_TextPopin);
                    }
                }

                moveInTextsTimer += delta;

                cloudBlocker.localScale = (Vector2.Lerp(Vector2.one * 0.8f, Vector2.one * 1.4f, Manager.EaseInOutBack(moveInTextsTimer / 0.24f)));

                if (moveInTextsTimer > 0.28f)
                {
                    cloudBlocker.gameObject.SetActive(false);
                }

                if (moveInTextsTimer > 0.12f)
                {
                    if (audioManager != null)
                    {
                        if (!playedText2Sound)
                        {
                            playedText2Sound = true;
                            audioManager.PlayAudio_SoundEffect(audioManager.progress_TextPopin);
                        }
                    }
                }


                text0Rect.anchoredPosition = Vector2.Lerp(startTextPos, targetText0Pos, Manager.EaseOutCubic(moveInTextsTimer / 0.32f));
                text1Rect.anchoredPosition = Vector2.Lerp(startTextPos, targetText1Pos, Manager.EaseOutCubic(moveInTextsTimer / 0.54f));
            }


            // Waits only while the scale spring is still moving up faster than 0.0001 and the
            // scale is not exactly 1; if either condition fails, the pass goes on.
            if (mainMiddleScale.currentVelocity > 0.0001f && mainMiddleRect.localScale != Vector3.one * target)
            {
                yield return null;
                continue;
            }

            // These gates use continue without yield return null, so each such pass costs only the
            // 0.02 s wait.
            if (text0Rect.anchoredPosition != (Vector2)targetText0Pos)
            {
                continue;
            }

            if (text1Rect.anchoredPosition != (Vector2)targetText1Pos)
            {
                continue;
            }

            // After the texts land there is a 0.35 s pause, then the okay button scales from 0 to
            // 1 over 0.2 s. The coroutine ends when the scale is exactly 1, leaving SlideDisplays
            // running.
            openWaitTime += delta;

            if (openWaitTime < 0.35f)
            {
                continue;
            }

            if (audioManager != null)
            {
                if (!playedOpenButtonSound)
                {
                    playedOpenButtonSound = true;
                    audioManager.PlayAudio_SoundEffect(audioManager.progress_TextPopin);
                }
            }

            buttonScaleTime += delta;

            float scale = Mathf.Lerp(0, 1, Manager.EaseOutCubic(buttonScaleTime / 0.2f));
            okayButton.localScale = new Vector2(scale, scale);

            if (scale != 1)
            {
                continue;
            }

            break;
        }
    }



    /// <summary>
    /// Lays out the tiles and keeps moving them until the list is empty or the exit's
    /// StopAllCoroutines ends it. Rest slots split 800 units evenly at y -93: with 3 tiles the gap
    /// is 200 and the slots are -200, 0 and 200. Each pass lerps every tile from where it is toward
    /// its goal by EaseOutCubic(timer/0.55), and the timer restarts whenever the hovered tile
    /// changes.
    /// </summary>
    IEnumerator SlideDisplays()
    {
        int amount = unlockedItemDisplays.Count;

        List<ButtonHover> allHovers = new List<ButtonHover> { };
        List<Vector2> targetPos = new List<Vector2>();

        float yPos = -93;
        float totalWidth = 800;
        float gap = totalWidth / (amount + 1);

        for (int i = 0; i < amount; i++)
        {
            Vector2 pos = new Vector2(((i + 1) * gap) - totalWidth / 2, yPos);

            targetPos.Add(pos);

            allHovers.Add(unlockedItemDisplays[i].GetComponent<ButtonHover>());
        }

        float timer = 0;
        float extraSpace = 115;

        Vector2 initialPos = new Vector2(0, yPos);

        bool hadHovered = false, wasHovered = false;
        int previousHoverIndex = -1;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            if (unlockedItemDisplays == null || unlockedItemDisplays.Count <= 0)
            {
                yield break;
            }

            timer += 0.02f;

            bool allOthersDone = false;

            // The hovered tile is the first whose ButtonHover reports hovered; hoverIndex is -1
            // when none is.
            var thisHover = allHovers.Find((x) => x.hovered);

            bool currentlyHovered = thisHover != null;
            int hoverIndex = allHovers.IndexOf(thisHover);
            float totalDistance = totalWidth / 2;

            // wasHovered latches once any hover is seen and is never reset within this run.
            if (hadHovered != currentlyHovered || previousHoverIndex != hoverIndex)
            {
                timer = 0;

                previousHoverIndex = hoverIndex;

                if (!wasHovered)
                {
                    wasHovered = currentlyHovered;
                }
            }

            hadHovered = currentlyHovered;

            // The hovered tile keeps its rest slot while its neighbours make 115 units of room.
            // Tiles on its left spread evenly from -400 to hoverPos - 57.5, and tiles on its right
            // from hoverPos + 57.5 to 400. With 3 tiles and the middle one hovered at 0, each side
            // spans 342.5, so the outer tiles move to -228.75 and 228.75 instead of ±200. hoverPos
            // is the tile's current x, which may still be mid-move.
            float hoverPos = hoverIndex >= 0 ? unlockedItemDisplays[hoverIndex].anchoredPosition.x : 0;
            float leftDistance = (hoverPos - extraSpace / 2f) + totalDistance;
            float rightDistance = totalDistance - (hoverPos + extraSpace / 2f);

            int leftAmount = hoverIndex;
            int rightAmount = amount - hoverIndex - 1;

            if (unlockedItemDisplays == null)
            {
                yield break;
            }

            amount = unlockedItemDisplays.Count;

            if (amount <= 0)
            {
                yield break;
            }

            for (int i = 0; i < amount; i++)
            {
                var tile = unlockedItemDisplays[i];

                Vector2 preChangedPos = tile.anchoredPosition;

                // With no hover, tiles ease back to their rest slots.
                if (!currentlyHovered)
                {
                    tile.anchoredPosition = Vector2.Lerp(preChangedPos, targetPos[i], Manager.EaseOutCubic(timer / 0.55f));

                    if (!wasHovered)
                    {
                        if (tile.anchoredPosition != targetPos[i])
                        {
                            allOthersDone = true;
                        }

                        if (!allOthersDone)
                        {
                            if (i == amount - 1)
                            {
                                allHovers[i].enabled = true;
                            }
                        }
                    }

                    continue;
                }

                float distance = i < hoverIndex && leftAmount > 0 ? leftDistance / (leftAmount + 1) : i > hoverIndex && rightAmount > 0 ? rightDistance / (rightAmount + 1) : 0;
                int modded = i - hoverIndex;

                float assignedPos = i < hoverIndex && leftAmount > 0 ? -totalDistance + (distance * (i + 1)) : i > hoverIndex && rightAmount > 0 ? hoverPos + extraSpace / 2f + (distance * modded) : targetPos[i].x;

                tile.anchoredPosition = Vector2.Lerp(preChangedPos, new Vector2(assignedPos, initialPos.y), Manager.EaseOutCubic(timer / 0.55f));
            }
        }
    }

    /// <summary>
    /// Wobbles a transform's Z rotation with the given spring: toward target1, then target2, then
    /// back to 0, keeping the X and Y angles it had at the start. Each of the first two legs ends
    /// after about 0.1 s, or once the spring sits exactly on its target with velocity under 0.001.
    /// The return leg has no time limit and waits for exactly 0, then the Z angle is forced to 0.
    /// Being static, it uses no instance state but runs on whichever component starts it.
    /// </summary>
    public static IEnumerator CommitShake(float target1, float target2, Manager.SpringValue spring, RectTransform transform)
    {
        bool hitTarget1 = false;
        bool hitTarget2 = false;
        float timer = 0;

        Vector3 currentEuler = transform.localEulerAngles;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;

            timer += 0.02f;

            if (!hitTarget1)
            {
                Manager.SpringCalculation(spring, target1, 0.02f);

                transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, spring.currentValue);

                if (timer > 0.1f || (spring.currentVelocity < 0.001f && spring.currentValue == target1))
                {
                    timer = 0;
                    hitTarget1 = true;
                }
                continue;
            }

            if (!hitTarget2)
            {
                Manager.SpringCalculation(spring, target2, 0.02f);

                transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, spring.currentValue);

                if (timer > 0.1f || (spring.currentVelocity < 0.001f && spring.currentValue == target2))
                {
                    timer = 0;
                    hitTarget2 = true;
                }
                continue;
            }


            Manager.SpringCalculation(spring, 0f, 0.02f);

            transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, spring.currentValue);

            if ((spring.currentVelocity < 0.001f && spring.currentValue == 0f))
            {
                break;
            }
        }

        transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, 0);
    }

    /// <summary>
    /// Exit animation, with banner input cut at once. The fade rises 0.1 per pass and reaches 1 in
    /// 10 passes. bannerGroup's alpha, 1 - fade/0.7, reaches 0 at fade 0.7, while mainGroup returns
    /// to 1. The holder moves to (0, -20) and the middle to (0, -300).
    /// </summary>
    IEnumerator SlideAwayDisplay()
    {
        Vector2 targetPos = new Vector2(0, -20);
        Vector2 targetPos2 = new Vector2(0, -300);

        float delta = 0.02f;
        float fadeAmount = 0;
        float timer = 0;

        bannerGroup.interactable = false;
        bannerGroup.blocksRaycasts = false;

        // The loop runs until the fade is 1 and both rects have landed exactly on their targets.
        do
        {
            yield return YieldCache._waitForSeconds0_02;

            if (fadeAmount < 1)
            {
                fadeAmount += (delta * 2f) / 0.4f;

                if (fadeAmount > 1)
                {
                    fadeAmount = 1;
                }
            }

            bannerGroup.alpha = 1f - (fadeAmount / 0.7f);
            mainGroup.alpha = fadeAmount;

            timer += delta;

            mainHolderRect.anchoredPosition = Vector2.Lerp(mainHolderRect.anchoredPosition, targetPos, Manager.EaseInCubic(timer / 0.5f));
            mainMiddleRect.anchoredPosition = Vector2.Lerp(mainMiddleRect.anchoredPosition, targetPos2, Manager.EaseInCubic(timer / 0.4f));
        } while (fadeAmount != 1 || mainHolderRect.anchoredPosition != targetPos || mainMiddleRect.anchoredPosition != targetPos2);

        // Set to 0 explicitly, since the formula above goes below 0 once the fade passes 0.7.
        bannerGroup.alpha = 0;

        okayButton.gameObject.SetActive(false);

        progressUnlockUIDone = true;

        // Ends every coroutine started on this component, including SlideDisplays, running shakes
        // and the intro if it is still going, so none of them keeps moving the hidden rects.
        StopAllCoroutines();
    }
}
