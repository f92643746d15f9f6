/*
 * Asynchronous data access for hour entries and capacity planning, built on IBaseRepository.
 * Realizing a request's hours can be done with or without a new duration, optionally carrying
 * properties from a previous step and a flag to clear the planned duration. Other calls count and
 * list overdue items and return hour entry, schedule, capacity and public holiday data for a date
 * range or a single date.
 */
using CyveTix.Repositories;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorveDor.Request.HourEntry.DataModels;

namespace TorveDor.Request.HourEntry.Repositories
{
    public interface IHourEntryRepository : IBaseRepository
    {
        Task<RealizeResult> Realize(Guid requestID, List<IRequestProperty> previousStepProps = null, bool clearPlannedDuration = false);
        Task<RealizeResult> RealizeWithNewDuration(Guid requestID, double? duration, List<IRequestProperty> previousStepProps = null, bool clearPlannedDuration = false);
        Task<int> CountOverdueItems();
        Task<List<CapacityPlanningListItem>> GetCapacityOverdue();
        Task<List<HourEntryListItem>> GetOverdue();
        Task<List<HourEntryListItem>> GetWeekOverView(DateTime startDate, DateTime endDate);
        Task<List<HourEntryListItem>> GetSurveyHourEntries(DateTime startDate, DateTime endDate, string projectID, Guid? accountID);
        Task<List<ScheduleHoursListItem>> GetScheduleHours(DateTime startDate, DateTime endDate);
        Task<CapacitySummaryItem> GetCapacitySummary(DateTime startDate, DateTime endDate);
        Task<List<CapacityPlanningListItem>> GetCapacityWeekOverView(DateTime startDate, DateTime endDate, bool isNext);
        /// <summary>
        /// Takes one date rather than a range; personId is optional and null by default.
        /// </summary>
        Task<List<PublicHolidayData>> GetPublicHoliday(DateTime date, int? personId = null);
    }
}
