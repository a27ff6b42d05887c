/*
 * Walks a delivery character from where it spawned to a target point so that it arrives when a
 * countdown ends. It then waits there until SendAwayDeliveryMan sends it back to its start, where
 * it destroys itself. SetupDeliveryMan must run first: it links the DeliverUI slot and starts
 * movement, after which Update feeds that slot its progress each frame. Along the way the
 * character flips its sprite to face its destination and tracks the tile underneath, so its
 * animation events can pick dust and footstep sounds.
 */
using System;
using UnityEngine;
using UnityEngine.Tilemaps;

public class DeliveryMan : MonoBehaviour
{
    [ReadOnly]
    public float TimeToArrival;
    [ReadOnly]
    public Vector2 targetPos;
    [ReadOnly]
    public bool arrived;
    [ReadOnly]
    public bool goAway;

    [SerializeField]
    private Animator anim;
    [SerializeField]
    private SpriteRenderer spriteRenderer;

    public Transform marketTargetted;
    public Vector2 addTargetPos;

    private bool enableShineOnArrive;
    private float moveStartTime = 60;

    private bool started;
    private bool onDirt;
    private bool flipped;

    [ReadOnly][SerializeField]
    private float timer;
    [ReadOnly]
    public float progress;
    public Vector3 startPos;

    private Manager manager;
    private DeliverUI uiRef;

