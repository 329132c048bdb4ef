// Stand-in for the Unity engine: PlayerPrefs, kept as a JSON file in the device folder (persistentDataPath)
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Small typed values by key. Each key holds one int, float or string; the file is rewritten on
    /// every change, and read again when the device folder changes.
    /// </summary>
    public class PlayerPrefs
    {
        private const string FILE_NAME = "PlayerPrefs.json";

        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
        private static string s_loadedFrom;

        public static int GetInt(string key, int defaultValue)
        {
            return Get(key) is int value ? value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Get(key) is float value ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key) is string value ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? string.Empty);
        }

        public static bool HasKey(string key)
        {
            Load();
            return s_values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Load();
            if (s_values.Remove(key))
            {
                Write();
            }
        }

        public static void Save()
        {
            Load();
            Write();
        }

        /// <summary>
        /// Forgets the values in memory; the next access reads the file of the device folder.
        /// </summary>
        internal static void Reload()
        {
            s_loadedFrom = null;
            s_values.Clear();
        }

        private static object Get(string key)
        {
            Load();
            object value;
            return s_values.TryGetValue(key, out value) ? value : null;
        }

        private static void Set(string key, object value)
        {
            Load();
            s_values[key] = value;
            Write();
        }

        private static void Load()
        {
            string folder = Engine.PersistentDataPath;
            if (s_loadedFrom == folder)
            {
                return;
            }
            s_loadedFrom = folder;
            s_values.Clear();
            string file = Path.Combine(folder, FILE_NAME);
            if (!File.Exists(file))
            {
                return;
            }
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
            {
                ReadSection(document.RootElement, "ints", element => element.GetInt32());
                ReadSection(document.RootElement, "floats", element => element.GetSingle());
                ReadSection(document.RootElement, "strings", element => element.GetString());
            }
        }

        private static void ReadSection(JsonElement root, string section, System.Func<JsonElement, object> read)
        {
            JsonElement values;
            if (!root.TryGetProperty(section, out values))
            {
                return;
            }
            foreach (JsonProperty property in values.EnumerateObject())
            {
                s_values[property.Name] = read(property.Value);
            }
        }

        /// <summary>
        /// { "ints": {...}, "floats": {...}, "strings": {...} }
        /// </summary>
        private static void Write()
        {
            Directory.CreateDirectory(s_loadedFrom);
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    writer.WriteStartObject();
                    writer.WriteStartObject("ints");
                    foreach (KeyValuePair<string, object> pair in s_values)
                    {
                        if (pair.Value is int number)
                        {
                            writer.WriteNumber(pair.Key, number);
                        }
                    }
                    writer.WriteEndObject();
                    writer.WriteStartObject("floats");
                    foreach (KeyValuePair<string, object> pair in s_values)
                    {
                        if (pair.Value is float number)
                        {
                            writer.WriteNumber(pair.Key, number);
                        }
                    }
                    writer.WriteEndObject();
                    writer.WriteStartObject("strings");
                    foreach (KeyValuePair<string, object> pair in s_values)
                    {
                        if (pair.Value is string text)
                        {
                            writer.WriteString(pair.Key, text);
                        }
                    }
                    writer.WriteEndObject();
                    writer.WriteEndObject();
                }
                File.WriteAllText(Path.Combine(s_loadedFrom, FILE_NAME), Encoding.UTF8.GetString(stream.ToArray()));
            }
        }
    }
}
