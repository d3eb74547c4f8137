/*
 * Provides static helpers shared across the app: logging front ends, cached settings and runtime
 * feature flags, command-line and web-player query parameters, file and directory I/O, reflection
 * over types, object cloning and value formatting. Every field is static, so this state is shared
 * by all callers. InitCachedSettings must run before the settings, GUI-debug and runtime-flag
 * accessors: it loads dialogSettings and then aligns GsRuntimeFlags with their groups through
 * SyncRuntimeFlags. ParseQueryParams likewise fills the dictionary that GetCachedValue and the
 * web-player branch of IsBatchMode read. Logging calls pass through prepareTraceMessage and then
 * Unity's Debug.Log, LogWarning or LogError; plain traces are gated by isTrace and category traces
 * by logCategories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;

namespace Core
{
    using System.Diagnostics;
    using Type = System.Type;
    using ArgumentException = System.ArgumentException;
    using AppDomain = System.AppDomain;
    using Array = System.Array;
    using Exception = System.Exception;
    using MemberInfo = System.Reflection.MemberInfo;
    using Stream = System.IO.Stream;
    using MemoryStream = System.IO.MemoryStream;
    
    using System.IO;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Text;
    using System.Reflection;
    using System.Text.RegularExpressions;

    using App.Serialization;
    using Bitwise;
    using FileStream = System.IO.FileStream;
    using FileSystemInfo = System.IO.FileSystemInfo;
    using FileAccess = System.IO.FileAccess;
    using FileShare = System.IO.FileShare;
    using ASCIIEncoding = System.Text.ASCIIEncoding;
    using StringReader = System.IO.StringReader;

    /// <summary>
    /// Holds no instance state; every member is static, so values set here last for the whole app
    /// domain.
    /// </summary>
    public class Globals {
        public delegate string TextProvider();
        public static Globals.TextProvider CurrentProvider;
        public static bool LoggingEnabled;
        public static string CustomText;
        public static bool IsInitialized;
        public static string[] InvalidBundles;
        /// <summary>
        /// The suffix index equals the power of 1024 that FormatByteSize picks; index 0 is plain
        /// bytes.
        /// </summary>
        private static readonly string[] SizeSuffixes = { "B", "kB", "MB", "GB", "TB", "PB" };
        public static Predicate<string> PathFilter;
        /// <summary>
        /// Filled only by ParseQueryParams in the web player and read by GetCachedValue; it stays
        /// empty on other platforms.
        /// </summary>
        private static Dictionary<string, string> queryParams = new Dictionary<string, string>();

        private static MagicBuildTarget? cachedBuildTarget;

        /// <summary>
        /// Per-category switch for TraceCategoryMessage; only DEFAULT starts enabled, and a
        /// category missing from the table counts as disabled.
        /// </summary>
        private static Dictionary<LogCat, bool> logCategories = new Dictionary<LogCat, bool>{ {LogCat.DEFAULT, true} };

        private static bool debugEnabled;
        private static bool forceEnabled;
        /// <summary>
        /// Created on the first GetConfigStore call and reused afterwards.
        /// </summary>
        private static ConfigStore configStore;
        /// <summary>
        /// Set by InitCachedSettings; it stays null until then, and also stays null when loading
        /// fails.
        /// </summary>
        private static XmlLocalSettingsDialogApp dialogSettings;

        public static float AppTime() {
            return RootNode.AppTime;
        }
        public static float AppTimeFocused() {
            return RootNode.AppTimeFocused;
        }
        public static bool IsMacPlatform() {
            return UnityEngine.Application.platform == RuntimePlatform.OSXEditor || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer;
        }
        public static MagicBuildTarget AndroidBuildTarget() {
            return MagicBuildTarget.Android;
        }
        /// <summary>
        /// Falls back to the temporary cache path only when persistentDataPath is null; an empty
        /// string is returned as is.
        /// </summary>
        public static string GetDataPath() {
            var strResult = null as string;
            strResult = UnityEngine.Application.persistentDataPath ?? UnityEngine.Application.temporaryCachePath;
            return strResult;
        }
        /// <summary>
        /// Requires a successful InitCachedSettings; while dialogSettings is null, this and the
        /// other Gui and Hud accessors throw a NullReferenceException.
        /// </summary>
        public static bool GuiDebugBorderEnabled() {
            return GetDialogSettings().GsGuiDebugBorder;
        }
        public static bool GuiDebugTextEnabled() {
            return GetDialogSettings().GsGuiDebugText;
        }
        public static bool GuiHidden() {
            return GetDialogSettings().GsGuiHide;
        }
        /// <summary>
        /// Creates the store lazily on the first call; later calls return the same instance.
        /// </summary>
        public static ConfigStore GetConfigStore() {
            var result = configStore;
            if (result != null)
                return result;
            return configStore = new ConfigStore();
        }
        public static bool HudDebugBorderEnabled() {
            return GetDialogSettings().GsHudDebugBorder;
        }
        /// <summary>
        /// The id is made once and stored in PlayerPrefs under "InstallationId"; later calls return
        /// the stored value. The 16 GUID bytes become 32 uppercase hex characters, two per byte.
        /// They follow ToByteArray order, which differs from the GUID's usual string form in its
        /// first fields.
        /// </summary>
        public static string GetInstallationId() {
            var installationId = UnityEngine.PlayerPrefs.GetString("InstallationId", null);
            if (string.IsNullOrEmpty(installationId)) {
                var guid = Guid.NewGuid();
                var bytes = guid.ToByteArray();
                installationId = string.Empty;
                for (int num = 0; num < bytes.Length; num++)
                    installationId += bytes[num].ToString("X2");
                UnityEngine.PlayerPrefs.SetString("InstallationId", installationId);
            }
            return installationId;
        }
        /// <summary>
        /// In the web player the answer comes from the query parameters, so ParseQueryParams must
        /// have run first. Elsewhere it looks for an argument exactly equal to "-batchmode".
        /// </summary>
        public static bool IsBatchMode() {
            if (UnityEngine.Application.isWebPlayer)
                return GetCachedValue("batchmode") == "1";
            var commandLineArgs = GetCommandLineArgs();
            if (commandLineArgs != null && commandLineArgs.Length > 0)
                return commandLineArgs.Any(IsBatchModeArg);
            return false;
        }
        internal static string[] GetCommandLineArgs() {
            return Environment.GetCommandLineArgs();
        }
        /// <summary>
        /// Returns null instead of throwing when settings were never loaded; the runtime-flag
        /// helpers rely on this null to detect a missing InitCachedSettings.
        /// </summary>
        public static XmlLocalSettingsApp GetSettings() {
            var current = GetDialogSettings();
            if (current != null)
                return current.Settings;
            return null;
        }
        public static XmlLocalSettingsDialogApp GetDialogSettings() {
            return dialogSettings;
        }
        public static float RealtimeSinceStartup() {
            return RootNode.RealtimeSinceStartup;
        }

        /// <summary>
        /// Passes a false condition to AssertWithMessage, so it always logs description as an
        /// error.
        /// </summary>
        public static void AssertFail(string description) {
            AssertWithMessage(false, description);
        }
        [AssertionMethod]
        public static void Assert(bool pred) { }
        public static void NoOp() {
        }

        /// <summary>
        /// A false condition only logs description at error level in the DEFAULT category; nothing
        /// is thrown, so execution continues past a failed assertion.
        /// </summary>
        [AssertionMethod]
        public static void AssertWithMessage(bool condition, string description) {
            if (!condition)
                traceError(LogCat.DEFAULT, description, null, null);
        }
        public static string DecodeBytes(byte[] bytes) {
            var bytes1 = new byte[bytes.Length];
            DigestUtil.ComputeDigestAlt(out bytes1, bytes, bytes.Length);
            return Digester.A(bytes1);
        }
        /// <summary>
        /// Deep-copies source by a BinaryFormatter round trip through an in-memory stream. The
        /// serializable check looks at the static type T, not at the runtime type, and every object
        /// reachable from source must itself be serializable or Serialize throws. A null source
        /// returns default(T) without touching the formatter.
        /// </summary>
        public static T CloneSerializable<T>(T source) {
            if (!typeof(T).IsSerializable) {
                throw new ArgumentException("The type must be serializable.", "source");
            } else if (object.ReferenceEquals(source, null)) {
                return default(T);
            } else {
                IFormatter formatter = new BinaryFormatter();
                Stream stream = new MemoryStream();
                Stream stream2 = stream;
                try {
                    formatter.Serialize(stream, source);
                    stream.Seek(0L, SeekOrigin.Begin);
                    return (T)formatter.Deserialize(stream);
                } finally {
                    if (stream2 != null) {
                        ((IDisposable)stream2).Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Converts HSV to an opaque RGB Color, with hue in degrees and saturation and value
        /// expected in 0..1. The sector is floor(hue/60) mod 6, and f is the fraction within that
        /// sector. Example: hue 90, s 1, v 1 gives sector 1, f 0.5, p 0, q 0.5, t 0.5, which yields
        /// (0.5, 1, 0). Hue 360 wraps to sector 0 and gives red.
        /// </summary>
        public static Color HsvToColor(float hue, float saturation, float value) {
            var abed = (int)Mathf.Floor(hue / 60f) % 6;
            var f = hue / 60f - Mathf.Floor(hue / 60f);
            var p = value * (1f - saturation);
            var q = value * (1f - f * saturation);
            var t = value * (1f - (1f - f) * saturation);
            // A negative hue gives a negative remainder; for example, hue -30 yields sector -1,
            // which falls to the default branch.
            switch (abed) {
                case 0:
                    return new Color(value, t, p);
                case 1:
                    return new Color(q, value, p);
                case 2:
                    return new Color(p, value, t);
                case 3:
                    return new Color(p, q, value);
                case 4:
                    return new Color(t, p, value);
                default:
                    return new Color(value, p, q);
            }
        }
        /// <summary>
        /// Creates every missing ancestor first, from the root down, and then the directory itself;
        /// an existing directory is left untouched.
        /// </summary>
        public static void EnsureDirectoryPath(string path) {
            CreateDirectoryRecursive(new DirectoryInfo(path));
        }
        /// <summary>
        /// GameObject.Find only sees active objects, and GetComponentInChildren also checks the
        /// found object itself. Returns the listener it changed, or null when the object or the
        /// listener was not found.
        /// </summary>
        public static AudioListener SetAudioListenerEnabled(string objName, bool active) {
            var child = GameObject.Find(objName);
            if (child != null) {
                var childAudioListener = child.GetComponentInChildren<AudioListener>();
                if (childAudioListener != null) {
                    childAudioListener.enabled = active;
                    return childAudioListener;
                }
            }
            return null;
        }
        public static void SetLogCategoryEnabled(LogCat name, bool value) { logCategories[name] = value; }
        /// <summary>
        /// Compares logcat with the enum member names, case-sensitively. The first match is set and
        /// the method returns; with no match a warning is logged and nothing changes.
        /// </summary>
        public static void EnableLogging(string logcat, bool value) {
            LogCat[] values = (LogCat[])Enum.GetValues(typeof(LogCat));
            foreach (LogCat current in values) {
                if (current.ToString().Equals(logcat)) {
                    Globals.SetLogCategoryEnabled(current, value);
                    return;
                }
            }
            Globals.WarnMessage("EnableLogging: no match found for logCat " + logcat, null);
        }
        /// <summary>
        /// Delegates to EncryptAsciiString, so any non-ASCII character is replaced during encoding;
        /// EncryptUtf8String keeps such text.
        /// </summary>
        public static string EncryptString(string encryptedString) {
            return Globals.EncryptAsciiString(encryptedString);
        }
        /// <summary>
        /// Runs the encrypt helpers' steps in reverse order: Base64 decode, Cipher.DecryptBytes,
        /// then UTF-8 decode. Null or empty input gives an empty string. Invalid Base64 makes
        /// Convert.FromBase64String throw FormatException, which is not caught here.
        /// </summary>
        public static string DecryptString(string encryptedString) {
            if (!string.IsNullOrEmpty(encryptedString)) {
                var inArray = Convert.FromBase64String(encryptedString);
                var cipher = new Cipher(new byte[24] /* key placeholder */);
                var bytes = cipher.DecryptBytes(inArray, 0);
                var result = System.Text.Encoding.UTF8.GetString(bytes);
                return result;
            } else {
                return string.Empty;
            }
        }
        /// <summary>
        /// Null or empty input returns an empty string, and DecryptString maps empty back to empty.
        /// ASCIIEncoding turns characters outside 0..127 into '?' before they reach the cipher.
        /// </summary>
        public static string EncryptAsciiString(string decryptedString) {
            if (string.IsNullOrEmpty(decryptedString)) {
                return string.Empty;
            }
            var cipher = new Cipher(new byte[24] /* key placeholder */);
            return Convert.ToBase64String(cipher.EncryptBytes(new ASCIIEncoding().GetBytes(decryptedString), 0));
        }
        /// <summary>
        /// Same pipeline as EncryptAsciiString, but with UTF-8 bytes, so non-ASCII characters reach
        /// the cipher intact; DecryptString also decodes with UTF-8.
        /// </summary>
        public static string EncryptUtf8String(string decryptedString) {
            if (string.IsNullOrEmpty(decryptedString)) {
                return string.Empty;
            }
            var cipher = new Cipher(new byte[24] /* key placeholder */);
            return Convert.ToBase64String(cipher.EncryptBytes(System.Text.Encoding.UTF8.GetBytes(decryptedString), 0));
        }
        /// <summary>
        /// Creates the destination's parent directory first. A separator index above zero is
        /// required, so a bare file name or a path like "/file" skips directory creation. Example:
        /// "out/sub/a.txt" creates "out/sub". With overwrite false, an existing destination makes
        /// File.Copy throw.
        /// </summary>
        public static void CopyFileCreatingDirectory(string sourceFileName, string destFileName, bool overwrite) {
            int num = destFileName.LastIndexOfAny(new char[]
            {
                '/',
                '\\'
            });
            if (num > 0) {
                string path = destFileName.Remove(num);
                Directory.CreateDirectory(path);
            }
            System.IO.File.Copy(sourceFileName, destFileName, overwrite);
        }
        /// <summary>
        /// Builds the parent directory through EnsureDirectoryPath and never overwrites: an
        /// existing dest makes File.Copy throw IOException.
        /// </summary>
        public static void CopyFile(string source, string dest) {
            var directory = Globals.GetParentDirectory(dest);
            if (directory.Length > 0) Globals.EnsureDirectoryPath(directory);
            System.IO.File.Copy(source, dest);
        }
        public static bool FileExists(string path) {
            var result = System.IO.File.Exists(path);
            return result;
        }
        /// <summary>
        /// Unity's overloaded != treats a destroyed GameObject as null too, so such an object
        /// yields an empty list rather than an exception.
        /// </summary>
        public static List<T> GetComponentsInChildrenList<T>(GameObject go) where T : ControlNode {
            if (!(go != null))
                return new List<T>();
            return go.GetComponentsInChildren<T>().ToList<T>();
        }
        /// <summary>
        /// Walks from currentType up through each BaseType, collecting the fields declared at each
        /// level. This includes private base-class fields, which a single GetFields call on the
        /// derived type would not return. Recursion ends when BaseType is null, past System.Object,
        /// and Union drops duplicates.
        /// </summary>
        public static IEnumerable<FieldInfo> GetAllFields(Type currentType) {
            return (currentType == null) ?
                Enumerable.Empty<FieldInfo>() :
                currentType.GetFields(
                    BindingFlags.DeclaredOnly
                  | BindingFlags.Instance
                  | BindingFlags.Public
                  | BindingFlags.NonPublic)
                .Union(GetAllFields(currentType.BaseType));
        }
        /// <summary>
        /// Returns null for a missing key; values exist only after ParseQueryParams has run in the
        /// web player.
        /// </summary>
        public static string GetCachedValue(string key) {
            string text;
            return !queryParams.TryGetValue(key, out text) ? null : text;
        }
        /// <summary>
        /// Scans arguments of the form key=value and returns the first match. An argument must
        /// split into exactly two parts, so "name=a=b" never matches, and keys compare
        /// case-sensitively. Example: with "level=3" present, key "level" returns "3".
        /// </summary>
        public static string GetCommandLineValue(string key) {
            var commandLineArgs = GetCommandLineArgs();
            if (commandLineArgs == null) return null;
            foreach (var text in commandLineArgs) {
                var array = text.Split('=');
                if (array.Length == 2 && array[0].Equals(key)) {
                    return array[1];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns everything before the last '/' or '\'. Example: "a/b/c.txt" gives "a/b", while
        /// "c.txt" and "/c.txt" give an empty string, which callers treat as no directory to
        /// create.
        /// </summary>
        public static string GetParentDirectory(string path) {
            int num = path.LastIndexOfAny(new char[]
            {
                '/',
                '\\'
            });
            return (num <= 0) ? string.Empty : path.Remove(num);
        }
        /// <summary>
        /// Lists files under path with separators normalised to '/'. A missing directory is
        /// reported as an error and yields an empty list. With dirOnly true, only files directly in
        /// path are returned; otherwise subdirectories are searched recursively. The Select is
        /// lazy, so the replacement runs as the result is enumerated.
        /// </summary>
        public static IEnumerable<string> GetDirectoryContent2(string path, bool dirOnly = false) {
            if (!Directory.Exists(path)) {
                Globals.ReportError("GetDirectoryContent(" + path + "): Directory does not exist!", null);
                return new List<string>();
            }
            IEnumerable<string> source = Globals.CollectFiles(path, dirOnly);
            // The (string, int) shape matches Select's index overload; the index is ignored.
            var func = new Func<string, int, string>(NormalizePathSeparators);
            return source.Select(func);
        }
        /// <summary>
        /// Picks the most derived type in pool that is assignable to ancestor, and keeps ancestor
        /// when none is found. A candidate replaces the current pick only when it derives from it;
        /// an unrelated sibling leaves the pick unchanged, so among siblings the first one found
        /// wins. Example: with B : A and C : B, pool [A, C, B] moves the pick from A to C, then
        /// skips B because B does not derive from C.
        /// </summary>
        public static Type ResolveLeafType(Type ancestor, IEnumerable<Type> pool, bool onDuplicateWarn) {
            Type type = ancestor;
            foreach (var current in pool.Where(ancestor.IsAssignableFrom)) {
                if (type.IsAssignableFrom(current)) {
                    type = current;
                }
                else if (onDuplicateWarn && !current.IsAssignableFrom(type))
                    string.Format("GetLeafType<{0}>: multiple possible types found: {1}, {2}", ancestor.Name, type.Name, current.Name);
            }
            return type;
        }
        /// <summary>
        /// Searches only ancestor's own assembly; Assembly.GetTypes throws
        /// ReflectionTypeLoadException when some of its types cannot be loaded.
        /// </summary>
        public static Type GetLeafTypeFromAssembly(Type ancestor) {
            return Globals.ResolveLeafType(ancestor, ancestor.Assembly.GetTypes(), true);
        }
        /// <summary>
        /// Chooses the power of 1024 as floor(log n / log 1024) and rounds the scaled value to one
        /// decimal. Example: 1536 gives power 1 and 1.5, so "1.5kB". Zero and negative input use
        /// power 0, for example "0B", and int.MaxValue reaches at most GB. The number is formatted
        /// with the current culture.
        /// </summary>
        public static string FormatByteSize(int byteLength) {
            var num = (byteLength > 0) ? Convert.ToInt32(Math.Floor(Math.Log((double)byteLength) / Math.Log(1024.0))) : 0;
            double value = Math.Round((double)byteLength / Math.Pow(1024.0, (double)num), 1);
            return value + Globals.SizeSuffixes[num];
        }
        public static void SetDebugEnabled(bool enable) {
            Globals.debugEnabled = enable;
        }
        public static void SetForceEnabled(bool enable) {
            Globals.forceEnabled = enable;
        }
        /// <summary>
        /// Needs an exact, case-sensitive match, and returns false in the web player without
        /// reading arguments.
        /// </summary>
        public static bool HasCommandLineArg(string argument) {
            if (UnityEngine.Application.isWebPlayer) return false;
            var commandLineArgs = Globals.GetCommandLineArgs();
            if (commandLineArgs == null) return false;
            return commandLineArgs.Any(s => s.Equals(argument));
        }
        /// <summary>
        /// Reads two hex digits at each even index. Example: "0aFF" gives {0x0A, 0xFF}. An
        /// odd-length string makes the last Substring throw ArgumentOutOfRangeException, and a
        /// non-hex digit makes Convert.ToByte throw FormatException.
        /// </summary>
        public static byte[] HexToBytes(string str) {
            var range = Enumerable.Range(0, str.Length).Where(Globals.IsEven);
            return range.Select(i => Convert.ToByte(str.Substring(i, 2), 16)).ToArray();
        }
        /// <summary>
        /// Must run before the settings, GUI-debug and runtime-flag helpers. If loading fails, it
        /// reports an error and returns, leaving InvalidBundles and the flags as they were.
        /// Otherwise it sets LogHistory from a runtime flag, fills InvalidBundles from the
        /// configured string and then aligns the flags through SyncRuntimeFlags.
        /// </summary>
        public static void InitCachedSettings() {
            Globals.dialogSettings = SettingsLoader.Get<XmlLocalSettingsDialogApp>();
            if (Globals.dialogSettings == null) {
                ReportError("Global.InitCachedSettings: could not load XmlLocalSettingsApp", null);
                return;
            }
            LogHistory.isEnabled = IsRuntimeFlagEnabled(FeatureFlags.aif);
            if (!string.IsNullOrEmpty(Globals.dialogSettings.GsSimulateInvalidBundles)) {
                // "\w*" also matches the empty string at each separator and at the end, so "a,b"
                // yields four entries: "a", "", "b", "".
                var matchCollection = Regex.Matches(Globals.dialogSettings.GsSimulateInvalidBundles, "\\w*");
                Globals.InvalidBundles = new string[matchCollection.Count];
                for (var i = 0; i < matchCollection.Count; ++i)
                    Globals.InvalidBundles[i] = matchCollection[i].Value;
            } else {
                Globals.InvalidBundles = null;
            }
            SyncRuntimeFlags();
        }
        /// <summary>
        /// Parses only in the web player; elsewhere it returns without clearing. Takes the part of
        /// Application.srcValue after the first '?', splits it on '&amp;' and splits each pair at
        /// its first '='. Example: "?a=1&amp;b=x=y" gives a → "1" and b → "x=y". A pair without '='
        /// is logged through AssertFail and skipped, and a repeated key makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public static void ParseQueryParams() {
            if (!UnityEngine.Application.isWebPlayer) {
                return;
            }
            queryParams.Clear();
            var num = UnityEngine.Application.srcValue.IndexOf('?');
            if (num < 0) {
                return;
            }
            var value = UnityEngine.Application.srcValue.Substring(num + 1);
            var array = value.Split('&');
            for (var i = 0; i < array.Length; i++) {
                var value2 = array[i];
                num = value2.IndexOf('=');
                if (num < 0) {
                    AssertFail("could not parse Application.srcValue, tuple '" + value2 + "'");
                } else {
                    var key = value2.Substring(0, num);
                    var value3 = value2.Substring(num + 1);
                    queryParams.Add(key, value3);
                }
            }
        }
        /// <summary>
        /// Requires loaded settings. Stops with an error when GsRuntimeGroups or RuntimeFlagsGroup
        /// is null, or when an existing GsRuntimeFlags differs in length from RuntimeFlagsGroup. A
        /// null GsRuntimeFlags is then allocated with RuntimeFlagsGroup's length, all false.
        /// </summary>
        static private void SyncRuntimeFlags() {
            if (GetSettings().GsRuntimeGroups == null || GetSettings().RuntimeFlagsGroup == null || GetSettings().GsRuntimeFlags != null && (GetSettings().GsRuntimeFlags.Length != GetSettings().RuntimeFlagsGroup.Length)) {
                ReportError(string.Format("cached settings out of date, open/focus the build dialog for automatic synchronization ({0}, {1}, {2})",
                    (GetSettings().GsRuntimeGroups != null) ? GetSettings().GsRuntimeGroups.ToString() : "null",
                    (GetSettings().RuntimeFlagsGroup != null) ? GetSettings().RuntimeFlagsGroup.Length.ToString() : "null",
                    (GetSettings().GsRuntimeFlags != null) ? GetSettings().GsRuntimeFlags.Length.ToString() : "null"), null);
                return;
            }
            if (GetSettings().GsRuntimeFlags == null) GetSettings().GsRuntimeFlags = new bool[GetSettings().RuntimeFlagsGroup.Length];
            // Each flag i belongs to group RuntimeFlagsGroup[i], and that group's mode in
            // GsRuntimeGroups decides its value. The aFb case sets the flag true, the aFC case
            // sets it false, and any other mode keeps the current value. A group index beyond
            // GsRuntimeGroups reports an error for that flag, and the loop goes on.
            for (var i = 0; i < GetSettings().GsRuntimeFlags.Length; i++) {
                var group = GetSettings().RuntimeFlagsGroup[i];
                if (GetSettings().GsRuntimeGroups.Length > group) switch ((RuntimeGroupMode)GetSettings().GsRuntimeGroups[group]) {
                        case RuntimeGroupMode.aFb:
                            GetSettings().GsRuntimeFlags[i] = true; break;
                        case RuntimeGroupMode.aFC:
                            GetSettings().GsRuntimeFlags[i] = false; break;
                    }
                else ReportError("cached settings out of date, open/focus the build dialog for automatic synchronization (groupIdx > RuntimeGroups.Length)", null);
            }
        }
        /// <summary>
        /// Uses the flag's numeric value as the array index. Without loaded settings it logs
        /// through AssertFail and returns false; a null array or an index past the end also returns
        /// false.
        /// </summary>
        public static bool IsRuntimeFlagEnabled(FeatureFlags flag) {
            if (GetSettings() == null) {
                AssertFail("Global.IsEnabled called without prior Global.InitCachedSettings");
                return false;
            }
            var index = (int)flag;
            if (GetSettings().GsRuntimeFlags == null || GetSettings().GsRuntimeFlags.Length <= index)
                return false;
            return GetSettings().GsRuntimeFlags[index];
        }

        /// <summary>
        /// True when the aiM runtime flag is set; otherwise returns the value last given to
        /// SetForceEnabled.
        /// </summary>
        public static bool IsForceEnabled() {
            if (IsRuntimeFlagEnabled(FeatureFlags.aiM))
                return true;
            return forceEnabled;
        }
        public static bool IsDebugEnabled() {
            return debugEnabled;
        }
        
        public static void LogDefault(string text) {
            LogCategoryTrace(LogCat.DEFAULT, text);
        }
        /// <summary>
        /// An empty tag drops the "tag=" prefix, so only the formatted value is logged.
        /// </summary>
        public static void LogValue(object value) {
            LogCategoryTrace(LogCat.DEFAULT, FormatKeyValue(string.Empty, value));
        }

        /// <summary>
        /// Both branches end in trace(LogCat, string, Object), which returns at once while
        /// isTrace() is false.
        /// </summary>
        public static void LogCategoryTrace(LogCat logCat, string text) {
            if ((LogCat.DEFAULT).Equals(logCat)) {
                trace(text, null);
                return;
            }
            trace(logCat, text, null);
        }
        /// <summary>
        /// Logs the node tree depth-first, one line per node: its type name prefixed by one '-' per
        /// level. A null pNode starts at the root. Example: "Root", then "-Child", then "--Leaf".
        /// Output goes through TraceMessage, so it passes the isTrace gate.
        /// </summary>
        public static void DumpControlTree(ControlNode pNode = null, int pIndent = 0) {
            if (pNode == null) pNode = ControlNode.GetRoot();
            var stringBuilder = new StringBuilder();
            for (var i = 0; i < pIndent; i++) {
                stringBuilder.Append("-");
            }
            stringBuilder.Append(pNode.GetType().Name);
            TraceMessage(stringBuilder.ToString(), null);
            foreach (var current in pNode.ChildList) {
                DumpControlTree(current, pIndent + 1);
            }
        }
        /// <summary>
        /// Marked Conditional, so calls to it, argument expressions included, are omitted from
        /// builds where UNITY_EDITOR is not defined.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void TraceEditorMessage(string message, UnityEngine.Object sender = null) { }
        public static void ReportError(string error, UnityEngine.Object sender = null) {
            traceError(LogCat.DEFAULT, error, null, sender);
        }
        public static void ReportErrorCategory(LogCat logCat, string error, UnityEngine.Object sender = null) {
            traceError(logCat, error, null, sender);
        }
        public static void ReportException(string error, Exception exception, UnityEngine.Object sender = null) {
            traceError(LogCat.DEFAULT, error, exception, sender);
        }
        /// <summary>
        /// Gates the plain trace methods and is an extra pass condition in TraceCategoryMessage. It
        /// returns false, so those trace paths log nothing, and category messages depend only on
        /// logCategories.
        /// </summary>
        public static bool isTrace() {
            return false;
        }
        public static void trace(LogCat logCat, string text) {
            trace(logCat, text, null);
        }
        public static void trace(string text, UnityEngine.Object unityObject = null) {
            trace(LogCat.DEFAULT, text, unityObject);
        }
        /// <summary>
        /// Returns before formatting while isTrace() is false, so no string is built for a
        /// suppressed message.
        /// </summary>
        public static void trace(LogCat logCat, string text, UnityEngine.Object unityObject = null) {
            if (!isTrace()) return;
            var finalString = prepareTraceMessage(logCat, text, null);
            UnityEngine.Debug.Log(finalString, unityObject);
        }
        public static void traceWarning(string text, UnityEngine.Object unityObject = null) {
            traceWarning(LogCat.DEFAULT, text, unityObject);
        }
        /// <summary>
        /// Warnings and errors are not gated by isTrace or by the category table.
        /// </summary>
        public static void traceWarning(LogCat logCat, string text, UnityEngine.Object unityObject = null) {
            var finalString = prepareTraceMessage(logCat, text, null);
            UnityEngine.Debug.LogWarning(finalString, unityObject);
        }
        public static void traceError(string text, UnityEngine.Object unityObject = null) {
            traceError(LogCat.DEFAULT, text, null, unityObject);
        }
        public static void traceError(LogCat logCat, string text, UnityEngine.Object unityObject = null) {
            traceError(logCat, text, null, unityObject);
        }
        public static void traceError(string text, Exception exception, UnityEngine.Object unityObject = null) {
            traceError(LogCat.DEFAULT, text, exception, unityObject);
        }
        /// <summary>
        /// Every traceError overload lands here; exception may be null, in which case only the
        /// prefixed text is logged.
        /// </summary>
        public static void traceError(LogCat logcat, string text, Exception exception, UnityEngine.Object unityObject = null) {
            var finalString = prepareTraceMessage(logcat, text, exception);
            UnityEngine.Debug.LogError(finalString, unityObject);
        }
        public static void TraceMessage(string text, UnityEngine.Object unityObject = null) {
            trace(LogCat.DEFAULT, text, unityObject);
        }
        /// <summary>
        /// Logs when tracing is on or the category is enabled in logCategories; apart from DEFAULT,
        /// a category never passed to SetLogCategoryEnabled counts as off.
        /// </summary>
        public static void TraceCategoryMessage(LogCat logCat, string text, UnityEngine.Object unityObject = null) {
            bool categoryEnabled;
            if (isTrace() || logCategories.TryGetValue(logCat, out categoryEnabled) && categoryEnabled) {
                var finalString = prepareTraceMessage(logCat, text, null);
                UnityEngine.Debug.Log(finalString, unityObject);
            }
        }
        public static void WarnMessage(string text, UnityEngine.Object unityObject = null) {
            traceWarning(LogCat.DEFAULT, text, unityObject);
        }
        /// <summary>
        /// Ignores the category table and always logs.
        /// </summary>
        public static void WarnCategoryMessage(LogCat logCat, string text, UnityEngine.Object unityObject = null) {
            var finalString = prepareTraceMessage(logCat, text, null);
            UnityEngine.Debug.LogWarning(finalString, unityObject);
        }
        /// <summary>
        /// Shifts C#'s sign-following remainder into 0..m-1 for positive m. Example: val -1 and m 5
        /// give -1, then 4. An m of zero throws DivideByZeroException.
        /// </summary>
        public static int PositiveModulo(int val, int m) {
            var num = val % m;
            if (num < 0) num += m;
            return num;
        }
        public static bool TryParseEnum<T>(string text, ref T value) {
            return Globals.TryParseEnumIgnoringCase<T>(text, ref value, false);
        }
        /// <summary>
        /// Enum.Parse also accepts numeric strings and comma-separated names. Any failure,
        /// including a T that is not an enum, returns false and leaves value unchanged.
        /// </summary>
        public static bool TryParseEnumIgnoringCase<T>(string text, ref T value, bool ignoreCase) {
            try {
                value = (T)Enum.Parse(typeof(T), text, ignoreCase);
                return true;
            } catch (Exception) {
                return false;
            }
        }
        /// <summary>
        /// Deep-copies through protobuf serialization; deserializing with value.GetType() keeps the
        /// runtime subtype rather than T.
        /// </summary>
        public static T CloneProtobuf<T>(T value) {
            using (var memoryStream = new MemoryStream()) {
                ProtoBuf.Serializer.Serialize<T>(memoryStream, value);
                memoryStream.Seek(0L, SeekOrigin.Begin);
                return (T)ProtoBuf.Meta.RuntimeTypeModel.Default.Deserialize(memoryStream, null, value.GetType());
            }
        }
        public static void QuitApplication() {
            UnityEngine.Application.Quit();
        }
        /// <summary>
        /// Returns null when the file is missing; FileInfo.Exists reflects the state when the
        /// FileInfo was last refreshed. Opens with FileShare.ReadWrite, so a file another process
        /// holds open for writing can still be read. Read may return fewer bytes than asked, so the
        /// loop runs until the buffer is full; if the stream ends early, the remaining bytes stay
        /// zero.
        /// </summary>
        public static byte[] ReadAllBytes(FileInfo f) {

            if (!f.Exists) return null;
            byte[] result;
            FileStream fileStream = null;
            try {
                fileStream = System.IO.File.Open(f.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                result = new byte[fileStream.Length];
                int i = 0;
                int num = result.Length;
                while (num > 0) {
                    int num2 = fileStream.Read(result, i, num);
                    if (num2 <= 0) {
                        break;
                    }
                    num -= num2;
                    i += num2;
                }
            } finally {
                if (fileStream != null) {
                    fileStream.Close();
                }
            }
            return result;
        }
        public static string ReadTextFile2(string path) {
            return Globals.ReadTextFileOrNull(path, true);
        }
        /// <summary>
        /// Paths under "Assets/Resources/" are loaded through Resources.Load after stripping that
        /// prefix and the extension; for example, "Assets/Resources/ui/menu.xml" becomes "ui/menu".
        /// Other paths are read from disk as text. Exceptions are reported only when trace is true,
        /// preferring the inner exception, while a missing TextAsset is reported regardless. Either
        /// failure yields null.
        /// </summary>
        public static string ReadTextFileOrNull(string path, bool trace) {
            try {
                if (path.StartsWith("Assets/Resources/")) {
                    var str = path.Substring("Assets/Resources/".Length);
                    var num = str.LastIndexOf('.');
                    // num > 0 keeps a name that starts with '.' from being cut to nothing.
                    if (num > 0) str = str.Remove(num);
                    var textAsset = UnityEngine.Resources.Load(str) as TextAsset;
                    if (textAsset == null) {
                        Globals.ReportError("ReadTextFile(" + path + "): could not load TextAsset", null);
                        return null;
                    }
                    using (var textReader = new StringReader(textAsset.text)) return textReader.ReadToEnd();
                }
                using (var f = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    // StreamReader honours a byte-order mark and otherwise reads UTF-8.
                    using (var r = new StreamReader(f)) return r.ReadToEnd();
                }
            } catch (Exception e) {
                if (trace) Globals.ReportException("Failed to load " + path, (e.InnerException ?? e), null);
                return null;
            }
        }

        /// <summary>
        /// Mirrors a rect vertically within the screen, converting between top-left and bottom-left
        /// origins. Example: Screen.height 600, y 100 and height 50 give y 450.
        /// </summary>
        public static Rect FlipRectY(Rect rect) {
            return new Rect(rect.x, Screen.height - (rect.y + rect.height), rect.width, rect.height);
        }
        /// <summary>
        /// Sets the active flag on the object and on every descendant individually, not only on the
        /// top object.
        /// </summary>
        public static void SetActiveRecursive(GameObject gameObject, bool active) {
            gameObject.SetActive(active);
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                Globals.SetActiveRecursive(gameObject.transform.GetChild(i).gameObject, active);
            }
        }
        /// <summary>
        /// Needs loaded settings, as IsRuntimeFlagEnabled does; an index past the end of the array
        /// is ignored silently.
        /// </summary>
        public static void SetRuntimeFlag(FeatureFlags flag, bool value) {
            if (GetSettings() == null) {
                AssertFail("Global.SetEnabled called without prior Global.InitCachedSettings");
                return;
            }
            var index = (int)flag;
            if (GetSettings().GsRuntimeFlags == null || GetSettings().GsRuntimeFlags.Length <= index)
                return;
            GetSettings().GsRuntimeFlags[index] = value;
        }
        /// <summary>
        /// Formats up to five levels deep. Example: tag "hp" and value 3 give "hp=3".
        /// </summary>
        public static string FormatKeyValue(string tag, object value) {
            return ((!string.IsNullOrEmpty(tag)) ? (tag + "=") : string.Empty) + Globals.FormatValue(value, 0, 5);
        }

        public static double ParseDouble(string text, double defaultValue) {
            try {
                return System.Convert.ToDouble(text);
            } catch (Exception) {
                return defaultValue;
            }
        }
        public static float ParseFloat(string text, float defaultValue) {
            try {
                return System.Convert.ToSingle(text);
            } catch (Exception) {
                return defaultValue;
            }
        }
        /// <summary>
        /// Convert.ToInt32 accepts only bases 2, 8, 10 and 16. Any other base throws
        /// ArgumentException, which is caught here, so defaultValue comes back. Example: "ff" with
        /// base 16 gives 255.
        /// </summary>
        public static int ParseInt(string text, int defaultValue, int fromBase = 10) {
            if (text == null) return defaultValue;
            try {
                return System.Convert.ToInt32(text, fromBase);
            } catch (Exception) {
                return defaultValue;
            }
        }
        public static long convertToLong(string text, long defaultValue) {
            if (text == null) return defaultValue;
            try {
                return System.Convert.ToInt64(text, 10);
            } catch (Exception) {
                return defaultValue;
            }
        }

        /// <summary>
        /// File.OpenWrite does not truncate, so when the file is longer than data, its bytes past
        /// data.Length remain. Missing directories are not created, and exceptions propagate to the
        /// caller.
        /// </summary>
        public static void WriteAllBytes(FileInfo fileInfo, byte[] data) {
            FileStream fileStream = null;
            try {
                fileStream = System.IO.File.OpenWrite(fileInfo.FullName);
                fileStream.Write(data, 0, data.Length);
            } finally {
                if (fileStream != null) {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Creates missing parent directories, then creates or truncates the file with
        /// FileMode.Create. Failures are reported through ReportException and not rethrown, so
        /// callers cannot tell whether the write succeeded.
        /// </summary>
        public static void WriteFile2(string path, byte[] data) {
            try {
                var dirName = Globals.GetParentDirectory(path);
                if (dirName.Length > 0) Globals.EnsureDirectoryPath(dirName);
                using (var fileStream = new FileStream(path, FileMode.Create)) {
                    fileStream.Write(data, 0, data.Length);
                }
            } catch (Exception e) {
                Globals.ReportException("WriteFile('" + path + "') failed", e);
            }
        }

        /// <summary>
        /// Builds a dotted path from the root down to transform. Example: World &gt; Player &gt;
        /// Head gives "World.Player.Head". Unity's implicit bool conversion ends the walk at a null
        /// or destroyed parent.
        /// </summary>
        public static string GetTransformPath(Transform transform) {
            if (transform == null)
                return string.Empty;
            var text = transform.name;
            var parent = transform.parent ? transform.parent.transform : null;
            while (parent) {
                transform = parent;
                text = transform.name + "." + text;
                parent = transform.parent ? transform.parent.transform : null;
            }



            return text;
        }
        /// <summary>
        /// Recurses to the topmost missing ancestor before creating anything, so directories are
        /// made from the root downward.
        /// </summary>
        private static void CreateDirectoryRecursive(DirectoryInfo dirInfo) {
            if (dirInfo.Exists) return;
            if (dirInfo.Parent != null) CreateDirectoryRecursive(dirInfo.Parent);
            dirInfo.Create();
        }

        /// <summary>
        /// Layout: seconds since startup with at least three integer digits and three decimals,
        /// then the category, the text and a newline, then the exception message and stack trace on
        /// their own lines. Example: 5.25 s, DEFAULT and "hi" give "005.250|DEFAULT|hi". The
        /// decimal separator follows the current culture.
        /// </summary>
        private static string prepareTraceMessage(LogCat logCat, string text, Exception exception) {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(RealtimeSinceStartup().ToString("000.000"));
            stringBuilder.Append("|");
            stringBuilder.Append(logCat.ToString());
            stringBuilder.Append("|");
            stringBuilder.Append(text);
            stringBuilder.AppendLine();
            if (exception != null) {
                stringBuilder.AppendLine(exception.Message);
                stringBuilder.AppendLine(exception.StackTrace);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Gathers the files in path, dropping any whose path contains ".svn". With dirOnly false
        /// it recurses into every subdirectory; files under a .svn folder are dropped because their
        /// full path contains that marker.
        /// </summary>
        private static IEnumerable<string> CollectFiles(string path, bool dirOnly) {
            var files = Directory.GetFiles(path);
            var list = files.Where(IsNotSvnPath).ToList<string>();
            if (dirOnly)
                return list;
            var directories = Directory.GetDirectories(path);
            foreach (var path2 in directories) {
                list.AddRange(CollectFiles(path2, dirOnly));
            }
            return list;
        }


        private static string GetPersistentDataPath() {
            return UnityEngine.Application.persistentDataPath;
        }

        /// <summary>
        /// Recursively renders a value for logging and prints "..." once iteration reaches
        /// maxDepth, which also bounds cyclic references. Arrays show element type, length and
        /// items, for example "Int32[3]{1, 2, 3}". Other ICollections show the full type name and
        /// count, and enums show their name. Types whose namespace does not start with "System"
        /// list their public fields as name=value; everything else falls back to ToString.
        /// </summary>
        private static string FormatValue(object value, int iteration, int maxDepth) {
            if (iteration == maxDepth)
                return "...";
            if (value == null)
                return "null";
            var type = value.GetType();
            var result = new StringBuilder();
            if (value is Array) {
                var arrayValue = value as Array;
                var elementType = type.GetElementType();
                Assert(elementType != null);
                result.Append(elementType.Name);
                result.Append("[" + arrayValue.Length + "]");
                result.Append("{");
                for (var i = 0; i < arrayValue.Length; i++) {
                    if (i != 0)
                        result.Append(", ");
                    var value2 = arrayValue.GetValue(i);
                    result.Append(FormatValue(value2, iteration + 1, maxDepth));
                }
                result.Append("}");
                return result.ToString();
            }
            if (value is System.Collections.ICollection) {
                var collection = (System.Collections.ICollection)value;
                result.Append(type.ToString());
                result.Append("[" + collection.Count + "]");
                result.Append("{");
                var flag = true;
                foreach (var obj in collection) {
                    if (!flag)
                        result.Append(", ");
                    flag = false;
                    result.Append(FormatValue(obj, iteration + 1, maxDepth));
                }
                result.Append("}");
                return result.ToString();
            }
            if (value is Enum) {
                return value.ToString();
            }
            // The prefix test also excludes namespaces such as "SystemX", and a null namespace
            // counts as a type to expand field by field.
            if (type.Namespace == null || !type.Namespace.StartsWith("System")) {
                result.Append(type.ToString());
                result.Append("{");
                var flag2 = true;
                var flags = type.GetFields();
                var funcModifier = new Func<FieldInfo, bool>(IsPublicField);
                foreach (var fieldInfo in flags.Where(funcModifier)) {
                    if (!flag2)
                        result.Append(", ");
                    flag2 = false;
                    result.Append(fieldInfo.Name + "=" + FormatValue(fieldInfo.GetValue(value), iteration + 1, maxDepth));
                }
                result.Append("}");
                return result.ToString();
            }
            return value.ToString();
        }
        private static bool IsBatchModeArg(string argument) {
            return argument.Equals("-batchmode");
        }
        private static string NormalizePathSeparators(string path, int s) {
            return path.Replace('\\', '/');
        }
        private static bool IsEven(int i) {
            return i % 2 == 0;
        }
        /// <summary>
        /// Contains matches ".svn" anywhere in the path, not only as a whole folder name.
        /// </summary>
        private static bool IsNotSvnPath(string fileOrDir) {
            return !fileOrDir.Contains(".svn");
        }
        private static bool IsPublicField(FieldInfo info) {
            return info.IsPublic;
        }
    }
}
