/*
 * Calendar view contract: scroll to or set a date, with events carrying two dates on display
 * change and one on selection.
 */
using System;

namespace TorveDor.Request.Views {
    public interface ICalendarView {
        void ScrollTo(DateTime newDate);
        event Action<DateTime, DateTime> DisplayDateChanged;
        event Action<DateTime> DateSelected;
        void SetDate(DateTime date);
    }
}
