/*
 * Wraps a Telerik calendar so a CalendarCardViewModel can drive it. Assigning that view model as
 * binding context hands it this view; it then calls SetDate, ScrollTo and the panel getters, while
 * the control's display-date and selection changes come back out as plain DateTime events.
 */
using System;
using System.Linq;
using Telerik.XamarinForms.Input.Calendar;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalendarCardView : ContentView, ICalendarView
	{
		public event Action<DateTime,DateTime> DisplayDateChanged;

		public event Action<DateTime> DateSelected;

		public CalendarCardView()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// Any other binding context is ignored, so that view model never receives this view.
			if (BindingContext is CalendarCardViewModel vm)
				vm.View = this;
		}

		public void SetDate(DateTime date)
		{
			Calendar.DisplayDate = date;
			// Clearing first makes the next assignment a change even when the date is already
			// selected.
			Calendar.SelectedDate = null;
			Calendar.SelectedDate = date;
		}

		private void RadCalendar_OnDisplayDateChanged(object sender, Telerik.XamarinForms.Common.ValueChangedEventArgs<object> e)
        {
			var newDate = (DateTime)e.NewValue;
			var oldDate = (DateTime)e.PreviousValue;
			DisplayDateChanged?.Invoke(oldDate,newDate);
		}

		private void Calendar_OnSelectionChanged(object sender, CalendarSelectionChangedEventArgs<object> e) 
		{
			// Null values, such as the clear in SetDate, are not forwarded.
			if (e.NewValue != null) {
				var date = (DateTime)e.NewValue;
				DateSelected?.Invoke(date);
			}
		}

		public void ScrollTo(DateTime newDate)
		{
			// The scroll is queued on the main thread. It first moves to 08:00, then to the first
			// timed appointment on newDate's day if one exists.
			Device.BeginInvokeOnMainThread(() =>
			{
				Calendar.ScrollTimeIntoView(TimeSpan.FromHours(8));
				
				var item = Calendar.AppointmentsSource.FirstOrDefault(x => !x.IsAllDay && x.StartDate.Date.Equals(newDate.Date));

				if (item != null)
				{
					Calendar.ScrollAppointmentIntoView(item);
				}
			});
		}

		public Grid GetModePanel()
		{
			return ModePanel;
		}

		public Grid GetDatePanel()
		{
			return DatePanel;
		}
	}
}
