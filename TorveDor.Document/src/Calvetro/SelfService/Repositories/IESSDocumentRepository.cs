using CyveTix.Repositories;
using TorveDor.Document.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calvetro.SelfService.Repositories
{
    /// <summary>
    /// ESSDocument Repository Interface
    /// </summary>
    public interface IESSDocumentRepository : IBaseRepository
    {
        #region Public Methods

        /// <summary>
        /// Get the first n Salary Slips.
        /// </summary>
        /// <returns>Awaitable list of Salary Slips.</returns>
        Task<List<DocumentListItem>> GetSalarySlips();

        /// <summary>
        /// Get the next n Salary Slips.
        /// </summary>
        /// <returns>Awaitable list of Salary Slips.</returns>
        Task<List<DocumentListItem>> GetNextSalarySlips();

        /// <summary>
        /// Get the first n Personal Files.
        /// </summary>
        /// <returns>Awaitable list of Personal Files.</returns>
        Task<List<DocumentListItem>> GetPersonalFiles();

        /// <summary>
        /// Get the next n Personal Files.
        /// </summary>
        /// <returns>Awaitable list of Personal Files.</returns>
        Task<List<DocumentListItem>> GetNextPersonalFiles();

        /// <summary>
        /// Search Personal Files by given query and top n.
        /// </summary>
        /// <param name="searchQuery">Search string.</param>
        /// <returns>Awaitable list of resulting Personal Files.</returns>
        Task<List<DocumentListItem>> SearchPersonalFiles(string searchQuery);

        /// <summary>
        /// Get the next n from latest searched personal files.
        /// </summary>
        /// <returns>Awaitable list of personal files.</returns>
        Task<List<DocumentListItem>> SearchNextPersonalFiles(string searchQuery);

        #endregion Public Methods
    }
}
