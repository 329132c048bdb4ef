using System.Collections.Generic;

using Core.Debugging;
using Core.Utils;
using KangaObjects;
using KangaServer;

namespace Kanga.Market
{
    /// <summary>
    /// Holds the inventory items (with their groups, categories and rarities) and the player's
    /// inventory, both fetched when the manager is first asked for. A cached inventory answer may
    /// come first; the fresh one then replaces it.
    /// </summary>
    public class InventoryItemManager : MonoSingleton<InventoryItemManager>, InventoryServer.IDelegate
    {
        /// <summary>
        /// Answers younger than this (ms) come from the cache first.
        /// </summary>
        private const int CACHE_TIME = 5 * 60 * 1000;

        private InventoryServer m_server;

        private List<InventoryItem> m_inventoryItems = new List<InventoryItem>();
        private List<InventoryGroup> m_inventoryGroups = new List<InventoryGroup>();
        private List<InventoryCategory> m_inventoryCategories = new List<InventoryCategory>();
        private List<ItemRarity> m_itemRarities = new List<ItemRarity>();

        /// <summary>
        /// clientIDs of the items the player owns; null until the inventory arrives.
        /// </summary>
        private HashSet<string> m_ownedItems;

        protected override void Init()
        {
            m_server = new InventoryServer(this);
            m_server.GetInventoryItems(CACHE_TIME);
            m_server.GetInventory(CACHE_TIME);
        }

        /// <summary>
        /// Every inventory item the server lists, in its order.
        /// </summary>
        public List<InventoryItem> GetInventoryItems()
        {
            return m_inventoryItems;
        }

        public List<InventoryGroup> GetInventoryGroups()
        {
            return m_inventoryGroups;
        }

        public List<InventoryCategory> GetInventoryCategories()
        {
            return m_inventoryCategories;
        }

        public List<ItemRarity> GetItemRarities()
        {
            return m_itemRarities;
        }

        public bool GetPlayerOwnsInventoryItem(InventoryItem item)
        {
            return item != null && m_ownedItems != null && item.clientID != null && m_ownedItems.Contains(item.clientID);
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
            m_inventoryItems = inventoryitems ?? new List<InventoryItem>();
            m_inventoryGroups = inventoryGroups ?? new List<InventoryGroup>();
            m_inventoryCategories = inventoryCategories ?? new List<InventoryCategory>();
            m_itemRarities = itemRarities ?? new List<ItemRarity>();
        }

        public void FailedInventoryItems()
        {
            Debugger.Log("Inventory items request failed", Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
        }

        /// <summary>
        /// The player owns the items of every Inventory the answer holds (hits, else helper
        /// objects): the ones every player has and the player's own.
        /// </summary>
        private void SetInventory(ResponseObjectHandler responseObjectHandler)
        {
            List<Inventory> inventories = new List<Inventory>();
            for (int i = 0; i < responseObjectHandler.GetNumHits(); i++)
            {
                inventories.Add(responseObjectHandler.GetHitFromIndex<Inventory>(i));
            }
            if (inventories.Count == 0)
            {
                inventories = responseObjectHandler.GetHelperObjects<Inventory>();
            }

            List<string> items = new List<string>();
            foreach (Inventory inventory in inventories)
            {
                if (inventory != null && inventory.items != null)
                {
                    items.AddRange(inventory.items);
                }
            }
            m_ownedItems = new HashSet<string>(items);
        }
        #endregion
    }
}
