// Stand-in for the Kanga SDK's subscription purchase request.
using System;
using System.Collections;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class Subscriptions
    {
        public class SubscriptionOptions
        {
            internal readonly string store;
            internal readonly string transactionID;
            internal readonly string payload;

            public SubscriptionOptions(string store, string transactionID, string payload)
            {
                this.store = store;
                this.transactionID = transactionID;
                this.payload = payload;
            }
        }

        /// <summary>
        /// Succeeds when the receipt payload is not empty: the answer's hit 0 is the stored
        /// Purchase record, its helper objects the Product documents of productID. Nothing is
        /// cached for this request, so cacheSuccessCallback is never called.
        /// </summary>
        public static void Purchase(SubscriptionOptions options, string productID, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Hashtable purchase = new Hashtable();
            purchase["productID"] = productID;
            if (options != null)
            {
                purchase["store"] = options.store;
                purchase["transactionID"] = options.transactionID;
                purchase["payload"] = options.payload;
            }
            purchase["subscription"] = true;
            Backend.Purchase("Subscriptions.Purchase", purchase, failCallback, successCallback);
        }
    }
}
