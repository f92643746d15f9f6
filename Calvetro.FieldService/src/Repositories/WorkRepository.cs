/*
 * Keeps a technician's jobs in step between a remote REST service and two local SQL stores, a
 * working store and a conflict store. Downloads fill the working store with to-do items, main
 * cards, lines, free fields and documents. Local edits carry Status flags until
 * SynchronizeWorkForGroup pushes them; jobs whose pushes fail are moved, together with their
 * signing group, into the conflict store through Move. Update methods call the service only when
 * the FieldServiceLocal setting is off or IgnoreOnline is set, and internet is available;
 * otherwise the change stays pending locally. GetDataSource picks the store from the application's
 * conflict mode.
 */
using CyveTix.App.Helpers;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataModels.Services;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.Helpers;
using Calvetro.FieldService.Helpers.Collections;
using Calvetro.FieldService.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Utilities = Calvetro.FieldService.Helpers.Utilities;

namespace Calvetro.FieldService.Repositories
{
    /// <summary>
    /// Holds no job data in fields. All job state lives in the two stores, plus the IgnoreOnline
    /// switch. SynchronizeWorkForGroup turns that switch on for its whole run, so every update
    /// method it calls reaches the service even in local mode. Progress is reported only through
    /// UpdateProgress, during synchronisation and downloads.
    /// </summary>
    public class WorkRepository : BaseRepository, IWorkRepository
    {
        #region Private Properties

        /// <summary>
        /// Supplies the free-field descriptions that RetrieveFreeFields and RetrieveFreeFields2 map
        /// onto configuration header properties.
        /// </summary>
        private readonly IMasterDataRepository _masterDataRepository;

        /// <summary>
        /// Client for the REST service. Every remote read, merge, post, delete and action call in
        /// this class goes through it, each with CancellationTokenSource.Token.
        /// </summary>
        private readonly IFieldServiceDataSoure _fieldServiceDataSource;
        /// <summary>
        /// Store for jobs whose push failed, together with their DBError rows and sign data. Move
        /// fills and empties it, and the to-do lists leave out every job found here.
        /// </summary>
        private readonly IConflictSqlDataSource _conflictSqlDataSource;
        /// <summary>
        /// Working store for the current to-do list and its cards. DeleteMainCardFromDatabase, the
        /// rating rows and the sign rows always use it directly, while card and line reads and
        /// writes go through GetDataSource.
        /// </summary>
        private readonly ISqlDataSource _sqlDataSource;
        /// <summary>
        /// Set with an as cast in the constructor, so it is null when the injected application info
        /// is of another type. It supplies ServerVersion, ServerInfo, UserInfo and IsConflictMode.
        /// </summary>
        private readonly FieldServiceApplicationInfo _applicationInfo;
        private readonly ISettings _settings;
        /// <summary>
        /// Its own IgnoreOnline is switched on only around the rating and signing calls made during
        /// synchronisation.
        /// </summary>
        private readonly ISignRepository _signRepository;
        /// <summary>
        /// Receives the rebuilt Synergy settings collection at the end of a CheckStatus refresh
        /// that did not throw.
        /// </summary>
        private readonly CyveTix.DataSources.Interfaces.ISettingsDataSource _settingsDataSource;
        private readonly CyveTix.Repositories.Interfaces.ISystemInfoRepository _systemInfoRepository;
        /// <summary>
        /// Uploads attachment batches and removes the local document afterwards. Its IgnoreOnline
        /// is raised around the upload loop.
        /// </summary>
        private readonly IFSDocumentRepository _documentRepository;

        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// When true, the update and download methods treat the app as online even if
        /// FieldServiceLocal is set; internet access is still required. SynchronizeWorkForGroup
        /// sets it before pushing and clears it just before returning. Example: in local mode with
        /// internet, UpdateRemarks only writes locally while this is false, but also merges the
        /// remark online while it is true.
        /// </summary>
        public bool IgnoreOnline { get; set; }

        #endregion Public Properties

        #region Events

        /// <summary>
        /// Raised with Phase UpdateWork while pushing and with Phase DownloadWork while
        /// downloading. LineStart and LineDone events bracket each job and carry its 1-based Index.
        /// The Percentage on LineDone is the share of jobs finished before this one.
        /// </summary>
        public event EventHandler<ProgressEventArgs> UpdateProgress;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Takes every dependency by injection and prepares the conflict store straight away.
        /// </summary>
        public WorkRepository(IFieldServiceDataSoure fieldServiceDataSoure, IMasterDataRepository masterDataRepository, ISignRepository signRepository, IFSDocumentRepository documentRepository, CyveTix.Repositories.Interfaces.ISystemInfoRepository systemInfoRepository, ISqlDataSource sqlDataSource, IConflictSqlDataSource conflictSqlDataSource, ISettings settings, CyveTix.Synergy.Interfaces.IApplicationInfo applicationInfo, CyveTix.DataSources.Interfaces.ISettingsDataSource settingsDataSource)
        {
            _settingsDataSource = settingsDataSource;
            _systemInfoRepository = systemInfoRepository;
            _documentRepository = documentRepository;
            _signRepository = signRepository;
            _masterDataRepository = masterDataRepository;
            _applicationInfo = applicationInfo as FieldServiceApplicationInfo;
            _settings = settings;
            _fieldServiceDataSource = fieldServiceDataSoure;
            _sqlDataSource = sqlDataSource;
            _conflictSqlDataSource = conflictSqlDataSource;
            // Called here so the conflict store is initialised before any later method queries it
            // or moves rows into it.
            _conflictSqlDataSource.InitializeDatabase();
        }

        #endregion Constructors

        #region Public Methods

        public void ClearConflicts()
        {
            FieldServiceApplicationInfo.ResetDataSource(_conflictSqlDataSource);
        }

        /// <summary>
        /// Returns a job from the conflict store to the working store. Move then deletes the job's
        /// DBError rows; errors is null because none are recorded in this direction.
        /// </summary>
        public async Task MoveToList(Guid jobDetailId)
        {
            await Move(jobDetailId, null, toConflicts: false);
        }

        /// <summary>
        /// Moves a job, its related rows and its signing group into the conflict store and records
        /// the given errors there. If the job is already in the conflict store, nothing happens and
        /// these errors are dropped.
        /// </summary>
        public async Task MoveToConflicts(Guid jobDetailId, List<DBError> errors)
        {
            await Move(jobDetailId, errors, toConflicts: true);
        }

        /// <summary>
        /// Walks every to-do item in the store chosen by GetDataSource and loads its card. The
        /// first card whose own status, or any line's status, differs from NoChange stops the loop
        /// and gives true. An empty table, or cards that cannot be loaded, give false. GetMainCard
        /// may contact the service first when the app is online, so this check can refresh cards
        /// from the server.
        /// </summary>
        public async Task<bool> HasLocalChanges()
        {
            var hasLocalChanges = false;
            var items = GetDataSource().Connection.GetConnection().Query<DBTodoItem>("SELECT * FROM DBTodoItem");

            foreach (var item in items)
            {
                // includeDeleted is true so that a line marked Deleted but not yet removed on the
                // server still counts as a change.
                var card = await GetMainCard(item.JobDetailID, true);
                if (card != null && card.Data != null)
                {
                    // Example: a card in NoChange with one material line in New gives true. A card
                    // in NoChange whose lines are all NoChange gives false, and the loop moves on
                    // to the next item.
                    hasLocalChanges = card.Data.Status != Status.NoChange || card.Data.Lines.Any(c => c.Status != Status.NoChange);
                }

                if (hasLocalChanges)
                {
                    break;
                }
            }
            return hasLocalChanges;
        }

        /// <summary>
        /// Deletes one job and everything tied to it from the conflict store without copying
        /// anything back, so the pending local changes of that job are discarded. The card is read
        /// first because its header, configuration and sign identifiers drive the later deletes.
        /// </summary>
        public async Task RemoveFromConflicts(Guid jobDetailID, bool fromRelatedSignList)
        {
            var destination = _conflictSqlDataSource;

            var mainCard = await destination.Connection.GetAsync<DBMainCard>(jobDetailID);

            await destination.Connection.DeleteAsync<DBTodoItem>(jobDetailID);

            // The main card row is deleted before related sign cards are visited, so the lookup by
            // the same sign identifier below no longer finds this card.
            await destination.Connection.DeleteAsync<DBMainCard>(jobDetailID);

            // A failure here, such as a null ConfigurationHeaderID, is swallowed so that the
            // lines, errors and documents are still removed.
            try
            {
                var configurationHeader = await destination.Connection.FindAsync<DBConfigurationHeader>(mainCard.ConfigurationHeaderID);
                if (configurationHeader != null)
                {
                    await destination.Connection.DeleteAsync<DBConfigurationHeader>(configurationHeader.ConfigurationHeader);
                }
            }
            catch (Exception)
            {
            }

            // Takes the lines of the job's header that either reference the job or whose own Id is
            // the job detail ID. The ordering plays no part in the deletion.
            var hourLines = await destination.Connection.Table<DBHourLine>()
                .Where(x => mainCard.JobHeaderID.Equals(x.JobHeader) && (jobDetailID.Equals(x.LineReference) || jobDetailID.Equals(x.Id)))
                .OrderByDescending(x => x.IsMainLine)
                .ThenBy(x => x.StartDate)
                .ThenBy(x => x.StartTime)
                .ToListAsync();

            var materialLines = await destination.Connection.Table<DBMaterialLine>().Where(x => jobDetailID.Equals(x.LineReference)).ToListAsync();

            foreach (var hourLine in hourLines)
            {
                await destination.Connection.DeleteAsync(hourLine);
            }

            foreach (var materialLine in materialLines)
            {
                await destination.Connection.DeleteAsync(materialLine);
            }

            // Error rows are keyed by JobDetailID, so only this job's errors are removed.
            await _conflictSqlDataSource.Connection.ExecuteAsync("DELETE FROM DBError WHERE JobDetailID = ? ", jobDetailID);

            // Documents are matched by job header, so every document in the conflict store under
            // that header is removed, not only this job's.
            var documents = await destination.Connection.QueryAsync<DBDocument>("SELECT * FROM DBDocument WHERE JobHeader = ?", mainCard.JobHeaderID);

            foreach (var doc in documents)
            {
                await destination.Connection.DeleteAsync(doc);
            }

            // Only the job that started the removal walks its signing group. The recursive calls
            // pass true, so they neither walk the group again nor delete the shared sign data.
            if (mainCard.SignIdentifier != null && !fromRelatedSignList)
            {
                var relatedMainCards = await destination.Connection.QueryAsync<DBMainCard>("SELECT * FROM DBMainCard WHERE SignIdentifier =?", mainCard.SignIdentifier);
                if (relatedMainCards != null && relatedMainCards.Count > 0)
                {
                    foreach (var relatedMainCard in relatedMainCards)
                    {
                        if (!relatedMainCard.JobDetailID.Equals(jobDetailID))
                        {
                            // Every other job signed together with this one is removed from the
                            // conflict store as well.
                            await RemoveFromConflicts(relatedMainCard.JobDetailID, true);
                        }
                    }
                }

                // The shared sign data is deleted once, by the call that started the removal,
                // after the other jobs of the group are gone.
                var signData = await destination.Connection.FindAsync<DBSignData>(mainCard.SignIdentifier);
                if (signData != null)
                {
                    await destination.Connection.DeleteAsync(signData);
                }
            }
        }

