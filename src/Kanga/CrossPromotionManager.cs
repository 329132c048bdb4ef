using System.Collections;
using System.Collections.Generic;

using Core.Debugging;
using Core.Utils;
using KangaObjects;
using KangaRequests;

namespace Kanga
{
    /// <summary>
    /// Holds the cross-promotion locations the server lists (CrossPromotionLocationData
    /// documents), fetched once when the manager is first asked for; until the answer arrives no
    /// location is known.
    /// </summary>
    public class CrossPromotionManager : MonoSingleton<CrossPromotionManager>
    {
        /// <summary>
        /// Used while the game settings give no maxAdDownloadTime (0).
        /// </summary>
        private const float DEFAULT_MAX_WAIT_TIME = 5f;

        private Dictionary<string, CrossPromotionLocation> m_locations = new Dictionary<string, CrossPromotionLocation>();

        /// <summary>
        /// How long, in seconds, an ad's image or video may take to arrive
        /// (crossPromotionSettings.maxAdDownloadTime).
        /// </summary>
        public static float MaxWaitTime
        {
            get
            {
                GameSettings.CrossPromotionSettings settings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().crossPromotionSettings;
                if (settings == null || settings.maxAdDownloadTime <= 0)
                {
                    return DEFAULT_MAX_WAIT_TIME;
                }
                return settings.maxAdDownloadTime;
            }
        }

        protected override void Init()
        {
            CacheSearchCriteria searchCriteria = new CacheSearchCriteria();
            searchCriteria.type = typeof(CrossPromotionLocationData);

            BaseOptions options = new BaseOptions();
            options.requestGroupId = GetInstanceID().ToString();

            Documents.GetDocuments(options, searchCriteria, LocationsFailCallback, LocationsSuccessCallback, LocationsSuccessCallback);
        }

        public CrossPromotionLocation GetLocationSettings(string location)
        {
            CrossPromotionLocation settings;
            if (location != null && m_locations.TryGetValue(location, out settings))
            {
                return settings;
            }
            return null;
        }

        public bool CanShowCrossPromotionAtLocation(string location)
        {
            CrossPromotionLocation settings = GetLocationSettings(location);
            return settings != null && settings.CanShow();
        }

        /// <summary>
        /// Each answer replaces the locations held; a location already handed out keeps working
        /// on its own data.
        /// </summary>
        private void LocationsSuccessCallback(ResponseObjectHandler objHandler)
        {
            Dictionary<string, CrossPromotionLocation> locations = new Dictionary<string, CrossPromotionLocation>();
            for (int i = 0; i < objHandler.GetNumHits(); i++)
            {
                CrossPromotionLocationData data = objHandler.GetHitFromIndex<CrossPromotionLocationData>(i);
                if (data != null && !string.IsNullOrEmpty(data.location))
                {
                    locations[data.location] = new CrossPromotionLocation(data);
                }
            }
            m_locations = locations;
            Debugger.Log("Cross promotion locations: " + m_locations.Count, Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
        }

        private void LocationsFailCallback(Hashtable error)
        {
            Debugger.Log("Cross promotion locations request failed", Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
        }
    }
}
