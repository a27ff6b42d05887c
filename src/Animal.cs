/*
 * Drives one farm animal. Start copies production settings from AnimalData and picks the animator
 * controller for the current growth. Each Update, once the manager has started, Moving either
 * waits out an idle stall and then asks FindFood or Wander for a destination, or follows the
 * Seeker path that OnPathComplete stored; PathMovement runs CompleteTask on arrival, and
 * CompleteTask eats when the task is "eat". FixedUpdate does its work on every fourth step: hunger
 * decay, the production state machine and random noises. The path, searchingForPath and
 * taskCompleted fields together decide when a new task may start, and both production and pickup
 * clear the path.
 */
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Animal : MonoBehaviour
{
    [ReadOnly]
    public string playerSetName;

    [HideInInspector]
    public bool held;

    public AnimalData data;
    /// <summary>
    /// Copied from data in Start; ProduceItem picks one entry at random.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    private GameObject[] itemToProduce;
    [ReadOnly]
    public bool produceOnHarvest;

    /// <summary>
    /// Runs from 0 to 1, where 1 is the final growth stage; in this class only EatFood raises it.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    private float animalGrowth;
    [ReadOnly]
    public bool isAdult = false;
    [ReadOnly]
    public bool hasHome = false;
    [ReadOnly]
    public bool hasPasture = false;
    [ReadOnly]
    public bool isProducing = false;
    [ReadOnly]
    public bool readyToProduce = false;
    [ReadOnly]
    public bool readyToHarvest;
    [ReadOnly]
    public float produceTime;
    /// <summary>
    /// 1 means fed. Start and every meal reset it to 1, and HungerTracker lowers it.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    private float hungerBar;

    /// <summary>
    /// Set from the tile under the animal in Moving; onBridge makes PathMovement lift the sprite.
    /// </summary>
    [ReadOnly]
    public bool inWater, onBridge;
    /// <summary>
    /// True while LittleGuy.yAdjust has been added to the position for a bridge; Moving takes it
    /// off before each movement step, so the offset never stacks.
    /// </summary>
    private bool movedUp;

    [ReadOnly]
    public Slider growthSlider;
    [ReadOnly]
    public Slider hungerSlider;

    public AnimalHome homeRef;
    public Pasture pastureRef;

    /// <summary>
    /// Scaled seconds counted toward GetProduceTime while an adult is neither ready nor producing.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    private float proTimer;

    /// <summary>
    /// True from a successful path result until CompleteTask; plant hitting in Moving requires it.
    /// </summary>
    private bool move;
    public SpriteRenderer spriteRenderer;
    public Animator anim;

    private float timer;
    private string taskToComplete;
    /// <summary>
    /// Idle wait before the next task. StartTask sets it, but Moving only counts it down while no
    /// path is active, so the wait begins after the task ends.
    /// </summary>
    private float stallTime;
    [HeaderAttribute("Pathfinding Stuff")]
    private Seeker seeker;
    /// <summary>
    /// searchingForPath is true from StartPath until OnPathComplete, which stops Moving from
    /// requesting a second path.
    /// </summary>
    private bool searchingForPath, reachedEndOfPath;
    private Path path;
    private int currentWaypoint = 0;
    private Vector2 directionOfMovement;

    private Manager manager;

    public Transform shadowObject;
    /// <summary>
    /// The shadow's resting local position, recorded in Start and used as the reference point by
    /// GrabAnimalMove.
    /// </summary>
    private Vector2 localShadowPos;

    private Coroutine routine;
    private CircleCollider2D col;

    public Manager.AnimalSlots animalSlotRef;
    public float walkSpeed = 1.0f;

    [ReadOnly]
    [SerializeField]
    private Food targetedFoodObject;

    private float animalNoiseTimer;

    /// <summary>
    /// Tile under the animal, refreshed only when the floored position leaves it.
    /// </summary>
    private Vector2Int lastTile;
    private Manager.FarmTileData currentData;

    public bool calcPath;
    public bool guyInteractionTimeSet;
    public float guyInteractionTime;
    public bool atMeetupLocation;

    /// <summary>
    /// Animator parameter names are hashed once, so the SetBool calls skip the string lookup.
    /// </summary>
    private static class AnimParams
    {
        public static readonly int Eat = Animator.StringToHash("eat");
        public static readonly int Move = Animator.StringToHash("move");
    }

    /// <summary>
    /// Guards every SetBool on the eat parameter.
    /// </summary>
    private bool hasEatParam;

    /// <summary>
    /// Cleared while a timed production plays, so Moving starts no new task until ProduceItemScale
    /// sets it back.
    /// </summary>
    private bool taskCompleted = true;
    public float nextWaypointDistance = 0.2f;
    /// <summary>
    /// FixedUpdate work runs on every fourth physics step and multiplies Time.deltaTime by this
    /// count. With a 0.02 s fixed step, each run advances the timers by 0.08 s.
    /// </summary>
    private int frameRate = 4;

    public float Growth
    {
        get { return animalGrowth; }
        set { animalGrowth = value; }
    }

    public float HungerBar
    {
        get { return hungerBar; }
        set { hungerBar = value; }
    }

    /// <summary>
    /// Returns true only when the manager had to be looked up on this call; CheckGrowth then skips
    /// its work once.
    /// </summary>
    private bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }

        return false;
    }

    Transform tTransform;
    Vector3 currentPos;
    void Start()
    {
        tTransform = transform;
        currentPos = tTransform.position;
        hungerBar = 1;
        produceOnHarvest = data.produceOnHarvest;
        produceTime = data.produceTime;
        itemToProduce = data.itemToProduce;
        // Maps growth onto a stage index. With three stages, growth 0.5 gives floor(0.5001*2)=1
        // and growth 1 gives 2; the small offset lifts values a hair below a boundary into the
        // next stage.
        int index = (int)Math.Floor(Math.Clamp(animalGrowth + 0.0001f, 0f, 1f) * (data.growthStages_0.Length - 1));
        anim.runtimeAnimatorController = data.growthStages_0[index];
        col = GetComponent<CircleCollider2D>();
        ManagerNullCheck();

        seeker = GetComponent<Seeker>();
        // Every result of seeker.StartPath arrives in OnPathComplete.
        seeker.pathCallback += OnPathComplete;

        localShadowPos = shadowObject.transform.localPosition;
        GetSoundTimer();

        //// Loop through all current parameters
        foreach (AnimatorControllerParameter param in anim.parameters)
        {
            // The scan checks only the controller chosen at Start; hasEatParam is not recomputed
            // when CheckGrowth swaps controllers.
            if (param.name == "eat")
            {
                hasEatParam = true;
                break;
            }
        }
    }

    int fixedInt;
    void Update()
    {
        // calcPath is cleared every frame, even before the started check.
        calcPath = false;

        if (!manager.Started)
        return;

        Moving();
    }

    private void FixedUpdate()
    {
        if (!manager.Started)
            return;

        fixedInt++;
        // Skips three of every four physics steps.
        if (fixedInt < frameRate)
        return;
        fixedInt = 0;

        HungerTracker();
        AnimalItemProduction();

        animalNoiseTimer -= Time.deltaTime * frameRate;
        if (animalNoiseTimer <= 0)
        {
            AnimalSoundPlay();
            GetSoundTimer();
        }
    }

    private void GetSoundTimer()
    {
        // The next noise comes after 30 to 540 scaled seconds.
        animalNoiseTimer = UnityEngine.Random.Range(30f, 90f * 6);
    }

    public void ChangeName()
    {
        // Reads the name from the slot's input field, so animalSlotRef must be assigned.
        playerSetName = animalSlotRef.nameField.text;
    }

    float timerHunger;
    private void HungerTracker()
    {
        float time = Time.deltaTime * frameRate;

        // Drains a full bar in 160 scaled seconds. It keeps falling below 0 until a meal resets
        // it.
        hungerBar -= time / 160f;
        timerHunger += time;

        // The slider refreshes once more than 0.1 scaled seconds have built up; at 0.08 per run,
        // that is every second run.
        if (timerHunger > 0.1f)
        {
            timerHunger = 0;
            if (hungerSlider != null)
            {
                hungerSlider.value = hungerBar;
            }
        }
    }

    Coroutine produceRoutine;
    void AnimalItemProduction()
    {
        // Young animals produce nothing, and proTimer does not advance for them.
        if (!isAdult) return;

        // The state machine goes: counting (neither flag set), then ready, then producing, then
        // back to counting. Harvest-type animals turn ready into readyToHarvest, which a worker's
        // Harvest clears, and count again.
        if (!isProducing && !readyToProduce)
        {
            proTimer += Time.deltaTime * frameRate;
            if (proTimer >= GetProduceTime())
                readyToProduce = true;
        }
        else if (!isProducing && readyToProduce && produceOnHarvest) // harvest
        {
            // The timer resets here, so counting restarts on the next run whether or not Harvest
            // has cleared readyToHarvest yet.
            proTimer = 0;
            readyToProduce = false;
            readyToHarvest = true;
        }
        else if (!isProducing && readyToProduce && !produceOnHarvest) // timed
        {
            // Stops walking for a timed production. It drops the path and clears taskCompleted, so
            // Moving neither steps nor starts a task until the scale animation finishes.
            reachedEndOfPath = true; path = null; currentWaypoint = 0;
            move = false;
            anim.SetBool(AnimParams.Move, false);
            searchingForPath = false;
            taskCompleted = false;
            isProducing = true;
            readyToProduce = false;

            // kick off the scale-down/up
            if (produceRoutine != null) StopCoroutine(produceRoutine);
            produceRoutine = StartCoroutine(ProduceItemScale());
        }
    }

    /// <summary>
    /// Swells the animal to 1.2 at 2 units per second, spawns the item at the peak, then shrinks
    /// back to 1 four times faster. From scale 1 the swell takes five 0.02 s steps of 0.04 each.
    /// Only after the shrink are isProducing and taskCompleted restored.
    /// </summary>
    IEnumerator ProduceItemScale()
    {
        bool start = true;
        float scaleSpeed = 2f;

        while (true)
        {
            // A fixed step that matches the 0.02 s wait, not the real frame time.
            float delta = 0.02f;
            // Wait a short while (e.g. a few frames)
            yield return YieldCache._waitForSeconds0_02;

            if (start)
            {
                Vector2 difference = new Vector2(1.2f, 1.2f);
                transform.localScale = Vector3.MoveTowards(transform.localScale, difference, scaleSpeed * delta);
                if ((Vector2)transform.localScale == difference)
                {
                    start = false;
                    ProduceItem();
                }
            }
            else
            {
                Vector2 difference = new Vector2(1f, 1f);
                transform.localScale = Vector3.MoveTowards(transform.localScale, difference, (scaleSpeed * 4) * delta);
                if ((Vector2)transform.localScale == difference)
                {
                    break;
                }
            }
        }

        isProducing = false;
        taskCompleted = true;
    }

    public void FootStepPlay()
    {
        if (!Manager.audioManagerSet)
            return;

        // Every animal uses the duck footstep clips here.
        var footSteps = Manager.audioManager.duck_Footsteps;
        Manager.audioManager.PlayAudio_SoundEffect(footSteps[UnityEngine.Random.Range(0, footSteps.Length)], 0.65f, "duck_step", gameObject, null, false, true, 1.5f);
    }

    public void AnimalSoundPlay()
    {
        if (!Manager.audioManagerSet)
            return;

        if (!isAdult)
            return;

        var ID = data.ID;
        var mgr = Manager.audioManager;
        AudioClip[] clips;
        string category;

        // ID 0 uses chicken clips, 1 uses duck clips and any other ID uses quail clips; the sound
        // category also carries the ID.
        clips = (ID) switch
        {
            0 => mgr.chicken_Clucks,
            1 => mgr.duck_Quacks,
            _ => mgr.quail_Chirps
        };

        category = "animal" + ID + "_noise";

        AudioClip soundEffect = clips[UnityEngine.Random.Range(0, clips.Length)];
        mgr.PlayAudio_SoundEffect(soundEffect, 0.75f, category, gameObject, null, false, false, 2f);
    }

    float GetProduceTime()
    {
        float modifyProficiencyLevelTimeDivider = 1;
        float modifyProficiencyValueTimeDivider = 1;
        // Hunger slows production only below 0.25. At 0.5 the formula gives 1.1, clamped to 1. At
        // 0 it gives 0.9, so a 10 s produceTime becomes about 11.1 s. The 0.3 floor is reached at
        // -1.5. Both proficiency divisors are 1 and change nothing.
        float hungerTimeModifier = hungerBar >= 0.8f ? 1 : Math.Clamp((1f - (1f - hungerBar)/2.5f) + 0.3f, 0.3f, 1);
        return produceTime / modifyProficiencyLevelTimeDivider / modifyProficiencyValueTimeDivider / hungerTimeModifier;
    }

    void ProduceItem()
    {
        proTimer = 0;
        readyToProduce = false;
        // Spawns one random produce prefab just above the collider centre, then tags it and
        // registers it with the manager as a carry item.
        GameObject item = itemToProduce[UnityEngine.Random.Range(0, itemToProduce.Length)];
        GameObject itemSpawned = manager.SpawnItem(transform.position + (Vector3)col.offset + new Vector3(0, 0.1f, 0), item, null);
        itemSpawned.tag = Manager.tag_Carry;
        Transform tTransform = itemSpawned.transform;
        manager.EmitParticles(manager.particle_AnimalGrowUp, 5, tTransform.position);
        var _carryitem = new Manager.CarryItem
        {
            transRef = tTransform,
            obToCarry = itemSpawned,
            lastKnownPosition = tTransform.position,
            setPos = true,
        };
        manager.AddCarryItem(_carryitem);
    }

    /// <summary>
    /// Spawns one random harvest prefab with a small bounce and clears readyToHarvest.
    /// </summary>
    public void Harvest()
    {
        ManagerNullCheck();
        GameObject item = data.itemsOnHarvest[UnityEngine.Random.Range(0, data.itemsOnHarvest.Length)];
        manager.SpawnItemWithBounce(0f, transform.position, UnityEngine.Random.Range(0.15f, 0.25f), item, null);
        readyToHarvest = false;
    }

    /// <summary>
    /// Animals with a pasture always wander. Others head for food only when the manager returns a
    /// food entity, and wander otherwise.
    /// </summary>
    void FindFood(bool hasPasture)
    {
        if (hasPasture)
        {
            Wander();
            return;
        }

        if (manager.RequestAnimalFood(hasPasture, out var bugEntity))
        {
            if (bugEntity != null)
            {
                targetedFoodObject = bugEntity.foodRef;
                StartTask("eat", bugEntity.obj.transform.position);
                return;
            }
        }

        Wander();
    }

    void EatFood()
    {
        if (targetedFoodObject != null)
        {
            // Each meal takes one unit from the food and, until the animal is grown, adds
            // 1/foodChunksToFullGrown growth: with 2 chunks, two meals take growth from 0 to 1.
            targetedFoodObject.foodValue--;
            targetedFoodObject = null;

            if (animalGrowth < 1f)
            {
                animalGrowth += 1f / data.foodChunksToFullGrown;
                if (animalGrowth > 1f) animalGrowth = 1f;
            }
            
            hungerBar = 1;
            CheckGrowth();
        }
    }

    public void CheckGrowth()
    {
        try
        {
            // If the manager had to be found on this call, the stage update is skipped.
            if (ManagerNullCheck())
                return;

            int index = (int)Math.Floor(Math.Clamp(animalGrowth + 0.0001f, 0f, 1f) * (data.growthStages_0.Length - 1));


            anim.runtimeAnimatorController = data.growthStages_0[index];
            // This block runs on every call at the final stage, including each meal after
            // adulthood, so the particles and the slot text update repeat.
            if (index == data.growthStages_0.Length - 1)
            {
                isAdult = true;
                manager.EmitParticles(manager.particle_AnimalGrowUp, 12, transform.position);

                if (animalSlotRef != null && animalSlotRef.slotRef != null)
                {
                    RectTransform PRT = animalSlotRef.slotRef.GetComponent<RectTransform>();
                    if (PRT != null)
                    {
                        // Looks up children named GrowthStageText and Image under the slot, copies
                        // the current sprite and switches the text key to the adult label.
                        TMP_Text text = PRT.Find("GrowthStageText").GetComponent<TMP_Text>();
                        PRT.Find("Image").GetComponent<Image>().sprite = spriteRenderer.sprite;
                        var trans = text.transform.GetComponent<Translator>();

                        if (trans != null)
                        {
                            trans.storeBaseKey = "ui.animal.adult";
                            trans.ReloadKey();
                        }
                    }
                }
            }

            if (growthSlider != null)
                growthSlider.value = animalGrowth;
        }
        catch (Exception e)
        {
            // Logs the line of the outermost frame in the exception's trace; that reads 0 when no
            // debug symbols are available.
            var st = new System.Diagnostics.StackTrace(e, true);
            var frame = st.GetFrame(st.FrameCount - 1);
            var lineNumber = frame.GetFileLineNumber();
            Debug.LogError($"Error in Animal.CheckGrowth() : Error (source:{lineNumber}) {e.Message}");
        }
    }

    void Moving()
    {
        var tempDelta = Time.deltaTime;
        if (held) return;
        ManagerNullCheck();

        // The animal is idle only when there is no path, no pending request and no production
        // running.
        if (path == null && !searchingForPath && taskCompleted)
        {
            if (stallTime <= 0)
            {
                // Food is sought only below 0.85 hunger, with chance 1 minus hunger and no current
                // target: at 0.6, each idle decision has a 40% chance to look for food.
                if ((targetedFoodObject == null) && hungerBar < 0.85f && UnityEngine.Random.Range(0f, 1f) > hungerBar)
                {
                    FindFood(hasPasture);
                }
                else
                {
                    Wander();
                }
            }
            else
                stallTime -= tempDelta;
            
            return;
        }

        // Removing the bridge lift first means tile checks and movement start from the ground
        // position.
        if (movedUp)
        {
            tTransform.position -= (Vector3)LittleGuy.yAdjust;
            movedUp = false;
        }

        // pos is read before PathMovement moves the animal, so the tile checks below use this
        // frame's starting point.
        var pos = tTransform.position;
        PathMovement(pos);

        // A cheap floor comparison comes first; WorldToCell and the tile lookup run only after the
        // animal crosses into a new tile.
        if (((int)Math.Floor(pos.x) != lastTile.x) || ((int)Math.Floor(pos.y) != lastTile.y))
        {
            Vector3Int vector3Int = manager.farmTilemap.WorldToCell(pos);
            lastTile = (Vector2Int)vector3Int;

            var tileRef = manager.GetFarmTileAt(lastTile.x, lastTile.y);

            if (tileRef != null)
            {
                currentData = tileRef;
                bool isPond = tileRef.isPond;

                // A water tile that is not a pond sets inWater, and any other tile clears both
                // flags. A pond or water tile with flooring on it then counts as a bridge.
                if (tileRef.isWaterTile && !isPond)
                {
                    if (!inWater) inWater = true;
                }
                else
                {
                    inWater = false;
                    onBridge = false;
                }

                if (isPond | inWater)
                {
                    if (manager.flooringTilemap.GetTile((Vector3Int)tileRef.tilePos) != null)
                    onBridge = true;
                }
            }
        }

        if (currentData != null && (currentData.isPlanted || currentData.isWeed))
        {
            Vector3 vector2 = (Vector3)((Vector2)lastTile + new Vector2(0.5f, 0.5f));
            Vector3 delta = pos - vector2;
            float dilation = 0.33f;
            // The plant is hit only while moving within 0.33 of the tile centre, at most every 0.2
            // s. At (3.7, 5.4) on tile (3, 5), the offset from (3.5, 5.5) is (0.2, -0.1), inside
            // the box.
            if (delta.x >= -dilation && delta.x <= dilation && delta.y >= -dilation && delta.y <= dilation)
            {
                // This local hides the component's transform property for the rest of the block.
                Transform transform = currentData.isWeed ? currentData.weedObjectRef.transform : currentData.objectRef.transform;

                if (move && timer > 0.2f)
                {
                    timer = 0;
                    manager.HitPlant(transform, tTransform, SettingsHolder.Particles, true, false);
                }
                else
                    timer += tempDelta;
            }
        }
    }

    /// <summary>
    /// Picks a random target cell from the manager and clamps the animal into the tilemap's cell
    /// bounds, with y kept at least one above yMin. It then starts an unnamed task, so arriving
    /// eats nothing.
    /// </summary>
    void Wander()
    {
        // Ensure the animal's current position is within the desired map area.
        Vector3 currentPosition = tTransform.position;

        Vector3Int cell = manager.farmTilemap.WorldToCell(currentPosition);
        Vector3Int wanderTarget = manager.GetRandomPointInPlotArea(false, cell);

        // Calculate the boundaries of the map area using the farmTilemap's cell bounds.
        BoundsInt mapBounds = manager.farmTilemap.cellBounds;
        // We'll add 1 to the bottom to keep the shadow on the map.
        int minX = mapBounds.xMin;
        int minY = mapBounds.yMin + 1;
        int maxX = mapBounds.xMax;
        int maxY = mapBounds.yMax;

        // Clamp the current position so that the animal doesn't stray off the map.
        if (currentPosition.x < minX) currentPosition.x = minX;
        if (currentPosition.y < minY) currentPosition.y = minY;
        if (currentPosition.x > maxX) currentPosition.x = maxX;
        if (currentPosition.y > maxY) currentPosition.y = maxY;

        // Moves the animal at once if it had strayed outside the bounds.
        tTransform.position = currentPosition;

        // Wander to a new target cell.
        StartTask(null, wanderTarget);
    }

    void StartTask(string task, Vector3 targetLocation)
    {
        taskToComplete = task;
        stallTime = UnityEngine.Random.Range(1.5f, 5.0f);
        StartPath(targetLocation);
    }

    void StartPath(Vector3 targetLocation)
    {
        searchingForPath = true;
        seeker.StartPath(tTransform.position, targetLocation);
    }

    void OnPathComplete(Path p)
    {
        // On error the food target is dropped and no path is stored, so Moving picks a new task
        // after the stall.
        if (p.error)
        {
            Debug.LogError("PATH ERROR: " + p.errorLog);
            targetedFoodObject = null;
        }
        else
        {
            path = p;
            move = true;

            if (hasEatParam)
            anim.SetBool(AnimParams.Eat, false);

            anim.SetBool(AnimParams.Move, true);
        }
        searchingForPath = false;
    }

    Vector3 targetPos;
    /// <summary>
    /// In one call it steps past every waypoint already within nextWaypointDistance. Reaching the
    /// last one completes the task, resets the index, and drops the path at the end of the call.
    /// </summary>
    private void PathMovement(Vector3 pos)
    {
        if (path != null)
        {
            reachedEndOfPath = false;

            float distanceToWaypoint;

            List<Vector3> vectorPath = path.vectorPath;

            while (true)
            {
                targetPos = vectorPath[currentWaypoint];
                distanceToWaypoint = Vector3.Distance(pos, targetPos);

                if (distanceToWaypoint < nextWaypointDistance)
                {
                    if (currentWaypoint + 1 < vectorPath.Count)
                    {
                        currentWaypoint++;
                    }
                    else
                    {
                        reachedEndOfPath = true;
                        currentWaypoint = 0;
                        CompleteTask();
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            // On arrival, speed eases by the square root of the remaining distance: with 0.05 left
            // against a 0.2 threshold, the animal moves at half speed.
            float speedFactor = reachedEndOfPath ? Mathf.Sqrt(distanceToWaypoint / nextWaypointDistance) : 1f;

            Vector3 dir = (targetPos - pos).normalized;
            Vector3 velocity = speedFactor * walkSpeed * dir;

            // changing the direction / and calculating the x-position
            directionOfMovement = dir;
            tTransform.position += velocity * Time.deltaTime;

            // The sprite is lifted once for a bridge; Moving removes the lift at the start of the
            // next frame.
            if (onBridge && !movedUp)
            {
                movedUp = true;
                tTransform.position += (Vector3)LittleGuy.yAdjust;
            }

            SpriteFlipCheck();

            // if we touch the target point, we reset the path so the compute doesn't waste ticks
            path = reachedEndOfPath ? null : path;
        }
    }

    public void Pickup()
    {
        // Toggles held and restarts the lift or drop animation. Picking up also ends the current
        // task, so an animal with an eat task and a food target eats at once.
        held = !held;

        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }
        routine = StartCoroutine(GrabAnimalMove(held));

        if (held)
        {
            reachedEndOfPath = false;
            currentWaypoint = 0;
            path = null;
            CompleteTask();
        }
    }

    /// <summary>
    /// On pickup only the shadow sinks, 1 unit below its resting spot. On release the body drops
    /// 1.25 units and the shadow returns. Each 0.02 s step moves 0.296 units, so 1 unit takes four
    /// steps.
    /// </summary>
    IEnumerator GrabAnimalMove(bool check)
    {
        float moveSpeed = 14.8f;

        Vector2 currentPositionMain = tTransform.position;
        Vector2 differencePositionMain = check ? currentPositionMain : currentPositionMain - new Vector2(0, 1.25f);
        Vector2 differencePositionShadow = check ? localShadowPos - new Vector2(0, 1f) : localShadowPos;

        Vector3 position, positionShadow;
        do
        {
            float delta = 0.02f;
            yield return YieldCache._waitForSeconds0_02;

            position = tTransform.position;
            positionShadow = shadowObject.localPosition;

            if (check)
            {
                positionShadow = Vector3.MoveTowards(positionShadow, differencePositionShadow, moveSpeed * delta);
            }
            else
            {
                position = Vector3.MoveTowards(position, differencePositionMain, moveSpeed * delta);
                positionShadow = Vector3.MoveTowards(positionShadow, differencePositionShadow, moveSpeed * delta);
            }

            shadowObject.localPosition = positionShadow;
            tTransform.position = position;
        }
        while ((Vector2)positionShadow != differencePositionShadow || (Vector2)position != differencePositionMain);

        // The coroutine stops itself and clears routine, so Pickup finds no animation running.
        StopCoroutine(routine);
        routine = null;
    }

    bool flipped = false;

    /// <summary>
    /// flipX true faces left; an equal x leaves the facing unchanged.
    /// </summary>
    private void SpriteFlipCheck()
    {
        // Check if the target is to the right of the animal
        if (tTransform.position.x < targetPos.x)
        {
            if (flipped)
            {
                // Flip the sprite so it faces right
                flipped = false;
                spriteRenderer.flipX = flipped;
            }
        }
        // Check if the target is to the left of the animal
        else if (tTransform.position.x > targetPos.x)
        {
            if (!flipped)
            {
                // Flip the sprite so it faces left
                flipped = true;
                spriteRenderer.flipX = flipped;
            }
        }
    }

    void CompleteTask()
    {
        anim.SetBool(AnimParams.Move, false);
        // taskToComplete is not cleared here; the next StartTask overwrites it.
        if (taskToComplete == "eat")
        {
            if (hasEatParam)
            {
                anim.SetBool(AnimParams.Eat, true);
            }
            EatFood();
        }
        move = false;
    }
}
