/*
 * Code-behind for a XAML-compiled content view that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuSettingsView : ContentView
    {
        public MenuSettingsView()
        {
            // Builds the controls declared in the paired XAML; without it the view stays empty.
            this.InitializeComponent();
        }
    }
}
