/*
 * Keeps a nullable date alongside the DatePicker's own Date: a date picked in the control is
 * written to NullableDate, and a non-null NullableDate set from code or a binding is copied into
 * Date.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A date picker whose date can be empty; the placeholder shows while it is.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        /// <summary>
        /// Two-way by default, so a picked date flows back to the bound source; each new value is
        /// passed to ShowDate.
        /// </summary>
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(System.DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((NullableDatePicker)b).ShowDate(n));

        public System.DateTime? NullableDate
        {
            get => (System.DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(NullableDatePicker), null);

        public string PlaceHolder
        {
            get => (string)GetValue(PlaceHolderProperty);
            set => SetValue(PlaceHolderProperty, value);
        }

        public NullableDatePicker()
        {
            // Picking fills NullableDate, which then calls ShowDate with the value Date already
            // holds.
            DateSelected += (sender, e) => NullableDate = e.NewDate;
        }

        private void ShowDate(object date)
        {
            // Null leaves Date unchanged, so the picker keeps its last date.
            if (date is System.DateTime value)
            {
                Date = value;
            }
        }

    }
}
