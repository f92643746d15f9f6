/*
 * Drives the first welcome screen, where the user chooses between logging in to their own server
 * and using the demo. Login records the first WhatsNew version as seen and opens the address
 * screen. Demo checks the network, sets the demo and first-run settings, records the version and
 * creates a demo connection. It then either makes the startup page the only page or turns UseDemo
 * off and shows a message. VerifyAndSetBusy and ReleaseBusy guard both commands against repeated
 * taps, with the release delayed by 200 ms.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using CyveTix.Synergy.Views.WelcomeFlow;
using System.IO;
using CyveTix.App.Constants;

namespace CyveTix.Synergy.ViewModels.WelcomeFlow
{
    public class LoginSelectionViewModel : BaseViewModel, ILoginSelectionViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ISynergyConnection _synergyConnection;
        private readonly IReachability _reachability;
        private readonly ISettingsDataSource _settingsDataSource;
        private readonly IApplicationInfo _applicationInfo;
        private bool _busy;

        public LoginSelectionViewModel(
            INavigationService navigationService,
            ISynergyConnection synergyConnection,
            IReachability reachability,
            ISettingsDataSource settingsDataSource,
            IApplicationInfo applicationInfo)
        {
            _navigationService = navigationService;
            _synergyConnection = synergyConnection;
            _reachability = reachability;
            _settingsDataSource = settingsDataSource;
            _applicationInfo = applicationInfo;

            if ((bool)Application.Current.Resources["ShowWallpaperInSpecialScreens"])
            {
                base.BackgroundImageName = "bg_welcome.jpg";
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            IsLoading = false;
        }

        public override void OnOrientationChanged(Orientation orientation)
        {

            // The logo is hidden only for a phone in landscape; tablets and desktops keep it in
            // either orientation.
            LogoIsVisible = orientation != Orientation.Landscape || Device.Idiom != TargetIdiom.Phone;
        }

        public string PageTitle => Translator.NonTranslate("Welcome");
        public string LoginButtonText => Translator.NonTranslate("Login");
        public string DemoButtonText => Translator.NonTranslate("Use Demo");
        public string OrText => Translator.NonTranslate("or");
        public string DeveloperButtonText => Translator.NonTranslate("Developer");
        public string SelectText =>
            Translator.NonTranslate("To use this App you need to log in to your Calvetro Synergy Enterprise environment. If you don’t have one, you can look around in our demo environment.");

        private bool _logoIsVisible;

        public bool LogoIsVisible
        {
            get => _logoIsVisible;

            set => SetValue(ref _logoIsVisible, value);
        }

        public Stream LoginIcon => SvgIconLoader.GetStream(CoreIcons.Lock);

        public ICommand LoginCommand => new Command(HandleLoginCommand);

        private async void HandleLoginCommand()
        {
            // VerifyAndSetBusy returns true when a handler is already running, so a true result
            // means leave without doing anything.
            if (VerifyAndSetBusy())
            {
                return;
            }

            try
            {
                // As for the demo, a first login does not open with the release notes of the
                // version it starts on; they show after an update.
                var version = _applicationInfo.WhatsNew.FirstOrDefault()?.VersionNumber;
                if (version != null)
                {
                    _settingsDataSource.LastSeenWhatsNewVersion = version;
                }

                await _navigationService.NavigateTo<ILoginAddressViewModel>();
            }
            finally
            {
                // ReleaseBusy is async void, so this finally returns at once and _busy is cleared
                // 200 ms later.
                ReleaseBusy();
            }
        }

        public ICommand UseDemoCommand => new Command(HandleUseDemoCommand);

        private async void HandleUseDemoCommand()
        {
            if (VerifyAndSetBusy())
            {
                return;
            }

            try
            {
                // This return still runs the finally block, so the busy flag is released on a
                // missing connection too.
                if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
                {
                    await Utilities.ShowMessage(Translator.Translate("42072", "You don't have an internet connection."));
                    return;
                }

                // Both flags are set before the connection attempt; on failure only UseDemo is
                // reverted, while FirstRunShown and LastSeenWhatsNewVersion keep their new values.
                _settingsDataSource.UseDemo = true;
                _settingsDataSource.FirstRunShown = true;

                var version = _applicationInfo.WhatsNew.FirstOrDefault()?.VersionNumber;
                if (version != null)
                {
                    _settingsDataSource.LastSeenWhatsNewVersion = version;
                }

                // The demo connection uses the same user agent form as the address ping, together
                // with the demo credentials from the app info.
                var createDemo = await _synergyConnection.CreateDemoConnection(new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version), _applicationInfo.DemoCredentials);
                if (createDemo)
                {
                    // SetSinglePage replaces the navigation with the startup page, so the welcome
                    // screens are not left to go back to.
                    _navigationService.SetSinglePage<IStartupViewModel>();
                }
                else
                {
                    // The user is told that the demo could not be reached and stays on this screen;
                    // the demo is not in use, so a login after this goes to the address typed in.
                    _settingsDataSource.UseDemo = false;
                    await Utilities.ShowMessage(Translator.TranslateToDo("The Demo environment could not be reached. Please try again later."));
                }
            }
            finally
            {
                ReleaseBusy();
            }
        }

        private async void ReleaseBusy()
        {
            // The delay keeps taps ignored a little longer; for example, a second tap 100 ms after
            // a handler finishes still finds _busy set and does nothing.
            await Task.Delay(200);
            _busy = false;
        }

        /// <summary>
        /// Checks and sets the flag in one call; the first caller gets false and proceeds, and
        /// later callers get true until ReleaseBusy clears it.
        /// </summary>
        private bool VerifyAndSetBusy()
        {
            if (_busy)
            {
                return true;
            }

            _busy = true;
            return false;
        }
    }
}
