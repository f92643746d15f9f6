/*
 * Models one calendar week as seven day cells, starting from the given date and named Monday
 * through Sunday. Each day cell's tap is forwarded to a single DayTappedAction, which callers can
 * set after construction. Selection marks at most one matching day. Appointment markers are filled
 * per day from a list covering the week. Initialising the view can be requested before a view is
 * attached; the request is then carried out when SetView supplies one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveTix.App.Helpers;
using TorveDor.Request.Models;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    public class CalendarWeekCellModel
    {
        private OldWeekControl _view;
        private bool _needsInit;

        public CalendarWeekCellModel(DateTime startDate)
        {
            StartDate = startDate;
            // The week spans seven consecutive days: start plus 0 to 6. A week starting on the 3rd
            // ends on the 9th.
            EndDate = startDate.AddDays(6);
            Monday = new CalendarDayCellModel(startDate, DayCellTappedAction);
            Tuesday = new CalendarDayCellModel(startDate.Add(TimeSpan.FromDays(1)), DayCellTappedAction);
            Wednesday = new CalendarDayCellModel(startDate.Add(TimeSpan.FromDays(2)), DayCellTappedAction);
            Thursday = new CalendarDayCellModel(startDate.Add(TimeSpan.FromDays(3)), DayCellTappedAction);
            Friday = new CalendarDayCellModel(startDate.Add(TimeSpan.FromDays(4)), DayCellTappedAction);
            Saterday = new CalendarDayCellModel(startDate.Add(TimeSpan.FromDays(5)), DayCellTappedAction);

            Sunday = new CalendarDayCellModel(startDate.Add(TimeSpan.FromDays(6)), DayCellTappedAction);
        }

        /// <summary>
        /// Read only when a tap happens, so assigning it after construction still takes effect for
        /// all seven cells.
        /// </summary>
        public Action<DateTime> DayTappedAction { get; set; }

        public DateTime StartDate { get; }

        public DateTime EndDate { get; }

        public CalendarDayCellModel Monday { get; set; }

        public CalendarDayCellModel Tuesday { get; set; }

        public CalendarDayCellModel Wednesday { get; set; }

        public CalendarDayCellModel Thursday { get; set; }

        public CalendarDayCellModel Friday { get; set; }

        public CalendarDayCellModel Saterday { get; set; }

        public CalendarDayCellModel Sunday { get; set; }


        /// <summary>
        /// Carries out an Init requested earlier by InitView, if any.
        /// </summary>
        public void SetView(OldWeekControl view)
        {
            _view = view;
            if (_needsInit)
            {
                _view.Init();
            }
        }

        /// <summary>
        /// Without a view, the request is only recorded in a flag, to be carried out by SetView.
        /// </summary>
        public void InitView()
        {
            if (_view == null)
            {
                _needsInit = true;
            }
            else
            {
            _view.Init();
        }
        }

        public bool DateIsInRange(DateTime date)
        {
            // The week's range runs from Monday's date to Sunday's date.
            return DateHelper.DateIsInRange(date, Monday.Date, Sunday.Date);
        }

        public void SelectDay(DateTime date)
        {
            // Clearing all seven first keeps at most one day selected. A date outside this week
            // leaves none selected.
            DeselectAllDays();
            if (DateHelper.IsSameDay(Monday.Date, date))
            {
                Monday.SetSelected(true);
            }
            else if (DateHelper.IsSameDay(Tuesday.Date, date))
            {
                Tuesday.SetSelected(true);
            }
            else if (DateHelper.IsSameDay(Wednesday.Date, date))
            {
                Wednesday.SetSelected(true);
            }
            else if (DateHelper.IsSameDay(Thursday.Date, date))
            {
                Thursday.SetSelected(true);
            }
            else if (DateHelper.IsSameDay(Friday.Date, date))
            {
                Friday.SetSelected(true);
            }
            else if (DateHelper.IsSameDay(Saterday.Date, date))
            {
                Saterday.SetSelected(true);
            }
            else if (DateHelper.IsSameDay(Sunday.Date, date))
            {
                Sunday.SetSelected(true);
            }
        }

        /// <summary>
        /// Each day receives its count of timed appointments and a flag for any all-day
        /// appointment, both taken from the same list.
        /// </summary>
        public void DisplayDots(List<CalendarListItem> appointmentsThisWeek)
        {
            FillAppointmentsForDay(Monday, appointmentsThisWeek);
            FillAppointmentsForDay(Tuesday, appointmentsThisWeek);
            FillAppointmentsForDay(Wednesday, appointmentsThisWeek);
            FillAppointmentsForDay(Thursday, appointmentsThisWeek);
            FillAppointmentsForDay(Friday, appointmentsThisWeek);
            FillAppointmentsForDay(Saterday, appointmentsThisWeek);
            FillAppointmentsForDay(Sunday, appointmentsThisWeek);
        }

        private void DayCellTappedAction(DateTime date)
        {
            DayTappedAction?.Invoke(date);
        }

        private void DeselectAllDays()
        {
            Monday.SetSelected(false);
            Tuesday.SetSelected(false);
            Wednesday.SetSelected(false);
            Thursday.SetSelected(false);
            Friday.SetSelected(false);
            Saterday.SetSelected(false);
            Sunday.SetSelected(false);
        }

        private static void FillAppointmentsForDay(CalendarDayCellModel control, IReadOnlyCollection<CalendarListItem> list)
        {
            control.FillAppointments(CountAppointmentsPerDay(list, control.Date),
                HasAllDayAppointment(list, control.Date));
        }

        private static int CountAppointmentsPerDay(IEnumerable<CalendarListItem> list, DateTime day)
        {
            // Counts only items that have a start date and are not all-day. Because the match uses
            // exact equality with the day's Date, a day cell whose Date carries a time of day
            // matches nothing.
            return list.Count(x => x.StartDate.HasValue && x.StartDate.Value.Date.Equals(day) && !DateHelper.IsAllDay(x.StartDate, x.EndDate));
        }

        private static bool HasAllDayAppointment(IEnumerable<CalendarListItem> list, DateTime day)
        {
            // Uses the same date match as the count but keeps only all-day items. One such item is
            // enough to set the flag.
            return list.Any(x => x.StartDate.HasValue && x.StartDate.Value.Date.Equals(day) && DateHelper.IsAllDay(x.StartDate, x.EndDate));
        }
    }
}
