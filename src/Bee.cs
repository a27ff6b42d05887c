/*
 * Moves one bee between its hive and farm tiles, using only FixedUpdate, one coroutine and shared
 * state flags. StartPath picks a target tile through GrabPlantNCheck and sets goingToPlant.
 * FixedUpdate then flies the bee there with a sine bob, boosting tiles it crosses through
 * PollinateStuff. On arrival at a planted tile, the AnimationTime coroutine hovers the bee,
 * pollinates, and switches it to goingHome. The trip home ends with the bee hidden inside the hive
 * for a second hover, then pollen is deposited and StartPath begins the next outing. The atPos
 * flag pauses FixedUpdate while the coroutine owns the position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class Bee : MonoBehaviour
{
    /// <summary>
    /// Index 0 is the normal sprite and index 1 is shown after a successful pollination.
    /// </summary>
    public Sprite[] beeSprites = new Sprite[2];
    public Beehive hive;
    [Space(30)]
    [ReadOnly]
    public Vector2 homePos;
    [ReadOnly]
    public bool pollenated = false;
    [ReadOnly]
    public int pollenHeld = 0;
    [ReadOnly]
    public Manager.PollenType pollenTypeHeld;
    [ReadOnly]
    public bool goingHome = false;
    [ReadOnly]
    public bool goingToPlant = false;
    [ReadOnly]
    public bool wander = false;
    [ReadOnly]
    public bool atPos = false;
    public AudioSource beeBuzz;
    public Vector2Int targetPlant;
    public Vector2 targetPlantF;
    public float randomnessTime = 0f;
    public float animTime;
    public bool insideHive = false;
    public SpriteRenderer spriteRenderer;
    public SpriteRenderer shadowRenderer;
    Manager manager;
    [Space(25)]
    public float moveSpeed;
    Vector2Int currentTile;
    /// <summary>
    /// Accumulates frame time so PollinateStuff only does its work once more than 0.65 seconds have
    /// passed.
    /// </summary>
    float timer = 0f;
    /// <summary>
    /// Position along the flight path without the bob; the transform receives this plus
    /// actualSinAdd.
    /// </summary>
    Vector2 actualPos;
    Vector2 currentSinAdd = Vector2.zero;
    private float sinSpeed = 4f;
    private float sinStrength = 0.2f;
    float startTime;
    public static Vector2 centerAdd = new Vector2(0.5f, 0.5f);
    private Manager.SpringValue beeSpringX;
    private Manager.SpringValue beeSpringY;
    private float startTimeForSpring;
    private Vector2 startPosSpring;
    private Vector2 actualSinAdd;
    private bool reversedSpin;
    private Transform tTransform;
    private bool isAnimating;
    private Tilemap farmTilemap;
    private bool started;
    private Coroutine animationTimeRoutine;
    private Sprite beeSprite;
    /// <summary>
    /// Passed to GetRandomPointInBeehiveRadius as the tiles already visited; every target picked is
    /// appended.
    /// </summary>
    private List<Vector2Int> visitedPositionsThisHiveOutting = new(100);

    void Awake()
    {
        AudioManager.manualAddedFade.Add(gameObject);
    }

    void Start()
    {
        // StartStuff may already have run if another component called it before Start, so it is
        // not repeated.
        if (!started)
        {
            StartStuff();
        }
    }

    private bool ignoreManagerCheck = false;
    /// <summary>
    /// Sets up springs, tilemap, visibility, the starting path position and a random buzz pitch;
    /// called from Start or directly from outside, and marks the bee started.
    /// </summary>
    public void StartStuff()
    {
        ManagerNullCheck();

        beeSpringX = new Manager.SpringValue
        {
            stiffness = 1200f,
            damping = 18f,
            currentValue = 0f
        };
        beeSpringY = new Manager.SpringValue
        {
            stiffness = 1200f,
            damping = 18f,
            currentValue = 0f
        };

        // Keeps a tilemap assigned earlier and only falls back to the manager's when none is set.
        if (farmTilemap == null)
            farmTilemap = manager.farmTilemap;

        Appear();

        actualPos = transform.position;
        startTime = Time.time;
        beeBuzz.pitch = UnityEngine.Random.Range(0.88f, 1.08f);
        tTransform = transform;
        started = true;
    }

    /// <summary>
    /// Returns true only on a call that had to look the manager up. Once a manager is known, every
    /// later call returns false immediately. If the lookup finds nothing, the flag stays clear and
    /// the next call tries again.
    /// </summary>
    bool ManagerNullCheck()
    {
        if (ignoreManagerCheck)
        {
            return false;
        }

        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            if (manager != null)
            {
                ignoreManagerCheck = true;
            }
            return true;
        }

        ignoreManagerCheck = true;
        return false;
    }
    private bool buzzPlaying;
    private Vector3 pos;
    private float time;
    private bool flipped = false;

    void FixedUpdate()
    {
        // While atPos is set, the AnimationTime coroutine drives the position, so the physics step
        // leaves it alone.
        if (atPos)
        {
            return;
        }
        float delta = Time.deltaTime;
        time = Time.time;

        if (goingToPlant)
        {
            if (!buzzPlaying)
            {
                buzzPlaying = true;
                beeBuzz.Play();
            }
            // Tile coordinates mark a cell corner, so 0.5 is added on both axes to aim at the cell
            // centre.
            Vector2 finalResultPos = targetPlantF + new Vector2(0.5f, 0.5f);
            actualPos = Vector2.MoveTowards(actualPos, finalResultPos, moveSpeed * delta);
            if (!atPos)
            {
                currentSinAdd = new Vector3(0, (float)Math.Sin((time - startTime) * sinSpeed) * sinStrength, 0);
                // Moving the offset toward the bob at one unit per second lets the bob fade back
                // in after it is zeroed, instead of snapping.
                actualSinAdd = Vector2.MoveTowards(actualSinAdd, currentSinAdd, delta);
                pos = actualPos + actualSinAdd;
            }
            else
            {
                currentSinAdd = new Vector3(0, (float)Math.Sin((time - startTime) * sinSpeed) * sinStrength, 0);
                pos = actualPos;
                if (buzzPlaying)
                {
                    buzzPlaying = false;
                    beeBuzz.Stop();
                }
            }
            // flipX is set while the bee is right of its target, and only changes on a side switch
            // so the renderer is not written every step.
            if (pos.x > finalResultPos.x && flipped == false)
            {
                flipped = true;
                spriteRenderer.flipX = flipped;
            }
            else if (pos.x < finalResultPos.x && flipped == true)
            {
                flipped = false;
                spriteRenderer.flipX = flipped;
            }
            tTransform.position = pos;


            // Runs on every flight step, so tiles crossed on the way out are boosted as well as
            // the tiles crossed on the way home.
            PollinateStuff(delta, pos);

            // MoveTowards lands exactly on the target once it is within one step, so the equality
            // test fires on arrival.
            if (actualPos == finalResultPos && !runningAnimationTime)
            {
                atPos = true;
                beeSpringX.currentValue = 0f;
                beeSpringY.currentValue = 0f;
                startTimeForSpring = time;
                // Folding the current bob into the position makes the hover start where the bee is
                // drawn, avoiding a visible jump.
                actualPos += actualSinAdd;
                startPosSpring = actualPos;
                reversedSpin = UnityEngine.Random.Range(0f, 1f) < 0.4f;
                if (animationTimeRoutine != null)
                {
                    StopCoroutine(animationTimeRoutine);
                }
                // Only a planted tile gets the hover; otherwise the bee picks another target at
                // once and keeps flying out.
                if (hasPlantAtTileToVisit)
                {
                    animationTimeRoutine = StartCoroutine(AnimationTime());
                }
                else
                {
                    actualSinAdd = Vector2.zero;
                    atPos = false;
                    isAnimating = false;
                    runningAnimationTime = false;
                    StartPath(hive.myRef.currentPos);
                    return;
                }
            }
            return;
        }
        if (goingHome)
        {

            if (!buzzPlaying)
            {
                buzzPlaying = true;
                beeBuzz.Play();
            }
            Vector2 finalResultPos = homePos;
            // The home leg runs at 85% of moveSpeed, and moveSpeed is already cut by 0.7 when
            // pollen is carried.
            actualPos = Vector3.MoveTowards(actualPos, finalResultPos, moveSpeed * 0.85f * delta);
            if (!atPos)
            {
                currentSinAdd = new Vector3(0, (float)Math.Sin((time - startTime) * sinSpeed) * sinStrength, 0);
                actualSinAdd = Vector2.MoveTowards(actualSinAdd, currentSinAdd, delta);
                pos = actualPos + actualSinAdd;
            }
            else
            {
                currentSinAdd = new Vector3(0, (float)Math.Sin((time - startTime) * sinSpeed) * sinStrength, 0);
                pos = actualPos;
                if (buzzPlaying)
                {
                    buzzPlaying = false;
                    beeBuzz.Stop();
                }
            }
            if (pos.x > finalResultPos.x && flipped == false)
            {
                flipped = true;
                spriteRenderer.flipX = flipped;
            }
            else if (pos.x < finalResultPos.x && flipped == true)
            {
                flipped = false;
                spriteRenderer.flipX = flipped;
            }
            tTransform.position = pos;


            PollinateStuff(delta, pos);


            // Arriving home clears the pollen look, hides the bee inside the hive and starts a
            // hidden hover lasting the 5 to 8 seconds set by AnimationTime.
            if (actualPos == finalResultPos && !runningAnimationTime)
            {
                beeSpringX.currentValue = 0f;
                beeSpringY.currentValue = 0f;
                startTimeForSpring = time;
                actualPos += actualSinAdd;
                startPosSpring = actualPos;
                reversedSpin = UnityEngine.Random.value < 0.4f;
                // Clearing pollenated stops PollinateStuff from dropping pollen particles.
                pollenated = false;
                if (beeSprite == null)
                {
                    beeSprite = beeSprites[0];
                }
                SetSprite(beeSprite);
                // insideHive must be set before Appear so that Appear hides the renderers and
                // plays the enter sound.
                insideHive = true;
                atPos = true;
                hive.myRef.Interact();
                Appear();

                if (animationTimeRoutine != null)
                {
                    StopCoroutine(animationTimeRoutine);
                }
                // The coroutine's goingHome branch later deposits the pollen and starts the next
                // outing.
                animationTimeRoutine = StartCoroutine(AnimationTime());
                return;
            }
            return;
        }

    }

    float tileUpdateTimer = 0f;
    Vector2Int lastTilePos;
    /// <summary>
    /// Every pass that clears the 0.65 second gate drops pollen if carried, and calls BoostPlant
    /// when the sampled tile differs from the last one boosted.
    /// </summary>
    void PollinateStuff(float delta, Vector3 pos)
    {
        timer += delta;
        if (timer > 0.65f)
        {
            timer = 0f;
            ManagerNullCheck();
            // Only advanced once per gated pass, so with a delta of 0.02 the tile is resampled
            // roughly every fifth or sixth pass rather than every 0.1 seconds.
            tileUpdateTimer += delta;
            if (tileUpdateTimer > 0.1f)
            {
                tileUpdateTimer = 0f;
                lastTilePos = (Vector2Int)farmTilemap.WorldToCell(pos);
            }
            if (pollenated)
            {
                // Random.Range with integer bounds excludes the upper bound, so one or two
                // particles are emitted.
                manager.EmitParticles(manager.particle_PollenDrop, UnityEngine.Random.Range(1, 3), pos, null, null);
            }
            if (lastTilePos != currentTile)
            {
                currentTile = lastTilePos;
                manager.BoostPlant(currentTile);
            }
        }
    }

    bool runningAnimationTime = false;

    bool hasPlantAtTileToVisit = false;

    /// <summary>
    /// Steps every 0.02 seconds, so an animTime of 3 lasts about 150 steps. While the timer runs,
    /// the bee orbits its arrival point on two springs. When the timer expires, the coroutine
    /// performs the phase change, clears atPos and ends so FixedUpdate takes over again.
    /// </summary>
    IEnumerator AnimationTime()
    {
        runningAnimationTime = true;
        while (true)
        {
            yield return YieldCache._waitForSeconds0_02;
            ManagerNullCheck();

            // Matches the wait time so spring and timer steps stay in step with real time.
            float delta = 0.02f;
            animTime -= delta;
            if (animTime <= 0f)
            {
                // Wandering bees reached a tile without a plant, so only a planted target is
                // pollinated; a Null result leaves speed and sprite unchanged.
                if (goingToPlant && !wander)
                {
                    pollenTypeHeld = manager.PollinatePlant((Vector2Int)farmTilemap.WorldToCell(startPosSpring));
                    if (pollenTypeHeld != Manager.PollenType.Null)
                    {
                        pollenHeld += 1;
                        moveSpeed *= 0.7f;
                        pollenated = true;
                        SetSprite(beeSprites[1]);
                    }
                }

                // Both wanderers and pollinators head home next, after the 5 to 8 second timer
                // that the home hover will use.
                if (goingToPlant)
                {
                    goingToPlant = false;
                    wander = false;
                    goingHome = true;
                    animTime = UnityEngine.Random.Range(5f, 8f);
                }
                else if (goingHome)
                {
                    // Deposits everything gathered this outing, then StartPath reveals the bee and
                    // sends it out again.
                    hive.AddPollen(pollenHeld, pollenTypeHeld);
                    pollenHeld = 0;
                    StartPath(hive.myRef.currentPos);
                }
                // Resetting these hands the bee back to FixedUpdate and clears the guard that
                // blocks a new arrival.
                actualSinAdd = Vector2.zero;
                atPos = false;
                isAnimating = false;
                runningAnimationTime = false;
                yield break;
            }
            // Time since arrival, scaled by 0.9, drives the orbit.
            float fixedTime = UnityEngine.Time.time - startTimeForSpring;
            float speed = 0.9f;
            float time = fixedTime * speed;
            // X targets swing within ±0.3. Y adds a 2.5x faster wave, so its targets stay within
            // ±0.5. For example, at t=0 the X target is 0.3 and the Y target is 0.
            beeSpringX.targetValue = (float)Math.Cos(time) * 0.3f;
            beeSpringY.targetValue = (float)Math.Sin(time) * 0.3f + (float)Math.Sin(time * 2.5f) * 0.2f;
            Manager.SpringCalculation(beeSpringX, beeSpringX.targetValue, delta);
            Manager.SpringCalculation(beeSpringY, beeSpringY.targetValue, delta);
            float basePointX = startPosSpring.x;
            float basePointY = startPosSpring.y;
            float spinOffsetX = beeSpringX.currentValue;
            float spinOffsetY = beeSpringY.currentValue;
            // reversedSpin, chosen with 40% odds on arrival, mirrors the offsets so bees do not
            // all circle the same way.
            Vector3 newFixedPos = !reversedSpin ? new Vector3(basePointX + spinOffsetX, basePointY + spinOffsetY, 0f) :
                new Vector3(basePointX - spinOffsetX, basePointY - spinOffsetY, 0f);
            // Capped at 0.005 units per step, 0.25 units per second, which smooths the spring
            // output further.
            actualPos = Vector3.MoveTowards(actualPos, newFixedPos, delta / 4f);
            tTransform.position = actualPos;
        }

    }

    /// <summary>
    /// Assigns even a null sprite, but logs an error naming the bee when it does.
    /// </summary>
    void SetSprite(Sprite beeSprite)
    {
        spriteRenderer.sprite = beeSprite;
        if (beeSprite == null)
        {
            Debug.LogError("Bee sprite is null, on bee: " + gameObject.name);
        }
    }

    /// <summary>
    /// Starts an outing: stores home, picks a target, sets a 3 second hover at the plant and a
    /// random speed of 1.3 to 2.2, which undoes any pollen slowdown. Errors are logged rather than
    /// thrown.
    /// </summary>
    public void StartPath(Vector3 home)
    {
        try
        {
            homePos = home;
            randomnessTime = UnityEngine.Random.value * 10f;
            GrabPlantNCheck();

            animTime = 3f;
            goingToPlant = true;
            moveSpeed = UnityEngine.Random.Range(1.3f, 2.2f);
            // A bee leaving the hive interacts with it and becomes visible again through Appear.
            if (insideHive)
            {
                hive.myRef.Interact();
                insideHive = false;
                Appear();
            }
        }
        catch (System.Exception e)
        {

            // Reports the line number taken from the deepest frame of the exception's stack trace.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError(string.Format("Error in loading {0}.{1}(): Error, (source:{2}) ",
                "Beehive Bee", "StartPath", lineNumber) + e.Message);
        }
    }

    /// <summary>
    /// Chooses the next target tile around the hive and records whether it holds a plant. The
    /// result is also stored in hasPlantAtTileToVisit, which FixedUpdate reads on arrival. On an
    /// exception the result is false, so the bee skips pollinating.
    /// </summary>
    private bool GrabPlantNCheck()
    {
        bool hasFarmAndItsPlanted = false;
        try
        {
            ManagerNullCheck();
            Vector3Int hiveHomePos = hive.HomePos;
            Vector3Int thisTilePos = farmTilemap.WorldToCell(tTransform.position);
            // The hive's own cell is the centre unless its z is -999, in which case the bee's
            // current cell is used.
            Vector3Int fromPos = hiveHomePos.z != -999 ? hiveHomePos : thisTilePos;

            // Range grows with hive level; for example, BaseRange 2 at Lvl 1 gives radius 3.
            int radius = hive.BaseRange + hive.Lvl;
            int maxAmountOfTries = 3;
            targetPlant = manager.GetRandomPointInBeehiveRadius(fromPos, thisTilePos, visitedPositionsThisHiveOutting, radius, maxAmountOfTries);
            visitedPositionsThisHiveOutting.Add(targetPlant);

            targetPlantF = targetPlant;
            Manager.FarmTileData ftd = manager.GetFarmTileAt(targetPlant.x, targetPlant.y);
            // Missing tile data, unset values and unplanted tiles all make the bee a wanderer.
            if (ftd == null || !ftd.valuesSet)
            {
                wander = true;
            }
            else if (ftd.isPlanted)
            {
                wander = false;
                hasFarmAndItsPlanted = true;
            }
            else
            {
                wander = true;
            }
        }
        catch (System.Exception e)
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            int lineNumber = st.GetFrame(st.FrameCount - 1).GetFileLineNumber();
            Debug.LogError(string.Format("Error in loading {0}.{1}.{2}(): Error, (source:{3}) ",
                "Beehive Bee", "StartPath", "GrabPlantNCheck", lineNumber) + e.Message);
        }
        this.hasPlantAtTileToVisit = hasFarmAndItsPlanted;
        return hasFarmAndItsPlanted;
    }

    /// <summary>
    /// Changes visibility only when it differs from insideHive, playing the enter or leave sound if
    /// the audio manager is set, so repeated calls neither replay sounds nor touch the renderers.
    /// </summary>
    void Appear()
    {
        if (insideHive)
        {
            if (spriteRenderer.enabled)
            {
                if (Manager.audioManagerSet)
                {
                    Manager.audioManager.PlayAudio_SoundEffect(hive.beeGoInside, 0.85f, "bee_enterHive", this.gameObject, null,
                        false, true, 3f);
                }
                spriteRenderer.enabled = false;
                shadowRenderer.enabled = false;
                return;
            }
        }
        else
        {
            if (!spriteRenderer.enabled)
            {
                if (Manager.audioManagerSet)
                {
                    Manager.audioManager.PlayAudio_SoundEffect(hive.beeLeave, 0.85f, "bee_exitHive", this.gameObject, null,
                        false, true, 3f);
                }
                spriteRenderer.enabled = true;
                shadowRenderer.enabled = true;
                return;
            }
        }
    }

}
