// Stand-in for the Unity engine: the rendering types. The renderer is not rebuilt: these hold the values the
// game sets and reads back, and drawing does nothing. Mesh data is plain data: combining and bounds are computed.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapTilingOffset { get; set; }
        public Material material { get; set; }
        /// <summary>
        /// The material and sharedMaterial properties share one field in this stub. In Unity,
        /// reading material makes a copy of the shared material that only this renderer uses, and
        /// materials does the same for the array.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get; set; } = new Material[0];
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }

        /// <summary>The world box around the mesh that this renderer draws (a point at the object without a mesh).</summary>
        public Bounds bounds
        {
            get
            {
                SkinnedMeshRenderer skinned = this as SkinnedMeshRenderer;
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = skinned != null ? skinned.sharedMesh : filter != null ? filter.sharedMesh : null;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Bounds world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public SkinQuality quality { get; set; }

        /// <summary>Copies the mesh in its current pose; there is no animation here, so that is the mesh as it is.</summary>
        public void BakeMesh(Mesh mesh)
        {
            mesh.vertices = (Vector3[])sharedMesh.vertices.Clone();
            mesh.triangles = (int[])sharedMesh.triangles.Clone();
            mesh.RecalculateBounds();
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;

        // as in Unity, reading the mesh of a filter that has none creates one
        public Mesh mesh { get { if (m_Mesh == null) m_Mesh = new Mesh(); return m_Mesh; } set { m_Mesh = value; } }
        /// <summary>
        /// The mesh and sharedMesh properties share one field in this stub. In Unity, reading mesh
        /// while a shared mesh is set gives a copy that only this filter owns.
        /// </summary>
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        public Color32[] colors32
        {
            get { return colors == null ? null : System.Array.ConvertAll(colors, c => (Color32)c); }
            set { colors = value == null ? null : System.Array.ConvertAll(value, c => (Color)c); }
        }

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            colors = new Color[0];
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void Optimize()
        {
        }

        public void CombineMeshes(CombineInstance[] combine)
        {
            CombineMeshes(combine, true, true);
        }

        /// <summary>Puts the meshes into this one, each moved by its transform when useMatrices is set.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // The mergeSubMeshes argument is ignored: this stub always builds a single triangle
            // list, while Unity, given false, keeps each instance as its own submesh.
            List<Vector3> combinedVertices = new List<Vector3>();
            List<int> combinedTriangles = new List<int>();
            foreach (CombineInstance instance in combine)
            {
                if (instance.mesh == null) continue;
                int offset = combinedVertices.Count;
                foreach (Vector3 v in instance.mesh.vertices) combinedVertices.Add(useMatrices ? instance.transform.MultiplyPoint3x4(v) : v);
                foreach (int index in instance.mesh.triangles) combinedTriangles.Add(index + offset);
            }
            // Only vertices and triangles are combined in this stub; normals, uv, colors and
            // tangents keep whatever this mesh held before, whereas Unity combines them too.
            vertices = combinedVertices.ToArray();
            triangles = combinedTriangles.ToArray();
            RecalculateBounds();
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (KeyValuePair<string, object> property in source.m_Properties) m_Properties.Add(property.Key, property.Value);
        }

        public Shader shader { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return Get<Texture>("_MainTex"); } set { m_Properties["_MainTex"] = value; } }

        /// <summary>True when the material holds a value under that name (there is no shader to ask).</summary>
        public bool HasProperty(string propertyName)
        {
            return m_Properties.ContainsKey(propertyName);
        }

        public void SetFloat(string propertyName, float value)
        {
            m_Properties[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            return Get<float>(propertyName);
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            m_Properties[propertyName] = texture;
        }

        public Texture GetTexture(string propertyName)
        {
            return Get<Texture>(propertyName);
        }

        public void SetColor(string propertyName, Color value)
        {
            m_Properties[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            return Get<Color>(propertyName);
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            m_Properties[propertyName + "_Offset"] = offset;
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            return Get<Vector2>(propertyName + "_Offset");
        }

        private T Get<T>(string key)
        {
            object value;
            return m_Properties.TryGetValue(key, out value) ? (T)value : default(T);
        }

        public bool SetPass(int pass)
        {
            return false;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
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
            this.format = format;
            m_Pixels = new Color[width * height];
        }

        public FilterMode filterMode { get; set; }

        public TextureWrapMode wrapMode { get; set; }

        public TextureFormat format { get; private set; }

        public void SetPixel(int x, int y, Color color)
        {
            // This stub uses the coordinates directly as an array index, so an x past the row
            // lands in another row. Unity instead clamps or repeats out-of-range coordinates
            // according to wrapMode.
            m_Pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            // A colour array of the wrong length is cut short or partly copied in this stub; Unity
            // reports an error when the array is smaller than width times height.
            System.Array.Copy(colors, m_Pixels, System.Math.Min(colors.Length, m_Pixels.Length));
        }

        public Color32[] GetPixels32(int miplevel = 0)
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

        public Color GetPixel(int x, int y)
        {
            // This stub always clamps the coordinates; Unity clamps or repeats them according to
            // wrapMode.
            return m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }

        public Color[] GetPixels()
        {
            return (Color[])m_Pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            SetPixels(System.Array.ConvertAll(colors, c => (Color)c));
        }

        /// <summary>The colour at (u, v) in 0..1, blended from the four nearest pixels; outside it repeats or clamps.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            Color bottom = Color.Lerp(Wrapped(x0, y0), Wrapped(x0 + 1, y0), x - x0);
            Color top = Color.Lerp(Wrapped(x0, y0 + 1), Wrapped(x0 + 1, y0 + 1), x - x0);
            return Color.Lerp(bottom, top, y - y0);
        }

        private Color Wrapped(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
                return GetPixel(((x % width) + width) % width, ((y % height) + height) % height);
            return GetPixel(x, y);
        }

        /// <summary>Gives the texture a new size and format; its pixels are cleared.</summary>
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            m_Pixels = new Color[width * height];
            return true;
        }

        /// <summary>There is no image encoder here: the stand-in writes no image data.</summary>
        public byte[] EncodeToPNG()
        {
            return new byte[0];
        }
    }

    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4
    }
}
