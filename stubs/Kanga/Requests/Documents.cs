// Stand-in for the Kanga SDK's document request: every stored document of one type.
using System;
using System.Collections;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class Documents
    {
        /// <summary>
        /// Hits: the stored documents of searchCriteria.type (matched by the type's Name, e.g. "GameSettings").
        /// </summary>
        public static void GetDocuments(BaseOptions options, CacheSearchCriteria searchCriteria, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Query("Documents.GetDocuments", options, searchCriteria, null, failCallback, successCallback, cacheSuccessCallback);
        }
    }
}
