// Stand-in for the Kanga SDK's economy requests: inventory queries and app-store purchases.
using System;
using System.Collections;
using System.Text.Json.Nodes;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class Economy
    {
        public class AppStorePurchaseOptions
        {
            internal readonly JsonObject m_purchase;

            public AppStorePurchaseOptions(string productDefinitionID, string payload, bool restore, string localisedPrice, string currencyCode, string store)
            {
                m_purchase = new JsonObject { ["productID"] = productDefinitionID, ["payload"] = payload, ["restore"] = restore,
                    ["localisedPrice"] = localisedPrice, ["currencyCode"] = currencyCode, ["store"] = store, ["subscription"] = false };
            }
        }

        // Hits: the player's and the shared documents of searchCriteria.type.
        public static void GetInventory(BaseOptions options, CacheSearchCriteria searchCriteria, CacheSearchCriteria[] helperCriteria, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Query("Economy.GetInventory", options, searchCriteria, helperCriteria, failCallback, successCallback, cacheSuccessCallback);
        }

        public static void GetInventoryItems(BaseOptions options, CacheSearchCriteria searchCriteria, CacheSearchCriteria[] helperCriteria, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Query("Economy.GetInventoryItems", options, searchCriteria, helperCriteria, failCallback, successCallback, cacheSuccessCallback);
        }

        public static void RequestAppStorePurchase(AppStorePurchaseOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback)
        {
            Purchase("Economy.RequestAppStorePurchase", (JsonObject)options.m_purchase.DeepClone(), failCallback, successCallback);
        }

        // Succeeds with a non-empty receipt payload; hit 0 is the stored Purchase.
        internal static void Purchase(string request, JsonObject purchase, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback)
        {
            Backend.Send(request + " " + purchase["productID"], () => string.IsNullOrEmpty((string)purchase["payload"])
                ? Backend.Fail("The purchase of " + purchase["productID"] + " has no receipt payload.")
                : Backend.WithPlayer(null, player =>
                {
                    purchase["playerID"] = (string)player["objectID"];
                    purchase["purchasedAt"] = Backend.Now();
                    return Backend.Answer(Backend.Save("Purchase", purchase), "purchase " + purchase["objectID"]);
                }), failCallback, successCallback);
        }
    }
}
