// Stand-in for the Unity engine's ParticleSystem: emitted particles are kept (up to maxParticles) for Get/SetParticles, the main module holds its settings; nothing is simulated or drawn.
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        readonly List<Particle> particles = new List<Particle>();
        Color startColor = Color.white;
        int maxParticles = 1000;

        public MainModule main => new MainModule(this);

        /// <summary>
        /// Does nothing in this stub, while Unity's Play starts the system emitting and simulating.
        /// </summary>
        public void Play() { }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) particles.Clear();
        }

        public void Emit(int count) => Emit(new EmitParams(), count);

        /// <summary>
        /// Only the position of the emit parameters is used here; Unity also applies the start
        /// colour override and, when asked, the shape module's offset.
        /// </summary>
        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
                particles.Add(new Particle { position = emitParams.position });
        }

        public int GetParticles(NativeArray<Particle> particles)
        {
            int n = Mathf.Min(particles.Length, this.particles.Count);
            for (int i = 0; i < n; i++) particles[i] = this.particles[i];
            return n;
        }

        public void SetParticles(NativeArray<Particle> particles, int size)
        {
            this.particles.Clear();
            for (int i = 0; i < size; i++) this.particles.Add(particles[i]);
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor { get => new MinMaxGradient(system.startColor); set => system.startColor = value.color; }
            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public MinMaxGradient(Color color) { this.color = color; }
            // Random between two colours: the stand-in keeps the second as its colour.
            public MinMaxGradient(Color min, Color max) { color = max; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public bool applyShapeToPosition { get; set; }
            public Color32 startColor { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }
    }
}
