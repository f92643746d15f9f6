/*
 * A value converter, also usable directly as a XAML markup extension, that negates a bool in both
 * directions; ProvideValue hands back the instance itself.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Behaviors
{
    /// <summary>
    /// Inverts a Boolean Binding
    /// </summary>
    public class BooleanConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter,
        CultureInfo culture)
        {
            // The unboxing cast throws on null or non-bool input, so the bound value must be a
            // bool.
            return !((bool) value);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture)
        {
            return !((bool) value);
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
