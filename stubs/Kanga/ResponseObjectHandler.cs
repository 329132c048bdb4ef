// Stand-in for the Kanga SDK's server answer: the hits of a query and the helper objects sent with them.
using System.Collections;
using System.Collections.Generic;
using Kanga.StandIn;

namespace Kanga
{
    /// <summary>
    /// Holds a copy of the documents the server answered; each Get maps them into new objects of
    /// the asked type, so a caller may change what it gets without touching the answer.
    /// </summary>
    public class ResponseObjectHandler
    {
        private readonly List<Hashtable> m_hits;
        private readonly Dictionary<string, List<Hashtable>> m_helpers;
        private readonly Hashtable m_auth;

        internal ResponseObjectHandler(List<Hashtable> hits, Dictionary<string, List<Hashtable>> helpers, Hashtable auth)
        {
            m_hits = new List<Hashtable>();
            foreach (Hashtable hit in hits)
            {
                m_hits.Add((Hashtable)Json.Copy(hit));
            }
            m_helpers = new Dictionary<string, List<Hashtable>>();
            if (helpers != null)
            {
                foreach (KeyValuePair<string, List<Hashtable>> pair in helpers)
                {
                    List<Hashtable> copies = new List<Hashtable>();
                    foreach (Hashtable helper in pair.Value)
                    {
                        copies.Add((Hashtable)Json.Copy(helper));
                    }
                    m_helpers[pair.Key] = copies;
                }
            }
            m_auth = auth == null ? null : (Hashtable)Json.Copy(auth);
        }

        /// <summary>
        /// The "gameId" and "playerId" of a CreateUser answer (null for other answers).
        /// </summary>
        internal Hashtable Auth
        {
            get { return m_auth; }
        }

        public int GetNumHits()
        {
            return m_hits.Count;
        }

        /// <summary>
        /// default(T) when there is no hit at that index.
        /// </summary>
        public T GetHitFromIndex<T>(int index)
        {
            if (index < 0 || index >= m_hits.Count)
            {
                return default(T);
            }
            return ServerObjectBase.Create<T>(m_hits[index]);
        }

        /// <summary>
        /// The hit whose "objectID" is objectId, default(T) when none.
        /// </summary>
        public T GetHit<T>(string objectId)
        {
            foreach (Hashtable hit in m_hits)
            {
                if (objectId != null && objectId == hit["objectID"] as string)
                {
                    return ServerObjectBase.Create<T>(hit);
                }
            }
            return default(T);
        }

        /// <summary>
        /// The objectIDs of the hits in the server's order.
        /// </summary>
        public string[] GetOrder()
        {
            string[] order = new string[m_hits.Count];
            for (int i = 0; i < m_hits.Count; ++i)
            {
                order[i] = m_hits[i]["objectID"] as string;
            }
            return order;
        }

        /// <summary>
        /// The helper objects of T's type (matched by the type's Name); empty when none came.
        /// </summary>
        public List<T> GetHelperObjects<T>()
        {
            List<T> objects = new List<T>();
            List<Hashtable> helpers;
            if (m_helpers.TryGetValue(typeof(T).Name, out helpers))
            {
                foreach (Hashtable helper in helpers)
                {
                    objects.Add(ServerObjectBase.Create<T>(helper));
                }
            }
            return objects;
        }

        /// <summary>
        /// The first helper object of T's type, default(T) when none came.
        /// </summary>
        public T GetHelperObject<T>()
        {
            List<Hashtable> helpers;
            if (m_helpers.TryGetValue(typeof(T).Name, out helpers) && helpers.Count > 0)
            {
                return ServerObjectBase.Create<T>(helpers[0]);
            }
            return default(T);
        }

        /// <summary>
        /// The raw JSON of the hit at that index (for a local cache), null when there is none.
        /// </summary>
        public string GetHitJson(int index)
        {
            if (index < 0 || index >= m_hits.Count)
            {
                return null;
            }
            return Json.Write(m_hits[index]);
        }
    }
}
