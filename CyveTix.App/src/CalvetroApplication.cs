/*
 * Base Xamarin.Forms application that builds the DryIoc container, loads translation terms,
 * registers dependencies, sets culture and theme, and picks the first page: welcome on first run,
 * PIN unlock when a PIN is stored, otherwise the startup page. On resume it relocks behind the PIN
 * screen when more than two minutes passed since sleep, or else replays pending push navigation;
 * it also clears delivered notifications, resets the HTTP client and access token, and reapplies
 * the theme. Push data enters through ProcessPush, which stores the first handler result in
 * StartupNavigation; NavigateFromPush consumes and clears it, called on resume or from PinDone.
 * Init must run before other members, which rely on the container, settings and application info
 * it sets.
 */
using DryIoc;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.Pin;
using CyveTix.App.Views;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App
{
    /// <summary>
    /// Subclasses supply product terms, dependency registrations and menu counters; the rest of the
    /// lifecycle lives here.
    /// </summary>
    public abstract class CalvetroApplication : Xamarin.Forms.Application, IPinDoneHandler, IThemeChanged
    {
        /// <summary>
        /// Set in Init and published to IoC.Container; null before Init, hence the null-conditional
        /// uses in lifecycle and push methods.
        /// </summary>
        private DryIoc.Container _container;
        /// <summary>
        /// Set on sleep only when a PIN exists and cleared on every resume, so a value means a
        /// PIN-protected sleep is pending.
        /// </summary>
        private DateTime? _suspendTime;

        protected ICoreApplicationInfo _applicationInfo;
        protected INavigationService _navigationService;

        /// <summary>
        /// Null until Init resolves it; HasPIN, ApplyTheme and SetIdentifier check for null before
        /// use.
        /// </summary>
        private ICoreSettings _settings = null;

        private IDependencyRegistrator _registrator = null;

        private bool initialized;
        /// <summary>
        /// Raises a change notification only on a real change; Init resets it to false, and
        /// OnResume and RegisterPush act only when it is true.
        /// </summary>
        public bool Initialized
        {
            get => initialized;
            set
            {
                if (initialized == value)
                {
                    return;
                }

                initialized = value;
                OnPropertyChanged();
            }
        }

        private string appName;
        public string AppName
        {
            get => appName;
            set
            {
                // Ordinal comparison, so names differing only in case or culture rules still count
                // as a change.
                if (string.Equals(appName, value, StringComparison.Ordinal))
                {
                    return;
                }

                appName = value;
                OnPropertyChanged();
            }
        }

        private NavigationPage navigationPage;
        public NavigationPage NavigationPage
        {
            get => navigationPage;
            set
            {
                if (Equals(navigationPage, value))
                {
                    return;
                }

                navigationPage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads through _applicationInfo, so it needs Init to have run first.
        /// </summary>
        public Type HomeViewModel
        {
            get
            {
                return _applicationInfo.HomeViewModel;
            }
        }

        private StartupNavigation startupNavigation;
        /// <summary>
        /// Pending navigation from a push message; ProcessPush sets it and NavigateFromPush
        /// consumes it and resets it to null.
        /// </summary>
        public StartupNavigation StartupNavigation
        {
            get => startupNavigation;
            set
            {
                if (Equals(startupNavigation, value))
                {
                    return;
                }

                startupNavigation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Passed to push handlers on registration and to the unregistrator on unregister.
        /// </summary>
        private object pushIdentifier;
        public object PushIdentifier
        {
            get => pushIdentifier;
            set
            {
                if (Equals(pushIdentifier, value))
                {
                    return;
                }

                pushIdentifier = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Product terms, added to the translation engine after the core, core app and old term
        /// lists.
        /// </summary>
        protected abstract Dictionary<string, string> ProvideTerms();

        protected CalvetroApplication()
        {
        }

        /// <summary>
        /// The apps have no App.xaml: this merges the framework's resources it would hold (values,
        /// the default theme, fixed colours and common styles), once.
        /// </summary>
        protected void InitializeComponent()
        {
            if (Resources.MergedDictionaries.Any(dictionary => dictionary is Themes.Values))
            {
                return;
            }

            Resources.MergedDictionaries.Add(new Themes.Values());
            Resources.MergedDictionaries.Add(ThemeHelper.GetClassForTheme(_applicationInfo?.DefaultTheme ?? ThemeHelper.Theme.Classic));
            Resources.MergedDictionaries.Add(new Themes.FixedColors());
            Resources.MergedDictionaries.Add(new Themes.CommonStyles());
        }

        /// <summary>
        /// Called in Init before RegisterDependencies, both after the translation engine and
        /// navigation service are resolved.
        /// </summary>
        protected abstract void RegisterProductDependencies(IDependencyRegistrator registrator);

        protected abstract void RegisterDependencies(IDependencyRegistrator registrator);

        /// <summary>
        /// Async void, so callers cannot await it; the first page is set only after the PIN lookup
        /// completes.
        /// </summary>
        protected async void Init(PlatformSetup setup, ICoreApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;
            AppName = _applicationInfo.AppIdentifier;
            Initialized = false;

            // The registrator comes back through the out parameter and is handed to both abstract
            // registration methods below.
            _container = setup.CreateContainer(_applicationInfo, out _registrator);

            // Published globally before any resolve, so code reaching the container through IoC
            // sees this instance.
            IoC.Container = _container;
            var translationEngine = _container.Resolve<ITranslationEngine>();
            translationEngine.AddTerms(TermList.GetCoreTermList());
            translationEngine.AddTerms(TermList.GetCoreAppTermList());
            translationEngine.AddTerms(TermList.GetOldTermList());
            translationEngine.AddTerms(ProvideTerms());

            _navigationService = _container.Resolve<INavigationService>();
            RegisterProductDependencies(_registrator);
            RegisterDependencies(_registrator);

            // Both default cultures come from the locale service, so threads created afterwards
            // use the app locale.
            CultureInfo.DefaultThreadCurrentCulture = _container.Resolve<ILocale>().GetLocale();
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;

            _settings = _container.Resolve<ICoreSettings>();
            // The stored theme is an int and is cast to ThemeHelper.Theme for lookup and apply.
            var selectedTheme = _settings.SelectedTheme;
            var resources = _applicationInfo.GetCustomTheme((ThemeHelper.Theme)selectedTheme);
            ThemeHelper.SetTheme((ThemeHelper.Theme)selectedTheme, resources);

            if (!_settings.FirstRunShown)
            {
                // Settings are cleared before the welcome page, so the first run starts from empty
                // settings.
                _settings.Clear();
                _navigationService.SetNavigationPage<IWelcomeViewModel>();
            }
            else if (await HasPIN())
            {
                _navigationService.SetUnlockPinPage();
            }
            else
            {
                _navigationService.SetSinglePage<IStartupViewModel>();
            }
        }

        /// <summary>
        /// Async void override; the PIN check is awaited, so the steps below it run after that
        /// check completes.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            if (Initialized)
            {
                var hasPIN = await HasPIN();
                var relocked = false;
                if (!hasPIN || _applicationInfo.IsPinUnlocked)
                {
                    // Example: PIN set and unlocked, slept at 10:00, resumed at 10:03; 10:02 is
                    // earlier than 10:03, so the app relocks. Resumed at 10:01:30 it does not, and
                    // push navigation runs. Without a PIN, _suspendTime stays null and push
                    // navigation runs.
                    if (hasPIN && _suspendTime.HasValue && _suspendTime.Value.AddMinutes(2) < DateTime.Now)
                    {
                        _applicationInfo.IsPinUnlocked = false;
                        if (_navigationService != null)
                        {
                            // Skips push navigation and menu counters so they wait until the
                            // PIN is entered again; PinDone then runs push navigation.
                            _navigationService.SetUnlockPinPage(true);
                            relocked = true;
                        }
                    }
                    else
                    {
                        NavigateFromPush();
                    }

                    // When relocked, counters are left for after unlock; when a PIN is set but
                    // still locked, the outer check skips this block too.
                    if (!relocked)
                    {
                        MessagingCenter.Send(this, "SetMenuCounters");
                    }
                }
            }

            // Runs whether or not Initialized is set; before Init the container is null and these
            // calls are skipped.
            _container?.Resolve<IPushNotificationManager>()?.ClearAllDeliveredNotifications();
            _container?.Resolve<IRestHttpClient>()?.ResetClient();
            // The pattern match also covers a null resolve result.
            if (_container?.Resolve<ISynergyConnection>() is ISynergyConnection connection)
            {
                connection.AccessToken = string.Empty;
            }

            // Cleared so the next resume measures from the next sleep only.
            _suspendTime = null;

            // ApplyTheme is async void and not awaited, so font sizes update before its delayed
            // theme message is sent.
            ApplyTheme();
            ThemeHelper.UpdateFontSizes();
        }

        /// <summary>
        /// Only the AppSelection theme is reapplied on resume; other themes keep what Init set.
        /// </summary>
        private async void ApplyTheme()
        {
            if (_settings == null)
            {
                return;
            }

            var selectedTheme = _settings.SelectedTheme;

            if (selectedTheme == (int)ThemeHelper.Theme.AppSelection)
            {
                var resources = _applicationInfo.GetCustomTheme((ThemeHelper.Theme)selectedTheme);
                ThemeHelper.SetTheme((ThemeHelper.Theme)selectedTheme, resources);

                // we need to delay because xaml is applied in a non-blocking way
                // so we just wait half a second to make sure all elements are properly styled with the new colors
                await System.Threading.Tasks.Task.Delay(500);
                // Sent after the delay so listeners see the new colours already applied.
                MessagingCenter.Instance.Send<IThemeChanged>(this, "ThemeChanged");
                DependencyService.Get<IStatusBar>().UpdateStatusBarForTheme(ThemeHelper.GetStatusBarTheme((ThemeHelper.Theme)selectedTheme));
            }
        }

        protected override async void OnSleep()
        {
            base.OnSleep();

            // The suspend time is written only after the PIN read completes, and only when a PIN
            // exists.
            if (await HasPIN())
            {
                _suspendTime = DateTime.Now;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Default treats the user as logged in; subclasses may override.
        /// </summary>
        public virtual bool IsLoggedIn()
        {
            return true;
        }

        /// <summary>
        /// Before Init the identifier is kept only in the property, since settings are not yet
        /// resolved.
        /// </summary>
        public void SetIdentifier(object pushIdentifier)
        {
            if (_settings != null)
            {
                _settings.PushIdentifier = pushIdentifier;
            }
            PushIdentifier = pushIdentifier;
        }

        public ICoreApplicationInfo ApplicationInfo
        {
            get
            {
                return _applicationInfo;
            }
        }

        /// <summary>
        /// A registered IPushUnregistrator takes precedence; ReturnDefault gives null when none is
        /// registered, and then every push handler unregisters with the hub path and key.
        /// </summary>
        public void UnregisterPush()
        {
            var pushRegistrator = _container?.Resolve<IPushUnregistrator>(IfUnresolved.ReturnDefault);
            if (pushRegistrator != null)
            {
                pushRegistrator.Unregister(PushIdentifier);
            }
            else if (_container?.ResolveMany<IPushHandler>() is IEnumerable<IPushHandler> pushHandlers)
            {
                foreach (IPushHandler handler in pushHandlers)
                {
                    handler.Unregister(_applicationInfo.PushHubPath, _applicationInfo.PushHubAccessKey);
                }
            }
        }

        private IEnumerable<IPushHandler> _pushHandlers = null;
        private IEnumerable<IPushHandler> GetPushHandlers()
        {
            return _pushHandlers = _pushHandlers ?? _container?.ResolveMany<IPushHandler>();
        }

        /// <summary>
        /// Does nothing until Initialized is true; an exception from any handler ends the loop and
        /// is ignored, so later handlers are not registered.
        /// </summary>
        public void RegisterPush()
        {
            try
            {
                if (Initialized)
                {
                    if (_container?.ResolveMany<IPushHandler>() is IEnumerable<IPushHandler> pushHandlers)
                    {
                        foreach (IPushHandler handler in pushHandlers)
                        {
                            handler.Registration(PushIdentifier, _applicationInfo.PushHubPath, _applicationInfo.PushHubAccessKey);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Navigates to the first stack item through the menu, then to the entity when EntityToShow
        /// is non-empty, otherwise to PageToShow, both with Parameter. Any exception shows a
        /// message, and StartupNavigation is cleared either way, so a push is handled at most once.
        /// </summary>
        public void NavigateFromPush()
        {
            if (StartupNavigation != null)
            {
                try
                {
                    if (StartupNavigation.NavigationStack != null && StartupNavigation.NavigationStack.Count > 0)
                    {
                        NavigationItem item = StartupNavigation.NavigationStack.FirstOrDefault();
                        _navigationService.NavigateFromMenu(item.Page);
                    }
                    if (!string.IsNullOrEmpty(StartupNavigation.EntityToShow))
                    {
                        _navigationService.NavigateToEntity<object>(StartupNavigation.EntityToShow, StartupNavigation.Parameter);
                    }
                    else
                    {
                        _navigationService.NavigateTo(StartupNavigation.PageToShow, StartupNavigation.Parameter);
                    }

                    _container?.Resolve<IPushNotificationManager>()?.ClearAllDeliveredNotifications();
                }
                catch (Exception)
                {
                    Utilities.ShowMessage("Oops something went wrong when navigating to the push related entity");
                }

                StartupNavigation = null;
            }
        }

        /// <summary>
        /// The first handler returning a non-null navigation wins and is logged to analytics; an
        /// exception from a handler stops the loop and is ignored.
        /// </summary>
        public void ProcessPush(object pushData)
        {
            if (_container?.ResolveMany<IPushHandler>() is IEnumerable<IPushHandler> pushHandlers)
            {
                try
                {
                    foreach (IPushHandler handler in pushHandlers)
                    {
                        var result = handler.ProcessPush(pushData);
                        if (result != null)
                        {
                            AnalyticsCore.SendEvent("push", "PushReceived");
                            StartupNavigation = result;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Counter for the menu entry with the given identifier, supplied by subclasses.
        /// </summary>
        public abstract System.Threading.Tasks.Task<int> GetMenuCounter(string identifier);

        /// <summary>
        /// False when settings are not yet resolved or the stored PIN is null or empty.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> HasPIN()
        {
            return (_settings!= null && !string.IsNullOrEmpty(await _settings.GetPINCode()));
        }

        /// <summary>
        /// Runs after the PIN is entered, replaying push navigation that OnResume held back while
        /// locked.
        /// </summary>
        public void PinDone()
        {
            this.NavigateFromPush();
        }

        /// <summary>
        /// Null when the current page is not a PageView; NavigationPage must already be set.
        /// </summary>
        public Views.PageView GetCurrentPageView()
        {
            return NavigationPage.CurrentPage as PageView;
        }
    }
}
