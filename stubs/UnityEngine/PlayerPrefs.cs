// Stand-in for the Unity engine: PlayerPrefs kept in a JSON file under Application.persistentDataPath (written on each change).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Data;
        static string s_LoadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        /// <summary>The values of the file at the current persistentDataPath (reloaded when the path changes).</summary>
        static Dictionary<string, object> Data
        {
            get
            {
                string file = FilePath;
                if (s_Data != null && s_LoadedFrom == file) return s_Data;
                s_Data = new Dictionary<string, object>();
                s_LoadedFrom = file;
                if (File.Exists(file))
                    foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)))
                        s_Data[kv.Key] = kv.Value[0] == "i" ? int.Parse(kv.Value[1], CultureInfo.InvariantCulture)
                            : kv.Value[0] == "f" ? float.Parse(kv.Value[1], CultureInfo.InvariantCulture) : (object)kv.Value[1];
                return s_Data;
            }
        }

        /// <summary>A new run reads the file again.</summary>
        internal static void Reset() { s_Data = null; }
        /// <summary>
        /// Each Set writes the JSON file at once. Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Data[key] = value; Save(); }
        static T Get<T>(string key, T defaultValue) => Data.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);

        public static void Save()
        {
            var file = new Dictionary<string, string[]>();
            foreach (var kv in Data)
                file[kv.Key] = kv.Value is int i ? new[] { "i", i.ToString(CultureInfo.InvariantCulture) }
                    : kv.Value is float f ? new[] { "f", f.ToString("R", CultureInfo.InvariantCulture) }
                    : new[] { "s", (string)kv.Value };
            File.WriteAllText(FilePath, JsonSerializer.Serialize(file));
        }
    }
}
