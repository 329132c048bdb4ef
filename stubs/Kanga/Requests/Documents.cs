// Stand-in for the Kanga SDK's document request: every stored document of one type.
using System;
using System.Collections;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class Documents
    {
        // Hits: the documents of searchCriteria.type (by its Name, e.g. "GameSettings").
        public static void GetDocuments(BaseOptions options, CacheSearchCriteria searchCriteria, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Query("Documents.GetDocuments", options, searchCriteria, null, failCallback, successCallback, cacheSuccessCallback);
        }
    }
}
