// Stand-in for UnityEngine.PlayerPrefs: string values kept in a JSON file in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> sValues;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (sValues == null)
                {
                    sValues = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                }
                return sValues;
            }
        }

        static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Every change rewrites the file here, unlike Unity, which writes its prefs to disk on
            // PlayerPrefs.Save or on quit.
            Save();
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) { Save(); }
        }
    }
}
