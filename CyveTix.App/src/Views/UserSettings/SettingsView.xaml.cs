/*
 * Registers the two Roboto font files for the app under the FontStyles aliases, and defines a
 * settings content view whose layout comes from its compiled XAML.
 */
using CyveTix.App.Resources.Styles;
using CyveTix.App.Views.UserSettings;
using CyveTix.App.ViewModels.UserSettings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DryIoc;

[assembly: ExportFont("Roboto-Medium.ttf", Alias = FontStyles.Medium)]
[assembly: ExportFont("Roboto-Regular.ttf", Alias = FontStyles.Regular)]

namespace CyveTix.App.Views.UserSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentView
    {
        #region Constructors
        public SettingsView()
        {
            // Builds the XAML-defined children, so any named elements stay unset until this call
            // has run.
            InitializeComponent();
        }
        #endregion
    }
}
