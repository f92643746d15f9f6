using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.DataModels.Services;
using Calvetro.FieldService.Helpers.Collections;
using Calvetro.FieldService.Models;

namespace Calvetro.FieldService.Repositories
{
    /// <summary>
    /// Work orders (main cards) with their hour, material, problem solution and configuration data,
    /// kept in the local database and synced with the server, including conflict handling.
    /// </summary>
    public interface IWorkRepository
    {
        /// <summary>
        /// Stops the repository calls still running.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Reads the current status settings.
        /// </summary>
        Task<StatusSettings> CheckStatus();

        /// <summary>
        /// Writes the main card to the local database only, with no server call.
        /// </summary>
        Task UpdateMaincardInDatabaseOnly(MainCard mainCard);

        #region JobDetail

        /// <summary>
        /// Realize a job
        /// </summary>
        /// <param name="jobDetailId">The job detail</param>
        /// <param name="jobHeaderId">The job header</param>
        /// <returns></returns>
        Task<RepositoryResult<MainCard>> RealizeUnRealizeJob(Guid jobDetailId, Guid jobHeaderId, Status status);

        /// <summary>
        /// Get all main configuration node for the given service activity
        /// </summary>
        /// <param name="serviceActivityID">Servicolactivity id</param>
        /// <param name="currentConfigID">The configuration where the doc is created on</param>
        /// <returns></returns>
        Task<IEnumerable<ConfigurationNode>> GetMainConfigurationsByServiceActivity(string serviceActivityID, string currentConfigID);

        /// <summary>
        /// Fill database with configurations for a service activity
        /// </summary>
        /// <param name="parentID">The parent ID for the configurations you want to retrieve</param>
        /// <param name="currentConfigID">The configuration where the doc is created on</param>
        /// <param name="serviceActivityID">servicelactivity header</param>
        /// <returns></returns>
        Task<IEnumerable<ConfigurationNode>> GetConfigurationsByParent(string parentID, string currentConfigID, string serviceActivityID);

        /// <summary>
        /// Update the jobheader for the given job detail
        /// </summary>
        /// <param name="jobDetail">The jobDetail to update</param>
        /// <param name="jobHeader">The jobheader</param>
        /// <returns></returns>
        Task<RepositoryResult<bool>> UpdateJobDetailWithJobHeader(string jobDetail, string jobHeader);

        /// <summary>
        /// Create a new job header in synergy
        /// </summary>
        /// <param name="mainCard">The maincard</param>
        /// <param name="configuration">The selected configuration</param>
        /// <returns></returns>
        Task<RepositoryResult<SVJobHeader>> CreateJobHeader(MainCard mainCard, ConfigurationNode configuration);

        #endregion JobDetail

        #region FreeFields

        /// <summary>
        /// Refresh the freefields for a jobdetail
        /// </summary>
        /// <param name="jobDetailId"></param>
        /// <returns></returns>
        Task<RepositoryResult<MainCard>> RefreshFreefieldData(string jobDetailId);

        #endregion FreeFields

        #region HourLines

        /// <summary>
        /// Insert a new hour line
        /// </summary>
        /// <param name="hourLine">The hour line to be inserted</param>
        /// <returns></returns>
        Task<RepositoryResult<bool>> InsertHourLine(HourLine hourLine);
        /// <summary>
        /// Deletes an hourline from the database and synergy
        /// </summary>
        /// <param name="hourLine">The hourline to delete, uses the ID</param>
        /// <returns></returns>
        Task<RepositoryResult<bool>> DeleteHourLine(HourLine hourLine);
        /// <summary>
        /// Updates a hournline to the database and synergy
        /// </summary>
        /// <param name="hourLine">The hourline to update</param>
        /// <returns></returns>
        Task<RepositoryResult<bool>> UpdateHourLine(HourLine hourLine);

        #endregion HourLines

        #region Problem Solutions

        /// <summary>
        /// Returns the Status flags left for the card, so a pending ChangedProblemSolution can stay
        /// set when the upload did not go through.
        /// </summary>
        Task<RepositoryResult<Status>> UpdateProblemSolution(MainCard mainCard);

        #endregion Problem Solutions

        #region Configuration

        /// <summary>
        /// Returns Status flags the same way; ChangedConfiguration marks a configuration change
        /// still waiting to be uploaded.
        /// </summary>
        Task<RepositoryResult<Status>> UpdateConfiguration(MainCard mainCard);

        #endregion Configuration

        #region MaterialLines

        /// <summary>
        /// Add a new material line in synergy
        /// </summary>
        /// <param name="materialLine">The material line to add</param>
        /// <returns>A RepositoryResult</returns>
        Task<RepositoryResult<bool>> InsertMaterialLine(MaterialLine materialLine);
        /// <summary>
        /// Deletes a materialLine in synergy
        /// </summary>
        /// <param name="materialLine">The materialline to delete</param>
        /// <returns></returns>
        Task<RepositoryResult<bool>> DeleteMaterialLine(MaterialLine materialLine);

        /// <summary>
        /// Update a material line in synergy
        /// </summary>
        /// <param name="materialLine">The material line to update</param>
        /// <returns>A repository result</returns>
        Task<RepositoryResult<bool>> UpdateMaterialLine(MaterialLine materialLine);

        #endregion MaterialLines

        #region HCM WORK

        /// <summary>
        /// Get all the work for the current user for today and tomorrow
        /// </summary>
        /// <returns>The work list for today and tomorrow</returns>
        Task<RepositoryResult<IEnumerable<ToDoItem>>> GetToDoList();

