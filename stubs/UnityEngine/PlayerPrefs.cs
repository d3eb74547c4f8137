// Stand-in for the Unity engine: PlayerPrefs, kept in a file in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> s_Values;
        private static string s_Path;

        private static Dictionary<string, string> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (s_Values == null || s_Path != path)
                {
                    s_Path = path;
                    s_Values = new Dictionary<string, string>();
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) s_Values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n").Replace("\\\\", "\\");
                        }
                    }
                }
                return s_Values;
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }


        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // This stub rewrites the whole file on each SetString; Unity keeps changes in memory
            // until PlayerPrefs.Save is called or the application quits.
            Save();
        }



        private static void Save()
        {
            File.WriteAllLines(s_Path, Values.Select(kv => kv.Key + "\t" + kv.Value.Replace("\\", "\\\\").Replace("\n", "\\n")));
        }
    }
}
