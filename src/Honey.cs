/*
 * Runs one hive frame's honey production. StartHoney resumes the timer from the frame's saved
 * progress, and a coroutine adds one each second and copies the fraction into the frame's progress
 * and fill image. On completion the hive spawns the honey, and the fill slides back to empty
 * before the frame is released. notProducing is set before the hive rechecks production.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Device;
using UnityEngine.UI;

public class Honey : MonoBehaviour
{
    public float honeyCreationTimer;

    public Beehive hiveRef;

    public BuildingRef myRef;

    public Beehive.HoneyPrefab honeyPrefab;

    public Beehive.HoneyFrame frameToDisplayProgress;

    public bool notProducing;

    private Coroutine routine, honeyFill;

    public void StartHoney()
    {
        // Resumes from saved progress: progress 0.4 with a 50 s creation time starts the timer at
        // 20.
        honeyCreationTimer = hiveRef.honeyCreationTime * frameToDisplayProgress.honeyProgress;
        notProducing = false;
        if (routine != null)
            StopCoroutine(routine);
        routine = StartCoroutine(HoneyCreation());
    }

    private System.Collections.IEnumerator HoneyCreation()
    {
        float creationTime = hiveRef.honeyCreationTime;
        Image image = frameToDisplayProgress.honeyImage;
        image.sprite = frameToDisplayProgress.honeyToProduce.honeyFrameSprite;

        while (true)
        {
            yield return YieldCache._waitForSeconds1;
            honeyCreationTimer++;

            float value = Mathf.Clamp01(honeyCreationTimer / creationTime);
            frameToDisplayProgress.honeyProgress = value;
            image.fillAmount = value;

            if (honeyCreationTimer >= creationTime)
                break;
        }

        hiveRef.SpawnAHoney(honeyPrefab);
        frameToDisplayProgress.honeyProgress = 0f;
        if (honeyFill != null)
            StopCoroutine(honeyFill);
        frameToDisplayProgress.slidebackInProgress = true;
        honeyFill = StartCoroutine(SlideBackHoneyFill());
        notProducing = true;
        hiveRef.CheckProducingStill();
    }

    private System.Collections.IEnumerator SlideBackHoneyFill()
    {
        Image honeyImage = frameToDisplayProgress.honeyImage;
        float timer = 0f;

        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            timer += 0.02f;

            // timer/0.3 spreads the slide from full to empty over 0.3 s of fixed steps.
            float value = Mathf.Lerp(1f, 0f, Manager.EaseInCubic(timer / 0.3f));
            honeyImage.fillAmount = value;

            if (value <= 0f)
                break;
        }

        // The frame is marked free only once the slide-back ends.
        frameToDisplayProgress.currentlyInUse = false;
        frameToDisplayProgress.slidebackInProgress = false;
    }
}
