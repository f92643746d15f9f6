/*
 * Models one day cell of a week strip. The fixed labels come from the date. Selection and the
 * appointment markers change later through SetSelected and FillAppointments. Both methods raise
 * change notices by name for each derived property, because the dot flags are computed from a
 * private count that bindings cannot observe.
 */
using System;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.Controls.Cells.CellViews;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    /// <summary>
    /// One day of the week strip: its name, number and month, up to four dots for its
    /// appointments (a plus beyond four), a band for an all-day appointment and the selection bar.
    /// </summary>
    public class CalendarDayCellModel : BaseCellModel<CalendarDayCell>
    {
        private readonly Action<DateTime> _tapped;
        private int _appointmentCount;

        public CalendarDayCellModel(DateTime date, Action<DateTime> tapped)
        {
            // The time of day is dropped so that comparing with DateTime.Today, and the date
            // passed to the tap action, work by whole day.
            Date = date.Date;
            _tapped = tapped;
            // A tap reports this cell's date to the owner. If no action was given, the tap does
            // nothing.
            ClickCommand = new Command(() => _tapped?.Invoke(Date));
        }

        public DateTime Date { get; }
        public ICommand ClickCommand { get; }
        public string DayNameLabel => Date.ToString("ddd");
        public string DayNumberLabel => Date.Day.ToString();
        public string MonthNameLabel => DateHelper.ShortMonthName(Date);
        /// <summary>
        /// Only today's cell gets the fixed highlight color. Because no notice is raised for this
        /// property, a cell keeps its color until the binding reads the property again.
        /// </summary>
        public Color TextColor => Date == DateTime.Today ? Color.FromHex("#1E88E5") : Color.Default;
        public double SelectedOpacity { get; private set; }
        public bool IsAllDayVisibile { get; private set; }
        /// <summary>
        /// Dots fill by count: 3 appointments show dots 1 to 3, and 6 show all four dots plus the
        /// more marker, which appears only above four.
        /// </summary>
        public bool Dot1Visible => _appointmentCount >= 1;
        public bool Dot2Visible => _appointmentCount >= 2;
        public bool Dot3Visible => _appointmentCount >= 3;
        public bool Dot4Visible => _appointmentCount >= 4;
        public bool DotMoreVisible => _appointmentCount > 4;

        public void SetSelected(bool selected)
        {
            SelectedOpacity = selected ? 1 : 0;
            Raise(nameof(SelectedOpacity));
        }

        public void FillAppointments(int count, bool hasAllDayAppointment)
        {
            _appointmentCount = count;
            IsAllDayVisibile = hasAllDayAppointment;
            // Every dependent name is raised, because the dot flags have no setters of their own.
            Raise(nameof(IsAllDayVisibile), nameof(Dot1Visible), nameof(Dot2Visible), nameof(Dot3Visible), nameof(Dot4Visible), nameof(DotMoreVisible));
        }

        private void Raise(params string[] names)
        {
            foreach (var name in names)
            {
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
