/*
 * Fetches postcard data through PostcardsRequest for an IDelegate, using a fixed cache timeout and
 * the base class's request group.
 */
using System.Collections;
using KangaObjects;
using KangaRequests;
using Kanga;
using Core.Utils;

public class PostcardServer : BaseServer {
    public interface IDelegate {
        void GetPostcardsSuccess(ResponseObjectHandler objHandler);
        void GetPostcardsFail(Hashtable error);
    }

    IDelegate m_delegate;

    public PostcardServer(IDelegate myDelegate) : base(myDelegate as Core.Utils.RequestBaseBehaviour)
    {
        m_delegate = myDelegate;
    }

    public void GetPostcards()
    {
        BaseOptions requestOptions = new BaseOptions();
        // 5 * 1000 gives a cacheTimeOut of 5000, and callers cannot change it.
        requestOptions.cacheTimeOut = 5 * 1000;
        requestOptions.requestGroupId = GetRequestGroup();

        CacheSearchCriteria searchCriteriaParam = new CacheSearchCriteria();
        searchCriteriaParam.type = typeof(PostcardData);
        searchCriteriaParam.includeInServerResponse = false;

        // Both the server and the cache callbacks forward to GetPostcardsSuccess, so the delegate
        // may be called for a cached and a fresh answer with no way to tell them apart.
        PostcardsRequest.GetPostcards(requestOptions, searchCriteriaParam, GetPostcardsFailedCallback, GetPostcardsSuccessCallback, CacheCallBack);
    }

    public void GetPostcardsSuccessCallback(ResponseObjectHandler objHandler) {
        m_delegate.GetPostcardsSuccess(objHandler);
    }

    public void GetPostcardsFailedCallback(Hashtable error) {
        m_delegate.GetPostcardsFail(error);
    }

    public void CacheCallBack(ResponseObjectHandler objHandler) {
        m_delegate.GetPostcardsSuccess(objHandler);
    }
}
