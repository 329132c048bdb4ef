// Stand-in for the Kanga SDK's user requests: create, fetch and update players.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class Users
    {
        public class UsersOptions
        {
            internal readonly string[] m_userIds;

            public UsersOptions(string[] userIds)
            {
                m_userIds = userIds;
            }
        }

        // Only the fields given (not null) are changed.
        public class UpdateOptions
        {
            internal readonly JsonObject m_changes;

            public UpdateOptions(string countryCode = null, string advertisingID = null, string vendorID = null, string notificationToken = null)
            {
                m_changes = new JsonObject { ["countryCode"] = countryCode, ["advertisingID"] = advertisingID, ["vendorID"] = vendorID, ["notificationToken"] = notificationToken };
                m_changes.Where(change => change.Value == null).Select(change => change.Key).ToList().ForEach(key => m_changes.Remove(key));
            }
        }

        // acquisition is the game's Player.Acquisition, stored on the player as "acquisition".
        public class UpdatePlayerAcquisitionDataOptions
        {
            internal readonly string m_playerID;
            internal readonly ServerObjectBase m_acquisition;

            public UpdatePlayerAcquisitionDataOptions(string playerID, ServerObjectBase acquisition)
            {
                m_playerID = playerID;
                m_acquisition = acquisition;
            }
        }

        // Hit 0 is the new Player; the answer carries its auth details for AuthDetails.SaveAuth. abGroup is not kept.
        public static void CreateUser(string languageCode, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Hashtable abGroup = null)
        {
            Backend.Send("CreateUser", () =>
            {
                JsonObject player = new JsonObject { ["languageCode"] = languageCode, ["updatedAt"] = Backend.Now() };
                ResponseObjectHandler answer = Backend.Answer(Backend.Save("Player", player), "player " + player["objectID"]);
                answer.m_authGameId = Backend.GameId;
                answer.m_authPlayerId = (string)player["objectID"];
                return answer;
            }, failCallback, successCallback);
        }

        // Hits: the players asked for; helper objects: their GDPRConsentRecords. Not cached.
        public static void GetUsers(UsersOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Send("GetUsers " + string.Join(",", options.m_userIds), () =>
            {
                ResponseObjectHandler answer = new ResponseObjectHandler { m_summary = "players: " + options.m_userIds.Length };
                foreach (string id in options.m_userIds)
                {
                    if (Backend.Find("Player", id) == null)
                    {
                        return Backend.Fail("No player " + id + ".");
                    }
                    answer.AddHit(Backend.Find("Player", id));
                    Backend.Owned("GDPRConsentRecord", id).ForEach(record => answer.AddHelper("GDPRConsentRecord", record));
                }
                return answer;
            }, failCallback, successCallback);
        }

        // Updates the authenticated player; not cached.
        public static void UpdateUser(UpdateOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            UpdatePlayer("UpdateUser" + string.Concat(options.m_changes.Select(change => " " + change.Key + "=" + change.Value)), null, options.m_changes, failCallback, successCallback);
        }

        public static void UpdatePlayerAcquisitionData(UpdatePlayerAcquisitionDataOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback)
        {
            // Acquisition's keys are its field names.
            JsonObject changes = new JsonObject { ["acquisition"] = JsonSerializer.SerializeToNode(options.m_acquisition, options.m_acquisition.GetType(), new JsonSerializerOptions { IncludeFields = true }) };
            UpdatePlayer("UpdatePlayerAcquisitionData " + options.m_playerID, options.m_playerID, changes, failCallback, successCallback);
        }

        // Sets the keys on the player (null: the session's); hit 0 is the player.
        private static void UpdatePlayer(string label, string playerId, JsonObject changes, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback)
        {
            Backend.Send(label, () => Backend.WithPlayer(playerId, player =>
            {
                foreach (KeyValuePair<string, JsonNode> change in changes)
                {
                    player[change.Key] = change.Value?.DeepClone();
                }
                player["updatedAt"] = Backend.Now();
                return Backend.Answer(Backend.Save("Player", player), "player " + player["objectID"]);
            }), failCallback, successCallback);
        }
    }
}