        /// <summary>
        /// Pushes all local changes for the jobs in one date group and then downloads fresh work.
        /// For each job, pushes run in a fixed order: problem/solution, configuration, remarks,
        /// changed lines, realize or unrealize, then photo attachments. Each failing step adds a
        /// DBError, and a job with any errors is moved to the conflict store. Ratings and pending
        /// signings follow for all jobs, and then the list is reloaded. The result is the
        /// downloaded list, flagged WithWarning when any job or signing went to conflicts.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<ToDoItem>>> SynchronizeWorkForGroup(GroupTypes groupType)
        {
            try
            {
                // Works as a reachability check. If the server info call throws, the error is
                // handled and an empty result is returned before anything is pushed and before
                // IgnoreOnline changes.
                await _systemInfoRepository.GetServerInfo();
            }
            catch (Exception ex)
            {
                await CyveTix.App.Helpers.Utilities.HandleException(ex);
                return new RepositoryResult<IEnumerable<ToDoItem>>();
            }
            // Raised before any push, so UpdateRemarks, UpdateHourLine and the other update
            // methods send their changes even when the app runs in local mode.
            IgnoreOnline = true;
            var conflictsFound = false;

            // Reads the working store directly, not through GetDataSource, so conflict mode does
            // not change which jobs are pushed.
            var query = _sqlDataSource.Connection.Table<DBTodoItem>().OrderBy(o => o.StartDate);

            List<DBTodoItem> list = null;
            // Date groups filter in memory on StartDate.Date. Take today as day D: Today keeps D,
            // Yesterday keeps D-1, Tomorrow keeps D+1, Older keeps anything before D-1 and Future
            // keeps anything after D+1. Each date therefore falls in exactly one group, and All
            // keeps everything.
            switch (groupType)
            {
                case GroupTypes.All:
                    list = await query.ToListAsync();
                    break;

                case GroupTypes.Today:
                    list = (await query.ToListAsync()).Where(x => x.StartDate.Date == DateTime.Now.Date).ToList();

                    break;
                case GroupTypes.Tomorrow:
                    list = (await query.ToListAsync()).Where(x => x.StartDate.Date == DateTime.Now.AddDays(1).Date).ToList();

                    break;
                case GroupTypes.YesterDay:
                    list = (await query.ToListAsync()).Where(x => x.StartDate.Date == DateTime.Now.AddDays(-1).Date).ToList();

                    break;
                case GroupTypes.Older:
                    list = (await query.ToListAsync()).Where(x => x.StartDate.Date < DateTime.Now.AddDays(-1).Date).ToList();

                    break;
                case GroupTypes.Future:
                    list = (await query.ToListAsync()).Where(x => x.StartDate.Date > DateTime.Now.AddDays(1).Date).ToList();

                    break;
            }

            // Update work
            var index = 1;

            // Starts the UpdateWork step. Each job below then gets a LineStart event and a
            // LineDone event.
            UpdateProgress?.Invoke(this, new ProgressEventArgs { Type = ProgressEventArgs.UpdateType.StepStart, Phase = ProgressEventArgs.ProgressPhase.UpdateWork, ProgressMainText = Translator.TranslateToDo("Updating Work") });

            foreach (var item in list)
            {
                UpdateProgress?.Invoke(this, new ProgressEventArgs { Phase = ProgressEventArgs.ProgressPhase.UpdateWork, Type = ProgressEventArgs.UpdateType.LineStart, Index = index, ProgressMainText = item.RequestDescription, ProgressSubText = $"{index}/{list.Count}" });

                var errors = new List<DBError>();

                // Loads the card with deleted lines included, since lines marked Deleted still
                // have to be deleted on the server. A null card skips the push but still reports
                // LineDone.
                var data = await GetMainCardFromDatabase(item.JobDetailID, true);
                if (data != null)
                {
                    var skipBasedOnStatus = false;
                    // Only jobs with a pending change ask the service for the service activity
                    // status. Any status other than "P", compared case-insensitively, adds an
                    // InvalidStatus error and blocks every push below, so the job ends up in the
                    // conflict store unchanged. A null reply from the service adds no error.
                    if (data.Status != Status.NoChange || data.Lines.Any(line => line.Status != Status.NoChange))
                    {
                        var svServiceActivityData = await _fieldServiceDataSource.GetEntityAsync<SVSimpleServiceActivityData>("/services/calvetro.entity.rest.svc/SMSServiceActivity?$filter=ID eq guid'" + data.ServiceActivityID + "'", CancellationTokenSource.Token);
                        if (svServiceActivityData != null && !svServiceActivityData.Status.Equals("P", StringComparison.OrdinalIgnoreCase))
                        {
                            errors.Add(new DBError { ClassificationType = (int)ErrorClassificationType.MainCardGeneral, Description = Translator.Translate("44107", "The service activity has already been realized, invoiced or authorized. It can not be changed anymore."), JobDetailID = item.JobDetailID, ReasonType = (int)ErrorReasonType.InvalidStatus });

                            // in this case not even the status should be changed. The item cannot be realised anymore anyway so we can end here.
                            skipBasedOnStatus = true;
                        }
                    }

                    // Each step below writes its remaining status back into data.Status. A flag
                    // cleared by a successful push is therefore no longer set for the next step or
                    // for the conflict move.
                    if (!skipBasedOnStatus)
                    {
                        // A failed push keeps the flag set in the returned status and adds an
                        // error classed MainCardGeneral. The remaining steps still run.
                        if (data.Status.HasFlag(Status.ChangedProblemSolution))
                        {
                            UpdateProgress?.Invoke(this, new ProgressEventArgs()
                            {
                                Phase = ProgressEventArgs.ProgressPhase.UpdateWork,
                                Index = index,
                                ProgressSubText = Translator.TranslateToDo("Updating problem / solution")
                            });
                            var result = await UpdateProblemSolution(data);
                            if (result.Type != RepositoryResultType.Ok)
                            {
                                errors.Add(ErrorBasedOnRepositoryResult(result, ErrorClassificationType.MainCardGeneral, item.JobDetailID, null));
                            }
                            data.Status = result.Data;
                        }
                        if (data.Status.HasFlag(Status.ChangedConfiguration))
                        {
                            UpdateProgress?.Invoke(this, new ProgressEventArgs()
                            {
                                Phase = ProgressEventArgs.ProgressPhase.UpdateWork,
                                Index = index,
                                ProgressSubText = Translator.TranslateToDo("Updating  configuration")
                            });
                            var result = await UpdateConfiguration(data);
                            if (result.Type != RepositoryResultType.Ok)
                            {
                                errors.Add(ErrorBasedOnRepositoryResult(result, ErrorClassificationType.ConfigurationHeader, item.JobDetailID, null));
                            }
                            data.Status = result.Data;
                        }
                        // Remarks failures are classed Remarks, apart from the MainCardGeneral and
                        // ConfigurationHeader classes used by the two steps above.
                        if (data.Status.HasFlag(Status.ChangedRemarks))
                        {
                            UpdateProgress?.Invoke(this, new ProgressEventArgs()
                            {
                                Phase = ProgressEventArgs.ProgressPhase.UpdateWork,
                                Index = index,
                                ProgressSubText = Translator.TranslateToDo("Updating  remarks")
                            });
                            var result = await UpdateRemarks(data);
                            if (result.Type != RepositoryResultType.Ok)
                            {
                                errors.Add(ErrorBasedOnRepositoryResult(result, ErrorClassificationType.Remarks, item.JobDetailID, null));
                            }
                            data.Status = result.Data;
                        }
                        if (data.Lines != null && data.Lines.Count > 0)
                        {
                            var lines = data.Lines.Where(line => line.Status != Status.NoChange);
                            var lineNumber = 0;
                            foreach (var line in lines)
                            {
                                lineNumber++;

                                UpdateProgress?.Invoke(this, new ProgressEventArgs()
                                {
                                    Phase = ProgressEventArgs.ProgressPhase.UpdateWork,
                                    Index = index,
                                    ProgressSubText = $"Line {lineNumber}/{lines.Count()}"
                                });

                                // Hour lines and material lines go to their own update methods,
                                // which pick delete, merge or post from the line's status.
                                if (line is HourLine hourLine)
                                {
                                    var result = await UpdateHourLine(hourLine);
                                    if (result.Type != RepositoryResultType.Ok)
                                    {
                                        errors.Add(ErrorBasedOnRepositoryResult(result, ErrorClassificationType.Line, item.JobDetailID, line.LineReference, lineNumber));
                                    }
                                }
                                else if (line is MaterialLine materialLine)
                                {
                                    var result = await UpdateMaterialLine(materialLine);
                                    if (result.Type != RepositoryResultType.Ok)
                                    {
                                        errors.Add(ErrorBasedOnRepositoryResult(result, ErrorClassificationType.Line, item.JobDetailID, line.LineReference, lineNumber));
                                    }
                                }
                            }
                        }
                        // Runs after the lines, so line changes reach the server before the job's
                        // realization state changes. The header ID is held as a string and parsed
                        // with new Guid, which throws on a value that is not a GUID.
                        if (data.Status.HasFlag(Status.ToBeRealized) || data.Status.HasFlag(Status.ToBeUnRealized))
                        {
                            UpdateProgress?.Invoke(this, new ProgressEventArgs()
                            {
                                Phase = ProgressEventArgs.ProgressPhase.UpdateWork,
                                Index = index,
                                ProgressSubText = Translator.Translate("40855", "Realizing")
                            });
                            var result = await RealizeUnRealizeJob(data.JobDetailID, new Guid(data.JobHeaderID), data.Status);
                            if (result.Type != RepositoryResultType.Ok)
                            {
                                errors.Add(ErrorBasedOnRepositoryResult(result, ErrorClassificationType.Realize, item.JobDetailID, null));
                            }
                            // The status comes from the card re-read after the realize call. On
                            // success both realize flags are already cleared in it.
                            data.Status = result.Data.Status;
                        }
                        // Pending photos are the attachments stored for this card's service
                        // activity and configuration. Ordering by DocumentID puts the rows of one
                        // document next to each other, so the loop can upload one batch per
                        // document. Example: rows for documents A, A, B upload A with two images
                        // when the first B row is reached, then B with one image after the loop.
                        var attachments = _sqlDataSource.Connection.Table<DBAttachment>().Where(o => o.ServiceActivityID.Equals(data.ServiceActivityID) && o.ConfigurationID.Equals(data.ConfigurationID)).OrderBy(o => o.DocumentID);
                        var currentDocumentId = Guid.Empty;
                        if (attachments != null)
                        {
                            UpdateProgress?.Invoke(this, new ProgressEventArgs()
                            {
                                Phase = ProgressEventArgs.ProgressPhase.UpdateWork,
                                Index = index,
                                ProgressSubText = Translator.TranslateToDo("Upload photos")
                            });
                            var attachmentsBatch = new List<Attachment>();
                            // Lets the document repository upload even in local mode. It is set
                            // back to false once all batches are sent.
                            _documentRepository.IgnoreOnline = true;

                            foreach (var att in await attachments.ToListAsync())
                            {
                                if (currentDocumentId == Guid.Empty)
                                {
                                    currentDocumentId = att.DocumentID.Value;
                                }

                                if (currentDocumentId != att.DocumentID)
                                {
                                    // A batch that fails to upload does not become an error. Its
                                    // attachment rows stay in the working store and are tried
                                    // again on the next synchronisation.
                                    await UploadAttachmentBatch(data, currentDocumentId, attachmentsBatch);
                                    attachmentsBatch.Clear();
                                }

                                attachmentsBatch.Add(new Attachment(att));
                                currentDocumentId = att.DocumentID.Value;
                            }

                            if (attachmentsBatch.Count > 0)
                            {
                                await UploadAttachmentBatch(data, currentDocumentId, attachmentsBatch);
                            }

                            _documentRepository.IgnoreOnline = false;
                        }
                    }

                    // The job is moved once, after every step has run, so all of its errors reach
                    // the conflict store together.
                    if (errors.Count > 0)
                    {
                        await MoveToConflicts(item.JobDetailID, errors);
                        conflictsFound = true;
                    }
                }

                // Percentage counts the jobs finished before this one: the third job of four
                // reports 0.5.
                UpdateProgress?.Invoke(this, new ProgressEventArgs { Phase = ProgressEventArgs.ProgressPhase.UpdateWork, Type = ProgressEventArgs.UpdateType.LineDone, Percentage = (index - 1.0) / list.Count, Index = index });
                index++;
            }

            // Sends offline ratings grouped by score: one UpdateEvaluationScore call per distinct
            // Rating value, listing every job detail ID that carries it. Example: ratings 4, 4 and
            // 5 give one call for score 4 with two IDs and one call for score 5 with one ID. The
            // table is emptied only after every score is sent. An exception skips the delete, is
            // reported to analytics and leaves all rows for the next run.
            try
            {
                var ratings = await _sqlDataSource.Connection.QueryAsync<DBScore>("SELECT Rating FROM DBRating GROUP BY Rating ORDER BY Rating");
                if (ratings != null && ratings.Count > 0)
                {
                    foreach(var rating in ratings)
                    {
                        var evaluationScore = rating.Score;
                        var dbRatings = await _sqlDataSource.Connection.QueryAsync<DBRating>("SELECT SMSJobDetailID, Rating FROM DBRating WHERE Rating= ?", evaluationScore);
                        if (dbRatings != null) 
                        {
                            var jobDetailIDs = new List<string>();
                            foreach (var dbRating in dbRatings)
                            {
                                jobDetailIDs.Add(dbRating.JobDetailID.ToString());
                            }
                            _signRepository.IgnoreOnline = true;
                            _signRepository.UpdateEvaluationScore(jobDetailIDs, evaluationScore);
                            _signRepository.IgnoreOnline = false;
                        }
                    }

                    await _sqlDataSource.Connection.ExecuteAsync("DELETE FROM DBRating");
                }
            }
            catch(Exception ex)
            {
                AnalyticsCore.SendException(ex, "SynchronizeWorkForGroup", "WorkRepository", "UpdateRating");
            }

            // Signings

            var documents = _sqlDataSource.Connection.Table<DBSignData>().OrderBy(o => o.SignDate);
            // Each stored signing is replayed under a new GUID. JobDetailIDs is a comma-separated
            // list, so a value holding two IDs separated by a comma signs both jobs at once. A
            // successful signing removes its row. A failed one sends every card with that sign
            // identifier, and the sign data, to the conflict store through MoveSignList.
            if (documents != null)
            {
                UpdateProgress?.Invoke(this, new ProgressEventArgs()
                {
                    Phase = ProgressEventArgs.ProgressPhase.UpdateWork,
                    Index = index,
                    ProgressSubText = Translator.TranslateToDo("Sign documents")
                });
                _signRepository.IgnoreOnline = true;
                foreach (var signItem in await documents.ToListAsync())
                {
                    var jobDetailIDs = signItem.JobDetailIDs.Split(',');

                    var result = await _signRepository.DoNewSigning(jobDetailIDs.ToList(), Guid.NewGuid(), signItem.AdditionalRemarks, signItem.EmailAddress, signItem.Name, signItem.AccountName, signItem.Signature);
                    if (result.Type == RepositoryResultType.Ok)
                    {
                       await _sqlDataSource.Connection.DeleteAsync(signItem);
                    }
                    else
                    {
                        await MoveSignList(signItem.ID, result.Exception);

                        conflictsFound = true;
                    }
                }
                _signRepository.IgnoreOnline = false;
            }

            // update the local list with DB-data
            UpdateProgress?.Invoke(this, new ProgressEventArgs { Type = ProgressEventArgs.UpdateType.StepStart, Phase = ProgressEventArgs.ProgressPhase.DownloadWork, ProgressMainText = Translator.Translate("36888", "Downloading in progress"), ProgressSubText = Translator.Translate("43795", "Retrieving...") });

            RepositoryResult<IEnumerable<ToDoItem>> workResult;

            // Servers older than IntegratedWebserviceCall are read with a to-do list query; in
            // local mode each card is then downloaded by UpdateDataList. Newer servers return the
            // whole work list, with cards and lines, through GetWorkList.
            if (_applicationInfo.ServerVersion < FieldServiceConstants.IntegratedWebserviceCall)
            {
                workResult = await GetToDoList(groupType);
                if (_settings.GetBoolValue("FieldServiceLocal"))
                {
                    // create new list with data
                    await UpdateDataList(workResult.Data.ToList());
                }
            }
            else
            {
                workResult = await GetWorkList(groupType);
            }

            // Conflicts turn the result into WithWarning and put a translated question in
            // Exception for the caller to show. Data still holds the downloaded list.
            if (conflictsFound)
            {
                workResult.Type = RepositoryResultType.WithWarning;
                string warningText = Translator.Translate("42520", "Conflicts occurred while updating your work") + " " + Translator.Translate("42521", "Show those conflicts now?");
                workResult.Exception = new Exception(warningText);
            }
            // Only this return path resets IgnoreOnline; the early return above runs before it is
            // set.
            IgnoreOnline = false;
            return workResult;
        }

