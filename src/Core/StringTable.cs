/*
 * Keeps one static string table that loads serialized blocks from a bundle and answers lookups by
 * id. Lookups search only blocks whose attributes are compatible with the active attribute
 * dictionary, then any extra tables added through AddTable, in the order they were added. Found
 * text goes through ExpandReplacements, which substitutes bracketed keys recursively and rewrites
 * newline and numbered placeholder markers. Recreate swaps in a new instance but carries the
 * active attributes across. Several static members use the instance directly and need GetData,
 * GetInstance or Recreate to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using App.Serialization;

namespace Core
{
    public class StringTable : StringTableBase
    {
        private const string BundlePath = "Strings/Serialized.bytes";

        private const string AssetPath = "Assets/Strings/Serialized.bytes";

        private static StringTable instance;

        /// <summary>
        /// Once set, ToBytes returns without doing anything.
        /// </summary>
        private static bool liveStringsMerged;

        /// <summary>
        /// Fallback tables that FindValue searches in the order added, only after every compatible
        /// block misses.
        /// </summary>
        private List<StringTable2> additionalTables = new List<StringTable2>();

        /// <summary>
        /// Attribute name/value pairs that decide which blocks are compatible; GetString, Set and
        /// ClearStrings read and write this same dictionary.
        /// </summary>
        private Dictionary<string, string> activeAttributes = new Dictionary<string, string>();

        /// <summary>
        /// Private, so instances come only from Recreate; the base class loads the serialized table
        /// from the bundle path.
        /// </summary>
        private StringTable() => base.LoadFromBundle(BundlePath);

        public string LoadDefault() => Save(AssetPath);

        /// <summary>
        /// Calls Recreate, which replaces the static singleton, before the base save runs on this
        /// object, then returns path so LoadDefault can pass it on.
        /// </summary>
        public override string Save(string path)
        {
            Recreate();
            base.Save(path);
            return path;
        }

        /// <summary>
        /// Ignores a null table, and also drops the table when no instance exists yet, so the table
        /// must be created first.
        /// </summary>
        public static void AddTable(StringTable2 table)
        {
            if (table == null)
            {
                Globals.NoOp();
                return;
            }

            if (instance == null)
            {
                Globals.NoOp();
                return;
            }

            instance.additionalTables.Add(table);
        }

        /// <summary>
        /// Creates the singleton only if none exists; a second call asserts and returns false
        /// without replacing the existing instance.
        /// </summary>
        public static bool GetData()
        {
            if (instance != null)
            {
                Globals.AssertFail("StringTable.Create() called twice");
                return false;
            }

            Recreate();
            ToBytes();
            return true;
        }

        public static void ToBytes()
        {
            if (instance == null || liveStringsMerged)
            {
                return;
            }

            byte[] k = null;
            if (k != null)
            {
                StringTableData l = MagicSerializer.Deserialize<StringTableData>(k);
                if (l == null)
                {
                    Globals.ReportError("failed to deserialize LiveAssetsStrings.bytes", null);
                }
                else
                {
                    ((StringTableBase)GetInstance()).GetData().MergeBlocks(l.Blocks);
                    liveStringsMerged = true;
                }
            }
        }

        /// <summary>
        /// Clears only the reference, so the next Recreate starts with an empty attribute
        /// dictionary instead of inheriting the old one.
        /// </summary>
        public static void Destroy() => instance = null;

        /// <summary>
        /// Collects every key matching the regex from compatible blocks and expands each value; a
        /// key present in several compatible blocks appears once per block.
        /// </summary>
        public static List<KeyValuePair<string, string>> Load(string pattern)
        {
            Regex regex = new Regex(pattern);

            List<KeyValuePair<string, string>> list = instance.tableData.Blocks
                .Where((StringTableBlock block) => block.Attributes.IsCompatible(instance.activeAttributes))
                .Select((StringTableBlock block) => block.Values)
                .SelectMany((Dictionary<string, string> values) => values)
                .Where((KeyValuePair<string, string> entry) => regex.IsMatch(entry.Key))
                .ToList();

            // Each pass removes entry i and appends its expanded copy at the end, so the order
            // comes out reversed: [A,B,C] becomes [C',B',A'].
            for (int i = list.Count - 1;
                i >= 0;
                i--)
            {
                KeyValuePair<string, string> keyValuePair = list[i];
                string value = ExpandReplacements(keyValuePair.Value);
                list.RemoveAt(i);
                list.Add(new KeyValuePair<string, string>(keyValuePair.Key, value));
            }

            return list;
        }

        /// <summary>
        /// Returns, for each block, the value of its first attribute called name and drops blocks
        /// without one; outside standalone builds a missing instance is created first, otherwise
        /// null is returned.
        /// </summary>
        public static List<string> LoadFromBundle(string name)
        {
            if (instance == null && !PlatformSupport.IsStandalone())
            {
                Recreate();
            }

            if (instance == null)
            {
                return null;
            }

            return instance.tableData.Blocks
                .Select((StringTableBlock block) => block.Attributes.attributes
                    .Where((StringAttributes.StringAttribute attribute) => attribute.Name.Equals(name))
                    .Select((StringAttributes.StringAttribute attribute) => attribute.Value).FirstOrDefault())
                .Where((string value) => !(value == null)).ToList();
        }

        /// <summary>
        /// Reads the active attribute dictionary, not the string blocks, and returns an empty
        /// string when key is absent.
        /// </summary>
        public static string GetString(string key)
        {
            if (instance.activeAttributes.ContainsKey(key))
            {
                return instance.activeAttributes[key];
            }

            return string.Empty;
        }

        public static void Recreate()
        {
            // Keeps the old attribute dictionary so the new instance, which loads fresh blocks,
            // still filters by the same attributes.
            Dictionary<string, string> previousAttributes = (instance != null) ? instance.activeAttributes : null;
            instance = new StringTable();
            instance.activeAttributes = (previousAttributes ?? instance.activeAttributes);
            instance.additionalTables.Clear();
        }

        public static void ClearStrings() => instance.activeAttributes.Clear();

        /// <summary>
        /// Builds the singleton through GetData with a warning whenever it is found missing.
        /// </summary>
        public static StringTable GetInstance()
        {
            if (instance == null)
            {
                Globals.WarnMessage("string table singleton is null, creating", null);
                GetData();
            }

            return instance;
        }

        public static void Set(string key, string value) => instance.activeAttributes[key] = value;

        /// <summary>
        /// Falls back to the id itself and logs a warning, so a missing id shows up as its raw key.
        /// </summary>
        public static string Translate(string id)
        {
            string text = TranslateWithDefault(id, null);
            if (text == null)
            {
                UnityEngine.Debug.LogWarning("Global.Translate: id '" + id + "' not found.");
                return id;
            }

            return text;
        }

        /// <summary>
        /// Returns defaultValue when there is no instance or the id is found nowhere; found text is
        /// expanded first.
        /// </summary>
        public static string TranslateWithDefault(string id, string defaultValue)
        {
            if (instance == null)
            {
                Globals.NoOp();
                return defaultValue;
            }

            string text = instance.FindValue(id);
            if (text != null)
            {
                return ExpandReplacements(text);
            }

            return defaultValue;
        }

        /// <summary>
        /// The first match wins: blocks are scanned in stored order, the first compatible block
        /// holding id decides the value, and only then are the additional tables tried.
        /// </summary>
        private string FindValue(string id)
        {
            using (IEnumerator<StringTableBlock> enumerator = tableData.Blocks
                       .Where((StringTableBlock block) => block.Attributes.IsCompatible(activeAttributes))
                       .GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Values.TryGetValue(id, out string text))
                    {
                        return text;
                    }
                }
            }

            using (List<StringTable2>.Enumerator enumerator2 = instance.additionalTables.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    string text = enumerator2.Current.Get(id);
                    if (text != null)
                    {
                        return text;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces each [key] with that key's value, itself expanded recursively, and replaces
        /// every occurrence of the same marker at once. After each step the scan restarts at the
        /// first '['; if that is the same position as before, the marker could not be resolved and
        /// expansion stops, leaving later markers untouched.
        /// </summary>
        private static string ExpandReplacements(string text)
        {
            // The literal marker [empty] stands for an intentionally blank string.
            if (text == "[empty]")
            {
                return string.Empty;
            }

            int num = text.IndexOf("[");
            while (num >= 0)
            {
                int num2 = text.IndexOf("]", num);
                if (num2 >= 0)
                {
                    string key = text.Substring(num + 1, num2 - num - 1);
                    string replacement = instance.FindValue(key);
                    if (string.IsNullOrEmpty(replacement))
                    {
                        Globals.WarnMessage("StringTable: internal replacement '[" + key + "]' not found",
                            null);
                    }
                    else
                    {
                        replacement = ExpandReplacements(replacement);
                        text = text.Replace("[" + key + "]", replacement);
                    }
                }
                else
                {
                    // An opening bracket with no closing one stops expansion, but the final
                    // conversions below still apply.
                    Globals.WarnMessage("StringTable: replacement syntax error '" + text + "'", null);
                    break;
                }

                int num3 = num;
                num = text.IndexOf("[");
                if (num3 == num)
                {
                    break;
                }
            }

            // Runs after bracket expansion: %0a becomes a newline and #N becomes the format
            // placeholder {N}, so "Hi #0" turns into "Hi {0}".
            text = text.Replace("%0a", "\n");
            text = Regex.Replace(text, "\\#(?<number>[0-9]+)", "{${number}}");
            return text;
        }
    }
}
