/*
 * Pushes the particles of one particle system along the wind field. On every other frame, when
 * both the wind and particle settings are on, it copies the live particles into a persistent
 * native buffer and runs a Burst parallel job that adds a scaled wind force to each velocity. It
 * then waits for the job and writes the particles back. The buffer is sized once from the system's
 * max particles and freed on destroy.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

public class WindAffectedParticles : MonoBehaviour
{
    [ReadOnly]
    public Vector2 scale = new Vector2(-1.6f, 0.15f);
    public ParticleSystem particleSys;
    NativeArray<ParticleSystem.Particle> particles;
    int maxParticles;
    JobHandle jobHandle;
    
    private int _frameSkip;
    
    void Start()
    {
        if (!particleSys)
        {
            particleSys = GetComponent<ParticleSystem>();
        }

        maxParticles = particleSys.main.maxParticles;
        particles = new NativeArray<ParticleSystem.Particle>(maxParticles, Allocator.Persistent);
    }

    void Update()
    {
        // The post-increment lets frames 0, 2, 4 and so on through, and the counter advances even
        // while the settings are off.
        if (_frameSkip++ % 2 != 0) return;
        if (!SettingsHolder.Wind|| !SettingsHolder.Particles) return;
        
        if (!particleSys)
        {
            return;
        }
        
        int count = particleSys.GetParticles(particles);

        if (count == 0)
        {
            return;
        }
        // Turns the wind angle in degrees into a unit direction; for example, 90 gives (0, 1).
        math.sincos(math.radians(WindSystem.WindAngle), out float sin, out float cos);
        float time = Time.time * WindSystem.NoiseMovementSpeed;

        var job = new ParticleWindJob
        {
            particles = particles,
            time = time,
            scale = new float2(scale.x, scale.y),
            windVector = new float2(cos, sin)
        };

        // Runs in batches of 128 indices, and Complete blocks immediately so SetParticles reads
        // finished data.
        jobHandle = job.Schedule(count, 128);
        jobHandle.Complete();
        particleSys.SetParticles(particles, count);
    }

    [BurstCompile]
    struct ParticleWindJob : IJobParallelFor
    {
        public NativeArray<ParticleSystem.Particle> particles;
        public float time;
        public float2 scale;
        public float2 windVector;

        public void Execute(int i)
        {
            var pp = particles[i];
            Vector3 pos = pp.position;
            float3 windForce = WindSystemJobSafe.ThreadSafeGrabWindForMovement(new float3(pos.x, pos.y, pos.z),
                windVector, time, 1f);
            // With the default scale (-1.6, 0.15), a force of (1, 1) adds (-1.6, 0.15), flipping
            // and amplifying x and damping y.
            float x = windForce.x * scale.x;
            float y = windForce.y * scale.y;
        
            // Early out for near-zero forces
            if (math.abs(x) < 0.0001f && math.abs(y) < 0.0001f)
                return;
        
            pp.velocity += new Vector3(x, y, 0);
            particles[i] = pp;
        }
    }

    void OnDestroy()
    {
        // Finishes any outstanding job before the buffer it writes to is disposed.
        jobHandle.Complete();
        if (particles.IsCreated)
        {
            particles.Dispose();
        }
        
    }
}