        /// <summary>
        /// Uploads one document's images. Only on success are the attachment rows and the local
        /// document deleted, and the card status replaced by the status the upload returns. On
        /// failure everything stays as it was.
        /// </summary>
        private async Task UploadAttachmentBatch(MainCard data, Guid currentDocumentId, List<Attachment> attachmentsBatch)
        {
            var imageResult = await _documentRepository.UploadImages(attachmentsBatch, uploadProgress: null, fastProgress: null, mainCard: data);
            if (imageResult.Type == RepositoryResultType.Ok)
            {
                foreach (var item in attachmentsBatch)
                {
                    await _sqlDataSource.Connection.DeleteAsync<DBAttachment>(item.ID);
                }

                await _documentRepository.DeleteLocalDocument(currentDocumentId);

                data.Status = imageResult.Data;
            }
        }

        /// <summary>
        /// Synchronises every local job, whatever its date.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<ToDoItem>>> SynchronizeWork()
        {
            return await SynchronizeWorkForGroup(GroupTypes.All);
        }

        /// <summary>
        /// Refreshes server info and Synergy settings, then reports four things: local mode,
        /// whether local offline work is allowed, pending changes and conflicts. Failures while
        /// refreshing are swallowed, so the flags are then computed from the server info already
        /// held.
        /// </summary>
        public async Task<StatusSettings> CheckStatus()
        {
            var returnValue = new StatusSettings();
            try
            {
                var serverInfo = await _systemInfoRepository.GetServerInfo();

                if (serverInfo != null)
                {
                    // Kept only when the server returned info, so a null reply leaves the earlier
                    // server info in place.
                    _applicationInfo.ServerInfo = serverInfo;
                }

                // The settings collection is rebuilt from scratch, so settings the server no
                // longer returns disappear. When two modules return the same name, the later value
                // wins: module A giving X=1 and then module B giving X=2 leaves X=2.
                var appinfo = _applicationInfo as CyveTix.Synergy.Interfaces.IApplicationInfo;
                appinfo.SynergySettings = new SynergySettingsCollection();

                foreach (var synergymodule in appinfo.SynergySettingsToRetrieve)
                {
                    foreach (var synergySetting in await _systemInfoRepository.GetSynergySettings(synergymodule.Key, synergymodule.Value))
                    {
                        if (appinfo.SynergySettings.Contains(synergySetting.Name) == false)
                        {
                            appinfo.SynergySettings.Add(synergySetting);
                        }
                        else
                        {
                            appinfo.SynergySettings[synergySetting.Name].Value = synergySetting.Value;
                        }
                    }
                }

                _settingsDataSource.SynergySettings = appinfo.SynergySettings;
            }
            catch (Exception)
            {
            }

            returnValue.IsLocal = _settings.GetBoolValue("FieldServiceLocal");
            // Uses the server info held on the application info, whether fresh or not. Example:
            // version 256.1 allows local work whatever the server flag says; from 256.2 upward
            // EnableFieldServiceOffline decides.
            var serverVersion = _applicationInfo.ServerInfo.ServerVersion;
            returnValue.AdminLocalAllowed = serverVersion < 256.2 || (serverVersion >= 256.2 && _applicationInfo.ServerInfo.EnableFieldServiceOffline);
            // Pending changes and conflicts are only looked up in local mode. Otherwise
            // HasPendingChanges is false and HasConflicts keeps its default. A failed conflict
            // query also leaves HasConflicts at its default.
            if (returnValue.IsLocal)
            {
                returnValue.HasPendingChanges = await HasLocalChanges();
                try
                {
                    var conflicts = _conflictSqlDataSource.Connection.GetConnection().Query<DBTodoItem>("SELECT * FROM DBTodoItem");
                    returnValue.HasConflicts = conflicts?.Count > 0;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                returnValue.HasPendingChanges = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Builds the signing group for a card shown from the conflict store. The given card comes
        /// first; every other card with the same sign identifier is rebuilt from conflict rows,
        /// leaving out deleted lines and without free fields. A row whose JobDetailID matches a
        /// card already in the list is skipped, so the current card is never added twice.
        /// </summary>
        public async Task<List<MainCard>> GetMainCardsFromSignList(Guid signIdentifier, MainCard currentMainCard)
        {
            var mainCards = new List<MainCard> { currentMainCard };

            var relatedMainCards = await _conflictSqlDataSource.Connection.QueryAsync<DBMainCard>("SELECT * FROM DBMainCard WHERE SignIdentifier =?", signIdentifier);
            foreach (var item in relatedMainCards)
            {
                if (!mainCards.Any(m => m.JobDetailID.Equals(item.JobDetailID)))
                {
                    var hourLines = await _conflictSqlDataSource.Connection.Table<DBHourLine>()
                        .Where(x => item.JobHeaderID.Equals(x.JobHeader) && (item.JobDetailID.Equals(x.LineReference) || item.JobDetailID.Equals(x.Id)) && x.Status != (int)Status.Deleted)
                        .OrderByDescending(x => x.IsMainLine)
                        .ThenBy(x => x.StartDate)
                        .ThenBy(x => x.StartTime)
                        .ToListAsync();

                    var materialLines = await _conflictSqlDataSource.Connection.Table<DBMaterialLine>()
                        .Where(x => item.JobDetailID.Equals(x.LineReference) && x.Status != (int)Status.Deleted)
                        .ToListAsync();

                    mainCards.Add(new MainCard(item, hourLines, materialLines, null));
                }
            }
            return mainCards;
        }

        /// <summary>
        /// Creates a job header for a configuration on the service. Only network access is checked,
        /// not FieldServiceLocal, and exceptions from the post are not caught. Without internet the
        /// result gets NoConnection and keeps its default Type. The serial number is sent only when
        /// the configuration has one.
        /// </summary>
        public async Task<RepositoryResult<SVJobHeader>> CreateJobHeader(MainCard mainCard, ConfigurationNode configuration)
        {
            var result = new RepositoryResult<SVJobHeader>();
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                var content = "";
                if (configuration.SerialNumberID.HasValue)
                {
                    content = $"{{'ServiceItem':'{configuration.ID}','ServiceSerialNumber':'{configuration.SerialNumberID.Value}','ServiceActivity':'{mainCard.ServiceActivityID}','Absence':'{mainCard.RequestID}'}}";
                }
                else
                {
                    content = $"{{'ServiceItem':'{configuration.ID}','ServiceActivity':'{mainCard.ServiceActivityID}','Absence':'{mainCard.RequestID}'}}";
                }

                var jobHeader = await _fieldServiceDataSource.PostAsync<SVJobHeader>("/services/calvetro.entity.rest.svc/SMSJobHeader", content, CancellationTokenSource.Token);

                result.Data = jobHeader;
                result.Type = RepositoryResultType.Ok;
            }
            else
            {
                result.Status = RepositoryResultStatus.NoConnection;
            }
            return result;
        }

        /// <summary>
        /// Links a job detail to a job header by merging only its JobHeader field. The URL adds
        /// braces around jobDetail itself, so callers pass the bare GUID text; an already braced
        /// value would end up inside a second pair. Failures return WithError with the exception,
        /// and no internet returns NoConnection.
        /// </summary>
        public async Task<RepositoryResult<bool>> UpdateJobDetailWithJobHeader(string jobDetail, string jobHeader)
        {
            var result = new RepositoryResult<bool>();

            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    await _fieldServiceDataSource.MergeAsync("/services/calvetro.entity.rest.svc/SMSJobDetail(guid'{" + jobDetail + "}')", "{'JobHeader':'" + jobHeader + "'}", CancellationTokenSource.Token);
                    result.Data = true;
                    result.Type = RepositoryResultType.Ok;
                }
                catch (Exception ex)
                {
                    result.Type = RepositoryResultType.WithError;
                    result.Exception = ex;
                }
            }
            else
            {
                result.Status = RepositoryResultStatus.NoConnection;
            }
            return result;
        }

        /// <summary>
        /// Both configuration lookups need internet and return an empty list without it. Exceptions
        /// from the service are not caught here. The service sorts the nodes by ConfigurationCode,
        /// and each node is wrapped in a ConfigurationNode in that order.
        /// </summary>
        public async Task<IEnumerable<ConfigurationNode>> GetMainConfigurationsByServiceActivity(string serviceActivityID, string currentConfigID)
        {
            var resultList = new List<ConfigurationNode>();
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                var svConfigurationNodes = await _fieldServiceDataSource.GetListAsync<SVConfigurationNode>("/services/calvetro.entity.rest.svc/SMSMobileConfigurations/?$filter=ServiceActivityID eq guid'" + serviceActivityID + "' and CurrentConfig eq guid'" + currentConfigID + "' &$orderby=ConfigurationCode", CancellationTokenSource.Token);

                foreach (var svConfiguration in svConfigurationNodes)
                {
                    var config = new ConfigurationNode(svConfiguration);
                    resultList.Add(config);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Same as the lookup above, but limited to the children of parentID within the given
        /// service activity.
        /// </summary>
        public async Task<IEnumerable<ConfigurationNode>> GetConfigurationsByParent(string parentID, string currentConfigID, string serviceActivityID)
        {
            var resultList = new List<ConfigurationNode>();
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                var svConfigurationNodes = await _fieldServiceDataSource.GetListAsync<SVConfigurationNode>("/services/calvetro.entity.rest.svc/SMSMobileConfigurations/?$filter=Parent eq guid'" + parentID + "' and CurrentConfig eq guid'" + currentConfigID + "' and ServiceActivityID eq guid'" + serviceActivityID + "' &$orderby=ConfigurationCode", CancellationTokenSource.Token);

                foreach (var svConfiguration in svConfigurationNodes)
                {
                    var config = new ConfigurationNode(svConfiguration);
                    resultList.Add(config);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Reads service history from the service, newest first. The filter is added only when both
        /// IDs are given; with either one null, the whole history is requested. No internet gives
        /// Status Local rather than NoConnection, with no data. A null reply still returns Ok, with
        /// Data left null.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<ToDoItem>>> GetHistoryList(Guid? configurationID, Guid? excludeJobDetail)
        {
            var result = new RepositoryResult<IEnumerable<ToDoItem>>();
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    string query = "/services/calvetro.entity.rest.svc/SMSServiceHistory/?$orderby=StartDate desc,EndDate desc";
                    if (configurationID != null && excludeJobDetail != null)
                    {
                        query = $"{query}&$filter=ConfigurationID eq guid'{{{configurationID.Value}}}' and ExcludingJobDetail eq guid'{{{excludeJobDetail.Value}}}' ";
                    }

                    var svJobs = await _fieldServiceDataSource.GetListAsync<SVToDoItem>(query, CancellationTokenSource.Token);
                    if (svJobs != null)
                    {
                        var jobs = new List<ToDoItem>();
                        foreach (var svJob in svJobs)
                        {
                            jobs.Add(new ToDoItem(svJob));
                        }
                        result.Data = jobs;
                    }

                    result.Type = RepositoryResultType.Ok;
                    result.Status = RepositoryResultStatus.Online;
                }
                catch (Exception ex)
                {
                    result.Type = RepositoryResultType.WithError;
                    result.Exception = ex;
                }
            }
            else
            {
                result.Status = RepositoryResultStatus.Local;
            }
            return result;
        }

        /// <summary>
        /// Asks the service for a count for the given address and job detail. Data stays 0 when the
        /// service returns nothing, and no internet gives Status Local.
        /// </summary>
        public async Task<RepositoryResult<int>> GetRelatedJobsCount(Guid AddressID, Guid JobDetailID)
        {
            var result = new RepositoryResult<int>();
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    var query = $"/services/calvetro.entity.rest.svc/SMSRelatedJobsCount/?";
                    query = $"{query}&$filter=AddressID eq guid'{{{AddressID}}}' and JobDetailID eq guid'{{{JobDetailID}}}' ";
                    var svRelatedJobsCUnt = await _fieldServiceDataSource.GetEntityAsync<SVRelatedJobsCount>(query, CancellationTokenSource.Token);
                    if (svRelatedJobsCUnt != null)
                    {
                        result.Data = svRelatedJobsCUnt.RelatedJobsCount;
                    }

                    result.Type = RepositoryResultType.Ok;
                    result.Status = RepositoryResultStatus.Online;
                }
                catch (Exception ex)
                {
                    result.Type = RepositoryResultType.WithError;
                    result.Exception = ex;
                }
            }
            else
            {
                result.Status = RepositoryResultStatus.Local;
            }
            return result;
        }

