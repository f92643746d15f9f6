/*
 * Declares a calendar cache that exposes week cell models, with calls to fill the weeks and to
 * build new calendar data.
 */
using TorveDor.Request.Controls.Cells.CellModels;
using TorveDor.Request.DataModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TorveDor.Request.Helpers
{
    public interface ICalendarCache
    {
        ObservableCollection<CalendarWeekCellModel> Weeks { get; }
        void InitializeWeeks();
        List<CalendarData> GetNewCalendar();
    }
}
