/*
 * Shows one week as seven day controls, dated from a CalendarData's StartDate plus offsets of 0 to
 * 6 days. The layout is built on the first Init call. A binding context change stores the
 * CalendarData, passes this view to it through SetView, and re-dates the days once the layout
 * exists. SelectedDay moves the highlight by clearing the old day's IsSelected before setting the
 * new one.
 */
using TorveDor.Request.DataModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeekControl : ContentView
    {
        /// <summary>
        /// Guards every use of the named day controls, which exist only after InitializeComponent.
        /// </summary>
        private bool _initialized;
        CalendarData _calendarData;
        /// <summary>
        /// Starts as Sunday, the zero value of DayOfWeek.
        /// </summary>
        private DayOfWeek _selectedDay;

        /// <summary>
        /// The constructor builds nothing, so Init must run before the day controls can be used.
        /// </summary>
        public WeekControl()
        {
        }

        public void Init()
        {
            if (!_initialized)
            {
                _initialized = true;
                // The layout is built only on the first Init call; later calls only set the dates
                // of the current calendar.
                InitializeComponent();
            }

            // For example, ThursdayControl gets StartDate plus 3 days.
            if (_calendarData != null)
            {
                MondayControl.SetDate(_calendarData.StartDate);
                TuesdayControl.SetDate(_calendarData.StartDate.AddDays(1));
                WednesdayControl.SetDate(_calendarData.StartDate.AddDays(2));
                ThursdayControl.SetDate(_calendarData.StartDate.AddDays(3));
                FridayControl.SetDate(_calendarData.StartDate.AddDays(4));
                SaturdayControl.SetDate(_calendarData.StartDate.AddDays(5));
                SundayControl.SetDate(_calendarData.StartDate.AddDays(6));
            }
        }

        public DayOfWeek SelectedDay
        {
            get { return _selectedDay; }

            set
            {
                // This early return skips the selection calls and OnPropertyChanged when the day
                // does not change.
                if (_selectedDay == value)
                {
                    return;
                }

                // Before Init, both SetSelection calls do nothing and only the stored day changes.
                SetSelection(_selectedDay, false);

                SetSelection(value, true);

                _selectedDay = value;

                // CallerMemberName makes this raise the change for SelectedDay.
                OnPropertyChanged();
            }
        }

        private void SetSelection(DayOfWeek day, bool selection)
        {
            if (!_initialized)
            {
                return;
            }

            switch (day)
            {
                case DayOfWeek.Monday:
                    MondayControl.IsSelected = selection;
                    break;
                case DayOfWeek.Tuesday:
                    TuesdayControl.IsSelected = selection;
                    break;
                case DayOfWeek.Wednesday:
                    WednesdayControl.IsSelected = selection;
                    break;
                case DayOfWeek.Thursday:
                    ThursdayControl.IsSelected = selection;
                    break;
                case DayOfWeek.Friday:
                    FridayControl.IsSelected = selection;
                    break;
                case DayOfWeek.Saturday:
                    SaturdayControl.IsSelected = selection;
                    break;
                case DayOfWeek.Sunday:
                    SundayControl.IsSelected = selection;
                    break;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // For any other context type, the cast yields null, and Init then leaves the dates as
            // they were.
            _calendarData = BindingContext as CalendarData;

            _calendarData?.SetView(this);

            // Before the first Init, the context is only stored; the dates are applied when Init
            // runs.
            if (_initialized)
            {
                Init();
            }
        }
    }
}
