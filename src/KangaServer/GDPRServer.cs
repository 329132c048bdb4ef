using System.Collections;

using Kanga;
using Core.Debugging;
using Core.Utils;
using KangaRequests;

namespace KangaServer
{
    /// <summary>
    /// Sends the player's consent answers to the server: GDPR consents under their own id and the
    /// privacy policy under "privacyPolicy_" + its version. Results are only logged.
    /// </summary>
    public class GDPRServer : BaseServer
    {
        private const string PRIVACY_POLICY_CONSENT_PREFIX = "privacyPolicy_";

        public GDPRServer(RequestBaseBehaviour requester) : base(requester)
        {
        }

        /// <summary>
        /// timeStamp is the device time of the answer in milliseconds.
        /// </summary>
        public void UpdateGDPRAgreed(string consentID, bool agreed, long timeStamp)
        {
            Debugger.Log("UpdateGDPRAgreed " + consentID + ": " + agreed, Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
            Consents.Update(consentID, agreed, timeStamp, UpdateConsentFailCallback, UpdateConsentSuccessCallback);
        }

        public void UpdatePrivacyPolicyAgreed(string privacyPolicyVersion, bool agreed, long timeStamp)
        {
            UpdateGDPRAgreed(PRIVACY_POLICY_CONSENT_PREFIX + privacyPolicyVersion, agreed, timeStamp);
        }

        private void UpdateConsentSuccessCallback(ResponseObjectHandler objHandler)
        {
            Debugger.Log("UpdateConsent SUCCESS", Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
        }

        private void UpdateConsentFailCallback(Hashtable errorTable)
        {
            Debugger.Log("UpdateConsent FAIL", Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
        }
    }
} // end namespace
