/*
 * Runs the app's startup screen. When the view appears, it initializes the local database, the
 * image engine and application data. If the last startup was less than a day ago, it restores
 * cached server, settings and user info. It then connects to the server in a retry loop before
 * loading translations, server settings, analytics, the menu and the first page. Connection
 * details flow from the settings data source into the connection object and then through
 * GetSystemInfo, which stores server and user info in both the settings data source and the shared
 * application info. A numbered progress counter records the stage reached, so a failure can report
 * that number in an error dialog that offers retry or log off.
 */
using CyveTix.Repositories.Interfaces;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.Pin;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using Xamarin.Forms;

namespace CyveTix.Synergy.ViewModels
{
    public class StartupViewModel : BaseViewModel, IStartupViewModel
    {
        readonly INavigationService _navigationService;
        private readonly ISystemInfoRepository _systemInfoRepository;
        private readonly ISettingsDataSource _settingsDataSource;
        private readonly ISynergyConnection _synergyConnection;
        private readonly ISqlDataSource _sqlDataSource;
        private readonly IApplicationInfo _applicationInfo;
        private readonly ICoreImageEngine _imageEngine;
        private readonly IReachability _reachability;
        private readonly IConnection _connection;
        private readonly ICoreSettings _settings;
        /// <summary>
        /// Set by OnLogOut after a successful logout and by CreateConnection when credentials are
        /// missing. TryCreateConnection clears it at the start of each run and checks it only
        /// before each attempt, so a log-off takes effect at the next iteration, possibly after the
        /// current delay.
        /// </summary>
        private bool _abortConnect;

        public StartupViewModel(
            INavigationService navigationService,
            ISystemInfoRepository systemInfoRepository,
            ISettingsDataSource settingsDataSource,
            ISynergyConnection synergyConnection,
            ISqlDataSource sqlDataSource,
            IApplicationInfo applicationInfo,
            ICoreImageEngine imageEngine,
            IReachability reachability,
            IConnection connection,
            ICoreSettings settings)
        {
            _navigationService = navigationService;
            _systemInfoRepository = systemInfoRepository;
            _settingsDataSource = settingsDataSource;
            _synergyConnection = synergyConnection;
            _sqlDataSource = sqlDataSource;
            _applicationInfo = applicationInfo;
            _imageEngine = imageEngine;
            _reachability = reachability;
            _connection = connection;
            _settings = settings;

            // Starts true and is cleared only when OnViewLoaded completes or fails; an aborted
            // connect returns early and leaves it true.
            IsDataLoading = true;
            // A file name string is turned into an ImageSource by Xamarin.Forms' implicit
            // conversion.
            UserImage = "aboutlogo.png";
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Only the base class flag is cleared here; IsDataLoading stays true while the startup
            // sequence runs.
            IsLoading = false;
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            // The startup sequence runs on every appearance, not just the first. OnViewLoaded is
            // async void, so this call returns at its first await and handles its own exceptions.
            OnViewLoaded();
        }

