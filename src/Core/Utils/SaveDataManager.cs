/*
 * Holds every saved value in memory, one Hashtable per bucket, and mirrors each table to its own
 * file. Init creates the default bucket and one instance of each BucketBase subclass by
 * reflection, lets each fill the key-to-bucket map, and loads its file. The static getters and
 * setters go through Instance, so the first call creates the manager and runs Init before any
 * value is touched. GetBucket then picks the table, GetValue or SetValue reaches the key or
 * sub-key, and the To helpers turn the stored object into the requested type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// The game's saved values: bool, int, long and string, by key or by key and sub-key. Every
    /// BucketBase subclass registers the keys it holds; a key that no bucket names goes to the
    /// default bucket. Each bucket is a JSON file named after its bucket key in
    /// persistentDataPath, read back when the manager starts. A Set writes its bucket at once.
    /// </summary>
    public class SaveDataManager : MonoSingleton<SaveDataManager>
    {
        private const string FILE_EXTENSION = ".json";

        private Dictionary<string, BucketBase> m_keyBuckets;
        /// <summary>
        /// A plain BucketBase instance, whose own bucket key names the default file.
        /// </summary>
        private BucketBase m_defaultBucket;
        private Dictionary<BucketBase, Hashtable> m_values;

        #region Setup

        /// <summary>
        /// A key registered by two buckets makes AddKeys throw (Dictionary.Add).
        /// </summary>
        protected override void Init()
        {
            m_keyBuckets = new Dictionary<string, BucketBase>();
            m_values = new Dictionary<BucketBase, Hashtable>();

            m_defaultBucket = new BucketBase();
            m_values[m_defaultBucket] = LoadBucket(m_defaultBucket);

            // Only types in the assembly that declares BucketBase are searched. Indirect
            // subclasses count too, and each needs a public parameterless constructor for
            // Activator.CreateInstance.
            foreach (Type type in typeof(BucketBase).Assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(BucketBase)))
                {
                    BucketBase bucket = (BucketBase)Activator.CreateInstance(type);
                    bucket.AddKeys(m_keyBuckets);
                    m_values[bucket] = LoadBucket(bucket);
                }
            }
        }

        private static Hashtable LoadBucket(BucketBase bucket)
        {
            string path = GetBucketPath(bucket);
            // A missing file, text that is not valid JSON, or JSON whose top level is not an
            // object (such as "[1,2]") each gives an empty table, and the next write of that
            // bucket replaces the file.
            Hashtable values = File.Exists(path) ? JSON.JsonDecode(File.ReadAllText(path)) as Hashtable : null;
            return values ?? new Hashtable();
        }

        private static string GetBucketPath(BucketBase bucket)
        {
            // A bucket key of "settings" gives persistentDataPath/settings.json.
            return Path.Combine(Application.persistentDataPath, bucket.GetBucketKey() + FILE_EXTENSION);
        }

        #endregion

        #region Save

        /// <summary>
        /// Writes every bucket. Each Set already writes its own bucket, so force changes nothing.
        /// </summary>
        public void Save(bool force)
        {
            foreach (BucketBase bucket in m_values.Keys)
            {
                WriteBucket(bucket);
            }
        }

        private void WriteBucket(BucketBase bucket)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            // The whole bucket is rewritten on every call, so each Set costs a full encode and
            // write of its bucket.
            File.WriteAllText(GetBucketPath(bucket), JSON.JsonEncode(m_values[bucket]));
        }

        #endregion

        #region Values

        private BucketBase GetBucket(string key)
        {
            BucketBase bucket;
            // Any key that no bucket registered, including a misspelled one, goes to the default
            // bucket.
            return m_keyBuckets.TryGetValue(key, out bucket) ? bucket : m_defaultBucket;
        }

        /// <summary>
        /// A sub-key value lives in a JSON object stored under the key.
        /// </summary>
        private object GetValue(string key, bool hasSubKey, string subKey)
        {
            // A missing key reads as null from the Hashtable, and the converters turn null into
            // the caller's default.
            object value = m_values[GetBucket(key)][key];
            if (!hasSubKey)
            {
                return value;
            }
            Hashtable subValues = value as Hashtable;
            // A plain value under the key, such as an int, has no sub-keys and reads as null.
            return subValues != null ? subValues[subKey] : null;
        }

        private void SetValue(string key, bool hasSubKey, string subKey, object value)
        {
            BucketBase bucket = GetBucket(key);
            Hashtable values = m_values[bucket];
            if (!hasSubKey)
            {
                values[key] = value;
            }
            else
            {
                // A plain value under the key is replaced by a new table: SetInt("k", 5) followed
                // by SetBool("k", "a", true) leaves k as {"a": true}, and GetInt("k", 0) then
                // gives 0.
                if (!(values[key] is Hashtable))
                {
                    values[key] = new Hashtable();
                }
                ((Hashtable)values[key])[subKey] = value;
            }
            WriteBucket(bucket);
        }

        private static bool ToBool(object value, bool defaultValue)
        {
            // Only a stored bool counts, so a stored 1 reads as the default.
            return value is bool ? (bool)value : defaultValue;
        }

        /// <summary>
        /// A bool reads as 1 or 0, so GetInt(key, -1) tells whether a bool was stored (GDPRManager).
        /// </summary>
        private static long ToLong(object value, long defaultValue)
        {
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            // After a reload, whole numbers come back as int or long, so both are accepted. A
            // double such as 2.5 gives the default.
            return value is int || value is long ? Convert.ToInt64(value) : defaultValue;
        }

        private static int ToInt(object value, int defaultValue)
        {
            // A stored long outside the int range is narrowed by the cast rather than replaced by
            // the default.
            return (int)ToLong(value, defaultValue);
        }

        #endregion

        #region Static API

        public static bool GetBool(string key, bool defaultValue = false)
        {
            return ToBool(Instance.GetValue(key, false, null), defaultValue);
        }

        public static bool GetBool(string key, string subKey, bool defaultValue)
        {
            return ToBool(Instance.GetValue(key, true, subKey), defaultValue);
        }

        public static void SetBool(string key, bool value)
        {
            Instance.SetValue(key, false, null, value);
        }

        public static void SetBool(string key, string subKey, bool value)
        {
            Instance.SetValue(key, true, subKey, value);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return ToInt(Instance.GetValue(key, false, null), defaultValue);
        }

        public static int GetInt(string key, string subKey, int defaultValue)
        {
            return ToInt(Instance.GetValue(key, true, subKey), defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            Instance.SetValue(key, false, null, value);
        }

        public static void SetInt(string key, string subKey, int value)
        {
            Instance.SetValue(key, true, subKey, value);
        }

        public static long GetLong(string key, long defaultValue)
        {
            return ToLong(Instance.GetValue(key, false, null), defaultValue);
        }

        public static long GetLong(string key, string subKey, long defaultValue)
        {
            return ToLong(Instance.GetValue(key, true, subKey), defaultValue);
        }

        public static void SetLong(string key, long value)
        {
            Instance.SetValue(key, false, null, value);
        }

        public static void SetLong(string key, string subKey, long value)
        {
            Instance.SetValue(key, true, subKey, value);
        }

        public static string GetString(string key, string defaultValue)
        {
            // A stored number or bool is not a string and gives the default.
            string value = Instance.GetValue(key, false, null) as string;
            return value ?? defaultValue;
        }

        /// <summary>
        /// A null value is stored as a JSON null and reads back as the default.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Instance.SetValue(key, false, null, value);
        }

        #endregion
    }
}
