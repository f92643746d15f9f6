/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from its XAML, compiled ahead of
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomepageSettingsView : ContentView
    {
        /// <summary>
        /// InitializeComponent builds the XAML-declared elements, so the view is empty without it.
        /// </summary>
        public HomepageSettingsView() => InitializeComponent();
    }
}
