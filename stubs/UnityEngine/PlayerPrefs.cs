// Stand-in for UnityEngine.PlayerPrefs: kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> prefs;
        static string loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Dictionary<string, JsonElement> Prefs
        {
            get
            {
                if (prefs == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    prefs = File.Exists(loadedFrom)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(loadedFrom))
                        : new Dictionary<string, JsonElement>();
                }
                return prefs;
            }
        }

        internal static void ResetAll()
        {
            prefs = null;
        }

        static void Set(string key, JsonElement value)
        {
            Prefs[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            // The whole file is rewritten on every set, unlike Unity, which keeps changes in
            // memory until PlayerPrefs.Save or application quit.
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(prefs));
        }

        public static void SetInt(string key, int value)
        {
            Set(key, JsonSerializer.SerializeToElement(value));
        }

        public static void SetString(string key, string value)
        {
            Set(key, JsonSerializer.SerializeToElement(value));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement e;
            int v;
            return Prefs.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            JsonElement e;
            return Prefs.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Prefs.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Prefs.Remove(key))
            {
                File.WriteAllText(loadedFrom, JsonSerializer.Serialize(prefs));
            }
        }

        public static void DeleteAll()
        {
            Prefs.Clear();
            if (File.Exists(loadedFrom))
            {
                File.Delete(loadedFrom);
            }
        }
    }
}