        /// <summary>
        /// Keeps calling CreateConnection until it reports success. Returns false only if an
        /// authentication error was handled or the loop was aborted by a log-off or missing
        /// credentials (both set _abortConnect);
        /// otherwise it loops with no upper bound on the number of attempts.
        /// </summary>
        async Task<bool> TryCreateConnection(bool allowOffline)
        {
            // Delay in seconds before the next attempt. It grows by one after each failure while
            // it is at most 20, so waits go 1, 2, …, 20, 21 seconds and then stay at 21.
            int retryTime = 1;
            // Captured by the label timer below and used to alternate its two messages.
            int timerCount = 0;
            // Cleared here so an abort from an earlier run does not stop this one.
            _abortConnect = false;
            bool success;
            do
            {
                if (_abortConnect)
                {
                    return false;
                }

                try
                {
                    // Only the Result flag of the ConnectionResult decides success; its message is
                    // not used here.
                    success = (await CreateConnection(allowOffline)).Result;
                }
                catch (CalvetroAuthenticationException ex)
                {
                    // An authentication failure is passed to the shared handler and ends the loop
                    // with false, with no retry.
                    await Utilities.HandleAuthenticationException(ex);
                    return false;
                }
                catch (Exception)
                {
                    // Any other exception counts as a failed attempt and is retried after the
                    // delay.
                    success = false;
                }

                if (!success)
                {
                    // Only the first failure (retryTime still 1) starts the label timer. Its
                    // lambda returns true, so it repeats every 3 seconds; timerCount 0 gives the
                    // "Trying again" text, 1 gives "Still trying", and so on alternately.
                    if (retryTime == 1)
                    {
                        RetryLabel = Translator.TranslateToDo("Connection to the server failed: Retrying ...");
                        Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                        {
                            RetryLabel = Translator.TranslateToDo(timerCount % 2 == 0 ?
                                                      "Connection to the server failed: Trying again ..." :
                                                      "Connection to the server failed: Still trying ...");
                            timerCount++;
                            return true;
                        });
                    }
                    // Waits retryTime seconds before the next attempt.
                    await Task.Delay(TimeSpan.FromSeconds(retryTime));
                    if (retryTime <= 20)
                    {
                        retryTime++;
                    }

                    // After each failure, a one-shot timer (the lambda returns false) shows the
                    // log-out button 10 seconds later. That button lets the user set _abortConnect
                    // through LogOutCommand.
                    Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                    {
                        IsLogOutButtonVisible = true;
                        return false;
                    });
                }

            } while (!success);

