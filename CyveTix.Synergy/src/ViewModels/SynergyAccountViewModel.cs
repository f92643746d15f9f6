/*
 * Backs the Synergy account screen. The constructor copies the stored address, authority, client
 * id, resource and credentials from the settings source into the base class properties, and reads
 * the stored demo flag. The demo switch goes through the IsDemo setter, or the use-demo command,
 * into SetIsDemo. SetIsDemo saves the flag and, when the user turns demo on, asks to restart:
 * Continue wipes the local database and the cached user and server info before calling the base
 * ChangeUrl, and Cancel turns demo back off. OnInitialized fills the account card from the current
 * user info, and logging off is handed to the injected connection.
 */
namespace CyveTix.Synergy.ViewModels
{
    using CyveTix.Models;
    using CyveTix.Repositories.Interfaces;
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;
    using CyveTix.App.Constants;
    using CyveTix.App.Controls.CellModels;
    using CyveTix.App.Controls.ViewModels;
    using CyveTix.App.Helpers;
    using CyveTix.App.Interfaces;
    using CyveTix.Synergy.DataSources;
    using CyveTix.Synergy.Interfaces;
    using CyveTix.Synergy.Models;
    using CyveTix.DataSources.Interfaces;
    using Xamarin.Forms;
    using CyveTix.App.ViewModels.BaseClasses;
    using CyveTix.Synergy.Helpers;
    using DryIoc;
    using CyveTix.DataSources;

    public class SynergyAccountViewModel : SynergyAccountBase, ISynergyAccountViewModel
    {
        ISecurityHandler _securityHandler;
        private readonly IConnection _connection;

        public SynergyAccountViewModel(
            INavigationService navigationService,
            ISettingsDataSource settingsDataSource,
            ISynergyConnection synergyConnection,
            ISystemInfoRepository systemInfoRepository,
            IApplicationInfo applicationInfo,
            ISecurityHandler securityHandler,
            IDeveloperSettingsDataSource developerSettings,
            IConnection connection)
            : base(navigationService, settingsDataSource, synergyConnection, systemInfoRepository, applicationInfo, developerSettings)
        {
            this.AnalyticsScreenName = "CalvetroAccountCard";
            this.SynergyAddress = this.SettingsDataSource.SynergyAddress;
            this.Authority = this.SettingsDataSource.Authority;
            this.ClientID = this.SettingsDataSource.ClientId;
            this.WaadResource = this.SettingsDataSource.WaadResource;
            // When no credentials are stored, Username and Password keep their base defaults.
            var credentials = this.SettingsDataSource.Credentials;
            if (credentials != null)
            {
                this.Username = credentials.UserName;
                this.Password = credentials.Password;
            }

            // The backing field is set directly, not through IsDemo, so loading the stored flag
            // sends no analytics event and shows no restart dialog.
            _isDemo = this.SettingsDataSource.UseDemo;
            
            this.SaveCommand = new Command(this.HandleSaveCommand);
            this.Titlebar = new TitlebarViewModel(Translator.Translate("290", defaultValue: "Login"));
            this.LogOutCommand = new Command(this.HandleLogoutCommand);
            this.UseDemoCommand = new Command(this.HandleUseDemoCommand);
            _securityHandler = securityHandler;
            _connection = connection;
        }

        /// <summary>
        /// Each read calls SvgIconLoader.GetStream again, so every binding read gets the stream
        /// from a new call.
        /// </summary>
        public Stream QRIcon => SvgIconLoader.GetStream(CoreIcons.QRCode);
        public Stream DemoIcon => SvgIconLoader.GetStream(CoreIcons.Demo);

        #region Commands
        public ICommand UseDemoCommand { get; }
        public ICommand LogOutCommand { get; }
        #endregion

        #region Properties
        TitlebarViewModel titlebar;
        public TitlebarViewModel Titlebar { get { return titlebar; } set { if (Equals(titlebar, value)) { return; } titlebar = value; RaisePropertyChanged(); } }

        /// <summary>
        /// This property is derived, so it raises no change of its own. The IsDemo setter and the
        /// cancel path in SetIsDemo raise it whenever the demo flag may have changed.
        /// </summary>
        public bool IsAccountEnabled => !IsDemo;

        bool _isDemo;
        public bool IsDemo
        {
            get { return _isDemo; }
            set
            {
                // Only a real change is logged and saved, but the three notifications below go out
                // even when the same value is set again.
                if (_isDemo != value)
                {
                    Analytics.SendEvent(AnalyticsScreenName, "DemoTapped");
                    SetIsDemo(value, true);
                }
                // SetIsDemo is async void and returns at its dialog await, so these notifications
                // go out while the restart dialog is still open, with IsDemo already true. If the
                // user then cancels, the cancel path raises them again with false.
                RaisePropertyChanged(() => this.IsAccountEnabled);
                RaisePropertyChanged(() => this.UseDemoSubLabel);
                RaisePropertyChanged();
            }
        }
        
