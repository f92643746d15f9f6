/*
 * Builds the app's DryIoc container and fills it with the shared services and screen view models
 * common to every platform, leaving the platform-specific part to subclasses. CreateContainer
 * picks container rules by platform, stores the application info and stamps it with the
 * subclass-supplied version, then creates one navigation service and wraps it with the container
 * in a registrator. It runs the core registrations before the subclass's own. The core step
 * registers the two stored instances, then data sources and engines, then view models, one of
 * which depends on a flag in the application info.
 */
using DryIoc;

using CyveTix.App.DataSources;
using CyveTix.App.Engines;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;

using Xamarin.Essentials;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.App.ViewModels.Pin;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Views;
using CyveTix.App.Views.UserSettings;
using CyveTix.App.Views.Pin;
using CyveTix.App.Views.WebViewer;

namespace CyveTix.App
{
    public abstract class PlatformSetup
    {
        /// <summary>
        /// Created once per CreateContainer call and handed both to the registrator and to the
        /// container as an instance, so both refer to the same object.
        /// </summary>
        private INavigationService _navigationService;
        /// <summary>
        /// Stays null until CreateContainer runs, so subclass code that reads it must run within or
        /// after that call.
        /// </summary>
        protected ICoreApplicationInfo _applicationInfo;

        protected abstract void RegisterDependencies(IDependencyRegistrator registrator);

        public Container CreateContainer(ICoreApplicationInfo applicationInfo,
            out IDependencyRegistrator registrator)
        {
            // On iOS and UWP the container resolves through DryIoc's interpreted expressions
            // instead of compiling them at runtime; other platforms use the default rules.
            Container container = (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS || Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.UWP)
                ? new Container(rules => rules.WithUseInterpretation())
                : new Container();

            _applicationInfo = applicationInfo;
            // The version is assigned before any registration, so the instance registered below
            // already carries it; the caller's object itself is changed.
            _applicationInfo.Version = GetAppVersion();

            _navigationService = new NavigationService();
            // The navigation service must exist before this point because the registrator is built
            // around it.
            registrator = new DependencyRegistrator(container, _navigationService);

            RegisterCoreDependencies(registrator);
            // Subclass registrations run after the core ones, so the application info and
            // navigation service are already registered when they run.
            RegisterDependencies(registrator);

            return container;
        }

        protected abstract string GetAppVersion();

        /// <summary>
        /// An override that skips the base call also skips the data sources and view models
        /// registered below.
        /// </summary>
        protected virtual void RegisterCoreDependencies(IDependencyRegistrator registrator)
        {
            registrator.RegisterInstance<ICoreApplicationInfo>(_applicationInfo);
            registrator.RegisterInstance<INavigationService>(_navigationService);

            RegisterDataSources(registrator);
            RegisterViewModels(registrator);
        }

        /// <summary>
        /// Types marked Reuse.Singleton are shared for the container's lifetime; the rest use the
        /// container's default reuse, which in DryIoc is transient since the rules above do not
        /// change it.
        /// </summary>
        private void RegisterDataSources(IDependencyRegistrator registrator)
        {
            registrator.Register<ITranslationEngine, TranslationEngine>(Reuse.Singleton);
            registrator.Register<IReachability, Reachability>(Reuse.Singleton);
            registrator.Register<ISqlDataSource, SqlDataSource>(Reuse.Singleton);
            registrator.Register<INotificationEngine, NotificationEngine>(Reuse.Singleton);
            registrator.Register<ISynergyConnection, SynergyConnection>(Reuse.Singleton);
            registrator.Register<ISynergyDataSource, SynergyDataSource>();
            registrator.Register<IBinaryDataSource, BinaryDataSource>();
            registrator.Register<IExternalDataSource, ExternalDataSource>();
            registrator.Register<ICoreSettings, CoreSettings>(Reuse.Singleton);
            registrator.Register<IDeveloperSettingsDataSource, DeveloperSettingsDataSource>(Reuse.Singleton);
            registrator.Register<IBaseImageDataSource, BaseImageDataSource>();
            registrator.Register<ICoreImageEngine, CoreImageEngine>();
            registrator.Register<IAnalytics, AppCenterAnalytics>(Reuse.Singleton);
        }

