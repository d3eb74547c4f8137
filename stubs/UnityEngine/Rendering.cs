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
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        ARGB32 = 5
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    /// <summary>A texture's pixels are kept so that what the game writes can be read back; nothing is uploaded.</summary>
    public class Texture2D : Texture
    {
        private Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color[width * height];
        }

        public FilterMode filterMode { get; set; }

        public void SetPixel(int x, int y, Color color)
        {
            m_Pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            System.Array.Copy(colors, m_Pixels, System.Math.Min(colors.Length, m_Pixels.Length));
        }

        public Color32[] GetPixels32(int miplevel)
        {
            return System.Array.ConvertAll(m_Pixels, c => (Color32)c);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        public void Apply()
        {
        }

        /// <summary>There is no frame buffer to read from: the pixels stay as they are.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>There is no image encoder here: the stand-in writes no image data.</summary>
        public byte[] EncodeToPNG()
        {
            return new byte[0];
        }
    }
}
