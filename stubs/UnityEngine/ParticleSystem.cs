// Stand-in for the Unity engine: ParticleSystem. Nothing is simulated or drawn: the system holds the
// particles that are set on it and hands them back.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private Particle[] m_Particles = new Particle[0];

        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, m_Particles.Length);
            Array.Copy(m_Particles, particles, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles = new Particle[size];
            Array.Copy(particles, m_Particles, size);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }
    }
}
