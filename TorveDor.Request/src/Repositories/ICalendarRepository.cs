/*
 * Asynchronous calendar queries, each returning a list of CalendarListItem. Items come by explicit
 * range, by months around a date, or as week lists from a start date, with per-person variants
 * that take a personId.
 */
using CyveTix.Repositories;
using TorveDor.Request.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorveDor.Request.Repositories
{
    public interface ICalendarRepository : IBaseRepository
    {
        Task<List<CalendarListItem>> GetCalendarItems(DateTime startDate, DateTime endDate);
        Task<List<CalendarListItem>> GetCalendarItemsInMonth(DateTime dateInMonth, int monthsBefore, int monthsAfter);
        Task<List<CalendarListItem>> GetCalendarItemsInMonthForPerson(DateTime dateInMonth, int monthsBefore, int monthsAfter, int personId);
        Task<List<CalendarListItem>> GetCalendarWeekList(DateTime startDate);
        /// <summary>
        /// numberOfWeeks is unsigned, so a negative count cannot be passed.
        /// </summary>
        Task<List<CalendarListItem>> GetCalendarWeeksList(DateTime startDate, uint numberOfWeeks);
        Task<List<CalendarListItem>> GetCalendarWeekListForPerson(DateTime startDate, int personId);
        Task<List<CalendarListItem>> GetCalendarWeeksListForPerson(DateTime startDate, int personId, uint numberOfWeeks);
    }
}
