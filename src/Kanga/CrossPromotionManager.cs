/*
 * Keeps one CrossPromotionLocation per location name, built from the server's
 * CrossPromotionLocationData documents. Init sends one documents request, and both its success
 * slots point to LocationsSuccessCallback, which clears and rebuilds the map, so a later answer
 * replaces an earlier one instead of merging with it. Lookups and the show check read only that
 * map. A failed request leaves the map as it was and is only logged.
 */
using System.Collections;
using System.Collections.Generic;

using Core.Debugging;
using Core.Utils;
using KangaObjects;
using KangaRequests;

namespace Kanga
{
    /// <summary>
    /// Holds the cross-promotion locations the server lists, fetched when the manager is first
    /// asked for; none is known until the answer arrives.
    /// </summary>
    public class CrossPromotionManager : MonoSingleton<CrossPromotionManager>
    {
        /// <summary>
        /// Keyed by each document's location field; when one answer holds two documents with the
        /// same name, the later hit overwrites the earlier.
        /// </summary>
        private readonly Dictionary<string, CrossPromotionLocation> m_locations = new Dictionary<string, CrossPromotionLocation>();

        /// <summary>
        /// Seconds an ad's image or video may take to arrive.
        /// </summary>
        public static float MaxWaitTime
        {
            get { return MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().crossPromotionSettings.maxAdDownloadTime; }
        }

        protected override void Init()
        {
            CacheSearchCriteria searchCriteria = new CacheSearchCriteria();
            searchCriteria.type = typeof(CrossPromotionLocationData);

            BaseOptions options = new BaseOptions();
            options.requestGroupId = GetInstanceID().ToString();

            // The last two arguments are both success handlers, so cached and fresh answers run
            // the same rebuild.
            Documents.GetDocuments(options, searchCriteria, LocationsFailCallback, LocationsSuccessCallback, LocationsSuccessCallback);
        }

        public CrossPromotionLocation GetLocationSettings(string location)
        {
            CrossPromotionLocation settings;
            // The null check comes first because Dictionary.TryGetValue throws on a null key.
            if (location != null && m_locations.TryGetValue(location, out settings))
            {
                return settings;
            }
            return null;
        }

        public bool CanShowCrossPromotionAtLocation(string location)
        {
            CrossPromotionLocation settings = GetLocationSettings(location);
            // False both for an unknown location and for a location whose ads all lack an image
            // and a video.
            return settings != null && settings.CanShow();
        }

        private void LocationsSuccessCallback(ResponseObjectHandler objHandler)
        {
            m_locations.Clear();
            for (int i = 0; i < objHandler.GetNumHits(); i++)
            {
                CrossPromotionLocationData data = objHandler.GetHitFromIndex<CrossPromotionLocationData>(i);
                m_locations[data.location] = new CrossPromotionLocation(data);
            }
            Debugger.Log("Cross promotion locations: " + m_locations.Count, Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
        }

        private void LocationsFailCallback(Hashtable error)
        {
            Debugger.Log("Cross promotion locations request failed", Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
        }
    }
}
