// Stand-in for the Unity engine: Physics, the engine's scene queries. The physics engine is not rebuilt:
// a ray meets no collider.
namespace UnityEngine
{
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}
