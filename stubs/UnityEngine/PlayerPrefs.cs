// Stand-in for the Unity engine: PlayerPrefs, kept as a JSON file in the device folder (persistentDataPath)
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    // Ints and strings; the file is rewritten on every change and read by Engine.Reset.
    public class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue)
        {
            return s_values.TryGetValue(key, out object value) && value is int number ? number : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            return s_values.TryGetValue(key, out object value) && value is string text ? text : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            s_values[key] = value;
            // Unlike Unity, which holds set values in memory until Save is called or the game
            // quits normally, each set here is on disk at once.
            Save();
        }

        public static void SetString(string key, string value)
        {
            s_values[key] = value ?? string.Empty;
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(s_values));
        }

        internal static void Load()
        {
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

        private static string FilePath
        {
            get { return Path.Combine(Engine.PersistentDataPath, "PlayerPrefs.json"); }
        }
    }
}
