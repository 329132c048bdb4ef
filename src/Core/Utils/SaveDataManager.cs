using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Core.Debugging;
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
        private List<BucketBase> m_buckets;
        private BucketBase m_defaultBucket;
        private Dictionary<BucketBase, Hashtable> m_values;
        private HashSet<BucketBase> m_unsavedBuckets;
        private string m_folder;

        #region Setup

        /// <summary>
        /// A key registered by two buckets makes AddKeys throw (Dictionary.Add) and stops the
        /// registration there.
        /// </summary>
        protected override void Init()
        {
            m_folder = Application.persistentDataPath;
            m_keyBuckets = new Dictionary<string, BucketBase>();
            m_buckets = new List<BucketBase>();
            m_values = new Dictionary<BucketBase, Hashtable>();
            m_unsavedBuckets = new HashSet<BucketBase>();

            m_defaultBucket = new BucketBase();
            AddBucket(m_defaultBucket);

            // Sorted by name so the registration order does not depend on reflection order.
            List<Type> bucketTypes = new List<Type>();
            foreach (Type type in typeof(BucketBase).Assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(BucketBase)) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    bucketTypes.Add(type);
                }
            }
            bucketTypes.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));

            foreach (Type type in bucketTypes)
            {
                BucketBase bucket = (BucketBase)Activator.CreateInstance(type);
                bucket.AddKeys(m_keyBuckets);
                AddBucket(bucket);
            }
        }

        private void AddBucket(BucketBase bucket)
        {
            string bucketKey = bucket.GetBucketKey();
            foreach (BucketBase other in m_buckets)
            {
                if (other.GetBucketKey() == bucketKey)
                {
                    throw new InvalidOperationException("Two save data buckets use the bucket key " + bucketKey + ": " + other.GetType().Name + " and " + bucket.GetType().Name);
                }
            }

            m_buckets.Add(bucket);
            m_values[bucket] = LoadBucket(bucket);
        }

        private Hashtable LoadBucket(BucketBase bucket)
        {
            string path = GetBucketPath(bucket);
            if (!File.Exists(path))
            {
                return new Hashtable();
            }

            try
            {
                Hashtable values = JSON.JsonDecode(File.ReadAllText(path)) as Hashtable;
                if (values != null)
                {
                    return values;
                }
                Debugger.Log("Save data " + path + " is not a JSON object; starting the bucket empty", Debugger.Severity.ERROR, Debugger.Category.SAVE_DATA);
            }
            catch (IOException exception)
            {
                Debugger.Log("Cannot read save data " + path + ": " + exception.Message, Debugger.Severity.ERROR, Debugger.Category.SAVE_DATA);
            }
            return new Hashtable();
        }

        private string GetBucketPath(BucketBase bucket)
        {
            return Path.Combine(m_folder, bucket.GetBucketKey() + FILE_EXTENSION);
        }

        #endregion

        #region Save

        /// <summary>
        /// Writes every bucket with changes not yet on disk (a Set whose write failed); force
        /// writes every bucket.
        /// </summary>
        public void Save(bool force)
        {
            foreach (BucketBase bucket in m_buckets)
            {
                if ((force || m_unsavedBuckets.Contains(bucket)) && WriteBucket(bucket))
                {
                    m_unsavedBuckets.Remove(bucket);
                }
            }
        }

        private bool WriteBucket(BucketBase bucket)
        {
            string path = GetBucketPath(bucket);
            string tempPath = path + ".tmp";
            try
            {
                Directory.CreateDirectory(m_folder);
                // Written beside the file and then moved over it, so a failed write leaves the
                // last good file.
                File.WriteAllText(tempPath, JSON.JsonEncode(m_values[bucket]));
                File.Move(tempPath, path, true);
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                Debugger.Log("Cannot write save data " + path + ": " + exception.Message, Debugger.Severity.ERROR, Debugger.Category.SAVE_DATA);
                return false;
            }
        }

        #endregion

        #region Values

        private BucketBase GetBucket(string key)
        {
            BucketBase bucket;
            if (m_keyBuckets.TryGetValue(key, out bucket))
            {
                return bucket;
            }
            return m_defaultBucket;
        }

        /// <summary>
        /// A sub-key value lives in a JSON object stored under the key.
        /// </summary>
        private object GetValue(string key, bool hasSubKey, string subKey)
        {
            object value = m_values[GetBucket(key)][key];
            if (!hasSubKey)
            {
                return value;
            }
            Hashtable subValues = value as Hashtable;
            return subValues != null ? subValues[subKey ?? string.Empty] : null;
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
                Hashtable subValues = values[key] as Hashtable;
                if (subValues == null)
                {
                    subValues = new Hashtable();
                    values[key] = subValues;
                }
                subValues[subKey ?? string.Empty] = value;
            }

            m_unsavedBuckets.Add(bucket);
            Save(false);
        }

        // A value is read as the type asked for: a bool reads as int 1 or 0, a number as a bool
        // when not 0; a value that does not fit gives the default.

        private static bool ToBool(object value, bool defaultValue)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            if (value is int || value is long)
            {
                return Convert.ToInt64(value) != 0;
            }
            if (value is double)
            {
                return (double)value != 0;
            }
            bool parsed;
            if (value is string && bool.TryParse((string)value, out parsed))
            {
                return parsed;
            }
            return defaultValue;
        }

        private static long ToLong(object value, long defaultValue)
        {
            if (value is int || value is long)
            {
                return Convert.ToInt64(value);
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            if (value is double && (double)value >= long.MinValue && (double)value <= long.MaxValue)
            {
                return (long)(double)value;
            }
            long parsed;
            if (value is string && long.TryParse((string)value, out parsed))
            {
                return parsed;
            }
            return defaultValue;
        }

        private static int ToInt(object value, int defaultValue)
        {
            long longValue = ToLong(value, long.MinValue);
            if (longValue == long.MinValue || longValue < int.MinValue || longValue > int.MaxValue)
            {
                return defaultValue;
            }
            return (int)longValue;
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
            string value = Instance.GetValue(key, false, null) as string;
            return value ?? defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Instance.SetValue(key, false, null, value);
        }

        #endregion
    }
}