            return true;
        }

        /// <summary>
        /// Picks one of three connection kinds from the settings: demo; token-based when Authority
        /// and ClientId are both set; otherwise user name and password. It then verifies the
        /// connection with GetSystemInfo. When allowOffline is true, the result is forced to true,
        /// so an unreachable server still lets startup continue.
        /// </summary>
        async Task<ConnectionResult> CreateConnection(bool allowOffline)
        {
            bool result = false;
            var resultMessage = string.Empty;
            if (_settingsDataSource.UseDemo)
            {
                // The demo connection uses the app's own demo credentials and a user agent built
                // from its display name and version.
                await _synergyConnection.CreateDemoConnection(new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version), _applicationInfo.DemoCredentials);
                try
                {
                    // In the demo path, success means GetSystemInfo finished without throwing; its
                    // boolean return value is ignored.
                    await GetSystemInfo();
                    result = true;
                }
                catch (Exception e)
                {
                    // The exception message is carried back in the ConnectionResult.
                    resultMessage = e.Message;
                    result = false;
                }

                if (allowOffline)
                {
                    result = true;
                }
            }
            else
            {
                // Both Authority and ClientId must be non-blank for the token path; if either is
                // blank, the credential path below is used.
                if (!string.IsNullOrWhiteSpace(_settingsDataSource.Authority) &&
                    !string.IsNullOrWhiteSpace(_settingsDataSource.ClientId))
                {
                    // The stored refresh token is passed to whichever token connection is made.
                    var refreshToken = await _settingsDataSource.GetRefreshToken();

                    // A blank WaadResource selects the first token connection call and a non-blank
                    // one selects the second; both get the same arguments.
                    if (string.IsNullOrWhiteSpace(_settingsDataSource.WaadResource))
                    {
                        await _synergyConnection.CreateAuth0Connection(_settingsDataSource.SynergyAddress,
                                                            _settingsDataSource.Authority,
                                                            refreshToken,
                                                            _settingsDataSource.ClientId,
                                                            _settingsDataSource.AllowSelfSignedCertificates,
                                                            new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version));
                    }
                    else
                    {
                        await _synergyConnection.CreateWAADConnection(_settingsDataSource.SynergyAddress,
                                                           _settingsDataSource.Authority,
                                                           refreshToken,
                                                           _settingsDataSource.ClientId,
                                                           _settingsDataSource.AllowSelfSignedCertificates,
                                                           new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version));
                    }
                }
                else
                {
                    // Missing credentials show a message, force a logout and abort the connect
                    // loop.
                    if (_settingsDataSource.Credentials == null ||
                        string.IsNullOrWhiteSpace(_settingsDataSource.Credentials.UserName) ||
                        string.IsNullOrWhiteSpace(_settingsDataSource.Credentials.Password))
                    {
                        await Utilities.ShowMessage(Translator.Translate("4467", "Error"), "Credentials could not be found. Please log in again.");
                        _connection.ForceLogout();
                        _abortConnect = true;
                        return new ConnectionResult(false, string.Empty);
                    }
                    // Uses the stored user name, password and authentication scheme, plus the
                    // self-signed certificate setting.
                    _synergyConnection.CreateConnection(_settingsDataSource.SynergyAddress,
                              _settingsDataSource.Credentials.UserName,
                              _settingsDataSource.Credentials.Password,
                              _settingsDataSource.AllowSelfSignedCertificates,
                              new UserAgentBuilder(_applicationInfo.AppDisplayName, _applicationInfo.Version),
                              _settingsDataSource.AuthenticationScheme);
                }

                try
                {
                    // Unlike the demo path, the result here is GetSystemInfo's own value, which is
                    // false when no user info is available.
                    result = await GetSystemInfo();
                }
                catch (CalvetroAuthenticationException)
                {
                    // Rethrown so TryCreateConnection can handle it and stop retrying; otherwise
                    // the general catch below would turn it into a retry.
                    throw;
                }
                catch (Exception e)
                {
                    resultMessage = e.Message;
                    result = false;
                }
                // With offline startup allowed, any outcome short of an authentication exception
                // counts as success.
                if (allowOffline)
                {
                    result = true;
                }
            }
            return new ConnectionResult(result, resultMessage);
        }

        /// <summary>
        /// Fetches server info, then user info, storing each in the settings data source and
        /// copying it into the application info. With AllowOfflineStartup, an offline exception is
        /// swallowed and the values already in the settings data source are used. Returns true only
        /// when user info is present afterwards, whether fetched now or kept from before.
        /// </summary>
        async Task<bool> GetSystemInfo()
        {
            bool returnValue = false;
            try
            {
                var serverInfo = await _systemInfoRepository.GetServerInfo();
                _settingsDataSource.ServerInfo = serverInfo;
            }
            catch (CalvetroOfflineException)
            {
                // When offline startup is allowed, the previously stored ServerInfo is kept and
                // may be null.
                if (!_applicationInfo.AllowOfflineStartup)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }

            // Takes whatever the settings hold: freshly fetched, cached, or null.
            _applicationInfo.ServerInfo = _settingsDataSource.ServerInfo;

            // Replaces a missing menu item list with an empty one, so code reading the list never
            // sees null.
            if (_applicationInfo.ServerInfo != null && _applicationInfo.ServerInfo.MobileMenuItems == null)
                _applicationInfo.ServerInfo.MobileMenuItems = new System.Collections.Generic.List<MenuItemIdentifier>();

            // With no server info, user info is not requested and the method returns false.
            if (_applicationInfo.ServerInfo != null)
            {
                try
                {
                    // The request is parameterized by the server version.
                    var userInfo = await _systemInfoRepository.GetUserInfo(_applicationInfo.ServerInfo.ServerVersion);
                    // A null result leaves any earlier stored user info in place.
                    if (userInfo != null)
                    {
                        _settingsDataSource.UserInfo = userInfo;
                    }
                }
                catch (CalvetroOfflineException)
                {
                    if (!_applicationInfo.AllowOfflineStartup)
                    {
                        throw;
                    }
                }
                catch (Exception)
                {
                    throw;
                }

                // This may be user info from an earlier session if the request was skipped
                // offline.
                if (_settingsDataSource.UserInfo != null)
                {
                    _applicationInfo.UserInfo = _settingsDataSource.UserInfo;
                    _applicationInfo.CurrentUser.Name = _settingsDataSource.UserInfo.FullName;
                    _applicationInfo.CurrentUser.UserName = _settingsDataSource.UserInfo.UserName;
                    _applicationInfo.CurrentUser.Title = _settingsDataSource.UserInfo.JobDescription;
                    // The employee image is loaded by the user's resource id.
                    _applicationInfo.CurrentUser.Image = await ImageLoader.LoadEmployeeImageAsync(_settingsDataSource.UserInfo.ResourceId);
                    // ServerName holds the configured server address, not a value from the server.
                    _applicationInfo.CurrentUser.ServerName = _settingsDataSource.SynergyAddress;
                    _applicationInfo.CurrentUser.ResourceId = _settingsDataSource.UserInfo.ResourceId;
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Runs the whole startup sequence. progress is raised before each stage, so the error
        /// dialog shows the last stage reached; for example, if InitialiseTranslations throws, the
        /// dialog says "error code : 7". Values 121 to 127 mark steps inside the home page
        /// selection.
        /// </summary>
        async void OnViewLoaded()
        {
            int progress = 0;
            var app = (CalvetroApplication)Xamarin.Forms.Application.Current;
            try
            {
                // Load database
                progress = 1;
                await _sqlDataSource.InitializeDatabase();

                progress = 2;
                await _imageEngine.Initialize();

                progress = 3;
                await _applicationInfo.EnsureData();
                progress = 4;

                // Cache window: if now is less than one day after LastStartupDate, cached values
                // are copied into the application info. For example, a last startup at 09:00 and a
                // restart the next day at 08:30 restores the cache, while a restart at 09:30
                // resets the date instead. The date is not updated inside the window, so the day
                // counts from the startup that last reset it.
                if (_settingsDataSource.LastStartupDate.HasValue &&
                    DateTime.Now.CompareTo(_settingsDataSource.LastStartupDate.Value.AddDays(1)) < 0)
                {
                    // Each cached part is copied only if present, so a missing part stays as the
                    // application info already has it.
                    if (_settingsDataSource.ServerInfo != null)
                    {
                        _applicationInfo.ServerInfo = _settingsDataSource.ServerInfo;
                    }
                    if (_settingsDataSource.SynergySettings != null)
                    {
                        _applicationInfo.SynergySettings = _settingsDataSource.SynergySettings;
                    }
                    if (_settingsDataSource.UserInfo != null)
                    {
                        _applicationInfo.UserInfo = _settingsDataSource.UserInfo;
                    }
                }
                else
                {
                    // Only reset when the window has expired or no date exists yet.
                    _settingsDataSource.LastStartupDate = DateTime.Now;
                }

                // Returning here leaves IsDataLoading true and does not mark the app initialized.
                // This happens when the user logs off, credentials are missing or authentication
                // was handled.
                if (!await TryCreateConnection(_applicationInfo.AllowOfflineStartup))
                {
                    return;
                }
                progress = 5;

                // Reads UserInfo from the settings data source, which was filled by GetSystemInfo
                // or kept from before.
                SetUsernameText();

                progress = 6;

                progress = 7;
                // Translations are loaded for the user's language, taken from UserInfo that was
                // set by the connection step or the cache restore.
                await _systemInfoRepository.InitialiseTranslations(_applicationInfo.UserInfo.Language);
                progress = 8;

                // Server settings are fetched only when none were restored from the cache. Each
                // configured key/value pair returns a list of settings; a name seen before has its
                // value overwritten, so the last one fetched wins. The merged collection is then
                // stored for the next cache restore.
                if (_applicationInfo.SynergySettings == null)
                {
                    _applicationInfo.SynergySettings = new SynergySettingsCollection();
                    foreach (var entry in _applicationInfo.SynergySettingsToRetrieve)
                    {
                        foreach (var setting in await _systemInfoRepository.GetSynergySettings(entry.Key, entry.Value))
                        {
                            if (!_applicationInfo.SynergySettings.Contains(setting.Name))
                                _applicationInfo.SynergySettings.Add(setting);
                            else
                                _applicationInfo.SynergySettings[setting.Name].Value = setting.Value;
                        }
                    }
                    _settingsDataSource.SynergySettings = _applicationInfo.SynergySettings;
                }

                // Runs whether the settings were fetched now or restored from the cache.
                await _applicationInfo.SynergySettingsRetrieved();

                progress = 9;
                SetupAnalytics();

                progress = 10;
                // BaseUtcOffset excludes daylight saving. It is compared in minutes with the
                // user's Timezone: for example, an offset of +01:00 gives 60, and a stored 120
                // differs, so the notice is shown once and the flag stops it appearing again.
                var localOffset = TimeZoneInfo.Local.BaseUtcOffset;
                var minutes = localOffset.TotalMinutes;
                if (!_settingsDataSource.TimeZoneCheckShown && _applicationInfo.UserInfo.Timezone.HasValue && _applicationInfo.UserInfo.Timezone.Value != minutes)
                {
                    await Utilities.ShowMessage(Translator.Translate("646", "Time zone"), Translator.Translate("41832", "The timezone of your device is different than the one in Calvetro Synergy Enterprise.This will cause time differences in appointments and activities."));
                    _settingsDataSource.TimeZoneCheckShown = true;
                }

                // The menu is built and admin rights are applied before the home page lookup below
                // reads Menu.
                _applicationInfo.BuildMenu();
                progress = 11;
                _applicationInfo.ApplyAdminMenuRights();

                progress = 12;

                // The home page is set only when none is set yet. First choice is the navigation
                // item whose identifier matches StartupView; next is the first navigation item; if
                // the menu has none, the IEmptyViewModel type is used.
                if (_applicationInfo.HomeViewModel==null)
                {
                    progress = 121;
                    var homeViewModelItem = _applicationInfo.Menu.FirstOrDefault(x => x is NavigationMenuItem && ((NavigationMenuItem)x).Identifier.Equals(_settingsDataSource.StartupView)) as NavigationMenuItem;
                    if (homeViewModelItem != null)
                    {
                        progress = 122;
                        _applicationInfo.HomeViewModel = homeViewModelItem.ViewModelType;
                    }
                    else
                    {
                        progress = 123;
                        var homeViewModel = (NavigationMenuItem)_applicationInfo.Menu.FirstOrDefault(x => x is NavigationMenuItem);
                        _applicationInfo.HomeViewModel = homeViewModel == null ? typeof(IEmptyViewModel) : homeViewModel.ViewModelType;
                        progress = 127;
                    }
                }

                progress = 13;
                // A PIN is demanded only outside demo mode, when the server enforces one and no
                // PIN is stored yet. In that case an unclosable PIN entry popup is shown and no
                // shell page is set here.
                var useForGlobalLogin = !_settingsDataSource.UseDemo && _applicationInfo.ServerInfo.PinEnforced;
                if (useForGlobalLogin)
                {
                    useForGlobalLogin = string.IsNullOrEmpty(await _settingsDataSource.GetPINCode());
                }
                if (useForGlobalLogin)
                {
                    await Utilities.ShowMessage(Translator.Translate("41812", "Your system administrator requires you to set a PIN for this app."));
                    _navigationService.ShowFullScreenUnClosablePopup<IInputPinViewModel>(new PinNavigationParameter(PinScreenMode.Enter, null));
                }
                else
                {

                    // Starts true, so when WhatsNew has no entries and this is not the first
                    // startup, the What's New page is shown.
                    var whatsNewRecordUnseen = true;
                    var whatsNewDetail = _applicationInfo.WhatsNew.FirstOrDefault();
                    if (whatsNewDetail != null)
                    {
                        // Compares the last seen version with the first WhatsNew entry's version
                        // using Utilities.IsVersionHigher.
                        whatsNewRecordUnseen = Utilities.IsVersionHigher(_settingsDataSource.LastSeenWhatsNewVersion,whatsNewDetail.VersionNumber);
                    }

                    // On first startup, the newest entry is marked as seen through ICoreSettings,
                    // the flag is cleared, and navigation is handed to FirstStartupAction instead
                    // of the shell.
                    if (_applicationInfo.FirstStartup)
                    {
                        if (whatsNewDetail != null)
                        {
                            _settings.LastSeenWhatsNewVersion = whatsNewDetail.VersionNumber;
                        }
                        _applicationInfo.FirstStartup = false;
                        _applicationInfo.FirstStartupAction(_navigationService, _applicationInfo);
                    }
                    else if (whatsNewRecordUnseen)
                    {
                        progress = 14;
                        _navigationService.SetSinglePage<IWhatsNewViewModel>();
                    }
                    else
                    {
                        // MenuType decides between the tabbed shell and the plain shell.
                        if (_applicationInfo.MenuType == MenuType.Tabbed)
                        {
                            _navigationService.SetTabbedShellPage();
                        }
                        else
                        {
                            _navigationService.SetShellPage();
                        }
                        progress = 15;
                        // A pending startup navigation on the application is run once. The first
                        // stack item's page is opened, then either the entity or the page to show.
                        // The page type is resolved from the container: a BaseViewModel is
                        // navigated to, a BasePopupViewModel is shown as a popup, and any other
                        // type is skipped.
                        if (app.StartupNavigation != null)
                        {
                            try
                            {
                                if (app.StartupNavigation.NavigationStack != null && app.StartupNavigation.NavigationStack.Count > 0)
                                {
                                    NavigationItem item = app.StartupNavigation.NavigationStack.FirstOrDefault();
                                    await _navigationService.NavigateFromMenu(item.Page);
                                }

                                if (!string.IsNullOrEmpty(app.StartupNavigation.EntityToShow))
                                {
                                    await _navigationService.NavigateToEntity<object>(app.StartupNavigation.EntityToShow, app.StartupNavigation.Parameter);
                                }
                                else
                                {

                                    if (IoC.Container.Resolve(app.StartupNavigation.PageToShow) is BaseViewModel)
                                    {
                                        await _navigationService.NavigateTo(app.StartupNavigation.PageToShow, app.StartupNavigation.Parameter);
                                    }
                                    else if (IoC.Container.Resolve(app.StartupNavigation.PageToShow) is BasePopupViewModel)
                                    {
                                        _navigationService.ShowPopUp(app.StartupNavigation.PageToShow, null, app.StartupNavigation.Parameter);
                                    }
                                }

                                // Delivered notifications are cleared only when the navigation
                                // above did not throw.
                                IoC.Container?.Resolve<IPushNotificationManager>()?.ClearAllDeliveredNotifications();
                            }
                            catch (Exception e)
                            {
                                _ = e;
                            }
                            // Cleared even after a failure, so the same request is never replayed.
                            app.StartupNavigation = null;
                        }
                    }
                }

                progress = 16;
                // A stored push identifier is copied to the application only when it has none,
                // before RegisterPush uses it.
                if (app.PushIdentifier == null && _settingsDataSource.PushIdentifier != null)
                {
                    app.PushIdentifier = _settingsDataSource.PushIdentifier;
                }


                progress = 17;
                // The application is marked initialized before push registration.
                app.Initialized = true;
                app.RegisterPush();
                progress = 18;
            }
            catch (Exception ex)
            {
                _ = ex;
                // On failure, loading stops, the application is marked initialized, and the dialog
                // shows the progress code. Retry reruns the whole sequence from database
                // initialization; Log off forces a logout.
                IsDataLoading = false;
                app.Initialized = true;
                var retryButton = Translator.Translate("16193", "Retry");
                var logOffButton = Translator.Translate("6167", "Log off");
                var retryResult = await Utilities.ShowDialog(Translator.Translate("4467", "Error"), $"{Translator.Translate("43415", "Oops! Something went wrong.")} error code : {progress}", retryButton, logOffButton);
                if (retryResult)
                {
                    OnViewLoaded();
                }
                else
                {
                    _connection.ForceLogout();
                }
                return;
            }

            // Reached only when every stage completed.
            IsDataLoading = false;
            app.Initialized = true;
        }

        #region Properties
        public string WelcomeLabel
        {
            // Translated on every read, not stored.
            get { return Translator.Translate("6852", "Welcome"); }
        }

        string _userName;
        /// <summary>
        /// Like the other properties here, the setter raises PropertyChanged only when the value
        /// actually changes; strings are compared ordinally.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (string.Equals(_userName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _userName = value;
                OnPropertyChanged();
            }
        }

        ImageSource _userImage;
        public ImageSource UserImage
        {
            get { return _userImage; }
            set
            {
                if (Equals(_userImage, value))
                {
                    return;
                }
                _userImage = value;
                OnPropertyChanged();
            }
        }

        bool _isDataLoading;
        public bool IsDataLoading
        {
            get { return _isDataLoading; }
            set
            {
                if (_isDataLoading == value)
                {
                    return;
                }
                _isDataLoading = value;
                OnPropertyChanged();
            }
        }

        string _retryLabel;
        public string RetryLabel
        {
            get { return _retryLabel; }
            set
            {
                if (string.Equals(_retryLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _retryLabel = value;
                OnPropertyChanged();
            }
        }

        bool _isLogOutButtonVisible;
        public bool IsLogOutButtonVisible
        {
            get { return _isLogOutButtonVisible; }
            set
            {
                if (_isLogOutButtonVisible == value)
                {
                    return;
                }
                _isLogOutButtonVisible = value;
                OnPropertyChanged();
            }
        }
        public string LogOutLabel
        {
            get { return Translator.Translate("6167", "Log off"); }
        }

        public ICommand LogOutCommand
        {
            // Each read returns a new Command wrapping OnLogOut.
            get { return new Command(OnLogOut); }
        }

        /// <summary>
        /// Sets the abort flag only when Logout reports success. The connect loop sees the flag
        /// before its next attempt.
        /// </summary>
        async void OnLogOut()
        {
            bool loggedOut = await _connection.Logout();
            if (loggedOut)
            {
                _abortConnect = true;
            }
        }


        void SetUsernameText()
        {
            var userInfo = _settingsDataSource.UserInfo;
            // UserName is set only when user info exists with a non-zero ResourceId and a
            // non-empty FullName; otherwise it keeps its previous value, which starts as null.
            if (userInfo != null && userInfo.ResourceId != 0 && !string.IsNullOrEmpty(userInfo.FullName))
            {
                UserName = userInfo.FullName;
            }
        }

        /// <summary>
        /// Chooses analytics keys from the connection URL. One domain suffix has its own key set,
        /// and known test server prefixes use the first set. Other servers use the app's three
        /// platform properties when all are non-blank, and the first set otherwise. The method then
        /// reports server traits and the company id.
        /// </summary>
        void SetupAnalytics()
        {
            var serverAddress = _synergyConnection.Url;
            const string Appcenter_ios_key_bud = "<appcenter-ios-key>";
            const string Appcenter_android_key_bud = "<appcenter-android-key>";
            const string Appcenter_uwp_key_bud = "<appcenter-uwp-key>";
            const string Appcenter_ios_key_mcw = "<appcenter-ios-key-customer>";
            const string Appcenter_android_key_mcw = "<appcenter-android-key-customer>";
            const string Appcenter_uwp_key_mcw = "<appcenter-uwp-key-customer>";
            if (serverAddress.EndsWith("customer.vendor.example"))
            {
                const string Appcenter_ios_key_custom = Appcenter_ios_key_mcw;
                const string Appcenter_android_key_custom = Appcenter_android_key_mcw;
                const string Appcenter_uwp_key_custom = Appcenter_uwp_key_mcw;
                Analytics.Initialize(Appcenter_ios_key_custom, Appcenter_android_key_custom, Appcenter_uwp_key_custom, _applicationInfo.AppDisplayName, _applicationInfo.Version);
            }
            else if (serverAddress.StartsWith("http://testsrv") ||
                     serverAddress.StartsWith("https://testsrv") ||
                     serverAddress.StartsWith("https://mobiletest.vendorsoftware.example"))
            {
                // Test servers
                Analytics.Initialize(Appcenter_ios_key_bud,
                                     Appcenter_android_key_bud,
                                     Appcenter_uwp_key_bud,
                                     _applicationInfo.AppDisplayName,
                                     _applicationInfo.Version);
            }
            else if (!string.IsNullOrWhiteSpace(_applicationInfo.iOSAnalyticsProperty)
                     && !string.IsNullOrWhiteSpace(_applicationInfo.AndroidAnalyticsProperty)
                     && !string.IsNullOrWhiteSpace(_applicationInfo.UWPAnalyticsProperty))
            {
                var appcenterIosKeyCustom = _applicationInfo.iOSAnalyticsProperty;
                var appcenterAndroidKeyCustom = _applicationInfo.AndroidAnalyticsProperty;
                var appcenterUwpKeyCustom = _applicationInfo.UWPAnalyticsProperty;

                Analytics.Initialize(appcenterIosKeyCustom,
                                     appcenterAndroidKeyCustom,
                                     appcenterUwpKeyCustom,
                                     _applicationInfo.AppDisplayName,
                                     _applicationInfo.Version);
            }
            else
            {
                Analytics.Initialize(Appcenter_ios_key_bud,
                                     Appcenter_android_key_bud,
                                     Appcenter_uwp_key_bud,
                                     _applicationInfo.AppDisplayName,
                                     _applicationInfo.Version);
            }

            var analyticsTest = "No";
            // The test flag uses a wider list of address patterns than the key choice above, so a
            // server can be flagged as a test server while using other keys.
            if (serverAddress.EndsWith("vendor.example") || serverAddress.StartsWith("http://testsrv")
            || serverAddress.StartsWith("https://testsrv") || serverAddress.EndsWith("vendorsoftware.example")
            || serverAddress.StartsWith("http://mobiletest"))
            {
                analyticsTest = "Yes";
            }

            // Any address starting with "https" counts as HTTPS.
            var analyticsHttps = serverAddress.StartsWith("https") ? "Yes" : "No";

            // The offline flag reflects network status at the moment of this call.
            var analyticsOffline = _reachability.GetNetworkStatus() == CyveTix.Helpers.NetworkStatus.Offline ? "Yes" : "No";

            var analyticsAuthMode = _synergyConnection.AuthenticationScheme;

            // The invariant culture keeps the version text the same whatever the device locale.
            var analyticsVersion = _applicationInfo.ServerInfo.ServerVersion.ToString(CultureInfo.InvariantCulture);

            var analyticsOsMode = Xamarin.Forms.Application.Current.RequestedTheme;

            var coreSettings = IoC.Container.Resolve<ICoreSettings>();
            // Enum.GetName gives the theme's member name, or null if the stored value matches no
            // member.
            var analyticsAppTheme = System.Enum.GetName(typeof(ThemeHelper.Theme), coreSettings.SelectedTheme);

            Analytics.SetupSynergyServer(analyticsTest, analyticsHttps, analyticsOffline, analyticsAuthMode, analyticsVersion, analyticsOsMode.ToString(), analyticsAppTheme);

            Analytics.RegisterCompany(_applicationInfo.ServerInfo.CompanyGuid);
        }

        #endregion
    }
}
