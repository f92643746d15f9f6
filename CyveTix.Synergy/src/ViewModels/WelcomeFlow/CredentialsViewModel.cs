/*
 * Drives the sign-in page of the welcome flow. It exposes label text, icons and commands, and
 * hands login to the shared account base after screening the entered address. The constructor
 * wires the demo, save and help commands. Save shows a message instead of logging in when the
 * address contains a particular online-app fragment. Demo mode checks reachability, updates
 * settings, opens a demo connection and then moves navigation to the startup page.
 */
using CyveTix.Repositories.Interfaces;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using CyveTix.DataSources.Interfaces;
using CyveTix.App.Helpers;
using System.Net;
using System.Linq;
using CyveTix.DataSources;
using System.IO;
using System.Net.Http;
using CyveTix.App.Constants;
using CyveTix.App.ViewModels;
using CyveTix.Helpers;

namespace CyveTix.Synergy.ViewModels.WelcomeFlow
{
    public class CredentialsViewModel
        : SynergyAccountBase
        , ICredentialsViewModel
    {
        private readonly IReachability _reachability;

        string pageTitle;

        public CredentialsViewModel(
            INavigationService navigationService,
            ISettingsDataSource settingsDataSource,
            ISynergyConnection synergyConnection,
            ISystemInfoRepository systemInfoRepository,
            IApplicationInfo applicationInfo,
            IReachability reachability,
            IDeveloperSettingsDataSource developerSettings)
            : base(navigationService, settingsDataSource, synergyConnection, systemInfoRepository, applicationInfo, developerSettings)
        {
            // Only this dependency is null-checked here; the others go to the base constructor. A
            // null reachability therefore throws at construction rather than when the demo button
            // is pressed.
            _reachability = reachability ?? throw new ArgumentNullException(nameof(reachability));
            this._alwaysShowScanner = true;
            PageTitle = Translator.NonTranslate("Synergy Account");
            AnalyticsScreenName = "SynergyAddress";
            BackgroundImageName = "bg_welcome.jpg";
            // Each command is created once here, so bound controls keep the same instances.
            // SaveCommand binds to this class's HandleSaveCommand, which screens the address
            // before delegating to the base save.
            UseDemoCommand = new Command(HandleUseDemoCommand);
            SaveCommand = new Command(HandleSaveCommand);
            HelpCommand = new Command(HandleHelpCommand);
        }

        protected override void OnInitialized()
        {
            // Base initialization runs first, so the IsLoading reset below overrides whatever it
            // sets.
            base.OnInitialized();
            // Upon entering the page assume we are not doing loading tasks.
            IsLoading = false;
        }

        public string PageTitle
        {
            get => pageTitle;
            set
            {
                // Ordinal comparison means an identical title raises no change notification, while
                // a change only in letter case does.
                if (string.Equals(pageTitle, value, StringComparison.Ordinal)) return;
                pageTitle = value;
                RaisePropertyChanged();
            }
        }

        public string SaveButtonText => Translator.NonTranslate("Login");
        public string SynergyAddressText => Translator.NonTranslate("Synergy URL");
        public string UsernameText => Translator.NonTranslate("Username");
        public string PasswordText => Translator.NonTranslate("Password");
        public string DemoButtonText => Translator.NonTranslate("Use Demo");
        public string OrText => Translator.NonTranslate("or");
        public Stream QRIcon => SvgIconLoader.GetStream(CoreIcons.QRCode);
        public Stream HelpIcon => SvgIconLoader.GetStream(CoreIcons.CircleHelp);
        public ICommand ChangeCredentialsCommand => new Command(ChangeCredentials);
        private void ChangeCredentials()
        {
            NavigationService.SetSinglePage<IChangePasswordViewModel>();
        }
        public bool CheckDevice()
        {
            // Returns false only on UWP and true on every other runtime platform.
            if (Device.RuntimePlatform == "UWP")
            {
                return false;
            }
            return true;

        }
        protected async void HandleSaveCommand()
        {
            // The null check keeps Contains from throwing when no address has been typed. A match
            // shows a message and skips the base save entirely, so no login is attempted.
            if (SynergyAddress != null && SynergyAddress.Contains("start.exactonline"))
            {
                Analytics.SendEvent(AnalyticsScreenName, "EOL Url entered");
                await Utilities.ShowMessage("Calvetro Online", Translator.NonTranslate("It appears you have entered the URL for the Calvetro Online App, please download this app from the app store"));

            }
            else
            {
                base.HandleSaveCommand();
            }
        }
        public ICommand HelpCommand { get; }

        private void HandleHelpCommand()
        {
            NavigationService.ShowFlyout<ICredentialsHelpViewModel>();
        }

        public ICommand UseDemoCommand { get; }

        private async void HandleUseDemoCommand()
        {
            // Demo mode needs the network, so it stops before touching any settings when the
            // device reports no reachability.
            if (_reachability.GetNetworkStatus() == NetworkStatus.NotReachable)
            {
                await Utilities.ShowMessage(Translator.Translate("42072", "You don't have an internet connection."));
                return;
            }

            // Settings are written before the connection is created and before navigation, so the
            // startup page already sees demo mode and first run marked as done.
            SettingsDataSource.UseDemo = true;
            SettingsDataSource.FirstRunShown = true;

            // Takes the version of the first WhatsNew entry. If the list is empty or that entry
            // has no version, the stored last-seen version stays as it was.
            var lastWhatsNewVersion = ApplicationInfo.WhatsNew.FirstOrDefault()?.VersionNumber;
            if (lastWhatsNewVersion != null)
            {
                SettingsDataSource.LastSeenWhatsNewVersion = lastWhatsNewVersion;
            }

            SynergyConnection.CreateDemoConnection(new UserAgentBuilder(ApplicationInfo.AppDisplayName, ApplicationInfo.Version), ApplicationInfo.DemoCredentials);
            // Navigation happens last, after the demo connection has been created.
            NavigationService.SetSinglePage<IStartupViewModel>();
        }
    }
}
