// Stand-in for the Kanga game server: an in-process document store and the one path every request is answered on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using KangaRequests;

namespace Kanga.StandIn
{
    // Documents by type name; one with a "playerID" is seen only by that player. Each request's rule is in its request file.
    public static class Backend
    {
        private static readonly Dictionary<string, List<JsonObject>> s_documents = new Dictionary<string, List<JsonObject>>();
        // The seed's own documents, not saved for the device.
        private static readonly HashSet<JsonObject> s_seed = new HashSet<JsonObject>();
        private static readonly Dictionary<string, ResponseObjectHandler> s_cache = new Dictionary<string, ResponseObjectHandler>();
        private static string s_sessionPlayerId;

        internal static string GameId { get; private set; }

        #region Host API
        // Forgets everything, then loads the seed and the documents saved beside the device folder.
        public static void Reset()
        {
            s_documents.Clear();
            s_seed.Clear();
            s_cache.Clear();
            Pump.Clear();
            s_sessionPlayerId = null;
            JsonObject seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Kanga", "ServerData.json"))).AsObject();
            GameId = (string)seed["gameId"];
            Load(seed);
            s_seed.UnionWith(s_documents.Values.SelectMany(list => list));
            if (File.Exists(StorePath()))
            {
                Load(JsonNode.Parse(File.ReadAllText(StorePath())).AsObject());
            }
        }

        // Adds a document, or replaces the one with its objectID.
        public static void Add(string typeName, string json)
        {
            Save(typeName, JsonNode.Parse(json).AsObject());
        }

        // Each stored document of that type as its JSON (tests decode it with the game's own JSON).
        public static List<string> Documents(string typeName)
        {
            return GetList(typeName).ConvertAll(document => document.ToJsonString());
        }
        #endregion

        #region Answers
        internal static void SetSessionPlayer(string playerId)
        {
            s_sessionPlayerId = playerId;
            Debug.Log("Kanga: Handler.Initialize -> player " + playerId);
        }

        // Hits: the documents of searchCriteria.type; helper objects: those of the helper types.
        internal static void Query(string request, BaseOptions options, CacheSearchCriteria searchCriteria, CacheSearchCriteria[] helperCriteria,
            Action<Hashtable> fail, Action<ResponseObjectHandler> success, Action<ResponseObjectHandler> cacheSuccess)
        {
            string[] helperTypes = (helperCriteria ?? new CacheSearchCriteria[0]).Select(helper => helper.type.Name).ToArray();
            string playerId = CurrentPlayerId();
            string label = request + " " + searchCriteria.type.Name;
            Send(label, () =>
            {
                ResponseObjectHandler answer = new ResponseObjectHandler();
                Visible(searchCriteria.type.Name, playerId).ForEach(answer.AddHit);
                foreach (string helperType in helperTypes)
                {
                    Visible(helperType, playerId).ForEach(document => answer.AddHelper(helperType, document));
                }
                answer.m_summary = "hits: " + answer.m_hits.Count + string.Concat(answer.m_helpers.Select(pair => ", " + pair.Key + ": " + pair.Value.Count));
                return answer;
            }, fail, success, cacheSuccess, options.cacheTimeOut, label + "|" + string.Join(",", helperTypes) + "|" + playerId);
        }

        // The answer path: handle runs next frame in request order; offline it fails; an answer younger than cacheTimeOut goes first.
        internal static void Send(string label, Func<ResponseObjectHandler> handle, Action<Hashtable> fail, Action<ResponseObjectHandler> success,
            Action<ResponseObjectHandler> cacheSuccess = null, int cacheTimeOut = 0, string cacheKey = null)
        {
            ResponseObjectHandler cached;
            if (cacheSuccess != null && cacheTimeOut > 0 && s_cache.TryGetValue(cacheKey, out cached) && Pump.NowMs - cached.m_answeredAtMs <= cacheTimeOut)
            {
                Pump.NextFrame(() =>
                {
                    Debug.Log("Kanga: " + label + " -> cached " + cached.m_summary);
                    cacheSuccess(cached);
                });
            }
            Pump.NextFrame(() =>
            {
                ResponseObjectHandler answer = Application.internetReachability == NetworkReachability.NotReachable ? Fail("The server cannot be reached.") : handle();
                Debug.Log("Kanga: " + label + " -> " + answer.m_summary);
                if (answer.m_error != null)
                {
                    fail?.Invoke(answer.m_error);
                    return;
                }
                answer.m_answeredAtMs = Pump.NowMs;
                if (cacheKey != null)
                {
                    s_cache[cacheKey] = answer;
                }
                success?.Invoke(answer);
            });
        }

