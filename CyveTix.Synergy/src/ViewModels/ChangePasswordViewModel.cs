/*
 * Drives the password re-entry screen. The constructor pre-fills the server address, a default
 * picture and the username from stored credentials. OnInitialized then fills in the full name and
 * employee picture and focuses the password entry. The save command hands the entered details to
 * the inherited ConnectToSynergy flow, while log-off goes through the IConnection instance. Every
 * bindable property raises a change notification only when its value actually changes, and
 * IsLoading is cleared at the end of both initialization and saving.
 */
using CyveTix.Models;
using CyveTix.Repositories.Interfaces;
using System;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Views;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels
{
    /// <summary>
    /// Inherits the connect-and-store logic from LoginBaseViewModel; this class gathers the input,
    /// checks it for blanks and reports errors around that call.
    /// </summary>
    public class ChangePasswordViewModel : LoginBaseViewModel, IChangePasswordViewModel
    {
        readonly ISettingsDataSource _settingsDataSource;
        readonly IApplicationInfo _applicationInfo;
        /// <summary>
        /// Used only by the log-off command; connecting goes through the synergy connection passed
        /// to the base constructor.
        /// </summary>
        readonly IConnection _connection;

        #region Constructors

        public ChangePasswordViewModel(
            INavigationService navigationService,
            ISettingsDataSource settingsDataSource,
            ISynergyConnection synergyConnection,
            ISystemInfoRepository systemInfoRepository,
            IApplicationInfo applicationInfo,
            IConnection connection)
            : base(navigationService, settingsDataSource, systemInfoRepository, synergyConnection, applicationInfo)
        {
            _settingsDataSource = settingsDataSource;
            _applicationInfo = applicationInfo;
            _connection = connection;

            AnalyticsScreenName = "ChangePasswordCard";

            // The address is read from settings here and again in OnInitialized, so the bound
            // value follows whatever is stored at each point.
            SynergyAddress = _settingsDataSource.SynergyAddress;
            // This default stays when there is no user info or when loading the employee picture
            // fails in OnInitialized.
            SynergyAccountPicture = ImageLoader.DefaultEmployeeImage();

            // When no credentials are stored, Username stays null and saving rejects it until a
            // name is typed.
            var credentials = settingsDataSource.Credentials;
            if (credentials != null)
            {
                Username = credentials.UserName;
            }

            Titlebar = new TitlebarViewModel(Translator.TranslateToDo("Enter password"), true, false);
        }

        TitlebarViewModel titlebar;
        public TitlebarViewModel Titlebar
        {
            get => titlebar;
            set
            {
                if (Equals(titlebar, value))
                    return;

                titlebar = value;
                OnPropertyChanged();
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Text value for the user's full name
        /// </summary>
        string fullname;

        public string FullName
        {
            get => fullname;
            set
            {
                // Ordinal comparison treats a change in letter case as a new value and notifies;
                // every string property below uses the same pattern.
                if (string.Equals(fullname, value, StringComparison.Ordinal))
                    return;

                fullname = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The synergy employee picture.
        /// </summary>
        ImageSource synergyAccountPicture;

        public ImageSource SynergyAccountPicture
        {
            get => synergyAccountPicture;
            set
            {
                if (Equals(synergyAccountPicture, value))
                    return;

                synergyAccountPicture = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text value for the entered Synergy Server Address
        /// </summary>
        string synergyAddress;

        public string SynergyAddress
        {
            get => synergyAddress;
            set
            {
                if (string.Equals(synergyAddress, value, StringComparison.Ordinal))
                    return;

                synergyAddress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text value for the entered username.
        /// </summary>
        string username;

        public string Username
        {
            get => username;
            set
            {
                if (string.Equals(username, value, StringComparison.Ordinal))
                    return;

                username = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text value for the entered password.
        /// </summary>
        string password;

        public string Password
        {
            get => password;
            set
            {
                if (string.Equals(password, value, StringComparison.Ordinal))
                    return;

                password = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Label for the log out button
        /// </summary>
        public string LogOutLabel
        {
            get => Translator.Translate("6167", "Log off");
        }

        /// <summary>
        /// Label for the save button
        /// </summary>
        public string SaveButtonText
        {
            get => Translator.Translate("24522", "Save");
        }

        public string PasswordText
        {
            get => Translator.Translate("8436", "Password");
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs as async void, so nothing awaits it. The image load is the only awaited step, and
        /// its exceptions are caught so that focusing and clearing IsLoading still happen.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            // Without user info, the name and picture keep the values the constructor set.
            if (_applicationInfo?.UserInfo != null)
            {
                FullName = _applicationInfo.UserInfo.FullName;
                SynergyAddress = _settingsDataSource.SynergyAddress;

                try
                {
                    SynergyAccountPicture = await ImageLoader.LoadEmployeeImageAsync(_applicationInfo.UserInfo.ResourceId);
                }
                catch (Exception)
                {
                }
            }

            // Focus is requested only when the page's current view is a ChangePasswordView;
            // otherwise this step is skipped.
            if (_page.CurrentView is ChangePasswordView loginView)
            {
                ((VisualElement)loginView.GetPasswordEntry()).Focus();
            }

            IsLoading = false;
        }

        #endregion Methods

        #region Commands

        /// <summary>
        /// Command for log out from Synergy.
        /// </summary>
        public ICommand LogOutCommand
        {
            // Each read of this property creates a new Command around OnLogOutCommand, and
            // SaveCommand does the same.
            get => new Command(OnLogOutCommand);
        }

        /// <summary>
        /// Method which is called when the Synergy LogOut button has been pressed.
        /// </summary>
        async void OnLogOutCommand()
        {
            await _connection.Logout();
        }

        /// <summary>
        /// Command for when the save button is pressed
        /// </summary>
        public ICommand SaveCommand
        {
            get => new Command(HandleSaveCommand);
        }

        /// <summary>
        /// Command for when the save button is pressed
        /// </summary>
        async void HandleSaveCommand()
        {
            // Whitespace-only input counts as empty. For example, a password of three spaces shows
            // the error, no connection is attempted, and IsLoading is still set to false below.
            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
            {
                await Utilities.ShowMessage(Translator.Translate("4467", "Error"),
                    Translator.NonTranslate("Username or password may not be empty."));
            }
            else
            {
                IsLoading = true;

                // The address goes through Utilities.CleanUpUrl before connecting; on success the
                // base class stores the connection's own Url, not this string.
                var cleanUrl = Utilities.CleanUpUrl(SynergyAddress);
                try
                {
                    // Uses the authentication scheme already stored in settings, so the scheme
                    // saved on success is unchanged. Error branches inside ConnectToSynergy show
                    // their own message and return normally; thrown exceptions land in the catch
                    // below.
                    await ConnectToSynergy(cleanUrl, Username, Password, _settingsDataSource.AuthenticationScheme);
                }
                catch (Exception ex)
                {
                    await Utilities.HandleException(ex, null, nameof(HandleSaveCommand));
                }
            }

            // Clears the busy state after the validation message and after the connection attempt,
            // whether it succeeded, showed a message or threw.
            IsLoading = false;
        }
        #endregion Commands
    }
}
