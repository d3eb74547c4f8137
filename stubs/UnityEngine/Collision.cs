// Stand-in for the Unity engine: Collision, what OnCollisionEnter receives. The physics engine is not rebuilt:
// whoever reports a collision fills it in.
namespace UnityEngine
{
    public class Collision
    {
        public Vector3 relativeVelocity { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
    }
}
