using System.Collections;
using Core.Debugging;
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
                s_texts = LoadTable();
            }

            string text = key != null ? s_texts[key] as string : null;
            return text ?? key;
        }

        private static Hashtable LoadTable()
        {
            TextAsset asset = Resources.Load<TextAsset>(TABLE_PATH);
            Hashtable table = asset != null ? JSON.JsonDecode(asset.text) as Hashtable : null;
            if (table == null)
            {
                Debugger.Log("No localisation table at Resources/" + TABLE_PATH + "; keys are shown as they are", Debugger.Severity.ERROR, Debugger.Category.GENERAL);
                return new Hashtable();
            }
            return table;
        }
    }
}
