// Stand-in for the Kanga game server: an in-process document store that answers the SDK's requests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using UnityEngine;
using KangaRequests;

namespace Kanga.StandIn
{
    /// <summary>
    /// Documents (JSON objects with an "objectID") are kept by type name, seeded from
    /// Kanga/ServerData.json beside the app, plus what the server created or the host added,
    /// which is saved in "&lt;device folder&gt;.kanga.json" so the next run on that folder finds it.
    /// A document with a "playerID" belongs to that player and only that player's requests see
    /// it. Every request is answered on the next frame, in request order; offline (internet not
    /// reachable) every request fails, though a cached answer still comes.
    /// </summary>
    public static class Backend
    {
        private const string SEED_FILE = "ServerData.json";
        private const string SEED_FOLDER = "Kanga";
        private const string STORE_SUFFIX = ".kanga.json";
        private const string ABOUT_KEY = "_about";
        private const string GAME_ID_KEY = "gameId";
        private const string OBJECT_ID = "objectID";
        private const string PLAYER_ID = "playerID";

        private const string PLAYER_TYPE = "Player";
        private const string PURCHASE_TYPE = "Purchase";
        private const string PRODUCT_TYPE = "Product";
        private const string CONSENT_RECORD_TYPE = "GDPRConsentRecord";

        private const string CONSENTED = "consented";
        private const string REFUSED = "refused";

        /// <summary>
        /// What the server answers: hits, helper objects by type name, auth details or an error.
        /// Documents are copied when added, so the answer keeps what the store held then.
        /// </summary>
        private sealed class Answer
        {
            public readonly List<Hashtable> hits = new List<Hashtable>();
            public readonly Dictionary<string, List<Hashtable>> helpers = new Dictionary<string, List<Hashtable>>();
            public Hashtable auth;
            public Hashtable error;
            public string summary;

            public static Answer Fail(string error, string message)
            {
                Answer answer = new Answer();
                answer.error = new Hashtable();
                answer.error["error"] = error;
                answer.error["message"] = message;
                answer.summary = "failed: " + message;
                return answer;
            }

            public void AddHit(Hashtable document)
            {
                hits.Add((Hashtable)Json.Copy(document));
            }

            public void AddHelper(string typeName, Hashtable document)
            {
                List<Hashtable> list;
                if (!helpers.TryGetValue(typeName, out list))
                {
                    list = new List<Hashtable>();
                    helpers[typeName] = list;
                }
                list.Add((Hashtable)Json.Copy(document));
            }

            public ResponseObjectHandler ToResponse()
            {
                return new ResponseObjectHandler(hits, helpers, auth);
            }
        }

        private sealed class CachedAnswer
        {
            public double answeredAtMs;
            public Answer answer;
        }

        private static readonly Dictionary<string, List<Hashtable>> s_documents = new Dictionary<string, List<Hashtable>>();
        /// <summary>
        /// "type/objectID" of the documents saved in the device's store file.
        /// </summary>
        private static readonly HashSet<string> s_saved = new HashSet<string>();
        private static readonly Dictionary<string, CachedAnswer> s_cache = new Dictionary<string, CachedAnswer>();
        private static string s_gameId = string.Empty;
        private static string s_sessionPlayerId;
        private static bool s_loaded;
        private static string s_loadedFor;

        #region Host API
        /// <summary>
        /// Forgets everything (documents, cache, answers not yet delivered, the session player),
        /// reloads the seed, then the documents saved beside the current device folder.
        /// </summary>
        public static void Reset()
        {
            s_documents.Clear();
            s_saved.Clear();
            s_cache.Clear();
            Pump.Clear();
            s_sessionPlayerId = null;
            s_gameId = string.Empty;
            s_loaded = true;
            s_loadedFor = Application.persistentDataPath;

            LoadSeed();
            LoadStore();
        }

        /// <summary>
        /// Adds (or replaces, by objectID) a document of that type; one without an objectID gets
        /// a new one. Saved in the device's store file.
        /// </summary>
        public static void Add(string typeName, string json)
        {
            EnsureLoaded();
            Hashtable document = Json.Parse(json) as Hashtable;
            if (string.IsNullOrEmpty(typeName) || document == null)
            {
                throw new ArgumentException("Backend.Add needs a type name and a JSON object");
            }
            Store(typeName, document);
            Save();
        }

