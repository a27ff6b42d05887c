/*
 * Turns dragging the pointer around this object's screen centre into reel turns. OnGrab and
 * OnUnGrab switch tracking on and off. Each Update turns reelTop by the capped signed angle swept
 * since the last frame, and each full degreesPerTick of the running total calls minigame.ReelOnce.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BoostFish_4 : MonoBehaviour
{
    [SerializeField]
    private Transform reelTop;

    [Header("Reel Settings")]
    [SerializeField]
    private float degreesPerTick = 180f;

    [Header("Speed Limiter")]
    [SerializeField]
    private float maxDegreesPerSecond = 360f;

    private bool isGrabbed = false;

    private Vector2 previousPointerPosition;

    private float accumulatedDegrees = 0f;

    public FishingMinigame minigame;

    private bool firstFrame = true;

    public void OnGrab(BaseEventData eventData)
    {
        // Non-pointer events are ignored. A grab resets the total and takes its first pointer
        // sample next frame.
        if (!(eventData is PointerEventData pointerEventData))
            return;

        isGrabbed = true;
        firstFrame = true;
        accumulatedDegrees = 0f;
    }

    public void OnUnGrab(BaseEventData eventData)
    {
        isGrabbed = false;
    }

    void OnDisable()
    {
        isGrabbed = false;
    }

    void Update()
    {
        if (!isGrabbed)
            return;

        Vector2 currentPointerPosition = Input.mousePosition;

        if (firstFrame)
        {
            previousPointerPosition = currentPointerPosition;
            firstFrame = false;
            return;
        }

        Vector2 center = RectTransformUtility.WorldToScreenPoint(null, transform.position);
        Vector2 fromCenter = previousPointerPosition - center;
        Vector2 toCenter = currentPointerPosition - center;

        // A pointer almost on the centre gives no usable angle, so that frame only updates the
        // sample.
        if (fromCenter.sqrMagnitude < 0.0001f || toCenter.sqrMagnitude < 0.0001f)
        {
            previousPointerPosition = currentPointerPosition;
            return;
        }

        float shortestDelta = Vector2.SignedAngle(fromCenter, toCenter);

        // clamping the max movement speed
        float maxDegreesPerFrame = maxDegreesPerSecond * Time.deltaTime;
        shortestDelta = Mathf.Clamp(shortestDelta, -maxDegreesPerFrame, maxDegreesPerFrame);

        if (reelTop != null)
        {
            reelTop.Rotate(0, 0, shortestDelta);
        }

        accumulatedDegrees += shortestDelta;

        // Drains whole ticks: a total of 190 fires one tick and keeps 10, and negative totals fire
        // ticks the other way.
        while (Mathf.Abs(accumulatedDegrees) >= degreesPerTick)
        {
            float direction = Mathf.Sign(accumulatedDegrees);
            accumulatedDegrees -= direction * degreesPerTick;

            OnReelTick(direction);
        }

        previousPointerPosition = currentPointerPosition;
    }

    private void OnReelTick(float direction)
    {
        minigame.ReelOnce();
    }
}