        internal static ResponseObjectHandler Fail(string message)
        {
            return new ResponseObjectHandler { m_error = new Hashtable { ["message"] = message }, m_summary = "failed: " + message };
        }

        internal static ResponseObjectHandler Answer(JsonObject hit, string summary)
        {
            ResponseObjectHandler answer = new ResponseObjectHandler { m_summary = summary };
            answer.AddHit(hit);
            return answer;
        }

        // handle's answer for the player (null: the session's, else the one this device saved), or a failure.
        internal static ResponseObjectHandler WithPlayer(string playerId, Func<JsonObject, ResponseObjectHandler> handle)
        {
            string id = playerId ?? CurrentPlayerId();
            JsonObject player = Find("Player", id);
            return player == null ? Fail("No player " + id + ".") : handle(player);
        }

        private static string CurrentPlayerId()
        {
            return string.IsNullOrEmpty(s_sessionPlayerId) ? PlayerPrefs.GetString(AuthDetails.PLAYER_ID_KEY, string.Empty) : s_sessionPlayerId;
        }
        #endregion

        #region Store
        private static List<JsonObject> GetList(string typeName)
        {
            if (!s_documents.ContainsKey(typeName))
            {
                s_documents[typeName] = new List<JsonObject>();
            }
            return s_documents[typeName];
        }

        internal static JsonObject Find(string typeName, string objectId)
        {
            return GetList(typeName).Find(document => !string.IsNullOrEmpty(objectId) && objectId == (string)document["objectID"]);
        }

        // The documents a player may see: shared ones and that player's own.
        private static List<JsonObject> Visible(string typeName, string playerId)
        {
            return GetList(typeName).FindAll(document => document["playerID"] == null || playerId == (string)document["playerID"]);
        }

        internal static List<JsonObject> Owned(string typeName, string playerId)
        {
            return GetList(typeName).FindAll(document => playerId == (string)document["playerID"]);
        }

        // Adds the document (a new id when it has none) or replaces the one with its id.
        private static void Put(string typeName, JsonObject document)
        {
            document["objectID"] = (string)document["objectID"] ?? NewId();
            List<JsonObject> list = GetList(typeName);
            int index = list.FindIndex(stored => (string)document["objectID"] == (string)stored["objectID"]);
            if (index < 0)
            {
                list.Add(document);
            }
            else
            {
                list[index] = document;
            }
        }

        // Reads typeName: [documents]; other keys are skipped.
        private static void Load(JsonObject data)
        {
            foreach (KeyValuePair<string, JsonNode> entry in data)
            {
                foreach (JsonNode document in entry.Value as JsonArray ?? new JsonArray())
                {
                    Put(entry.Key, (JsonObject)document.DeepClone());
                }
            }
        }

        private static string StorePath()
        {
            return Application.persistentDataPath.TrimEnd('/', '\\') + ".kanga.json";
        }

        // Stores the document and writes every non-seed document to "<device folder>.kanga.json".
        internal static JsonObject Save(string typeName, JsonObject document)
        {
            Put(typeName, document);
            JsonObject file = new JsonObject();
            foreach (string name in s_documents.Keys.OrderBy(name => name, StringComparer.Ordinal))
            {
                JsonNode[] saved = s_documents[name].Where(stored => !s_seed.Contains(stored)).Select(stored => stored.DeepClone()).ToArray();
                if (saved.Length > 0)
                {
                    file[name] = new JsonArray(saved);
                }
            }
            File.WriteAllText(StorePath(), file.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            return document;
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        internal static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
        #endregion
    }
}
