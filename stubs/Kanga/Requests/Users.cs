// Stand-in for the Kanga SDK's user requests: create, fetch and update players.
using System;
using System.Collections;
using System.Linq;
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

        /// <summary>
        /// Only the fields given (not null) are changed.
        /// </summary>
        public class UpdateOptions
        {
            internal readonly JsonObject m_changes = new JsonObject();

            public UpdateOptions(string countryCode = null, string advertisingID = null, string vendorID = null, string notificationToken = null)
            {
                string[] keys = { "countryCode", "advertisingID", "vendorID", "notificationToken" };
                string[] values = { countryCode, advertisingID, vendorID, notificationToken };
                for (int i = 0; i < keys.Length; ++i)
                {
                    if (values[i] != null)
                    {
                        m_changes[keys[i]] = values[i];
                    }
                }
            }
        }

        /// <summary>
        /// acquisition is the game's Player.Acquisition; its mapped fields are stored on the player as "acquisition".
        /// </summary>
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

        /// <summary>
        /// Hit 0 is the new Player; the answer's auth details (for AuthDetails.SaveAuth) hold its id and the game id.
        /// </summary>
        public static void CreateUser(string languageCode, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Hashtable abGroup = null)
        {
            Backend.CreateUser(languageCode, abGroup, failCallback, successCallback);
        }

        /// <summary>
        /// Not cached, so cacheSuccessCallback is never called.
        /// </summary>
        public static void GetUsers(UsersOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.GetUsers(options?.m_userIds, failCallback, successCallback);
        }

        /// <summary>
        /// Updates the authenticated player; not cached, so cacheSuccessCallback is never called.
        /// </summary>
        public static void UpdateUser(UpdateOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            JsonObject changes = options == null ? new JsonObject() : options.m_changes;
            Backend.UpdatePlayer("UpdateUser" + string.Concat(changes.Select(change => " " + change.Key + "=" + change.Value)), null, changes, failCallback, successCallback);
        }

        public static void UpdatePlayerAcquisitionData(UpdatePlayerAcquisitionDataOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback)
        {
            JsonObject changes = new JsonObject { ["acquisition"] = options.m_acquisition?.ToJson() };
            Backend.UpdatePlayer("UpdatePlayerAcquisitionData " + options.m_playerID, options.m_playerID ?? string.Empty, changes, failCallback, successCallback);
        }
    }
}
