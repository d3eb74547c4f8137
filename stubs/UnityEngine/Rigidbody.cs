// Stand-in for the Unity engine: Rigidbody. The physics engine is not rebuilt: the body holds its settings
// and forces do nothing.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        public bool detectCollisions { get; set; } = true;
        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }

        /// <summary>
        /// Unlike Unity, applies no force.
        /// </summary>
        public void AddRelativeForce(float x, float y, float z)
        {
        }
    }
}
