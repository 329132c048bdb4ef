using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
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
        private const string PARTIAL_EXTENSION = ".part";

        private static HttpClient s_httpClient;

        /// <summary>
        /// A folder on this machine (under the app's folder) that bundles are read from, by the URL's
        /// path, instead of the URL's host; empty downloads from the URL itself.
        /// </summary>
        [SerializeField] private string m_downloadMirror;

        #region Public
        /// <summary>
        /// Calls successCallback(url, asset) with the asset named assetName, or failureCallback(url)
        /// when the bundle cannot be downloaded or read, has no such asset, or takes longer than
        /// timeout seconds. A cached bundle answers at once.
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
                Debug.Log("AssetDownloadManager: deleted the cached bundle of " + url);
            }
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Fetch
        private IEnumerator Fetch(string url, string assetType, float timeout, string assetName, Action<string, UnityEngine.Object> successCallback, Action<string> failureCallback)
        {
            string path = GetCachePath(url);
            float elapsed = 0f;

            if (!File.Exists(path))
            {
                CancellationTokenSource cancel = new CancellationTokenSource();
                string source = string.IsNullOrEmpty(m_downloadMirror) ? url : Path.Combine(AppContext.BaseDirectory, m_downloadMirror) + new Uri(url).AbsolutePath;
                Task download = StartDownload(source, path, cancel.Token);

                while (!download.IsCompleted && elapsed < timeout)
                {
                    yield return null;
                    elapsed += Time.unscaledDeltaTime;
                }

                if (!download.IsCompleted)
                {
                    cancel.Cancel();
                    Fail(url, assetType, assetName, "timed out after " + timeout + " s", failureCallback);
                    yield break;
                }

                if (download.Exception != null || download.IsCanceled)
                {
                    string reason = download.Exception != null ? download.Exception.GetBaseException().Message : "cancelled";
                    Fail(url, assetType, assetName, reason, failureCallback);
                    yield break;
                }
            }

            string error;
            UnityEngine.Object asset = LoadFromBundle(path, assetName, out error);

            if (asset == null)
            {
                Fail(url, assetType, assetName, error, failureCallback);
                yield break;
            }

            if (successCallback != null)
            {
                successCallback(url, asset);
            }
        }

        /// <summary>
        /// file:// URLs and local paths are copied (at once); http and https URLs are downloaded.
        /// The bundle is written beside its cache file first, so an unfinished download is never
        /// taken for a cached bundle.
        /// </summary>
        private static async Task StartDownload(string url, string path, CancellationToken token)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string partialPath = path + PARTIAL_EXTENSION;

            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                if (s_httpClient == null)
                {
                    s_httpClient = new HttpClient();
                }

                byte[] data = await s_httpClient.GetByteArrayAsync(uri, token);
                File.WriteAllBytes(partialPath, data);
            }
            else
            {
                string source = (uri != null && uri.IsFile) ? uri.LocalPath : url;
                File.Copy(source, partialPath, true);
            }

            File.Move(partialPath, path, true);
        }

        private static UnityEngine.Object LoadFromBundle(string path, string assetName, out string error)
        {
            error = null;

            try
            {
                AssetBundle bundle = AssetBundle.LoadFromFile(path);
                if (bundle == null)
                {
                    error = "not an asset bundle";
                    return null;
                }

                UnityEngine.Object asset = bundle.LoadAsset(assetName);
                // The loaded asset stays; the bundle is closed so it can be loaded or deleted again.
                bundle.Unload(false);

                if (asset == null)
                {
                    error = "the bundle has no asset " + assetName;
                }

                return asset;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        private void Fail(string url, string assetType, string assetName, string reason, Action<string> failureCallback)
        {
            Debug.LogWarning("AssetDownloadManager: could not fetch " + assetType + " asset " + assetName + " from " + url + ": " + reason);

            if (failureCallback != null)
            {
                failureCallback(url);
            }
        }

        private static string GetCachePath(string url)
        {
            return Path.Combine(Application.persistentDataPath, CACHE_FOLDER, StringExtensions.CalculateMD5Hash(url));
        }
        #endregion
    }
}
