// Stand-in for the Kanga SDK's economy requests: inventory queries and app-store purchases.
using System;
using System.Collections;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class Economy
    {
        public class AppStorePurchaseOptions
        {
            internal readonly string productDefinitionID;
            internal readonly string payload;
            internal readonly bool restore;
            internal readonly string localisedPrice;
            internal readonly string currencyCode;
            internal readonly string store;

            public AppStorePurchaseOptions(string productDefinitionID, string payload, bool restore, string localisedPrice, string currencyCode, string store)
            {
                this.productDefinitionID = productDefinitionID;
                this.payload = payload;
                this.restore = restore;
                this.localisedPrice = localisedPrice;
                this.currencyCode = currencyCode;
                this.store = store;
            }
        }

        /// <summary>
        /// Hits are the authenticated player's documents of searchCriteria.type (Inventory);
        /// each helperCriteria adds the documents of its type as helper objects.
        /// </summary>
        public static void GetInventory(BaseOptions options, CacheSearchCriteria searchCriteria, CacheSearchCriteria[] helperCriteria, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Query("Economy.GetInventory", options, searchCriteria, helperCriteria, failCallback, successCallback, cacheSuccessCallback);
        }

        /// <summary>
        /// Hits are the documents of searchCriteria.type (InventoryItem); helperCriteria add
        /// InventoryGroup, InventoryCategory and ItemRarity documents as helper objects.
        /// </summary>
        public static void GetInventoryItems(BaseOptions options, CacheSearchCriteria searchCriteria, CacheSearchCriteria[] helperCriteria, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Query("Economy.GetInventoryItems", options, searchCriteria, helperCriteria, failCallback, successCallback, cacheSuccessCallback);
        }

        /// <summary>
        /// Succeeds when the receipt payload is not empty: the answer's hit 0 is the stored
        /// Purchase record, its helper objects the Product documents of that product.
        /// </summary>
        public static void RequestAppStorePurchase(AppStorePurchaseOptions options, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback)
        {
            Hashtable purchase = new Hashtable();
            if (options != null)
            {
                purchase["productID"] = options.productDefinitionID;
                purchase["payload"] = options.payload;
                purchase["restore"] = options.restore;
                purchase["localisedPrice"] = options.localisedPrice;
                purchase["currencyCode"] = options.currencyCode;
                purchase["store"] = options.store;
            }
            purchase["subscription"] = false;
            Backend.Purchase("Economy.RequestAppStorePurchase", purchase, failCallback, successCallback);
        }
    }
}
