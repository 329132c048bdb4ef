// Stand-in for the Kanga SDK's user requests: create, fetch and update players.
using System;
using System.Collections;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class Users
    {
        public class UsersOptions
        {
            internal readonly string[] userIds;

            public UsersOptions(string[] userIds)
            {
                this.userIds = userIds;
            }
        }

        /// <summary>
        /// Only the fields given (not null) are changed.
        /// </summary>
        public class UpdateOptions
        {
            internal readonly string countryCode;
            internal readonly string advertisingID;
            internal readonly string vendorID;
            internal readonly string notificationToken;

            public UpdateOptions(string countryCode = null, string advertisingID = null, string vendorID = null, string notificationToken = null)
            {
                this.countryCode = countryCode;
                this.advertisingID = advertisingID;
                this.vendorID = vendorID;
                this.notificationToken = notificationToken;
            }
        }

        /// <summary>
        /// acquisition is the game's Player.Acquisition (a server object; the SDK stand-in cannot
        /// name the game's type); its mapped fields are stored on the player as "acquisition".
        /// </summary>
        public class UpdatePlayerAcquisitionDataOptions
        {
            internal readonly string playerID;
            internal readonly ServerObjectBase acquisition;

            public UpdatePlayerAcquisitionDataOptions(string playerID, ServerObjectBase acquisition)
            {
                this.playerID = playerID;
                this.acquisition = acquisition;
            }
        }

        /// <summary>
        /// The answer's hit 0 is the new Player; its auth details (for AuthDetails.SaveAuth) hold
        /// the player id and the game id.
        /// </summary>
        public static void CreateUser(string languageCode, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Hashtable abGroup = null)
        {
            Backend.CreateUser(languageCode, abGroup, failCallback, successCallback);
        }

        /// <summary>
        /// Hits are the players in the order asked; helper objects are their GDPRConsentRecords.
        /// Nothing is cached for this request, so cacheSuccessCallback is never called.
        /// </summary>
        public static void GetUsers(UsersOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.GetUsers(options == null ? null : options.userIds, failCallback, successCallback);
        }

        /// <summary>
        /// Updates the authenticated player; the answer's hit 0 is the updated Player. Nothing is
        /// cached for this request, so cacheSuccessCallback is never called.
        /// </summary>
        public static void UpdateUser(UpdateOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Hashtable changes = new Hashtable();
            if (options != null)
            {
                AddChange(changes, "countryCode", options.countryCode);
                AddChange(changes, "advertisingID", options.advertisingID);
                AddChange(changes, "vendorID", options.vendorID);
                AddChange(changes, "notificationToken", options.notificationToken);
            }
            Backend.UpdateUser(changes, failCallback, successCallback);
        }

        public static void UpdatePlayerAcquisitionData(UpdatePlayerAcquisitionDataOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback)
        {
            Backend.UpdateAcquisition(options == null ? null : options.playerID, options == null ? null : options.acquisition, failCallback, successCallback);
        }

        private static void AddChange(Hashtable changes, string key, string value)
        {
            if (value != null)
            {
                changes[key] = value;
            }
        }
    }
}
