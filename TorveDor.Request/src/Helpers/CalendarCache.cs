/*
 * InitializeWeeks and GetNewCalendar both derive their weeks from DateTime.Today at the time of
 * the call. InitializeWeeks clears and refills the bound collection in place, while GetNewCalendar
 * returns a fresh list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.DataModels;

namespace TorveDor.Request.Helpers
{
    /// <summary>
    /// The weeks of the week strip: the current week with four weeks before and after it, each
    /// starting on Monday.
    /// </summary>
    public class CalendarCache : ICalendarCache
    {
        private const int WeeksAround = 4;

        public ObservableCollection<CalendarWeekCellModel> Weeks { get; } = new ObservableCollection<CalendarWeekCellModel>();

        public void InitializeWeeks()
        {
            Weeks.Clear();
            foreach (var monday in Mondays())
            {
                Weeks.Add(new CalendarWeekCellModel(monday));
            }
        }

        public List<CalendarData> GetNewCalendar()
        {
            return Mondays().Select(monday => new CalendarData(monday)).ToList();
        }

        private static IEnumerable<DateTime> Mondays()
        {
            var today = DateTime.Today;
            // Days back to Monday: Sunday (0) gives 6, Monday 0 and Wednesday 2.
            var thisMonday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            // Range(-4, 9) yields offsets -4 to 4, which is nine Mondays in date order.
            return Enumerable.Range(-WeeksAround, 2 * WeeksAround + 1).Select(week => thisMonday.AddDays(7 * week));
        }
    }
}
