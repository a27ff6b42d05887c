/*
 * Shows one UI target at a random spot inside spawnAreaRect. Update counts time only while no
 * target is visible, and after 0.4 s it shows the target again. DisableTarget, OnEnable and
 * OnDisable hide it, which restarts that count. The target object is created once and reused.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BoostFish_3 : MonoBehaviour
{
    public GameObject prefabTarget;

    [ReadOnly] public RectTransform spawnedTarget;

    public RectTransform spawnAreaRect;

    public FishingMinigame fishingMinigame;

    float timer = 0;
    private float spawnTargetTime = 0.4f;
    void OnEnable()
    {
        // Resetting the wait makes a new target appear 0.4 s after enabling.
        timer = 0;
        if (spawnedTarget != null)
        {
            spawnedTarget.gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {
        // hide the target node.
        if (spawnedTarget != null)
        {
            spawnedTarget.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (spawnedTarget == null || !spawnedTarget.gameObject.activeSelf)
        {
            timer += Time.deltaTime;
            if (timer >= spawnTargetTime)
            {
                timer = 0.0f;
                SpawnTarget();
            }
        }
    }

    // Spawn and place the target randomly.
    void SpawnTarget()
    {
        if (spawnedTarget == null)
        {
            GameObject target = Instantiate(prefabTarget, spawnAreaRect);
            spawnedTarget = target.GetComponent<RectTransform>();
        }

        spawnedTarget.gameObject.SetActive(true);

        // place the target within a area
        Vector2 halfSpawn = (spawnAreaRect.sizeDelta / 2f) - (spawnedTarget.sizeDelta * 0.5f);
        // halfSpawn is half the area minus half the target: a 400×200 area with a 50×50 target
        // gives x within ±175 and y within ±75.
        Vector2 randomPosition = new Vector2(UnityEngine.Random.Range(-halfSpawn.x, halfSpawn.x), UnityEngine.Random.Range(-halfSpawn.y, halfSpawn.y));

        spawnedTarget.anchoredPosition = randomPosition;
    }

    public void DisableTarget()
    {
        spawnedTarget.gameObject.SetActive(false);
    }
}
