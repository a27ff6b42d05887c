/*
 * Simulates pooled sprite particles that drift and drop toward their shadows, fade out once they
 * land and then go back to a pool. CreateParticle and MassSpawnParticles take a particle from the
 * inactive queue or instantiate the prefab, and every particle stays in particlesToMove once
 * added, so list indices never change. At most once every springDelta seconds, LateUpdate
 * completes the previous job and writes its results to transforms and renderers in
 * ApplyJobResults. It then copies the active particles into persistent native arrays and schedules
 * a parallel job over them. Results therefore land one step after they are computed, and
 * lastActiveIndices maps each job slot back to its list index.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
using Unity.Burst;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Collections;


public class ParticleHandler : MonoBehaviour
{
    /// <summary>
    /// Main-thread state of one pooled particle: its object, sprite and shadow transforms and
    /// renderers, its fall and fade values, and the spring whose value is added to baseRot for its
    /// rotation.
    /// </summary>
    [System.Serializable]
    public class Particle
    {
        public GameObject ob;
        public Transform trans;
        public Transform shadowTrans;
        public SpriteRenderer rend;
        public SpriteRenderer shadRend;
        public SortingGroup sortGroup;
        public UnityEngine.Rendering.Universal.Light2D lightRef;
        public ParticleHandler.SpringValue leafRotate;
        public float extraSpeedAddX;
        public float extraSpeedAddY;
        /// <summary>
        /// Set on every spawn; the next ApplyJobResults clears it without applying any output, so
        /// motion starts with the job scheduled after that.
        /// </summary>
        public bool newlyActive = true;
        public bool swapLayer;
        /// <summary>
        /// Once set, the job stops moving the particle and fades its alpha instead.
        /// </summary>
        public bool stopDrop;
        /// <summary>
        /// Gap between the sprite and the shadow below it; zero means the particle has landed.
        /// </summary>
        public float height;
        public float baseRot;
        public float velocity;
        public bool underground;
        public bool active = true;
        public float alpha = 1f;
        public float shadAlpha = 0.5882353f;
        public bool hasRenderer;
        public int cachedSortingLayerID;
    }

    /// <summary>
    /// Blittable copy of one particle's input, filled on the main thread before scheduling because
    /// the job cannot touch managed objects.
    /// </summary>
    public struct JobParticle
    {
        public float3 position;
        public float extraX;
        public float extraY;
        public float velocity;
        public float height;
        public bool stopDrop;
        public float alpha;
        public bool active;
        public bool newlyUsed;
        public bool underground;
    }

    public struct JobParticleOutput
    {
        public float3 position;
        public float velocity;
        public float height;
        public float3 shadowPos;
        public bool swapLayer;
        public bool reachedGround;
        public float alpha;
        public bool underground;
    }

    public struct SpringValue
    {
        public float currentValue;
        public float currentVelocity;
        public float targetValue;
        public float stiffness;
        public float damping;
        public float valueThreshold;
        public float velocityThreshold;
    }

    /// <summary>
    /// Same fields as SpringValue, held in a separate private struct for the native array the job
    /// reads and writes.
    /// </summary>
    private struct JobSpringValue
    {
        public float currentValue;
        public float currentVelocity;
        public float targetValue;
        public float stiffness;
        public float damping;
        public float valueThreshold;
        public float velocityThreshold;
    }

    /// <summary>
    /// Advances each slot by delta seconds: inactive slots give a default output, new ones pass
    /// their values through, landed ones fade, and the rest fall, drift with the wind and step
    /// their rotation spring.
    /// </summary>
    [BurstCompile]
    private struct ParticleHandlerJob : IJobParallelFor
    {
        [ReadOnly] public float time;
        [ReadOnly] public float delta;
        [ReadOnly] public NativeArray<JobParticle> inputs;
        public NativeArray<JobParticleOutput> outputs;
        [ReadOnly] public float2 windVector;
        public NativeArray<JobSpringValue> springValues;

        public void Execute(int index)
        {
            JobParticle p = inputs[index];
            if (!p.active)
            {
                outputs[index] = default;
                return;
            }

            // A just-spawned particle is echoed back unchanged; ApplyJobResults ignores this
            // output and only clears the flag.
            if (p.newlyUsed)
            {
                float3 pos = p.position;
                float h = p.height;
                outputs[index] = new JobParticleOutput
                {
                    position = pos,
                    velocity = p.velocity,
                    height = h,
                    shadowPos = new float3(pos.x, pos.y - h, 0f),
                    reachedGround = h <= 0f,
                    alpha = p.alpha,
                    underground = p.underground
                };
                return;
            }

            if (p.stopDrop)
            {
                // Alpha falls by a third per second, so a landed particle fades out in about three
                // seconds; with delta 0.02 it drops about 0.0067 per step.
                const float alphaDelta = 0.33333334f;
                float newAlpha = math.clamp(p.alpha - alphaDelta * delta, 0f, 1f);
                float3 position = p.position;
                float height = p.height;
                outputs[index] = new JobParticleOutput
                {
                    position = position,
                    velocity = p.velocity,
                    height = height,
                    shadowPos = new float3(position.x, position.y - height, 0f),
                    reachedGround = true,
                    alpha = newAlpha,
                    underground = p.underground
                };
                return;
            }

            // Wind is sampled at the particle's position, then negated and scaled by 0.55 before
            // being added to the drift.
            float3 windForce = WindSystemJobSafe.ThreadSafeGrabWindForMovement(p.position, windVector, time);
            float2 windAddition = (-new float2(windForce.x, windForce.y)) * 0.55f;

            // Upward speed decays by about 2.22 per second and stops at zero; for example, 1 with
            // delta 0.02 becomes 1 - 0.02/0.45 ≈ 0.956.
            float velocity = p.velocity - delta / 0.45f;
            p.velocity = velocity > 0f ? velocity : 0f;

            // A constant fall of 0.1 and a leftward drift of 0.18 per second always apply, so with
            // no velocity, extra speed or wind the particle still moves down and left.
            float verticalDelta = (p.extraY + p.velocity + windAddition.y - 0.1f) * delta;
            float horizontalDelta = (p.extraX + windAddition.x - 0.18f) * delta;

            float3 newPosition = p.position + new float3(horizontalDelta, verticalDelta, 0f);
            // Height follows the vertical move plus an extra 0.0001 per step, so the shadow
            // (position minus height) keeps nearly the same y while following the particle
            // sideways; the clamp at zero ends this.
            p.height += verticalDelta - 0.0001f;
            if (p.height < 0f)
            {
                p.height = 0f;
            }

            JobSpringValue spring = springValues[index];
            float dt = delta;
            // Damping scales velocity by 1 - damping * dt, never below zero, and stiffness pushes
            // toward the target; for example, damping 10 with dt 0.02 keeps 80% of the velocity.
            float damping = math.max(0f, 1.0f - spring.damping * dt);
            float force = (spring.targetValue - spring.currentValue) * spring.stiffness * dt;
            spring.currentVelocity = force + spring.currentVelocity * damping;
            spring.currentValue += spring.currentVelocity * dt;
            // Snaps to rest once both value and velocity fall within their thresholds, so a
            // settled spring stops changing.
            if (math.abs(spring.currentValue - spring.targetValue) < spring.valueThreshold &&
                math.abs(spring.currentVelocity) < spring.velocityThreshold)
            {
                spring.currentValue = spring.targetValue;
                spring.currentVelocity = 0f;
            }
            springValues[index] = spring;
            outputs[index] = new JobParticleOutput
            {
                position = newPosition,
                velocity = p.velocity,
                height = p.height,
                shadowPos = new float3(newPosition.x, newPosition.y - p.height, 0f),
                reachedGround = p.height <= 0f,
                alpha = 1f,
                underground = p.underground
            };
        }
    }

    /// <summary>
    /// Every particle ever created; entries are never removed, so indices in lastActiveIndices and
    /// particleToIndexDict stay valid while new particles are appended during a job.
    /// </summary>
    public List<Particle> particlesToMove = new List<Particle>();
    public Dictionary<Particle, int> particleToIndexDict = new Dictionary<Particle, int>();
    private NativeArray<JobSpringValue> springValues;
    private Manager manager;
    public static ParticleHandler instance;
    /// <summary>
    /// Minimum seconds between simulation steps; the frames in between only add to accumulator.
    /// </summary>
    public float springDelta = 0.02f;

    private static Color particleLightColor = new Color(1f, 0.988f, 0.788f, 1f);
    private const float shadowAlphaMax = 0.5882353f;
    /// <summary>
    /// Half a degree in radians, used to build a z-axis quaternion from an angle in degrees.
    /// </summary>
    private const float HalfDeg2Rad = Mathf.Deg2Rad * 0.5f;

    private JobHandle currentHandle;
    private NativeArray<JobParticle> inputArray;
    private NativeArray<JobParticleOutput> outputArray;
    
    /// <summary>
    /// Slot-to-list map for the running job; activeIndices is filled for the next job, and the two
    /// lists are swapped after scheduling.
    /// </summary>
    private List<int> lastActiveIndices = new List<int>();
    private List<int> activeIndices = new List<int>();
    
    /// <summary>
    /// True from scheduling until the results are applied; the native arrays are not rewritten in
    /// that time.
    /// </summary>
    private bool jobRunning = false;
    private int defaultLayerID;
    private int groundLayerID;
    private int undergroundDefaultLayerID;
    private int undergroundGroundLayerID;
    
    private float accumulator = 0f;


    private Queue<Particle> inactiveParticles = new Queue<Particle>();

    private void Awake()
    {
        instance = this;
        defaultLayerID = SortingLayer.NameToID("Default");
        groundLayerID = SortingLayer.NameToID("Ground");
        undergroundDefaultLayerID = SortingLayer.NameToID("Under_Default");
        undergroundGroundLayerID = SortingLayer.NameToID("Under_Ground");
    }

    private void Start()
    {
        // Initial capacity is at least 1024 and a power of two; for example, 1500 existing
        // particles give 2048.
        int cap = math.ceilpow2(Mathf.Max(particlesToMove.Count, 1024));
        springValues = new NativeArray<JobSpringValue>(cap, Allocator.Persistent);
        inputArray = new NativeArray<JobParticle>(cap, Allocator.Persistent);
        outputArray = new NativeArray<JobParticleOutput>(cap, Allocator.Persistent);
    }
    /// <summary>
    /// Capacity of the native arrays, set only when LateUpdate reallocates them. It starts at zero,
    /// so the first step with active particles replaces the arrays made in Start.
    /// </summary>
    int length;
    private void LateUpdate()
    {
        // With particles turned off, nothing is stepped or scheduled, and a running job's results
        // wait until particles are turned back on.
        if(!SettingsHolder.Particles)
        {
            return;
        }
        accumulator += Time.deltaTime;
        if (accumulator < springDelta)
        {
            return;
        }
        // The step uses all the time gathered since the last one; for example, three frames of
        // 0.008 s give a dt of 0.024.
        float dt = accumulator;
        accumulator = 0f;
        // The accumulator is already cleared here, so time spent waiting for an unfinished job is
        // not added to any later step.
        if (jobRunning)
        {
            if (!currentHandle.IsCompleted)
            {
                return;
            }
            // The previous results are applied before new input is built, so the arrays are free
            // to be rewritten or disposed below.
            currentHandle.Complete();
            ApplyJobResults();
            jobRunning = false;
        }
        int allCount = particlesToMove.Count;
        if (allCount == 0)
        {
            return;
        }
        int activeCount = 0;
        for (int i = 0; i < allCount; i++)
        {
            if (particlesToMove[i].active)
            {
                activeIndices.Add(i);
                activeCount++;
            }
        }
        // With nothing active, no job is scheduled and jobRunning stays false, so the old slot map
        // is never applied again.
        if (activeCount == 0)
        {
            return;
        }
        // All three arrays grow together to the next power of two when active particles outgrow
        // them (300 becomes 512), so slots stay aligned; they never shrink.
        if (!springValues.IsCreated || length < activeCount)
        {
            if (springValues.IsCreated) springValues.Dispose();
            if (inputArray.IsCreated) inputArray.Dispose();
            if (outputArray.IsCreated) outputArray.Dispose();
            int cap = math.ceilpow2(activeCount);
            springValues = new NativeArray<JobSpringValue>(cap, Allocator.Persistent);
            inputArray = new NativeArray<JobParticle>(cap, Allocator.Persistent);
            outputArray = new NativeArray<JobParticleOutput>(cap, Allocator.Persistent);
            length = cap;
        }
        // Slot a of each native array belongs to particlesToMove[activeIndices[a]], so the job
        // sees only a compact range of active particles.
        for (int a = 0; a < activeCount; a++)
        {
            int originalIndex = activeIndices[a];
            ParticleHandler.Particle particle = particlesToMove[originalIndex];
            // The whole spring is copied in, but only its value and velocity are copied back.
            ParticleHandler.SpringValue sv = particle.leafRotate;
            springValues[a] = new JobSpringValue
            {
                currentValue = sv.currentValue,
                currentVelocity = sv.currentVelocity,
                targetValue = sv.targetValue,
                stiffness = sv.stiffness,
                damping = sv.damping,
                valueThreshold = sv.valueThreshold,
                velocityThreshold = sv.velocityThreshold
            };
            Vector3 pos = particle.trans.position;
            inputArray[a] = new JobParticle
            {
                position = new float3(pos.x, pos.y, pos.z),
                extraX = particle.extraSpeedAddX,
                extraY = particle.extraSpeedAddY,
                velocity = particle.velocity,
                height = particle.height,
                stopDrop = particle.stopDrop,
                alpha = particle.alpha,
                active = particle.active,
                newlyUsed = particle.newlyActive
            };
        }
        // The wind angle in degrees becomes the unit vector (cos, sin) that the job passes to the
        // wind sampler.
        math.sincos(math.radians(WindSystem.WindAngle), out var windSin, out var windCos);
        float timeValue = Time.time * WindSystem.NoiseMovementSpeed;
        var job = new ParticleHandlerJob
        {
            time = timeValue,
            delta = dt,
            inputs = inputArray,
            outputs = outputArray,
            springValues = springValues,
            windVector = new float2(windCos, windSin)
        };
        // Larger active counts get larger batches per worker, from 16 below 128 particles up to
        // 128 from 2048 particles on.
        int innerLoopBatchCount;
        if (activeCount < 128)
        {
            innerLoopBatchCount = 16;
        }
        else if (activeCount < 512)
        {
            innerLoopBatchCount = 32;
        }
        else if (activeCount < 2048)
        {
            innerLoopBatchCount = 64;
        }
        else
        {
            innerLoopBatchCount = 128;
        }
        currentHandle = job.Schedule(activeCount, innerLoopBatchCount);
        // Swapping keeps this step's slot map for ApplyJobResults and reuses the other list as the
        // next empty buffer without allocating.
        var swap = lastActiveIndices;
        lastActiveIndices = activeIndices;
        activeIndices = swap;
        activeIndices.Clear();
        jobRunning = true;
    }

    /// <summary>
    /// Writes the finished job's output back for each slot in lastActiveIndices: spring, velocity,
    /// height and transforms for falling particles, and fade and deactivation for landed ones.
    /// </summary>
    private void ApplyJobResults()
    {
        int count = lastActiveIndices.Count;
        for (int i = 0; i < count; i++)
        {
            int originalIndex = lastActiveIndices[i];
            ParticleHandler.Particle particle = particlesToMove[originalIndex];
            // Skips particles deactivated since scheduling, such as by DisableAllParticles.
            if(!particle.active)
            {
                continue;
            }
            // A particle spawned or reused since it was copied in has newer state than the job
            // output, so only its flag is cleared.
            if (particle.newlyActive)
            {
                particle.newlyActive = false;
                continue;
            }
            JobParticleOutput outP = outputArray[i];
            // Entries without hasRenderer get no output applied.
            if (particle.hasRenderer)
            {
                if (!outP.reachedGround)
                {
                    ParticleHandler.SpringValue spring = particle.leafRotate;
                    JobSpringValue jobSpring = springValues[i];
                    spring.currentValue = jobSpring.currentValue;
                    spring.currentVelocity = jobSpring.currentVelocity;
                    particle.leafRotate = spring;
                    particle.velocity = outP.velocity;
                    float height = outP.height;
                    particle.height = height;
                    float3 posVal = outP.position;
                    float3 shadowVal = outP.shadowPos;
                    particle.shadowTrans.position = new Vector3(shadowVal.x, shadowVal.y, 0f);
                    // Rotation is baseRot plus the spring value in degrees, turned into a z-axis
                    // quaternion; for example, 90 gives (0, 0, 0.7071, 0.7071).
                    math.sincos((spring.currentValue + particle.baseRot) * HalfDeg2Rad, out var siny, out var cosy);
                    Quaternion rot = new Quaternion(0f, 0f, siny, cosy);
                    // Sprite is drawn above the shadow by the height; the job position is already
                    // the sprite's world point.
                    particle.trans.SetPositionAndRotation(new Vector3(posVal.x, posVal.y, 0f), rot);
                }
                else
                {
                    // The step that reached the ground is not written to the transforms; stopDrop
                    // makes later jobs fade the particle in place.
                    if (!particle.stopDrop)
                    {
                        particle.stopDrop = true;
                    }
                    float newAlpha = outP.alpha;
                    // Colours are rewritten only when alpha changed; on the landing step the job
                    // reports 1, so nothing changes until fading begins.
                    if (particle.alpha != newAlpha)
                    {
                        particle.alpha = newAlpha;
                        Color col = particle.rend.color;
                        col.a = newAlpha;
                        particle.rend.color = col;
                        // The shadow's alpha follows the sprite's; for example, alpha 0.5 gives
                        // about 0.294.
                        particle.shadRend.color = new Color(0f, 0f, 0f, shadowAlphaMax * newAlpha);
                    }
                    // Once alpha reaches zero, the particle goes back to the pool.
                    if (outP.alpha <= 0f)
                    {
                        DeactivateParticle(particle);
                    }
                }
            }
            continue;
        }
    }

    void OnDestroy()
    {
        // A running job must finish before the arrays it uses are disposed.
        currentHandle.Complete();
        if (springValues.IsCreated) springValues.Dispose();
        if (inputArray.IsCreated) inputArray.Dispose();
        if (outputArray.IsCreated) outputArray.Dispose();
    }

    public void MassSpawnParticles(int particleAmount, Vector3 pos, float height, float radius, bool underground, float velocity = 0f, PlantData dataRef = null)
    {
        // Each particle starts at a random point within radius of pos.
        for (int i = 0; i < particleAmount; i++)
        {
            // No sprite is passed, so reused particles keep the sprite they last had.
            CreateParticle(pos + (Vector3)(UnityEngine.Random.insideUnitCircle * radius), height, velocity, underground, Color.white);
        }
    }
    /// <summary>
    /// Starts a particle at pos, height above its shadow; a new one (sprite on the first child,
    /// shadow on the second) joins particlesToMove.
    /// </summary>
    public void CreateParticle(Vector3 pos, float height, float velocity, bool underground, Color passedInColor, Sprite passedInSprite = null)
    {
        // Looked up on first use because MakeNewParticle needs manager.prefab_Particle.
        if (manager == null) manager = Manager.instance;
        GameObject ob = GetParticle(pos, underground, out bool usedOld, out _, out SpriteRenderer rendRef, out UnityEngine.Rendering.Universal.Light2D lightRef, out Particle part, out SortingGroup group);
        // The index is recorded before the append, so it equals the particle's position in
        // particlesToMove; the prefab's second child is the shadow.
        if (!usedOld)
        {
            Transform shadow = ob.transform.GetChild(1);
            part = new Particle { ob = ob, trans = rendRef.transform, shadowTrans = shadow, rend = rendRef, shadRend = shadow.GetComponent<SpriteRenderer>(), sortGroup = group, lightRef = lightRef, hasRenderer = true };
            particleToIndexDict[part] = particlesToMove.Count;
            particlesToMove.Add(part);
        }
        // leafRotate, baseRot and the extra speeds are not set here, so new particles keep zero
        // values and reused ones keep those from their last use.
        part.trans.position = pos;
        part.shadowTrans.position = new Vector3(pos.x, pos.y - height, 0f);
        part.shadRend.color = new Color(0f, 0f, 0f, shadowAlphaMax);
        part.rend.color = passedInColor;
        if (passedInSprite != null) part.rend.sprite = passedInSprite;
        part.height = height;
        part.velocity = velocity;
        part.underground = underground;
        // The sorting layer is picked from the underground flag and cached on the particle.
        part.cachedSortingLayerID = group.sortingLayerID = underground ? undergroundDefaultLayerID : defaultLayerID;
        // Makes the next ApplyJobResults ignore output from a job that ran on this particle's old
        // state.
        part.newlyActive = true;
        part.active = true;
    }
    /// <summary>
    /// Takes the oldest pooled particle and resets its fade state, or instantiates a new one;
    /// usedOld tells the caller whether existingPart is filled in.
    /// </summary>
    private GameObject GetParticle(Vector3 pos, bool underground, out bool usedOld, out int index, out SpriteRenderer rendRef, out UnityEngine.Rendering.Universal.Light2D lightRef, out ParticleHandler.Particle existingPart, out SortingGroup group)
    {
        index = 0;
        usedOld = false;
        existingPart = null;
        if (inactiveParticles.Count > 0)
        {
            Particle part = inactiveParticles.Dequeue();
            part.stopDrop = false;
            part.alpha = 1f;
            Color col = part.rend.color;
            col.a = 1f;
            part.rend.color = col;
            rendRef = part.rend;
            lightRef = part.lightRef;
            // trans is the sprite child, so its parent is the particle root being moved.
            part.trans.parent.position = pos;
            part.ob.SetActive(true);
            usedOld = true;
            existingPart = part;
            group = part.sortGroup;
            particleToIndexDict.TryGetValue(part, out index);
            return part.ob;
        }
        else
        {
            return MakeNewParticle(pos, underground, out rendRef, out lightRef, out group);
        }
    }

    

    

    /// <summary>
    /// The sprite renderer is on the prefab's first child, and the light and sorting group are on
    /// its root.
    /// </summary>
    private GameObject MakeNewParticle(Vector3 pos, bool underground, out SpriteRenderer rendRef, out UnityEngine.Rendering.Universal.Light2D lightRef, out SortingGroup group)
    {
        GameObject ob = Instantiate(manager.prefab_Particle, pos, Quaternion.identity);
        rendRef = ob.transform.GetChild(0).GetComponent<SpriteRenderer>();
        lightRef = ob.GetComponent<UnityEngine.Rendering.Universal.Light2D>();
        group = ob.GetComponent<SortingGroup>();
        return ob;
    }

    /// <summary>
    /// Every caller checks active first, so a particle enters the queue at most once per use.
    /// </summary>
    private void DeactivateParticle(Particle part)
    {
        part.active = false;
        part.ob.SetActive(false);
        inactiveParticles.Enqueue(part);
    }
    /// <summary>
    /// Sends every active particle back to the pool; a job in flight still completes, but its
    /// results for these particles are skipped.
    /// </summary>
    public void DisableAllParticles()
    {
        if(particlesToMove == null || particlesToMove.Count <=0)
        {
            return;
        }
        foreach(Particle part in particlesToMove)
        {
            if(!part.active)
            {
                continue;
            }
            DeactivateParticle(part);
        }
    }
}
