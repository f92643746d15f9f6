// Stand-in for Telerik UI for Xamarin, common part: Telerik.XamarinForms.Common (ValueChangedEventArgs)
// and Common.AppointmentView (IAppointment).
using System;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Common
{
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T previousValue, T newValue)
        {
            PreviousValue = previousValue;
            NewValue = newValue;
        }

        public T PreviousValue { get; }

        public T NewValue { get; }
    }
}

namespace Telerik.XamarinForms.Common.AppointmentView
{
    /// <summary>An appointment shown by the calendar.</summary>
    public interface IAppointment
    {
        DateTime StartDate { get; }

        DateTime EndDate { get; }

        string Title { get; }

        string Detail { get; }

        Color Color { get; }

        bool IsAllDay { get; }
    }
}
