// Stand-in for the Unity engine: Resources. Loads text assets from the Resources folder beside the build
// (a path without its extension, as Unity names it). Art is not decoded: an image or font file there (a blank
// placeholder) loads as an empty Texture2D or Font named after it, a sound file as an AudioClip. As in Unity, the
// case of the path's letters does not matter.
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
        private static readonly string[] SoundExtensions = { ".mp3" };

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
            string textFile = systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) ? Find(path, TextExtensions) : null;
            if (textFile != null)
                return new TextAsset(File.ReadAllBytes(textFile)) { name = name };
            if (systemTypeInstance.IsAssignableFrom(typeof(Texture2D)) && Find(path, ImageExtensions) != null)
                return new Texture2D(0, 0) { name = name };
            if (systemTypeInstance.IsAssignableFrom(typeof(Font)) && Find(path, FontExtensions) != null)
                return new Font { name = name };
            if (systemTypeInstance.IsAssignableFrom(typeof(AudioClip)) && Find(path, SoundExtensions) != null)
                return new AudioClip { name = name };
            return null;
        }

        private static string Find(string path, string[] extensions)
        {
            return extensions.Select(ext => FindIgnoringCase(path + ext)).FirstOrDefault(found => found != null);
        }

        private static string FindIgnoringCase(string path)
        {
            string found = Path.Combine(Folder, path);
            if (File.Exists(found)) return found;
            found = Folder;
            foreach (string part in path.Split('/'))
            {
                if (!Directory.Exists(found)) return null;
                found = Directory.EnumerateFileSystemEntries(found).FirstOrDefault(entry => string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase));
                if (found == null) return null;
            }
            return File.Exists(found) ? found : null;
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
