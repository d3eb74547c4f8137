// Stand-in for the Unity engine: Resources. Loads text assets from the Resources folder beside the build
// (a path without its extension, as Unity names it); there is no other asset to load.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".xml", ".txt", ".bytes", ".json", ".csv", "" };

        /// <summary>The folder that Resources.Load reads; the Resources folder beside the build unless set.</summary>
        public static string Folder { get; set; }

        static Resources()
        {
            Folder = Path.Combine(AppContext.BaseDirectory, "Resources");
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path) || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            string file = TextExtensions.Select(ext => Path.Combine(Folder, path + ext)).FirstOrDefault(File.Exists);
            if (file == null) return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(path) };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text))
        {
        }

        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF'); } }

        public byte[] bytes { get { return m_Bytes; } }
    }
}
