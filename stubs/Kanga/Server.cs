// Stand-in for the Kanga SDK's server component: the saved auth details and the app version check.
using UnityEngine;
using Kanga.StandIn;

namespace Kanga
{
    // Reached as MonoSingleton<Server>.Instance, which adds it (and so runs Awake) before any use.
    public class Server : MonoBehaviour
    {
        private const string VERSION_KEY = "kanga_app_version";

        public AuthDetails AuthDetails { get; private set; }

        // True when this run's version differs from the last run's (also on the first run).
        public bool IsNewVersion { get; private set; }

        private void Awake()
        {
            AuthDetails = new AuthDetails(Backend.GameId);
            IsNewVersion = PlayerPrefs.GetString(VERSION_KEY, string.Empty) != Application.version;
            PlayerPrefs.SetString(VERSION_KEY, Application.version);
            PlayerPrefs.Save();
        }
    }
}
