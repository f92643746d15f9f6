using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels.WelcomeFlow
{
    /// <summary>
    /// Synergy's welcome screen: the framework's welcome (accepting the terms) whose login goes on
    /// to the Synergy login selection.
    /// </summary>
    public class WelcomeViewModel : App.ViewModels.WelcomeFlow.WelcomeViewModel
    {
        public WelcomeViewModel(INavigationService navigationService, ISettingsDataSource settingsDataSource, ISynergyConnection synergyConnection, IApplicationInfo applicationInfo, IReachability reachability)
            : base(navigationService, settingsDataSource, synergyConnection, applicationInfo, reachability)
        {
            LoginCommand = new Command(async () =>
            {
                settingsDataSource.UseDemo = false;
                await navigationService.NavigateTo<ILoginSelectionViewModel>();
            });
        }

        public new ICommand LoginCommand { get; }
    }
}
