using System;
using System.IO;
using System.Text;
using UnityEngine;

using Core.Utils;
using KangaObjects;

namespace Kanga
{
    /// <summary>
    /// One cross-promotion location: its ads in turn and the rules for when it may show. The state
    /// that must outlive a session is kept in save data under BucketCrossPromotion's keys with the
    /// location name as sub-key: the boot and ads-between counters with their first flags, and the
    /// index of the current ad with the hash of the ads list and the day it was stored on (a new
    /// ads list or a new day starts again from the first ad).
    /// </summary>
    public class CrossPromotionLocation
    {
        private const string FILE_SCHEME = "file://";
        private const string VIDEO_CACHE_FOLDER = "CrossPromotionCache";
        private const long SECONDS_PER_DAY = 24 * 60 * 60;

        private readonly CrossPromotionLocationData m_data;
        private readonly string m_name;
        private readonly CrossPromotionAd[] m_ads;
        private readonly int m_adsHash;

        /// <summary>
        /// The ad being played, taken by UpdateAd; BumpIndex moves only the saved index, so the
        /// played ad's name and action URL stay readable until the next UpdateAd.
        /// </summary>
        private CrossPromotionAd m_currentAd;

        internal CrossPromotionLocation(CrossPromotionLocationData data)
        {
            m_data = data;
            m_name = data.location;
            m_ads = data.ads == null ? new CrossPromotionAd[0] : Array.FindAll(data.ads, ad => ad != null);
            m_adsHash = HashAds(m_ads);
        }

        public bool Muted
        {
            get { return m_data.muted; }
        }

        #region Ads
        public CrossPromotionAd GetAd()
        {
            if (m_currentAd == null)
            {
                UpdateAd();
            }
            return m_currentAd;
        }