        /// <summary>
        /// Returns all new or updated maincards for the given date
        /// </summary>
        /// <param name="groupTypes">the type of work</param>
        /// <returns></returns>
        Task<RepositoryResult<IEnumerable<ToDoItem>>> GetWorkList(GroupTypes groupTypes);
        /// <summary>
        /// Returns the list of work in the past
        /// </summary>
        /// <param name="configurationID">The configuration id of the maincard calling this method, we dont want that one</param>
        /// <param name="excludeJobDetail">A jobdetail you don't want to be in this list</param>
        /// <returns>The related list</returns>
        Task<RepositoryResult<IEnumerable<ToDoItem>>> GetHistoryList(Guid? configurationID, Guid? excludeJobDetail);

        /// <summary>
        /// Find a work item using the jobdetailid
        /// </summary>
        /// <param name="jobDetailId">The guid generated by synergy</param>
        /// <param name="includeDeleted">Should deleted be included</param>
        /// <param name="index">the index of the jobdetail in the list (only if jobdetail is in multiple times on the signlist)</param>
        /// <param name="lightMode">true, do not retrieve hour and material lines</param>
        /// <returns>The work item</returns>
        Task<RepositoryResult<MainCard>> GetMainCard(Guid jobDetailId, bool includeDeleted, int index = -1, bool lightMode = false);

        /// <summary>
        /// Sync the work for the given type
        /// </summary>
        /// <param name="groupTypes">The type of work to be synced</param>
        /// <returns>A repository result</returns>
        Task<RepositoryResult<IEnumerable<ToDoItem>>> SynchronizeWorkForGroup(GroupTypes groupTypes);

        /// <summary>
        /// Synchronize all the work in the local db but first uploads its
        /// </summary>
        /// <returns>the todolist</returns>
        Task<RepositoryResult<IEnumerable<ToDoItem>>> SynchronizeWork();

        /// <summary>
        /// Submit remark and checkboxes and deviations in service dashboard
        /// </summary>
        /// <param name="mainCard">The main card to update</param>
        /// <returns>A repository result</returns>
        Task<RepositoryResult<Status>> UpdateRemarks(MainCard mainCard);

        #region Service Dashboard info screens

        /// <summary>
        /// Other jobs at the same configuration address, leaving out the given job detail.
        /// </summary>
        Task<RepositoryResult<IEnumerable<ToDoItem>>> GetRelatedJobs(Guid? configurationAddressID, Guid? excludeJobDetail);

        /// <summary>
        /// Counts the related jobs for an address, leaving out the given job detail.
        /// </summary>
        Task<RepositoryResult<int>> GetRelatedJobsCount(Guid AddressID, Guid JobDetailID);

        /// <summary>
        /// True when local work has not yet been synced; check before resetting or replacing local
        /// data.
        /// </summary>
        Task<bool> HasLocalChanges();

        #endregion

        #region Conflicts

        /// <summary>
        /// Get all conflicting maincards
        /// </summary>
        /// <returns>A list of maincards that have local changes (in read mode) as well as in synergy by someone else (in readonly mode)</returns>
        Task<RepositoryResult<IEnumerable<ToDoItem>>> GetConflictList();

        /// <summary>
        /// Moves a main card to the conflict list
        /// </summary>
        /// <param name="jobDetailId">the details to be be checked</param>
        /// <param name="errors">the error what caused this</param>
        Task MoveToConflicts(Guid jobDetailId, List<DataModels.Database.DBError> errors);

        /// <summary>
        /// Deletes the given maincard from the local database
        /// </summary>
        /// <param name="jobDetailID">The job detail to remove</param>
        Task DeleteMainCardFromDatabase(Guid jobDetailID, bool alsoWhenNotInList = false);

        /// <summary>
        /// Will remove the maincard from the conflicts and reset the data locally (and on synergy)
        /// </summary>
        /// <param name="jobDetailId">The maincard id</param>
        /// <param name="fromRelatedSignList">from related sign list</param>
        Task RemoveFromConflicts(Guid jobDetailId, bool fromRelatedSignList);

        #endregion Conflicts

        #region Signing

        /// <summary>
        /// Collects every main card that shares a sign identifier, so they can be signed together
        /// with the current card.
        /// </summary>
        Task<List<MainCard>> GetMainCardsFromSignList(Guid signIdentifier, MainCard currentMainCard);
        /// <summary>
        /// Moves a main card from the conflict list back into the normal list.
        /// </summary>
        Task MoveToList(Guid jobDetailId);
        /// <summary>
        /// Empties the conflict list.
        /// </summary>
        void ClearConflicts();

        #endregion Signing

        #endregion HCM WORK

        /// <summary>
        /// When set, online retrieval is skipped and local data is used.
        /// </summary>
        bool IgnoreOnline { get; set; }
        /// <summary>
        /// Adds configuration data to the given main card and returns it.
        /// </summary>
        Task<MainCard> EnrichWithConfigurationData(MainCard mainCard);
        Task<MainCard> EnrichWithProblemSolution(MainCard mainCard);
        /// <summary>
        /// Reads from the local database only; includeDeleted also returns cards marked Deleted.
        /// </summary>
        Task<MainCard> GetMainCardFromDatabase(Guid jobDetailId, bool includeDeleted);

        /// <summary>
        /// Hook in for progress updates
        /// </summary>
        event EventHandler<ProgressEventArgs> UpdateProgress;

        /// <summary>
        /// Get all divisions with active work
        /// </summary>
        /// <returns>List of divisions</returns>
        Task<List<string>> GetDivisionsFromWork();
    }
}
