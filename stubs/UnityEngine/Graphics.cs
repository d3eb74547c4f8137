// Stand-in for the Unity engine: Graphics. The renderer is not rebuilt: drawing does nothing.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
        {
        }
    }
}