        /// <summary>
        /// True when at least one ad has an image or a video; empty slots alone show nothing.
        /// </summary>
        public bool CanShow()
        {
            for (int i = 0; i < m_ads.Length; i++)
            {
                if (!IsEmpty(m_ads[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public void UpdateAd()
        {
            m_currentAd = m_ads.Length == 0 ? null : m_ads[LoadIndex()];
        }

        public bool IsEmptyAd()
        {
            return IsEmpty(GetAd());
        }

        public void BumpIndex()
        {
            if (m_ads.Length > 0)
            {
                SaveIndex((LoadIndex() + 1) % m_ads.Length);
            }
        }

        /// <summary>
        /// How long the current image or empty slot stays, in milliseconds.
        /// </summary>
        public long GetTimer()
        {
            CrossPromotionAd ad = GetAd();
            return ad == null ? 0 : ad.timer;
        }

        public int GetLoopCount()
        {
            CrossPromotionAd ad = GetAd();
            return ad == null ? 0 : ad.loopCount;
        }

        /// <summary>
        /// The current ad's image URL, null when it has none.
        /// </summary>
        public string GetImage()
        {
            CrossPromotionAd ad = GetAd();
            return ad == null || string.IsNullOrEmpty(ad.image) ? null : ResolveUrl(ad.image);
        }

        /// <summary>
        /// The current ad's video URL, null when it has none: the cached copy in the device folder
        /// when CacheNext made one that has not expired, else the ad's own URL.
        /// </summary>
        public string GetVideoPath()
        {
            CrossPromotionAd ad = GetAd();
            if (ad == null || string.IsNullOrEmpty(ad.video))
            {
                return null;
            }

            string cachedPath = GetVideoCachePath(ad.video);
            if (IsVideoCacheFresh(cachedPath))
            {
                return new Uri(cachedPath).AbsoluteUri;
            }
            return ResolveUrl(ad.video);
        }

        public string GetActionUrl()
        {
            CrossPromotionAd ad = GetAd();
            return ad == null ? null : ad.actionUrl;
        }

        /// <summary>
        /// Copies the next ad's video into the device folder so that it plays from there. Only a
        /// video that can be read from disk (a file URL) is copied; other URLs play as they are.
        /// </summary>
        public void CacheNext()
        {
            if (m_ads.Length == 0)
            {
                return;
            }

            CrossPromotionAd next = m_ads[(LoadIndex() + 1) % m_ads.Length];
            if (string.IsNullOrEmpty(next.video))
            {
                return;
            }

            string url = ResolveUrl(next.video);
            if (!url.StartsWith(FILE_SCHEME, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string source = new Uri(url).LocalPath;
            string cachedPath = GetVideoCachePath(next.video);
            if (!File.Exists(source) || IsVideoCacheFresh(cachedPath))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(cachedPath));
            File.Copy(source, cachedPath, true);
            File.SetLastWriteTimeUtc(cachedPath, DateTime.UtcNow);
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Frequency
        /// <summary>
        /// The first check of the location says yes; after a show it says yes again once
        /// adsBetween other ads have been counted by IncreaseAdsBetweenCounter. A yes restarts the
        /// count.
        /// </summary>
        public bool CanShow_AdsBetween()
        {
            bool first = SaveDataManager.GetBool(BucketCrossPromotion.CROSSPROMO_ADD_FIRST, m_name, true);
            int counter = SaveDataManager.GetInt(BucketCrossPromotion.CROSSPROMO_ADD_COUNTER, m_name, 0);

            if (first || counter >= m_data.adsBetween)
            {
                SaveDataManager.SetBool(BucketCrossPromotion.CROSSPROMO_ADD_FIRST, m_name, false);
                SaveDataManager.SetInt(BucketCrossPromotion.CROSSPROMO_ADD_COUNTER, m_name, 0);
                return true;
            }
            return false;
        }

        public void IncreaseAdsBetweenCounter()
        {
            int counter = SaveDataManager.GetInt(BucketCrossPromotion.CROSSPROMO_ADD_COUNTER, m_name, 0);
            SaveDataManager.SetInt(BucketCrossPromotion.CROSSPROMO_ADD_COUNTER, m_name, counter + 1);
        }

        /// <summary>
        /// Asked once per boot. The first boot says yes; after a yes, bootsBetween boots say no
        /// (each one counted) before the next yes.
        /// </summary>
        public bool CanShow_BootsBetween()
        {
            bool first = SaveDataManager.GetBool(BucketCrossPromotion.CROSSPROMO_BOOT_FIRST, m_name, true);
            int counter = SaveDataManager.GetInt(BucketCrossPromotion.CROSSPROMO_BOOT_COUNTER, m_name, 0);

            if (first || counter >= m_data.bootsBetween)
            {
                SaveDataManager.SetBool(BucketCrossPromotion.CROSSPROMO_BOOT_FIRST, m_name, false);
                SaveDataManager.SetInt(BucketCrossPromotion.CROSSPROMO_BOOT_COUNTER, m_name, 0);
                return true;
            }

            SaveDataManager.SetInt(BucketCrossPromotion.CROSSPROMO_BOOT_COUNTER, m_name, counter + 1);
            return false;
        }

        /// <summary>
        /// The location's parameter of that name (e.g. "coolDown", ms), 0 when it has none.
        /// </summary>
        public int GetIntParam(string key)
        {
            if (m_data.parameters != null)
            {
                foreach (CrossPromotionLocationData.IntParam param in m_data.parameters)
                {
                    if (param != null && param.key == key)
                    {
                        return param.value;
                    }
                }
            }
            return 0;
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Helpers
        private static bool IsEmpty(CrossPromotionAd ad)
        {
            return ad == null || (string.IsNullOrEmpty(ad.image) && string.IsNullOrEmpty(ad.video));
        }

        /// <summary>
        /// The saved index, or 0 (saved) when the ads list or the day differs from the ones saved
        /// with it.
        /// </summary>
        private int LoadIndex()
        {
            int index = SaveDataManager.GetInt(BucketCrossPromotion.PROMOTION_INDEX, m_name, 0);
            int hash = SaveDataManager.GetInt(BucketCrossPromotion.PROMOTION_HASH, m_name, 0);
            long day = SaveDataManager.GetLong(BucketCrossPromotion.PROMOTION_DAY, m_name, -1);

            if (hash != m_adsHash || day != GetToday() || index < 0 || index >= m_ads.Length)
            {
                index = 0;
                SaveIndex(index);
            }
            return index;
        }

        private void SaveIndex(int index)
        {
            SaveDataManager.SetInt(BucketCrossPromotion.PROMOTION_INDEX, m_name, index);
            SaveDataManager.SetInt(BucketCrossPromotion.PROMOTION_HASH, m_name, m_adsHash);
            SaveDataManager.SetLong(BucketCrossPromotion.PROMOTION_DAY, m_name, GetToday());
        }

        private static long GetToday()
        {
            return Date.GetEpochTimeSeconds() / SECONDS_PER_DAY;
        }

        /// <summary>
        /// A file URL with a relative path (file://Kanga/Media/promo.png) names a file shipped
        /// beside the app: it becomes the absolute file URL of that file. Other URLs are kept.
        /// </summary>
        private static string ResolveUrl(string url)
        {
            if (url.StartsWith(FILE_SCHEME, StringComparison.OrdinalIgnoreCase))
            {
                string path = url.Substring(FILE_SCHEME.Length);
                if (!path.StartsWith("/"))
                {
                    return new Uri(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, path))).AbsoluteUri;
                }
            }
            return url;
        }

        private string GetVideoCachePath(string videoUrl)
        {
            string fileName = m_name + "_" + Hash(videoUrl).ToString("x8") + Path.GetExtension(videoUrl);
            return Path.Combine(Application.persistentDataPath, VIDEO_CACHE_FOLDER, fileName);
        }

        /// <summary>
        /// A cached video expires videoCacheExpireTime ms after it was copied (0: never).
        /// </summary>
        private static bool IsVideoCacheFresh(string cachedPath)
        {
            if (!File.Exists(cachedPath))
            {
                return false;
            }

            GameSettings.CrossPromotionSettings settings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().crossPromotionSettings;
            long expireTime = settings == null ? 0 : settings.videoCacheExpireTime;
            double age = (DateTime.UtcNow - File.GetLastWriteTimeUtc(cachedPath)).TotalMilliseconds;
            return expireTime <= 0 || age < expireTime;
        }

        private static int HashAds(CrossPromotionAd[] ads)
        {
            StringBuilder text = new StringBuilder();
            foreach (CrossPromotionAd ad in ads)
            {
                text.Append(ad.name).Append('|').Append(ad.image).Append('|').Append(ad.video).Append('|')
                    .Append(ad.actionUrl).Append('|').Append(ad.timer).Append('|').Append(ad.loopCount).Append('\n');
            }
            return Hash(text.ToString());
        }

        /// <summary>
        /// FNV-1a: the same text gives the same value in every run (string.GetHashCode does not).
        /// </summary>
        private static int Hash(string text)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in text)
                {
                    hash ^= c;
                    hash *= 16777619;
                }
                return (int)hash;
            }
        }
        #endregion
    }
}
