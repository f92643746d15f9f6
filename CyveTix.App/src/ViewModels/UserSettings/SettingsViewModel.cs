/*
 * Backs the settings screen. Each time the view appears, it reads the current user, the stored
 * settings and the application info. From these it fills bindable labels, icons and visibility
 * flags. Taps go to commands that either navigate to a page or open a drawer view model. Drawers
 * opened from here are given callbacks (Changed, ThemeChanged, TypeApplied, and the mail and maps
 * selection delegates) that rerun the matching Prepare step or patch the labels, so the screen
 * updates without reappearing. PreparePreferences fills the email and navigation client lists, and
 * the email and navigation commands and their selection callbacks read those lists later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using DryIoc;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels.UserSettings
{
    /// <summary>
    /// Every setter below compares the new value with the stored one and raises PropertyChanged
    /// only on a real change. Rebuilding every section on each appearance therefore does not notify
    /// bindings about values that stayed the same.
    /// </summary>
    public class SettingsViewModel : BaseViewModel, ISettingsViewModel
    {
		private readonly INavigationService _navigationService;
        /// <summary>
        /// Protected so derived view models share the same stored settings. This class reads
        /// TipsRead, StartupView, MenuType and SelectedTheme through it, and writes TipsRead,
        /// SelectedTheme and MenuType back.
        /// </summary>
        protected readonly ICoreSettings _settings;
        private readonly ICoreApplicationInfo _applicationInfo;
        /// <summary>
        /// Not readonly, and it may be null. PrepareSecurity checks it for null before building the
        /// extra security text, and leaves that text out when it is null.
        /// </summary>
        private ISecurityHandler _securityHandler;
        private readonly IConnection _connection;

        /// <summary>
        /// PreparePreferences rebuilds this list on each full-mode appearance and the email drawer
        /// receives it. MailClientSelected walks it to clear the previous default.
        /// </summary>
        private ObservableCollection<IMailClientHandler> _availableEmail;
        /// <summary>
        /// Holds only the maps clients that report CanNavigate. It is passed to the navigation
        /// drawer and walked by MapsClientSelected.
        /// </summary>
        private ObservableCollection<IMapsHandler> _availableNavigation;

        /// <summary>
        /// FeedbackCommand is the only command created once, here. Every other command property
        /// builds a new Command each time it is read.
        /// </summary>
        public SettingsViewModel(INavigationService navigationService, ICoreSettings settings, ICoreApplicationInfo applicationInfo, ISecurityHandler securityHandler, IConnection connection)
        {
			// Used as the first argument of every AnalyticsCore.SendEvent call in this class, so
			// all events from this screen are grouped under one name.
			AnalyticsScreenName = "SettingsCard";

			_navigationService = navigationService;
			_settings = settings;
            _applicationInfo = applicationInfo;
            _securityHandler = securityHandler;
            _connection = connection;

            Titlebar = new TitlebarViewModel(Translator.Translate("8799", "Settings"), true, true);

            // Created once, unlike the other commands, so FeedbackCommand always returns the same
            // instance.
            FeedbackCommand = new Command(HandleFeedbackCommand);
        }

        /// <summary>
        /// Runs on every appearance, so each section is recomputed from current state. PushOptions
        /// and ExtraSettingsCells are replaced with new collections rather than appended to, so
        /// repeated visits do not duplicate rows.
        /// </summary>
        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);

            // A null Parameter counts as full mode. Basic mode skips menu options, notifications,
            // extension cells and preferences, so their flags and collections keep their previous
            // values, or their defaults on first appearance.
            if (Parameter != null && Parameter.IsBasicMode)
            {
                PrepareLogin();
                PrepareSecurity();
                PrepareTheme();
                PrepareAbout();
            }
            else
            { 
                PrepareLogin();
                PrepareMenuOptions();
                PrepareSecurity();
                PrepareNotifications();
                PrepareExtraSettings();
                PreparePreferences();
                PrepareTheme();
                PrepareAbout();
                
                // The edit-menu tip appears only when menu editing is allowed and its id is not
                // yet in TipsRead. Dismissing the tip or tapping the edit-menu row records the id,
                // and it stays hidden until ResetTipsCommand empties the list.
                if(_applicationInfo.IsEditMenuVisible && !_settings.TipsRead.Contains(CoreTooltips.EditMenuInSettings))
                    ShowTip(CoreTooltips.EditMenuInSettings, Translator.Translate("44097", "Change the menu order here."), LayoutOptions.Start,LayoutOptions.Start, new Thickness(16, 400, 16, 0), TipHelper.TipDirection.Up, LayoutOptions.Start,0);
            }

            // Set in both modes, because PrepareAbout and the other steps do not touch the
            // reset-tips row.
            IsResetTipsVisible = _applicationInfo.UseTips;
        }

        /// <summary>
        /// Persists the dismissed id through TipHelper into _settings, so the TipsRead check in
        /// OnViewIsAppearing skips that tip next time.
        /// </summary>
        public override void TipDismissed(string identifier)
        {
            base.TipDismissed(identifier);
            TipHelper.StoreReadSetting(identifier, _settings);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Clears the busy flag once initialisation in the base class has finished, so the
            // screen is not left in a loading state before any command runs.
            IsLoading = false;
        }

        /// <summary>
        /// Section headers are upper-cased with the current culture's casing rules, so each
        /// language gets its own capital letters. LegalHeader below is left in its translated case.
        /// </summary>
        public string MenuSettingsHeader => Translator.Translate("35284", "Preferences").ToUpper(CultureInfo.CurrentCulture);
        public string SecurityHeader => Translator.Translate("32783", "Security").ToUpper(CultureInfo.CurrentCulture);
        public string NotificationsHeader => Translator.Translate("42017", "Notifications").ToUpper(CultureInfo.CurrentCulture);
		public string DefaultAppsHeader => Translator.Translate("43657", "Default Apps").ToUpper(CultureInfo.CurrentCulture);
		public string AboutHeader => Translator.Translate("10011", "About").ToUpper(CultureInfo.CurrentCulture);
        public string LegalHeader => Translator.Translate("38203", "Terms and conditions");

        public string PinLabel => Translator.Translate("43648", "Lock app");
		public string HomePageLabel => Translator.Translate("22512", "HomePage");
		public string MenuEntriesLabel => Translator.TranslateToDo("Menu Entries");
		public string MenuEntriesSubLabel => Translator.TranslateToDo("Change your menu entries");
		public string EmailLabel => Translator.Translate("39343", "Email");
		public string NavigationLabel => Translator.Translate("37459", "Navigation");

		public string EulaLabel => Translator.Translate("41550", "End User License Agreement");
        public string PrivacyLabel => Translator.Translate("41646", "Privacy Statement");
        public string ResetTipsLabel => Translator.Translate("43955", "Reset Tips");

        public string OnLabel => Translator.Translate("8877", "On");
        public string OffLabel => Translator.Translate("1525", "Off");
        public string MenuCustomizationDescription => Translator.Translate("37463", "Edit Menu");

        private string _menuCustomizationSubDescription;
        /// <summary>
        /// The setter also raises MenuCustomizationHasDescription. That property is computed from
        /// this value and has no setter of its own to announce changes.
        /// </summary>
        public string MenuCustomizationSubDescription
        {
            get { return _menuCustomizationSubDescription; }
            set
            {
                if (string.Equals(_menuCustomizationSubDescription, value, StringComparison.Ordinal))
                    return;

                _menuCustomizationSubDescription = value;
                OnPropertyChanged(nameof(MenuCustomizationHasDescription));
                OnPropertyChanged(nameof(MenuCustomizationSubDescription));
            }
        }


        public string AppearanceLabel => Translator.Translate("37009", "Theme");
		public string MenuTypeLabel => Translator.Translate("32432", "Menu Style");
		public string FeedbackLabel => Translator.Translate("43897", "Feedback");
		public string LogoutLabel => Translator.Translate("6167", "Log Off");
        public string LicensesLabel => Translator.Translate("42575", "Licenses");
        public string VersionHistoryLabel => Translator.Translate("35419", "Version Information");

		public string PoweredBy => Translator.TranslateToDo("Powered by");

		/// <summary>
		/// These icon properties call SvgIconLoader.GetStream again on every read rather than
		/// caching a stream.
		/// </summary>
		public Stream CalvetroLogo => SvgIconLoader.GetStream(CoreIcons.CalvetroLogo);
        public Stream LinkIcon => SvgIconLoader.GetStream(CoreIcons.Hyperlink);
        public Stream LogOutIcon => SvgIconLoader.GetStream(CoreIcons.Logout);

        private SettingConfigurationParameter _parameter;
        /// <summary>
        /// Read in OnViewIsAppearing only, to choose between basic and full mode.
        /// </summary>
        public SettingConfigurationParameter Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value)) return;
                _parameter = value;
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value)) return;
                _titlebar = value;
                OnPropertyChanged();
            }
        }

        public Stream ChevronIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);

        private string _accountTitle;
		public string AccountTitle
		{
			get => _accountTitle;
			set
			{
				if (string.Equals(_accountTitle, value, StringComparison.Ordinal)) return;
				_accountTitle = value;
				OnPropertyChanged();
			}
		}

		private ImageSource _accountPicture;
		public ImageSource AccountPicture
		{
			get => _accountPicture;
			set
			{
				if (Equals(_accountPicture, value)) return;
				_accountPicture = value;
				OnPropertyChanged();
			}
		}

		private string _accountSubTitle;
		public string AccountSubTitle
		{
			get => _accountSubTitle;
			set
			{
				if (string.Equals(_accountSubTitle, value, StringComparison.Ordinal)) return;
				_accountSubTitle = value;
				OnPropertyChanged();
			}
		}

        private string _pinStatus;
        public string PinStatus
        {
            get => _pinStatus;
            set
            {
                if (string.Equals(_pinStatus, value, StringComparison.Ordinal)) return;
                _pinStatus = value;
                OnPropertyChanged();
            }
        }

        private bool _isPINEnabled;
        public bool IsPINEnabled
        {
            get => _isPINEnabled;
            set
            {
                if (_isPINEnabled == value) return;
                _isPINEnabled = value;
                OnPropertyChanged();
            }
        }

        private string _pinSubLabel;
        public string PinSubLabel
        {
            get => _pinSubLabel;
            set
            {
                if (string.Equals(_pinSubLabel, value, StringComparison.Ordinal)) return;
                _pinSubLabel = value;
                OnPropertyChanged();
            }
        }

		private string _homePageSubLabel;
		public string HomePageSubLabel
		{
			get => _homePageSubLabel;
			set
			{
				if (string.Equals(_homePageSubLabel, value, StringComparison.Ordinal)) return;
				_homePageSubLabel = value;
				OnPropertyChanged();
			}
		}

        private bool _showHomePageOptions;
        public bool ShowHomePageOptions
        {
            get => _showHomePageOptions;
            set
            {
                if (_showHomePageOptions == value) return;
                _showHomePageOptions = value;
                OnPropertyChanged();
            }
        }

        private Stream _homePageIcon;
        public Stream HomePageIcon
        {
            get => _homePageIcon;
            set
            {
                if (Equals(_homePageIcon, value)) return;
                _homePageIcon = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<ExtraSettingsCell> _extraSettingsCells;
        public ObservableCollection<ExtraSettingsCell> ExtraSettingsCells
        {
            get => _extraSettingsCells;
            set
            {
                if (Equals(_extraSettingsCells, value)) return;
                _extraSettingsCells = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<NotificationSubject> _pushOptions;
		public ObservableCollection<NotificationSubject> PushOptions
        {
            get => _pushOptions;
            set
            {
                if (Equals(_pushOptions, value)) return;
				_pushOptions = value;
                OnPropertyChanged();
            }
        }

        private bool _isNotificationsVisible;
        public bool IsNotificationsVisible
        {
            get => _isNotificationsVisible;
            set
            {
                if (_isNotificationsVisible == value) return;
                _isNotificationsVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isExtraSettingsVisible;
        public bool IsExtraSettingsVisible
        {
            get => _isExtraSettingsVisible;
            set
            {
                if (_isExtraSettingsVisible == value) return;
                _isExtraSettingsVisible = value;
                OnPropertyChanged();
            }
        }

		private string _emailSubLabel;
		public string EmailSubLabel
		{
			get => _emailSubLabel;
			set
			{
				if (string.Equals(_emailSubLabel, value, StringComparison.Ordinal)) return;
				_emailSubLabel = value;
				OnPropertyChanged();
			}
		}

		private string _navigationSubLabel;
		public string NavigationSubLabel
		{
			get => _navigationSubLabel;
			set
			{
				if (string.Equals(_navigationSubLabel, value, StringComparison.Ordinal)) return;
				_navigationSubLabel = value;
				OnPropertyChanged();
			}
		}

		private bool _isNavigationVisible;
		public bool IsNavigationVisible
		{
			get => _isNavigationVisible;
			set
			{
				if (_isNavigationVisible == value) return;
				_isNavigationVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _isNavigationEnabled;
		public bool IsNavigationEnabled
		{
			get => _isNavigationEnabled;
			set
			{
				if (_isNavigationEnabled == value) return;
				_isNavigationEnabled = value;
				OnPropertyChanged();
			}
		}

		private bool _isEmailVisible;
		public bool IsEmailVisible
		{
			get => _isEmailVisible;
			set
			{
				if (_isEmailVisible == value) return;
				_isEmailVisible = value;
				OnPropertyChanged();
			}
		}

		private bool _isEmailEnabled;
		public bool IsEmailEnabled
		{
			get => _isEmailEnabled;
			set
			{
				if (_isEmailEnabled == value) return;
				_isEmailEnabled = value;
				OnPropertyChanged();
			}
		}


		private bool _isDefaultAppsVisible;
		public bool IsDefaultAppsVisible
		{
			get => _isDefaultAppsVisible;
			set
			{
				if (_isDefaultAppsVisible == value) return;
				_isDefaultAppsVisible = value;
				OnPropertyChanged();
			}
		}

        private bool _isAboutVisible;
        public bool IsAboutVisible
        {
            get => _isAboutVisible;
            set
            {
                if (_isAboutVisible == value) return;
				_isAboutVisible = value;
                OnPropertyChanged();
            }
        }

		private ImageSource _emailIcon;
		public ImageSource EmailIcon
		{
			get => _emailIcon;
			set
			{
				if (Equals(_emailIcon, value)) return;
				_emailIcon = value;
				OnPropertyChanged();
			}
		}

		private ImageSource _navigationIcon;
		public ImageSource NavigationIcon
		{
			get => _navigationIcon;
			set
			{
				if (Equals(_navigationIcon, value)) return;
				_navigationIcon = value;
				OnPropertyChanged();
			}
		}

		private bool _isPrivacyVisible;
		public bool IsPrivacyVisible
		{
			get => _isPrivacyVisible;
			set
			{
				if (_isPrivacyVisible == value) return;
				_isPrivacyVisible = value;
				OnPropertyChanged();
			}
		}

        private bool _isAppearanceVisible;
        public bool IsAppearanceVisible
        {
            get => _isAppearanceVisible;
            set
            {
                if (_isAppearanceVisible == value) return;
                _isAppearanceVisible = value;
                OnPropertyChanged();
            }
        }
        private bool _isAccountUserNameVisible;
        public bool IsAccountUserNameVisible
        {
            get => _isAccountUserNameVisible;
            set
            {
                if (_isAccountUserNameVisible == value) return;
                _isAccountUserNameVisible = value;
                OnPropertyChanged();
            }
        }
        private bool _isAccountUrlVisible;
        public bool IsAccountUrlVisible
        {
            get => _isAccountUrlVisible;
            set
            {
                if (_isAccountUrlVisible == value) return;
                _isAccountUrlVisible = value;
                OnPropertyChanged();
            }
        }

        private string _accountUserName;
        public string AccountUserName
        {
            get { return _accountUserName; }
            set
            {
                if (string.Equals(_accountUserName, value, StringComparison.Ordinal)) return;
                _accountUserName = value;
                OnPropertyChanged();
            }
        }
        private string _accountUrl;
        public string AccountUrl
        {
            get { return _accountUrl; }
            set
            {
                if (string.Equals(_accountUrl, value, StringComparison.Ordinal)) return;
                _accountUrl = value;
                OnPropertyChanged();
            }
        }

        private string _appName;
        public string AppName
        {
            get => _appName;
            set
            {
                if (string.Equals(_appName, value, StringComparison.Ordinal)) return;
                _appName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built from Xamarin.Essentials AppInfo. A version string of 2.3.1 with build 45 gives the
        /// translated word followed by " 2.3.1 (45)".
        /// </summary>
        public string AppVersion => Translator.Translate("3823", "Version") + " " + AppInfo.VersionString + " (" + AppInfo.BuildString + ")";

        private bool _isFilterVisible;
        public bool IsFilterVisible
        {
            get => _isFilterVisible;
            set
            {
                if (_isFilterVisible == value) return;
                _isFilterVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isFeedbackVisible;
        public bool IsFeedbackVisible
        {
            get => _isFeedbackVisible;
            set
            {
                if (_isFeedbackVisible == value) return;
                _isFeedbackVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isResetTipsVisible;
        public bool IsResetTipsVisible
        {
            get => _isResetTipsVisible;
            set
            {
                if (_isResetTipsVisible == value) return;
                _isResetTipsVisible = value;
                OnPropertyChanged();
            }
        }

        private string _appearanceSubLabel;
        public string AppearanceSubLabel
        {
            get => _appearanceSubLabel;
            set
            {
                if (string.Equals(_appearanceSubLabel, value, StringComparison.Ordinal)) return;
                _appearanceSubLabel = value;
                OnPropertyChanged();
            }
        }

		private string _menuTypeSubLabel;
		public string MenuTypeSubLabel
		{
			get => _menuTypeSubLabel;
			set
			{
				if (string.Equals(_menuTypeSubLabel, value, StringComparison.Ordinal)) return;
				_menuTypeSubLabel = value;
				// Also raises a change for MenuTypeCommand. That getter builds a new Command, so
				// any binding to it re-reads and receives a fresh instance.
				OnPropertyChanged(nameof(MenuTypeCommand));
				OnPropertyChanged();
			}
		}

		private Stream _menuTypeIcon;
		public Stream MenuTypeIcon
		{
			get => _menuTypeIcon;
			set
			{
				if (Equals(_menuTypeIcon, value)) return;
				_menuTypeIcon = value;
				// Raises MenuTypeCommand as well, matching MenuTypeSubLabel, so both menu-type
				// values refresh bindings on the command.
				OnPropertyChanged(nameof(MenuTypeCommand));
				OnPropertyChanged();
			}
		}

        /// <summary>
        /// True for any text that is not null, empty or whitespace only, so a description of only
        /// spaces counts as no description.
        /// </summary>
        public bool MenuCustomizationHasDescription => !string.IsNullOrWhiteSpace(MenuCustomizationSubDescription);

        public ICommand CalvetroLinkCommand => new Command(HandleCalvetroLinkCommand);

        /// <summary>
        /// Opens a fixed web address in the system browser through Xamarin.Essentials Browser. The
        /// screen shows no busy state and sends no analytics event for it.
        /// </summary>
        private async void HandleCalvetroLinkCommand()
        {
            await Browser.OpenAsync(new Uri("https://www.vendor.example/"));
        }

        public ICommand ResetTipsCommand => new Command(HandleResetTipsCommand);

        /// <summary>
        /// Replacing TipsRead with an empty list makes every tip id unread again, so tips such as
        /// the edit-menu tip return at their next check. The notification bar confirms the reset
        /// without navigating away.
        /// </summary>
        private void HandleResetTipsCommand()
        {
            _settings.TipsRead = new List<string>();
            NotificationService.ShowNotificationBarOnly(Translator.Translate("43955", "Reset Tips"), Translator.TranslateToDo("We will show all the tips again!"), 0, 0, false);
        }

		public ICommand HomePageCommand => new Command(HandleHomePageCommand);

		/// <summary>
		/// For Horizontal and Vertical menu types the start page is not chosen here, and a message
		/// appends the current type name in parentheses. For any other type, IsLoading is raised
		/// around the awaited navigation so the busy state lasts while the page is pushed.
		/// </summary>
		public async void HandleHomePageCommand()
        {
            if (_settings.MenuType == MenuType.Horizontal || _settings.MenuType == MenuType.Vertical)
            {
                await Utilities.ShowMessage(Translator.Translate("11593", "Not applicable") + " (" + MenuTypeHelper.GetMenuTypeName(_settings.MenuType) + ")");
            }
            else
            {
                IsLoading = true;
                AnalyticsCore.SendEvent(AnalyticsScreenName, "HomePageTapped");
                await _navigationService.NavigateTo<IHomepageSettingsViewModel>();
                IsLoading = false;
            }

			
		}

		public ICommand MenuEntriesCommand => new Command(HandleMenuEntriesCommand);

		/// <summary>
		/// Goes to the same home page settings view model as HomePageCommand, but without the
		/// menu-type check and with its own analytics event name.
		/// </summary>
		public async void HandleMenuEntriesCommand()
		{
			IsLoading = true;
			AnalyticsCore.SendEvent(AnalyticsScreenName, "MenuEntriesTapped");
            await _navigationService.NavigateTo<IHomepageSettingsViewModel>();
			IsLoading = false;
        }

        public ICommand VersionHistoryCommand => new Command(HandleVersionHistoryCommand);

        /// <summary>
        /// Navigates without touching IsLoading, unlike most of the other page commands here.
        /// </summary>
        private async void HandleVersionHistoryCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "VersionHistoryTapped");
            await _navigationService.NavigateTo<IVersionHistoryViewModel>();
        }

        public ICommand SecurityCommand => new Command(HandleSecurityCommand);

        /// <summary>
        /// Resolves the concrete SecuritySettingsViewModel so it can subscribe to Changed. That
        /// event reruns PrepareSecurity, which refreshes PinStatus, IsPINEnabled and PinSubLabel
        /// after the drawer changes PIN or security options. The handler is attached to whatever
        /// instance the container returns on each tap.
        /// </summary>
        private void HandleSecurityCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SecurityTapped");

            var drawer = IoC.Container.Resolve<ISecuritySettingsViewModel>() as SecuritySettingsViewModel;
            drawer.Changed += () => PrepareSecurity();

            _navigationService.ShowDrawer<ISecuritySettingsViewModel>(drawer);
        }


		public ICommand AppearanceCommand => new Command(HandleAppearanceCommand);

		private void HandleAppearanceCommand()
        {

			// Same pattern as the security drawer, with ThemeChanged rerunning PrepareTheme.
			// Showing the drawer is wrapped in ExecuteIfNotBusy.
			var handlerIndex = IoC.Container.Resolve<IThemeSettingsViewModel>();
            var casted = handlerIndex as ThemeSettingsViewModel;
            casted.ThemeChanged += () => PrepareTheme();

            ExecuteIfNotBusy(async () =>
            {
                await _navigationService.ShowDrawer<IThemeSettingsViewModel>(casted);
            });
            
		}


		public ICommand MenuTypeCommand => new Command(HandleMenuTypeCommand);

		/// <summary>
		/// TypeApplied is assigned rather than added to, so OnMenuTypeChanged replaces any callback
		/// the resolved instance already held.
		/// </summary>
		private void HandleMenuTypeCommand()
        {

			var drawer = IoC.Container.Resolve<IMenuTypeSettingsViewModel>() as MenuTypeSettingsViewModel;
			drawer.TypeApplied = OnMenuTypeChanged;
            ExecuteIfNotBusy(async () =>
            {
                await _navigationService.ShowDrawer<IMenuTypeSettingsViewModel>(drawer);
            });
            
		}

		public ICommand PushCellCommand => new Command<NotificationSubject>(HandlePushCellCommand);

		/// <summary>
		/// The analytics event is always sent, with a null title when the cell or its handler is
		/// missing. Handlers with advanced push and a settings type open that view model with the
		/// handler as its parameter. Any other handler falls back to the cell's own tap handling. A
		/// null cell or handler does nothing beyond the event.
		/// </summary>
		public void HandlePushCellCommand(NotificationSubject cell)
		{
		    AnalyticsCore.SendEvent(AnalyticsScreenName, "NotificationCellTapped", cell?.PushHandler?.NotificationsTitle);
            if (cell?.PushHandler != null)
            {
                if (cell.PushHandler.IsAdvancedPushEnabled && cell.PushHandler.SettingsViewModelType != null)
                {
                    _navigationService.NavigateTo(cell.PushHandler.SettingsViewModelType, cell.PushHandler);
                }
                else
                {
                    cell.HandleTap();
                }
            }
		}
		
        public ICommand NavigationCommand => new Command(HandleNavigationCommand);

		/// <summary>
		/// The drawer is given the filtered maps client list and MapsClientSelected as its
		/// selection callback, so choosing a client updates this screen's row directly.
		/// </summary>
		public void HandleNavigationCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "MapsClientTapped");
            _navigationService.ShowDrawer<IMapsClientsViewModel>(new MapsClientsViewModel(_availableNavigation, MapsClientSelected));

        }
		
        public ICommand EmailCommand => new Command(HandleEmailCommand);

		/// <summary>
		/// Same as the navigation drawer, with the email client list and MailClientSelected.
		/// </summary>
		public void HandleEmailCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EmailClientTapped");
            _navigationService.ShowDrawer<IMailClientsViewModel>(new MailClientsViewModel(_availableEmail, MailClientSelected));

		}

        public ICommand FilterCommand => new Command(HandleFilterCommand);

        /// <summary>
        /// Tapping edit menu counts as seeing the edit-menu tip. The tip is stored as read and
        /// removed from the screen before navigating, so it does not return on the next appearance.
        /// </summary>
        public async void HandleFilterCommand()
        {
            TipHelper.StoreReadSetting(CoreTooltips.EditMenuInSettings, _settings);
            RemoveTip(CoreTooltips.EditMenuInSettings);
            IsLoading = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EditMenuTapped");
            await _navigationService.NavigateTo<IMenuEditorViewModel>();
            IsLoading = false;
        }

        public ICommand EulaCommand => new Command(HandleEulaCommand);

        /// <summary>
        /// The EULA content is loaded through FileReader using the application info and opened in
        /// the web viewer with the translated title. IsLoading covers both the load and the
        /// navigation.
        /// </summary>
        private async void HandleEulaCommand()
        {
            IsLoading = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EulaTapped");
            var eula = FileReader.LoadEula(_applicationInfo);
            await _navigationService.NavigateTo<IWebViewerViewModel>(new WebViewerNavigationParameter(eula, Translator.Translate("41550", "End User License Agreement")));
            IsLoading = false;
        }

        public ICommand FeedbackCommand { get; }

        /// <summary>
        /// Clears IsLoading after the feedback page is pushed, without setting it first.
        /// </summary>
        public async void HandleFeedbackCommand()
        {
            await _navigationService.NavigateTo<IFeedbackTextViewModel>();
            IsLoading = false;
        }

        public ICommand PrivacyCommand => new Command(HandlePrivacyCommand);

        private async void HandlePrivacyCommand()
        {
            IsLoading = true;
            AnalyticsCore.SendEvent(AnalyticsScreenName, "PrivacyStatementTapped");
            var privacy = FileReader.LoadPrivacyStatement(_applicationInfo);
            await _navigationService.NavigateTo<IWebViewerViewModel>(new WebViewerNavigationParameter(privacy, Translator.Translate("41646", "Privacy Statement")));
            IsLoading = false;
        }

        public ICommand LogoutCommand => new Command(HandleLogoutCommand);

        /// <summary>
        /// Logout is handed entirely to the connection, and this view model changes no state of its
        /// own.
        /// </summary>
        private void HandleLogoutCommand()
        {
            _connection.Logout();
        }

        public ICommand LicensesCommand => new Command(HandleLicensesCommand);

        private async void HandleLicensesCommand()
        {
            await _navigationService.NavigateTo<ILicensesViewModel>();
            IsLoading = false;
        }

        /// <summary>
        /// Copies the current user's name, image, server name and user name into the account
        /// properties. Both visibility flags follow whether ServerName is non-empty, so an empty
        /// server name hides both the user name row and the URL row.
        /// </summary>
        private void PrepareLogin()
        {
            var user = _applicationInfo.CurrentUser;

            AccountTitle = user.Name;
            AccountPicture = user.Image;
            AccountUrl = user.ServerName;
            AccountUserName = user.UserName;
            IsAccountUserNameVisible = !string.IsNullOrEmpty(AccountUrl);
            IsAccountUrlVisible = !string.IsNullOrEmpty(AccountUrl);
        }

        /// <summary>
        /// Takes the home page label from the first NavigationMenuItem whose Identifier equals
        /// StartupView. When StartupView is null or empty, the lambda matches the first navigation
        /// item in the menu's own order. If nothing matched or the translated caption is blank, it
        /// falls back to the navigation item with the lowest Order. With no navigation items at
        /// all, the label stays empty and a generic home icon is used.
        /// </summary>
        private void PrepareMenuOptions()
        {
            var currentValue = _settings.StartupView;
            var currentLabelHomePage = string.Empty;
            
            var homeMenuItem = _applicationInfo.Menu.OfType<NavigationMenuItem>().FirstOrDefault(o => o.Identifier.Equals(currentValue) || string.IsNullOrEmpty(currentValue));
            if (homeMenuItem != null)
            {
                var menuItem = homeMenuItem;
                currentLabelHomePage = Translator.Translate(menuItem.TermId, menuItem.Caption);
                HomePageIcon = menuItem.IconSource;
            }

            MenuCustomizationSubDescription = _applicationInfo.CustomMenuSubDescription;

            if (string.IsNullOrWhiteSpace(currentLabelHomePage))
            {
                // OrderBy is a stable sort, so items with equal Order keep their menu order and
                // the first one listed wins.
                var firstMenuItem = _applicationInfo.Menu.OrderBy(o => o.Order).FirstOrDefault(x => x as NavigationMenuItem != null);
                if (firstMenuItem != null)
                {
                    var menuItem = firstMenuItem as NavigationMenuItem;
                    currentLabelHomePage = Translator.Translate(menuItem.TermId, menuItem.Caption);
                    HomePageIcon = menuItem.IconSource;
                }
                else
                {
                    HomePageIcon = SvgIconLoader.GetStream(CoreIcons.Home);
                }
            }

            HomePageSubLabel = currentLabelHomePage;

            ShowHomePageOptions = false;   //hide by default
            if (_applicationInfo.IsEditMenuVisible) 
            {
                ShowHomePageOptions = true;
            }
            
            // When no menu type is stored, the app's DefaultMenuType is used, and its MenuType if
            // that is also None. For example, stored None, default None and app Vertical give
            // Vertical. The resolved value is only displayed, never written back.
            var type = _settings.MenuType;
            if (type == MenuType.None) type = _applicationInfo.DefaultMenuType != MenuType.None ? _applicationInfo.DefaultMenuType : _applicationInfo.MenuType;

            MenuTypeSubLabel = MenuTypeHelper.GetMenuTypeName(type);
            MenuTypeIcon = MenuTypeHelper.GetMenuTypeIcon(type);

            // Must come after the menu type label, icon and HomePageSubLabel are set, because it
            // may overwrite the home page values with them. It tests the stored
            // _settings.MenuType, not the resolved type, so a stored None leaves the home page
            // values alone.
            CheckMenuTypeSetting();
		}

		private void PrepareTheme()
		{
		    // When themes are shown, a stored value of None means no theme was chosen yet. The app
		    // default is then written back to _settings, so the default is persisted the first
		    // time this section is prepared.
		    IsAppearanceVisible = _applicationInfo.IsThemeSettinsVisible;
            if (IsAppearanceVisible)
            {
                var selectedTheme = (ThemeHelper.Theme)_settings.SelectedTheme;
                if (selectedTheme == ThemeHelper.Theme.None)
                {
                    _settings.SelectedTheme = (int)_applicationInfo.DefaultTheme;
                    selectedTheme = _applicationInfo.DefaultTheme;
                }
                AppearanceSubLabel = ThemeHelper.GetNameOfTheme(selectedTheme);
		    }
		}

        /// <summary>
        /// Examples with a handler captioned X: PIN set and X supported and enabled gives "PIN is
        /// on, X enabled". PIN set and X not active gives "PIN is on, X disabled". No PIN gives
        /// "PIN is off, X disabled". With no handler, the suffix is left out. Because the method
        /// awaits GetPINCode, these values are assigned after that call completes.
        /// </summary>
        private async void PrepareSecurity()
        {
			var pin = await _settings.GetPINCode();
			if (!string.IsNullOrEmpty(pin))
			{
				PinStatus = OnLabel;
				IsPINEnabled = true;
                var securityEnabled = _securityHandler != null && _securityHandler.IsSupported && _securityHandler.IsEnabled;
                var securityText = "";
                if (securityEnabled)
                {
                    securityText = $", {Translator.Translate("43651", "{%} enabled").Replace("{%}", _securityHandler.Caption)}";
                }
                else if (_securityHandler != null)
                {
                    securityText = $", {Translator.Translate("43652", "{%} disabled").Replace("{%}", _securityHandler.Caption)}";
                }

				PinSubLabel = $"{Translator.Translate("43649", "PIN is on")}{securityText}";
			}
			else
			{
				PinStatus = OffLabel;
				IsPINEnabled = false;
                var securityText = "";
                if (_securityHandler != null)
                {
                    securityText = $", {Translator.Translate("43652", "{%} disabled").Replace("{%}", _securityHandler.Caption)}";
                }
                PinSubLabel = $"{Translator.Translate("43650", "PIN is off")}{securityText}";
			}
        }

        /// <summary>
        /// Resolves every ISettingsExtension registration, and only extensions with showSetting
        /// true get a cell. A null container yields null through ?. and hides the section.
        /// Otherwise the section is visible only when at least one cell was added.
        /// </summary>
        private void PrepareExtraSettings()
        {
            ExtraSettingsCells = new ObservableCollection<ExtraSettingsCell>();
            var extraSettings = IoC.Container?.ResolveMany<ISettingsExtension>();
            if (extraSettings != null)
            {
                foreach (var setting in extraSettings)
                {
                    if (setting.showSetting)
                    {
                        ExtraSettingsCells.Add(new ExtraSettingsCell(setting, _navigationService));
                    }
                }

                IsExtraSettingsVisible = ExtraSettingsCells.Count > 0;
            }
            else
            {
                IsExtraSettingsVisible = false;
            }
        }

        /// <summary>
        /// Only handlers with IsPushEnabled get a row. The row's toggle state and On or Off
        /// sub-label both come from IsNotificationsEnabled. Visibility is taken from the new
        /// collection's count, so a null container still leaves an empty list and a hidden section.
        /// </summary>
        private void PrepareNotifications()
		{
			PushOptions = new ObservableCollection<NotificationSubject>();
			var push = IoC.Container?.ResolveMany<IPushHandler>();
            if (push != null)
            {
                foreach (var pushHandler in push)
                {
                    if (pushHandler.IsPushEnabled)
                    {
                        // Application.Current must be an CalvetroApplication, or this cast throws.
                        var pushText = new NotificationSubject((CalvetroApplication)Application.Current, _applicationInfo)
                        {
                            PushHandler = pushHandler,
                            PushEnabled = pushHandler.IsNotificationsEnabled,
                            SubLabel = pushHandler.IsNotificationsEnabled ? OnLabel : OffLabel,
                            ShowToggle = pushHandler.ShowAsToggleInSettings,
                            ShowSubLabel = ShowSubLabel(pushHandler)
                        };
                        PushOptions.Add(pushText);
                    }
                }
			}

            IsNotificationsVisible = PushOptions.Count > 0;
		}

        /// <summary>
        /// The app-wide hide flag wins. Otherwise the state text appears only for rows not shown as
        /// toggles, so a row shows either a switch or text, never both.
        /// </summary>
        private bool ShowSubLabel(IPushHandler pushHandler)
        {
            if (_applicationInfo.HideNotificationsStateLabelInSettings)
                return false;

            return !pushHandler.ShowAsToggleInSettings;
        }

		/// <summary>
		/// The feedback row appears only when a feedback view model is registered. Email rows are
		/// visible with at least one supported client and enabled with more than one. Navigation
		/// rows need more than one maps client that can navigate for both flags. For example, one
		/// mail client and one maps client show a disabled email row, hide navigation, and still
		/// show the default apps section.
		/// </summary>
		private void PreparePreferences()
        {
            IsFilterVisible = _applicationInfo.IsEditMenuVisible;
            IsFeedbackVisible = IoC.Container.IsRegistered<IFeedbackTextViewModel>();

            _availableEmail = new ObservableCollection<IMailClientHandler>();
            var selectedEmail = Utilities.GetSelectedMailClient();
            // The sub-label and icon are set only when a client is selected. With no selection,
            // they keep their previous values.
            if (selectedEmail != null)
            {
                EmailSubLabel = selectedEmail.Caption;
                // Looks up the embedded resource in the assembly of this instance's runtime type.
                EmailIcon = ImageSource.FromResource(selectedEmail.IconLocation, GetType());
            }
			foreach (var emailClient in Utilities.GetSupportedMailClients())
			{
				_availableEmail.Add(emailClient);
			}
			IsEmailVisible = _availableEmail.Count > 0;
			IsEmailEnabled = _availableEmail.Count > 1;

			_availableNavigation = new ObservableCollection<IMapsHandler>();
            var selectedClient = Utilities.GetSelectedMapsClient();
            if (selectedClient != null)
            {
                NavigationSubLabel = selectedClient.Caption;
                NavigationIcon = ImageSource.FromResource(selectedClient.IconLocation, GetType());
			}
			foreach (var navigationClient in Utilities.GetDefinedMapsClients())
			{
				if (navigationClient.CanNavigate)
				{
					_availableNavigation.Add(navigationClient);
				}
            }
			// Unlike the email row, navigation is hidden as well as disabled when only one capable
			// client exists.
			IsNavigationVisible = _availableNavigation.Count > 1;
			IsNavigationEnabled = _availableNavigation.Count > 1;

            IsDefaultAppsVisible = IsNavigationVisible || IsEmailVisible;
        }

		/// <summary>
		/// AppName is filled only when the about section is shown, and otherwise keeps its previous
		/// value. The privacy and version history flags are copied from the application info on
		/// every call.
		/// </summary>
		private void PrepareAbout()
        {
            IsPrivacyVisible = _applicationInfo.IsPrivacyStatementVisible;

            if (_applicationInfo.IsAboutVisibleInSettings)
            {
                IsAboutVisible = true;
                AppName = _applicationInfo.AppDisplayName;
            }
            else
            {
                IsAboutVisible = false;
            }

            IsVersionHistoryVisible = _applicationInfo.IsVersionHistoryVisibleInSettings;
        }
        
		
        
        private bool _isVersionHistoryVisible;
        public bool IsVersionHistoryVisible
        {
            get => _isVersionHistoryVisible;
            set
            {
                if (_isVersionHistoryVisible == value) return;
                _isVersionHistoryVisible = value;
                OnPropertyChanged();
            }
        }

		/// <summary>
		/// Runs when the menu type drawer applies a type. It updates the labels, broadcasts the
		/// type through MessagingCenter, stores it, then resets navigation to the startup page.
		/// CheckMenuTypeSetting here still sees the previously stored MenuType, because the new
		/// value is stored two steps later.
		/// </summary>
		private void OnMenuTypeChanged(MenuType type)
		{
			MenuTypeSubLabel = MenuTypeHelper.GetMenuTypeName(type);
			MenuTypeIcon = MenuTypeHelper.GetMenuTypeIcon(type);

			CheckMenuTypeSetting();

            MessagingCenter.Instance.Send<ISettingsViewModel, MenuType>(this, "MenuTypeChanged", type);  //send message that home page is changed so we can build our page within the appShell
            _settings.MenuType = type;

            _navigationService.SetSinglePage<IStartupViewModel>(null);   //this can be used to do a single page navigation
		}

		/// <summary>
		/// For Vertical and Horizontal menus, the home page row shows the menu type instead. A type
		/// named N gives the menu style label followed by " (N)" and the menu type icon. Other
		/// types leave the home page values as PrepareMenuOptions set them.
		/// </summary>
		private void CheckMenuTypeSetting()
		{
			if (_settings.MenuType == MenuType.Vertical || _settings.MenuType == MenuType.Horizontal)
			{
                HomePageIcon = MenuTypeIcon;
				HomePageSubLabel = MenuTypeLabel + " (" + MenuTypeSubLabel + ")";
			}
		}

        /// <summary>
        /// Updates the navigation row and then clears IsCurrentDefault on every listed client
        /// before setting it on the chosen one, so only that client stays marked. Finally it closes
        /// the drawer popups.
        /// </summary>
        private async void MapsClientSelected(IMapsHandler client)
        {
            NavigationSubLabel = client.Caption;
            NavigationIcon = ImageSource.FromResource(client.IconLocation, GetType());
            foreach (var mapsClient in _availableNavigation)
            {
                mapsClient.IsCurrentDefault = false;
            }
            client.IsCurrentDefault = true;

            await _navigationService.CloseAllPopups();
        }

        /// <summary>
        /// Mirrors MapsClientSelected for mail clients, walking the email client list and closing
        /// the drawer popups afterwards.
        /// </summary>
        private async void MailClientSelected(IMailClientHandler client)
        {
            EmailSubLabel = client.Caption;
            EmailIcon = ImageSource.FromResource(client.IconLocation, GetType());
            foreach (var mailClient in _availableEmail)
            {
                mailClient.IsCurrentDefault = false;
            }
            client.IsCurrentDefault = true;

            await _navigationService.CloseAllPopups();
        }
    }
}
