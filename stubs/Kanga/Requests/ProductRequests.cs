// Stand-in for the Kanga SDK's product catalogue request.
using System;
using System.Collections;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class ProductRequests
    {
        public class GetProductsOptions : BaseOptions
        {
        }

        // Hits: the Product documents; helperCriteria add ProductCategory documents.
        public static void GetProducts(GetProductsOptions options, CacheSearchCriteria searchCriteria, CacheSearchCriteria[] helperCriteria, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Query("ProductRequests.GetProducts", options, searchCriteria, helperCriteria, failCallback, successCallback, cacheSuccessCallback);
        }
    }
}
