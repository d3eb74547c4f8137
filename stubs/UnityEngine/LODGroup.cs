// Stand-in for the Unity engine: LODGroup, the engine's own level-of-detail switch (not used here).
namespace UnityEngine
{
    public class LODGroup : Component
    {
    }
}
