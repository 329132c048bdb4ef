// Stand-in for the Unity engine: Resources, TextAsset and AssetBundle (prefab and text files read from the app folder)
using System;
using System.IO;

namespace UnityEngine
{
    // Resources/<path>.prefab.json beside the app, else <path>.json as a TextAsset.
    public sealed class Resources
    {
        private Resources()
        {
        }

        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (typeof(T) != typeof(TextAsset) && File.Exists(file + ".prefab.json"))
            {
                return Prefab.Load(file + ".prefab.json") as T;
            }
            return File.Exists(file + ".json") ? new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ".json") } as T : null;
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

        public Object LoadAsset(string name)
        {
            return name == m_prefab.name ? m_prefab : null;
        }

        // The file is not held open: nothing to close.
        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
