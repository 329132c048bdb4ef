using System;
using System.IO;
using System.Text;

using Core.Utils;
using KangaObjects;

namespace Kanga
{
    /// <summary>
    /// One cross-promotion location: its ads in turn and when it may show. Its counters and current
    /// ad index are kept in save data under BucketCrossPromotion's keys, with the location name as
    /// sub-key; a new ads list or a new day starts again from the first ad.
    /// </summary>
    public class CrossPromotionLocation
    {
        private const string FILE_SCHEME = "file://";
        private const long SECONDS_PER_DAY = 24 * 60 * 60;
        private const string VIDEO_CACHE_FOLDER = "CrossPromotionCache";

        private readonly CrossPromotionLocationData m_data;
        private readonly int m_adsHash;

        // Taken by UpdateAd; BumpIndex moves only the saved index.
        private CrossPromotionAd m_currentAd;

        internal CrossPromotionLocation(CrossPromotionLocationData data)
        {
            m_data = data;
            m_adsHash = HashAds(data.ads);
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
        /// True when at least one ad has an image or a video.
        /// </summary>
        public bool CanShow()
        {
            return Array.Exists(m_data.ads, ad => !IsEmpty(ad));
        }

        public void UpdateAd()
        {
            m_currentAd = m_data.ads.Length == 0 ? null : m_data.ads[LoadIndex()];
        }

        public bool IsEmptyAd()
        {
            return IsEmpty(GetAd());
        }

        public void BumpIndex()
        {
            if (m_data.ads.Length > 0)
            {
                SaveIndex((LoadIndex() + 1) % m_data.ads.Length);
            }
        }

        /// <summary>
        /// How long the current image or empty slot stays, in milliseconds.
        /// </summary>
        public long GetTimer()
        {
            return GetAd().timer;
        }

        public int GetLoopCount()
        {
            return GetAd().loopCount;
        }

        public string GetImage()
        {
            return ResolveUrl(GetAd().image);
        }

        /// <summary>
        /// The copy CacheNext made when it is still fresh, else the ad's own URL.
        /// </summary>
        public string GetVideoPath()
        {
            string cached = GetVideoCachePath(GetAd().video);
            return cached != null && File.Exists(cached) ? new Uri(cached).AbsoluteUri : ResolveUrl(GetAd().video);
        }

        public string GetActionUrl()
        {
            return GetAd().actionUrl;
        }

        /// <summary>
        /// Copies the next ad's video, when it is a file, into the device folder to play from there.
        /// </summary>
        public void CacheNext()
        {
            if (m_data.ads.Length == 0)
            {
                return;
            }
            string url = ResolveUrl(m_data.ads[(LoadIndex() + 1) % m_data.ads.Length].video);
            string cached = GetVideoCachePath(url);
            if (url != null && url.StartsWith(FILE_SCHEME) && !File.Exists(cached) && File.Exists(new Uri(url).LocalPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(cached));
                File.Copy(new Uri(url).LocalPath, cached);
                File.SetLastWriteTimeUtc(cached, DateTime.UtcNow);
            }
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Frequency
        /// <summary>
        /// Yes at the first check, then once adsBetween other ads have been counted since the last yes.
        /// </summary>
        public bool CanShow_AdsBetween()
        {
            bool first = SaveDataManager.GetBool(BucketCrossPromotion.CROSSPROMO_ADD_FIRST, m_data.location, true);
            int counter = SaveDataManager.GetInt(BucketCrossPromotion.CROSSPROMO_ADD_COUNTER, m_data.location, 0);

            if (first || counter >= m_data.adsBetween)
            {
                SaveDataManager.SetBool(BucketCrossPromotion.CROSSPROMO_ADD_FIRST, m_data.location, false);
                SaveDataManager.SetInt(BucketCrossPromotion.CROSSPROMO_ADD_COUNTER, m_data.location, 0);
                return true;
            }
            return false;
        }

        public void IncreaseAdsBetweenCounter()
        {
            int counter = SaveDataManager.GetInt(BucketCrossPromotion.CROSSPROMO_ADD_COUNTER, m_data.location, 0);
            SaveDataManager.SetInt(BucketCrossPromotion.CROSSPROMO_ADD_COUNTER, m_data.location, counter + 1);
        }

        /// <summary>
        /// Asked once per boot: yes at the first boot, then after bootsBetween counted noes.
        /// </summary>
        public bool CanShow_BootsBetween()
        {
            bool first = SaveDataManager.GetBool(BucketCrossPromotion.CROSSPROMO_BOOT_FIRST, m_data.location, true);
            int counter = SaveDataManager.GetInt(BucketCrossPromotion.CROSSPROMO_BOOT_COUNTER, m_data.location, 0);

            if (first || counter >= m_data.bootsBetween)
            {
                SaveDataManager.SetBool(BucketCrossPromotion.CROSSPROMO_BOOT_FIRST, m_data.location, false);
                SaveDataManager.SetInt(BucketCrossPromotion.CROSSPROMO_BOOT_COUNTER, m_data.location, 0);
                return true;
            }

            SaveDataManager.SetInt(BucketCrossPromotion.CROSSPROMO_BOOT_COUNTER, m_data.location, counter + 1);
            return false;
        }

        /// <summary>
        /// The location's parameter of that name (e.g. "coolDown", ms), 0 when it has none.
        /// </summary>
        public int GetIntParam(string key)
        {
            CrossPromotionLocationData.IntParam param = Array.Find(m_data.parameters, p => p.key == key);
            return param == null ? 0 : param.value;
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Helpers
        private static bool IsEmpty(CrossPromotionAd ad)
        {
            return string.IsNullOrEmpty(ad.image) && string.IsNullOrEmpty(ad.video);
        }

        /// <summary>
        /// The saved index, or 0 (saved) when the ads list or the day differs from the ones saved with it.
        /// </summary>
        private int LoadIndex()
        {
            int index = SaveDataManager.GetInt(BucketCrossPromotion.PROMOTION_INDEX, m_data.location, 0);
            int hash = SaveDataManager.GetInt(BucketCrossPromotion.PROMOTION_HASH, m_data.location, 0);
            long day = SaveDataManager.GetLong(BucketCrossPromotion.PROMOTION_DAY, m_data.location, -1);

            if (hash != m_adsHash || day != GetToday())
            {
                index = 0;
                SaveIndex(index);
            }
            return index;
        }

        private void SaveIndex(int index)
        {
            SaveDataManager.SetInt(BucketCrossPromotion.PROMOTION_INDEX, m_data.location, index);
            SaveDataManager.SetInt(BucketCrossPromotion.PROMOTION_HASH, m_data.location, m_adsHash);
            SaveDataManager.SetLong(BucketCrossPromotion.PROMOTION_DAY, m_data.location, GetToday());
        }

        private static long GetToday()
        {
            return Date.GetEpochTimeSeconds() / SECONDS_PER_DAY;
        }

        /// <summary>
        /// A relative file URL (file://Kanga/Media/promo.png) names a file shipped beside the app.
        /// </summary>
        private static string ResolveUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            if (url.StartsWith(FILE_SCHEME) && !url.StartsWith(FILE_SCHEME + "/"))
            {
                return new Uri(Path.Combine(AppContext.BaseDirectory, url.Substring(FILE_SCHEME.Length))).AbsoluteUri;
            }
            return url;
        }

        /// <summary>
        /// Null for no video; a copy older than videoCacheExpireTime ms (0: never) is deleted first.
        /// </summary>
        private static string GetVideoCachePath(string video)
        {
            if (string.IsNullOrEmpty(video))
            {
                return null;
            }
            string path = Path.Combine(UnityEngine.Application.persistentDataPath, VIDEO_CACHE_FOLDER, ResolveUrl(video).CalculateMD5Hash() + Path.GetExtension(video));
            long expireTime = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().crossPromotionSettings.videoCacheExpireTime;
            if (expireTime > 0 && File.Exists(path) && (DateTime.UtcNow - File.GetLastWriteTimeUtc(path)).TotalMilliseconds >= expireTime)
            {
                File.Delete(path);
            }
            return path;
        }

        private static int HashAds(CrossPromotionAd[] ads)
        {
            StringBuilder text = new StringBuilder();
            foreach (CrossPromotionAd ad in ads)
            {
                text.AppendLine(string.Join("|", ad.name, ad.image, ad.video, ad.actionUrl, ad.timer, ad.loopCount));
            }
            return Convert.ToInt32(text.ToString().CalculateMD5Hash().Substring(0, 8), 16);
        }
        #endregion
    }
}
