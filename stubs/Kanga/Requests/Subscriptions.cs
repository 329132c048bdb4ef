// Stand-in for the Kanga SDK's subscription purchase request.
using System;
using System.Collections;
using System.Text.Json.Nodes;
using Kanga;

namespace KangaRequests
{
    public static class Subscriptions
    {
        public class SubscriptionOptions
        {
            internal readonly JsonObject m_purchase;

            public SubscriptionOptions(string store, string transactionID, string payload)
            {
                m_purchase = new JsonObject { ["store"] = store, ["transactionID"] = transactionID, ["payload"] = payload, ["subscription"] = true };
            }
        }

        // Stored as Economy.RequestAppStorePurchase stores a purchase; not cached.
        public static void Purchase(SubscriptionOptions options, string productID, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            JsonObject purchase = (JsonObject)options.m_purchase.DeepClone();
            purchase["productID"] = productID;
            Economy.Purchase("Subscriptions.Purchase", purchase, failCallback, successCallback);
        }
    }
}
