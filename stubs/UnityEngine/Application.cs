// Stand-in for the Unity engine: Application. Data paths are folders of this machine; Quit ends the frame
// loop; there are no scenes to load, so loading a level only unloads the objects of the current one.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_PersistentDataPath;

        /// <summary>The folder for saved data: MAGIC_PERSISTENT_DATA_PATH, else a folder in the user's data folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    s_PersistentDataPath = Environment.GetEnvironmentVariable("MAGIC_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(s_PersistentDataPath))
                        s_PersistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "MagicSki");
                    Directory.CreateDirectory(s_PersistentDataPath);
                }
                return s_PersistentDataPath;
            }
            // In Unity this property is read-only; here a set value is returned as given, without
            // creating the folder.
            set { s_PersistentDataPath = value; }
        }

        public static string temporaryCachePath { get { return Path.GetTempPath(); } }

        public static string dataPath { get { return AppContext.BaseDirectory; } }

        /// <summary>
        /// Settable here, read-only in Unity; the static constructor starts it as LinuxPlayer,
        /// which isWebPlayer reads.
        /// </summary>
        public static RuntimePlatform platform { get; set; }

        public static SystemLanguage systemLanguage { get; set; }

        public static bool isEditor { get { return false; } }

        public static bool isPlaying { get { return true; } }

        public static bool isWebPlayer { get { return platform == RuntimePlatform.WindowsWebPlayer || platform == RuntimePlatform.OSXWebPlayer; } }

        public static string srcValue { get { return string.Empty; } }

        public static string absoluteURL { get { return string.Empty; } }

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; }

        /// <summary>The last URL opened; the stand-in has no browser to open it in.</summary>
        public static string LastOpenedURL { get; private set; }

        static Application()
        {
            platform = RuntimePlatform.LinuxPlayer;
            systemLanguage = SystemLanguage.English;
        }

        public static void Quit()
        {
            FrameLoop.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
            Debug.Log("OpenURL: " + url);
        }

        public static void LoadLevel(string name)
        {
            FrameLoop.LoadScene();
        }

        /// <summary>
        /// Does nothing at all, whereas Unity adds the scene's objects alongside the current ones.
        /// </summary>
        public static void LoadLevelAdditive(string name)
        {
        }

        /// <summary>
        /// Unloads during the call and returns an operation already done, where Unity spreads the
        /// load over later frames.
        /// </summary>
        public static AsyncOperation LoadLevelAsync(string name)
        {
            LoadLevel(name);
            return new AsyncOperation();
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            return new AsyncOperation();
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        Unknown = 40
    }

    /// <summary>A level load or download in progress; the stand-in's finish at once.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }

        public float progress { get { return 1f; } }

    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }

        public static string deviceModel { get { return Environment.OSVersion.Platform.ToString(); } }

        public static int graphicsShaderLevel { get { return 30; } }

        public static bool supportsRenderTextures { get { return false; } }
    }

    public static class Handheld
    {
        public static void Vibrate()
        {
        }
    }
}
