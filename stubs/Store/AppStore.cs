// Stand-in for the device's app store: a purchase is cancelled unless a test lets the store pay.
using System;
using System.Text;
using UnityEngine;
using Kanga.StandIn;

namespace Store
{
    /// <summary>
    /// Answers each purchase on the next frame. Paid purchases carry a receipt JSON
    /// {"Store":"StandInStore","Payload":"&lt;base64&gt;"} and a unique transaction id.
    /// </summary>
    public static class AppStore
    {
        private const string STORE_NAME = "StandInStore";

        private static bool s_pays;
        private static int s_transactionCount;

        /// <summary>
        /// callback(paid, receipt, transactionId); receipt and transactionId are null when not paid.
        /// </summary>
        public static void Purchase(string productId, Action<bool, string, string> callback)
        {
            Pump.NextFrame(() =>
            {
                if (!s_pays)
                {
                    Debug.Log("AppStore: purchase " + productId + " cancelled");
                    if (callback != null)
                    {
                        callback(false, null, null);
                    }
                    return;
                }
                ++s_transactionCount;
                string transactionId = "standin-" + s_transactionCount + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(productId + ":" + transactionId));
                string receipt = "{\"Store\":\"" + STORE_NAME + "\",\"Payload\":\"" + payload + "\"}";
                Debug.Log("AppStore: purchase " + productId + " paid, transaction " + transactionId);
                if (callback != null)
                {
                    callback(true, receipt, transactionId);
                }
            });
        }

        /// <summary>
        /// Tests only: whether the next purchases are paid (false by default).
        /// </summary>
        public static void SetPays(bool pays)
        {
            s_pays = pays;
        }
    }
}