    private bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }

        return false;
    }

    private Vector2Int lastTile;

    /// <summary>
    /// Returned by SetupDeliveryMan: the transform the carried item sits under, and the local
    /// position of that transform's first child.
    /// </summary>
    public class PassbackSpawnNParent
    {
        public Transform parentOb;
        public Vector3 localPlacePos;
    }

    /// <summary>
    /// Walk speed in units per second; travel time is distance divided by this.
    /// </summary>
    private const float speed = 1.2f;

    public PassbackSpawnNParent SetupDeliveryMan(float deliverTime, Vector2 deliverPos, bool carryingHatchable, AnimalPurchaseData purchasedata, DeliverUI deliverUIRef = null)
    {
        ManagerNullCheck();

        uiRef = deliverUIRef;
        uiRef.purchaseDataSave = purchasedata;
        uiRef.gameObject.SetActive(true);

        if (carryingHatchable)
        {
            enableShineOnArrive = true;
        }

        TimeToArrival = deliverTime;
        targetPos = deliverPos;
        timer = TimeToArrival;
        // With a hatchable, the item goes under the first child, which is also the object shown on
        // arrival; otherwise it goes under this transform.
        Transform parent = carryingHatchable ? transform.GetChild(0) : transform;
        Vector3 locPlace = parent.GetChild(0).localPosition;

        PassbackSpawnNParent holder = new() { parentOb = parent, localPlacePos = locPlace };
        startPos = transform.position;

        started = true;

        anim.SetBool("move", true);

        // If the countdown is shorter than the walk, the character starts partway along. A 12-unit
        // walk needs 10 seconds at 1.2, so with 4 seconds left progress is 0.6. The character then
        // starts 60% of the way, leaving 4.8 units to cover in exactly 4 seconds.
        float timeNeeded = Vector2.Distance(startPos, targetPos) / speed;
        float progress = 0;
        if(TimeToArrival <= timeNeeded)
        {
            progress = 1 - Mathf.Clamp01(TimeToArrival / timeNeeded);
        }

        transform.position = Vector3.Lerp(startPos, targetPos, progress); 

        return holder;
    }

    private void Awake()
    {
        ManagerNullCheck();

        if (anim == null)
            anim = GetComponent<Animator>();
    }

    /// <summary>
    /// Resets the slot first so that NotificationCheck and SortSlots no longer count or place it.
    /// arrived stays true, so Update takes the return path.
    /// </summary>
    public void SendAwayDeliveryMan()
    {
        timer = 0;
        goAway = true;
        if (enableShineOnArrive)
            transform.GetChild(0).gameObject.SetActive(false);

        anim.SetBool("move", true);
        anim.SetBool("carry", false);

        uiRef.ItemWasRecieved();

        DeliveryHolder dh = DeliveryHolder.instance;
        dh.NotificationCheck(); //This things sets interactables on
        dh.SortSlots();

    }

    void Update()
    {
        if (started == false) return;

        float DeltaT = Time.deltaTime;

        if (arrived == false)
        {
            timer -= DeltaT;
            // progress falls from 1 to 0 as timer drains, so the slider receives 1 - progress.
            progress = Math.Clamp(timer / TimeToArrival, 0, 1);
            uiRef.UpdateProgress(1 - progress);
            // Overwrites the clamped fraction that UpdateProgress just stored, so the slot's label
            // counts down the remaining seconds instead.
            uiRef.holdProgressForSave = timer;

            float endDistance = Vector2.Distance(targetPos, startPos);
            float minCalculate = endDistance / speed; //Represents How mcuh Timers We Can Subtract Based on how far we need to go
        
            // The character stands still until the remaining time equals the walk time, then moves
            // so it reaches the target just as the countdown ends.
            if(timer <= minCalculate)
            {
                transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * DeltaT);

                // MoveTowards lands exactly on the target, so this exact comparison succeeds; the
                // Vector2 cast ignores z.
                if ((Vector2)transform.position == targetPos)
                {
                    timer = 0;
                    CommitArrival();
                }
            }
        }
        else
        {
            if (goAway)
            {
                timer += DeltaT;

                transform.position = Vector3.MoveTowards(transform.position, startPos, speed * DeltaT);

                // MoveTowards returns exactly startPos on the last step, so the object is
                // destroyed as soon as it gets back.
                if (transform.position == startPos)
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                // While waiting for pickup, the character is pinned to the target.
                if ((Vector2)transform.position != targetPos)
                {
                    transform.position = targetPos;
                }
            }
        }

        Vector3 pos = transform.position;
        float targetX = goAway ? startPos.x : targetPos.x;
        float myX = pos.x;

        // Faces left while it is right of where it is heading, and writes flipX only when the
        // direction changes.
        if (myX > targetX && !flipped)
        {
            flipped = true;
            spriteRenderer.flipX = flipped;
        }
        else if (myX < targetX && flipped)
        {
            flipped = false;
            spriteRenderer.flipX = flipped;
        }

        if (Mathf.FloorToInt(pos.x) != lastTile.x || Mathf.FloorToInt(pos.y) != lastTile.y)
        {            // Check what tile we're on for cheap particles (in place of velocity).
            Vector3Int tilePos = manager.farmTilemap.WorldToCell(pos);
            lastTile = new Vector2Int(tilePos.x, tilePos.y);

            TileBase tile = manager.farmTilemap.GetTile(tilePos);

            // onDirt covers watered and unwatered farm tiles and the forest tile; FootStepPlay
            // uses it to choose dirt or concrete steps.
            if (tile == manager.farm_Unwatered || tile == manager.farm_Watered || tile == manager.forestTile)
            {
                onDirt = true;
            }
            else
            {
                onDirt = false;
            }
        }
    }

    /// <summary>
    /// Shows the egg popup one unit above the first child, unless the popup is already showing or
    /// alreadyInteractedWithEgg is set. It then switches Update to waiting and plays the carry
    /// animation.
    /// </summary>
    private void CommitArrival()
    {
        if (!manager.alreadyInteractedWithEgg && !manager.eggPopup.activeSelf)
        {
            manager.eggPopup.transform.position = transform.GetChild(0).position + new Vector3(0, 1, 0);
            manager.eggPopup.gameObject.SetActive(true);
        }

        arrived = true; //Call To get Back After Giving Item
        if (enableShineOnArrive)
            transform.GetChild(0).gameObject.SetActive(true);

        anim.SetBool("move", false);
        anim.SetBool("carry", true);
    }

    // Animation events.
    public void FootDust(float xPos)
    {
        ParticleSystem part = manager.particle_FootDust;
        // Mirrors the offset so the dust lands at the right foot when facing left. Integer Range
        // gives one or two particles, emitted 0.1 above the position.
        if (spriteRenderer.flipX)
            xPos *= -1;

        manager.EmitParticles(part, UnityEngine.Random.Range(1, 3), new Vector2(transform.position.x + xPos, transform.position.y + 0.1f));
    }

    public void FootStepPlay()
    {
        if (!Manager.audioManagerSet)
            return;

        AudioClip[] clips = onDirt ? Manager.audioManager.footstep_Dirt : Manager.audioManager.footstep_Concrete;

        Manager.audioManager.PlayAudio_SoundEffect(clips[UnityEngine.Random.Range(0, clips.Length)], 0.65f, "guy_step", gameObject);
    }

}