        /// <summary>
        /// Lists the jobs at the same configuration address in start order. Like GetHistoryList, it
        /// filters only when both IDs are given and reports Local without internet.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<ToDoItem>>> GetRelatedJobs(Guid? configurationAddressID, Guid? excludeJobDetail)
        {
            var result = new RepositoryResult<IEnumerable<ToDoItem>>();
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    var query = "/services/calvetro.entity.rest.svc/SMSRelatedJobs/?$orderby=StartDate,EndDate";
                    if (configurationAddressID != null && excludeJobDetail != null)
                    {
                        query = $"{query}&$filter=ConfigurationAddress eq guid'{{{configurationAddressID.Value}}}' and ExcludingJobDetail eq guid'{{{excludeJobDetail.Value}}}' ";
                    }

                    var svJobs = await _fieldServiceDataSource.GetListAsync<SVToDoItem>(query, CancellationTokenSource.Token);
                    if (svJobs != null)
                    {
                        var jobs = new List<ToDoItem>();
                        foreach (var svJob in svJobs)
                        {
                            jobs.Add(new ToDoItem(svJob));
                        }
                        result.Data = jobs;
                    }

                    result.Type = RepositoryResultType.Ok;
                    result.Status = RepositoryResultStatus.Online;
                }
                catch (Exception ex)
                {
                    result.Type = RepositoryResultType.WithError;
                    result.Exception = ex;
                }
            }
            else
            {
                result.Status = RepositoryResultStatus.Local;
            }
            return result;
        }

        /// <summary>
        /// Lists the jobs in the conflict store by start date. No conflict store is passed to
        /// HandleToDoListResult, so these jobs are not filtered out against themselves.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<ToDoItem>>> GetConflictList()
        {
            var result = new RepositoryResult<IEnumerable<ToDoItem>>();

            var query = _conflictSqlDataSource.Connection.Table<DBTodoItem>().OrderBy(o => o.StartDate);
            var list = await query.ToListAsync();
            result.Data = await HandleToDoListResult(list, null);
            return result;
        }

        public async Task<RepositoryResult<IEnumerable<ToDoItem>>> GetToDoList()
        {
            return await GetToDoList(GroupTypes.All);
        }

        /// <summary>
        /// Reloads the free fields of one job from the service. The returned card is new and
        /// carries only ConfigurationHeaderID and FreeFields; RetrieveFreeFields also rewrites the
        /// local free-field rows of that header. Any failure returns WithError, and without
        /// internet the status is NoConnection with an empty card.
        /// </summary>
        public async Task<RepositoryResult<MainCard>> RefreshFreefieldData(string jobDetailId)
        {
            var result = new RepositoryResult<MainCard>
            {
                Status = RepositoryResultStatus.Online,
                Type = RepositoryResultType.Ok,
                Data = new MainCard()
            };
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    var freeFields = await _fieldServiceDataSource.GetEntityAsync<SVMainCard>("/services/calvetro.entity.rest.svc/SMSMainCard/?$filter=JobDetailID eq guid'" + jobDetailId + "'", CancellationTokenSource.Token);
                    if (result != null)
                    {
                        // Passes index -1 and no result object, so the progress events carry -1
                        // and a failure to read free-field descriptions does not mark this result.
                        var ffs = await RetrieveFreeFields(-1, null, freeFields.ConfigurationHeaderID);
                        result.Data.ConfigurationHeaderID = freeFields.ConfigurationHeaderID;
                        result.Data.FreeFields = ffs;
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
                result.Status = RepositoryResultStatus.NoConnection;
            }
            return result;
        }

        /// <summary>
        /// Fills in configuration data for a card and returns the card re-read from the store,
        /// without deleted lines. For older servers the configuration address is also copied into
        /// the stored card. Free fields are always refreshed. Every failure is swallowed, so the
        /// returned card is whatever the store holds afterwards.
        /// </summary>
        public async Task<MainCard> EnrichWithConfigurationData(MainCard mainCard)
        {
            if (_applicationInfo.ServerVersion < FieldServiceConstants.IntegratedWebserviceCall)
            {
                try
                {
                    var ConfigurationAddressID = mainCard.ConfigurationAddressID.HasValue ? mainCard.ConfigurationAddressID.Value.ToString() : null;

                    if (!string.IsNullOrEmpty(ConfigurationAddressID))
                    {
                        var caddress = await _fieldServiceDataSource.GetEntityAsync<SVConfigurationAddress>("/services/calvetro.entity.rest.svc/Address(guid'" + ConfigurationAddressID + "')", true, CancellationTokenSource.Token);

                        await GetDataSource().Connection.ExecuteAsync("UPDATE DBMainCard SET ConfigurationAddressID = ?, ConfigurationAddress = ?, ConfigurationCity = ?, ConfigurationZip = ? WHERE JobDetailID = ?", caddress.ID, caddress.AddressLine1, caddress.City, caddress.PostCode, mainCard.JobDetailID);
                    }
                }
                catch (Exception)
                {
                }
            }

            try
            {
                await RetrieveFreeFields(0, null, mainCard.ConfigurationHeaderID);
            }
            catch (Exception)
            {
            }

            return await GetMainCardFromDatabase(mainCard.JobDetailID, false);
        }

        /// <summary>
        /// For older servers, copies the problem and solution texts into the stored card and
        /// returns the card re-read, with deleted lines left out. For newer servers, returns the
        /// given card unchanged without any call.
        /// </summary>
        public async Task<MainCard> EnrichWithProblemSolution(MainCard mainCard)
        {
            if (_applicationInfo.ServerVersion < FieldServiceConstants.IntegratedWebserviceCall)
            {
                try
                {
                    var problem = await _fieldServiceDataSource.GetEntityAsync<SVProblemSolution>("/services/calvetro.entity.rest.svc/SMSProblemSolution/?$filter=JobHeaderID eq guid'" + mainCard.JobHeaderID + "'", CancellationTokenSource.Token);
                    await GetDataSource().Connection.ExecuteAsync("UPDATE DBMainCard SET ProblemNote = ?, ProblemCode = ?, ProblemDescription = ?, SolutionNote = ?, SolutionCode = ?, SolutionDescription = ? WHERE JobDetailID = ?", problem.ProblemNote, problem.ProblemCode, problem.ProblemDescription, problem.SolutionNote, problem.SolutionCode, problem.SolutionDescription, mainCard.JobDetailID);
                }
                catch (Exception)
                {
                }

                return await GetMainCardFromDatabase(mainCard.JobDetailID, false);
            }
            else
            {
                return mainCard;
            }
        }

        /// <summary>
        /// Returns a job's card from the store chosen by GetDataSource, downloading it first when
        /// the app may go online. The download stores the card, its problem/solution, its
        /// configuration address, its free fields and all its lines; lightMode skips the
        /// problem/solution, address and free fields. Errors during the download return at once
        /// without Data. Otherwise Data is read from the store, so offline callers get the last
        /// stored version.
        /// </summary>
        public async Task<RepositoryResult<MainCard>> GetMainCard(Guid jobDetailId, bool includeDeleted, int index = -1, bool lightMode = false)
        {
            var result = new RepositoryResult<MainCard>();
            var online = !_settings.GetBoolValue("FieldServiceLocal");
            // Online means FieldServiceLocal is off, and IgnoreOnline forces the download during
            // synchronisation. Internet access is needed in both cases.
            if ((online || IgnoreOnline) && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    SVMainCard svMainCard = await _fieldServiceDataSource.GetEntityAsync<SVMainCard>($"/services/calvetro.entity.rest.svc/SMSMainCard/?$filter=JobDetailID eq guid'{jobDetailId}'", CancellationTokenSource.Token);

                    if (svMainCard != null)
                    {
                        SVProblemSolution svProblemSolution = null;
                        SVConfigurationAddress svConfigurationAddress = null;

                        if (!lightMode)
                        {
                            if (svMainCard.ProblemID != null)
                            {
                                svProblemSolution = await _fieldServiceDataSource.GetEntityAsync<SVProblemSolution>("/services/calvetro.entity.rest.svc/SMSProblemSolution/?$filter=JobHeaderID eq guid'" + svMainCard.JobHeaderID + "'", CancellationTokenSource.Token);
                            }
                        }
                        // A failing address lookup is swallowed, so the card is still stored
                        // without address details.
                        if (!lightMode && svMainCard.ConfigurationAddress != null)
                        {
                            try
                            {
                                svConfigurationAddress = await
                                    _fieldServiceDataSource.GetEntityAsync<SVConfigurationAddress>(
                                        "/services/calvetro.entity.rest.svc/Address(guid'" +
                                        svMainCard.ConfigurationAddress + "')", true,
                                        cancellationToken: CancellationTokenSource.Token);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Store main card record to DB
                        GetDataSource().Connection.InsertOrReplaceAsync(new DBMainCard(svMainCard, svProblemSolution, svConfigurationAddress));

                        if (!lightMode)
                        {
                            RetrieveFreeFields(index, result, svMainCard.ConfigurationHeaderID);
                        }

                        // Get the lines
                        var lineQuery = $"/services/calvetro.entity.rest.svc/SMSResourceJobDetails/?$orderby=EntryType,Syscreated &$filter=JobHeaderID eq guid'{svMainCard.JobHeaderID}' and LineReference eq guid'{jobDetailId}'";
                        var svMainCardLines = await _fieldServiceDataSource.GetListAsync<SVMainCardLine>(lineQuery, CancellationTokenSource.Token);

                        // The job's local lines are replaced only when the service returns a line
                        // list. With a null list the stored lines are kept as they are.
                        if (svMainCardLines != null)
                        {
                            // First clear out existing lines local DB
                            // Hourlines
                            await GetDataSource().Connection.ExecuteAsync("DELETE FROM DBHourLine WHERE JobHeader = ? AND LineReference = ?", svMainCard.JobHeaderID, jobDetailId.ToString());
                            //Material
                            await GetDataSource().Connection.ExecuteAsync("DELETE FROM DBMaterialLine WHERE JobHeader = ? AND LineReference = ?", svMainCard.JobHeaderID, jobDetailId.ToString());

                            UpdateProgress?.Invoke(this,
                                new ProgressEventArgs()
                                {
                                    Index = index,
                                    Phase = ProgressEventArgs.ProgressPhase.DownloadWork,
                                    ProgressSubText = Translator.Translate("15426", "Lines")
                                });

                            var lineNumber = 1;

                            // store records in DB
                            foreach (var line in svMainCardLines)
                            {
                                SVJobDetail jobDetail = null;

                                // Do only get job detail when service item has not been used on this service order to save data
                                if (!line.Item.HasValue)
                                {
                                    jobDetail = await _fieldServiceDataSource.GetEntityAsync<SVJobDetail>($"/services/calvetro.entity.rest.svc/SMSJobDetail(guid'{line.ID}')", true, CancellationTokenSource.Token);
                                }

                                // EntryType "H" makes an hour line, and every other entry type is
                                // stored as a material line. A line that fails to save is reported
                                // to analytics and skipped.
                                if (line.EntryType.Equals("H"))
                                {
                                    // The header ID is stored on each line because the delete
                                    // above and every later line query match on JobHeader.
                                    var hourline = new DBHourLine(line, jobDetail, svMainCard.JobHeaderID);
                                    try
                                    {
                                        await GetDataSource().Connection.InsertOrReplaceAsync(hourline);
                                    }
                                    catch (Exception ex)
                                    {
                                        Utilities.SendExceptionToAnalytics("Error when saving to database DBHourLine " + ex.Message);
                                    }
                                }
                                else
                                {
                                    var materialLine = new DBMaterialLine(line, jobDetail, svMainCard.JobHeaderID);
                                    try
                                    {
                                        await GetDataSource().Connection.InsertOrReplaceAsync(materialLine);
                                    }
                                    catch (Exception ex)
                                    {
                                        Utilities.SendExceptionToAnalytics("Error when saving to database DBMaterialLine " + ex.Message);
                                    }
                                }
                                UpdateProgress?.Invoke(this,
                                    new ProgressEventArgs()
                                    {
                                        Phase = ProgressEventArgs.ProgressPhase.DownloadWork,
                                        Index = index,
                                        ProgressSubText = $"{Translator.Translate("8725", "Line")} {lineNumber}/{svMainCardLines.Count}"
                                    });
                                lineNumber++;
                            }
                            result.Status = RepositoryResultStatus.Online;
                        }

                        result.Status = RepositoryResultStatus.Online;
                    }
                    else
                    {
                        // A missing card is an error and is returned without reading the store.
                        result.Status = RepositoryResultStatus.Online;
                        result.Type = RepositoryResultType.WithError;
                        result.Exception = new CalvetroValidationException("Service order cannot be found!");
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    result.Type = RepositoryResultType.WithError;
                    result.Exception = ex;
                    return result;
                }
            }
            else
            {
                // Local means FieldServiceLocal is set; NoConnection means the app is online but
                // has no internet. Both fall through to the stored card.
                result.Status = online ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
            }

            try
            {
                // GetMainCardFromDatabase already returns null on failure; this catch turns any
                // other exception into a null Data as well.
                result.Data = await GetMainCardFromDatabase(jobDetailId, includeDeleted);
            }
            catch
            {
                result.Data = null;
            }

            return result;
        }

        /// <summary>
        /// Finds the divisions of the current work. For older servers, the to-do list is fetched,
        /// which can refresh the working store, and only the first job's Bedrnr is read from the
        /// service, so at most one entry results. For newer servers, every stored main card is read
        /// and its Division values are returned without duplicates, which can include null.
        /// </summary>
        public async Task<List<string>> GetDivisionsFromWork()
        {
            var result = new List<string>();
            if (_applicationInfo.ServerVersion < FieldServiceConstants.IntegratedWebserviceCall)
            {
                var todos = await GetToDoList();
                var firstJobDetail = todos?.Data?.FirstOrDefault();

                if (firstJobDetail != null)
                {
                    var query = $"/services/calvetro.entity.rest.svc/SMSMainCard/?$filter=JobDetailID eq guid'{firstJobDetail.JobDetailId}'";
                    var svMainCard = await _fieldServiceDataSource.GetEntityAsync<SVMainCard>(query, CancellationTokenSource.Token);

                    if (!string.IsNullOrWhiteSpace(svMainCard?.Bedrnr))
                    {
                        result.Add(svMainCard.Bedrnr);
                    }
                }
            }
            else
            {
                var divisions = (await GetDataSource().Connection.Table<DBMainCard>().ToListAsync()).Select(x => x.Division);
                return divisions.Distinct().ToList();
            }
            return result;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Downloads a configuration header and stores one DBFreeField per described free field.
        /// The existing rows for the header are deleted first, but only after the header and the
        /// descriptions were read successfully; otherwise the local rows stay. A description is
        /// used only when it has text and names a property of SVConfigurationHeader. The returned
        /// list mirrors what was built, even if a single insert fails.
        /// </summary>
        private async Task<List<FreeField>> RetrieveFreeFields(int index, RepositoryResult<MainCard> repositoryResult, string configurationHeaderID)
        {
            var resultFreeFields = new List<FreeField>();
            var freeFields = await _fieldServiceDataSource.GetEntityAsync<SVConfigurationHeader>("/services/calvetro.entity.rest.svc/SMSConfigurationHeader/?$filter=ID eq guid'" + configurationHeaderID + "'", CancellationTokenSource.Token);
            if (freeFields != null)
            {
                var descriptions = await _masterDataRepository.GetFreeFieldDescriptions();
                if (descriptions.Type == RepositoryResultType.Ok)
                {
                    // first remove free fields from local DB
                    await GetDataSource().Connection.ExecuteAsync("DELETE FROM DBFreeField WHERE ConfigurationHeaderID = ?", configurationHeaderID);

                    var freeFieldIndex = 1;
                    foreach (var description in descriptions.Data)
                    {
                        // Progress counts every description, including skipped ones, so ten
                        // descriptions always report 1/10 to 10/10.
                        UpdateProgress?.Invoke(this,
                                new ProgressEventArgs()
                                {
                                    Phase = ProgressEventArgs.ProgressPhase.DownloadWork,
                                    Index = index,
                                    ProgressSubText = $"{Translator.Translate("13808", "Free fields")} {freeFieldIndex}/{descriptions.Data.Count()}"
                                });
                        freeFieldIndex++;

                        if (!string.IsNullOrEmpty(description.Description))
                        {
                            var dbFreeField = new DBFreeField();

                            dbFreeField.Name = description.ColumnName;
                            dbFreeField.ConfigurationHeaderID = configurationHeaderID;
                            dbFreeField.ReadOnly = description.ReadOnly;
                            dbFreeField.FieldDescription = description.Description;

                            // The column name must match a property name exactly. A column with no
                            // matching property is not stored, even though its old row was already
                            // deleted.
                            var propertyInfo = typeof(SVConfigurationHeader).GetProperty(description.ColumnName);
                            if (propertyInfo != null)
                            {
                                var value = propertyInfo.GetValue(freeFields);

                                // The prefix selects the type and the value slot. NumberIntField
                                // does not start with NumberField, so the prefixes never overlap.
                                // A null value gives an empty string, a null number, false, or
                                // DateTime.MinValue for a date. A column with none of these
                                // prefixes is still stored, with its type and values left at their
                                // defaults.
                                if (description.ColumnName.StartsWith("TextField", StringComparison.Ordinal))
                                {
                                    dbFreeField.Type = (int)FreeFieldType.String;
                                    dbFreeField.Value = value != null ? value.ToString() : string.Empty;
                                }
                                else if (description.ColumnName.StartsWith("NumberField", StringComparison.Ordinal))
                                {
                                    dbFreeField.Type = (int)FreeFieldType.Number;
                                    // Number values are formatted and parsed back with the current
                                    // culture, so within one culture a value such as 1.5 comes
                                    // back unchanged.
                                    dbFreeField.DoubleValue = value == null ? (double?)null : double.Parse($"{value}");
                                }
                                else if (description.ColumnName.StartsWith("NumberIntField", StringComparison.Ordinal))
                                {
                                    dbFreeField.Type = (int)FreeFieldType.NumberInt;
                                    dbFreeField.IntValue = value == null ? (int?)null : int.Parse($"{value}");
                                }
                                else if (description.ColumnName.StartsWith("BoolField", StringComparison.Ordinal))
                                {
                                    dbFreeField.Type = (int)FreeFieldType.Bool;
                                    dbFreeField.BooleanValue = value != null ? bool.Parse(value.ToString()) : false;
                                }
                                else if (description.ColumnName.StartsWith("DateField", StringComparison.Ordinal))
                                {
                                    dbFreeField.Type = (int)FreeFieldType.Date;
                                    dbFreeField.DateValue = value != null ? (DateTime?)value : DateTime.MinValue;
                                }
                                resultFreeFields.Add(new FreeField(dbFreeField));

                                // store data to DB
                                try
                                {
                                    await GetDataSource().Connection.InsertOrReplaceAsync(dbFreeField);
                                }
                                catch (Exception ex)
                                {
                                    Utilities.SendExceptionToAnalytics("Error when saving to database DBFreeField " + ex.Message);
                                }
                            }
                        }
                    }
                }
                else if (repositoryResult != null)
                {
                    // A failure to read descriptions is reported only when a result object was
                    // passed in. Callers that pass null, such as RefreshFreefieldData, just get an
                    // empty list.
                    repositoryResult.Type = RepositoryResultType.WithError;
                    repositoryResult.Exception = new Exception("Could not retrieve freefield descriptions"); 
                }
            }

            return resultFreeFields;
        }

        /// <summary>
        /// RetrieveFreeFields without progress updates
        /// </summary>
        private async Task<List<FreeField>> RetrieveFreeFields2(string configurationHeaderID)
        {
            var resultFreeFields = new List<FreeField>();
            // Reads the header and the descriptions the same way as RetrieveFreeFields, with the
            // same delete-then-insert order and the same prefix rules.
            var freeFields = await _fieldServiceDataSource.GetEntityAsync<SVConfigurationHeader>("/services/calvetro.entity.rest.svc/SMSConfigurationHeader/?$filter=ID eq guid'" + configurationHeaderID + "'", CancellationTokenSource.Token);
            if (freeFields != null)
            {
                var descriptions = await _masterDataRepository.GetFreeFieldDescriptions();
                // A failed description read is not reported anywhere; the caller simply gets an
                // empty list, and the local rows are untouched.
                if (descriptions.Type == RepositoryResultType.Ok)
                {
                    // first remove free fields from local DB
                    await GetDataSource().Connection.ExecuteAsync("DELETE FROM DBFreeField WHERE ConfigurationHeaderID = ?", configurationHeaderID);

                    var freeFieldIndex = 1;
                    foreach (var description in descriptions.Data)
                    {
                        freeFieldIndex++;

                        if (!string.IsNullOrEmpty(description.Description))
                        {
                            var dbFreeField = new DBFreeField();

                            dbFreeField.Name = description.ColumnName;
                            dbFreeField.ConfigurationHeaderID = configurationHeaderID;
                            dbFreeField.ReadOnly = description.ReadOnly;
                            dbFreeField.FieldDescription = description.Description;

                            var propertyInfo = typeof(SVConfigurationHeader).GetProperty(description.ColumnName);
                            if (propertyInfo != null)
                            {
                                var value = propertyInfo.GetValue(freeFields);

                                if (description.ColumnName.StartsWith("TextField", StringComparison.Ordinal))
                                {
                                    dbFreeField.Type = (int)FreeFieldType.String;
                                    dbFreeField.Value = value != null ? value.ToString() : string.Empty;
                                }
                                else if (description.ColumnName.StartsWith("NumberField", StringComparison.Ordinal))
                                {
                                    dbFreeField.Type = (int)FreeFieldType.Number;
                                    dbFreeField.DoubleValue = value == null ? (double?)null : double.Parse($"{value}");
                                }
                                else if (description.ColumnName.StartsWith("NumberIntField", StringComparison.Ordinal))
                                {
                                    dbFreeField.Type = (int)FreeFieldType.NumberInt;
                                    dbFreeField.IntValue = value == null ? (int?)null : int.Parse($"{value}");
                                }
                                else if (description.ColumnName.StartsWith("BoolField", StringComparison.Ordinal))
                                {
                                    dbFreeField.Type = (int)FreeFieldType.Bool;
                                    dbFreeField.BooleanValue = value != null ? bool.Parse(value.ToString()) : false;
                                }
                                else if (description.ColumnName.StartsWith("DateField", StringComparison.Ordinal))
                                {
                                    dbFreeField.Type = (int)FreeFieldType.Date;
                                    dbFreeField.DateValue = value != null ? (DateTime?)value : DateTime.MinValue;
                                }
                                resultFreeFields.Add(new FreeField(dbFreeField));

                                // store data to DB
                                try
                                {
                                    await GetDataSource().Connection.InsertOrReplaceAsync(dbFreeField);
                                }
                                catch (Exception ex)
                                {
                                    Utilities.SendExceptionToAnalytics("Error when saving to database DBFreeField " + ex.Message);
                                }
                            }
                        }
                    }
                }
            }

            return resultFreeFields;
        }

        /// <summary>
        /// The main hour line cannot be deleted; the call fails at once without touching the store
        /// or the service. Any other line is marked Deleted and sent through UpdateHourLine, which
        /// deletes it on the service or keeps it marked until synchronisation.
        /// </summary>
        public async Task<RepositoryResult<bool>> DeleteHourLine(HourLine hourLine)
        {
            if (hourLine.IsMainLine)
            {
                return new RepositoryResult<bool> { Type = RepositoryResultType.WithError, Exception = new Exception("Cannot delete main line") };
            }

            hourLine.Status = Status.Deleted;
            return await UpdateHourLine(hourLine);
        }

        /// <summary>
        /// Marking the line New makes UpdateHourLine post it as a new job detail rather than merge
        /// it.
        /// </summary>
        public async Task<RepositoryResult<bool>> InsertHourLine(HourLine hourLine)
        {
            hourLine.Status = Status.New;
            return await UpdateHourLine(hourLine);
        }

        /// <summary>
        /// As with hour lines, New sends the material line through the post branch of
        /// UpdateMaterialLine.
        /// </summary>
        public async Task<RepositoryResult<bool>> InsertMaterialLine(MaterialLine materialLine)
        {
            materialLine.Status = Status.New;
            return await UpdateMaterialLine(materialLine);
        }

        /// <summary>
        /// Material lines have no main-line guard; every line is marked Deleted and left to
        /// UpdateMaterialLine.
        /// </summary>
        public async Task<RepositoryResult<bool>> DeleteMaterialLine(MaterialLine materialLine)
        {
            materialLine.Status = Status.Deleted;
            return await UpdateMaterialLine(materialLine);
        }

        /// <summary>
        /// Saves a job's remarks. The ChangedRemarks flag is set first and cleared only when the
        /// remote merge succeeds with the result still Online; offline or failing calls keep the
        /// flag, so synchronisation retries. The card is written to the store in every case, and
        /// Data returns the resulting status.
        /// </summary>
        public async Task<RepositoryResult<Status>> UpdateRemarks(MainCard mainCard)
        {
            var result = new RepositoryResult<Status>();
            mainCard.Status |= Status.ChangedRemarks;
            var updateData = new DBMainCard(mainCard);
            var online = !_settings.GetBoolValue("FieldServiceLocal");
            if ((online || IgnoreOnline) && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    var jobDetailIdString = CyveTix.App.Helpers.Utilities.EnsureBraces(mainCard.JobDetailID.ToString());
                    // The remark text goes through JsonConvert, so quotes and line breaks are
                    // escaped: He said "hi" becomes "He said \"hi\"" inside the Notes field.
                    await _fieldServiceDataSource.MergeAsync("/services/calvetro.entity.rest.svc/SMSJobDetail(guid'" + jobDetailIdString + "')", "{'Notes':" + JsonConvert.SerializeObject(mainCard.JobDetailRemarks) + "}", CancellationTokenSource.Token);
                }
                catch (Exception ex)
                {
                    result.Exception = ex;
                    result.Type = RepositoryResultType.WithError;
                }
            }
            else
            {
                result.Status = online ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
            }

            if (result.Status == RepositoryResultStatus.Online && result.Type == RepositoryResultType.Ok)
            {
                mainCard.Status &= ~Status.ChangedRemarks;
            }

            try
            {
                await GetDataSource().Connection.InsertOrReplaceAsync(updateData);
            }
            catch (Exception ex)
            {
                Utilities.SendExceptionToAnalytics("Error when saving to database DBMainCard " + ex.Message);
            }
            result.Data = mainCard.Status;
            return result;
        }

        /// <summary>
        /// Saves a material line locally and, when allowed, on the service. The status picks the
        /// call: Deleted deletes, Changed merges, and any other status, such as New, posts a new
        /// job detail. On remote success the stored row is removed for Deleted or reset to
        /// NoChange. On error nothing is written locally, and offline the row is stored with its
        /// pending status.
        /// </summary>
        public async Task<RepositoryResult<bool>> UpdateMaterialLine(MaterialLine materialLine)
        {
            // A line with no flag is treated as Changed, so calling this on an edited line sends a
            // merge.
            if (materialLine.Status == Status.NoChange)
            {
                materialLine.Status = Status.Changed;
            }

            var result = new RepositoryResult<bool>();
            var updateData = new DBMaterialLine(materialLine);
            var online = !_settings.GetBoolValue("FieldServiceLocal");
            if ((online || IgnoreOnline) && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                var svjobDetail = new SVJobDetail(materialLine);
                try
                {
                    // Text items are sent with cost price and discount set to zero.
                    if (svjobDetail.IsTextItem != null && svjobDetail.IsTextItem.Value == true)
                    {
                        svjobDetail.CostPrice = 0;
                        svjobDetail.DiscountPercentage = 0;
                    }
                    var jobDetailIdString = CyveTix.App.Helpers.Utilities.EnsureBraces(materialLine?.Id.ToString());

                    if (materialLine.Status == Status.Deleted)
                    {
                        await _fieldServiceDataSource.DeleteAsync("/services/calvetro.entity.rest.svc/SMSJobDetail(guid'" + jobDetailIdString + "')", CancellationTokenSource.Token);
                    }
                    else if (materialLine.Status == Status.Changed)
                    {
                        // When merging, only a text item without a serial number sends its own
                        // unit price. Any other line sends null, which NullValueHandling.Ignore
                        // leaves out of the body, so the service keeps its price.
                        if (materialLine.IsTextItem && !materialLine.IsSerialNumberItem)
                        {
                            svjobDetail.UnitPrice = materialLine.UnitPrice;
                        }
                        else
                        {
                            svjobDetail.UnitPrice = null;
                        }
                        await _fieldServiceDataSource.MergeAsync("/services/calvetro.entity.rest.svc/SMSJobDetail(guid'" + jobDetailIdString + "')", JsonConvert.SerializeObject(svjobDetail, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), CancellationTokenSource.Token);
                    }
                    else
                    {
                        // New lines send a unit price only when it is above zero; a price of 0 or
                        // null is left out of the post.
                        if (materialLine.UnitPrice != null && materialLine.UnitPrice > 0)
                        {
                            svjobDetail.UnitPrice = materialLine.UnitPrice;
                        }
                        else
                        {
                            svjobDetail.UnitPrice = null;
                        }
                        await _fieldServiceDataSource.PostAsync<SVJobDetail>("/services/calvetro.entity.rest.svc/SMSJobDetail", JsonConvert.SerializeObject(svjobDetail, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), CancellationTokenSource.Token);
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
                result.Status = online ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
            }

            try
            {
                // Skipped on error, so a failed push does not overwrite the stored row. Offline
                // there is no error, so the pending row is stored.
                if (result.Type != RepositoryResultType.WithError)
                {
                    await GetDataSource().Connection.InsertOrReplaceAsync(updateData);
                }
            }
            catch (Exception ex)
            {
                Utilities.SendExceptionToAnalytics("Error when saving to database DBMaterialLine " + ex.Message);
            }

            if (result.Status == RepositoryResultStatus.Online && result.Type == RepositoryResultType.Ok)
            {
                try
                {
                    if (materialLine.Status == Status.Deleted)
                    {
                        await GetDataSource().Connection.DeleteAsync(updateData);
                    }
                    else
                    {
                        updateData.Status = (int)Status.NoChange;
                        await GetDataSource().Connection.InsertOrReplaceAsync(updateData);
                    }
                }
                catch (Exception ex)
                {
                    Utilities.SendExceptionToAnalytics("Error when saving to database DBMaterialLine " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Same flow as UpdateMaterialLine, for hour lines, with two additions. Resource is always
        /// set to the signed-in user's resource. With the ZALREZO module and a ticked break, the
        /// line goes through the hour-entry action instead of the entity endpoint. The main line is
        /// guarded only in DeleteHourLine, not here.
        /// </summary>
        public async Task<RepositoryResult<bool>> UpdateHourLine(HourLine hourLine)
        {
            if (hourLine.Status == Status.NoChange)
            {
                hourLine.Status = Status.Changed;
            }

            var result = new RepositoryResult<bool>();
            var updateData = new DBHourLine(hourLine);
            var online = !_settings.GetBoolValue("FieldServiceLocal");
            if ((online || IgnoreOnline) && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                var svjobDetail = new SVJobDetail(hourLine);
                try
                {
                    var id = CyveTix.App.Helpers.Utilities.EnsureBraces($"{hourLine.Id}");
                    // Resource is overwritten with the signed-in user's resource on every push,
                    // whatever the line held before.
                    svjobDetail.Resource = _applicationInfo.UserInfo.ResourceId;
                    if (hourLine.Status == Status.Deleted)
                    {
                        await _fieldServiceDataSource.DeleteAsync("/services/calvetro.entity.rest.svc/SMSJobDetail(guid'" + id + "')", CancellationTokenSource.Token);
                    }
                    else if (hourLine.Status == Status.Changed)
                    {
                        // When the ZALREZO module is present and any break is ticked, the line
                        // goes through the hour-entry action, wrapped in InputMessage, instead of
                        // the entity endpoint. The ticked breaks are sent as a list, so breaks 1
                        // and 3 become "1,3".
                        if (_applicationInfo.ServerInfo.CSModules.Contains("ZALREZO") && (hourLine.ZALREZOBreak1Value || hourLine.ZALREZOBreak2Value || hourLine.ZALREZOBreak3Value))
                        {
                            svjobDetail = new CSSVJobDetail(hourLine);
                            svjobDetail.Resource = _applicationInfo.UserInfo.ResourceId;
                            var breaksList = new List<string>();
                            if (hourLine.ZALREZOBreak1Value) breaksList.Add("1");
                            if (hourLine.ZALREZOBreak2Value) breaksList.Add("2");
                            if (hourLine.ZALREZOBreak3Value) breaksList.Add("3");
                            ((CSSVJobDetail)svjobDetail).Breaks = string.Join(",", breaksList);
                            var jsonLine = JsonConvert.SerializeObject((CSSVJobDetail)svjobDetail, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                            jsonLine = "{InputMessage: " + jsonLine + "}";

                            await _fieldServiceDataSource.ActionPostAsync<CSSVJobDetail>("/services/calvetro.action.rest.svc/CSAEC2SMSHourEntry_Process", jsonLine, CancellationTokenSource.Token);
                        }
                        else
                        {
                            await _fieldServiceDataSource.MergeAsync("/services/calvetro.entity.rest.svc/SMSJobDetail(guid'" + id + "')", JsonConvert.SerializeObject(svjobDetail, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), CancellationTokenSource.Token);
                        }
                    }
                    else
                    {
                        // New lines follow the same ZALREZO rule. Their ID is set to Guid.Empty
                        // before serialising, while the merge branch above keeps the line's own
                        // ID.
                        if (_applicationInfo.ServerInfo.CSModules.Contains("ZALREZO") && (hourLine.ZALREZOBreak1Value || hourLine.ZALREZOBreak2Value || hourLine.ZALREZOBreak3Value))
                        {
                            svjobDetail = new CSSVJobDetail(hourLine);
                            svjobDetail.Resource = _applicationInfo.UserInfo.ResourceId;
                            var breaksList = new List<string>();
                            if (hourLine.ZALREZOBreak1Value) breaksList.Add("1");
                            if (hourLine.ZALREZOBreak2Value) breaksList.Add("2");
                            if (hourLine.ZALREZOBreak3Value) breaksList.Add("3");
                            ((CSSVJobDetail)svjobDetail).Breaks = string.Join(",", breaksList);
                            svjobDetail.ID = Guid.Empty;
                            var jsonLine = JsonConvert.SerializeObject((CSSVJobDetail)svjobDetail, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                            jsonLine = "{InputMessage: " + jsonLine + "}";

                            await _fieldServiceDataSource.ActionPostAsync<CSSVJobDetail>("/services/calvetro.action.rest.svc/CSAEC2SMSHourEntry_Process", jsonLine, CancellationTokenSource.Token);
                        }
                        else
                        {
                            await _fieldServiceDataSource.PostAsync<SVJobDetail>("/services/calvetro.entity.rest.svc/SMSJobDetail", JsonConvert.SerializeObject(svjobDetail, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), CancellationTokenSource.Token);
                        }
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
                result.Status = online ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
            }

            // Stores the line with its pending status unless the push failed; a failed line keeps
            // whatever row was stored before.
            if (result.Type != RepositoryResultType.WithError)
            {
                try
                {
                    await GetDataSource().Connection.InsertOrReplaceAsync(updateData);
                }
                catch (Exception ex)
                {
                    Utilities.SendExceptionToAnalytics("Error when saving to database DBHourLine " + ex.Message);
                }
            }

            try
            {
                // After a successful push, a deleted line leaves the store and any other line is
                // stored again as NoChange.
                if (result.Status == RepositoryResultStatus.Online && result.Type == RepositoryResultType.Ok)
                {
                    if (hourLine.Status == Status.Deleted)
                    {
                        await GetDataSource().Connection.DeleteAsync(updateData);
                    }
                    else
                    {
                        updateData.Status = (int)Status.NoChange;
                        await GetDataSource().Connection.InsertOrReplaceAsync(updateData);
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.SendExceptionToAnalytics("Error when saving to database DBHourLine " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Saves the problem and solution for a job. The ChangedProblemSolution flag is set first
        /// and cleared only when the service answers without an ErrorMessage; an ErrorMessage gives
        /// WithValidationError and an exception gives WithError. When neither occurs, including
        /// offline, the card is stored. The problem and solution values are then copied to every
        /// other stored card of the same service activity, whose statuses stay unchanged.
        /// </summary>
        public async Task<RepositoryResult<Status>> UpdateProblemSolution(MainCard mainCard)
        {
            mainCard.Status |= Status.ChangedProblemSolution;
            var online = !_settings.GetBoolValue("FieldServiceLocal");
            var result = new RepositoryResult<Status>();
            // The stored row carries the flagged status; it is reset to NoChange only after a
            // successful post.
            var dbMainCard = new DBMainCard(mainCard) { Status = (int)mainCard.Status };
            if ((online || IgnoreOnline) && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    // Solution is added to the body only when SolutionID is set, so a job with a
                    // problem but no solution posts just ID and Problem.
                    var content = $"{{'ID':'{mainCard.ServiceActivityID}','Problem' : '{mainCard.ProblemID}'}}";
                    if (mainCard.SolutionID != null)
                    {
                        content = $"{{'ID':'{mainCard.ServiceActivityID}','Problem' : '{mainCard.ProblemID}','Solution' : '{mainCard.SolutionID}'}}";
                    }

                    var dbResult = await _fieldServiceDataSource.PostAsync<PostResultData>("/services/calvetro.entity.rest.svc/SMSServiceActivity", content, CancellationTokenSource.Token);
                    if (dbResult.ErrorMessage != null)
                    {
                        result.Type = RepositoryResultType.WithValidationError;
                        result.Exception = new Exception(dbResult.ErrorMessage);
                    }
                    else
                    {
                        result.Type = RepositoryResultType.Ok;
                        dbMainCard.Status = (int)Status.NoChange;
                        mainCard.Status &= ~Status.ChangedProblemSolution;
                    }
                }
                catch (Exception ex)
                {
                    result.Type = RepositoryResultType.WithError;
                    result.Exception = ex;
                }
            }

            if (result.Type != RepositoryResultType.WithError && result.Type != RepositoryResultType.WithValidationError)
            {
                try
                {
                    await GetDataSource().Connection.InsertOrReplaceAsync(dbMainCard);
                    var mainCards = await GetDataSource().Connection.Table<DBMainCard>().Where(mn => mn.ServiceActivityID.Equals(mainCard.ServiceActivityID)).ToListAsync();
                    if (mainCards != null)
                    {
                        foreach (var item in mainCards)
                        {
                            if (!item.JobDetailID.Equals(mainCard.JobDetailID))
                            {
                                item.ProblemID = mainCard.ProblemID;
                                item.ProblemCode = mainCard.ProblemCode;
                                item.ProblemNote = mainCard.ProblemNote;
                                item.ProblemDescription = mainCard.ProblemDescription;
                                item.SolutionID = mainCard.SolutionID;
                                item.SolutionCode = mainCard.SolutionCode;
                                item.SolutionNote = mainCard.SolutionNote;
                                item.SolutionDescription = mainCard.SolutionDescription;
                                try
                                {
                                    await GetDataSource().Connection.InsertOrReplaceAsync(item);
                                }
                                catch (Exception ex)
                                {
                                    Utilities.SendExceptionToAnalytics("Error when saving to database DBJobdetai. " + ex.Message);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utilities.SendExceptionToAnalytics("Error when saving to database DBMainCard " + ex.Message);
                }
            }

            result.Data = mainCard.Status;
            return result;
        }

        /// <summary>
        /// Realizes or unrealizes a job and returns its card re-read from the store. The requested
        /// status is stored first, so an offline request stays pending. ToBeRealized selects the
        /// realize action and otherwise the cancel action is used, so with both flags set the job
        /// is realized. Success clears both flags and stores ActualRealization. In local mode
        /// ActualRealization is stored at once; with no internet only the status is kept.
        /// </summary>
        public async Task<RepositoryResult<MainCard>> RealizeUnRealizeJob(Guid jobDetailId, Guid jobHeaderId, Status status)
        {
            var online = !_settings.GetBoolValue("FieldServiceLocal");
            var result = new RepositoryResult<MainCard>();

            // first store it in local DB
            await GetDataSource().Connection.ExecuteAsync("UPDATE DBMainCard SET Status = ? WHERE JobDetailID = ?", (int)status, jobDetailId);

            if ((online || IgnoreOnline) && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                // now update StatisCode to realized

                try
                {
                    var isRealizing = status.HasFlag(Status.ToBeRealized);

                    var content = $"{{'InputMessage':{{'JobDetailID':'{jobDetailId}'}}}}";

                    var dbResult = await _fieldServiceDataSource.ActionPostAsync<PostResultData>(isRealizing ? "/services/calvetro.action.rest.svc/JobRealize_Process" : "/services/calvetro.action.rest.svc/CancelJobRealize_Process", content, CancellationTokenSource.Token);
                    // A null reply counts as success. Only a reply with an ErrorMessage is an
                    // error, and then the status stays as stored.
                    if (dbResult is { ErrorMessage: { } })
                    {
                        result.Type = RepositoryResultType.WithError;
                        result.Exception = new Exception(dbResult.ErrorMessage);
                    }
                    else
                    {
                        result.Type = RepositoryResultType.Ok;

                        // Example: ToBeRealized combined with ChangedRemarks becomes
                        // ChangedRemarks alone.
                        status &= ~Status.ToBeRealized;
                        status &= ~Status.ToBeUnRealized;

                        await GetDataSource().Connection.ExecuteAsync("UPDATE DBMainCard SET Status = ?, ActualRealization = ? WHERE JobDetailID = ?", (int)status, isRealizing, jobDetailId);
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
                result.Status = online ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
                if (result.Status == RepositoryResultStatus.Local)
                {
                    var isRealizing = status.HasFlag(Status.ToBeRealized);
                    await GetDataSource().Connection.ExecuteAsync("UPDATE DBMainCard SET ActualRealization = ? WHERE JobDetailID = ?", isRealizing, jobDetailId);
                }
            }

            result.Data = await GetMainCardFromDatabase(jobDetailId, false);
            return result;
        }

        /// <summary>
        /// Writes the card and all its lines to the store chosen by GetDataSource exactly as they
        /// are, without touching statuses or the service.
        /// </summary>
        public async Task UpdateMaincardInDatabaseOnly(MainCard mainCard)
        {
            await GetDataSource().Connection.InsertOrReplaceAsync(new DBMainCard(mainCard));
            foreach (var line in mainCard.Lines)
            {
                if (line is MaterialLine materialLine)
                {
                    await GetDataSource().Connection.InsertOrReplaceAsync(new DBMaterialLine(materialLine));
                }
                else if (line is HourLine hourLine)
                {
                    await GetDataSource().Connection.InsertOrReplaceAsync(new DBHourLine(hourLine));
                }
            }
        }

        /// <summary>
        /// Saves a job's configuration location and its changed free fields. Only free fields
        /// marked Changed are copied into a new SVConfigurationHeader, by reflection on the
        /// property named by each field, and everything is written to the store first. On remote
        /// success the stored card's Status is set to 0 outright and all free fields of the header
        /// lose Changed, while the returned status only loses ChangedConfiguration. Offline or on
        /// failure, Data stays at its default.
        /// </summary>
        public async Task<RepositoryResult<Status>> UpdateConfiguration(MainCard mainCard)
        {
            var svConfigurationHeader = new SVConfigurationHeader();
            svConfigurationHeader.Location = mainCard.ConfigurationLocation;
            svConfigurationHeader.ID = mainCard.ConfigurationHeaderID;
            mainCard.Status |= Status.ChangedConfiguration;
            foreach (var ff in mainCard.FreeFields)
            {
                if (ff.Changed)
                {
                    if (!string.IsNullOrEmpty(ff.Name))
                    {
                        var propertyInfo = typeof(SVConfigurationHeader).GetProperty(ff.Name);
                        // Number fields with no value are set to null explicitly. A Date field is
                        // set only when it has both a value and a RequestProperty. The default
                        // branch covers text fields.
                        switch (ff.Type)
                        {
                            case FreeFieldType.Bool:
                                propertyInfo.SetValue(svConfigurationHeader, ff.BooleanValue);
                                break;
                            case FreeFieldType.NumberInt:
                                if (ff.IntValue.HasValue)
                                {
                                    propertyInfo.SetValue(svConfigurationHeader, ff.IntValue.Value);
                                }
                                else
                                {
                                    propertyInfo.SetValue(svConfigurationHeader, null);
                                }
                                break;
                            case FreeFieldType.Number:
                                if (ff.DoubleValue.HasValue)
                                {
                                    propertyInfo.SetValue(svConfigurationHeader, ff.DoubleValue.Value);
                                }
                                else
                                {
                                    propertyInfo.SetValue(svConfigurationHeader, null);
                                }
                                break;
                            case FreeFieldType.Date:
                                if (ff.RequestProperty != null && ff.DateValue.HasValue)
                                {
                                    propertyInfo.SetValue(svConfigurationHeader, ff.DateValue);
                                }

                                break;

                            default:
                                propertyInfo.SetValue(svConfigurationHeader, ff.Value);
                                break;
                        }
                    }

                    // first save values local DB
                    await GetDataSource().Connection.InsertOrReplaceAsync(new DBFreeField(ff, mainCard.ConfigurationHeaderID));
                }
            }
            // first save values local DB
            await GetDataSource().Connection.InsertOrReplaceAsync(new DBMainCard(mainCard));

            var result = new RepositoryResult<Status>();

            // now online
            var online = !_settings.GetBoolValue("FieldServiceLocal");
            if ((online || IgnoreOnline) && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    // NullValueHandling.Include sends every property that is still null as an
                    // explicit null, including free fields that were not changed.
                    var jsonSvConfigurationHeader = Newtonsoft.Json.JsonConvert.SerializeObject(svConfigurationHeader, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });
                    await _fieldServiceDataSource.PostAsync<SVConfigurationHeader>("/services/calvetro.entity.rest.svc/SMSConfigurationHeader", jsonSvConfigurationHeader, CancellationTokenSource.Token);
                    await GetDataSource().Connection.ExecuteAsync("UPDATE DBMainCard SET Status = 0 WHERE JobDetailID = ?", mainCard.JobDetailID);
                    await GetDataSource().Connection.ExecuteAsync("UPDATE DBFreeField SET Changed = 0 WHERE ConfigurationHeaderID = ?", mainCard.ConfigurationHeaderID);

                    result.Type = RepositoryResultType.Ok;
                    result.Data = mainCard.Status &= ~Status.ChangedConfiguration;
                }
                catch (Exception ex)
                {
                    result.Type = RepositoryResultType.WithError;
                    result.Exception = ex;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a card from store rows: the card itself, its free fields when it has a
        /// configuration header, its hour lines (main line first, then by start date and time) and
        /// its material lines. includeDeleted false drops lines marked Deleted. Any exception is
        /// handled and null is returned.
        /// </summary>
        public async Task<MainCard> GetMainCardFromDatabase(Guid jobDetailId, bool includeDeleted)
        {
            try
            {
                var dbResult = await GetDataSource().Connection.GetAsync<DBMainCard>(jobDetailId);

                List<DBFreeField> freeFields = null;
                if (dbResult.ConfigurationHeaderID != null)
                {
                    freeFields = await GetDataSource().Connection.Table<DBFreeField>()
                        .Where(f => f.ConfigurationHeaderID.Equals(dbResult.ConfigurationHeaderID))
                        .ToListAsync();
                }

                var hourLines = await GetDataSource().Connection.Table<DBHourLine>()
                 .Where(x => dbResult.JobHeaderID.Equals(x.JobHeader) && (jobDetailId.Equals(x.LineReference) || jobDetailId.Equals(x.Id)) && (includeDeleted || x.Status != (int)Status.Deleted))
                 .OrderByDescending(x => x.IsMainLine)
                 .ThenBy(x => x.StartDate)
                 .ThenBy(x => x.StartTime)
                 .ToListAsync();

                var materialLines = await GetDataSource().Connection.Table<DBMaterialLine>().Where(x => jobDetailId.Equals(x.LineReference) && (includeDeleted || x.Status != (int)Status.Deleted)).ToListAsync();

                return new MainCard(dbResult, hourLines, materialLines, freeFields);
            }
            catch (Exception ex)
            {
                await CyveTix.App.Helpers.Utilities.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Re-downloads every job in the list in local mode. Each card is first deleted from the
        /// working store even though its to-do row exists, then fetched with GetMainCard. On
        /// success the card's serial number description is copied onto the to-do row. Failed
        /// downloads are skipped, and the method always returns true.
        /// </summary>
        private async Task<bool> UpdateDataList(List<ToDoItem> result)
        {
            var index = 1;
            // create new list with data
            foreach (var item in result)
            {
                UpdateProgress?.Invoke(this, new ProgressEventArgs { Phase = ProgressEventArgs.ProgressPhase.DownloadWork, Index = index, Type = ProgressEventArgs.UpdateType.LineStart, ProgressMainText = item.RequestDescription, ProgressSubText = $"{index}/{result.Count}" });

                // first delete all re-download everything
                await DeleteMainCardFromDatabase(item.JobDetailId, true);

                // jump over when no internet
                var mainCard = await GetMainCard(item.JobDetailId, true, index);
                if (mainCard.Type == RepositoryResultType.Ok)
                {
                    var dbItem = await _sqlDataSource.Connection.GetAsync<DBTodoItem>(item.JobDetailId);
                    dbItem.SerialNumberDescription = mainCard.Data.SerialNumberDescription;
                    await _sqlDataSource.Connection.InsertOrReplaceAsync(dbItem);
                }

                UpdateProgress?.Invoke(this, new ProgressEventArgs { Index = index, Phase = ProgressEventArgs.ProgressPhase.DownloadWork, Type = ProgressEventArgs.UpdateType.LineDone, Percentage = (index - 1.0) / result.Count });
                index++;
            }
            return true;
        }

        /// <summary>
        /// Fetches all work with one RetrieveAll worklist call and rebuilds the local data. The
        /// to-do table is cleared first; jobs already in the conflict store get no new to-do row,
        /// though their card and lines are still written. Without a reply the table is left
        /// untouched. The requested group is then filtered from the store, and conflict jobs are
        /// removed. Exceptions from the worklist call are not caught here.
        /// </summary>
        public async Task<RepositoryResult<IEnumerable<ToDoItem>>> GetWorkList(GroupTypes groupType)
        {
            var result = new RepositoryResult<IEnumerable<ToDoItem>>();
            var online = !_settings.GetBoolValue("FieldServiceLocal");
            if ((online || IgnoreOnline) && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                var filter = "RetrieveAll";
                var input = $"{{ \"InputMessage\" : {{ }} }}";

                var svMainCards = await _fieldServiceDataSource.WorklistPostAsync<SVJobsData>(filter, input, CancellationTokenSource.Token);
                if (svMainCards != null)
                {
                    await _sqlDataSource.Connection.DeleteAllAsync<DBTodoItem>();

                    foreach (var work in svMainCards.Jobs.results)
                    {
                        if (await _conflictSqlDataSource.Connection.FindAsync<DBTodoItem>(work.JobDetailID) == null)
                        {
                            // Store job detail overview record to local DB
                            var todoItem = new DBTodoItem(work);
                            todoItem.LastUpdated = DateTime.Now;
                            await _sqlDataSource.Connection.InsertOrReplaceAsync(todoItem);
                        }

                        // Store main card record to DB
                        var jJobDetailData = work.JobDetails.results.FirstOrDefault(x => x.JobDetailID.Equals(work.JobDetailID));

                        if (jJobDetailData != null)
                        {
                            await GetDataSource().Connection.InsertOrReplaceAsync(new DBMainCard(work, jJobDetailData));

                            // The lines are cleared and stored again in one transaction, so that a card read
                            // from the database meanwhile (after a saved line) sees all old or all new lines.
                            await GetDataSource().Connection.RunInTransactionAsync(db =>
                            {
                                // First clear out existing lines local DB
                                // Hourlines
                                db.Execute("DELETE FROM DBHourLine WHERE JobHeader = ? AND LineReference = ?", work.JobHeaderID.ToString(), work.JobDetailID.ToString());
                                //Material
                                db.Execute("DELETE FROM DBMaterialLine WHERE JobHeader = ? AND LineReference = ?", work.JobHeaderID.ToString(), work.JobDetailID.ToString());

                                foreach (var line in work.JobDetails.results)
                                {
                                    // As in GetMainCard, "H" entries become hour lines and all
                                    // others become material lines. A failing insert is logged and
                                    // the rest of the transaction continues.
                                    if (line.EntryType.Equals("H"))
                                    {
                                        var hourline = new DBHourLine(line, work.JobHeaderID.ToString());
                                        try
                                        {
                                            db.InsertOrReplace(hourline);
                                        }
                                        catch (Exception ex)
                                        {
                                            Utilities.SendExceptionToAnalytics("Error when saving to database DBHourLine " + ex.Message);
                                        }
                                    }
                                    else
                                    {
                                        var materialLine = new DBMaterialLine(line, work.JobHeaderID.ToString());
                                        try
                                        {
                                            db.InsertOrReplace(materialLine);
                                        }
                                        catch (Exception ex)
                                        {
                                            Utilities.SendExceptionToAnalytics("Error when saving to database DBMaterialLine " + ex.Message);
                                        }
                                    }
                                }
                            });
                        }
                    }
                }
                result.Status = RepositoryResultStatus.Online;
            }
            else
            {
                result.Status = online ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
            }

            var query = _sqlDataSource.Connection.Table<DBTodoItem>().OrderBy(o => o.StartDate);

            List<DBTodoItem> list = null;

            var allToDoItems = await query.ToListAsync();

            // All runs the query again; the other groups filter the rows read above with the same
            // date rules as SynchronizeWorkForGroup.
            switch (groupType)
            {
                case GroupTypes.All:
                    list = await query.ToListAsync();
                    break;

                case GroupTypes.Today:
                    list = allToDoItems.Where(x => x.StartDate.Date == DateTime.Now.Date).ToList();

                    break;
                case GroupTypes.Tomorrow:
                    list = allToDoItems.Where(x => x.StartDate.Date == DateTime.Now.AddDays(1).Date).ToList();

                    break;
                case GroupTypes.YesterDay:
                    list = allToDoItems.Where(x => x.StartDate.Date == DateTime.Now.AddDays(-1).Date).ToList();

                    break;
                case GroupTypes.Older:
                    list = allToDoItems.Where(x => x.StartDate.Date < DateTime.Now.AddDays(-1).Date).ToList();

                    break;
                case GroupTypes.Future:
                    list = allToDoItems.Where(x => x.StartDate.Date > DateTime.Now.AddDays(1).Date).ToList();

                    break;
            }

            result.Data = await HandleToDoListResult(list, _conflictSqlDataSource);
            return result;
        }

        /// <summary>
        /// Requests the to-do list with a server-side date filter, stores it in the working store,
        /// then filters and returns it like GetWorkList. For All, Older and Future the whole to-do
        /// table is cleared before storing, so after an Older request only older jobs remain. The
        /// single-day groups add to the table without clearing it. Jobs in the conflict store are
        /// not stored. A failure sets Type WithError, but the stored list is still returned.
        /// </summary>
        private async Task<RepositoryResult<IEnumerable<ToDoItem>>> GetToDoList(GroupTypes groupType)
        {
            var result = new RepositoryResult<IEnumerable<ToDoItem>>();
            var online = !_settings.GetBoolValue("FieldServiceLocal");
            if ((online || IgnoreOnline) && Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    DateTime? day = null;
                    var query = "/services/calvetro.entity.rest.svc/SMSToDoList/?$orderby=StartDate,EndDate";

                    switch (groupType)
                    {
                        case GroupTypes.Today:
                        case GroupTypes.YesterDay:
                        case GroupTypes.Tomorrow:

                            if (groupType == GroupTypes.Today)
                            {
                                day = DateTime.Now;
                            }
                            else if (groupType == GroupTypes.Tomorrow)
                            {
                                day = DateTime.Now.AddDays(1);
                            }
                            else if (groupType == GroupTypes.YesterDay)
                            {
                                day = DateTime.Now.AddDays(-1);
                            }

                            // The day is sent as a range from 00:00:00 to 23:59:59 of its date,
                            // formatted yyyy-MM-dd. Older asks for starts before midnight at the
                            // start of D-1, and Future asks for starts after 23:59:59 on D+1.
                            query = $"{query}&$filter=StartDate ge datetime'{day.Value.Date.ToString("yyyy-MM-dd")}T00:00:00' and StartDate le datetime'{day.Value.Date.ToString("yyyy-MM-dd")}T23:59:59'";

                            break;
                        case GroupTypes.Older:
                            query = $"{query}&$filter=StartDate lt datetime'{DateTime.Now.AddDays(-1).Date.ToString("yyyy-MM-dd")}T00:00:00'";
                            break;

                        case GroupTypes.Future:
                            query = $"{query}&$filter=StartDate gt datetime'{DateTime.Now.AddDays(1).Date.ToString("yyyy-MM-dd")}T23:59:59'";
                            break;

                        default:
                            query = "/services/calvetro.entity.rest.svc/SMSToDoList/?$orderby=StartDate,EndDate";
                            break;
                    }

                    var svToDoItems = await _fieldServiceDataSource.GetListAsync<SVToDoItem>(query, CancellationTokenSource.Token);
                    if (svToDoItems != null)
                    {
                        if (!day.HasValue)
                        {
                            await _sqlDataSource.Connection.DeleteAllAsync<DBTodoItem>();
                        }

                        foreach (var data in svToDoItems)
                        {
                            if (await _conflictSqlDataSource.Connection.FindAsync<DBTodoItem>(data.JobDetailID) == null) {
                                if (day.HasValue)
                                {
                                    // Items returned for the requested day are checked again
                                    // against that calvetro date before they are stored.
                                    if (!data.StartDate.Date.Equals(day.Value.Date))
                                    {
                                        continue;
                                    }
                                }
                                var todoItem = new DBTodoItem(data);
                                todoItem.LastUpdated = DateTime.Now;

                                await _sqlDataSource.Connection.InsertOrReplaceAsync(todoItem);
                            }
                        }
                    }
                    result.Status = RepositoryResultStatus.Online;
                }
                catch (Exception ex)
                {
                    result.Type = RepositoryResultType.WithError;
                    result.Exception = ex;
                }
            }
            else
            {
                result.Status = online ? RepositoryResultStatus.NoConnection : RepositoryResultStatus.Local;
            }

            var tableQuery = _sqlDataSource.Connection.Table<DBTodoItem>().OrderBy(o => o.StartDate);

            List<DBTodoItem> list = null;

            var allToDoItems = await tableQuery.ToListAsync();

            switch (groupType)
            {
                case GroupTypes.All:
                    list = await tableQuery.ToListAsync();
                    break;

                case GroupTypes.Today:
                    list = allToDoItems.Where(x => x.StartDate.Date == DateTime.Now.Date).ToList();

                    break;
                case GroupTypes.Tomorrow:
                    list = allToDoItems.Where(x => x.StartDate.Date == DateTime.Now.AddDays(1).Date).ToList();

                    break;
                case GroupTypes.YesterDay:
                    list = allToDoItems.Where(x => x.StartDate.Date == DateTime.Now.AddDays(-1).Date).ToList();

                    break;
                case GroupTypes.Older:
                    list = allToDoItems.Where(x => x.StartDate.Date < DateTime.Now.AddDays(-1).Date).ToList();

                    break;
                case GroupTypes.Future:
                    list = allToDoItems.Where(x => x.StartDate.Date > DateTime.Now.AddDays(1).Date).ToList();

                    break;
            }

            result.Data = await HandleToDoListResult(list, _conflictSqlDataSource);
            return result;
        }

        /// <summary>
        /// Conflict mode redirects every card, line and free-field access made through this method
        /// to the conflict store. The to-do list, rating and sign rows use the working store
        /// directly.
        /// </summary>
        private ISqlDataSource GetDataSource()
        {
            if (_applicationInfo.IsConflictMode)
            {
                return _conflictSqlDataSource;
            }
            else
            {
                return _sqlDataSource;
            }
        }

        private static async Task<IEnumerable<ToDoItem>> HandleToDoListResult(List<DBTodoItem> list, IConflictSqlDataSource conflictSqlDataSource)
        {
            var todoList = new List<ToDoItem>();

            if (list != null)
            {
                foreach (var data in list)
                {
                    DBTodoItem conflictItem = null;

                    if (conflictSqlDataSource != null)
                    {
                        conflictItem = (conflictSqlDataSource == null) ? null : await conflictSqlDataSource.Connection.FindAsync<DBTodoItem>(data.JobDetailID);
                    }

                    // check if more items are in database with same job detail id then don't add todo.

                    if (conflictItem == null)
                    {
                        var todoItem = new ToDoItem(data);
                        todoList.Add(todoItem);
                    }
                }
            }

            return todoList;
        }

        /// <summary>
        /// Removes a job's card, configuration header, lines and offline photos from the working
        /// store, whatever the conflict mode. Unless alsoWhenNotInList is set, it does so only when
        /// the job is no longer in the to-do list, so cards still listed keep their pending
        /// changes. Any failure is handled and ends the deletion at that point.
        /// </summary>
        public async Task DeleteMainCardFromDatabase(Guid jobDetailID, bool alsoWhenNotInList = false)
        {
            try
            {
                var jobDetail = await _sqlDataSource.Connection.FindAsync<DBTodoItem>(jobDetailID);

                // only delete when jobdetail not in to do list
                if (alsoWhenNotInList || jobDetail == null)
                {
                    var mainCard = await _sqlDataSource.Connection.GetAsync<DBMainCard>(jobDetailID);

                    await _sqlDataSource.Connection.DeleteAsync<DBMainCard>(mainCard.JobDetailID);

                    var configurationHeader = await _sqlDataSource.Connection.FindAsync<DBConfigurationHeader>(mainCard.ConfigurationHeaderID);
                    if (configurationHeader != null)
                    {
                        await _sqlDataSource.Connection.DeleteAsync<DBConfigurationHeader>(configurationHeader.ConfigurationHeader);
                    }

                    var hourLines = await _sqlDataSource.Connection.Table<DBHourLine>()
                        .Where(x => mainCard.JobHeaderID.Equals(x.JobHeader) && (jobDetailID.Equals(x.LineReference) || jobDetailID.Equals(x.Id)))
                        .OrderByDescending(x => x.IsMainLine)
                        .ThenBy(x => x.StartDate)
                        .ThenBy(x => x.StartTime)
                        .ToListAsync();

                    // The material-line query is started here and awaited only after the hour
                    // lines are deleted.
                    var materialLines = _sqlDataSource.Connection.Table<DBMaterialLine>().Where(x => jobDetailID.Equals(x.LineReference)).ToListAsync();

                    foreach (var hourLine in hourLines)
                    {
                        await _sqlDataSource.Connection.DeleteAsync(hourLine);
                    }

                    foreach (var materialLine in await materialLines)
                    {
                        await _sqlDataSource.Connection.DeleteAsync(materialLine);
                    }
                    // Only documents with TypeName OfflinePhoto under the job header are deleted
                    // here, whereas Move carries every document of the header.
                    var documents = await _sqlDataSource.Connection.QueryAsync<DBDocument>("SELECT * FROM DBDocument WHERE JobHeader = ? AND TypeName = ?", mainCard.JobHeaderID, "OfflinePhoto");

                    foreach (var doc in documents)
                    {
                        await _sqlDataSource.Connection.DeleteAsync(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                await CyveTix.App.Helpers.Utilities.HandleException(ex);
            }
        }

        /// <summary>
        /// Moves a job between the two stores, with its to-do row, card, configuration header,
        /// lines and documents. Each row is written to the destination before it is deleted from
        /// the source. Moving to conflicts adds the given errors; moving back deletes the job's
        /// errors. The first call for a signing group also moves the other jobs of that group and
        /// the shared sign data.
        /// </summary>
        private async Task Move(Guid jobDetailID, List<DBError> errors, bool toConflicts, bool fromRelatedSignList = false)
        {
            ISqlDataSource destination;
            if (toConflicts)
            {
                destination = _conflictSqlDataSource;
            }
            else
            {
                destination = _sqlDataSource;
            }

            ISqlDataSource source;
            if (toConflicts)
            {
                source = _sqlDataSource;
            }
            else
            {
                source = _conflictSqlDataSource;
            }

            // A job already in the destination is left alone: a second MoveToConflicts for the
            // same job returns here, and its new errors are dropped. This also stops the recursive
            // calls for a signing group from moving a job twice.
            var exist = await destination.Connection.FindAsync<DBTodoItem>(jobDetailID);

            if (exist != null)
            {
                return;
            }

            var todoItem = await source.Connection.GetAsync<DBTodoItem>(jobDetailID);
            await destination.Connection.InsertOrReplaceAsync(todoItem);
            await source.Connection.DeleteAsync<DBTodoItem>(todoItem.JobDetailID);

            var mainCard = await source.Connection.GetAsync<DBMainCard>(jobDetailID);
            await destination.Connection.InsertOrReplaceAsync(mainCard);
            await source.Connection.DeleteAsync<DBMainCard>(mainCard.JobDetailID);

            // A missing or failing configuration header is ignored, so the rest of the job still
            // moves.
            try
            {
                var configurationHeader = await source.Connection.FindAsync<DBConfigurationHeader>(mainCard.ConfigurationHeaderID);
                if (configurationHeader != null)
                {
                    await destination.Connection.InsertOrReplaceAsync(configurationHeader);
                    await source.Connection.DeleteAsync<DBConfigurationHeader>(configurationHeader.ConfigurationHeader);
                }
            }
            catch (Exception)
            {
            }
            var hourLines = await source.Connection.Table<DBHourLine>()
                .Where(x => mainCard.JobHeaderID.Equals(x.JobHeader) && (jobDetailID.Equals(x.LineReference) || jobDetailID.Equals(x.Id)))
                .OrderByDescending(x => x.IsMainLine)
                .ThenBy(x => x.StartDate)
                .ThenBy(x => x.StartTime)
                .ToListAsync();

            var materialLines = source.Connection.Table<DBMaterialLine>().Where(x => jobDetailID.Equals(x.LineReference)).ToListAsync();

            foreach (var hourLine in hourLines)
            {
                await destination.Connection.InsertOrReplaceAsync(hourLine);
                await source.Connection.DeleteAsync(hourLine);
            }

            foreach (var materialLine in await materialLines)
            {
                await destination.Connection.InsertOrReplaceAsync(materialLine);
                await source.Connection.DeleteAsync(materialLine);
            }

            if (toConflicts)
            {
                if (errors != null && errors.Count > 0)
                {
                    foreach (var error in errors)
                    {
                        // Errors are appended with InsertAsync, so each DBError becomes a new row.
                        await destination.Connection.InsertAsync(error);
                    }
                }
            }
            else
            {
                // Moving back to the list deletes the errors from the conflict store, which is
                // where Move stores them.
                await _conflictSqlDataSource.Connection.ExecuteAsync("DELETE FROM DBError WHERE JobDetailID = ? ", jobDetailID);
            }

            // Documents are matched by job header, so every document of that header moves with the
            // job.
            var documents = await source.Connection.QueryAsync<DBDocument>("SELECT * FROM DBDocument WHERE JobHeader = ?", mainCard.JobHeaderID);

            foreach (var doc in documents)
            {
                await destination.Connection.InsertOrReplaceAsync(doc);
                await source.Connection.DeleteAsync(doc);
            }

            if (!fromRelatedSignList)
            {
                if (mainCard.SignIdentifier != null)
                {
                    // Related cards are looked up in the source store. Each other job of the group
                    // moves in the same direction with an OtherJobInSigning error and
                    // fromRelatedSignList true, so it neither walks the group again nor moves the
                    // sign data. That error is kept only when moving to conflicts.
                    var relatedMainCards = await source.Connection.QueryAsync<DBMainCard>("SELECT * FROM DBMainCard WHERE SignIdentifier =?", mainCard.SignIdentifier);
                    if (relatedMainCards != null && relatedMainCards.Count > 0)
                    {
                        foreach (var relatedMainCard in relatedMainCards)
                        {
                            if (!relatedMainCard.JobDetailID.Equals(jobDetailID))
                            {
                                var errorList = new List<DBError>();
                                var error = new DBError { JobDetailID = relatedMainCard.JobDetailID, Description = "Other job within same Signing failed", ReasonType = (int)ErrorReasonType.OtherJobInSigning, ClassificationType = (int)ErrorClassificationType.MainCardGeneral };
                                errorList.Add(error);
                                await Move(relatedMainCard.JobDetailID, errorList, toConflicts, true);
                            }
                        }
                    }

                    // The shared sign data moves once, with the job that started the move.
                    var signData = await source.Connection.FindAsync<DBSignData>(mainCard.SignIdentifier);
                    if (signData != null)
                    {
                        await destination.Connection.InsertOrReplaceAsync(signData);
                        await source.Connection.DeleteAsync(signData);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a failed result into a DBError: WithValidationError gives reason Validation, and
        /// any other type gives reason General. The message of the result's exception becomes the
        /// description, or null when there is none. lineNumber is 0 for errors not tied to a line.
        /// </summary>
        private DBError ErrorBasedOnRepositoryResult<T>(RepositoryResult<T> result, ErrorClassificationType classificationType, Guid jobDetailId, Guid? jobLineIdentifier, int lineNumber = 0)
        {
            if (result.Type == RepositoryResultType.WithValidationError)
            {
                return new DBError { ClassificationType = (int)classificationType, ReasonType = (int)ErrorReasonType.Validation, JobDetailID = jobDetailId, JobLineIdentifier = jobLineIdentifier, Description = result.Exception?.Message, LineNumber = lineNumber };
            }
            else
            {
                return new DBError { ClassificationType = (int)classificationType, ReasonType = (int)ErrorReasonType.General, JobDetailID = jobDetailId, JobLineIdentifier = jobLineIdentifier, Description = result.Exception?.Message, LineNumber = lineNumber };
            }
        }

        /// <summary>
        /// Sends every card of a failed signing to the conflict store with a SigningFailed error,
        /// then moves the sign data itself. Each Move gets fromRelatedSignList true, so no card
        /// walks the group again and the sign data moves only here. With an exception the
        /// description reads "Signing failed: " followed by its message; without one, just "Signing
        /// failed".
        /// </summary>
        private async Task MoveSignList(Guid signIdentifier, Exception exception)
        {
            var destination = _conflictSqlDataSource;
            var source = _sqlDataSource;
            var relatedMainCards = await source.Connection.QueryAsync<DBMainCard>("SELECT * FROM DBMainCard WHERE SignIdentifier =?", signIdentifier);
            if (relatedMainCards != null && relatedMainCards.Count > 0)
            {
                foreach (var relatedMainCard in relatedMainCards)
                {
                    var errorList = new List<DBError>();
                    var error = new DBError();
                    if (exception != null)
                    {
                        error.Description = "Signing failed: " + exception.Message;
                    }
                    else
                    {
                        error.Description = "Signing failed";
                    }
                    error.JobDetailID = relatedMainCard.JobDetailID;
                    error.ReasonType = (int)ErrorReasonType.SigningFailed;
                    error.ClassificationType = (int)ErrorClassificationType.MainCardGeneral;
                    errorList.Add(error);
                    await Move(relatedMainCard.JobDetailID, errorList, true, true);
                }
            }

            var signData = await source.Connection.FindAsync<DBSignData>(signIdentifier);
            if (signData != null)
            {
                await destination.Connection.InsertOrReplaceAsync(signData);
                await source.Connection.DeleteAsync(signData);
            }
        }

        #endregion Private Methods
    }
}
