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
    /// Component base with the image download: a file:// URL or a local path is read from disk,
    /// http(s) goes through HttpClient off the main thread, and the callbacks always run on a
    /// later frame of the engine.
    /// </summary>
    public class RequestBaseBehaviour : BaseBehaviour
    {
        private static HttpClient s_httpClient;

        /// <summary>
        /// Latest request number per request id: an answer to an older request with the same id
        /// is dropped, so the callbacks only hear the newest one.
        /// </summary>
        private Dictionary<string, int> m_requestNumbers;

        /// <summary>
        /// Loads the image at url. success gets the texture; error gets the reason (missing file,
        /// HTTP status, not an image, or a wait longer than maxWaitTime seconds). headers are
        /// added to an HTTP request and may be null.
        /// </summary>
        protected void ImageRequest(string url, System.Action<WebImage.WebImage.ServerImage> successCallback, System.Action<string> errorCallback, Dictionary<string, string> headers, string requestId, float maxWaitTime)
        {
            if (m_requestNumbers == null)
            {
                m_requestNumbers = new Dictionary<string, int>();
            }

            int requestNumber = 0;
            if (!string.IsNullOrEmpty(requestId))
            {
                m_requestNumbers.TryGetValue(requestId, out requestNumber);
                requestNumber++;
                m_requestNumbers[requestId] = requestNumber;
            }

            StartCoroutine(LoadImage(url, successCallback, errorCallback, headers, requestId, requestNumber, maxWaitTime));
        }

        private IEnumerator LoadImage(string url, System.Action<WebImage.WebImage.ServerImage> successCallback, System.Action<string> errorCallback, Dictionary<string, string> headers, string requestId, int requestNumber, float maxWaitTime)
        {
            // The answer never comes inside the call, as with the engine's own web requests.
            yield return null;

            byte[] data = null;
            string error = null;

            if (string.IsNullOrEmpty(url))
            {
                error = "no url";
            }
            else if (IsHttpUrl(url))
            {
                CancellationTokenSource cancellation = new CancellationTokenSource();
                if (maxWaitTime > 0f)
                {
                    cancellation.CancelAfter(System.TimeSpan.FromSeconds(maxWaitTime));
                }
                Task<byte[]> download = Download(url, headers, cancellation.Token);

                float waited = Time.unscaledDeltaTime;
                while (!download.IsCompleted && waited < maxWaitTime)
                {
                    yield return null;
                    waited += Time.unscaledDeltaTime;
                }

                if (!download.IsCompleted || download.IsCanceled)
                {
                    cancellation.Cancel();
                    error = "timed out after " + maxWaitTime + " s: " + url;
                }
                else if (download.IsFaulted)
                {
                    System.Exception exception = download.Exception.GetBaseException();
                    error = exception is TaskCanceledException ? "timed out after " + maxWaitTime + " s: " + url : exception.Message;
                }
                else
                {
                    data = download.Result;
                }
            }
            else
            {
                string path = GetLocalPath(url);
                try
                {
                    data = File.ReadAllBytes(path);
                }
                catch (System.Exception exception)
                {
                    error = "cannot read " + path + ": " + exception.Message;
                }
            }

            // A newer request with the same id replaced this one.
            if (!string.IsNullOrEmpty(requestId) && m_requestNumbers[requestId] != requestNumber)
            {
                yield break;
            }

            Texture2D texture = null;
            if (error == null)
            {
                int width;
                int height;
                if (ReadImageSize(data, out width, out height))
                {
                    texture = new Texture2D(width, height, TextureFormat.RGB24, false);
                    texture.name = url;
                }
                else
                {
                    error = "not an image: " + url;
                }
            }

            if (error != null)
            {
                Debugger.Log("Image request failed: " + error, Debugger.Severity.WARNING, Debugger.Category.NETWORK);
                if (errorCallback != null)
                {
                    errorCallback(error);
                }
            }
            else if (successCallback != null)
            {
                WebImage.WebImage.ServerImage image = new WebImage.WebImage.ServerImage();
                image.texture = texture;
                successCallback(image);
            }
        }

        private static bool IsHttpUrl(string url)
        {
            return url.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) ||
                   url.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase);
        }

        private static string GetLocalPath(string url)
        {
            if (url.StartsWith("file:", System.StringComparison.OrdinalIgnoreCase))
            {
                System.Uri uri;
                if (System.Uri.TryCreate(url, System.UriKind.Absolute, out uri))
                {
                    return uri.LocalPath;
                }
            }
            return url;
        }

        private static async Task<byte[]> Download(string url, Dictionary<string, string> headers, CancellationToken cancellation)
        {
            if (s_httpClient == null)
            {
                s_httpClient = new HttpClient();
            }

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                using (HttpResponseMessage response = await s_httpClient.SendAsync(request, cancellation).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException("HTTP " + (int)response.StatusCode + ": " + url);
                    }
                    return await response.Content.ReadAsByteArrayAsync(cancellation).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Reads the pixel size from a PNG, JPEG, GIF or BMP header; false for anything else.
        /// </summary>
        private static bool ReadImageSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data == null)
            {
                return false;
            }

            // PNG: signature, then the IHDR chunk with big-endian width and height.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = ReadBigEndian(data, 16, 4);
                height = ReadBigEndian(data, 20, 4);
                return width > 0 && height > 0;
            }

            // GIF: "GIF8", then little-endian 16-bit width and height.
            if (data.Length >= 10 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F' && data[3] == '8')
            {
                width = data[6] | (data[7] << 8);
                height = data[8] | (data[9] << 8);
                return width > 0 && height > 0;
            }

            // BMP: "BM", then little-endian 32-bit width and height at 18 and 22 (height may be
            // negative for a top-down bitmap).
            if (data.Length >= 26 && data[0] == 'B' && data[1] == 'M')
            {
                width = System.BitConverter.ToInt32(data, 18);
                height = System.Math.Abs(System.BitConverter.ToInt32(data, 22));
                return width > 0 && height > 0;
            }

            // JPEG: walk the segments to the first start-of-frame marker.
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int position = 2;
                while (position + 9 < data.Length)
                {
                    if (data[position] != 0xFF)
                    {
                        return false;
                    }
                    byte marker = data[position + 1];
                    if (marker == 0xFF)
                    {
                        position++;
                        continue;
                    }
                    int length = ReadBigEndian(data, position + 2, 2);
                    bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (startOfFrame)
                    {
                        height = ReadBigEndian(data, position + 5, 2);
                        width = ReadBigEndian(data, position + 7, 2);
                        return width > 0 && height > 0;
                    }
                    position += 2 + length;
                }
            }

            return false;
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