        /// <summary>
        /// Copies of every stored document of that type (all players'), in stored order.
        /// </summary>
        public static List<Hashtable> Documents(string typeName)
        {
            EnsureLoaded();
            List<Hashtable> copies = new List<Hashtable>();
            foreach (Hashtable document in GetList(typeName))
            {
                copies.Add((Hashtable)Json.Copy(document));
            }
            return copies;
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
        /// A query for the documents of searchCriteria.type (hits) and of each helper criteria's
        /// type (helper objects). With cacheTimeOut &gt; 0 and the same query answered within
        /// that many milliseconds, cacheSuccess gets the cached answer first.
        /// </summary>
        internal static void Query(string request, BaseOptions options, CacheSearchCriteria searchCriteria, CacheSearchCriteria[] helperCriteria,
            Action<Hashtable> fail, Action<ResponseObjectHandler> success, Action<ResponseObjectHandler> cacheSuccess)
        {
            EnsureLoaded();
            string typeName = searchCriteria != null && searchCriteria.type != null ? searchCriteria.type.Name : null;
            List<string> helperTypes = new List<string>();
            StringBuilder key = new StringBuilder(request).Append('|').Append(typeName);
            if (searchCriteria != null)
            {
                key.Append('|').Append(searchCriteria.includeInServerResponse);
            }
            if (helperCriteria != null)
            {
                foreach (CacheSearchCriteria helper in helperCriteria)
                {
                    if (helper != null && helper.type != null)
                    {
                        helperTypes.Add(helper.type.Name);
                        key.Append('|').Append(helper.type.Name).Append(':').Append(helper.includeInServerResponse);
                    }
                }
            }
            string playerId = CurrentPlayerId();
            key.Append("|player:").Append(playerId);
            string cacheKey = key.ToString();
            int cacheTimeOut = options != null ? options.cacheTimeOut : 0;
            string label = request + " " + (typeName ?? "(no type)");

            CachedAnswer cached;
            if (cacheSuccess != null && cacheTimeOut > 0 && s_cache.TryGetValue(cacheKey, out cached)
                && Pump.NowMs - cached.answeredAtMs <= cacheTimeOut)
            {
                Answer cachedAnswer = cached.answer;
                Pump.NextFrame(() =>
                {
                    Debug.Log("Kanga: " + label + " -> cached " + cachedAnswer.summary);
                    cacheSuccess(cachedAnswer.ToResponse());
                });
            }

            Send(label, () =>
            {
                if (typeName == null)
                {
                    return Answer.Fail("bad_request", "The search criteria has no type.");
                }
                Answer answer = new Answer();
                foreach (Hashtable document in Visible(typeName, playerId))
                {
                    answer.AddHit(document);
                }
                foreach (string helperType in helperTypes)
                {
                    foreach (Hashtable document in Visible(helperType, playerId))
                    {
                        answer.AddHelper(helperType, document);
                    }
                }
                answer.summary = Count(answer.hits.Count, "hit");
                foreach (KeyValuePair<string, List<Hashtable>> pair in answer.helpers)
                {
                    answer.summary += ", " + Count(pair.Value.Count, pair.Key);
                }
                CachedAnswer entry = new CachedAnswer();
                entry.answer = answer;
                entry.answeredAtMs = Pump.NowMs;
                s_cache[cacheKey] = entry;
                return answer;
            }, fail, success);
        }

        internal static void CreateUser(string languageCode, Hashtable abGroup, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            EnsureLoaded();
            Hashtable abGroupCopy = abGroup == null ? null : (Hashtable)ServerObjectBase.ToJsonValue(abGroup);
            Send("CreateUser", () =>
            {
                long now = UnixTimeMs();
                Hashtable player = new Hashtable();
                player[OBJECT_ID] = NewId();
                player["languageCode"] = languageCode;
                player["countryCode"] = null;
                player["advertisingID"] = null;
                player["vendorID"] = null;
                player["notificationToken"] = null;
                player["createdAt"] = now;
                player["updatedAt"] = now;
                if (abGroupCopy != null)
                {
                    player["abGroup"] = abGroupCopy;
                }
                Store(PLAYER_TYPE, player);
                Save();

                Answer answer = new Answer();
                answer.AddHit(player);
                answer.auth = new Hashtable();
                answer.auth["gameId"] = s_gameId;
                answer.auth["playerId"] = player[OBJECT_ID];
                answer.summary = "player " + player[OBJECT_ID];
                return answer;
            }, fail, success);
        }

        internal static void GetUsers(string[] userIds, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            EnsureLoaded();
            string[] ids = userIds == null ? new string[0] : (string[])userIds.Clone();
            Send("GetUsers " + string.Join(",", ids), () =>
            {
                if (ids.Length == 0)
                {
                    return Answer.Fail("bad_request", "No user ids were given.");
                }
                Answer answer = new Answer();
                foreach (string id in ids)
                {
                    Hashtable player = Find(PLAYER_TYPE, id);
                    if (player == null)
                    {
                        return Answer.Fail("not_found", "No player " + id + ".");
                    }
                    answer.AddHit(player);
                    foreach (Hashtable record in Visible(CONSENT_RECORD_TYPE, id))
                    {
                        if (id == record[PLAYER_ID] as string)
                        {
                            answer.AddHelper(CONSENT_RECORD_TYPE, record);
                        }
                    }
                }
                answer.summary = Count(answer.hits.Count, "player");
                return answer;
            }, fail, success);
        }

        internal static void UpdateUser(Hashtable changes, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            EnsureLoaded();
            StringBuilder label = new StringBuilder("UpdateUser");
            foreach (DictionaryEntry change in changes)
            {
                label.Append(' ').Append(change.Key).Append('=').Append(change.Value);
            }
            Send(label.ToString(), () =>
            {
                Hashtable player;
                Answer failure = AuthenticatedPlayer(out player);
                if (failure != null)
                {
                    return failure;
                }
                foreach (DictionaryEntry change in changes)
                {
                    player[change.Key] = change.Value;
                }
                player["updatedAt"] = UnixTimeMs();
                MarkSaved(PLAYER_TYPE, player);
                Save();

                Answer answer = new Answer();
                answer.AddHit(player);
                answer.summary = "player " + player[OBJECT_ID];
                return answer;
            }, fail, success);
        }

        /// <summary>
        /// Keeps the acquisition data on the player, under "acquisition" (its mapped fields).
        /// </summary>
        internal static void UpdateAcquisition(string playerId, ServerObjectBase acquisition, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            EnsureLoaded();
            Hashtable data = acquisition == null ? null : acquisition.ToTable();
            Send("UpdatePlayerAcquisitionData " + playerId, () =>
            {
                if (data == null)
                {
                    return Answer.Fail("bad_request", "No acquisition data was given.");
                }
                Hashtable player = string.IsNullOrEmpty(playerId) ? null : Find(PLAYER_TYPE, playerId);
                if (player == null)
                {
                    return Answer.Fail("not_found", "No player " + playerId + ".");
                }
                player["acquisition"] = data;
                player["updatedAt"] = UnixTimeMs();
                MarkSaved(PLAYER_TYPE, player);
                Save();

                Answer answer = new Answer();
                answer.AddHit(player);
                answer.summary = "player " + playerId;
                return answer;
            }, fail, success);
        }

        /// <summary>
        /// Stores a Purchase record of the authenticated player when the receipt payload is not
        /// empty; the answer is the record with the product's documents as helper objects.
        /// </summary>
        internal static void Purchase(string request, Hashtable purchase, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            EnsureLoaded();
            string productId = purchase["productID"] as string;
            Send(request + " " + productId, () =>
            {
                if (string.IsNullOrEmpty(purchase["payload"] as string))
                {
                    return Answer.Fail("invalid_receipt", "The purchase of " + productId + " has no receipt payload.");
                }
                Hashtable player;
                Answer failure = AuthenticatedPlayer(out player);
                if (failure != null)
                {
                    return failure;
                }
                Hashtable record = (Hashtable)Json.Copy(purchase);
                record[OBJECT_ID] = NewId();
                record[PLAYER_ID] = player[OBJECT_ID];
                record["purchasedAt"] = UnixTimeMs();
                Store(PURCHASE_TYPE, record);
                Save();

                Answer answer = new Answer();
                answer.AddHit(record);
                foreach (Hashtable product in GetList(PRODUCT_TYPE))
                {
                    if (IsProduct(product, productId))
                    {
                        answer.AddHelper(PRODUCT_TYPE, product);
                    }
                }
                answer.summary = "purchase " + record[OBJECT_ID];
                return answer;
            }, fail, success);
        }

        internal static void UpdateConsent(string consentID, bool agreed, long deviceTime, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            EnsureLoaded();
            string status = agreed ? CONSENTED : REFUSED;
            Send("Consents.Update " + consentID + " " + status, () =>
            {
                if (string.IsNullOrEmpty(consentID))
                {
                    return Answer.Fail("bad_request", "No consent id was given.");
                }
                Hashtable player;
                Answer failure = AuthenticatedPlayer(out player);
                if (failure != null)
                {
                    return failure;
                }
                string playerId = (string)player[OBJECT_ID];
                Hashtable record = null;
                foreach (Hashtable stored in GetList(CONSENT_RECORD_TYPE))
                {
                    if (playerId == stored[PLAYER_ID] as string)
                    {
                        record = stored;
                    }
                }
                if (record == null)
                {
                    record = new Hashtable();
                    record[OBJECT_ID] = NewId();
                    record[PLAYER_ID] = playerId;
                    record["consents"] = new ArrayList();
                    Store(CONSENT_RECORD_TYPE, record);
                }
                ArrayList consents = record["consents"] as ArrayList;
                if (consents == null)
                {
                    consents = new ArrayList();
                    record["consents"] = consents;
                }
                for (int i = consents.Count - 1; i >= 0; --i)
                {
                    Hashtable consent = consents[i] as Hashtable;
                    if (consent != null && consentID == consent["consentID"] as string)
                    {
                        consents.RemoveAt(i);
                    }
                }
                Hashtable newConsent = new Hashtable();
                newConsent["consentID"] = consentID;
                newConsent["status"] = status;
                newConsent["deviceTime"] = deviceTime;
                consents.Add(newConsent);
                record["updatedAt"] = UnixTimeMs();
                MarkSaved(CONSENT_RECORD_TYPE, record);
                Save();

                Answer answer = new Answer();
                answer.AddHit(record);
                answer.summary = "player " + playerId;
                return answer;
            }, fail, success);
        }
        #endregion

        #region Answers
        /// <summary>
        /// Runs handle on the next frame (in request order) and answers through fail or success.
        /// </summary>
        private static void Send(string label, Func<Answer> handle, Action<Hashtable> fail, Action<ResponseObjectHandler> success)
        {
            Pump.NextFrame(() =>
            {
                Answer answer;
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    answer = Answer.Fail("no_connection", "The server cannot be reached.");
                }
                else
                {
                    answer = handle();
                }
                Debug.Log("Kanga: " + label + " -> " + answer.summary);
                if (answer.error != null)
                {
                    if (fail != null)
                    {
                        fail(answer.error);
                    }
                }
                else if (success != null)
                {
                    success(answer.ToResponse());
                }
            });
        }

