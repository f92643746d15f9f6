using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;

namespace CyveTix.App.Controls.Behaviors
{
    /// <summary>
    /// Lets the page that shows the view lay its content under the system bars, instead of only
    /// inside the safe area, so a full-screen background reaches the edges.
    /// </summary>
    public class SystemUnderLayBehavior : Behavior<View>
    {
        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.PropertyChanged += OnViewPropertyChanged;
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.PropertyChanged -= OnViewPropertyChanged;
            base.OnDetachingFrom(bindable);
        }

        private static void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Element.Parent))
            {
                return;
            }

            var element = ((Element)sender).Parent;
            while (element != null && !(element is Page))
            {
                element = element.Parent;
            }

            (element as Page)?.On<iOS>().SetUseSafeArea(false);
        }
    }
}
