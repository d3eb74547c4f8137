// Stand-in for the Unity engine: the rendering types. The renderer is not rebuilt: these hold the values the
// game sets and reads back, and drawing does nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get; set; } = new Material[0];
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class Material : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }
}
