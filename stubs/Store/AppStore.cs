// Stand-in for the device's app store: a purchase is cancelled unless a test lets the store pay.
using System;
using UnityEngine;
using Kanga.StandIn;

namespace Store
{
    public static class AppStore
    {
        private static bool s_pays;

        // callback(paid, receipt, unique transaction id) on the next frame.
        public static void Purchase(string productId, Action<bool, string, string> callback)
        {
            Pump.NextFrame(() =>
            {
                string transactionId = s_pays ? "standin-" + Guid.NewGuid().ToString("N") : null;
                Debug.Log("AppStore: purchase " + productId + (s_pays ? " paid, transaction " + transactionId : " cancelled"));
                callback(s_pays, s_pays ? "{\"Store\":\"StandInStore\",\"Payload\":\"" + productId + ":" + transactionId + "\"}" : null, transactionId);
            });
        }

        // Tests only: whether the next purchases are paid.
        public static void SetPays(bool pays)
        {
            s_pays = pays;
        }
    }
}
