/*
 * Turns calendar windows into one filtered, ordered query on the CalendarList entity set and maps
 * the rows to CalendarListItem. Each public method reduces its arguments to a start instant, an
 * end instant and an optional person, then calls GetItems. GetItems is the only place that talks
 * to the data source. The week and month helpers end their window one second before the next
 * period begins, so a window holds whole days. Calls share only the injected data source and the
 * cancellation token source of the base repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using TorveDor.Request.DataModels;
using TorveDor.Request.Models;

namespace TorveDor.Request.Repositories
{
    /// <summary>
    /// The calendar's requests from the CalendarList entity set: every request shown in the
    /// calendar that overlaps the period, of the user or of another person.
    /// </summary>
    public class CalendarRepository : BaseRepository, ICalendarRepository
    {
        private readonly ISynergyDataSource _dataSource;

        public CalendarRepository(ISynergyDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        /// <summary>
        /// Both instants are passed on unchanged, time of day included, whereas the week methods
        /// first cut the start back to midnight.
        /// </summary>
        public Task<List<CalendarListItem>> GetCalendarItems(DateTime startDate, DateTime endDate)
        {
            return GetItems(startDate, endDate, null);
        }

        public Task<List<CalendarListItem>> GetCalendarItemsInMonth(DateTime dateInMonth, int monthsBefore, int monthsAfter)
        {
            return GetItemsInMonths(dateInMonth, monthsBefore, monthsAfter, null);
        }

        public Task<List<CalendarListItem>> GetCalendarItemsInMonthForPerson(DateTime dateInMonth, int monthsBefore, int monthsAfter, int personId)
        {
            return GetItemsInMonths(dateInMonth, monthsBefore, monthsAfter, personId);
        }

        public Task<List<CalendarListItem>> GetCalendarWeekList(DateTime startDate)
        {
            return GetCalendarWeeksList(startDate, 1);
        }

        public Task<List<CalendarListItem>> GetCalendarWeeksList(DateTime startDate, uint numberOfWeeks)
        {
            // Example: with numberOfWeeks 2 the window runs from midnight of startDate for 14 days
            // and ends one second before midnight at the start of the fifteenth day.
            return GetItems(startDate.Date, startDate.Date.AddDays(7 * numberOfWeeks).AddSeconds(-1), null);
        }

        public Task<List<CalendarListItem>> GetCalendarWeekListForPerson(DateTime startDate, int personId)
        {
            return GetCalendarWeeksListForPerson(startDate, personId, 1);
        }

        public Task<List<CalendarListItem>> GetCalendarWeeksListForPerson(DateTime startDate, int personId, uint numberOfWeeks)
        {
            return GetItems(startDate.Date, startDate.Date.AddDays(7 * numberOfWeeks).AddSeconds(-1), personId);
        }

        /// <summary>
        /// From the first day of the month monthsBefore months back to the last day of the month
        /// monthsAfter months ahead.
        /// </summary>
        private Task<List<CalendarListItem>> GetItemsInMonths(DateTime dateInMonth, int monthsBefore, int monthsAfter, int? personId)
        {
            // Example: a date in month M with monthsBefore 1 and monthsAfter 0 covers the first of
            // month M-1 through 23:59:59 on the last day of month M, because the end is the first
            // of M+1 minus one second.
            var firstOfMonth = new DateTime(dateInMonth.Year, dateInMonth.Month, 1);
            return GetItems(firstOfMonth.AddMonths(-monthsBefore), firstOfMonth.AddMonths(monthsAfter + 1).AddSeconds(-1), personId);
        }

        private async Task<List<CalendarListItem>> GetItems(DateTime start, DateTime end, int? personId)
        {
            // An item matches when it overlaps the window: it starts no later than end and ends no
            // earlier than start. Items that began before the window or run past its end are
            // therefore still returned. The first filter has no conjunction because it opens the
            // filter chain.
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/CalendarList")
            {
                OrderBy = "StartDate",
                Filters = new List<IFilter>
                {
                    new DateFilter(string.Empty, "le", "StartDate", end),
                    new DateFilter("and", "ge", "EndDate", start)
                }
            };
            // Without a person no PersonID condition is added, so the result holds every row the
            // set returns for the window.
            if (personId.HasValue)
            {
                builder.Filters.Add(new IntegerFilter("and", "PersonID", personId.Value));
            }

            var data = await _dataSource.GetListAsync<CalendarListItemData>(builder.Build(), CancellationTokenSource.Token);
            // A null answer from the data source becomes an empty list, so callers never receive
            // null.
            return (data ?? new List<CalendarListItemData>()).Select(item => new CalendarListItem
            {
                Id = item.ID,
                Description = item.Description,
                AccountName = item.AccountName,
                RequestTypeColor = item.RequestTypeColor,
                StartDate = item.StartDate,
                EndDate = item.EndDate,
                HasRightsToSeeTheLink = item.HasRightsToSeeTheLink
            }).ToList();
        }
    }
}
