/*
 * Spawns harvest drops, unlocks achievements with an animated journal popup and a Steam sync, runs
 * spring-driven rotation shakes, pools trunk and shadow sprite objects, and picks a farm tile's
 * growth sprite while queueing jobs for it. UnlockAchievement either queues an achievement on
 * Journal.instance or starts the ShowAchievement coroutine. That coroutine grants the rewards,
 * steps the popup through its animation stages, removes the entry from the queue, syncs it to the
 * store and clears achievementUnlockInProgress. The popup stages and the Vibrate coroutine share
 * the endVibration field and the mainRot and iconRot springs. SetGrowthSprite takes trunk and
 * shadow objects from the pool and adds water, pluck and harvest jobs to trackedJobs.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using static LittleGuy;
using Color = UnityEngine.Color;
using System.Diagnostics;
using TMPro;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Quaternion = UnityEngine.Quaternion;

public partial class Manager : MonoBehaviour
{
    /// <summary>
    /// Runs length rounds, each spawning a random amount of the main and secondary outputs, with
    /// every round shifted further left by pushDir. Produce is spawned once after the loop, and
    /// only when wasHarvestableAtStart is set.
    /// </summary>
    private void TreeHarvestItemSpawnInternals(PlantData data, Vector2 pos, int pushDir = 0, int length = 3, bool wasHarvestableAtStart = false)
    {
        for (int p = 0; p < length; p++)
        {
            var main = data.output_Main;
            var secondary = data.output_Secondary;
            if (main != null)
            {
                // The integer Random.Range excludes its upper bound, hence the +1; min 1 and max 3
                // yield 1, 2 or 3 items.
                int spawnAmount = UnityEngine.Random.Range(data.yield_Main_Min, data.yield_Main_Max + 1);
                // The x offset is -0.5 - p*pushDir, so pushDir 1 with length 3 places the rounds
                // at pos.x -0.5, -1.5 and -2.5, all 0.7 above pos.y.
                Vector2 pos2 = new Vector2(pos.x - 0.5f + (-(p * pushDir)), pos.y + 0.7f);
                for (int o = 0; o < spawnAmount; o++)
                {
                    SpawnItemWithBounce(0f, pos2, UnityEngine.Random.Range(0.15f, 0.25f), main);
                }
            }

            if (secondary != null)
            {

                int spawnAmount = UnityEngine.Random.Range(data.yield_Secondary_Min, data.yield_Secondary_Max + 1);
                Vector2 pos2 = new Vector2(pos.x - 0.5f + (-(p * pushDir)), pos.y + 0.7f);
                for (int o = 0; o < spawnAmount; o++)
                {
                    SpawnItemWithBounce(0f, pos2, UnityEngine.Random.Range(0.15f, 0.25f), secondary);
                }
            }
        }

        var produce = data.output_Produce;

        if (wasHarvestableAtStart && produce != null)
        {
            // Produce lands to the right of pos (+0.5), opposite to the main and secondary drops.
            SpawnItemWithBounce(0f, pos + new Vector2(0.5f, 0.7f), UnityEngine.Random.Range(0.15f, 0.25f), produce);
        }
    }

    /// <summary>
    /// Looks the ID up among the displayed achievements, then finds the journal button holder for
    /// that achievement. It marks the holder finished and asks the Journal to recheck. An unknown
    /// ID, a missing holder or an already finished achievement changes nothing.
    /// </summary>
    public void TryForceUnlockAchievement(string achievmentKey)
    {
        Journal journalScript = Journal.instance;

        Achievement achieveRef = journalScript.achievementsToDisplay.Find(x => x.a_ID == achievmentKey);

        if (achieveRef != null)
        {
            Journal.AchieveHold achieve = journalScript.allAchievementButtons.Find(x => x.achieveRef == achieveRef);

            if (achieve != null && !achieve.achievementFinished)
            {
                achieve.achievementFinished = true;
                journalScript.CheckAchievements();
            }
        }
    }


    public void UnlockAchievement(Journal.AchieveHold achieve)
    {
        // Nothing is shown or queued while a fade or a progress unlock is running, so such a call
        // is dropped rather than deferred.
        if (isFading || ProgressUnlockManager.progressUnlockActive) return;

        Journal journalScript = Journal.instance;

        // An achievement already unlocked and finished is sent to the linked store again,
        // whichever branch follows.
        if (achieve.completedUnlock && achieve.achievementFinished) CheckForAchievementUnlockInLinkedStore(achieve.achieveRef.a_ID);

        if (journalScript.achievementUnlockInProgress)
        {
            // While a popup is running, a finished but not yet unlocked achievement is appended at
            // most once. The Contains check keeps duplicates out of the queue.
            bool condition = !journalScript.achievementsQueueToUnlock.Contains(achieve) && !achieve.completedUnlock && achieve.achievementFinished;

            if (condition)
            {
                journalScript.achievementsQueueToUnlock.Add(achieve);
            }
        }
        else
        {
            // With an empty queue there is nothing to show unless the passed achievement is
            // finished and not yet unlocked.
            if (journalScript.achievementsQueueToUnlock.Count == 0 && (achieve.completedUnlock || !achieve.achievementFinished)) return;

            if (journalScript.achievementUnlockRoutine != null) StopCoroutine(journalScript.achievementUnlockRoutine);

            // The head of the queue is shown before the passed achievement, which is shown only
            // when the queue is empty. This branch does not add the passed achievement to the
            // queue.
            Journal.AchieveHold achievementToShow = journalScript.achievementsQueueToUnlock.Count > 0 ? journalScript.achievementsQueueToUnlock[0] : achieve;

            journalScript.achievementUnlockRoutine = StartCoroutine(ShowAchievement(achievementToShow));
        }
    }


    public void CheckThirdPartyAchievement(string achievementID)
    {
        CheckForAchievementUnlockInLinkedStore(achievementID);
    }

    /// <summary>
    /// Returns at once unless the build is flagged for Steam or Epic, and falls back to a scene
    /// search when the BuildControlManager singleton is not set. Only the Steam branch acts. Every
    /// other case, Epic builds included, ends without doing anything.
    /// </summary>
    void CheckForAchievementUnlockInLinkedStore(string achievementID)
    {
        BuildControlManager bcM = BuildControlManager.instance != null ? BuildControlManager.instance : FindAnyObjectByType<BuildControlManager>();

        if (!bcM.STEAM_BUILD && !bcM.EPICGAMES_BUILD) return;


        #region Steam
        if (bcM.STEAM_BUILD && SteamManager.Initialized) // Steam Update
        {
            // GetAchievement returns false for an ID Steam does not know. Its out value reports
            // whether the achievement is already achieved, so a true value below skips setting it
            // again.
            if (!Steamworks.SteamUserStats.GetAchievement(achievementID, out bool locked))
            {
                UnityEngine.Debug.Log($"Failed To Find Achievement In SteamUserStats with ID: {achievementID}");
                return;
            }

            if (locked) return;

            if (Steamworks.SteamUserStats.SetAchievement(achievementID))
            {
                // SetAchievement changes only the local stats state. StoreStats is what uploads
                // the change to Steam.
                Steamworks.SteamUserStats.StoreStats();
            }

            else
            {
                UnityEngine.Debug.Log($"Failed To Set Achievement In SteamUserStats with ID: {achievementID}");
            }
        }
        #endregion
    }

    /// <summary>
    /// Coroutine that grants an achievement's rewards and plays its popup. Every pass waits 0.02 s
    /// and adds 0.02 to timer. The stages are a 1 s wait, then the slide-in with index 0 to 5
    /// (slide, vibrate, icon grow, panel widen with flash, counter-shake, sound and sync), then a
    /// 4.5 s hold and a slide-out.
    /// </summary>
    private IEnumerator ShowAchievement(Journal.AchieveHold achieve)
    {
        Coroutine iconRoutine = null;

        // Both springs are fields, created on first use and reused by every later popup, so their
        // velocity carries over between runs.
        if (mainRot == null)
        {
            mainRot = new SpringValue
            {
                stiffness = 1200,   
                damping = 18f,
            };
        }

        if (iconRot == null)
        {
            iconRot = new SpringValue
            {
                stiffness = 1200,   
                damping = 18f,
            };
        }

        #region Cache Unlocks
        Achievement achieveRef = achieve.achieveRef;
        CosmeticData cosmetic = achieveRef.a_UnlockCosmetic;
        BuildingData building = achieveRef.a_UnlockBuilding;
        Achievement.ItemUnlock item = achieveRef.a_UnlockItem;

        if (cosmetic != null)
        {
            CosmeticUnlock newUnlock = new CosmeticUnlock
            {
                dataRef = cosmetic,
                unlocked = true,
            };

            // The cosmetic is unlocked only when the unlocked list is null, empty or lacks this
            // cosmetic.
            if (unlockedCosmeticDatas == null
                || unlockedCosmeticDatas.Count <= 0
                || unlockedCosmeticDatas.Find(x => x.dataRef == cosmetic) == null)
            {
                UnlockCosmetic(cosmetic.cosmeticType, cosmetic.idNum);


            }
        }

        if (building != null)
        {
            // The slot index passed is the current slot count, or 0 when shopSlots is null.
            AddBuildingToShop(building, null, shopSlots != null ? shopSlots.Count : 0);
        }

        if (item != null && item.itemRef != null)
        {
            ItemHeld temp = new ItemHeld { item = item.itemRef };

            List<ItemHeld> items = new List<ItemHeld>
            {
                temp,
            };

            // The flag passed is true only when more than one item is given.
            AddItems(items, item.itemAmountToGive > 1, item.itemAmountToGive);
        }
        #endregion 




        // Setting completedUnlock before the animation means later UnlockAchievement calls for
        // this achievement no longer queue or show it.
        achieve.completedUnlock = true;


        if (achieve.completedUnlock)
        {
            Transform achieveRect = achieve.rect;
            int childs = achieveRect.childCount;
            // Activates the last child of the journal entry's rect.
            achieveRect.GetChild(childs - 1).gameObject.SetActive(true);
        }


        // While this flag is set, UnlockAchievement queues achievements instead of starting
        // another popup.
        Journal.instance.achievementUnlockInProgress = true;

        #region Achievement UI
        RectTransform main = Journal.instance.achievementPopup;
        // These child indices fix the popup prefab layout: child 1 holds the flash at index 2 and
        // the icon at 1/0, and its child 0 holds the name and description texts. Reordering the
        // prefab breaks these lookups.
        Transform obj1 = main.GetChild(1);
        Transform flash = obj1.GetChild(2);
        Image flashImage = flash.GetComponent<Image>();
        Color flashColor = flashImage.color;
        Transform iconHolder = obj1.GetChild(1).GetChild(0);
        RectTransform iconRect = iconHolder.GetComponent<RectTransform>();
        Image spriteIcon = iconHolder.GetComponent<Image>();

        Transform obj2 = obj1.GetChild(0);


        TMP_Text achieveName = obj2.GetChild(0).GetChild(0).GetComponent<TMP_Text>();
        TMP_Text description = obj2.GetChild(1).GetChild(0).GetComponent<TMP_Text>();

        spriteIcon.sprite = achieveRef.a_Icon;
        achieveName.SetText(achieveRef.a_Name);
        description.SetText(achieveRef.a_Description);

        Vector2 basePos = new Vector2(0, 180);
        // The popup slides between y 180 and -28 shifted down by farmNameOffset.
        Vector2 targetPos = new Vector2(0, -28f - farmNameOffset);

        float timer = 0;

        bool wait = true;
        bool moveIn = false;
        bool hold = false;

        float speed = 5f;
        int index = 0;

        // The panel starts 126 wide and the icon at 0 by 0. Later stages grow them to 475 wide and
        // to 100 by 100.
        Vector2 startMainSize = main.sizeDelta;
        startMainSize.x = 126f;
        main.sizeDelta = startMainSize;

        Vector2 startIconSize = iconRect.sizeDelta;
        startIconSize.x = 0f;
        startIconSize.y = 0f;
        iconRect.sizeDelta = startIconSize;

        bool iconRotStart = false;
        bool mainRotStart = false;
        bool slideInPause = false;
        bool startVibration = false;
        bool passPause = true;

        Coroutine vibrationRoutine = null;
        #endregion

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            timer += 0.02f;

            Vector2 currentPos = main.anchoredPosition;

            #region Achievement Motion
            if (wait) // FirstPause
            {
                // After one second the popup starts moving in, and timer is reset so the slide
                // eases from 0.
                if (timer >= 1f)
                {
                    timer = 0;
                    moveIn = true;
                    wait = false;
                }
            }
            else if (moveIn)
            {
                if (index == 0)
                {
                    if (currentPos.y != targetPos.y)
                    {
                        // With speed 5 the ease argument rises 0.25 per tick and reaches 1 after
                        // four ticks. The stage waits until y lands exactly on targetPos.y.
                        currentPos = new Vector2(0, Mathf.Lerp(basePos.y, targetPos.y, EaseOutQuart((timer * speed) / 0.4f)));
                        main.anchoredPosition = currentPos;
                    }

                    // The first arrival restarts timer. The next branch then holds for at least
                    // 0.1 s, and passPause lets it advance only once.
                    if (currentPos.y == targetPos.y && !slideInPause)
                    {
                        slideInPause = true;
                        timer = 0f;
                        // The yield null adds one frame on top of the 0.02 s wait at the top of
                        // the loop.
                        yield return null;
                    }
                    else if (currentPos.y == targetPos.y && slideInPause && timer >= 0.1f && passPause)
                    {
                        passPause = false;
                        index++;
                        timer = 0f;
                    }
                    else
                    {
                        yield return null;
                    }
                }
                else if (index == 1)
                {
                    if (!startVibration)
                    {
                        startVibration = true;

                        // Vibrate keeps swinging mainRot until endVibration is set 0.4 s later.
                        // endVibration is the field Vibrate watches to settle back to 0 and stop.
                        vibrationRoutine = StartCoroutine(Vibrate(-5.5f, 5.5f, mainRot, main));
                    }

                    // Resetting timer when the vibration ends lets the icon grow ease from 0.
                    if (!endVibration && timer >= 0.4f)
                    {
                        endVibration = true;
                        timer = 0f;
                    }
                    else if (!endVibration)
                    {
                        yield return null;
                        continue;
                    }


                    Vector2 maxSize = new Vector2(100, 100);
                    // The ease argument rises about 0.33 per tick, so the icon reaches 100 by 100
                    // after three ticks, at 0.06 s. The stage advances only on an exact match.
                    iconRect.sizeDelta = Vector2.Lerp(startIconSize, maxSize, EaseOutQuart((timer * speed) / 0.3f));

                    if (!iconRotStart)
                    {
                        iconRotStart = true;

                        if (iconRoutine != null) StopCoroutine(iconRoutine);

                        // The icon shake starts once per popup, and any shake left from an earlier
                        // popup is stopped first.
                        iconRoutine = StartCoroutine(CommitShake(-7f, 7f, iconRot, iconRect));
                    }

                    if (iconRect.sizeDelta == maxSize)
                    {
                        index++;
                        timer = 0;
                    }
                    else
                    {
                        yield return null;
                    }
                }
                else if (index == 2)
                {
                    index++;
                }
                else if (index == 3)
                {
                    Vector2 maxSize = new Vector2(475, startMainSize.y);
                    // The panel widens from 126 to 475 over 0.12 s, as the ease argument rises
                    // 0.1667 per tick.
                    main.sizeDelta = Vector2.Lerp(startMainSize, maxSize, EaseOutQuart((timer * speed) / 0.6f));

                    if (!mainRotStart)
                    {
                        mainRotStart = true;

                        // The vibration is stopped before CommitShake drives the same mainRot
                        // spring. endVibration is reset so the next popup's Vibrate starts by
                        // swinging instead of settling at once.
                        if (vibrationRoutine != null) StopCoroutine(vibrationRoutine);

                        StartCoroutine(CommitShake(-4f, 4f, mainRot, main));

                        endVibration = false;
                    }

                    // The flash alpha follows ParabolicPlateau over 0.1 s of clamped progress. The
                    // stage ends only when the panel is fully wide and alpha is back to exactly 0.
                    flashColor.a = Mathf.Lerp(0f, 1, ParabolicPlateau(Mathf.Clamp01((timer * speed) / 0.5f), 0.125f, 0.7f));
                    flashImage.color = flashColor;

                    if (main.sizeDelta == maxSize && timer > 0f && flashColor.a == 0)
                    {
                        index++;
                        timer = 0;
                    }
                    else
                    {
                        yield return null;
                    }
                }
                else if (index == 4)
                {
                    if(iconRoutine != null) StopCoroutine(iconRoutine);
                    // The swapped targets shake the icon the opposite way from the stage 1 shake.
                    iconRoutine = StartCoroutine(CommitShake(7f, -7f, iconRot, iconRect));
                    index++;
                }
                else if (currentPos.y == targetPos.y)
                {
                    // Runs once, because moveIn is cleared below. It plays the sound, drops this
                    // achievement from the queue and syncs it to the store.
                    AudioClip achievementSound = audioManager.achievementSound;
                    audioManager.PlayAudio_SoundEffect(achievementSound, 1.5f);

                    Journal.instance.achievementsQueueToUnlock.Remove(achieve);

                    CheckForAchievementUnlockInLinkedStore(achieve.achieveRef.a_ID);

                    hold = true;
                    moveIn = false;
                    timer = 0;
                }
            }
            else if (hold)
            {
                // The finished popup stays on screen for 4.5 s before sliding out.
                if (timer >= 4.5f)
                {
                    hold = false;
                    timer = 0;
                }
            }
            else
            {
                Journal journalScript = Journal.instance;

                // EaseInQuart(timer*5) reaches 1 at 0.2 s. The popup then snaps to basePos and the
                // in-progress flag is cleared, so UnlockAchievement may start another popup.
                journalScript.achievementPopup.anchoredPosition = new Vector2(0, Mathf.Lerp(targetPos.y, basePos.y, EaseInQuart(timer * speed)));

                if (currentPos.y == basePos.y || (timer * speed) >= 1)
                {
                    journalScript.achievementPopup.anchoredPosition = basePos;
                    journalScript.achievementUnlockInProgress = false;
                    break;
                }
            }
            #endregion
        }
    }

    /// <summary>
    /// Swings a spring-driven z rotation between target1 and target2 every 0.005 s tick, keeping
    /// the starting x and y angles. Each swing ends when its time limit passes or the spring
    /// settles on the target. Every swing cuts the limit by 0.005 s from 0.035 s and moves both
    /// amplitudes 0.35 toward 0, so with ±5.5 they go 5.15, 4.8 and on down.
    /// </summary>
    private IEnumerator Vibrate(float target1, float target2, SpringValue spring, RectTransform transform)
    {
        bool hitTarget1 = false;
        bool hitTarget2 = false;
        float timer = 0;
        float targetTime = 0.035f;
        float vibrationAmountDampen = 0.35f;

        Vector3 currentEuler = transform.localEulerAngles;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_005;
            timer += 0.005f;

            #region Vibration After End Trigger
            // Once endVibration is set by the caller, or the limit has shrunk to 0, the spring is
            // pulled back to 0. The coroutine ends after snapping z exactly to 0.
            if (endVibration || targetTime == 0)
            {
                SpringCalculation(spring, 0f, 0.02f);
                transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, spring.currentValue);

                if (spring.currentVelocity < 0.001f && spring.currentValue == 0f)
                {
                    transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, 0);
                    yield break;
                }

                continue;
            }
            #endregion

            if (!hitTarget1)
            {
                SpringCalculation(spring, target1, 0.02f);
                transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, spring.currentValue);

                if (timer > targetTime || (spring.currentVelocity < 0.001f && spring.currentValue == target1))
                {
                    timer = 0;
                    targetTime -= 0.005f;
                    target1 = Mathf.MoveTowards(target1, 0, vibrationAmountDampen);
                    target2 = Mathf.MoveTowards(target2, 0, vibrationAmountDampen);
                    hitTarget1 = true;
                    hitTarget2 = false;
                }
                else
                {
                    continue;
                }
            }
            else if (!hitTarget2)
            {
                SpringCalculation(spring, target2, 0.02f);
                transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, spring.currentValue);

                if (timer > targetTime || (spring.currentVelocity < 0.001f && spring.currentValue == target2))
                {
                    timer = 0;
                    targetTime -= 0.005f;
                    target1 = Mathf.MoveTowards(target1, 0, vibrationAmountDampen);
                    target2 = Mathf.MoveTowards(target2, 0, vibrationAmountDampen);
                    hitTarget2 = true;
                    hitTarget1 = false;
                }
                else
                {
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Drives a spring to target1, then to target2, then back to 0, on 0.02 s ticks. Each of the
    /// first two swings lasts at most just over 0.1 s, or less if the spring settles on the target.
    /// The last phase runs until velocity is below 0.001 and the value is exactly 0, and then z is
    /// snapped to 0 with x and y kept.
    /// </summary>
    private IEnumerator CommitShake(float target1, float target2, SpringValue spring, RectTransform transform)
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
                SpringCalculation(spring, target1, 0.02f);
                transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, spring.currentValue);

                if (timer > 0.1f || (spring.currentVelocity < 0.001f && spring.currentValue == target1))
                {
                    timer = 0;
                    hitTarget1 = true;
                }
                else
                {
                    continue;
                }
            }
            else if (!hitTarget2)
            {
                SpringCalculation(spring, target2, 0.02f);
                transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, spring.currentValue);

                if (timer > 0.1f || (spring.currentVelocity < 0.001f && spring.currentValue == target2))
                {
                    timer = 0;
                    hitTarget2 = true;
                }
                else
                {
                    continue;
                }
            }
            else
            {
                SpringCalculation(spring, 0f, 0.02f);
                transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, spring.currentValue);

                if (spring.currentVelocity < 0.001f && spring.currentValue == 0f)
                {
                    break;
                }
            }
        }
        transform.localEulerAngles = new Vector3(currentEuler.x, currentEuler.y, 0);
    }

    /// <summary>
    /// Tilts a transform by size*direction, then by the opposite, then back to its starting angle.
    /// Each phase eases over 1/9 s scaled by speedMult. With size 10, direction 1 and a start z of
    /// 0, z goes to 10, then -10, then 0.
    /// </summary>
    private IEnumerator RotationWiggle(Transform transform, float size, float direction = 1, float speedMult = 1f)
    {
        float speed = 0.11111111f;
        int index = 0;
        float timer = 0;
        Vector3 startRot = transform.eulerAngles;
        // current is tracked locally instead of being read back from the transform, so the angle
        // normalisation of eulerAngles does not disturb the offsets.
        Vector3 current = startRot;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            timer += 0.02f;

            if (index == 0)
            {
                float target = size * direction;
                // current.z holds the absolute angle, so the offset from startRot.z is taken before lerping.
                current = new Vector3(startRot.x, startRot.y, startRot.z + Mathf.Lerp(current.z - startRot.z, target, EaseOutQuart(timer / (speed * speedMult))));
                transform.eulerAngles = current;

                // A phase ends only when z equals its target exactly, which happens once the eased
                // lerp factor lands on 1.
                if (current.z == startRot.z + target)
                {
                    index++;
                    timer = 0;
                }
            }
            else if (index == 1)
            {
                float target = size * -direction;
                current = new Vector3(startRot.x, startRot.y, startRot.z + Mathf.Lerp(current.z - startRot.z, target, EaseOutQuart(timer / (speed * speedMult))));
                transform.eulerAngles = current;

                if (current.z == startRot.z + target)
                {
                    index++;
                    timer = 0f;
                }
            }
            else
            {
                float target = 0;
                current = new Vector3(startRot.x, startRot.y, startRot.z + Mathf.Lerp(current.z - startRot.z, target, EaseOutQuart(timer / (speed * speedMult))));
                transform.eulerAngles = current;

                if (current.z == startRot.z + target)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Caches the derived object names per PlantData in plantNameHolder, as a two-entry list of
    /// trunk then shadow. A plant asset named Apple yields Apple_Trunk and Apple_Shadow.
    /// </summary>
    private void GetCropTrunkShadowNames(PlantData passedInPlant, out string TrunkName, out string ShadowName)
    {
        if (plantNameHolder.TryGetValue(passedInPlant, out List<String> names))
        {
            TrunkName = names[0];
            ShadowName = names[1];
            return;
        }

        string baseName = passedInPlant.name;

        List<string> data = new List<string>(2)
        {
            baseName + "_Trunk",
            baseName + "_Shadow"
        };

        plantNameHolder.Add(passedInPlant, data);

        TrunkName = data[0];
        ShadowName = data[1];
    }

    /// <summary>
    /// Moves every pooled trunk and shadow object under a new holder, then destroys the holder and
    /// with it all those children. It then empties the pool list, the free stack and the lookup.
    /// </summary>
    public async Awaitable ReturnAllMenuTrunks(Stopwatch watch = null)
    {
        GameObject holder = new GameObject("HolderHolde");
        DontDestroyOnLoad(holder);

        Task[] tasks = new Task[trunkShadowList.Count];
        int g = 0;
        // trunkShadowList includes objects sitting in the free stack, so both active and returned
        // objects are moved.
        foreach (var item in trunkShadowList)
        {
            item.transform.SetParent(holder.transform);
            tasks[g] = Task.CompletedTask;
            g += 1;
            continue;
        }

        // Every task is already completed, so WaitAll returns at once.
        Task.WaitAll(tasks);
        UnityEngine.Debug.Log(tasks.Length);
        // Unity destroys the holder and its children at the end of the frame, while the three
        // collections are cleared immediately.
        Destroy(holder);
        trunkShadowList.Clear();
        freeTrunkShadows.Clear();
        findTrunkOb.Clear();
    }

    /// <summary>
    /// Reuses a returned object when the free stack has one, otherwise builds a new one.
    /// </summary>
    private TrunkShadowOb GetTrunkOrShadow()
    {
        if (freeTrunkShadows.Count > 0)
        {
            return freeTrunkShadows.Pop();
        }

        return CreateTrunkOrShadow();
    }

    private void ReturnTrunkOrShadow(TrunkShadowOb ob)
    {
        // The returned object stays in trunkShadowList and findTrunkOb. Only its active state and
        // free-stack entry change.
        ob.ob.SetActive(false);
        freeTrunkShadows.Push(ob);
    }

    /// <summary>
    /// New objects are registered in trunkShadowList and, keyed by their GameObject, in
    /// findTrunkOb, which is what lets ReturnAllMenuTrunks reach every object later.
    /// </summary>
    private TrunkShadowOb CreateTrunkOrShadow()
    {
        SpriteRenderer ob = Instantiate(prefabTreeTrunkNShadowOb);

            TrunkShadowOb trunkShadow
                = new TrunkShadowOb
                {
                    ob = ob.gameObject,
                    transform = ob.transform,
                    renderer = ob,
                };

        trunkShadowList.Add(trunkShadow);
        findTrunkOb.Add(trunkShadow.ob, trunkShadow);

        return trunkShadow;
    }

    /// <summary>
    /// Turns a tile's growth or produce progress into a sprite index, clamps it, and returns that
    /// sprite. Along the way it may queue pluck, water and harvest jobs, place trunk and shadow
    /// objects, set the shake amount and trigger the harvest tutorial. differentSprite reports
    /// whether the index changed since the last call. Any exception is logged and null is returned.
    /// </summary>
    public Sprite SetGrowthSprite(Manager.FarmTileData tile, bool weed, bool producer, out bool differentSprite, bool menu = false)
    {
        differentSprite = false;

        try
        {
            PlantData crop = tile.cropData;
            PlantData weedD = tile.weedData;

            int max;
            int current;

            // For weeds the crop fields are never read, and the floor index is 0.
            int indexToHopBackTo = !weed ? crop.growthIndexToHopBackToOnProduce : 0;

            Sprite[] cropSprites = !weed ? crop.growthSprites : null;
            Sprite[] weedSprites = weed ? weedD.growthSprites : null;

            int maxIndexCrop = !weed ? crop.growthSpriteLength : 0;
            int maxIndexWeed = weed ? weedD.growthSpriteLength : 0;

            bool isProducable = tile.isProducable;
            bool isHarvestable = tile.isHarvestable;
            // The produce path covers a producer tile that is harvestable but not producable, and
            // its index follows produceTime instead of growth.
            bool cond4Produce = producer && isHarvestable && !isProducable;

            float cropGrowth = tile.growthAmount;
            float weedGrowth = tile.weedGrowth;

            #region MaxCalc
            if (!menu && cond4Produce)
            {
                max = maxIndexCrop;
                // The cast truncates toward zero. Produce time 5 of 10 s with 8 sprites gives
                // 0.5*8-1 = 3.
                current = (int)((tile.produceTime / crop.produceTimeInSeconds) * max - 1);

                // Because of the -1, current reaches max only when produceTime exceeds
                // produceTimeInSeconds by one sprite step. With 8 sprites that means a ratio of at
                // least 9/8. pluckableJobSet limits this to one pluck job per tile.
                if (current >= max && !tile.pluckableJobSet && IsPluckableCheck(tile))
                {
                    trackedJobs.Add(new TrackingJob
                    {
                        positionOfJob = tile.tilePos,
                        task = PossibleTasks.Pluck,
                        tileRef = tile,
                    });

                    tile.pluckableJobSet = true;
                }
            }
            else // crop && weed
            {
                if (!weed)
                {
                    max = maxIndexCrop;
                    // Growth 30 of 60 s with 6 sprites gives 0.5*6-1 = 2, and zero growth gives
                    // -1, which is raised below.
                    current = (int)((cropGrowth / crop.growthTimeInSeconds) * max - 1);
                }
                else
                {
                    max = maxIndexWeed;
                    current = (int)((weedGrowth / weedD.growthTimeInSeconds) * max - 1);
                }
            }

            // On the produce path the index never drops below the hop-back index. Elsewhere it is
            // floored at 0, and then it is capped at max-1.
            if (cond4Produce)
            {
                if (current < indexToHopBackTo)
                {
                    current = indexToHopBackTo;
                }
            }
            else
            {
                if (current < 0)
                {
                    current = 0;
                }
            }

            if (current > max - 1)
            {
                current = max - 1;
            }
            #endregion

            #region Hoe Water Job Reapply
            if (!menu && !tile.locked)
            {
                if (!weed && !producer && !tile.isWaterTile)
                {
                    // Growth time is split into waterAmount+1 marks. At 60 s with waterAmount 2
                    // the marks fall every 20 s. At most one mark is passed per call, and a tile
                    // counter of 0 triggers as soon as growth is above 0.
                    float timePerWaterMark = crop.growthTimeInSeconds / (crop.waterAmount + 1);

                    if (cropGrowth > timePerWaterMark * tile.waterAmount)
                    {
                        tile.waterAmount += 1;

                        // Passing a mark dries the tile, which only happens when it is unlocked
                        // and not raining, and may queue a Water job.
                        ResetTileWater(tile);

                        if (IsWaterableCheck(tile))
                        {
                            trackedJobs.Add(new TrackingJob
                            {
                                positionOfJob = tile.tilePos,
                                task = PossibleTasks.Water,
                                tileRef = tile,
                            });
                        }
                    }
                }
            }
            #endregion

            // Trunk and shadow appear once the sprite index reaches the hop-back index, using
            // pooled objects. Only missing ones are created. When both exist, only their scale is
            // kept in sync with the tile object.
            if (!weed && current >= indexToHopBackTo && (crop.hasTrunk || crop.hasShadow)) // Create Tree And Shadow
            {
                bool hasTrunk = tile.hasTreeTrunk;
                bool hasShadow = tile.hasTreeShadow;

                Transform p = tile.objectTrans;

                Vector3 ObjectParentScale = p.localScale;

                if (!hasTrunk || !hasShadow)
                {
                    bool FlipX = tile.objectRef.flipX;
                    Vector3 pos = p.position;
                    GetCropTrunkShadowNames(crop, out string trunkName, out string shadowName);

                    if (!hasTrunk)
                    {
                        TrunkShadowOb obs = GetTrunkOrShadow();

                        
                        GameObject go = obs.ob;

                        go.name = trunkName;

                        if (!go.activeSelf)
                        {
                            go.SetActive(true);
                        }

                        Transform trunkTrans = obs.transform;

                        tile.trunkTrans = trunkTrans;

                        SpriteRenderer sr = obs.renderer;

                        sr.sprite = crop.treeTrunkSprite;
                        sr.color = Color.white;
                        tile.treeTrunk = sr;
        
                        // The trunk sits on the default sorting layer at order 0, while the shadow
                        // below goes on the ground layer at order 1.
                        sr.sortingLayerID = sortingLayerIdDefault;
                        sr.sortingOrder = 0;
                        sr.material = litSprite;
                        sr.flipX = FlipX;
                        trunkTrans.position = pos;
                        trunkTrans.localScale = ObjectParentScale;
                        trunkTrans.rotation = Quaternion.identity;
                        tile.hasTreeTrunk = true;
                    }


                    if (!hasShadow)
                    {
                        TrunkShadowOb obs = GetTrunkOrShadow();

                        GameObject go = obs.ob;

                        go.name = shadowName;

                        if (!go.activeSelf)
                        {
                            go.SetActive(true);
                        }

                        Transform shadowTrans = obs.transform;

                        tile.shadowTrans = shadowTrans;

                        SpriteRenderer sr = obs.renderer;

                        sr.sprite = crop.treeShadowSprite;
                        sr.color = Color.white;
                        sr.material = litSprite;
                        tile.treeShadow = sr;

                        sr.sortingLayerID = sortingLayerIdGround;
                        sr.sortingOrder = 1;
                        sr.flipX = FlipX;
                        shadowTrans.position = pos;
                        shadowTrans.localScale = ObjectParentScale;
                        shadowTrans.rotation = Quaternion.identity;
                        tile.hasTreeShadow = true;
                    }
                }
                else
                {
                    if (hasTrunk)
                    {
                        tile.trunkTrans.localScale = ObjectParentScale;
                    }

                    if (hasShadow)
                    {
                        tile.shadowTrans.localScale = ObjectParentScale;
                    }
                }
            }


            #region Shake Determine
            {
                // calc is the growth fraction. Below 1 the shake scales with growth and
                // wasFullGrown is cleared. This lets a crop that grows again fire the full-grown
                // branch again.
                float amount = !weed ? cropGrowth : weedGrowth;
                float time = !weed ? crop.growthTimeInSeconds : weedD.growthTimeInSeconds;
                float calc = amount / time;

                if (calc < 1)
                {
                    SetTileShake(tile, crop, weedD, weed, calc);

                    if (!weed && tile.wasFullGrown)
                    {
                        tile.wasFullGrown = false;
                    }
                }

                // Runs once each time the crop reaches full growth, guarded by wasFullGrown. It
                // releases a waiting TreeTap on the tile, sets the full shake, and queues a
                // Harvest job outside the menu when the check allows.
                if (!weed && calc >= 1 && !tile.wasFullGrown)
                {
                    tile.wasFullGrown = true;

                    var buildRef = tile.buildingData;

                    if (buildRef != null)
                    {
                        if (buildRef.data?.specialBuildingType == SpecialBuildingType.TreeTap)
                        {
                            if (tile.buildRef.TryGetComponent(out TreeTapController treeTap))
                            {
                                treeTap.SetWaitingForTree(false);
                            }
                        }
                    }

                    SetTileShake(tile, crop, weedD, weed, calc);

                    if (!menu && IsHarvestableCheck(tile))
                    {
                        trackedJobs.Add(new TrackingJob
                        {
                            positionOfJob = tile.tilePos,
                            task = PossibleTasks.Harvest,
                            tileRef = tile,
                        });
                    }

                }
            }
            #endregion

            #region Highlight MarkForHarvest
            // The mark-for-harvest tutorial is enabled for an infinitely regrowing crop at its
            // last sprite, until that tutorial is done.
            if (started && !saveRightClickTut && !weed && (crop.infiniteRegrow && current == maxIndexCrop - 1
                                                            && !tutorial_markForHarvestDone))
            {
                Enable_Tutorial_MarkForHarvest(true);
            }
            #endregion

            // lastCropSpriteIndex holds the last index returned for the tile, whether crop or
            // weed.
            if (tile.lastCropSpriteIndex != current)
            {
                differentSprite = true;
                tile.lastCropSpriteIndex = current;
            }

            // When the sprite length is 0 the cap leaves current at -1, and the array access
            // throws into the catch below.
            return weed ? weedSprites[current] : cropSprites[current];
        }
        catch (Exception e)
        {
            var st = new StackTrace(e, true);
            // The last frame of the exception's trace is this method's own frame, so the logged
            // position points at the failing statement here. It is 0 when no line information is
            // available.
            var frame = st.GetFrame(st.FrameCount - 1);
            int line = frame.GetFileLineNumber();
            UnityEngine.Debug.LogError($"SetGrowthSprite() : Error, (source:{line}) " + e.Message);
        }

        return null;
    }

    /// <summary>
    /// Blends the tile's shake from 1 at zero growth to the plant's shakeAmount at full growth, and
    /// writes it to the weed or crop field. With shakeAmount 0.2 and half growth it gives 1 -
    /// 0.8*0.5 = 0.6.
    /// </summary>
    private void SetTileShake(FarmTileData tile, PlantData crop, PlantData weedD, bool weed, float growTime01)
    {
        float shakeAmount = !weed ? crop.shakeAmount : weedD.shakeAmount;
        float shakeAmountFinal = FastLerp(1f, shakeAmount, growTime01);

        if (weed)
        {
            tile.w_shakeAmount = shakeAmountFinal;
        }
        else
        {
            tile.p_shakeAmount = shakeAmountFinal;
        }
    }

    /// <summary>
    /// Smoothstep interpolation with t clamped to 0..1. At t 0.25 the weight is 0.0625*2.5 =
    /// 0.15625, so lerping 0 to 10 gives 1.5625. Values of t at or above 1 return b exactly.
    /// </summary>
    public static float FastLerp(float a, float b, float t)
    {

        t = t < 0f ? 0f : t > 1f ? 1f : t;

        return a + (b - a) * (t * t * (3f - 2f * t));
    }

    /// <summary>
    /// Marks the tile unwatered, restarts its evaporation time and draws the unwatered tile. Locked
    /// tiles and rainy weather leave it untouched.
    /// </summary>
    private void ResetTileWater(FarmTileData tile)
    {
        if (!tile.locked && !rainy)
        {
            tile.isWatered = false;
            tile.waterEvaporationTime = 0;
            farmTilemap.SetTile(tile.tilePos, farm_Unwatered);
        }
    }
}
