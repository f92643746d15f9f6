// Stand-in for Telerik UI for Xamarin's calendar (Telerik.XamarinForms.Input and Input.Calendar):
// a plain view that keeps its dates, view mode and appointments and reports their changes.
// Nothing draws it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.Common.AppointmentView;
using Telerik.XamarinForms.Input.Calendar;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    /// <summary>
    /// Holds a calendar's display date, selected date, view mode, appointments and agenda style
    /// selector as bindable properties. DisplayDateChanged and SelectionChanged are raised from the
    /// property-changed callbacks, with the old and new values boxed as objects. In this stub,
    /// ScrollTimeIntoView and ScrollAppointmentIntoView do not scroll anything: they only record a
    /// time of day in ScrolledTime, which is null until one of them runs. The agenda item and style
    /// classes only carry data.
    /// </summary>
    public enum CalendarViewMode
    {
        Day,
        Month,
        Agenda,
        MultiDay
    }

    public class Appointment : IAppointment
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public Color Color { get; set; }
        public bool IsAllDay { get; set; }
    }

    public class RadCalendar : View
    {
        public static readonly BindableProperty DisplayDateProperty =
            BindableProperty.Create(nameof(DisplayDate), typeof(DateTime), typeof(RadCalendar), DateTime.Today,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((RadCalendar)bindable).DisplayDateChanged?.Invoke(bindable, new ValueChangedEventArgs<object>(oldValue, newValue)));

        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(RadCalendar), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((RadCalendar)bindable).SelectionChanged?.Invoke(bindable, new CalendarSelectionChangedEventArgs<object>(oldValue, newValue)));

        public static readonly BindableProperty ViewModeProperty =
            BindableProperty.Create(nameof(ViewMode), typeof(CalendarViewMode), typeof(RadCalendar), CalendarViewMode.Month);

        public static readonly BindableProperty AppointmentsSourceProperty =
            BindableProperty.Create(nameof(AppointmentsSource), typeof(IEnumerable<IAppointment>), typeof(RadCalendar));

        public static readonly BindableProperty AppointmentTapCommandProperty =
            BindableProperty.Create(nameof(AppointmentTapCommand), typeof(ICommand), typeof(RadCalendar));

        public static readonly BindableProperty AgendaItemStyleSelectorProperty =
            BindableProperty.Create(nameof(AgendaItemStyleSelector), typeof(AgendaItemStyleSelector), typeof(RadCalendar));

        /// <summary>The month or day the calendar shows changed; the values are DateTimes.</summary>
        public event EventHandler<ValueChangedEventArgs<object>> DisplayDateChanged;

        /// <summary>The selected date changed; the values are DateTimes or null.</summary>
        public event EventHandler<CalendarSelectionChangedEventArgs<object>> SelectionChanged;

        public DateTime DisplayDate
        {
            get => (DateTime)GetValue(DisplayDateProperty);
            set => SetValue(DisplayDateProperty, value);
        }

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public CalendarViewMode ViewMode
        {
            get => (CalendarViewMode)GetValue(ViewModeProperty);
            set => SetValue(ViewModeProperty, value);
        }

        public IEnumerable<IAppointment> AppointmentsSource
        {
            get => (IEnumerable<IAppointment>)GetValue(AppointmentsSourceProperty) ?? Enumerable.Empty<IAppointment>();
            set => SetValue(AppointmentsSourceProperty, value);
        }

        /// <summary>Run with an AppointmentTapCommandContext when an appointment is tapped.</summary>
        public ICommand AppointmentTapCommand
        {
            get => (ICommand)GetValue(AppointmentTapCommandProperty);
            set => SetValue(AppointmentTapCommandProperty, value);
        }

        public AgendaItemStyleSelector AgendaItemStyleSelector
        {
            get => (AgendaItemStyleSelector)GetValue(AgendaItemStyleSelectorProperty);
            set => SetValue(AgendaItemStyleSelectorProperty, value);
        }

        /// <summary>The time of day at the top of the day view, or null before any scroll.</summary>
        public TimeSpan? ScrolledTime { get; private set; }

        public void ScrollTimeIntoView(TimeSpan time)
        {
            ScrolledTime = time;
        }

        public void ScrollAppointmentIntoView(IAppointment appointment)
        {
            ScrolledTime = appointment.StartDate.TimeOfDay;
        }
    }

    // The agenda's items and their looks, chosen per item by an AgendaItemStyleSelector.

    public class AgendaMonthItem
    {
    }

    public class AgendaWeekItem
    {
    }

    public class AgendaDayItem
    {
        public DateTime Date { get; set; }
    }

    public class AgendaAppointmentItem
    {
    }

    public class AgendaTextItemStyle
    {
        public Color TextColor { get; set; } = Color.Default;
        public FontAttributes FontAttributes { get; set; }
    }

    public class AgendaAppointmentItemStyle
    {
        public Color TitleTextColor { get; set; } = Color.Default;
        public FontAttributes TitleFontAttributes { get; set; }
        public Color DaysDurationTextColor { get; set; } = Color.Default;
        public Color TimeDurationTextColor { get; set; } = Color.Default;
    }

    /// <summary>Gives each agenda item its look; null keeps the calendar's own.</summary>
    public class AgendaItemStyleSelector
    {
        public virtual AgendaTextItemStyle SelectMonthItemStyle(AgendaMonthItem item) => null;

        public virtual AgendaTextItemStyle SelectWeekItemStyle(AgendaWeekItem item) => null;

        public virtual AgendaTextItemStyle SelectDayItemStyle(AgendaDayItem item) => null;

        public virtual AgendaAppointmentItemStyle SelectAppointmentItemStyle(AgendaAppointmentItem item) => null;
    }
}

namespace Telerik.XamarinForms.Input.Calendar
{
    public class CalendarSelectionChangedEventArgs<T> : EventArgs
    {
        public CalendarSelectionChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}

namespace Telerik.XamarinForms.Input.Calendar.Commands
{
    public class AppointmentTapCommandContext
    {
        public IAppointment Appointment { get; set; }
    }
}