        /// <summary>
        /// Each RegisterViewModel or RegisterPopupViewModel call ties an interface, its
        /// implementation and a view type together; TabMenuViewModel is the only singleton
        /// registered in this method.
        /// </summary>
        private void RegisterViewModels(IDependencyRegistrator registrator)
        {
            registrator.Register<MenuViewModel>();
            registrator.RegisterViewModel<IEmptyViewModel, EmptyViewModel, EmptyView>();
            registrator.RegisterViewModel<IWhatsNewViewModel, WhatsNewViewModel, WhatsNewView>();
            registrator.RegisterPopupViewModel<IAccountViewModel, AccountViewModel, AccountView>();
            registrator.RegisterPopupViewModel<ICustomScanViewModel, CustomScanViewModel, CustomScanView>();
            registrator.RegisterViewModel<IWebViewerViewModel, WebViewerViewModel, WebViewerView>();
            registrator.RegisterViewModel<IHomepageSettingsViewModel, HomepageSettingsViewModel, HomepageSettingsView>();
            registrator.RegisterPopupViewModel<ISecuritySettingsViewModel, SecuritySettingsViewModel, SecuritySettingsView>();
            registrator.RegisterViewModel<IAboutViewModel, AboutViewModel, AboutView>();
            registrator.RegisterViewModel<IVersionHistoryViewModel, VersionHistoryViewModel, VersionHistoryView>();
            registrator.RegisterViewModel<ILicensesViewModel, LicensesViewModel, LicensesView>();
            registrator.RegisterViewModel<IInputPinViewModel, InputPinViewModel, InputPinView>();
            registrator.RegisterViewModel<IUnlockPinViewModel, UnlockPinViewModel, UnlockPinView>();
            registrator.RegisterPopupViewModel<IWebViewerPopoverViewModel, WebViewerPopoverViewModel, WebViewerPopoverView>();
            registrator.RegisterViewModel<IOpenInViewModel, OpenInViewModel, OpenInView>();
            registrator.RegisterViewModel<INotificationCenterViewModel, NotificationCenterViewModel, NotificationCenterView>();
            registrator.Register<IMenuHeader, MenuHeaderViewModel>();
            registrator.Register<ITabMenuViewModel, TabMenuViewModel>(Reuse.Singleton);
            registrator.RegisterViewModel<IMoreViewModel, MoreViewModel, MoreView>();
            registrator.RegisterPopupViewModel<IActionSheetViewModel, ActionSheetViewModel, ActionSheetView>();
            registrator.RegisterPopupViewModel<IThemeSettingsViewModel, ThemeSettingsViewModel, ThemeSettingsView>();
            registrator.RegisterViewModel<IMenuEditorViewModel, MenuEditorViewModel, MenuEditorView>();
            registrator.RegisterPopupViewModel<IProgressOverlayViewModel, ProgressOverlayViewModel, ProgressOverlayView>();
            // Reads the application info stored in CreateContainer; when UseHardwareScanner is
            // false, no barcode-scan view model is registered here.
            if (_applicationInfo.UseHardwareScanner)
            {
                registrator.RegisterPopupViewModel<IBarcodeScanViewModel, BarcodeScanViewModel, BarcodeScanView>();
            }
            registrator.RegisterViewModel<ISpringboardViewModel, SpringboardViewModel, SpringboardView>();
            registrator.RegisterViewModel<IGroupedBoardViewModel, GroupedBoardViewModel, GroupedBoardView>();
            registrator.RegisterViewModel<IMenuTypeSettingsViewModel, MenuTypeSettingsViewModel, MenuTypeSettingsView>();
        }
    }
}
