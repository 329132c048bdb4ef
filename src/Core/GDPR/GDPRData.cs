using System;

namespace Core.GDPR
{
    /// <summary>
    /// One version of the consent form: the localisation keys of its title, body texts and links
    /// and revoke texts, and the versions its answers are stored under.
    /// </summary>
    [Serializable]
    public class GDPRData
    {
        /// <summary>
        /// The form's version; answers are saved and sent to the server under it.
        /// </summary>
        public string version;
        public string titleKey;
        public BodyLink[] bodyLinks;
        public string revokeConsentIosKey;
        public string revokeConsentAndroidKey;
        public string privacyPolicyVersion;

        /// <summary>
        /// A body text and, below it, a link text that opens link. Either key may be empty.
        /// </summary>
        [Serializable]
        public class BodyLink
        {
            public string bodyKey;
            public string linkKey;
            public string link;
        }
    }
}
