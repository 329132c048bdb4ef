// Stand-in for the Kanga SDK's upgrades request.
using System;
using System.Collections;
using Kanga;
using Kanga.StandIn;

namespace KangaRequests
{
    public static class Upgrades
    {
        public static void GetUpgrades(BaseOptions options, CacheSearchCriteria searchCriteria, Action<Hashtable> failCallback, Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheSuccessCallback)
        {
            Backend.Query("Upgrades.GetUpgrades", options, searchCriteria, null, failCallback, successCallback, cacheSuccessCallback);
        }
    }
}
