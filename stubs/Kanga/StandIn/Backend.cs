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
    /// Documents (JSON objects with an "objectID") by type name: the seed Kanga/ServerData.json beside the app,
    /// plus what the server made or the host added, saved in "&lt;device folder&gt;.kanga.json". A document with a
    /// "playerID" is seen only by that player. Answers come one frame later in request order; offline every
    /// request fails, though a cached answer still comes.
    /// </summary>
    public static class Backend
    {
        private const string ABOUT_KEY = "_about";
        private const string OBJECT_ID = "objectID";
        private const string PLAYER_ID = "playerID";
        private const string PLAYER_TYPE = "Player";
        private const string CONSENT_RECORD_TYPE = "GDPRConsentRecord";

        private static readonly Dictionary<string, List<JsonObject>> s_documents = new Dictionary<string, List<JsonObject>>();
        /// <summary>
        /// The seed's own documents: the ones not saved for the device.
        /// </summary>
        private static readonly HashSet<JsonObject> s_seed = new HashSet<JsonObject>();
        private static readonly Dictionary<string, (double answeredAtMs, ResponseObjectHandler answer)> s_cache = new Dictionary<string, (double, ResponseObjectHandler)>();
        private static string s_gameId = string.Empty;
        private static string s_sessionPlayerId;
        private static bool s_loaded;
        private static string s_loadedFor;

        #region Host API
        /// <summary>
        /// Forgets everything (documents, cache, undelivered answers, the session player), reloads the seed,
        /// then the documents saved beside the current device folder.
        /// </summary>
        public static void Reset()
        {
            s_documents.Clear();
            s_seed.Clear();
            s_cache.Clear();
            Pump.Clear();
            s_sessionPlayerId = null;
            s_gameId = string.Empty;
            s_loaded = true;
            s_loadedFor = Application.persistentDataPath;
            Load(Path.Combine(AppContext.BaseDirectory, "Kanga", "ServerData.json"), true);
            Load(StorePath(), false);
        }

        /// <summary>
        /// Adds a document, or replaces the one with its objectID (one without gets a new id).
        /// </summary>
        public static void Add(string typeName, string json)
        {
            EnsureLoaded();
            Put(typeName, Json.Parse(json));
            Save();
        }

        /// <summary>
        /// Copies of every stored document of that type (all players'), in stored order.
        /// </summary>
        public static List<Hashtable> Documents(string typeName)
        {
            EnsureLoaded();
            return GetList(typeName).ConvertAll(document => (Hashtable)Json.ToPlain(JsonSerializer.SerializeToElement(document)));
        }
        #endregion

        #region SDK side
        /// <summary>
        /// The seed's game id, the one every CreateUser answer carries.
        /// </summary>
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
            string typeName = searchCriteria?.type?.Name;
            List<string> helperTypes = (helperCriteria ?? new CacheSearchCriteria[0]).Where(helper => helper?.type != null).Select(helper => helper.type.Name).ToList();
            string playerId = CurrentPlayerId();
            string label = request + " " + (typeName ?? "(no type)");
            Send(label, () =>
            {
                if (typeName == null)
                {
                    return Fail("The search criteria has no type.");
                }
                ResponseObjectHandler answer = new ResponseObjectHandler();
                Visible(typeName, playerId).ForEach(answer.AddHit);
                helperTypes.ForEach(helperType => Visible(helperType, playerId).ForEach(document => answer.AddHelper(helperType, document)));
                answer.m_summary = Count(answer.m_hits.Count, "hit") + string.Concat(answer.m_helpers.Select(pair => ", " + Count(pair.Value.Count, pair.Key)));
                return answer;
            }, fail, success, cacheSuccess, options == null ? 0 : options.cacheTimeOut, label + "|" + string.Join(",", helperTypes) + "|" + playerId);
        }

        internal static void CreateUser(string languageCode, Hashtable abGroup, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            JsonNode abGroupCopy = JsonSerializer.SerializeToNode(abGroup);
            Send("CreateUser", () =>
            {
                long now = Now();
                JsonObject player = new JsonObject { [OBJECT_ID] = NewId(), ["languageCode"] = languageCode, ["countryCode"] = null, ["advertisingID"] = null,
                    ["vendorID"] = null, ["notificationToken"] = null, ["createdAt"] = now, ["updatedAt"] = now };
                if (abGroupCopy != null)
                {
                    player["abGroup"] = abGroupCopy;
                }
                Put(PLAYER_TYPE, player);
                Save();
                ResponseObjectHandler answer = Answer(player, "player " + player[OBJECT_ID]);
                answer.m_authGameId = s_gameId;
                answer.m_authPlayerId = (string)player[OBJECT_ID];
                return answer;
            }, fail, success);
        }

        /// <summary>
        /// Hits: the players in the order asked; helper objects: their GDPRConsentRecords.
        /// </summary>
        internal static void GetUsers(string[] userIds, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            string[] ids = userIds == null ? new string[0] : (string[])userIds.Clone();
            Send("GetUsers " + string.Join(",", ids), () =>
            {
                ResponseObjectHandler answer = new ResponseObjectHandler { m_summary = Count(ids.Length, "player") };
                foreach (string id in ids)
                {
                    JsonObject player = Find(PLAYER_TYPE, id);
                    if (player == null)
                    {
                        return Fail("No player " + id + ".");
                    }
                    answer.AddHit(player);
                    GetList(CONSENT_RECORD_TYPE).FindAll(record => id == (string)record[PLAYER_ID]).ForEach(record => answer.AddHelper(CONSENT_RECORD_TYPE, record));
                }
                return ids.Length == 0 ? Fail("No user ids were given.") : answer;
            }, fail, success);
        }

        /// <summary>
        /// Sets the changed keys on the player (the authenticated one when playerId is null); the hit is the player.
        /// </summary>
        internal static void UpdatePlayer(string label, string playerId, JsonObject changes, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            Send(label, () =>
            {
                string id = playerId ?? CurrentPlayerId();
                JsonObject player = Find(PLAYER_TYPE, id);
                if (player == null)
                {
                    return Fail("No player " + id + ".");
                }
                foreach (KeyValuePair<string, JsonNode> change in changes)
                {
                    player[change.Key] = change.Value?.DeepClone();
                }
                player["updatedAt"] = Now();
                Save();
                return Answer(player, "player " + id);
            }, fail, success);
        }

        /// <summary>
        /// Stores a Purchase record of the authenticated player when the receipt payload is not empty.
        /// </summary>
        internal static void Purchase(string request, JsonObject purchase, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            string productId = (string)purchase["productID"];
            Send(request + " " + productId, () =>
            {
                if (string.IsNullOrEmpty((string)purchase["payload"]))
                {
                    return Fail("The purchase of " + productId + " has no receipt payload.");
                }
                string playerId = CurrentPlayerId();
                if (Find(PLAYER_TYPE, playerId) == null)
                {
                    return Fail("No player " + playerId + ".");
                }
                JsonObject record = (JsonObject)purchase.DeepClone();
                record[OBJECT_ID] = NewId();
                record[PLAYER_ID] = playerId;
                record["purchasedAt"] = Now();
                Put("Purchase", record);
                Save();
                return Answer(record, "purchase " + record[OBJECT_ID]);
            }, fail, success);
        }

        /// <summary>
        /// Keeps {consentID, status, deviceTime} in the player's GDPRConsentRecord, replacing an earlier answer.
        /// </summary>
        internal static void UpdateConsent(string consentID, bool agreed, long deviceTime, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            string status = agreed ? "consented" : "refused";
            Send("Consents.Update " + consentID + " " + status, () =>
            {
                string playerId = CurrentPlayerId();
                if (Find(PLAYER_TYPE, playerId) == null)
                {
                    return Fail("No player " + playerId + ".");
                }
                JsonObject record = GetList(CONSENT_RECORD_TYPE).LastOrDefault(stored => playerId == (string)stored[PLAYER_ID]);
                if (record == null)
                {
                    record = new JsonObject { [OBJECT_ID] = NewId(), [PLAYER_ID] = playerId };
                    Put(CONSENT_RECORD_TYPE, record);
                }
                if (!(record["consents"] is JsonArray))
                {
                    record["consents"] = new JsonArray();
                }
                JsonArray consents = (JsonArray)record["consents"];
                consents.RemoveAll(consent => consent is JsonObject stored && consentID == (string)stored["consentID"]);
                consents.Add(new JsonObject { ["consentID"] = consentID, ["status"] = status, ["deviceTime"] = deviceTime });
                record["updatedAt"] = Now();
                Save();
                return Answer(record, "player " + playerId);
            }, fail, success);
        }
        #endregion

        #region Answers
        /// <summary>
        /// The one answer path: handle runs on the next frame (in request order) and answers through fail or
        /// success. With cacheTimeOut &gt; 0 and the same query answered within that many ms, cacheSuccess gets
        /// that answer first.
        /// </summary>
        private static void Send(string label, Func<ResponseObjectHandler> handle, Action<Hashtable> fail, Action<ResponseObjectHandler> success,
            Action<ResponseObjectHandler> cacheSuccess = null, int cacheTimeOut = 0, string cacheKey = null)
        {
            EnsureLoaded();
            (double answeredAtMs, ResponseObjectHandler answer) cached;
            if (cacheSuccess != null && cacheTimeOut > 0 && s_cache.TryGetValue(cacheKey, out cached) && Pump.NowMs - cached.answeredAtMs <= cacheTimeOut)
            {
                Pump.NextFrame(() =>
                {
                    Debug.Log("Kanga: " + label + " -> cached " + cached.answer.m_summary);
                    cacheSuccess(cached.answer);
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
                if (cacheKey != null)
                {
                    s_cache[cacheKey] = (Pump.NowMs, answer);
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
        /// The player requests act for: the one given to Handler.Initialize, else the one this device saved.
        /// </summary>
        private static string CurrentPlayerId()
        {
            return string.IsNullOrEmpty(s_sessionPlayerId) ? PlayerPrefs.GetString(AuthDetails.PLAYER_ID_KEY, string.Empty) : s_sessionPlayerId;
        }

        /// <summary>
        /// The documents of a type a player may see: shared ones and that player's own.
        /// </summary>
        private static List<JsonObject> Visible(string typeName, string playerId)
        {
            return GetList(typeName).FindAll(document => string.IsNullOrEmpty((string)document[PLAYER_ID]) || playerId == (string)document[PLAYER_ID]);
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
            return string.IsNullOrEmpty(objectId) ? null : GetList(typeName).Find(document => objectId == (string)document[OBJECT_ID]);
        }

        private static void Put(string typeName, JsonObject document)
        {
            if (string.IsNullOrEmpty((string)document[OBJECT_ID]))
            {
                document[OBJECT_ID] = NewId();
            }
            List<JsonObject> list = GetList(typeName);
            int index = list.FindIndex(stored => (string)document[OBJECT_ID] == (string)stored[OBJECT_ID]);
            if (index >= 0)
            {
                list[index] = document;
            }
            else
            {
                list.Add(document);
            }
        }

        /// <summary>
        /// Reads a file of typeName: [documents]; a seed document without an id gets a fixed one ("Type-1").
        /// </summary>
        private static void Load(string path, bool seed)
        {
            if (path == null || !File.Exists(path))
            {
                if (seed)
                {
                    Debug.LogWarning("Kanga: no server data at Kanga/ServerData.json; the server starts empty");
                }
                return;
            }
            JsonObject data;
            try
            {
                data = Json.Parse(File.ReadAllText(path));
            }
            catch (Exception exception)
            {
                Debug.LogError("Kanga: cannot read " + Path.GetFileName(path) + ": " + exception.Message);
                return;
            }
            if (seed)
            {
                s_gameId = (string)data["gameId"] ?? string.Empty;
            }
            foreach (KeyValuePair<string, JsonNode> entry in data)
            {
                JsonArray documents = entry.Key == ABOUT_KEY ? null : entry.Value as JsonArray;
                for (int i = 0; documents != null && i < documents.Count; ++i)
                {
                    if (!(documents[i] is JsonObject document))
                    {
                        continue;
                    }
                    document = (JsonObject)document.DeepClone();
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
            string folder = Application.persistentDataPath;
            return string.IsNullOrEmpty(folder) ? null : folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + ".kanga.json";
        }

        private static void Save()
        {
            string path = StorePath();
            if (path == null)
            {
                return;
            }
            JsonObject file = new JsonObject { [ABOUT_KEY] = "Stand-in game server data saved for the device folder of the same name" };
            foreach (string typeName in s_documents.Keys.OrderBy(name => name, StringComparer.Ordinal))
            {
                JsonNode[] saved = s_documents[typeName].Where(document => !s_seed.Contains(document)).Select(document => document.DeepClone()).ToArray();
                if (saved.Length > 0)
                {
                    file[typeName] = new JsonArray(saved);
                }
            }
            File.WriteAllText(path, file.ToJsonString(new JsonSerializerOptions(Json.Options) { WriteIndented = true }));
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
