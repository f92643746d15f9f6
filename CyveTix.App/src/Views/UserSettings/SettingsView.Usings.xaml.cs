using CyveTix.App.Services;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.Interfaces;
using CyveTix.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyveTix.App.Views.UserSettings
{
    public partial class SettingsView : ContentView
    {
    }
}
