/*
 * Moves a ladybug in endless random hops. When it has no target, it picks walk or fly, a nearby
 * end point and a facing, and spends that frame only planning. Walking moves on a 1/16 grid at
 * moveSpeed. Flying moves 2.5 times faster while the bug sprite rises toward a random height and
 * sways, then comes down near the target. The real path is kept in internalPos, and
 * transform.position only shows it with snapping or sway added.
 */
using UnityEngine;

public class LadyBug : MonoBehaviour
{
    [SerializeField] private float pickupSpeed = 2f;
    [SerializeField] private float moveSpeed = 0.25f;

    [SerializeField] private float xWaveSize = 0.35f, yWaveSize = 0.75f;
    [SerializeField] private float xWaveSpeed = 1, yWaveSpeed = 1.3f;

    [SerializeField] Animator anim;
    [SerializeField] Transform bugTransform;

    private Vector2 bugOffset;

    private Vector3 startPos;
    private Vector3 endPos;

    private float preDistCheck;
    private Vector3 internalPos;
    private float currentHeight, targetHeight;
    private float startTime;
    bool walkMode = true;
    bool pickedPoint = false;

    void Start()
    {
        internalPos = transform.position;
        startTime = Time.time;
        bugOffset = bugTransform.localPosition;
    }
    void Update()
    {
        float time = Time.time;
        float deltaTime = Time.deltaTime;

        if (pickedPoint == false)
        {
            pickedPoint = true;
            // The bug walks only when the random value is 0.8 or more. That means it walks on
            // about 20% of hops and flies on the rest.
            walkMode = UnityEngine.Random.value >= 0.8f;
            anim.SetBool("fly", !walkMode);

            startPos = transform.position;
            // mulVal is an int, so the int Range overload is used and its maximum is excluded.
            // Offsets are whole units from -3 to 2 when walking and from -8 to 7 when flying, and
            // a zero offset ends the hop at once.
            var mulVal = walkMode ? 3 : 8;
            endPos = startPos + new Vector3(UnityEngine.Random.Range(-mulVal, mulVal), UnityEngine.Random.Range(-mulVal, mulVal), 0);
            preDistCheck = Vector2.Distance(startPos, endPos);

            targetHeight = UnityEngine.Random.Range(0.55f, 1.15f);

            // The bug faces left when the target is to the left or straight above or below.
            if (endPos.x <= startPos.x)
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                transform.localScale = new Vector3(1, 1, 1);
            }
            return;
        }
        if (walkMode)
        {
            currentHeight = 0;
            // Moving the unsnapped internalPos lets small steps add up. Moving the snapped
            // position would round away any step under half a grid cell.
            internalPos = Vector3.MoveTowards(internalPos, endPos, moveSpeed * deltaTime);

            // Each coordinate goes through Worm.SnapToGrid with step 0.0625.
            float snappedX = Worm.SnapToGrid(internalPos.x, 0.0625f); 
            float snappedY = Worm.SnapToGrid(internalPos.y, 0.0625f); 

            transform.position = new Vector3(snappedX, snappedY, 0);
            if (internalPos == endPos)
            {
                pickedPoint = false;
                return;
            }
        }
        else
        {
            currentHeight = Mathf.MoveTowards(currentHeight, targetHeight, pickupSpeed * deltaTime);

            float distance = Vector2.Distance(internalPos, endPos);
            // Within 0.6 units of the target, the height goal drops to 0, so the bug descends
            // while it finishes the hop.
            if (distance <= 0.6f)
            {
                targetHeight = 0;
            }
            internalPos = Vector3.MoveTowards(internalPos, endPos, moveSpeed * 2.5f * deltaTime);

            // startTime is set only in Start, so the sway phase runs on without a break across
            // hops.
            float newTime = time - startTime;
            // Sway scales with the height, capped at 1. On the ground it is 0; at 0.5 height it is
            // half, and at 1.15 it is clamped to full.
            float waveFactor = Mathf.Clamp01(currentHeight);
            float yWave = waveFactor * Mathf.Sin(newTime * yWaveSpeed) * yWaveSize;

            transform.position = new Vector3(
                internalPos.x + (waveFactor * Mathf.Cos(newTime * xWaveSpeed) * xWaveSize),
                internalPos.y + (yWave * 0.2f));

            bugTransform.localPosition = new Vector3(
                bugOffset.x + 0,
                bugOffset.y + currentHeight + yWave);

            // Resetting the height here makes the next flight start from the ground.
            if (internalPos == endPos)
            {
                pickedPoint = false;
                currentHeight = 0;
            }
        }
    }
}
