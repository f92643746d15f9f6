/*
 * Serves master data: free field descriptions, warehouses, hour and material items, serial
 * numbers, and problems with their solutions. Most lookups are scoped by division and return their
 * data wrapped in a RepositoryResult. Several lookups come in pairs, a first call and a Next call,
 * where the Next call takes the same or fewer filters. The interface also exposes an IgnoreOnline
 * flag, a database reset and a progress event.
 */
using System;
using System.Collections.Generic;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using System.Threading.Tasks;

namespace Calvetro.FieldService.Repositories
{
    public interface IMasterDataRepository
    {
        Task<RepositoryResult<IEnumerable<FreeFieldDescription>>> GetFreeFieldDescriptions();

        /// <summary>
        /// Next counterpart of GetMaterialItems; it takes no item code and no retrieveAll flag.
        /// </summary>
        Task<RepositoryResult<IEnumerable<MaterialItem>>> GetNextMaterialItems(string division, string warehouseCode);
        /// <summary>
        /// Narrows serial numbers by item within a division and warehouse; search and retrieveAll
        /// are passed along with these.
        /// </summary>
        Task<RepositoryResult<IEnumerable<SerialNumberItem>>> GetSerialNumbers(string division, string warehouseCode, string itemCode, bool retrieveAll, string search);
        Task<RepositoryResult<Warehouse>> GetFirstWarehouse(string division);
        Task<RepositoryResult<IEnumerable<Warehouse>>> GetWarehouses(string division, string warehouseCode);
        Task<RepositoryResult<IEnumerable<HourItem>>> GetHourItems(string division, bool retrieveAll);
        /// <summary>
        /// Overload that adds a search string, with searchType choosing Description or Code
        /// matching.
        /// </summary>
        Task<RepositoryResult<IEnumerable<HourItem>>> GetHourItems(string division, ItemSearchType searchType, string searchString, bool retrieveAll);
        Task<RepositoryResult<IEnumerable<MaterialItem>>> GetMaterialItems(string division, string warehouseCode, string itemCode, bool retrieveAll);

        /// <summary>
        /// Material search pair: SearchNextMaterialItems takes exactly the same four arguments as
        /// this call.
        /// </summary>
        Task<RepositoryResult<IEnumerable<MaterialItem>>> SearchMaterialItems(string division, string warehouseCode, ItemSearchType searchType, string searchValue);
        Task<RepositoryResult<IEnumerable<MaterialItem>>> SearchNextMaterialItems(string division, string warehouseCode, ItemSearchType searchType, string searchValue);

        Task<RepositoryResult<IEnumerable<Problem>>> GetProblems(string division);
        /// <summary>
        /// Solutions are keyed by problem id, so GetSolution needs both a problem id and a solution
        /// id to pick one.
        /// </summary>
        Task<RepositoryResult<IEnumerable<Solution>>> GetSolutions(string problemId);
        Task<RepositoryResult<Solution>> GetSolution(string problemId, string solutionId);

        /// <summary>
        /// Next counterpart of GetSerialNumbers; unlike the first call, it takes no retrieveAll
        /// flag.
        /// </summary>
        Task<RepositoryResult<IEnumerable<SerialNumberItem>>> GetNextSerialNumbers(string division, string warehouseCode, string itemCode, string search);

        bool IgnoreOnline { get; set; }

        /// <summary>
        /// Reset the database
        /// </summary>
        /// <returns></returns>
        Task ResetDatabase();

        /// <summary>
        /// Hook in for progress updates
        /// </summary>
        event EventHandler<ProgressEventArgs> UpdateProgress;
    }
}
