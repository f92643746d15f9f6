using CyveTix.App.ViewModels.UserSettings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;
using CyveTix.App.Constants;

namespace CyveTix.App.Views.UserSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeveloperSettingsView : ContentView
    {
        public DeveloperSettingsView()
        {
            // Builds the controls declared in the paired XAML; bindings resolve only after a
            // BindingContext is assigned.
            InitializeComponent();
        }
    }
}
