/*
 * Defines the parameter that the address screen passes forward and the view model for entering a
 * username and password. OnInitialized copies the URL, username and authentication scheme from
 * Parameter, so Parameter must be set before initialisation for them to arrive. LoginCommand
 * checks that both fields are non-blank, cleans the URL and hands everything to ConnectToSynergy
 * from LoginBaseViewModel, showing IsLoading for the duration.
 */
using CyveTix.Repositories.Interfaces;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using System;
using CyveTix.Synergy.Views.WelcomeFlow;
using System.IO;
using CyveTix.App.Constants;
using Xamarin.Forms;
using System.Windows.Input;

namespace CyveTix.Synergy.ViewModels.WelcomeFlow
{
    /// <summary>
    /// Built by LoginAddressViewModel after a successful ping; SynergyUrl holds the normalised
    /// AbsoluteUri and Username may be null.
    /// </summary>
    public class LoginCredentialParameter
    {
        public string SynergyUrl { get; set; }

        public string Username { get; set; }

        public string AuthenticationScheme { get; set; }
    }

    public class LoginCredentialViewModel : LoginBaseViewModel, ILoginCredentialViewModel
    {
        public LoginCredentialViewModel(INavigationService navigationService,
            ISettingsDataSource settingsDataSource,
            ISystemInfoRepository systemInfoRepository,
            ISynergyConnection synergyConnection,
            IApplicationInfo applicationInfo) : base(navigationService, settingsDataSource, systemInfoRepository, synergyConnection, applicationInfo)
        {
            if ((bool)Application.Current.Resources["ShowWallpaperInSpecialScreens"])
            {
                BackgroundImageName = "bg_welcome.jpg";
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            IsLoading = false;

            // With no parameter, the URL and scheme stay null and the username field starts empty.
            if (Parameter != null)
            {
                _synergyUrl = Parameter.SynergyUrl;
                Username = Parameter.Username;
                _authenticationScheme = Parameter.AuthenticationScheme;
            }

            BlockMargin = new Thickness(16);
            BlockVerticalAlign = LayoutOptions.Center;

            (_page.CurrentView as LoginCredentialView)?.FocusUserName();
        }

        private string _synergyUrl;
        private string _authenticationScheme;
        private bool _logoShouldBeVisible;

        public override void OnOrientationChanged(Orientation orientation)
        {
            // Unlike the address and selection screens, the logo is hidden in landscape on every
            // device idiom, not only on phones.
            _logoShouldBeVisible = orientation != Orientation.Landscape;
            LogoIsVisible = _logoShouldBeVisible;

        }

        private LoginCredentialParameter _parameter;

        public LoginCredentialParameter Parameter
        {
            get => _parameter;

            set => SetValue(ref _parameter, value);
        }

        public string PageTitle => Translator.NonTranslate("Enter your credentials");

        public string UsernameText => Translator.NonTranslate("Username");

        public string PasswordText => Translator.NonTranslate("Password");

        public string LoginButtonText => Translator.NonTranslate("Login");

        private Thickness _blockMargin;

        public Thickness BlockMargin
        {
            get => _blockMargin;

            set => SetValue(ref _blockMargin, value);
        }

        private LayoutOptions _blockVerticalAlign;

        public LayoutOptions BlockVerticalAlign
        {
            get => _blockVerticalAlign;

            set => SetValue(ref _blockVerticalAlign, value);
        }

        public Stream SaveIcon => SvgIconLoader.GetStream(CoreIcons.OK);

        private string _username;

        public string Username
        {
            get => _username;

            set
            {
                // Ordinal comparison, so setting the same text raises no PropertyChanged.
                if (string.Equals(_username, value, StringComparison.Ordinal))
                {
                    return;
                }

                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        private string _password;

        public string Password
        {
            get => _password;

            set
            {
                // Same ordinal check as Username; only a real change notifies the view.
                if (string.Equals(_password, value, StringComparison.Ordinal))
                {
                    return;
                }

                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        private bool _logoIsVisible;

        public bool LogoIsVisible
        {
            get => _logoIsVisible;

            set => SetValue(ref _logoIsVisible, value);
        }

        public ICommand LoginCommand => new Command(HandleLoginCommand);

        protected async void HandleLoginCommand()
        {
            // Whitespace-only input counts as empty, so a password of "  " is rejected before any
            // connection attempt.
            if (string.IsNullOrWhiteSpace(Username) ||
                string.IsNullOrWhiteSpace(Password))
            {
                var missingCredentialsMessage = Translator.NonTranslate("Username or password may not be empty.");
                await Utilities.ShowMessage(Translator.NonTranslate("Error"), missingCredentialsMessage);
            }
            else
            {
                try
                {
                    IsLoading = true;

                    // The URL is cleaned again here, just before it is handed to ConnectToSynergy.
                    var cleanUpUrl = Utilities.CleanUpUrl(_synergyUrl);
                    await ConnectToSynergy(cleanUpUrl, Username, Password, _authenticationScheme);
                }
                catch (Exception ex)
                {
                    // Connection failures are routed to the shared handler, and finally clears
                    // IsLoading on every path, including a failure.
                    await Utilities.HandleException(ex);
                }
                finally
                {
                    IsLoading = false;
                }
            }
        }
    }
}
