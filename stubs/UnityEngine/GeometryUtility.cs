// Stand-in for the Unity engine: GeometryUtility, the view frustum of a camera and the box test against it,
// computed for real from the camera's placement and view settings.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// <summary>The six planes around what the camera sees (left, right, bottom, top, near, far), facing inwards.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            float tanV = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float tanH = tanV * camera.aspect;
            return new[]
            {
                new Plane(t.right + t.forward * tanH, t.position),
                new Plane(-t.right + t.forward * tanH, t.position),
                new Plane(t.up + t.forward * tanV, t.position),
                new Plane(-t.up + t.forward * tanV, t.position),
                new Plane(t.forward, t.position + t.forward * camera.nearClipPlane),
                new Plane(-t.forward, t.position + t.forward * camera.farClipPlane)
            };
        }

        /// <summary>True when the box is at least partly on the inner side of every plane.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal, e = bounds.extents;
                if (plane.GetDistanceToPoint(bounds.center) + Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z < 0f) return false;
            }
            return true;
        }
    }
}
