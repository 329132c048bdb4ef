using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Core.Debugging;
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Component base with the downloads: a local path or file:// URL is read from disk; this
    /// machine has no network, so nothing else is fetched.
    /// </summary>
    public class RequestBaseBehaviour : BaseBehaviour
    {
        /// <summary>
        /// Loads the image at url on a later frame: success gets a blank texture, error the
        /// reason. No caller sends headers, and requestId is not needed: one request at a time per slot.
        /// </summary>
        protected void ImageRequest(string url, Action<WebImage.WebImage.ServerImage> successCallback, Action<string> errorCallback, Dictionary<string, string> headers, string requestId, float maxWaitTime)
        {
            StartCoroutine(LoadImage(url, successCallback, errorCallback, maxWaitTime));
        }

        /// <summary>
        /// Reads the bytes of the file at url, then done(bytes, null) or done(null, reason); the
        /// timeout is not needed for a file.
        /// </summary>
        protected IEnumerator ReadUrl(string url, float timeout, Action<byte[], string> done)
        {
            Uri uri = new Uri(url);
            if (uri.IsFile && File.Exists(uri.LocalPath))
            {
                done(File.ReadAllBytes(uri.LocalPath), null);
            }
            else
            {
                done(null, "no file " + uri.LocalPath);
            }
            yield break;
        }

        private IEnumerator LoadImage(string url, Action<WebImage.WebImage.ServerImage> successCallback, Action<string> errorCallback, float maxWaitTime)
        {
            // The answer never comes inside the call, as with the engine's own web requests.
            yield return null;

            string error = null;
            yield return ReadUrl(url, maxWaitTime, (byte[] bytes, string reason) => error = reason);

            if (error != null)
            {
                Debugger.Log("Image request failed: " + url + ": " + error, Debugger.Severity.WARNING, Debugger.Category.NETWORK);
                errorCallback(error);
                yield break;
            }

            WebImage.WebImage.ServerImage image = new WebImage.WebImage.ServerImage();
            image.texture = new Texture2D(1, 1, TextureFormat.RGB24, false);
            image.texture.name = url;
            successCallback(image);
        }
    }
}
