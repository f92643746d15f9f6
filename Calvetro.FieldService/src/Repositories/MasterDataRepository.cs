/*
 * Loads field-service master data (free field descriptions, hour items, problems, solutions,
 * material items, warehouses and serial numbers) from an OData REST service into local SQLite
 * tables and returns it to callers. Each Get method builds a request URL and a local query. It
 * then either hands both to GetListGeneric or, for material items and serial numbers, runs its own
 * paging loop. An online fetch happens only when the FieldServiceLocal setting is off or
 * IgnoreOnline is set, and the device reports internet access; every fetched record is written
 * with insert-or-replace. GetListGeneric answers from the local table afterwards, so offline or
 * failed fetches still return cached rows. Paging state is shared across calls through the _isNext
 * field and the data source's SkipToken, which the Next methods use to continue a previous
 * listing.
 */
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataModels.Services;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.Helpers;
using Utilities = Calvetro.FieldService.Helpers.Utilities;
using Calvetro.FieldService.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Calvetro.FieldService.Repositories
{
    /// <summary>
    /// Every service request passes the token of the CancellationTokenSource inherited from
    /// BaseRepository.
    /// </summary>
    public class MasterDataRepository : BaseRepository, IMasterDataRepository
    {
        /// <summary>
        /// Raised while fetching. GetListGeneric raises it once per stored record with an index and
        /// a fraction, while the material and serial number loops raise it around each page with
        /// text only.
        /// </summary>
        public event EventHandler<ProgressEventArgs> UpdateProgress;
        /// <summary>
        /// When true, an online fetch is attempted even if FieldServiceLocal is set, and stored
        /// rows get LastUpdated set to DateTime.Now; when false they get null.
        /// </summary>
        public bool IgnoreOnline { get; set; }
        /// <summary>
        /// Issues the REST list requests. Its SkipToken, read after each request, decides whether
        /// another page is asked for and is appended to continuation URLs.
        /// </summary>
        private readonly IFieldServiceDataSoure _fieldServiceDataSource;
        /// <summary>
        /// Holds the SQLite connection used for every cache write, table clear, table drop and
        /// local query.
        /// </summary>
        private readonly ISqlDataSource _sqlDataSource;
        /// <summary>
        /// Supplies the server version, the CSModules list and the user's ResourceId, which pick
        /// endpoints, filters and request headers.
        /// </summary>
        private readonly IApplicationInfo _applicationInfo;
        /// <summary>
        /// Read for FieldServiceLocal on every fetch; true means local mode, so no request is made
        /// unless IgnoreOnline is set.
        /// </summary>
        private readonly ISettings _settings;
        /// <summary>
        /// Paging flag shared by all fetch methods. When it is true at the start of a request, the
        /// URL gets the data source's $skiptoken appended, and in GetListGeneric it also stops the
        /// table from being cleared. The Next methods set it, the fetch loops overwrite it after
        /// each page, and GetMaterialItems and GetSerialNumbers set it back to false before
        /// returning.
        /// </summary>
        private bool _isNext;

        /// <summary>
        /// Stores the dependencies without checks; no data is loaded until a fetch method runs.
        /// </summary>
        public MasterDataRepository(IFieldServiceDataSoure fieldServiceDataSoure, ISqlDataSource sqlDataSource,
             ISettings settings, IApplicationInfo applicationInfo)
        {
            _fieldServiceDataSource = fieldServiceDataSoure;
            _sqlDataSource = sqlDataSource;
            _settings = settings;
            _applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Drops the cached solution, problem, hour item, material item, warehouse and free field
        /// tables one after another, while serial numbers are left in place. The tables are dropped
        /// rather than emptied, so their schema goes with them.
        /// </summary>
        public async Task ResetDatabase()
        {
            await _sqlDataSource.Connection.DropTableAsync<DBSolution>();
            await _sqlDataSource.Connection.DropTableAsync<DBProblem>();
            await _sqlDataSource.Connection.DropTableAsync<DBHourItem>();
            await _sqlDataSource.Connection.DropTableAsync<DBMaterialItem>();
            await _sqlDataSource.Connection.DropTableAsync<DBWarehouse>();
            await _sqlDataSource.Connection.DropTableAsync<DBFreeFieldDescription>();
        }

        /// <summary>
        /// Fetches all free field descriptions with no stamped values and no table clear, so rows
        /// already cached but missing from the response stay in the table.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<FreeFieldDescription>>> GetFreeFieldDescriptions()
        {
            Func<Task<IEnumerable<FreeFieldDescription>>> getDatabaseResult = async () =>
            {
                // The local read covers the whole table, sorted by ColumnName, whether or not the
                // fetch succeeded.
                var dbResult = _sqlDataSource.Connection.Table<DBFreeFieldDescription>().OrderBy(o => o.ColumnName);

                var listResult = new List<FreeFieldDescription>();

                foreach (var dbFreeFieldDescription in await dbResult.ToListAsync())
                {
                    listResult.Add(new FreeFieldDescription(dbFreeFieldDescription));
                }
                return listResult;
            };

            // The title must match a case in GetListGeneric's switch to appear translated in
            // progress events.
            return await GetListGeneric<FreeFieldDescription, SVFreeFieldDescription, DBFreeFieldDescription>
               (url: "/services/calvetro.entity.rest.svc/SMSConfigurationFreeFields", title: "FreeFieldDescriptions", null, getDatabaseResult);
        }

        /// <summary>
        /// An empty search string means no search filter, so the Code search type has no effect
        /// here.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<HourItem>>> GetHourItems(string division, bool retrieveAll)
        {
            return await GetHourItems(division, ItemSearchType.Code, string.Empty, retrieveAll);
        }

        /// <summary>
        /// The page size is 100, or 1000 with retrieveAll. Paging is enabled in the GetListGeneric
        /// call below, so at either size a full page with a skip token leads to another request.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<HourItem>>> GetHourItems(string division, ItemSearchType searchType, string searchString, bool retrieveAll)
        {
            var pageSize = retrieveAll ? 1000 : 100;

            var searchParameter = string.Empty;
            // Code searches filter the server field Search, and other search types use
            // SearchItemDescription, both as equality tests. Single quotes are doubled first, so
            // O'Ring is sent as 'O''Ring'.
            if (!string.IsNullOrEmpty(searchString))
            {
                var searchByCode = "SearchItemDescription";
                if (searchType == ItemSearchType.Code)
                {
                    searchByCode = "Search";
                }

                searchParameter = $" and {searchByCode} eq '{EscapeODataValue(searchString)}'";
            }

            // Excludes items whose Condition is E and restricts Bedrnr to the division. Because
            // searchParameter starts with " and", it joins the filter directly, and an empty value
            // adds nothing.
            var url = $"/services/calvetro.entity.rest.svc/SMSHourItems/?$top={pageSize}&$filter=Condition ne 'E' and Bedrnr eq '{division}' {searchParameter}";

            Func<Task<IEnumerable<HourItem>>> getDatabaseResult = async () =>
            {
                // The local lookup keeps the same division scope sorted by item code, but matches
                // a lowercased substring of code or description, so a search for ab also finds
                // XABY.
                var dbResult = _sqlDataSource.Connection.Table<DBHourItem>().OrderBy(o => o.ItemCode).Where(i => i.Division.Equals(division));

                if (!string.IsNullOrEmpty(searchString))
                {
                    if (searchType == ItemSearchType.Code)
                    {
                        dbResult = dbResult.Where(s => s.ItemCode.ToLower().Contains(searchString.ToLower()));
                    }
                    else
                    {
                        dbResult = dbResult.Where(s => s.ItemDescription.ToLower().Contains(searchString.ToLower()));
                    }
                }

                var listResult = new List<HourItem>();

                foreach (var dbHourItem in await dbResult.ToListAsync())
                {
                    listResult.Add(new HourItem(dbHourItem));
                }
                return listResult;
            };


            // GetListGeneric writes Division onto every stored DBHourItem by reflection, which is
            // the column the local query filters on.
            var additionalValues = new Dictionary<string, object>();
            additionalValues.Add("Division", division);

            // firstClearDatabaseOnResults empties the whole hour item table, every division
            // included, before the first page when online, so after a search the cache holds only
            // the matching items.
            return await GetListGeneric<HourItem, SVHourItem, DBHourItem>(url: url, title: "Hour items", additionalValues, getDatabaseResult, firstClearDatabaseOnResults: true, retrieveAll: true, pageSize: pageSize);
        }

        /// <summary>
        /// Fetches the solutions for one problem and stamps ProblemID on each stored row.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<Solution>>> GetSolutions(string problemId)
        {
            // The id is wrapped in braces inside the guid literal, so for problemId X the filter
            // reads ProblemID eq guid'{X}'. The server sorts by description, but the returned list
            // comes from the local query and is sorted by SolutionCode.
            var url = $"/services/calvetro.entity.rest.svc/SMSSolutions/?$orderby=SolutionDescription&$filter=ProblemID eq guid'{"{" + problemId + "}"}'";

            Func<Task<IEnumerable<Solution>>> getDatabaseResult = async () =>
            {
                // ProblemID is compared as an exact string, so only rows stored with the same text
                // the caller passed match; the stamp below provides that text.
                var dbResult = _sqlDataSource.Connection.Table<DBSolution>().OrderBy(o => o.SolutionCode).Where(i => i.ProblemID.Equals(problemId));

                var listResult = new List<Solution>();

                foreach (var dbSolution in await dbResult.ToListAsync())
                {
                    listResult.Add(new Solution(dbSolution));
                }
                return listResult;
            };

            var additionalValues = new Dictionary<string, object>()
            {
                { "ProblemID", problemId }

            };

            return await GetListGeneric<Solution, SVSolution, DBSolution>(url: url, title: "Solutions", additionalValues: additionalValues, getDatabaseResult: getDatabaseResult);
        }

        /// <summary>
        /// Returns one solution, or Data null when none is cached after the fetch. The local read
        /// matches SolutionID alone and ignores problemId.
        /// </summary>
        public async Task<RepositoryResult<Solution>> GetSolution(string problemId, string solutionId)
        {
            var url = $"/services/calvetro.entity.rest.svc/SMSSolutions/?$filter=ProblemID eq guid'{problemId}' and SolutionID eq guid'{solutionId}'";

            Func<Task<IEnumerable<Solution>>> getDatabaseResult = async () =>
            {
                var dbResult = _sqlDataSource.Connection.Table<DBSolution>().OrderBy(o => o.SolutionCode).Where(i => i.SolutionID.Equals(solutionId));

                var listResult = new List<Solution>();

                foreach (var dbSolution in await dbResult.ToListAsync())
                {
                    listResult.Add(new Solution(dbSolution));
                }
                return listResult;
            };
            // No values are stamped here, so stored rows keep the ProblemID that the DBSolution
            // constructor gives them.
            var result = await GetListGeneric<Solution, SVSolution, DBSolution>(url: url, title: "Solutions", additionalValues: null, getDatabaseResult: getDatabaseResult);

            // getDatabaseResult returns a list on every path, so Data is non-null and
            // FirstOrDefault picks the first row by SolutionCode. Type, Status and Exception are
            // copied unchanged.
            var returnResult = new RepositoryResult<Solution>
            {
                Data = result.Data.FirstOrDefault(),
                Exception = result.Exception,
                Type = result.Type,
                Status = result.Status,
            };
            return returnResult;
        }

        /// <summary>
        /// Fetches the problems for a division. Stored rows are stamped with Division, and the
        /// local list is sorted by ProblemDescription.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<Problem>>> GetProblems(string division)
        {
            var url = $"/services/calvetro.entity.rest.svc/SMSProblems/?$filter=Division eq '{division}'";

            Func<Task<IEnumerable<Problem>>> getDatabaseResult = async () =>
            {
                var dbResult = _sqlDataSource.Connection.Table<DBProblem>().OrderBy(o => o.ProblemDescription).Where(i => i.Division.Equals(division));

                var listResult = new List<Problem>();

                foreach (var dbSerialNumber in await dbResult.ToListAsync())
                {
                    listResult.Add(new Problem(dbSerialNumber));
                }
                return listResult;
            };

            var additionalValues = new Dictionary<string, object>()
            {
                { "Division", division }

            };
            return await GetListGeneric<Problem, SVProblem, DBProblem>(url: url, title: "Problems", additionalValues: additionalValues, getDatabaseResult: getDatabaseResult);
        }

        /// <summary>
        /// Lists one warehouse's stock, optionally narrowed to an exact itemCode, with no search
        /// text.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<MaterialItem>>> GetMaterialItems(string division, string warehouseCode, string itemCode, bool retrieveAll)
        {
            return await GetMaterialItems(division, warehouseCode, itemCode, ItemSearchType.Description, string.Empty, retrieveAll);
        }

        /// <summary>
        /// When online without retrieveAll, one page of 20 is fetched, cached and returned straight
        /// from the response. With retrieveAll, pages of 1000 are cached until a short page or a
        /// missing token, and the result is then read locally. Offline, in local mode or after an
        /// error, the local query alone supplies Data. Type is set only on error, so a success
        /// leaves it at its default.
        /// </summary>
        private async Task<RepositoryResult<IEnumerable<MaterialItem>>> GetMaterialItems(string division, string warehouseCode, string itemCode, ItemSearchType searchType, string searchString, bool retrieveAll)
        {
            var result = new RepositoryResult<IEnumerable<MaterialItem>>();

            // isOnline is true unless the FieldServiceLocal setting is set.
            var isOnline = !_settings.GetBoolValue("FieldServiceLocal");

            int pageSize = retrieveAll ? 1000 : 20;

            //Try to see we have to do online
            if (isOnline || IgnoreOnline)
            {
                // Only full internet access counts; constrained or local-only access falls to the
                // no-connection branch.
                if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        var searchParameter = "";

                        // An item code wins over a search string: when both are set, only the
                        // exact ItemCode filter is sent.
                        if (!string.IsNullOrEmpty(itemCode))
                        {
                            searchParameter = $" and ItemCode eq '{EscapeODataValue(itemCode)}'";
                        }
                        else if (!string.IsNullOrEmpty(searchString))
                        {
                            var searchByCode = "SearchItemDescription";
                            if (searchType == ItemSearchType.Code)
                            {
                                // Code searches use SearchItemCode here, whereas hour items use
                                // Search.
                                searchByCode = "SearchItemCode";
                            }

                            searchParameter = $" and {searchByCode} eq '{EscapeODataValue(searchString)}'";
                        }

                        // On servers reporting version 252.6 or later, items with Condition E are
                        // also excluded.
                        if (_applicationInfo.ServerInfo.ServerVersion >= 252.6)
                        {
                            searchParameter += " and Condition ne 'E' ";
                        }

                        var url = $"/services/calvetro.entity.rest.svc/SMSBrowseMaterial/?$top={pageSize}&$filter=WarehouseCodeParam eq '{warehouseCode}' {searchParameter}";

                        var endpointUrl = url;

                        var additionalHeaders = new Dictionary<string, string>();

                        // The division travels as the ip-Division header and not in the filter.
                        additionalHeaders.Add("ip-Division", division);

                        bool isNext = true;

                        int totalItemsDone = 0;
                        var onlineResult = new List<MaterialItem>();

                        // _isNext is the instance-wide flag set by GetNextMaterialItems or
                        // SearchNextMaterialItems. The local isNext controls this loop and is
                        // copied into _isNext after each page.
                        while (isNext)
                        {
                            UpdateProgress?.Invoke(this, new ProgressEventArgs
                            {
                                ProgressMainText = "Master data",
                                ProgressSubText = $"Fetching items {totalItemsDone} for warehouse {warehouseCode}"
                            });

                            if (_isNext)
                            {
                                // The continuation URL is built from endpointUrl, so each
                                // continuation carries a single skip token.
                                url = $"{endpointUrl}&$skiptoken={_fieldServiceDataSource.SkipToken}";
                            }

                            // Sends the division header and the inherited cancellation token with
                            // each page request.
                            var servicesMaterialItems = await _fieldServiceDataSource.GetListAsync<SVMaterialItem>(url, additionalHeaders, CancellationTokenSource.Token);

                            foreach (var material in servicesMaterialItems)
                            {
                                // The warehouse is set on the service object first, so both the
                                // cached row and the returned MaterialItem carry the requested
                                // warehouse.
                                material.WarehouseCode = warehouseCode;
                                var dbMaterialItem = new DBMaterialItem(material, division);
                                if (IgnoreOnline)
                                {
                                    dbMaterialItem.LastUpdated = DateTime.Now;
                                    dbMaterialItem.Division = division;
                                }
                                else
                                {
                                    // Without IgnoreOnline, LastUpdated is null. WarehouseCode and
                                    // Division are then set in both cases.
                                    dbMaterialItem.LastUpdated = null;
                                }

                                dbMaterialItem.WarehouseCode = warehouseCode;
                                dbMaterialItem.Division = division;

                                // A failed insert is skipped silently, and the item is still added
                                // to the online result.
                                try
                                {
                                    await _sqlDataSource.Connection.InsertOrReplaceAsync(dbMaterialItem);
                                }
                                catch (Exception)
                                {
                                }

                                // With retrieveAll nothing is collected here, because the result
                                // is read back from the table after paging.
                                if (!retrieveAll)
                                {
                                    var materialResult = new MaterialItem(material);
                                    onlineResult.Add(materialResult);
                                }
                            }

                            totalItemsDone = totalItemsDone + servicesMaterialItems.Count;

                            // Only a full page of 1000 with a skip token in retrieveAll mode asks for another page.
                            // For example, 1000 followed by 340 means two requests.
                            isNext = retrieveAll && servicesMaterialItems.Count == pageSize && !string.IsNullOrEmpty(_fieldServiceDataSource.SkipToken);
                            _isNext = isNext;
                            UpdateProgress?.Invoke(this, new ProgressEventArgs
                            {
                                ProgressMainText = "Master data",
                                ProgressSubText = $" Done Fetching items {totalItemsDone} for warehouse {warehouseCode}"
                            });

                            // Without retrieveAll the loop ends after the first page: the online
                            // items are returned and _isNext is cleared, while the data source's
                            // SkipToken is not touched here.
                            if (!retrieveAll)
                            {
                                result.Data = onlineResult;
                                _isNext = false;
                                return result;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // An error keeps the items already cached and falls through to the local
                        // query, which then supplies Data.
                        result.Type = RepositoryResultType.WithError;
                        result.Exception = ex;
                    }
                }
                else
                {
                    // Reached when there is no internet: the status is NoConnection in online
                    // mode, or Local when only IgnoreOnline led here.
                    result.Status = isOnline ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
                }
            }
            else
            {
                // isOnline is always false on this branch, so the status is always Local.
                result.Status = isOnline ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
            }

            // Cleared before the local read, so the next online call starts at the first page.
            _isNext = false;

            // Local lookup order: an calvetro item code comes first, then a code or description
            // substring, and otherwise the whole warehouse sorted by item code. Only that last
            // case is ordered.
            var dbResult = default(AsyncTableQuery<DBMaterialItem>);

            if (!string.IsNullOrEmpty(itemCode))
            {
                dbResult = _sqlDataSource.Connection.Table<DBMaterialItem>().Where(i => i.Division.Equals(division) && i.WarehouseCode.Equals(warehouseCode) && i.ItemCode.Equals(itemCode));
            }
            else if (!string.IsNullOrEmpty(searchString))
            {
                if (searchType == ItemSearchType.Code)
                {
                    // Unlike the hour item search, these matches use Contains without lowercasing.
                    dbResult = _sqlDataSource.Connection.Table<DBMaterialItem>().Where(i => i.Division.Equals(division) && i.WarehouseCode.Equals(warehouseCode) && i.ItemCode.Contains(searchString));
                }
                else
                {
                    dbResult = _sqlDataSource.Connection.Table<DBMaterialItem>().Where(i => i.Division.Equals(division) && i.WarehouseCode.Equals(warehouseCode) && i.ItemDescription.Contains(searchString));
                }
            }
            else
            {
                dbResult = _sqlDataSource.Connection.Table<DBMaterialItem>().Where(i => i.Division.Equals(division) && i.WarehouseCode.Equals(warehouseCode)).OrderBy(o => o.ItemCode);
            }

            var listResult = new List<MaterialItem>();

            // Every branch above assigns dbResult, so it is never null when the query runs.
            foreach (var dbMaterial in await dbResult.ToListAsync())
            {
                listResult.Add(new MaterialItem(dbMaterial));
            }
            result.Data = listResult;

            return result;
        }

        /// <summary>
        /// Picks one warehouse for the user. Warehouses are fetched with resource-scoped headers
        /// and cached with the requested division stamped on them, and the local preference below
        /// chooses the one returned.
        /// </summary>
        public async Task<RepositoryResult<Warehouse>> GetFirstWarehouse(string division)
        {
            var url = "/services/calvetro.entity.rest.svc/BackOfficeWarehouses/?$top=999&$orderby=Code";

            // Companies with the ZALREZO module use the per-resource warehouse endpoint instead
            // of the back-office list.
            if (_applicationInfo.ServerInfo.CSModules.Contains("ZALREZO"))
            {
                url = "/services/calvetro.entity.rest.svc/SMSMyWarehouses/?$top=999&$orderby=Code";
            }

            var additionalHeaders = new Dictionary<string, string>();

            // The three headers ask for warehouses this resource can access in this division;
            // ResourceId is sent as text.
            additionalHeaders.Add("ip-ResourceAccessibleOnly", "1");
            additionalHeaders.Add("ip-Division", division);
            additionalHeaders.Add("ip-ResourceID", _applicationInfo.UserInfo.ResourceId.ToString());

            Func<Task<IEnumerable<Warehouse>>> getDatabaseResult = async () =>
            {
                var listResult = new List<Warehouse>();
                // Preference order: the first warehouse by code where the user is contact person
                // in this division, and otherwise the first warehouse by code overall. With
                // ZALREZO that fallback ignores division.
                var dbResult = _sqlDataSource.Connection.Table<DBWarehouse>().OrderBy(o => o.Code).Where(w => w.Division.Equals(division) && w.IsContactPerson);
                // CountAsync runs before FirstAsync, so FirstAsync, which throws on an empty
                // result, is only called when a row exists.
                if (await dbResult.CountAsync() > 0)
                {
                    var dbWarehouse = await dbResult.FirstAsync();
                    listResult.Add(new Warehouse(dbWarehouse));
                }
                else
                {
                    if (_applicationInfo.ServerInfo.CSModules.Contains("ZALREZO"))
                    {
                        dbResult = _sqlDataSource.Connection.Table<DBWarehouse>().OrderBy(o => o.Code);
                    }
                    else
                    {
                        dbResult = _sqlDataSource.Connection.Table<DBWarehouse>().OrderBy(o => o.Code).Where(w => w.Division.Equals(division));
                    }


                    if (await dbResult.CountAsync() > 0)
                    {
                        var dbWarehouse = await dbResult.FirstOrDefaultAsync();
                        listResult.Add(new Warehouse(dbWarehouse));
                    }
                }
                return listResult;
            };

            // Every cached warehouse is stamped with this division, including those from the
            // ZALREZO endpoint.
            var additionalValues = new Dictionary<string, object>();
            additionalValues.Add("Division", division);

            // No table clear is requested, so warehouses cached earlier stay and can still be
            // chosen.
            var warehouses = await GetListGeneric<Warehouse, SVWarehouse, DBWarehouse>(url: url, title: "Warehouses", additionalValues: additionalValues, getDatabaseResult: getDatabaseResult, additionalHeaders: additionalHeaders);

            // Data is null when no warehouse qualifies.
            var returnResult = new RepositoryResult<Warehouse>
            {
                Data = warehouses.Data.FirstOrDefault(),
                Exception = warehouses.Exception,
                Type = warehouses.Type,
                Status = warehouses.Status,
            };
            return returnResult;
        }

        /// <summary>
        /// An explicit interface implementation, reachable only through IMasterDataRepository. An
        /// optional code narrows the online request; for code W1 the URL ends with
        /// $orderby=Code&amp;$filter=Code eq 'W1'.
        /// </summary>
        async Task<RepositoryResult<IEnumerable<Warehouse>>> IMasterDataRepository.GetWarehouses(string division, string warehouseCode)
        {
            var filterWarehouseCode = "";
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                filterWarehouseCode = $"&$filter=Code eq '{warehouseCode}'";
            }

            var url = $"/services/calvetro.entity.rest.svc/BackOfficeWarehouses/?$top=999&$orderby=Code{filterWarehouseCode}";
            if (_applicationInfo.ServerInfo.CSModules.Contains("ZALREZO"))
            {
                url = $"/services/calvetro.entity.rest.svc/SMSMyWarehouses/?$top=999&$orderby=Code{filterWarehouseCode}";
            }

            var additionalHeaders = new Dictionary<string, string>();

            additionalHeaders.Add("ip-ResourceAccessibleOnly", "1");
            additionalHeaders.Add("ip-Division", division);
            additionalHeaders.Add("ip-ResourceID", _applicationInfo.UserInfo.ResourceId.ToString());

            // The local read ignores warehouseCode. After a successful online fetch the table was
            // cleared first, so it holds only the filtered response; offline it returns every
            // cached warehouse in scope.
            Func<Task<IEnumerable<Warehouse>>> getDatabaseResult = async () =>
            {
                var listResult = new List<Warehouse>();

                // With ZALREZO the offline list is not filtered by division, which matches the
                // online endpoint, where the server does the scoping.
                if (_applicationInfo.ServerInfo.CSModules.Contains("ZALREZO"))
                {
                    foreach (var dbWarehouse in await _sqlDataSource.Connection.Table<DBWarehouse>().OrderBy(o => o.Code).ToListAsync())
                    {
                        listResult.Add(new Warehouse(dbWarehouse));
                    }
                }
                else
                {
                    foreach (var dbWarehouse in await _sqlDataSource.Connection.Table<DBWarehouse>().OrderBy(o => o.Code).Where(w => w.Division.Equals(division)).ToListAsync())
                    {
                        listResult.Add(new Warehouse(dbWarehouse));
                    }
                }
                return listResult;
            };


            var additionalValues = new Dictionary<string, object>()
            {
                { "Division", division }

            };

            // firstClearDatabaseOnResults empties the warehouse table before the request, so
            // GetFirstWarehouse afterwards sees only this response.
            return await GetListGeneric<Warehouse, SVWarehouse, DBWarehouse>(url: url, title: "Warehouses", additionalValues: additionalValues, getDatabaseResult: getDatabaseResult, firstClearDatabaseOnResults: true, additionalHeaders: additionalHeaders);
        }

        /// <summary>
        /// Shared fetch-and-cache routine. TDatabase needs a constructor taking a TService item and
        /// must derive from DBBase, since each record is built by Activator and cast. When online
        /// without retrieveAll, exactly one request is made; with retrieveAll, paging continues
        /// while a page holds exactly pageSize items and a skip token exists. Data comes from
        /// getDatabaseResult, which is called after the online part whatever its outcome;
        /// exceptions from that callback are not caught.
        /// </summary>
        internal async Task<RepositoryResult<IEnumerable<TModel>>> GetListGeneric<TModel, TService, TDatabase>(
            string url, string title,
             Dictionary<string, object> additionalValues,
             Func<Task<IEnumerable<TModel>>> getDatabaseResult,
             bool firstClearDatabaseOnResults = false,
             Dictionary<string, string> additionalHeaders = null,
            bool retrieveAll = false,
            int pageSize = 0) where TService : class where TDatabase : new()
        {
            var endpointUrl = url;
            var result = new RepositoryResult<IEnumerable<TModel>>();

            var isOnline = !_settings.GetBoolValue("FieldServiceLocal");
            //Try to see we have to do online
            if (isOnline || IgnoreOnline)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        // Clearing happens only at the start of a listing; a continuation (_isNext
                        // true) adds to what is already cached.
                        if (firstClearDatabaseOnResults && !_isNext)
                        {
                            await _sqlDataSource.Connection.DeleteAllAsync<TDatabase>();
                        }

                        bool isNext = true;


                        while (isNext)
                        {
                            if (_isNext)
                            {
                                url = $"{endpointUrl}&$skiptoken={_fieldServiceDataSource.SkipToken}";
                            }
                            var results = await _fieldServiceDataSource.GetListAsync<TService>(url, additionalHeaders, CancellationTokenSource.Token);
                            // With the default pageSize 0 and retrieveAll false this is false, so
                            // the loop runs once. With pageSize 1000, pages of 1000 and then 250
                            // make two requests.
                            isNext = retrieveAll && results.Count == pageSize && !string.IsNullOrEmpty(_fieldServiceDataSource.SkipToken);
                            _isNext = isNext;
                            if (results != null)
                            {
                                int index = 1;
                                foreach (var item in results)
                                {
                                    // Activator picks the TDatabase constructor that accepts the
                                    // service item.
                                    var dbItem = Activator.CreateInstance(typeof(TDatabase), item) as DBBase;
                                    if (IgnoreOnline)
                                    {
                                        dbItem.LastUpdated = DateTime.Now;
                                    }
                                    else
                                    {
                                        dbItem.LastUpdated = null;
                                    }

                                    // Each key names a TDatabase property that is set by
                                    // reflection. Unknown names are skipped, and a value of the
                                    // wrong type makes SetValue throw, which ends the fetch as an
                                    // error.
                                    if (additionalValues != null)
                                    {
                                        foreach (var key in additionalValues.Keys)
                                        {
                                            var propInfo = typeof(TDatabase).GetProperty(key);

                                            if (propInfo != null)
                                            {
                                                propInfo.SetValue(dbItem, additionalValues[key]);
                                            }
                                        }
                                    }

                                    try
                                    {
                                        // A failed save is reported to analytics, and the next
                                        // record is still processed.
                                        await _sqlDataSource.Connection.InsertOrReplaceAsync(dbItem);
                                    }
                                    catch (Exception ex)
                                    {
                                        Utilities.SendExceptionToAnalytics("Error when saving to database " + dbItem.GetType().ToString() + ex.Message);
                                    }
                                    var localizedTile = title;
                                    // Maps the known titles to translated labels; any other title
                                    // is shown as given.
                                    switch (title)
                                    {
                                        case "FreeFieldDescriptions":
                                            localizedTile = Translator.Translate("13808", "Free Fields");
                                            break;

                                        case "Solutions":
                                            localizedTile = Translator.Translate("14317", "Solutions");
                                            break;

                                        case "Problems":
                                            localizedTile = Translator.Translate("38984", "Problems");
                                            break;

                                        case "Warehouses":
                                            localizedTile = Translator.Translate("8945", "Warehouses");
                                            break;

                                        case "Hour items":
                                            localizedTile = Translator.Translate("42068", "Hour items");
                                            break;

                                        default:
                                            localizedTile = title;
                                            break;
                                    }
                                    // Percentage is the share done before this record: with 4
                                    // results it reports 0, 0.25, 0.5 and 0.75, while the sub text
                                    // reads 1/4 to 4/4. Index restarts at 1 on every page.
                                    UpdateProgress?.Invoke(this, new ProgressEventArgs
                                    {
                                        Type = ProgressEventArgs.UpdateType.MessageWithPercentage,
                                        Index = index,
                                        Percentage = (index - 1) / (double)results.Count,
                                        ProgressMainText = localizedTile ?? "",
                                        ProgressSubText = $"{index}/{results.Count}"
                                    });
                                    index++;
                                    dbItem = null;
                                }
                                results = null;
                            }

                        }
                        // Ok is set only after every page has gone through; Status keeps its
                        // default on this path.
                        result.Type = RepositoryResultType.Ok;
                    }
                    catch (Exception ex)
                    {
                        result.Type = RepositoryResultType.WithError;
                        result.Exception = ex;
                        // Reset so that the next call starts from the first page and clears the
                        // table again when asked.
                        _isNext = false;
                    }
                }
                else
                {
                    // When there is no internet, the status is NoConnection in online mode, or
                    // Local when only IgnoreOnline asked for a fetch.
                    result.Status = isOnline ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
                }
            }
            else
            {
                // isOnline is false here, so this always yields Local.
                result.Status = isOnline ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
            }

            // Runs on every path, so callers get cached rows offline, in local mode and after
            // errors.
            result.Data = await getDatabaseResult();

            return result;
        }

        /// <summary>
        /// Continues the last material listing by one page of 20, using whatever SkipToken the data
        /// source currently holds. With no token it returns an empty list without making a request.
        /// Offline, GetMaterialItems clears _isNext and returns the whole cached warehouse instead
        /// of a next page.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<MaterialItem>>> GetNextMaterialItems(string division, string warehouseCode)
        {
            if (string.IsNullOrEmpty(_fieldServiceDataSource.SkipToken))
                return new RepositoryResult<IEnumerable<MaterialItem>> { Data = new List<MaterialItem>() };
            _isNext = true;
            return await GetMaterialItems(division, warehouseCode, string.Empty, false);
        }

        /// <summary>
        /// Searches with an empty itemCode, so the search string drives the filter; online it
        /// returns the first 20 matches.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<MaterialItem>>> SearchMaterialItems(string division, string warehouseCode, ItemSearchType searchType, string searchValue)
        {
            return await GetMaterialItems(division, warehouseCode, string.Empty, searchType, searchValue, false);
        }
        /// <summary>
        /// Works like SearchMaterialItems but continues from the current SkipToken; the null
        /// itemCode counts as empty.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<MaterialItem>>> SearchNextMaterialItems(string division, string warehouseCode, ItemSearchType searchType, string searchValue)
        {
            if (string.IsNullOrEmpty(_fieldServiceDataSource.SkipToken))
                return new RepositoryResult<IEnumerable<MaterialItem>> { Data = new List<MaterialItem>() };
            _isNext = true;
            return await GetMaterialItems(division, warehouseCode, null, searchType, searchValue, false);
        }

        /// <summary>
        /// Continues a serial number listing by one page of 20, or returns an empty list when there
        /// is no token.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<SerialNumberItem>>> GetNextSerialNumbers(string division, string warehouseCode, string itemCode, string search)
        {
            if (string.IsNullOrEmpty(_fieldServiceDataSource.SkipToken))
                return new RepositoryResult<IEnumerable<SerialNumberItem>> { Data = new List<SerialNumberItem>() };
            _isNext = true;
            return await GetSerialNumbers(division, warehouseCode, itemCode, false, search);
        }

        /// <summary>
        /// Fetches the serial numbers of a warehouse and division, optionally for one item and a
        /// substring of Number, with the same page rules as GetMaterialItems. Without retrieveAll
        /// the first page is returned straight from the response. The local fallback filters by
        /// itemCode only, so it also returns that item's serials from other warehouses and ignores
        /// the search.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<SerialNumberItem>>> GetSerialNumbers(string division, string warehouseCode, string itemCode, bool retrieveAll, string search)
        {
            var result = new RepositoryResult<IEnumerable<SerialNumberItem>>();

            var isOnline = !_settings.GetBoolValue("FieldServiceLocal");

            int pageSize = retrieveAll ? 1000 : 20;

            //Try to see we have to do online
            if (isOnline || IgnoreOnline)
            {
                // Serial numbers are never fetched online for ZALREZO companies. They then come
                // only from the local table.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet && !_applicationInfo.ServerInfo.CSModules.Contains("ZALREZO"))
                {
                    try
                    {
                        var url = $"/services/calvetro.entity.rest.svc/SMSItemNumberByDivision/?$top={pageSize}&$filter=Warehouse eq '{warehouseCode}' and Division eq '{division}'";
                        // The Number filter is added only in online mode, not when the fetch runs
                        // through IgnoreOnline alone.
                        if (isOnline && !string.IsNullOrEmpty(search))
                        {
                            // substringof('12',Number) matches any serial containing 12; quotes in
                            // the search text are doubled.
                            url = $"{url} and substringof('{EscapeODataValue(search)}',Number) eq true";
                        }
                        if (!string.IsNullOrEmpty(itemCode))
                        {
                            url = $"{url} and ItemCode eq '{EscapeODataValue(itemCode)}'";
                        }

                        var endpointUrl = url;

                        var isNext = true;

                        var totalItemsDone = 0;
                        var onlineResult = new List<SerialNumberItem>();

                        while (isNext)
                        {
                            UpdateProgress?.Invoke(this, new ProgressEventArgs
                            {
                                ProgressMainText = "Master data",
                                ProgressSubText = $"Fetching Serial numbers {totalItemsDone} for warehouse {warehouseCode} and Item {itemCode}"
                            });

                            // Each continuation appends a skip token to the unmodified endpoint
                            // URL.
                            if (_isNext)
                            {
                                url = $"{endpointUrl}&$skiptoken={_fieldServiceDataSource.SkipToken}";
                            }

                            // This overload sends no extra headers, because the division is
                            // already in the filter.
                            var servicesSerialNumberItems = await _fieldServiceDataSource.GetListAsync<SVSerialNumberItem>(url, CancellationTokenSource.Token);

                            foreach (var serialnumber in servicesSerialNumberItems)
                            {
                                // Division is passed to the row constructor and is set again only
                                // when IgnoreOnline stamps the time.
                                var dBSerialNumber = new DBSerialNumberItem(serialnumber, division);
                                if (IgnoreOnline)
                                {
                                    dBSerialNumber.LastUpdated = DateTime.Now;
                                    dBSerialNumber.Division = division;
                                }
                                else
                                {
                                    dBSerialNumber.LastUpdated = null;
                                }

                                // Insert failures are ignored, and the serial is still returned
                                // online.
                                try
                                {
                                    await _sqlDataSource.Connection.InsertOrReplaceAsync(dBSerialNumber);
                                }
                                catch (Exception)
                                {
                                }

                                if (!retrieveAll)
                                {
                                    var materialResult = new SerialNumberItem(serialnumber);
                                    onlineResult.Add(materialResult);
                                }
                            }

                            totalItemsDone = totalItemsDone + servicesSerialNumberItems.Count;

                            isNext = retrieveAll && servicesSerialNumberItems.Count == pageSize && !string.IsNullOrEmpty(_fieldServiceDataSource.SkipToken);
                            _isNext = isNext;
                            // Returns before the done progress event, so a single-page fetch
                            // reports only the fetching message.
                            if (!retrieveAll)
                            {
                                result.Data = onlineResult;
                                _isNext = false;
                                return result;
                            }
                            UpdateProgress?.Invoke(this, new ProgressEventArgs
                            {
                                ProgressMainText = "Master data",
                                ProgressSubText = $" Done Fetching serial numbers {totalItemsDone} for warehouse {warehouseCode} and Item {itemCode}"
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        result.Type = RepositoryResultType.WithError;
                        result.Exception = ex;
                    }
                }
                else
                {
                    result.Status = isOnline ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
                }
            }
            else
            {
                result.Status = isOnline ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
            }

            _isNext = false;

            // The local read uses ItemCode alone; warehouse, division and search text play no
            // part.
            var dbResult = await _sqlDataSource.Connection.Table<DBSerialNumberItem>().Where(i => i.ItemCode.Equals(itemCode)).OrderBy(o => o.ItemCode).ToListAsync();

            var listResult = new List<SerialNumberItem>();

            foreach (var dbMaterial in dbResult)
            {
                listResult.Add(new SerialNumberItem(dbMaterial));
            }

            result.Data = listResult;

            return result;
        }

        /// <summary>
        /// Doubles single quotes for an OData string literal, so it's becomes it''s; a null value
        /// returns null.
        /// </summary>
        private static string EscapeODataValue(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
