/*
 * Fills the labels and icons of an hour entry's date header from its start and end. Which layout
 * shows, and whether times appear, depend on DateHelper's same-day and all-day checks.
 */
using System;
using System.IO;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.Constants;
using TorveDor.Request.HourEntry.Controls.Views;

namespace TorveDor.Request.HourEntry.Controls.ViewModels
{
    /// <summary>
    /// The dates of an hour entry: one line for a single day (its date with "all day" or its
    /// times), a start and an end column when it spans several days.
    /// </summary>
    public class AppointmentHeaderViewModel : BaseUserControl<AppointmentHeaderView>
    {
        public bool IsSingleColumnVisible { get; set; }
        public bool IsDoubleColumnVisible { get; set; }
        public string LeftLabel { get; set; }
        public string RightLabel { get; set; }
        public Stream LeftIcon { get; set; }
        public Stream RightIcon { get; set; }

        public void Redraw(DateTime? startDate, DateTime? endDate)
        {
            // If either date is missing, both layouts are hidden and the labels and icons stay as
            // they were.
            if (startDate == null || endDate == null)
            {
                IsSingleColumnVisible = IsDoubleColumnVisible = false;
                return;
            }

            // The all-day check also applies to the multi-day layout, where all-day entries show
            // their dates without times.
            var allDay = DateHelper.IsAllDay(startDate, endDate);
            IsSingleColumnVisible = DateHelper.IsSameDay(startDate, endDate);
            IsDoubleColumnVisible = !IsSingleColumnVisible;

            // The single-day case does not touch the right label and icon, so they keep whatever
            // an earlier multi-day redraw set.
            if (IsSingleColumnVisible)
            {
                LeftIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.Calendar);
                LeftLabel = allDay
                    ? $"{DateHelper.DateOnlyFromDate(startDate)}, {Translator.Translate("39697", "all day")}"
                    : $"{DateHelper.DateOnlyFromDate(startDate)}, {DateHelper.TimeOnlyFromDate(startDate)} - {DateHelper.TimeOnlyFromDate(endDate)}";
            }
            else
            {
                LeftIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.StartDate);
                RightIcon = SvgIconLoader.GetStream(GetType(), RequestIcons.EndDate);
                // Each column puts the time on a second line after the date unless the entry is
                // all day.
                LeftLabel = allDay ? DateHelper.DateOnlyFromDate(startDate) : $"{DateHelper.DateOnlyFromDate(startDate)}\n{DateHelper.TimeOnlyFromDate(startDate)}";
                RightLabel = allDay ? DateHelper.DateOnlyFromDate(endDate) : $"{DateHelper.DateOnlyFromDate(endDate)}\n{DateHelper.TimeOnlyFromDate(endDate)}";
            }
        }
    }
}
