// Stands in for UnityEngine.ParticleSystem (the pre-module API the scripts call): keeps the play state and the start values, simulates nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public float lifetime;
        }

        public struct EmitParams
        {
            public Vector3 position;
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }
        }

        bool emissionEnabled = true;

        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }
        public float time { get; set; }
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float startSpeed { get; set; } = 5f;
        public float startLifetime { get; set; } = 5f;
        public float startRotation { get; set; }

        public EmissionModule emission
        {
            get { return new EmissionModule { system = this }; }
        }

        IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                p.isPlaying = true;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem p in Family(withChildren))
            {
                p.isPlaying = false;
            }
        }

        public void Pause()
        {
            Stop();
        }

        public void Emit(int count)
        {
            // Particles only add up here: none expire and no maximum caps the count, unlike Unity.
            particleCount += count;
        }

        public void Emit(EmitParams emitParams, int count)
        {
            particleCount += count;
        }

        /// <summary>
        /// The array is left unfilled, and only the count that Unity would copy is returned.
        /// </summary>
        public int GetParticles(Particle[] particles)
        {
            return Math.Min(particles.Length, particleCount);
        }

        /// <summary>
        /// Only the count is kept, and the particle data is ignored.
        /// </summary>
        public void SetParticles(Particle[] particles, int size)
        {
            particleCount = size;
        }
    }
}
