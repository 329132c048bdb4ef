/*
 * Sends app store purchase and subscription receipts to the server and reports the result to an
 * IDelegate. Both paths read fields out of a JSON receipt string into a Hashtable before building
 * request options. They share one fail callback, so PurchaseFail receives the error table from
 * either. Product and subscription successes both arrive at PurchaseSuccess, so the delegate
 * cannot tell from the call alone which request succeeded.
 */
using System.Collections;
using Core.Debugging;
using KangaObjects;
using KangaRequests;
using Kanga;
using Core.Utils;

namespace KangaServer
{
    public class PurchaseServer : BaseServer
    {
        public interface IDelegate
        {
            void PurchaseSuccess(ResponseObjectHandler objHandler);
            /// <summary>
            /// Unlike most delegates in these servers, this one receives the error table itself.
            /// </summary>
            void PurchaseFail(Hashtable errorTable);
        }

        IDelegate m_delegate;

        public PurchaseServer(IDelegate myDelegate) : base(myDelegate as Core.Utils.RequestBaseBehaviour)
        {
            this.m_delegate = myDelegate;
        }

        public void PurchaseAppStoreProduct(string productDefinitionID, string receipt, bool restore, string localisedPrice, string currencyCode)
        {
            // receipt must be a non-null JSON object string; only its Payload entry is read, and
            // without it payload stays empty. store is never filled on this path and is sent as an
            // empty string.
            string payload = string.Empty;
            string store = string.Empty;
            Hashtable receiptTable = (Hashtable)JSON.JsonDecode(receipt);
            if (receiptTable.ContainsKey("Payload"))
            {
                payload = (string)receiptTable["Payload"];
            }

            Economy.AppStorePurchaseOptions options = new Economy.AppStorePurchaseOptions(productDefinitionID, payload, restore, localisedPrice, currencyCode, store);
            Economy.RequestAppStorePurchase(options, PurchaseAppStoreProductFailCallback, PurchaseAppStoreProductSuccessCallback);
        }

        public void PurchaseAppStoreSubscription(string productID, string transactionID, string receipt)
        {
            // Unlike the product path, a null receipt is accepted here: store and payload then
            // stay null, as does either value whose key is missing from the receipt.
            string payload = null;
            string store = null;
            if(null != receipt)
            {
                Hashtable receiptTable = (Hashtable)JSON.JsonDecode(receipt);
                if (receiptTable.ContainsKey("Store"))
                {
                    store = (string)receiptTable["Store"];
                }
                if (receiptTable.ContainsKey("Payload"))
                {
                    payload = (string)receiptTable["Payload"];
                }
            }

            Subscriptions.SubscriptionOptions options = new Subscriptions.SubscriptionOptions(store, transactionID, payload);
            Subscriptions.Purchase(options, productID, PurchaseAppStoreProductFailCallback, PurchaseAppStoreSubscriptionSuccessCallback, null);
        }


        private void PurchaseAppStoreSubscriptionSuccessCallback(ResponseObjectHandler objHandler)
        {
            Debugger.Log("PurchaseAppStoreSubscriptionSuccessCallback SUCCESS", category: Debugger.Category.GENERAL);
            m_delegate.PurchaseSuccess(objHandler);
        }

        private void PurchaseAppStoreProductSuccessCallback(ResponseObjectHandler objHandler)
        {
            Debugger.Log("PurchaseAppStoreProductSuccessCallback SUCCESS", category: Debugger.Category.GENERAL);
            m_delegate.PurchaseSuccess(objHandler);
        }

        private void PurchaseAppStoreProductFailCallback(Hashtable errorTable)
        {
            Debugger.Log("PurchaseAppStoreProductFailCallback FAIL", category: Debugger.Category.GENERAL);
            m_delegate.PurchaseFail(errorTable);
        }
    }
} // end namespace
