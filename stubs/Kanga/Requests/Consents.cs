// Stand-in for the Kanga SDK's consent request: records the player's answer to one consent.
using System;
using System.Collections;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class Consents
    {
        /// <summary>
        /// Stores {consentID, status "consented"/"refused", deviceTime} in the player's GDPRConsentRecord (hit 0).
        /// </summary>
        public static void Update(string consentID, bool agreed, long deviceTime, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback)
        {
            Backend.UpdateConsent(consentID, agreed, deviceTime, failCallback, successCallback);
        }
    }
}
