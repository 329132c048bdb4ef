// Stand-in for the Unity engine: Resources, TextAsset and AssetBundle (prefab and text files read from the app folder)
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Loads from &lt;AppFolder&gt;/Resources: "&lt;path&gt;.prefab.json" as a template GameObject,
    /// "&lt;path&gt;.json" or ".txt" as a TextAsset. The same path gives the same asset until
    /// Engine.Reset; a missing one gives null.
    /// </summary>
    public sealed class Resources
    {
        private const string FOLDER = "Resources";
        private const string PREFAB_EXTENSION = ".prefab.json";
        private static readonly string[] TEXT_EXTENSIONS = { ".json", ".txt" };

        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        private Resources()
        {
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>
        /// A GameObject prefab (or the T on its root), or a TextAsset.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        private static Object Load(string path, Type type)
        {
            string basePath = Path.Combine(Engine.AppFolder, FOLDER, path.Replace('/', Path.DirectorySeparatorChar));
            if (type != typeof(TextAsset))
            {
                GameObject prefab = Cached(basePath + PREFAB_EXTENSION, file => Prefab.Load(file)) as GameObject;
                if (!ReferenceEquals(prefab, null))
                {
                    return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : prefab;
                }
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (string extension in TEXT_EXTENSIONS)
                {
                    Object text = Cached(basePath + extension, file => new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file)));
                    if (!ReferenceEquals(text, null))
                    {
                        return text;
                    }
                }
            }
            return null;
        }

        private static Object Cached(string file, Func<string, Object> read)
        {
            Object asset;
            if (s_cache.TryGetValue(file, out asset) && Object.IsAlive(asset))
            {
                return asset;
            }
            if (!File.Exists(file))
            {
                return null;
            }
            asset = read(file);
            s_cache[file] = asset;
            return asset;
        }

        /// <summary>
        /// Forgets (and destroys) every loaded asset.
        /// </summary>
        internal static void ClearCache()
        {
            foreach (Object asset in s_cache.Values)
            {
                if (asset is GameObject template)
                {
                    Lifecycle.DestroyTemplate(template);
                }
                else
                {
                    asset.m_destroyed = true;
                }
            }
            s_cache.Clear();
        }
    }

    public class TextAsset : Object
    {
        private readonly string m_text;

        internal TextAsset(string name, string text)
        {
            this.name = name;
            m_text = text;
        }

        public string text
        {
            get { return m_text; }
        }
    }

    /// <summary>
    /// A bundle file holding one prefab in the stand-in's JSON prefab format.
    /// </summary>
    public class AssetBundle : Object
    {
        private GameObject m_prefab;

        private AssetBundle()
        {
        }

        /// <summary>
        /// The bundle in the file at path, or null (with an error) when there is none.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileName(path);
            bundle.m_prefab = Prefab.Load(path);
            return bundle;
        }

        /// <summary>
        /// The bundle's prefab template when name (without folders or extension, any case) is its
        /// name; else null.
        /// </summary>
        public Object LoadAsset(string name)
        {
            if (!Object.IsAlive(m_prefab) || name == null)
            {
                return null;
            }
            string assetName = Path.GetFileName(name);
            int dot = assetName.IndexOf('.');
            if (dot >= 0)
            {
                assetName = assetName.Substring(0, dot);
            }
            return string.Equals(assetName, m_prefab.name, StringComparison.OrdinalIgnoreCase) ? m_prefab : null;
        }

        /// <summary>
        /// Closes the bundle (it becomes null); with unloadAllLoadedObjects its prefab is destroyed too.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                Lifecycle.DestroyTemplate(m_prefab);
            }
            m_prefab = null;
            m_destroyed = true;
        }
    }
}
