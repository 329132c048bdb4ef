// Stand-in for the Kanga SDK's postcards request.
using System;
using System.Collections;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class PostcardsRequest
    {
        public static void GetPostcards(BaseOptions options, CacheSearchCriteria searchCriteria, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Query("PostcardsRequest.GetPostcards", options, searchCriteria, null, failCallback, successCallback, cacheSuccessCallback);
        }
    }
}
