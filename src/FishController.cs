/*
 * Drives one fish in the fishing minigame from FixedUpdate once SetupFish has given it data, the
 * hook and the water bounds. A free fish swims sideways with a wobble. While its externally set
 * distance is under attractionDistance, every 20 steps it has a 15% chance to start charging the
 * hook. Charging alternates a dart to the hook with a back-off and a wait until the random peck
 * count is reached; the fish then hooks and reports to miniGame. A free fish that leaves the water
 * bounds resets itself and deactivates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FishController : MonoBehaviour
{
    public Image fishSprite;
    /// <summary>
    /// Written only through SetDistance and compared with attractionDistance each step.
    /// </summary>
    [ReadOnly][SerializeField] float distance;
    [ReadOnly][SerializeField] float speed;
    [ReadOnly] public float direction;
    [ReadOnly] public float normHeight;
    [ReadOnly][SerializeField] float size;
    [ReadOnly][SerializeField] float attractionDistance;
    [ReadOnly][SerializeField] float attractionSpeed;
    FishData data;
    [ReadOnly][SerializeField] bool setup;
    [ReadOnly][SerializeField] bool attracted;
    [ReadOnly][SerializeField] int peckAmount;
    [ReadOnly][SerializeField] int targetPecks;
    [ReadOnly][SerializeField] bool onHook;
    [ReadOnly][SerializeField] bool charging;
    [ReadOnly][SerializeField] bool toHook;
    float timeStart;
    /// <summary>
    /// Seconds of attraction, rising while attracted and falling back to zero otherwise; timer /
    /// attractionSpeed is the blend weight toward the hook path.
    /// </summary>
    float timer;
    float peckWaitTimer;
    int attractCount;
    float outSideWaterArea;
    bool hitRadius;
    bool stopAttraction;
    Transform hookTransform;
    [HideInInspector] public FishingMinigame miniGame;

    /// <summary>
    /// Clears the data and progress so the object can be set up again; stopAttraction, charging,
    /// toHook and peckWaitTimer keep their values.
    /// </summary>
    public void ResetFish()
    {
        data = null;
        setup = false;
        attracted = false;
        onHook = false;
        peckAmount = 0;
        timeStart = 0;
        timer = 0;
        attractCount = 0;
    }

    public void StopAttraction()
    {
        stopAttraction = true;
        attracted = false;
        charging = false;
    }
    /// <summary>
    /// Setup Fish
    /// </summary>
    public void SetupFish(FishData temp, Transform hook, float waterAreaSize)
    {
        data = temp;
        // Direction is ±1; it also mirrors the fish through the negative x scale.
        direction = UnityEngine.Random.value < 0.5f ? 1 : -1;
        size = 1 * UnityEngine.Random.Range(0.8f, 1.2f);
        attractionSpeed = UnityEngine.Random.Range(2f, 3f);
        timeStart = Time.time;
        setup = true;
        hookTransform = hook;
        outSideWaterArea = waterAreaSize;
        fishSprite.sprite = temp.fishSprite;
        Vector2 test = temp.fishSprite.textureRect.size;
        // The sprite's texture size is divided by 16 and then multiplied by 100, so a 32×16
        // texture gives 200×100.
        fishSprite.rectTransform.sizeDelta = new Vector2(test.x / 16, test.y / 16) * 100;
        transform.localScale = new Vector3(direction * size, size, 1f);
        // The integer Range excludes its maximum, so the target is 2, 3 or 4 pecks.
        targetPecks = UnityEngine.Random.Range(2, 5);
    }

    public void SetHook()
    {
        onHook = true;
    }

    public void SetDistance(float dist)
    {
        distance = dist;
    }

    private void FixedUpdate()
    {
        if (setup)
        {
            float dT = Time.deltaTime;

            if (!onHook)
            {
                Vector3 startPos = transform.position;
                Vector3 movedPos = Vector3.zero;
                if (!charging)
                {
                    float localSpeed = speed;
                    startPos = transform.position;
                    // Each step adds the sideways move plus a vertical nudge from a sine of
                    // elapsed time, so the height oscillates.
                    Vector2 norm = startPos + new Vector3(localSpeed * direction * dT, Mathf.Sin((Time.time - timeStart) * (localSpeed / 5)) * size * 0.2f, 0f);
                    float hookDist = Vector2.Distance(startPos, hookTransform.position) / 100;
                    // When attracted, the step speeds up from 1× to hookDist clamped to [1,2] as
                    // timer grows. With hookDist 1.5 and timer at half of attractionSpeed, the
                    // factor is 1.25.
                    Vector2 onHook = Vector2.MoveTowards(startPos, hookTransform.position, localSpeed * dT * (!attracted ? 1 : Mathf.Lerp(1, Mathf.Max(1, Mathf.Min(2, hookDist)), timer / attractionSpeed)));
                    if (attracted) { timer += dT; }
                    else {
                        timer -= dT;
                        if (timer < 0)
                        {
                            timer = 0;
                        }
                    }
                    // Blends the wander path with the hook path. With attractionSpeed 2.5 and
                    // timer 1, the fish is 40% of the way; Lerp clamps above 1.
                    movedPos = Vector2.Lerp(norm, onHook, timer / attractionSpeed);
                    transform.position = movedPos;
                }
                else { movedPos = hookTransform.position; }

                var dir = movedPos - startPos;
                var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                // Faces the direction of motion, adding 180° for left-facing fish because their x
                // scale is negative.
                transform.rotation = Quaternion.Euler(new Vector3(0, 0, (angle + (direction < 0 ? 180 : 0))));
                if (!attracted)
                {
                    if (!stopAttraction)
                    {
                        if (distance < attractionDistance)
                        {
                            attractCount++;

                            // Expect about one success per 20 / 0.15 ≈ 133 steps inside range.
                            if (attractCount >= 20)
                            {
                                attractCount = 0;
                                if (UnityEngine.Random.value <= 0.15f)
                                {
                                    attracted = true;
                                    charging = true;
                                    toHook = true;
                                    hitRadius = false;
                                }
                            }
                        }
                    }

                    // Bounds are only checked while the fish is not attracted. The return stops
                    // the step after deactivation.
                    if (transform.localPosition.x > outSideWaterArea || transform.localPosition.x < -outSideWaterArea)
                    {
                        ResetFish();
                        miniGame.FishSetInactive();
                        gameObject.SetActive(false);
                        return;
                    }
                }
                else if (charging)
                {
                    if (toHook)
                    {
                        float hookDist = Vector2.Distance(startPos, hookTransform.position) / 100;

                        transform.position = Vector2.MoveTowards(startPos, hookTransform.position, speed * dT * (!attracted ? 1 : Mathf.Lerp(1, Mathf.Max(1, Mathf.Min(2, hookDist)), timer / attractionSpeed)));
                        // Coming within 0.15 scaled units counts as one peck and starts the
                        // back-off.
                        if (hookDist < 0.15f)
                        {
                            peckAmount++;
                            toHook = false;
                            // With a target of 3 pecks, the third touch hooks the fish.
                            if (peckAmount >= targetPecks)
                            {
                                onHook = true;
                                transform.position = hookTransform.position;
                                miniGame.StopAllOtherFish(this);
                                miniGame.HookedFish(data);
                            }
                        }
                    }
                    else
                    {
                        float hookDist = Vector2.Distance(startPos, hookTransform.position) / 100;
                        // During charging, dir points at the hook, so startPos - dir moves away at
                        // 0.75 speed until 0.45 units. The fish then waits 2.25 s before darting
                        // again.
                        if (!hitRadius)
                        {
                            if (hookDist < 0.45f)
                            {
                                if (!hitRadius)
                                    transform.position = Vector2.MoveTowards(startPos, startPos - dir, speed * dT * 0.75f);
                            }
                            else
                                hitRadius = true;
                        }
                        else
                        {
                            peckWaitTimer += dT;
                            if (peckWaitTimer >= 2.25f)
                            {
                                peckWaitTimer = 0;
                                toHook = true;
                                hitRadius = false;
                            }
                        }
                    }
                }
            }
            else
            {
                // A hooked fish snaps to the hook every step.
                transform.position = hookTransform.position;
            }
        }
    }
}