        /// <summary>
        /// The player requests act for: the one given to Handler.Initialize, else the one whose
        /// auth this device saved.
        /// </summary>
        private static string CurrentPlayerId()
        {
            if (!string.IsNullOrEmpty(s_sessionPlayerId))
            {
                return s_sessionPlayerId;
            }
            return PlayerPrefs.GetString(AuthDetails.PLAYER_ID_KEY, string.Empty);
        }

        private static Answer AuthenticatedPlayer(out Hashtable player)
        {
            string playerId = CurrentPlayerId();
            player = string.IsNullOrEmpty(playerId) ? null : Find(PLAYER_TYPE, playerId);
            if (string.IsNullOrEmpty(playerId))
            {
                return Answer.Fail("not_authenticated", "No player is signed in.");
            }
            if (player == null)
            {
                return Answer.Fail("not_found", "No player " + playerId + ".");
            }
            return null;
        }

        /// <summary>
        /// The documents of a type a player may see: shared ones and that player's own.
        /// </summary>
        private static List<Hashtable> Visible(string typeName, string playerId)
        {
            List<Hashtable> visible = new List<Hashtable>();
            foreach (Hashtable document in GetList(typeName))
            {
                string owner = document[PLAYER_ID] as string;
                if (string.IsNullOrEmpty(owner) || owner == playerId)
                {
                    visible.Add(document);
                }
            }
            return visible;
        }

