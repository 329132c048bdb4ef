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

        /// <summary>
        /// Hits: the authenticated player's (and the shared) documents of searchCriteria.type; helperCriteria add helper objects.
        /// </summary>
        public static void GetInventory(BaseOptions options, CacheSearchCriteria searchCriteria, CacheSearchCriteria[] helperCriteria, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Query("Economy.GetInventory", options, searchCriteria, helperCriteria, failCallback, successCallback, cacheSuccessCallback);
        }

        public static void GetInventoryItems(BaseOptions options, CacheSearchCriteria searchCriteria, CacheSearchCriteria[] helperCriteria, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Query("Economy.GetInventoryItems", options, searchCriteria, helperCriteria, failCallback, successCallback, cacheSuccessCallback);
        }

        /// <summary>
        /// Succeeds when the receipt payload is not empty: hit 0 is the stored Purchase record.
        /// </summary>
        public static void RequestAppStorePurchase(AppStorePurchaseOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback)
        {
            Backend.Purchase("Economy.RequestAppStorePurchase", options.m_purchase, failCallback, successCallback);
        }
    }
}
