// Stand-in for the Unity engine: the legacy ParticleEmitter and its Particle. Nothing is simulated or drawn:
// the emitter holds the particles that are set on it.
namespace UnityEngine
{
    public class ParticleEmitter : Component
    {
        public bool enabled { get; set; } = true;
        public bool emit { get; set; } = true;
        public Particle[] particles { get; set; } = new Particle[0];

        public int particleCount { get { return particles.Length; } }
        public float minSize { get; set; }
        public float maxSize { get; set; }
        public Vector3 worldVelocity { get; set; }

        public void Emit(int count)
        {
        }
    }

    public struct Particle
    {
        public Vector3 position { get; set; }
    }
}
