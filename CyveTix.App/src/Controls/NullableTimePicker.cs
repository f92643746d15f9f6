/*
 * Adds a nullable, two-way bindable time to the TimePicker. A non-null NullableTime is pushed into
 * Time, and any change of Time is copied back into NullableTime, so picking a time updates the
 * bound value.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A time picker whose time can be empty; the placeholder shows while it is.
    /// </summary>
    public class NullableTimePicker : TimePicker
    {
        public static readonly BindableProperty NullableTimeProperty = BindableProperty.Create(nameof(NullableTime), typeof(System.TimeSpan?), typeof(NullableTimePicker), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((NullableTimePicker)b).ShowTime(n));

        public System.TimeSpan? NullableTime
        {
            get => (System.TimeSpan?)GetValue(NullableTimeProperty);
            set => SetValue(NullableTimeProperty, value);
        }

        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(NullableTimePicker), null);

        public string PlaceHolder
        {
            get => (string)GetValue(PlaceHolderProperty);
            set => SetValue(PlaceHolderProperty, value);
        }

        private void ShowTime(object time)
        {
            // A null value leaves Time as it is; only a real TimeSpan is shown.
            if (time is System.TimeSpan value)
            {
                Time = value;
            }
        }

        public NullableTimePicker()
        {
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Time))
                {
                    // Writing back the same value does not loop, because setting a bindable
                    // property to its current value raises no change.
                    NullableTime = Time;
                }
            };
        }

    }
}
