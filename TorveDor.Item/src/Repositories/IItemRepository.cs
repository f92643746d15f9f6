/*
 * Defines the item data queries: one lookup by item code, plus list queries with a search term,
 * with no arguments, and for recent items. Each list query has a Next counterpart with the same
 * parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Repositories;
using TorveDor.Item.Models;

namespace TorveDor.Item.Repositories
{
    public interface IItemRepository : IBaseRepository
    {
        Task<InventoryItem> GetItemByCode(string itemCode);

        Task<List<InventoryItem>> GetItems(string searchTerm);

        Task<List<InventoryItem>> GetNextItems(string searchTerm);

        Task<List<InventoryItem>> GetItems();

        Task<List<InventoryItem>> GetNextItems();

        Task<List<InventoryItem>> GetRecentItems();

        Task<List<InventoryItem>> GetRecentNextItems();

        /// <summary>
        /// Takes an item id, not the item code used by GetItemByCode.
        /// </summary>
        void RegisterItemOpened(string itemId);
    }
}
