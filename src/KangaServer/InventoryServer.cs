/*
 * Requests inventory data through Economy and hands the results to an IDelegate given at
 * construction. GetInventory passes the raw response handler straight to the delegate, with fresh
 * and cached answers on separate methods. GetInventoryItems unpacks hits and helper objects into
 * typed lists first. Each request builds one CacheSearchCriteria for the main type plus an array
 * of further criteria, and tags the request with GetRequestGroup(). Failures are logged and
 * reported to the delegate without the error table.
 */
using System.Collections;
using System.Collections.Generic;

using Kanga;
using Core.Debugging;
using KangaObjects;
using KangaRequests;

namespace KangaServer
{
    public class InventoryServer : Core.Utils.BaseServer
    {
        /// <summary>
        /// Callbacks the owner implements; the fail methods take no arguments, so error details are
        /// not passed on.
        /// </summary>
        public interface IDelegate
        {
            void InventorySuccess(ResponseObjectHandler responseObjectHandler);
            void InventoryCacheSuccess(ResponseObjectHandler responseObjectHandler);
            void FailedInventory();
            void SetInventoryItems(List<InventoryItem> inventoryitems, List<InventoryGroup> inventoryGroups, List<InventoryCategory> inventoryCategories, List<ItemRarity> itemRarities);
            void FailedInventoryItems();
        }

        /// <summary>
        /// Set once in the constructor and used by every callback, so a null delegate would only
        /// throw when a response arrives.
        /// </summary>
        IDelegate m_delegate;

        /// <summary>
        /// The same object is also handed to the base class as a RequestBaseBehaviour; the as cast
        /// gives null there if the delegate is not one.
        /// </summary>
        public InventoryServer(IDelegate myDelegate) : base(myDelegate as Core.Utils.RequestBaseBehaviour)
        {
            this.m_delegate = myDelegate;
        }

        public void GetInventory(int cacheTime = 0)
        {
            CacheSearchCriteria helpersSearchCriteria = new CacheSearchCriteria();
            helpersSearchCriteria.type = typeof(Inventory);
            helpersSearchCriteria.includeInServerResponse = false;

            // The array repeats the Inventory type, while the first criteria for it is kept out of
            // the server response.
            CacheSearchCriteria[] searchCriteriaParams = new CacheSearchCriteria[1];
            searchCriteriaParams[0] = new CacheSearchCriteria();
            searchCriteriaParams[0].type = typeof(Inventory);
            Economy.GetInventory(new BaseOptions { requestGroupId = GetRequestGroup(), cacheTimeOut = cacheTime }, helpersSearchCriteria, searchCriteriaParams, InventoryFailCallback, InventorySuccessCallback, InventoryCacheSuccessCallback);
        }

        public void GetInventoryItems(int cacheTime = 0)
        {
            CacheSearchCriteria helpersSearchCriteria = new CacheSearchCriteria();
            helpersSearchCriteria.type = typeof(InventoryItem);
            helpersSearchCriteria.includeInServerResponse = false;

            // The three extra criteria name the helper types that InventoryItemsSuccessCallback
            // reads back with GetHelperObjects, so adding a helper type here needs a matching read
            // there.
            CacheSearchCriteria[] searchCriteriaParams = new CacheSearchCriteria[3];
            searchCriteriaParams[0] = new CacheSearchCriteria();
            searchCriteriaParams[0].type = typeof(InventoryGroup);
            searchCriteriaParams[1] = new CacheSearchCriteria();
            searchCriteriaParams[1].type = typeof(InventoryCategory);
            searchCriteriaParams[2] = new CacheSearchCriteria();
            searchCriteriaParams[2].type = typeof(ItemRarity);

            BaseOptions opts = new BaseOptions();
            opts.requestGroupId = GetRequestGroup();
            opts.cacheTimeOut = cacheTime;
            // The same handler fills both the server and the cache success slots, so
            // SetInventoryItems cannot tell a cached answer from a fresh one.
            Economy.GetInventoryItems(opts, helpersSearchCriteria, searchCriteriaParams, InventoryItemsFailCallback, InventoryItemsSuccessCallback, InventoryItemsSuccessCallback);
        }

        private void InventoryCacheSuccessCallback(ResponseObjectHandler objHandler)
        {
            m_delegate.InventoryCacheSuccess(objHandler);
        }

        private void InventorySuccessCallback(ResponseObjectHandler objHandler)
        {
            m_delegate.InventorySuccess(objHandler);
        }

        private void InventoryFailCallback(Hashtable errorTable)
        {
            Debugger.Log("InventoryFailCallback", Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
            m_delegate.FailedInventory();
        }

        private void InventoryItemsSuccessCallback(ResponseObjectHandler objHandler)
        {
            // Hits are copied in index order, so a response with 3 hits yields items 0, 1 and 2;
            // zero hits gives an empty list rather than null.
            List<InventoryItem> inventoryitems = new List<InventoryItem>();
            int numHits = objHandler.GetNumHits();
            for (int hitNum = 0; hitNum < numHits; hitNum++)
            {
                InventoryItem item = objHandler.GetHitFromIndex<InventoryItem>(hitNum);
                inventoryitems.Add(item);
            }
            var inventoryGroups = objHandler.GetHelperObjects<InventoryGroup>();
            var inventoryCategories = objHandler.GetHelperObjects<InventoryCategory>();
            var itemRarities = objHandler.GetHelperObjects<ItemRarity>();

            m_delegate.SetInventoryItems(inventoryitems, inventoryGroups, inventoryCategories, itemRarities);
        }

        private void InventoryItemsFailCallback(Hashtable errorTable)
        {
            Debugger.Log("InventoryItemsFailCallback", Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
            m_delegate.FailedInventoryItems();
        }
    }
} // end namespace
