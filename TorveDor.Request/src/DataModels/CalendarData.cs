using System;
using TorveDor.Request.Controls;

namespace TorveDor.Request.DataModels
{
    /// <summary>
    /// One week of the week strip, from its Monday; the week control that shows it registers
    /// itself here.
    /// </summary>
    public class CalendarData
    {
        public CalendarData(DateTime startDate)
        {
            StartDate = startDate.Date;
        }

        public DateTime StartDate { get; }

        public WeekControl View { get; private set; }

        public void SetView(WeekControl view)
        {
            View = view;
        }
    }
}
