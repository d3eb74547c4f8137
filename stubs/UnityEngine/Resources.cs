// Stand-in for the Unity engine: Resources. Loads text assets from the Resources folder beside the build
// (a path without its extension, as Unity names it). Art is not decoded: an image or font file there (a blank
// placeholder) loads as an empty Texture2D or Font named after it.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".xml", ".txt", ".bytes", ".json", ".csv", "" };
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".tga" };
        private static readonly string[] FontExtensions = { ".ttf", ".otf" };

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
            if (string.IsNullOrEmpty(path)) return null;
            string name = Path.GetFileNameWithoutExtension(path);
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && Find(path, TextExtensions) != null)
                return new TextAsset(File.ReadAllBytes(Find(path, TextExtensions))) { name = name };
            if (systemTypeInstance.IsAssignableFrom(typeof(Texture2D)) && Find(path, ImageExtensions) != null)
                return new Texture2D(0, 0) { name = name };
            if (systemTypeInstance.IsAssignableFrom(typeof(Font)) && Find(path, FontExtensions) != null)
                return new Font { name = name };
            return null;
        }

        private static string Find(string path, string[] extensions)
        {
            return extensions.Select(ext => Path.Combine(Folder, path + ext)).FirstOrDefault(File.Exists);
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
