// Stand-in for the Unity engine: Resources, TextAsset and AssetBundle (prefab and text files read from the app folder)
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    // AppFolder/Resources/<path>.prefab.json, else .json or .txt as a TextAsset; cached until Reset.
    public sealed class Resources
    {
        internal static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        private Resources()
        {
        }

        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            string basePath = Path.Combine(Engine.AppFolder, "Resources", path);
            Object prefab = typeof(T) == typeof(TextAsset) ? null : Cached(basePath + ".prefab.json", Prefab.Load);
            return (prefab ?? Cached(basePath + ".json", ReadText) ?? Cached(basePath + ".txt", ReadText)) as T;
        }

        private static Object ReadText(string file)
        {
            return new TextAsset { name = Path.GetFileNameWithoutExtension(file), text = File.ReadAllText(file) };
        }

        private static Object Cached(string file, Func<string, Object> read)
        {
            Object asset;
            if ((!s_cache.TryGetValue(file, out asset) || !asset) && File.Exists(file))
            {
                s_cache[file] = asset = read(file);
            }
            return asset;
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset()
        {
        }

        public string text { get; internal set; }
    }

    // A bundle file holding one prefab in the stand-in's JSON prefab format.
    public class AssetBundle : Object
    {
        private GameObject m_prefab;

        private AssetBundle()
        {
        }

        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? new AssetBundle { m_prefab = Prefab.Load(path) } : null;
        }

        // The prefab when name (without folders or extension, any case) is its name; else null.
        public Object LoadAsset(string name)
        {
            bool match = m_prefab && string.Equals(Path.GetFileName(name).Split('.')[0], m_prefab.name, StringComparison.OrdinalIgnoreCase);
            return match ? m_prefab : null;
        }

        // Closes the bundle; with unloadAllLoadedObjects its prefab is destroyed too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                Lifecycle.MarkDestroyed(m_prefab);
            }
            m_prefab = null;
            m_destroyed = true;
        }
    }
}