        private static bool IsProduct(Hashtable product, string productId)
        {
            if (string.IsNullOrEmpty(productId))
            {
                return false;
            }
            string[] keys = { OBJECT_ID, "productID", "productCode", "productDefinitionID", "clientID" };
            foreach (string key in keys)
            {
                if (productId == product[key] as string)
                {
                    return true;
                }
            }
            return false;
        }

        private static string Count(int count, string what)
        {
            return count + " " + what + (count == 1 ? string.Empty : "s");
        }
        #endregion

        #region Store
        private static void EnsureLoaded()
        {
            // A new device folder (the engine was reset elsewhere) is a new device: load its data.
            if (!s_loaded || s_loadedFor != Application.persistentDataPath)
            {
                Reset();
            }
        }

        private static List<Hashtable> GetList(string typeName)
        {
            List<Hashtable> list;
            if (!s_documents.TryGetValue(typeName, out list))
            {
                list = new List<Hashtable>();
                s_documents[typeName] = list;
            }
            return list;
        }

        private static Hashtable Find(string typeName, string objectId)
        {
            foreach (Hashtable document in GetList(typeName))
            {
                if (objectId == document[OBJECT_ID] as string)
                {
                    return document;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a document, or replaces the one with its objectID, and marks it for saving.
        /// </summary>
        private static void Store(string typeName, Hashtable document)
        {
            Put(typeName, document);
            MarkSaved(typeName, document);
        }

        private static void Put(string typeName, Hashtable document)
        {
            if (string.IsNullOrEmpty(document[OBJECT_ID] as string))
            {
                document[OBJECT_ID] = NewId();
            }
            List<Hashtable> list = GetList(typeName);
            for (int i = 0; i < list.Count; ++i)
            {
                if ((string)document[OBJECT_ID] == list[i][OBJECT_ID] as string)
                {
                    list[i] = document;
                    return;
                }
            }
            list.Add(document);
        }

        private static void MarkSaved(string typeName, Hashtable document)
        {
            s_saved.Add(typeName + "/" + document[OBJECT_ID]);
        }

        private static void LoadSeed()
        {
            string path = Path.Combine(AppContext.BaseDirectory, SEED_FOLDER, SEED_FILE);
            if (!File.Exists(path))
            {
                Debug.LogWarning("Kanga: no server data at " + Path.Combine(SEED_FOLDER, SEED_FILE) + "; the server starts empty");
                return;
            }
            Hashtable seed = Json.Parse(File.ReadAllText(path)) as Hashtable;
            if (seed == null)
            {
                Debug.LogError("Kanga: " + SEED_FILE + " is not a JSON object");
                return;
            }
            s_gameId = seed[GAME_ID_KEY] as string ?? string.Empty;
            foreach (DictionaryEntry entry in seed)
            {
                string typeName = (string)entry.Key;
                ArrayList documents = entry.Value as ArrayList;
                if (typeName == ABOUT_KEY || typeName == GAME_ID_KEY || documents == null)
                {
                    continue;
                }
                for (int i = 0; i < documents.Count; ++i)
                {
                    Hashtable document = documents[i] as Hashtable;
                    if (document == null)
                    {
                        continue;
                    }
                    // A seed document without an id gets a fixed one, so a saved copy replaces it.
                    if (string.IsNullOrEmpty(document[OBJECT_ID] as string))
                    {
                        document[OBJECT_ID] = typeName + "-" + (i + 1);
                    }
                    Put(typeName, document);
                }
            }
        }

        private static string StorePath()
        {
            string folder = Application.persistentDataPath;
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }
            folder = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return folder + STORE_SUFFIX;
        }

        private static void LoadStore()
        {
            string path = StorePath();
            if (path == null || !File.Exists(path))
            {
                return;
            }
            Hashtable saved;
            try
            {
                saved = Json.Parse(File.ReadAllText(path)) as Hashtable;
            }
            catch (Exception exception)
            {
                Debug.LogError("Kanga: cannot read the saved server data: " + exception.Message);
                return;
            }
            if (saved == null)
            {
                return;
            }
            foreach (DictionaryEntry entry in saved)
            {
                ArrayList documents = entry.Value as ArrayList;
                if ((string)entry.Key == ABOUT_KEY || documents == null)
                {
                    continue;
                }
                foreach (object item in documents)
                {
                    Hashtable document = item as Hashtable;
                    if (document != null)
                    {
                        Store((string)entry.Key, document);
                    }
                }
            }
        }

        private static void Save()
        {
            string path = StorePath();
            if (path == null)
            {
                return;
            }
            OrderedDictionary file = new OrderedDictionary();
            file[ABOUT_KEY] = "Stand-in game server data saved for the device folder of the same name";
            List<string> typeNames = new List<string>(s_documents.Keys);
            typeNames.Sort(StringComparer.Ordinal);
            foreach (string typeName in typeNames)
            {
                ArrayList documents = new ArrayList();
                foreach (Hashtable document in s_documents[typeName])
                {
                    if (s_saved.Contains(typeName + "/" + document[OBJECT_ID]))
                    {
                        documents.Add(document);
                    }
                }
                if (documents.Count > 0)
                {
                    file[typeName] = documents;
                }
            }
            File.WriteAllText(path, Json.Write(file, true));
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        private static long UnixTimeMs()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
        #endregion
    }
}
