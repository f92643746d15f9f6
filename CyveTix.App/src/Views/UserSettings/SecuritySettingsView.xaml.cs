/*
 * Code-behind for a Xamarin.Forms ContentView whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecuritySettingsView : ContentView
    {
        public SecuritySettingsView()
        {
            // Builds the XAML-declared controls; they exist only after this runs.
            InitializeComponent();
        }
    }
}
