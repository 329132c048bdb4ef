using System.Collections.Generic;
using Kanga;
using KangaRequests;
using Core.Utils;

/// <summary>
/// m_delegate is never assigned in this class, so GotUpgrades relies on it being set before a
/// response comes back.
/// </summary>
public class UpgradesServer : BaseServer {
    public interface IDelegate {
        void GotUpgrades(KangaUpgrade[] upgrades, bool cached);
    }

    IDelegate m_delegate;

    public void RequestUpgrades() {
        CacheSearchCriteria searchCriteria = new CacheSearchCriteria();
        searchCriteria.type = typeof(KangaUpgrade);
        searchCriteria.includeInServerResponse = false;
        BaseOptions requestOptions = new BaseOptions();
        // The cache time is in milliseconds: 60 * 5 * 1000 = 300000 ms, i.e. 5 minutes.
        requestOptions.cacheTimeOut = 60 * 5 * 1000;
        // HandleRequestSuccess fills both success slots and HandleCacheSuccess is never passed, so
        // GotUpgrades always gets cached = false.
        Upgrades.GetUpgrades(requestOptions, searchCriteria, HandleRequestFail, HandleRequestSuccess, HandleRequestSuccess);
    }

    private void HandleCacheSuccess(ResponseObjectHandler objHandler) {
        m_delegate.GotUpgrades(HandleResponse(objHandler), true);
    }

    private void HandleRequestSuccess(ResponseObjectHandler objHandler) {
        m_delegate.GotUpgrades(HandleResponse(objHandler), false);
    }

    private KangaUpgrade[] HandleResponse(ResponseObjectHandler objHandler) {
        List<KangaUpgrade> upgradeReturn = new List<KangaUpgrade>();
        // Hits are copied in order; zero hits give an empty array.
        for (int i = 0; i < objHandler.GetNumHits(); i++) {
            upgradeReturn.Add(objHandler.GetHitFromIndex<KangaUpgrade>(i));
        }
        return upgradeReturn.ToArray();
    }

    private void HandleRequestFail(System.Collections.Hashtable errorTable) {

    }
}
