// Stand-in for the Unity engine: PlayerPrefs, kept as a JSON file in the device folder (persistentDataPath)
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    // Ints and strings; the file is rewritten on every change, read again when the folder changes.
    public class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
        private static string s_loadedFrom;

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out object value) && value is int number ? number : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out object value) && value is string text ? text : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value ?? string.Empty;
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }

        internal static void Reload()
        {
            s_loadedFrom = null;
        }

        private static string FilePath
        {
            get { return Path.Combine(Engine.PersistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_loadedFrom != Engine.PersistentDataPath)
                {
                    s_loadedFrom = Engine.PersistentDataPath;
                    s_values.Clear();
                    if (File.Exists(FilePath))
                    {
                        using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(FilePath)))
                        {
                            foreach (JsonProperty property in document.RootElement.EnumerateObject())
                            {
                                s_values[property.Name] = property.Value.ValueKind == JsonValueKind.Number ? (object)property.Value.GetInt32() : property.Value.GetString();
                            }
                        }
                    }
                }
                return s_values;
            }
        }
    }
}
