/*
 * Builds the row for one appointment on a chosen day. The duration text is fixed once in the
 * constructor, and every other display value passes straight through from the appointment. An
 * appointment spanning several days is clipped to the chosen day before its times are formatted.
 */
using System;
using System.IO;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    /// <summary>
    /// An appointment in the day list under the month calendar: its times on the chosen day
    /// ("all day" for a whole day, and the days it spans beyond that day).
    /// </summary>
    public class AppointmentCellModel : BaseCellModel<AppointmentCellView>
    {
        private bool _isBusy;

        public AppointmentCellModel(RequestAppointment appointment, DateTime selectedDate)
        {
            Appointment = appointment;
            // An Id that is not a GUID yields Guid.Empty, so several such cells can share the same
            // Guid.
            Guid = Guid.TryParse(appointment.Id, out var id) ? id : Guid.Empty;

            // Clipping example: an appointment from Monday 14:00 to Wednesday 10:00 viewed on
            // Tuesday becomes 00:00 to 23:59, which is then tested by DateHelper.IsAllDay. Viewed
            // on Monday it becomes 14:00 to 23:59.
            var start = appointment.StartDate.Date < selectedDate.Date ? selectedDate.Date : appointment.StartDate;
            var end = appointment.EndDate.Date > selectedDate.Date ? selectedDate.Date.AddDays(1).AddMinutes(-1) : appointment.EndDate;
            DurationLabel = appointment.IsAllDay || DateHelper.IsAllDay(start, end)
                ? Translator.Translate("39697", "all day")
                : $"{DateHelper.TimeOnlyFromDate(start)} - {DateHelper.TimeOnlyFromDate(end)}";
        }

        public RequestAppointment Appointment { get; }
        public Guid Guid { get; }
        public string DescriptionLabel => Appointment.Title;
        public string DurationLabel { get; }
        public string AccountName => Appointment.AccountName;
        public bool AccountIsVisible => Appointment.IsAccountVisible;
        public bool IsPrivate => Appointment.IsPrivate;
        public Color Color => Appointment.Color;
        public Stream AccountIcon => Appointment.AccountIcon;
        public Stream LockIcon => Appointment.LockIcon;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // The change is raised on every set, even when the value is the same.
                _isBusy = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }
    }
}
