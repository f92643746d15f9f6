/*
 * Extends ActivityIndicator with a bindable ForegroundColor whose default, and whose value at
 * construction, comes from the application's LoadingIndicatorColor resource.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    public class ActivityRing : ActivityIndicator
    {
        public Color ForegroundColor
        {
            get { return (Color)GetValue(ForegroundColorProperty); }
            set
            {
                // Returning early on an equal value avoids a redundant change notification.
                if (ForegroundColor == value)
                    return;

                SetValue(ForegroundColorProperty, value);
                OnPropertyChanged(nameof(ForegroundColor));
            }
        }

        /// <summary>
        /// This static initializer runs once at type initialization, so Application.Current and the
        /// resource must already exist by then.
        /// </summary>
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(ActivityRing), (Color)Application.Current.Resources["LoadingIndicatorColor"]);

        public ActivityRing()
        {
            ForegroundColor = (Color)Application.Current.Resources["LoadingIndicatorColor"];
        }
    }
}
