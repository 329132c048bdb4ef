// Stand-in for the Kanga SDK's server component: the saved auth details and the app version check.
using UnityEngine;
using Kanga.StandIn;

namespace Kanga
{
    // Reached as MonoSingleton<Server>.Instance.
    public class Server : MonoBehaviour
    {
        private const string VERSION_KEY = "kanga_app_version";

        private AuthDetails m_authDetails;
        private bool m_isNewVersion;

        public AuthDetails AuthDetails
        {
            get
            {
                Load();
                return m_authDetails;
            }
        }

        // True when this run's version differs from the last run's (also on the first run).
        public bool IsNewVersion
        {
            get
            {
                Load();
                return m_isNewVersion;
            }
        }

        private void Awake()
        {
            Load();
        }

        private void Load()
        {
            if (m_authDetails != null)
            {
                return;
            }
            m_authDetails = new AuthDetails(Backend.GameId);
            m_isNewVersion = PlayerPrefs.GetString(VERSION_KEY, string.Empty) != Application.version;
            PlayerPrefs.SetString(VERSION_KEY, Application.version);
            PlayerPrefs.Save();
        }
    }
}
