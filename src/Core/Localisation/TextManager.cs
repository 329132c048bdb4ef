using System.Collections;
using Core.Utils;
using UnityEngine;

namespace Core.Localisation
{
    /// <summary>
    /// Localised texts by key, from the table Resources/Localisation (a JSON object of key to
    /// text), loaded on first use. A key the table lacks is returned as it is.
    /// </summary>
    public static class TextManager
    {
        private const string TABLE_PATH = "Localisation";

        private static Hashtable s_texts;

        public static string Get(string key)
        {
            if (s_texts == null)
            {
                s_texts = (Hashtable)JSON.JsonDecode(Resources.Load<TextAsset>(TABLE_PATH).text);
            }
            // Keys can come from data and be missing.
            return key != null && s_texts[key] is string ? (string)s_texts[key] : key;
        }
    }
}
