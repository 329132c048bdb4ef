using UnityEngine;

namespace Core.Utils.WebImage
{
    /// <summary>
    /// Images fetched by RequestBaseBehaviour.ImageRequest.
    /// </summary>
    public static class WebImage
    {
        /// <summary>
        /// One downloaded image; texture has the image's pixel size.
        /// </summary>
        public class ServerImage
        {
            public Texture2D texture;
        }
    }
}
