// Stand-in for the Kanga game server: an in-process document store that answers the SDK's requests.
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
    /// <summary>
    /// Documents (JSON objects with an "objectID") by type name: the seed Kanga/ServerData.json, plus what the server
    /// made or the host added, saved in "&lt;device folder&gt;.kanga.json". A document with a "playerID" is seen only by
    /// that player. Answers come one frame later in request order; offline every request fails.
    /// </summary>
    public static class Backend
    {
        private const string OBJECT_ID = "objectID";
        private const string PLAYER_ID = "playerID";
        private const string PLAYER_TYPE = "Player";
        private const string CONSENT_RECORD_TYPE = "GDPRConsentRecord";

        private static readonly Dictionary<string, List<JsonObject>> s_documents = new Dictionary<string, List<JsonObject>>();
        // The seed's own documents, not saved for the device.
        private static readonly HashSet<JsonObject> s_seed = new HashSet<JsonObject>();
        private static readonly Dictionary<string, ResponseObjectHandler> s_cache = new Dictionary<string, ResponseObjectHandler>();
        private static string s_gameId = string.Empty;
        private static string s_sessionPlayerId;
        private static bool s_loaded;
        private static string s_loadedFor;

        #region Host API
        /// <summary>
        /// Forgets everything (documents, cache, undelivered answers, the session player), reloads the seed, then
        /// the documents saved beside the device folder.
        /// </summary>
        public static void Reset()
        {
            s_documents.Clear();
            s_seed.Clear();
            s_cache.Clear();
            Pump.Clear();
            s_sessionPlayerId = null;
            s_loaded = true;
            s_loadedFor = Application.persistentDataPath;
            JsonObject seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Kanga", "ServerData.json"))).AsObject();
            s_gameId = (string)seed["gameId"];
            Load(seed, true);
            if (File.Exists(StorePath()))
            {
                Load(JsonNode.Parse(File.ReadAllText(StorePath())).AsObject(), false);
            }
        }

        /// <summary>
        /// Adds a document, or replaces the one with its objectID.
        /// </summary>
        public static void Add(string typeName, string json)
        {
            EnsureLoaded();
            Save(typeName, JsonNode.Parse(json).AsObject());
        }

        public static List<Hashtable> Documents(string typeName)
        {
            EnsureLoaded();
            return GetList(typeName).ConvertAll(document => (Hashtable)ToPlain(JsonSerializer.SerializeToElement(document)));
        }

        /// <summary>
        /// Objects become Hashtables, arrays ArrayLists; whole numbers int when they fit, else long, others double.
        /// </summary>
        private static object ToPlain(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Hashtable table = new Hashtable();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        table[property.Name] = ToPlain(property.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    return new ArrayList(element.EnumerateArray().Select(ToPlain).ToArray());
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.TryGetInt32(out int intValue) ? intValue : element.TryGetInt64(out long longValue) ? (object)longValue : element.GetDouble();
                case JsonValueKind.Null:
                    return null;
                default:
                    return element.GetBoolean();
            }
        }
        #endregion

        #region Requests
        internal static string GameId
        {
            get
            {
                EnsureLoaded();
                return s_gameId;
            }
        }

        internal static void SetSessionPlayer(string playerId)
        {
            EnsureLoaded();
            s_sessionPlayerId = playerId;
            Debug.Log("Kanga: Handler.Initialize -> player " + playerId);
        }

        /// <summary>
        /// Hits: the documents of searchCriteria.type; helper objects: those of each helper criteria's type.
        /// </summary>
        internal static void Query(string request, BaseOptions options, CacheSearchCriteria searchCriteria, CacheSearchCriteria[] helperCriteria,
            Action<Hashtable> fail, Action<ResponseObjectHandler> success, Action<ResponseObjectHandler> cacheSuccess)
        {
            EnsureLoaded();
            string typeName = searchCriteria.type.Name;
            string[] helperTypes = (helperCriteria ?? new CacheSearchCriteria[0]).Select(helper => helper.type.Name).ToArray();
            string playerId = CurrentPlayerId();
            string label = request + " " + typeName;
            Send(label, () =>
            {
                ResponseObjectHandler answer = new ResponseObjectHandler();
                Visible(typeName, playerId).ForEach(answer.AddHit);
                foreach (string helperType in helperTypes)
                {
                    Visible(helperType, playerId).ForEach(document => answer.AddHelper(helperType, document));
                }
                answer.m_summary = Count(answer.m_hits.Count, "hit") + string.Concat(answer.m_helpers.Select(pair => ", " + Count(pair.Value.Count, pair.Key)));
                return answer;
            }, fail, success, cacheSuccess, options.cacheTimeOut, label + "|" + string.Join(",", helperTypes) + "|" + playerId);
        }

        internal static void CreateUser(string languageCode, Hashtable abGroup, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            JsonNode abGroupCopy = JsonSerializer.SerializeToNode(abGroup);
            Send("CreateUser", () =>
            {
                JsonObject player = Save(PLAYER_TYPE, new JsonObject { [OBJECT_ID] = NewId(), ["languageCode"] = languageCode, ["createdAt"] = Now(), ["updatedAt"] = Now() });
                if (abGroupCopy != null)
                {
                    player["abGroup"] = abGroupCopy;
                }
                ResponseObjectHandler answer = Answer(player, "player " + player[OBJECT_ID]);
                answer.m_authGameId = s_gameId;
                answer.m_authPlayerId = (string)player[OBJECT_ID];
                return answer;
            }, fail, success);
        }

        /// <summary>
        /// Hits: the players asked for; helper objects: their GDPRConsentRecords.
        /// </summary>
        internal static void GetUsers(string[] userIds, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            Send("GetUsers " + string.Join(",", userIds), () =>
            {
                ResponseObjectHandler answer = new ResponseObjectHandler { m_summary = Count(userIds.Length, "player") };
                foreach (string id in userIds)
                {
                    if (Find(PLAYER_TYPE, id) == null)
                    {
                        return Fail("No player " + id + ".");
                    }
                    answer.AddHit(Find(PLAYER_TYPE, id));
                    Owned(CONSENT_RECORD_TYPE, id).ForEach(record => answer.AddHelper(CONSENT_RECORD_TYPE, record));
                }
                return answer;
            }, fail, success);
        }

        /// <summary>
        /// Sets the changed keys on the player (the authenticated one when playerId is null).
        /// </summary>
        internal static void UpdatePlayer(string label, string playerId, JsonObject changes, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            Send(label, () => WithPlayer(playerId, player =>
            {
                foreach (KeyValuePair<string, JsonNode> change in changes)
                {
                    player[change.Key] = change.Value?.DeepClone();
                }
                player["updatedAt"] = Now();
                return Answer(Save(PLAYER_TYPE, player), "player " + player[OBJECT_ID]);
            }), fail, success);
        }

        /// <summary>
        /// Stores a Purchase record of the authenticated player when the receipt payload is not empty.
        /// </summary>
        internal static void Purchase(string request, JsonObject purchase, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            string productId = (string)purchase["productID"];
            Send(request + " " + productId, () => string.IsNullOrEmpty((string)purchase["payload"])
                ? Fail("The purchase of " + productId + " has no receipt payload.")
                : WithPlayer(null, player =>
                {
                    JsonObject record = (JsonObject)purchase.DeepClone();
                    record[OBJECT_ID] = NewId();
                    record[PLAYER_ID] = (string)player[OBJECT_ID];
                    record["purchasedAt"] = Now();
                    return Answer(Save("Purchase", record), "purchase " + record[OBJECT_ID]);
                }), fail, success);
        }

        /// <summary>
        /// Keeps {consentID, status, deviceTime} in the player's GDPRConsentRecord, replacing an earlier answer.
        /// </summary>
        internal static void UpdateConsent(string consentID, bool agreed, long deviceTime, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            string status = agreed ? "consented" : "refused";
            Send("Consents.Update " + consentID + " " + status, () => WithPlayer(null, player =>
            {
                string playerId = (string)player[OBJECT_ID];
                JsonObject record = Owned(CONSENT_RECORD_TYPE, playerId).LastOrDefault() ?? new JsonObject { [OBJECT_ID] = NewId(), [PLAYER_ID] = playerId };
                if (!(record["consents"] is JsonArray))
                {
                    record["consents"] = new JsonArray();
                }
                JsonArray consents = (JsonArray)record["consents"];
                consents.RemoveAll(consent => consentID == (string)consent["consentID"]);
                consents.Add(new JsonObject { ["consentID"] = consentID, ["status"] = status, ["deviceTime"] = deviceTime });
                record["updatedAt"] = Now();
                return Answer(Save(CONSENT_RECORD_TYPE, record), "player " + playerId);
            }), fail, success);
        }
        #endregion

        #region Answers
        /// <summary>
        /// The one answer path: handle runs on the next frame, in request order, and answers through fail or success.
        /// When the same query was answered within cacheTimeOut ms, cacheSuccess gets that answer first.
        /// </summary>
        private static void Send(string label, Func<ResponseObjectHandler> handle, Action<Hashtable> fail, Action<ResponseObjectHandler> success,
            Action<ResponseObjectHandler> cacheSuccess = null, int cacheTimeOut = 0, string cacheKey = null)
        {
            EnsureLoaded();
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

        private static ResponseObjectHandler Fail(string message)
        {
            return new ResponseObjectHandler { m_error = new Hashtable { ["message"] = message }, m_summary = "failed: " + message };
        }

        private static ResponseObjectHandler Answer(JsonObject hit, string summary)
        {
            ResponseObjectHandler answer = new ResponseObjectHandler { m_summary = summary };
            answer.AddHit(hit);
            return answer;
        }

        /// <summary>
        /// handle's answer for the player (the one requests act for when playerId is null), a failure when none.
        /// </summary>
        private static ResponseObjectHandler WithPlayer(string playerId, Func<JsonObject, ResponseObjectHandler> handle)
        {
            string id = playerId ?? CurrentPlayerId();
            JsonObject player = Find(PLAYER_TYPE, id);
            return player == null ? Fail("No player " + id + ".") : handle(player);
        }

        /// <summary>
        /// The player given to Handler.Initialize, else the one this device saved.
        /// </summary>
        private static string CurrentPlayerId()
        {
            return string.IsNullOrEmpty(s_sessionPlayerId) ? PlayerPrefs.GetString(AuthDetails.PLAYER_ID_KEY, string.Empty) : s_sessionPlayerId;
        }

        /// <summary>
        /// The documents a player may see: shared ones and that player's own.
        /// </summary>
        private static List<JsonObject> Visible(string typeName, string playerId)
        {
            return GetList(typeName).FindAll(document => document[PLAYER_ID] == null || playerId == (string)document[PLAYER_ID]);
        }

        private static List<JsonObject> Owned(string typeName, string playerId)
        {
            return GetList(typeName).FindAll(document => playerId == (string)document[PLAYER_ID]);
        }

        private static string Count(int count, string what)
        {
            return count + " " + what + (count == 1 ? string.Empty : "s");
        }
        #endregion

        #region Store
        private static void EnsureLoaded()
        {
            // A new device folder (the engine was reset elsewhere) is a new device.
            if (!s_loaded || s_loadedFor != Application.persistentDataPath)
            {
                Reset();
            }
        }

        private static List<JsonObject> GetList(string typeName)
        {
            if (!s_documents.ContainsKey(typeName))
            {
                s_documents[typeName] = new List<JsonObject>();
            }
            return s_documents[typeName];
        }

        private static JsonObject Find(string typeName, string objectId)
        {
            return GetList(typeName).Find(document => !string.IsNullOrEmpty(objectId) && objectId == (string)document[OBJECT_ID]);
        }

        /// <summary>
        /// Adds the document (a new id when it has none) or replaces the one with its id.
        /// </summary>
        private static JsonObject Put(string typeName, JsonObject document)
        {
            document[OBJECT_ID] = (string)document[OBJECT_ID] ?? NewId();
            List<JsonObject> list = GetList(typeName);
            int index = list.FindIndex(stored => (string)document[OBJECT_ID] == (string)stored[OBJECT_ID]);
            if (index < 0)
            {
                list.Add(document);
            }
            else
            {
                list[index] = document;
            }
            return document;
        }

        /// <summary>
        /// Reads typeName: [documents]; a seed document without an id gets a fixed one ("Type-1").
        /// </summary>
        private static void Load(JsonObject data, bool seed)
        {
            foreach (KeyValuePair<string, JsonNode> entry in data)
            {
                JsonArray documents = entry.Value as JsonArray;
                for (int i = 0; documents != null && i < documents.Count; ++i)
                {
                    JsonObject document = (JsonObject)documents[i].DeepClone();
                    if (seed)
                    {
                        document[OBJECT_ID] = (string)document[OBJECT_ID] ?? entry.Key + "-" + (i + 1);
                        s_seed.Add(document);
                    }
                    Put(entry.Key, document);
                }
            }
        }

        private static string StorePath()
        {
            return Application.persistentDataPath.TrimEnd('/', '\\') + ".kanga.json";
        }

        /// <summary>
        /// Stores the document, then writes every document the seed does not hold to the device's file.
        /// </summary>
        private static JsonObject Save(string typeName, JsonObject document)
        {
            Put(typeName, document);
            JsonObject file = new JsonObject { ["_about"] = "Stand-in game server data saved for the device folder of the same name" };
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

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
        #endregion
    }
}
