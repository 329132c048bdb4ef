using System.Collections.Generic;

using Core.Debugging;
using Core.Utils;
using KangaObjects;
using KangaServer;

namespace Kanga.Market
{
    /// <summary>
    /// Holds the inventory items and the player's inventory, both fetched when the manager is first
    /// asked for.
    /// </summary>
    public class InventoryItemManager : MonoSingleton<InventoryItemManager>, InventoryServer.IDelegate
    {
        /// <summary>
        /// Answers younger than this (ms) come from the cache first.
        /// </summary>
        private const int CACHE_TIME = 5 * 60 * 1000;

        private List<InventoryItem> m_inventoryItems = new List<InventoryItem>();

        // The clientIDs of the items the player owns.
        private readonly HashSet<string> m_ownedItems = new HashSet<string>();

        protected override void Init()
        {
            InventoryServer server = new InventoryServer(this);
            server.GetInventoryItems(CACHE_TIME);
            server.GetInventory(CACHE_TIME);
        }

        public List<InventoryItem> GetInventoryItems()
        {
            return m_inventoryItems;
        }

        public bool GetPlayerOwnsInventoryItem(InventoryItem item)
        {
            return m_ownedItems.Contains(item.clientID);
        }

        #region Server delegate
        public void InventorySuccess(ResponseObjectHandler responseObjectHandler)
        {
            SetInventory(responseObjectHandler);
        }

        public void InventoryCacheSuccess(ResponseObjectHandler responseObjectHandler)
        {
            SetInventory(responseObjectHandler);
        }

        public void FailedInventory()
        {
            Debugger.Log("Inventory request failed", Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
        }

        public void SetInventoryItems(List<InventoryItem> inventoryitems, List<InventoryGroup> inventoryGroups, List<InventoryCategory> inventoryCategories, List<ItemRarity> itemRarities)
        {
            m_inventoryItems = inventoryitems;
        }

        public void FailedInventoryItems()
        {
            Debugger.Log("Inventory items request failed", Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
        }

        /// <summary>
        /// The player owns the items of every Inventory answered: the shared ones and the player's own.
        /// </summary>
        private void SetInventory(ResponseObjectHandler responseObjectHandler)
        {
            m_ownedItems.Clear();
            for (int i = 0; i < responseObjectHandler.GetNumHits(); i++)
            {
                m_ownedItems.UnionWith(responseObjectHandler.GetHitFromIndex<Inventory>(i).items);
            }
        }
        #endregion
    }
}