        string synergyAccountTitle;
        public string SynergyAccountTitle
        {
            get { return synergyAccountTitle; }
            set
            {
                if (string.Equals(synergyAccountTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                synergyAccountTitle = value;
                this.RaisePropertyChanged();
            }
        }

        ImageSource synergyAccountPicture;
        public ImageSource SynergyAccountPicture
        {
            get { return synergyAccountPicture; }
            set
            {
                if (Equals(synergyAccountPicture, value))
                {
                    return;
                }

                synergyAccountPicture = value;
                this.RaisePropertyChanged();
            }
        }

        string synergyAccountSubTitle;
        public string SynergyAccountSubTitle
        {
            get { return synergyAccountSubTitle; }
            set
            {
                if (string.Equals(synergyAccountSubTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                synergyAccountSubTitle = value;
                this.RaisePropertyChanged();
            }
        }
        public string LogOutLabel => Translator.Translate("6167", defaultValue: "Log off");

        #endregion

        #region Translations
        public string AccountHeader => Translator.Translate("41854", defaultValue: "Synergy Account");
        public string SaveButtonText => Translator.Translate("24522", defaultValue: "Save");
        public string SynergyAddressText => Translator.Translate("37669", defaultValue: "Synergy URL");
        public string UsernameText => Translator.Translate("8928", defaultValue: "Username");
        public string PasswordText => Translator.Translate("8436", defaultValue: "Password");
        public string DemoHeader => Translator.TranslateToDo("Demo");
        public string DemoText => Translator.Translate("42211", defaultValue: "Using our Demo environment with demo account will disable your own Synergy account and PIN." +
            "Don't worry, we will not erase it! Turning this off will get you back to your own Synergy environment.");
        public string UseDemoLabel => Translator.Translate("40519", defaultValue: "Use Demo");
        /// <summary>
        /// This is recomputed on each read, and bindings only refresh it because the demo paths
        /// raise a change for it.
        /// </summary>
        public string UseDemoSubLabel => IsDemo ? Translator.TranslateToDo("Demo is enabled") : Translator.TranslateToDo("Demo is switched off");
        #endregion

        /// <summary>
        /// As async void, it gives the base class no task to await. With no user info, IsLoading is
        /// cleared at once; otherwise it is cleared only after the employee image has loaded.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            if (this.ApplicationInfo?.UserInfo != null)
            {
                this.SynergyAccountTitle = this.ApplicationInfo.UserInfo.FullName;
                this.SynergyAccountSubTitle = this.SettingsDataSource.SynergyAddress;
                this.SynergyAccountPicture = await ImageLoader.LoadEmployeeImageAsync(this.ApplicationInfo.UserInfo.ResourceId);
            }

            this.IsLoading = false;
        }

        /// <summary>
        /// This calls SetIsDemo directly, so unlike the IsDemo setter it sends no analytics event
        /// and shows the restart dialog even when demo is already on.
        /// </summary>
        void HandleUseDemoCommand()
        {
            SetIsDemo(true, true);
        }

        /// <summary>
        /// All of the logoff work is done by the injected connection; nothing in this view model is
        /// reset here.
        /// </summary>
        private async void HandleLogoutCommand()
        {
            await _connection.Logout();
        }

        /// <summary>
        /// The flag goes to the field and to settings before any dialog, so it is already saved
        /// while the user decides. Turning demo off, or any call with fromUserInteraction false,
        /// only saves the value and shows nothing.
        /// </summary>
        private async void SetIsDemo(bool value, bool fromUserInteraction)
        {
            _isDemo = value;
            SettingsDataSource.UseDemo = value;
            if (fromUserInteraction && _isDemo)
            {
                if (await Utilities.ShowDialog(Translator.Translate("40519", defaultValue: "Use Demo"),
                                               Translator.Translate("41808", defaultValue: "The app needs to restart in order to use the demo environment."),
                                               Translator.Translate("3949", defaultValue: "Continue"),
                                               Translator.Translate("1021", defaultValue: "Cancel")))
                {
                    // On Continue, the local database, the last startup date and the stored user
                    // and server info are cleared first, then the in-memory copies on
                    // ApplicationInfo when present. Only after that is the base ChangeUrl awaited
                    // with true and an empty string.
                    SystemInfoRepository.ResetDatabase();
                    SettingsDataSource.LastStartupDate = null;
                    SettingsDataSource.UserInfo = null;
                    SettingsDataSource.ServerInfo = null;
                    if(ApplicationInfo != null)
                    {
                        ApplicationInfo.UserInfo = null;
                        ApplicationInfo.ServerInfo = null;
                        ApplicationInfo.SynergySettings = null;
                    }
                    await ChangeUrl(true, "");
                }
                else
                {
                    // The field is reset here and the bindings are told, so a bound switch shows
                    // "off" again after a cancel.
                    SetIsDemo(false, false);
                    RaisePropertyChanged(() => this.IsAccountEnabled);
                    RaisePropertyChanged(() => this.UseDemoSubLabel);
                    RaisePropertyChanged(() => this.IsDemo);
                }
            }
        }
    }
}
