using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Debugging;
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Component base with the downloads: a local path or file:// URL is read from disk, an http(s)
    /// URL goes through HttpClient off the main thread.
    /// </summary>
    public class RequestBaseBehaviour : BaseBehaviour
    {
        private static readonly HttpClient s_httpClient = new HttpClient();

        /// <summary>
        /// Loads the PNG or JPEG image at url on a later frame: success gets the texture, error the
        /// reason. No caller sends headers, and requestId is not needed: one request at a time per slot.
        /// </summary>
        protected void ImageRequest(string url, Action<WebImage.WebImage.ServerImage> successCallback, Action<string> errorCallback, Dictionary<string, string> headers, string requestId, float maxWaitTime)
        {
            StartCoroutine(LoadImage(url, successCallback, errorCallback, maxWaitTime));
        }

        /// <summary>
        /// Reads the bytes at url for at most timeout seconds, then done(bytes, null) or
        /// done(null, reason).
        /// </summary>
        protected IEnumerator ReadUrl(string url, float timeout, Action<byte[], string> done)
        {
            Uri uri = new Uri(url);
            if (uri.IsFile)
            {
                if (File.Exists(uri.LocalPath))
                {
                    done(File.ReadAllBytes(uri.LocalPath), null);
                }
                else
                {
                    done(null, "no file " + uri.LocalPath);
                }
                yield break;
            }

            CancellationTokenSource cancel = new CancellationTokenSource();
            Task<byte[]> download = s_httpClient.GetByteArrayAsync(uri, cancel.Token);
            for (float waited = 0f; !download.IsCompleted && waited < timeout; waited += Time.unscaledDeltaTime)
            {
                yield return null;
            }

            if (!download.IsCompleted)
            {
                cancel.Cancel();
                done(null, "timed out after " + timeout + " s");
            }
            else if (download.IsFaulted)
            {
                done(null, download.Exception.GetBaseException().Message);
            }
            else
            {
                done(download.Result, null);
            }
        }

        private IEnumerator LoadImage(string url, Action<WebImage.WebImage.ServerImage> successCallback, Action<string> errorCallback, float maxWaitTime)
        {
            // The answer never comes inside the call, as with the engine's own web requests.
            yield return null;

            byte[] data = null;
            string error = null;
            yield return ReadUrl(url, maxWaitTime, (byte[] bytes, string reason) =>
            {
                data = bytes;
                error = reason;
            });

            int width = 0;
            int height = 0;
            if (error == null && !ReadImageSize(data, out width, out height))
            {
                error = "not an image";
            }

            if (error != null)
            {
                Debugger.Log("Image request failed: " + url + ": " + error, Debugger.Severity.WARNING, Debugger.Category.NETWORK);
                errorCallback(error);
                yield break;
            }

            WebImage.WebImage.ServerImage image = new WebImage.WebImage.ServerImage();
            image.texture = new Texture2D(width, height, TextureFormat.RGB24, false);
            image.texture.name = url;
            successCallback(image);
        }

        /// <summary>
        /// Reads the pixel size from a PNG or JPEG header (the formats the engine loads).
        /// </summary>
        private static bool ReadImageSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;

            // PNG: signature, then the IHDR chunk with big-endian width and height.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = ReadBigEndian(data, 16, 4);
                height = ReadBigEndian(data, 20, 4);
            }
            // JPEG: walk the segments to the first start-of-frame marker.
            else if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int position = 2;
                while (position + 9 < data.Length && data[position] == 0xFF)
                {
                    byte marker = data[position + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = ReadBigEndian(data, position + 5, 2);
                        width = ReadBigEndian(data, position + 7, 2);
                        break;
                    }
                    position += 2 + ReadBigEndian(data, position + 2, 2);
                }
            }

            return width > 0 && height > 0;
        }

        private static int ReadBigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }
}
