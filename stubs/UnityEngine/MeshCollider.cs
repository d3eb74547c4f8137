// Stand-in for the Unity engine: MeshCollider, a collider of a mesh. The physics engine is not rebuilt.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
    }
}
