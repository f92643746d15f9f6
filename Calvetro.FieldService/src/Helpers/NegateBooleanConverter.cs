/*
 * Binding converter that inverts a bool in both directions, so a view can bind to the opposite of
 * a bool property. Values must be bool, because anything else makes the cast throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Calvetro.FieldService.Helpers
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool) value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool) value;
        }
    }
}
