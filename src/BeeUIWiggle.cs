/*
 * Moves a UI element around inside a rectangle placed relative to a frame, steering it toward a
 * wandering heading while rocking it side to side. StartStuff must run first: it picks a random
 * phase seed, heading and start position and clears initialSpawn. Until then FixedUpdate does
 * nothing and OnEnable does not start the turning coroutine. FixedUpdate steps on every other
 * physics tick and eases currentDirection toward targetDirection. The coroutine nudges
 * targetDirection every turnChangeInterval seconds, and the bounds check reverses it on contact.
 */
using UnityEngine;
using System.Collections;
using System;

public class BeeUIWiggle : MonoBehaviour
{
    public float moveSpeed = 2f;

    public float turnSpeed = 30f;

    public float wiggleAngle = 7f;

    public float wiggleSpeed = 3f;

    public float turnChangeInterval = 4f;

    /// <summary>
    /// Bounds are in the frame's anchored space: positions are tested and clamped after subtracting
    /// frameTransform.anchoredPosition.
    /// </summary>
    public Rect movementBounds;

    private bool initialSpawn = true;

    private Vector2 randomOffset;

    private float targetDirection;

    private float currentDirection;

    private float seed;

    // level beehive must be at to have this worker enabled
    public int lvlEnabledWithin;

    public RectTransform rectTransform;

    public RectTransform frameTransform;

    private Coroutine routine;

    private void OnEnable()
    {
        if (!initialSpawn)
        {
            // Re-enabling picks a new position and heading; any old coroutine handle is stopped
            // first so only one turning loop runs.
            StartStuff();

            if (routine != null)
                StopCoroutine(routine);
            routine = StartCoroutine(UpdateTargetDirection());
        }
    }

    public void StartStuff()
    {
        seed = UnityEngine.Random.value * 100f;
        currentDirection = UnityEngine.Random.Range(0, 360f);
        targetDirection = currentDirection;
        Vector2 pos = frameTransform.anchoredPosition;
        float randomX = UnityEngine.Random.Range(movementBounds.xMin, movementBounds.xMax) + pos.x;
        float randomY = UnityEngine.Random.Range(movementBounds.yMin, movementBounds.yMax) + pos.y;
        rectTransform.anchoredPosition = new Vector2(randomX, randomY);
        initialSpawn = false;
    }

    private int frameIndex = 0;

    private void FixedUpdate()
    {
        if (initialSpawn) //wait a frame to prevent funky stuff
            return;

        if (frameIndex == 0)
        {
            float t = Time.time + seed;
            // Doubled because the body runs only on every second tick, so each step covers two
            // ticks of time.
            float dt = Time.deltaTime * 2f;

            // The sine period is 4/wiggleSpeed seconds; with the defaults 3 and 7 the element
            // rocks ±7° about its heading every 1.33 s.
            float wiggleOffset = Mathf.Sin(t * wiggleSpeed * Mathf.PI * 0.5f) * wiggleAngle;
            float wiggledDirection = currentDirection + wiggleOffset;
            rectTransform.localRotation = Quaternion.Euler(0f, 0f, wiggledDirection);

            currentDirection = Mathf.MoveTowardsAngle(currentDirection, targetDirection, turnSpeed * dt);

            // Adding 90° makes a heading of 0 move straight up, and a heading of 90 move left.
            float directionRad = (currentDirection + 90f) * Mathf.Deg2Rad;
            Vector2 forward = new Vector2(Mathf.Cos(directionRad), Mathf.Sin(directionRad));

            // Apply movement
            Vector2 newPos = rectTransform.anchoredPosition + forward * moveSpeed * dt;

            // On leaving the bounds the target becomes the opposite heading (for example 300
            // becomes 120) and the position is clamped to the edge; the turn then happens
            // gradually at turnSpeed.
            if (!movementBounds.Contains(newPos - frameTransform.anchoredPosition))
            {
                // bounce off the inside of the bounds
                targetDirection = (currentDirection + 180f) % 360f;
                newPos = ClampToRect(newPos, movementBounds);
            }

            rectTransform.anchoredPosition = newPos;
        }

        frameIndex++;
        if (frameIndex == 2)
            frameIndex = 0;
    }

    private IEnumerator UpdateTargetDirection()
    {
        WaitForSeconds _waitForSecondsTurn = new WaitForSeconds(turnChangeInterval);

        while (true)
        {
            yield return _waitForSecondsTurn;
            //this should produce satisfying paths that dont just bug out leaving frames or going outside the box.

            float diffTurn = UnityEngine.Random.Range(-90f, 90f); // Pick a new random direction
            // The % keeps the sign, so a sum like -40 stays -40; MoveTowardsAngle still turns the
            // short way round.
            targetDirection = (targetDirection + diffTurn) % 360f; // the new angle shouldnt produce confusing and long paths
        }
    }

    private Vector2 ClampToRect(Vector2 pos, Rect bounds)
    {
        Vector2 offset = frameTransform.anchoredPosition;
        // Clamps in frame-relative space and converts back: with xMax 100 and frame x 50, a pos.x
        // of 170 becomes 150.
        float xF = Mathf.Clamp(pos.x - offset.x, bounds.xMin, bounds.xMax) + offset.x;
        float yF = Mathf.Clamp(pos.y - offset.y, bounds.yMin, bounds.yMax) + offset.y;
        pos.x = xF;
        pos.y = yF;
        return pos;
    }
}
