/*
 * Loads the upgrade list through Upgrades.GetUpgrades and hands it to an IDelegate as an array,
 * flagging whether it came from the cache. Both success paths share HandleResponse to unpack hits,
 * and a failure passes the error table through.
 */
using System.Collections.Generic;
using Kanga;
using KangaRequests;
using Core.Utils;

public class UpgradesServer : BaseServer {
    public interface IDelegate {
        void GotUpgrades(KangaUpgrade[] upgrades, bool cached);
        void GetUpgradesFail(System.Collections.Hashtable errorTable);
    }

    IDelegate m_delegate;

    public UpgradesServer(IDelegate myDelegate) : base(myDelegate as Core.Utils.RequestBaseBehaviour) {
        this.m_delegate = myDelegate;
    }

    public void RequestUpgrades() {
        CacheSearchCriteria searchCriteria = new CacheSearchCriteria();
        searchCriteria.type = typeof(KangaUpgrade);
        searchCriteria.includeInServerResponse = false;
        BaseOptions requestOptions = new BaseOptions();
        // 60 * 5 * 1000 gives a cacheTimeOut of 300000; no request group is set on these options,
        // unlike the other servers' requests.
        requestOptions.cacheTimeOut = 60 * 5 * 1000;
        // A cached answer comes first with cached = true, then the server's with cached = false.
        Upgrades.GetUpgrades(requestOptions, searchCriteria, HandleRequestFail, HandleRequestSuccess, HandleCacheSuccess);
    }

    private void HandleCacheSuccess(ResponseObjectHandler objHandler) {
        m_delegate.GotUpgrades(HandleResponse(objHandler), true);
    }

    private void HandleRequestSuccess(ResponseObjectHandler objHandler) {
        m_delegate.GotUpgrades(HandleResponse(objHandler), false);
    }

    private KangaUpgrade[] HandleResponse(ResponseObjectHandler objHandler) {
        // Hits are copied in index order; a response with no hits gives an empty array, never
        // null.
        List<KangaUpgrade> upgradeReturn = new List<KangaUpgrade>();
        for (int i = 0; i < objHandler.GetNumHits(); i++) {
            upgradeReturn.Add(objHandler.GetHitFromIndex<KangaUpgrade>(i));
        }
        return upgradeReturn.ToArray();
    }

    private void HandleRequestFail(System.Collections.Hashtable errorTable) {
        m_delegate.GetUpgradesFail(errorTable);
    }
}
