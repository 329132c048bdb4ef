// Stand-in for the Kanga SDK's server answer: the hits of a query and the helper objects sent with them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Kanga
{
    // Holds copies of the answered documents; each Get maps them into new objects of the asked type.
    public class ResponseObjectHandler
    {
        internal readonly List<JsonObject> m_hits = new List<JsonObject>();
        internal readonly Dictionary<string, List<JsonObject>> m_helpers = new Dictionary<string, List<JsonObject>>();
        internal Hashtable m_error;
        internal string m_summary;
        internal string m_authGameId;
        internal string m_authPlayerId;
        internal double m_answeredAtMs;

        internal ResponseObjectHandler()
        {
        }

        internal void AddHit(JsonObject document)
        {
            m_hits.Add((JsonObject)document.DeepClone());
        }

        internal void AddHelper(string typeName, JsonObject document)
        {
            m_helpers[typeName] = m_helpers.GetValueOrDefault(typeName) ?? new List<JsonObject>();
            m_helpers[typeName].Add((JsonObject)document.DeepClone());
        }

        public int GetNumHits()
        {
            return m_hits.Count;
        }

        public T GetHitFromIndex<T>(int index)
        {
            return index >= 0 && index < m_hits.Count ? Create<T>(m_hits[index]) : default(T);
        }

        public T GetHit<T>(string objectId)
        {
            return GetHitFromIndex<T>(m_hits.FindIndex(document => objectId != null && objectId == (string)document["objectID"]));
        }

        public string[] GetOrder()
        {
            return m_hits.Select(document => (string)document["objectID"]).ToArray();
        }

        // The helper objects of T's type (matched by the type's Name).
        public List<T> GetHelperObjects<T>()
        {
            return (m_helpers.GetValueOrDefault(typeof(T).Name) ?? new List<JsonObject>()).ConvertAll(Create<T>);
        }

        public T GetHelperObject<T>()
        {
            return GetHelperObjects<T>().FirstOrDefault();
        }

        // The raw JSON of the hit at that index (for a local cache), null when there is none.
        public string GetHitJson(int index)
        {
            return index >= 0 && index < m_hits.Count ? m_hits[index].ToJsonString() : null;
        }

        private static T Create<T>(JsonObject document)
        {
            return (T)ServerObjectBase.Convert(document, typeof(T));
        }
    }
}
