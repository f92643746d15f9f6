/*
 * Fetches items from the item REST service and maps them to InventoryItem models. Three paged
 * lists (a search, a full list and a recently visited list) each ask for 20 rows. They keep the
 * service's skip token in one shared field, so a Next call continues whichever list was fetched
 * last; call a list's first-page method before its Next method. GetItemByCode reads one item with
 * price, owner and currency, which the list mappings leave unset, and RegisterItemOpened sends a
 * log message naming an opened item.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using TorveDor.Item.DataModels;
using TorveDor.Item.Models;
using System.Threading;
using System;
using TorveDor.Item.Repositories;

namespace TorveDor.Item.Repositories
{
    public class ItemRepository : BaseRepository, IItemRepository
    {
        private readonly ISynergyDataSource _dataSource;
        private readonly ISynergyConnection _connection;
        /// <summary>
        /// Continuation token shared by the search, full and recent lists, replaced with the data
        /// source's SkipToken after every list fetch.
        /// </summary>
        private string _skipToken = null;

        public ItemRepository(ISynergyDataSource dataSource, ISynergyConnection connection)
        {
            _dataSource = dataSource;
            _connection = connection;
        }

        public async Task<List<InventoryItem>> GetItems(string searchTerm)
        {
            return await GetSearchItemList(false, searchTerm);
        }

        /// <summary>
        /// The filter is rebuilt from the term given here, so pass the same term as for the first
        /// page.
        /// </summary>
        public async Task<List<InventoryItem>> GetNextItems(string searchTerm)
        {
            return await GetSearchItemList(true, searchTerm);
        }

        public async Task<List<InventoryItem>> GetSearchItemList(bool isNext, string searchTerm)
        {
            // Quotes are doubled so the term stays inside the quoted filter literal, then the term
            // is percent-encoded for the URL; for example O'Brien becomes O''Brien before
            // encoding. A null term throws here.
            searchTerm = Uri.EscapeDataString(searchTerm.Replace("'", "''"));
            // Asks for five fields, 20 rows per page, keeping only items whose country-specific
            // description contains the term.
            EndpointBuilder eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/Item")
            {
                Select =
                {
                    nameof(ItemData.CountrySpecificNote),
                    nameof(ItemData.CountrySpecificDescription),
                    nameof(InventoryItem.ItemCode),
                    nameof(InventoryItem.CreatedDate),
                    nameof(ItemData.TextDescription)
                },
                Top = 20,
                Filters = new List<IFilter>
                {
                    new BoolFilter($"substringof('{searchTerm}', {nameof(ItemData.CountrySpecificDescription)})", true)
                }
            };

            if (isNext)
            {
                // With no stored token there is no further page, so an empty list is returned
                // without calling the service.
                if (string.IsNullOrEmpty(_skipToken))
                {
                    return new List<InventoryItem>();
                }
                eb.SkipToken = _skipToken;
            }

            _connection.AccessToken = string.Empty;

            var itemData = await _dataSource.GetListAsync<ItemData>(eb.Build(), CancellationTokenSource.Token);
            // Stored after each fetch so the next Next call continues from this page.
            _skipToken = _dataSource.SkipToken;
            return ConvertToInventoryListFromData(itemData);
        }

        public async Task<List<InventoryItem>> GetItems()
        {
            return await GetItemList(false);
        }

        public async Task<List<InventoryItem>> GetNextItems()
        {
            return await GetItemList(true);
        }
        
        /// <summary>
        /// Unfiltered form of the search list, with the same fields and page size.
        /// </summary>
        public async Task<List<InventoryItem>> GetItemList(bool isNext)
        {
            EndpointBuilder eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/Item")
            {
                Select =
                {
                    nameof(ItemData.CountrySpecificNote),
                    nameof(ItemData.CountrySpecificDescription),
                    nameof(InventoryItem.ItemCode),
                    nameof(InventoryItem.CreatedDate),
                    nameof(ItemData.TextDescription)
                },
                Top = 20,
            };

            if (isNext)
            {
                eb.SkipToken = _skipToken;
            }

            _connection.AccessToken = string.Empty;

            var itemData = await _dataSource.GetListAsync<ItemData>(eb.Build(), CancellationTokenSource.Token);
            _skipToken = _dataSource.SkipToken;
            return ConvertToInventoryListFromData(itemData);
        }

        public async Task<List<InventoryItem>> GetRecentItems()
        {
            return await GetRecentItemList(false);
        }

        public async Task<List<InventoryItem>> GetRecentNextItems()
        {
            return await GetRecentItemList(true);
        }

        /// <summary>
        /// Reads the single item whose code equals itemCode, including price, owner and currency
        /// that the list queries do not request; returns null when the service yields no entity.
        /// </summary>
        public async Task<InventoryItem> GetItemByCode(string itemCode)
        {
            EndpointBuilder eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/Item")
            {
                Select =
                {
                    nameof(ItemData.CountrySpecificNote),
                    nameof(ItemData.CountrySpecificDescription),
                    nameof(ItemData.CountrySpecificNote),
                    nameof(InventoryItem.ItemCode),
                    nameof(InventoryItem.CreatedDate),
                    nameof(ItemData.TextDescription),
                    nameof(ItemData.SalesPrice),
                    nameof(ItemData.OwnerPersonName),
                    nameof(ItemData.SalesCurrency)
                },
                Filters =
                {
                    new StringFilter(nameof(InventoryItem.ItemCode), itemCode)
                },
            };

            // Passes CancellationToken.None, so unlike the list reads this one ignores
            // CancellationTokenSource.
            ItemData itemData = await _dataSource.GetEntityAsync<ItemData>(eb.Build(), CancellationToken.None);

            if(itemData != null)
            {
                return new InventoryItem
                {
                    ItemCode = itemData.ItemCode,
                    Description = itemData.CountrySpecificDescription,
                    Note = itemData.CountrySpecificNote,
                    CreatedDate = itemData.CreatedDate,
                    PictureFilename = itemData.PictureFilename,
                    SalesPrice = itemData.SalesPrice,
                    OwnerPersonName = itemData.OwnerPersonName,
                    SalesCurrency = itemData.SalesCurrency,
                    TextDescription = itemData.TextDescription
                };
            }

            return null;
        }

        /// <summary>
        /// A null list from the data source yields an empty list, so callers never get null.
        /// </summary>
        protected List<InventoryItem> ConvertToInventoryListFromData(List<ItemData> data)
        {
            List<InventoryItem> items = new List<InventoryItem>();

            if (data != null)
            {
                foreach (ItemData itemData in data)
                {
                    InventoryItem inventoryItem = ItemFromData(itemData);
                    items.Add(inventoryItem);
                }
            }

            return items;
        }

        /// <summary>
        /// Only code, texts, date, company and picture are copied; price, owner, currency and
        /// TextDescription keep their defaults in list results.
        /// </summary>
        private static InventoryItem ItemFromData(ItemData item)
        {
            return new InventoryItem
            {
                Note = item.CountrySpecificNote,
                Description = item.CountrySpecificDescription,
                CreatedDate = item.CreatedDate,
                ItemCode = item.ItemCode,
                CompanyCode = item.CompanyCode,
                PictureFilename = item.PictureFilename
            };
        }

        /// <summary>
        /// Pages the recent-items endpoint 20 rows at a time; Next returns an empty list when no
        /// token is stored.
        /// </summary>
        public async Task<List<InventoryItem>> GetRecentItemList(bool isNext)
        {
            EndpointBuilder eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/RecentItemList")
            {
                Select =
                {
                    nameof(InventoryItem.Description),
                    nameof(InventoryItem.ItemCode),
                    nameof(RecentItemData.DateVisited)
                },
                Top = 20,
            };

            if (isNext)
            {
                if (string.IsNullOrEmpty(_skipToken))
                {
                    return new List<InventoryItem>();
                }
                eb.SkipToken = _skipToken;
            }

            _connection.AccessToken = string.Empty;

            var itemData = await _dataSource.GetListAsync<RecentItemData>(eb.Build(), CancellationTokenSource.Token);
            _skipToken = _dataSource.SkipToken;
            return ConvertToRecentInventoryListFromData(itemData);
        }

        protected List<InventoryItem> ConvertToRecentInventoryListFromData(List<RecentItemData> data)
        {
            List<InventoryItem> items = new List<InventoryItem>();

            if (data != null)
            {
                foreach (RecentItemData itemData in data)
                {
                    InventoryItem inventoryItem = RecentItemFromData(itemData);
                    items.Add(inventoryItem);
                }
            }

            return items;
        }

        /// <summary>
        /// The visit date goes into CreatedDate, since InventoryItem has no visit field.
        /// </summary>
        private static InventoryItem RecentItemFromData(RecentItemData item)
        {
            return new InventoryItem
            {
                Description = item.Description,
                CreatedDate = item.DateVisited,
                ItemCode = item.ItemCode
            };
        }

        /// <summary>
        /// Builds the JSON body by concatenation, e.g. itemId A1 gives { "InputMessage": {
        /// "Entity":"ItemCode", "Value":"A1"} }, and sends it as an app log; being async void, it
        /// gives the caller nothing to await.
        /// </summary>
        public async void RegisterItemOpened(string itemId)
        {
            var data = "{ \"InputMessage\": { \"Entity\":\"ItemCode\", \"Value\":\"" + itemId + "\"} }";

            await _dataSource.SendBacoAppLogAsync(data);
        }
    }
}
