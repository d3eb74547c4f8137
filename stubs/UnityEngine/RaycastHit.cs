// Stand-in for the Unity engine: RaycastHit, where a ray met a collider.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }
}
