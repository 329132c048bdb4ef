using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Core.Debugging;
using Core.Utils;

namespace Core.AssetDownload
{
    /// <summary>
    /// Fetches an asset out of the asset bundle at a URL. The bundle is downloaded once into a cache
    /// folder under persistentDataPath (file name: the MD5 of the URL) and used from there until
    /// DeleteAssetBundle removes it.
    /// </summary>
    public class AssetDownloadManager : MonoSingleton<AssetDownloadManager>
    {
        private const string CACHE_FOLDER = "AssetBundles";

        /// <summary>
        /// A folder under the app's folder that bundles are read from, by the URL's path, instead of
        /// the URL's host; empty downloads from the URL itself.
        /// </summary>
        [SerializeField] private string m_downloadMirror;

        #region Public
        /// <summary>
        /// Calls successCallback(url, asset) with the asset named assetName, or failureCallback(url)
        /// when the bundle cannot be downloaded within timeout seconds or has no such asset.
        /// </summary>
        public void FetchAsset(string url, string assetType, float timeout, string assetName, Action<string, UnityEngine.Object> successCallback, Action<string> failureCallback)
        {
            StartCoroutine(Fetch(url, assetType, timeout, assetName, successCallback, failureCallback));
        }

        public void DeleteAssetBundle(string url)
        {
            string path = GetCachePath(url);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Fetch
        private IEnumerator Fetch(string url, string assetType, float timeout, string assetName, Action<string, UnityEngine.Object> successCallback, Action<string> failureCallback)
        {
            string path = GetCachePath(url);
            string failure = null;

            if (!File.Exists(path))
            {
                string source = string.IsNullOrEmpty(m_downloadMirror) ? url : Path.Combine(AppContext.BaseDirectory, m_downloadMirror) + new Uri(url).AbsolutePath;
                yield return ReadUrl(source, timeout, (byte[] data, string error) =>
                {
                    failure = error;
                    if (data != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllBytes(path, data);
                    }
                });
            }

            UnityEngine.Object asset = null;
            if (failure == null)
            {
                AssetBundle bundle = AssetBundle.LoadFromFile(path);
                asset = bundle.LoadAsset(assetName);
                // The loaded asset stays; the bundle is closed so it can be loaded or deleted again.
                bundle.Unload(false);
                failure = asset == null ? "the bundle has no asset " + assetName : null;
            }

            if (failure != null)
            {
                Debugger.Log("AssetDownloadManager: could not fetch " + assetType + " asset " + assetName + " from " + url + ": " + failure, Debugger.Severity.WARNING, Debugger.Category.NETWORK);
                failureCallback(url);
                yield break;
            }

            successCallback(url, asset);
        }

        private static string GetCachePath(string url)
        {
            return Path.Combine(Application.persistentDataPath, CACHE_FOLDER, StringExtensions.CalculateMD5Hash(url));
        }
        #endregion
    }
}
