// Stand-in for the Unity engine: ParticleSystemRenderer. Nothing is drawn: it holds its settings.
namespace UnityEngine
{
    public class ParticleSystemRenderer : Renderer
    {
        public float cameraVelocityScale { get; set; }
        public float velocityScale { get; set; }
    }
}
