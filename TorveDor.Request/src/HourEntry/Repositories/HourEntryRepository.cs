/*
 * Reads hour-entry and capacity-planning lists from the calvetro REST services and copies each
 * returned data row into a model list item. It also drives the realize step of an hour-entry
 * request through IRequestRepository. Realizing loads the request, caches it, picks the action
 * named after the current stage and fills the realized hours, either from a given duration or from
 * the planned hours. It stops early with a mandatory-fields result while hour or remark fields are
 * empty, and submits a draft before running the chosen action. Settings read in the constructor
 * shape the summary request body and filter the hour-entry lists, and the weekly capacity query
 * keeps a paging token between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Request.HourEntry.DataModels;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Action = TorveDor.Request.Models.Action;
using static TorveDor.Request.Helpers.RequestTools;
using TorveDor.Request.Constants;
using TorveDor.Request.Helpers;

namespace TorveDor.Request.HourEntry.Repositories
{
    using Request = TorveDor.Request.Models.Request;

    /// <summary>
    /// Outcome of a realize call: the request as last loaded or returned by an action, the action
    /// picked from its current stage, and whether it succeeded or stopped on empty mandatory
    /// fields.
    /// </summary>
    public class RealizeResult
    {
        public enum RealizeResultType
        {
            RealizeResultTypeSuccess,
            RealizeResultTypeMandatoryFields,
            RealizeResultTypeFailed
        }

        public Request Request { get; set; }
        public Action Action { get; set; }    
        public RealizeResultType ResultType { get; set; }
    }

    public partial class HourEntryRepository : BaseRepository, IHourEntryRepository
    {
        private readonly IRequestRepository _requestRepository;
        private readonly IApplicationInfo _appInfo;
        /// <summary>
        /// Status id of a draft; such a request gets a "Submit" action before the realize action
        /// runs.
        /// </summary>
        private const int DRAFT_STATUS = 5;
        /// <summary>
        /// Days ahead of now within which open entries (status 0) are listed; 0 turns this cut-off
        /// off, see ConvertToHourEntryListFromData.
        /// </summary>
        private int NumberOfDays {get; set;}
        /// <summary>
        /// Null when the setting is missing or empty; then no row compares equal to it, so every
        /// row is handled as a non-vacation row.
        /// </summary>
        private readonly int? _vacationRequestType;
        /// <summary>
        /// Sent as RequestType in the capacity summary body; when null, the body holds an empty
        /// string for it.
        /// </summary>
        private readonly int? _capacityRequestType;

        private readonly ISynergyDataSource _dataSource;

        /// <summary>
        /// Each request-type setting is read once here: a missing or empty value leaves its field
        /// null, and a non-numeric value makes int.Parse throw a FormatException.
        /// </summary>
        public HourEntryRepository(ISynergyDataSource dataSource, IRequestRepository requestRepository, IApplicationInfo appInfo)
        {
            _requestRepository = requestRepository;
            _dataSource = dataSource;
            _appInfo = appInfo;
            if (appInfo.SynergySettings["CapacityPlanningRequestType"].Value != null && !string.IsNullOrEmpty(appInfo.SynergySettings["CapacityPlanningRequestType"].Value.ToString()))
            {
                _capacityRequestType = int.Parse(appInfo.SynergySettings["CapacityPlanningRequestType"].Value.ToString());
            }
            if (appInfo.SynergySettings["VacationRequestType"].Value != null && !string.IsNullOrEmpty(appInfo.SynergySettings["VacationRequestType"].Value.ToString()))
            {
                _vacationRequestType = int.Parse(appInfo.SynergySettings["VacationRequestType"].Value.ToString());
            }
		    NumberOfDays = appInfo.ServerInfo.PSANumberOfDays;
        }
        
        /// <summary>
        /// Realizes with the hours taken from planning, by passing no duration to
        /// RealizeWithNewDuration.
        /// </summary>
        public async Task<RealizeResult> Realize(Guid requestId, List<IRequestProperty> previousStepProps, bool clearPlannedDuration = false)
        {
            return await RealizeWithNewDuration(requestId, null, previousStepProps, clearPlannedDuration);
        }

        /// <summary>
        /// Loads and caches the request, fills the realized hours, and runs the action named after
        /// the current stage. It returns a mandatory-fields result instead when hour or remark
        /// fields are still empty, either before or after a draft is submitted.
        /// </summary>
        public async Task<RealizeResult> RealizeWithNewDuration(Guid requestId, double? duration, List<IRequestProperty> previousStepProps, bool clearPlannedDuration = false)
        {
            var request = await _requestRepository.GetRequest(requestId);
            RequestCache.SetRequest(request);
            // The action is chosen before any property changes; it is null when no action name
            // equals the current stage name.
            var action = DetermineNextAction(request);
            List<IRequestProperty> fields = new List<IRequestProperty>();
            if (duration.HasValue) 
			{
                // A given duration becomes both the realized hours and the realized quantity;
                // every request property is then sent with the action.
                RealizeWithNewDuration(request, duration.Value);
				fields = request.RequestProperties;
            }
            else
            {
                // Without a duration, the previous step's values are merged in and the planned
                // hours are used as the realized hours.
                fields = RealizeAccordingPlanning(request, previousStepProps, clearPlannedDuration);
			}
            // Nothing is sent to the server while the count is above zero; the caller gets the
            // request back to complete it.
            if(CountEmptyMandatoryFields(request) > 0)
            {
                return new RealizeResult(){
                    Request = request,
                    ResultType = RealizeResult.RealizeResultType.RealizeResultTypeMandatoryFields,
                    Action = action
                };
            }
            // A draft is submitted first with all its current properties. The returned request is
            // cached again and the action is picked again, because the stage has changed, and the
            // mandatory check repeats on it.
            if(request.StatusId == DRAFT_STATUS)
            {
                request = await _requestRepository.DoAction(requestId, "Submit", null, request.RequestProperties);
                RequestCache.SetRequest(request);
                action = DetermineNextAction(request);
                if(CountEmptyMandatoryFields(request) > 0)
                {
                    return new RealizeResult(){
                        Request = request,
                        ResultType = RealizeResult.RealizeResultType.RealizeResultTypeMandatoryFields,
                        Action = action
                    };
                }
            }

            // fields still refers to the property list of the request loaded at the start, not to
            // the list of a request returned by Submit.
            var updatedRequest = await _requestRepository.DoAction(requestId, action.Name, null, fields);
            
            return new RealizeResult(){
                Request = updatedRequest,
                ResultType = RealizeResult.RealizeResultType.RealizeResultTypeSuccess,
                Action = action
            };
        }

        /// <summary>
        /// Adds the row counts of the hour and capacity overdue lists. The hour rows are not passed
        /// through ConvertToHourEntryListFromData here, so vacation rows and rows past the day
        /// cut-off are counted as well, and the total can exceed what GetOverdue and
        /// GetCapacityOverdue return.
        /// </summary>
        public async Task<int> CountOverdueItems()
        {
            var count = 0;
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/PSAHourOverdue");
            var data = await _dataSource.GetListAsync<CapacityPlanningListItemData>(builder.Build(), CancellationTokenSource.Token);
            count = data.Count();
            builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/PSACapacityOverdue");
            data = await _dataSource.GetListAsync<CapacityPlanningListItemData>(builder.Build(), CancellationTokenSource.Token);
            count += data.Count();
            return count;
        }

        /// <summary>
        /// Capacity rows past their period, sorted by end date and then start date, with no further
        /// filtering.
        /// </summary>
        public async Task<List<CapacityPlanningListItem>> GetCapacityOverdue()
        {            
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/PSACapacityOverdue");
            builder.OrderBy = "EndDate,StartDate";
            var data = await _dataSource.GetListAsync<CapacityPlanningListItemData>(builder.Build(), CancellationTokenSource.Token);
            return ConvertToCapacityListFromData(data);
        }

        /// <summary>
        /// Overdue hour rows sorted by end date and then start date, then filtered by the vacation
        /// and day cut-off rules of ConvertToHourEntryListFromData.
        /// </summary>
        public async Task<List<HourEntryListItem>> GetOverdue()
        {            
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/PSAHourOverdue");
            builder.OrderBy = "EndDate,StartDate";
            var data = await _dataSource.GetListAsync<HourEntryListItemData>(builder.Build(), CancellationTokenSource.Token);
            return ConvertToHourEntryListFromData(data);
        }

        /// <summary>
        /// The two date filters are joined with "and"; the comparison each one applies is set by
        /// DateFilter. Results pass through the same vacation and day cut-off rules as GetOverdue.
        /// </summary>
        public async Task<List<HourEntryListItem>> GetWeekOverView(DateTime startDate, DateTime endDate)
        {
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/PSAHourWeekOverview")
            {
                Filters = new List<IFilter> {
                    new DateFilter(nameof(HourEntryListItem.StartDate), startDate),
                    new DateFilter("and", nameof(HourEntryListItem.EndDate), endDate)
                }
            };
            var data = await _dataSource.GetListAsync<HourEntryListItemData>(builder.Build(), CancellationTokenSource.Token);
            return ConvertToHourEntryListFromData(data);
        }

        public async Task<List<HourEntryListItem>> GetSurveyHourEntries(DateTime startDate, DateTime endDate, string projectID, Guid? accountID)
        {
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/PSAHourWeekOverview")
            {
                Filters = new List<IFilter> {
                    new DateFilter(nameof(HourEntryListItem.StartDate), startDate),
                    new DateFilter("and", nameof(HourEntryListItem.EndDate), endDate),
                    new IntegerFilter("and", "Status", 0)
                }
            };

            // Filter on account or project - whichever value was not null.
            if (accountID.HasValue)
            {
                // When both an account and a project are given, both filters are added, so a row
                // has to match the account and the project.
                builder.Filters.Add(new GuidFilter("and", nameof(HourEntryListItem.AccountID), accountID.Value));
            }
            if (projectID != null)
            {
                builder.Filters.Add(new StringFilter("and", nameof(HourEntryListItem.ProjectId), projectID));
            }
            
            var data = await _dataSource.GetListAsync<HourEntryListItemData>(builder.Build(), CancellationTokenSource.Token);
            return ConvertToHourEntryListFromData(data);
        }

        /// <summary>
        /// Schedule totals in the given range, one ScheduleHoursListItem for each returned row.
        /// </summary>
        public async Task<List<ScheduleHoursListItem>> GetScheduleHours(DateTime startDate, DateTime endDate)
        {
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/PSAScheduleHours")
            {
                Filters = new List<IFilter> {
                    new DateFilter(nameof(ScheduleHoursListItem.StartDate), startDate),
                    new DateFilter("and", nameof(ScheduleHoursListItem.EndDate), endDate)
                }
            };
            var data = await _dataSource.GetListAsync<ScheduleHoursListItemData>(builder.Build(), CancellationTokenSource.Token);
            return ConvertToScheduleHourListFromData(data);
        }

        public async Task<CapacitySummaryItem> GetCapacitySummary(DateTime startDate, DateTime endDate)
        {
            // Asks the process action for hour totals of the configured capacity request type. The
            // body is JSON with single quotes, and both dates are sent as yyyy-MM-dd, so the time
            // of day is dropped.
            var builder = new EndpointBuilder("/services/calvetro.action.rest.svc/PSA_GetHours_Process");
            var bodyRequest =
                $"{{ 'InputMessage': {{ 'RequestType':'{_capacityRequestType}', 'StartDate':'{startDate.ToString("yyyy-MM-dd")}', 'EndDate':'{endDate.ToString("yyyy-MM-dd")}'}} }}";

            // A null action result gives a null summary.
            var data = await _dataSource.ActionPostAsync<CapacitySummaryData>(builder.Build(), bodyRequest, CancellationTokenSource.Token);
            return ConvertToCapacitySummaryFromData(data);
        }

        /// <summary>
        /// Paging token shared by all GetCapacityWeekOverView calls on this instance; it holds the
        /// data source's SkipToken from the most recent fetch.
        /// </summary>
        private string _skipToken = null;

        /// <summary>
        /// Returns capacity rows in pages of 20, sorted by end date. isNext false starts again at
        /// the first page, and true continues from the token of the previous call, whatever range
        /// that call used.
        /// </summary>
        public async Task<List<CapacityPlanningListItem>> GetCapacityWeekOverView(DateTime startDate, DateTime endDate, bool isNext)
        {
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/PSACapacityWeekOverview")
            {
                OrderBy = "EndDate",
                Filters = new List<IFilter> {
                    new DateFilter(nameof(CapacityPlanningListItem.StartDate), startDate),
                    new DateFilter("and", nameof(CapacityPlanningListItem.EndDate), endDate),
                },
                Top = 20,
                SkipToken = isNext ? _skipToken : string.Empty
            };

            var data = await _dataSource.GetListAsync<CapacityPlanningListItemData>(builder.Build(), CancellationTokenSource.Token);
            // The token is stored after each fetch so that the next call with isNext true reads
            // the following page.
            _skipToken = this._dataSource.SkipToken;
            return ConvertToCapacityListFromData(data);
        }

        public async Task<List<PublicHolidayData>> GetPublicHoliday(DateTime date, int? personId)
        {
            // Servers before version 268 get no request and an empty list.
            if(_appInfo.ServerVersion >= 268)
            {
                try
                {
                    var filter = "";
                    if(personId.HasValue)
                    {
                        // For a personId of 12 the body ends in ",'UserID' : 12 } }" after the
                        // four-digit year of date; without one only the year is sent.
                        filter = $",'UserID' : {personId}";
                    }
                    var bodyRequest = "{ 'InputMessage': { 'Year':'" + date.ToString("yyyy") + $"' {filter} }} }}";
                    return await _dataSource.ActionPostListAsync<PublicHolidayData>("/services/calvetro.action.rest.svc/GetPublicHolidays_Process", bodyRequest, CancellationTokenSource.Token);
                }
                catch(Exception)
                {
                    // Any failure of the call gives an empty list instead of an exception.
                    return new List<PublicHolidayData>();
                }
            }
            else
            {
                return new List<PublicHolidayData>();
            }
           
        }

        /// <summary>
        /// Returns the first action whose name equals the current stage name exactly
        /// (case-sensitive), or null when there is none.
        /// </summary>
        private Action DetermineNextAction(Request request)
        {
            foreach (var action in request.Actions)
            {
                if (request.CurrentStage.Name.Equals(action.Name))
                {
                    return action;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets DurationInHourRealized and QuantityRealized both to duration, so 7.5 hours gives
        /// 7.5 for each. A missing property is added as a Double; a property with the same name but
        /// of another type does not match the cast, so a second one is added.
        /// </summary>
        private void RealizeWithNewDuration(Request request, double duration)
        {
            var durationInHour =
                request.RequestProperties.FirstOrDefault(p => p.Name.Equals("DurationInHourRealized")) as RequestProperty<double?>;
            if (durationInHour == null) 
            {
                durationInHour = new RequestProperty<double?>
                {
                    Name = "DurationInHourRealized",
                    DataType = DataType.Double
                };
                request.RequestProperties.Add(durationInHour);
            }

            durationInHour.Value = duration;

            var quantity = request.RequestProperties.FirstOrDefault(p => p.Name.Equals("QuantityRealized")) as RequestProperty<double?>;
            if (quantity == null)
            {
                quantity = new RequestProperty<double?>
                {
                    Name = "QuantityRealized",
                    DataType = DataType.Double
                };
                request.RequestProperties.Add(quantity);
            }
            quantity.Value = duration;
        }

        /// <summary>
        /// Counts only empty mandatory hour fields, plus the two remark fields.
        /// </summary>
        /// <summary>
        /// Realizes the entry as it was planned: the values of the previous step replace the
        /// request's own, and the planned hours become the realized hours unless realized hours
        /// were already given (none or 0 is not given). Returns the fields to send with the realize step.
        /// </summary>
        private List<IRequestProperty> RealizeAccordingPlanning(Request request, List<IRequestProperty> previousStepProps, bool clearPlannedDuration)
        {
            // A null list counts as empty, and null entries are skipped.
            foreach (var property in previousStepProps ?? new List<IRequestProperty>())
            {
                if (property == null)
                {
                    continue;
                }

                // Names are matched without case, and the previous step's object takes the place
                // of the request's own entry.
                var index = request.RequestProperties.FindIndex(p => p.Name.Equals(property.Name, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    request.RequestProperties[index] = property;
                }
                else
                {
                    request.RequestProperties.Add(property);
                }
            }

            var planned = request.RequestProperties.FirstOrDefault(p => "DurationInHour".Equals(p.Name, StringComparison.OrdinalIgnoreCase)) as RequestProperty<double?>;
            var realized = request.RequestProperties.FirstOrDefault(p => "DurationInHourRealized".Equals(p.Name, StringComparison.OrdinalIgnoreCase)) as RequestProperty<double?>;
            // Realized hours count as given only when present and not 0. With 8 planned hours and
            // realized 0 or absent, both realized fields become 8; with 3 realized hours they stay
            // at 3.
            if ((realized?.Value ?? 0) == 0 && planned?.Value != null)
            {
                RealizeWithNewDuration(request, planned.Value.Value);
            }

            // Planned hours are cleared only after they have been copied, so the copy above still
            // sees the planned value.
            if (clearPlannedDuration && planned != null)
            {
                planned.Value = null;
            }

            // This is the request's own list, so the changes above are already on the request as
            // well.
            return request.RequestProperties;
        }

        /// <summary>
        /// Only the result being above zero matters to callers. Both remark checks sit inside the
        /// loop, so each one runs once per property: an empty mandatory request remark on a request
        /// with 5 properties adds 5, and a request without properties gives 0.
        /// </summary>
        private static int CountEmptyMandatoryFields(Request currentRequest)
        {
            var i = 0;

            // Check for missing planning information
            if (currentRequest != null)
            {
                foreach (var requestProperty in currentRequest.RequestProperties)
                {
                    if (RequestPropertyIsEmptyMandatory(requestProperty))
                    {
                        if ("DurationInHour".Equals(requestProperty.Name, StringComparison.OrdinalIgnoreCase) ||
                            "DurationInHourRealized".Equals(requestProperty.Name, StringComparison.OrdinalIgnoreCase) ||
                            "QuantityRealized".Equals(requestProperty.Name, StringComparison.OrdinalIgnoreCase))
                            i++;
                    }

                    if (RequestPropertyIsEmptyMandatory(currentRequest.RequestRemarks))
                    {
                        i++;
                    }

                    if (RequestPropertyIsEmptyMandatory(currentRequest.WorkflowRemarks))
                    {
                        i++;
                    }
                }
            }
            return i;
        }

        /// <summary>
        /// A null list gives an empty list; otherwise there is one item per row, with each field
        /// copied unchanged.
        /// </summary>
        private List<CapacityPlanningListItem> ConvertToCapacityListFromData(List<CapacityPlanningListItemData> data)
        {
            var list = new List<CapacityPlanningListItem>();

            if (data != null)
            { 
                foreach (var item in data)
                {
                    var listItem = new CapacityPlanningListItem();
                    listItem.AccountId = item.AccountID;
                    listItem.AccountName = item.AccountName;
                    listItem.Description = item.Description;
                    listItem.EndDate = item.EndDate;
                    listItem.PlannedHours = item.PlannedHours;
                    listItem.ProjectId = item.ProjectID;
                    listItem.ProjectName = item.ProjectName;
                    listItem.RealizedHours = item.RealizedHours;
                    listItem.RemainingHours = item.RemainingHours;
                    listItem.RequestId = item.RequestID;
                    listItem.RequestNumber = item.RequestNumber;
                    listItem.StartDate = item.StartDate;
                    listItem.Status = item.Status;
                    listItem.DeliverableCode = item.DeliverableCode;
                    listItem.WBSLine = item.WBSLine;
                    listItem.Activity = item.Activity;

                    list.Add(listItem);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns null when the action gave no data.
        /// </summary>
        private CapacitySummaryItem ConvertToCapacitySummaryFromData(CapacitySummaryData item)
        {
            if (item != null)
            {
                return new CapacitySummaryItem
                {
                    RealizedHours = item.RealizedHours,
                    RemainingHours = item.RemainingHours,
                    PlannedHours = item.PlannedHours,
                    RequestType = item.RequestType
                };
            }

            return null;
        }

        /// <summary>
        /// Non-vacation rows with status 0 are kept only when NumberOfDays is 0, or when it is
        /// positive and the start lies within that many days from now. For example, with 14 days a
        /// row starting in 3 days is kept and one starting in 20 days is dropped. Rows with any
        /// other status are always kept, and vacation rows are kept only when their duration is 0
        /// or less.
        /// </summary>
        private List<HourEntryListItem> ConvertToHourEntryListFromData(List<HourEntryListItemData> data)
        {
            var list = new List<HourEntryListItem>();
            
            if (data != null)
            {
                foreach (var item in data)
                {
                    if(item.RequestType != _vacationRequestType)
                    {
                        if(NumberOfDays != 0 && item.Status == 0)
                        {
							// A negative NumberOfDays drops every open row, and so does a null
							// StartDate, because the lifted comparison is then false.
							if(NumberOfDays > 0 && item.StartDate < DateTime.Now.Add(new TimeSpan(NumberOfDays, 0,0,0)))
							{
                                var listItem = FillListItem(item);
                                list.Add(listItem);
                            }
                        }
                        else
                        {
                            var listItem = FillListItem(item);
                            list.Add(listItem);
                        }
                    }
                    else if (item.RequestType == _vacationRequestType && item.Duration <= 0)
                    {
                        var listItem = FillListItem(item);
                        list.Add(listItem);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Copies one data row into a list item; IsNonProject is true when Section is 1.
        /// </summary>
        private HourEntryListItem FillListItem(HourEntryListItemData item)
        {
            var listItem =  new HourEntryListItem
            {
                RequestID = item.RequestID,
                AccountID = item.AccountID,
                AccountName = item.AccountName,
                Description = item.Description,
                StartDate = item.StartDate,
                EndDate = item.EndDate,
                RequestNumber = item.RequestNumber,
                RequestType = item.RequestType,
                RequestTypeDescription = item.RequestTypeDesc,
                Duration = item.Duration,
                Status = item.Status,
                Section = item.Section,
                IsNonProject = (item.Section == 1),
                ProjectName = item.ProjectName,
                ProjectId = item.ProjectID
            };

            return listItem;
        }

        /// <summary>
        /// A null list gives an empty list; otherwise there is one item per row with its dates and
        /// totals copied.
        /// </summary>
        private List<ScheduleHoursListItem> ConvertToScheduleHourListFromData(List<ScheduleHoursListItemData> data)
        {
            var list = new List<ScheduleHoursListItem>();

            if (data != null)
            {
                foreach (var item in data)
                {
                    var listItem = new ScheduleHoursListItem();
                    listItem.StartDate = item.StartDate;
                    listItem.EndDate = item.EndDate;
                    listItem.TotalPlanned = item.TotalPlanned;
                    listItem.TotalRealized = item.TotalRealized;
                    listItem.TotalSchedule = item.TotalSchedule;

                    list.Add(listItem);
                }
            }

            return list;
        }
    }
}
