// Stand-in for the Unity engine: PlayerPrefs, kept as a JSON file in the device folder (persistentDataPath)
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Each key holds an int or a string; the file (a JSON object) is rewritten on every change and
    /// read again after Engine.Reset.
    /// </summary>
    public class PlayerPrefs
    {
        private static Dictionary<string, object> s_values;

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
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? string.Empty);
        }

        public static void Save()
        {
            Set(null, null);
        }

        internal static void Reload()
        {
            s_values = null;
        }

        private static string File
        {
            get { return Path.Combine(Engine.PersistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = new Dictionary<string, object>();
                    if (System.IO.File.Exists(File))
                    {
                        using (JsonDocument document = JsonDocument.Parse(System.IO.File.ReadAllText(File)))
                        {
                            foreach (JsonProperty property in document.RootElement.EnumerateObject())
                            {
                                s_values[property.Name] = property.Value.ValueKind == JsonValueKind.Number ? property.Value.GetInt32() : property.Value.GetString();
                            }
                        }
                    }
                }
                return s_values;
            }
        }

        // A null key only writes the file.
        private static void Set(string key, object value)
        {
            if (key != null)
            {
                Values[key] = value;
            }
            System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
