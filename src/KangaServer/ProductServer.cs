/*
 * Fetches products with their categories through ProductRequests and passes the raw response
 * handler to an IDelegate. A Product criteria marks the main type and is kept out of the server
 * response, while ProductCategory is listed as an extra criteria. Fresh and cached results reach
 * the delegate on separate methods, and failures are logged and reported without the error table.
 */
using Core.Debugging;
using KangaObjects;
using KangaRequests;
using Core.Analytics;
using Kanga;
using Core.Utils;

namespace KangaServer
{
    public class ProductServer : BaseServer
    {
        public interface IDelegate
        {
            void GetProductsCacheSuccess(ResponseObjectHandler objHandler);
            void GetProductsSuccess(ResponseObjectHandler objHandler);
            void GetProductsFail();
        }

        IDelegate m_delegate;

        public ProductServer(IDelegate myDelegate) : base(myDelegate as Core.Utils.RequestBaseBehaviour)
        {
            this.m_delegate = myDelegate;
        }

        /// <summary>
        /// cacheTime defaults to 0 and becomes the request's cacheTimeOut.
        /// </summary>
        public void GetProducts(int cacheTime = 0)
        {
            CacheSearchCriteria searchCriteria = new CacheSearchCriteria();
            searchCriteria.type = typeof(Product);
            searchCriteria.includeInServerResponse = false;
            CacheSearchCriteria[] searchCriteriaParams = new CacheSearchCriteria[1];
            searchCriteriaParams[0] = new CacheSearchCriteria();
            searchCriteriaParams[0].type = typeof(ProductCategory);
            // The callbacks are given in fail, success, cache-success order, which the arguments
            // must keep.
            ProductRequests.GetProducts(
                new ProductRequests.GetProductsOptions { requestGroupId = GetRequestGroup(), cacheTimeOut = cacheTime },
                searchCriteria,
                searchCriteriaParams,
                GetProductsFailCallback,
                GetProductsSuccessCallback,
                GetProductsCacheSuccessCallback);
        }

        private void GetProductsCacheSuccessCallback(ResponseObjectHandler objHandler)
        {
            Debugger.Log("GetProductsCacheSuccessCallback", category: Debugger.Category.GENERAL);
            m_delegate.GetProductsCacheSuccess(objHandler);
        }

        private void GetProductsSuccessCallback(ResponseObjectHandler objHandler)
        {
            Debugger.Log("GetProductsSuccessCallback", category: Debugger.Category.GENERAL);
            m_delegate.GetProductsSuccess(objHandler);
        }

        /// <summary>
        /// The error table is dropped, since GetProductsFail takes no argument.
        /// </summary>
        private void GetProductsFailCallback(System.Collections.Hashtable errorTable)
        {
            Debugger.Log("GetProductsFailCallback", category: Debugger.Category.GENERAL);
            m_delegate.GetProductsFail();
        }
    }

} // end namespace
