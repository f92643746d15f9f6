/*
 * Builds every screen from a map of view-model types to view types. The view model comes from the
 * DryIoc container or a given instance, receives its parameter and monitor items by reflection, is
 * bound to a new view and is attached to a host page. Root changes go through SetMainPage, stack
 * moves through the navigation page found by CurrentNavigation, and popups through the popup
 * stack. When a page or popup leaves, its view model's Destroy is called. The PIN lock swaps the
 * root without destroying it and keeps it in _lockedMainPage until unlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.Pin;
using CyveTix.App.Views;
using DryIoc;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Navigates by view-model interface. Each interface is registered with its view (or a phone
    /// and a tablet view); navigating resolves the view model from the container, hands it the
    /// parameter and monitor items, creates the view, binds the two and hosts the view in a
    /// PageView (pages), a DrawerView or FlyoutContainerView (popups) or a PopupUnclosableFullView.
    /// </summary>
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Keyed by view-model type; a single-view registration stores the same type twice, and
        /// registering a key again replaces the earlier views.
        /// </summary>
        private readonly Dictionary<Type, (Type Phone, Type Tablet)> _views = new Dictionary<Type, (Type Phone, Type Tablet)>();
        /// <summary>
        /// The root hidden behind the PIN screen after a resume; SetMainPage never destroys it, and
        /// SetPinUnlocked restores and clears it.
        /// </summary>
        private Page _lockedMainPage;
        /// <summary>
        /// Set by the root setters and read by CreateMenuPage to decide whether each menu page gets
        /// the tab bar; a modal root leaves it unchanged.
        /// </summary>
        private bool _isTabbed;

        #region Registration

        public void Register(Type viewModelType, Type viewType)
        {
            Register(viewModelType, viewType, viewType);
        }

        public void Register(Type viewModelType, Type phoneView, Type tabletView)
        {
            _views[viewModelType] = (phoneView, tabletView);
        }

        /// <summary>
        /// True when an entity with that name is registered with a card that can be shown.
        /// </summary>
        public static bool CanNavigateToEntity(string entityName)
        {
            var container = IoC.Container;
            // The registration check comes before Resolve, so an unknown name gives false instead
            // of a resolution error.
            if (container == null || string.IsNullOrEmpty(entityName) || !container.IsRegistered<ICalvetroEntity>(entityName))
            {
                return false;
            }

            var entity = container.Resolve<ICalvetroEntity>(entityName);
            return entity?.CardConfiguration != null;
        }

        #endregion

        #region Building views

        private static CalvetroApplication App => Application.Current as CalvetroApplication;

        /// <summary>
        /// Pushes go to the topmost modal when that modal is a NavigationPage, otherwise to the
        /// main stack; null before any navigation page exists, which NavigateTo treats as a cue to
        /// start a new root.
        /// </summary>
        private static INavigation CurrentNavigation
        {
            get
            {
                var navigationPage = App?.NavigationPage;
                if (navigationPage == null)
                {
                    return null;
                }

                var modal = navigationPage.Navigation.ModalStack.LastOrDefault();
                return modal is NavigationPage modalNavigation ? modalNavigation.Navigation : navigationPage.Navigation;
            }
        }

        private BaseViewModel CreateViewModel(Type viewModelType, BaseViewModel instance, object parameter, List<MonitorItem> monitorItems)
        {
            // A given instance is reused instead of resolving a new one; a null parameter or
            // monitor list leaves the matching property as it was.
            var viewModel = instance ?? (BaseViewModel)IoC.Container.Resolve(viewModelType);
            if (parameter != null)
            {
                SetProperty(viewModel, "Parameter", parameter);
            }
            if (monitorItems != null)
            {
                SetProperty(viewModel, "MonitorItems", monitorItems);
            }
            return viewModel;
        }

        /// <summary>
        /// View models declare their own typed Parameter; the most derived writable one that takes
        /// the value is set.
        /// </summary>
        private static void SetProperty(object target, string name, object value)
        {
            // The walk starts at the most derived type, and DeclaredOnly makes a property
            // redeclared in a subclass win over the base one. A value that fits no declared type
            // is silently not set: if a subclass declares a string Parameter and its base an
            // object one, an int goes to the object one.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.CanWrite && property.PropertyType.IsInstanceOfType(value))
                {
                    property.SetValue(target, value);
                    return;
                }
            }
        }

        private ContentView CreateView(Type viewModelType)
        {
            if (!_views.TryGetValue(viewModelType, out var views))
            {
                throw new InvalidOperationException($"No view is registered for {viewModelType.Name}");
            }

            // Only phones get the phone view; tablets and every other idiom get the tablet view.
            var viewType = Device.Idiom == TargetIdiom.Phone ? views.Phone : views.Tablet;
            return (ContentView)Activator.CreateInstance(viewType);
        }

        /// <summary>
        /// Passing initialize as false lets the caller run Initialize later, once the page is
        /// shown.
        /// </summary>
        private PageView CreatePage(Type viewModelType, object parameter, List<MonitorItem> monitorItems, BaseViewModel instance = null, bool initialize = true)
        {
            var viewModel = CreateViewModel(viewModelType, instance, parameter, monitorItems);
            var view = CreateView(viewModelType);
            view.BindingContext = viewModel;
            var page = new PageView { BindingContext = viewModel, CurrentView = view };
            viewModel.Attach(page, initialize);
            return page;
        }

        /// <summary>
        /// Pages whose binding context is not a BaseViewModel are left alone.
        /// </summary>
        private static void Destroy(Page page)
        {
            (page?.BindingContext as BaseViewModel)?.Destroy();
        }

        private NavigationPage CreateNavigationPage(Page root)
        {
            var navigationPage = new BackAwareNavigationPage(root);
            // Every page popped from this stack has its view model destroyed here, so callers that
            // pop need not do it themselves.
            navigationPage.Popped += (sender, e) => Destroy(e.Page);
            navigationPage.PoppedToRoot += (sender, e) =>
            {
                foreach (var page in (e as PoppedToRootEventArgs)?.PoppedPages ?? Enumerable.Empty<Page>())
                {
                    Destroy(page);
                }
            };
            return navigationPage;
        }

        /// <summary>
        /// Replaces the app's root page, ending the view models of the pages it held.
        /// </summary>
        private void SetMainPage(Page page, NavigationPage navigationPage)
        {
            // The new root is in place before the old one is torn down. The locked root is skipped
            // because the PIN screen will hand it back.
            var app = App;
            var oldMainPage = app.MainPage;
            app.NavigationPage = navigationPage;
            app.MainPage = page;
            if (oldMainPage != null && oldMainPage != _lockedMainPage)
            {
                DestroyAll(oldMainPage);
            }
        }

        private static void DestroyAll(Page page)
        {
            // The walk recurses through containers: a flyout gives only its detail, and a
            // navigation stack gives its modal pages, then its pushed pages, from a snapshot taken
            // before any is destroyed.
            switch (page)
            {
                case FlyoutPage flyoutPage:
                    DestroyAll(flyoutPage.Detail);
                    break;
                case NavigationPage navigationPage:
                    foreach (var child in navigationPage.Navigation.ModalStack.Concat(navigationPage.Navigation.NavigationStack).ToList())
                    {
                        DestroyAll(child);
                    }
                    break;
                default:
                    Destroy(page);
                    break;
            }
        }

        /// <summary>
        /// Gives the bare view without a PageView, with its view model attached to the existing
        /// page that will host it.
        /// </summary>
        public ContentView GetNavigationContent(Type viewModelType, PageView mainPage, object parameter = null, List<MonitorItem> monitorItems = null)
        {
            var viewModel = CreateViewModel(viewModelType, null, parameter, monitorItems);
            var view = CreateView(viewModelType);
            view.BindingContext = viewModel;
            viewModel.Attach(mainPage);
            return view;
        }

        #endregion

        #region Root pages

        /// <summary>
        /// No navigation page is recorded, so CurrentNavigation is null and the next NavigateTo
        /// starts a fresh stack as the root.
        /// </summary>
        public void SetSinglePage<T>(object parameter = null)
        {
            _isTabbed = false;
            var page = CreatePage(typeof(T), parameter, null);
            SetMainPage(page, null);
        }

        public void SetNavigationPage<T>(object parameter = null)
        {
            _isTabbed = false;
            var navigationPage = CreateNavigationPage(CreatePage(typeof(T), parameter, null));
            SetMainPage(navigationPage, navigationPage);
        }

        public void SetModalNavigationPage<T>(object parameter = null)
        {
            var navigationPage = CreateNavigationPage(CreatePage(typeof(T), parameter, null));
            // The modal is pushed on the main navigation page, or on the root's own navigation
            // when none exists; the push is not awaited.
            var navigation = App.NavigationPage?.Navigation ?? App.MainPage?.Navigation;
            navigation?.PushModalAsync(navigationPage);
        }

        public async Task CloseModalNavigationPageAsync()
        {
            var navigation = App.NavigationPage?.Navigation ?? App.MainPage?.Navigation;
            if (navigation != null && navigation.ModalStack.Count > 0)
            {
                var modal = await navigation.PopModalAsync();
                // Every page inside the closed modal, its own stacked pages included, is
                // destroyed.
                DestroyAll(modal);
            }
        }

        public void SetShellPage()
        {
            SetHomeRoot(false, App.HomeViewModel);
        }

        public void SetTabbedShellPage()
        {
            SetHomeRoot(true, App.HomeViewModel);
        }

        public void SetSpringboardPage()
        {
            SetHomeRoot(false, typeof(ISpringboardViewModel));
        }

        public void SetGroupedPage()
        {
            SetHomeRoot(false, typeof(IGroupedBoardViewModel));
        }

        /// <summary>
        /// The shell: the side menu, or the tab bar, around a navigation stack that starts at the
        /// home screen.
        /// </summary>
        private void SetHomeRoot(bool tabbed, Type homeViewModel)
        {
            _isTabbed = tabbed;
            if (tabbed)
            {
                (IoC.Container.Resolve<ITabMenuViewModel>(IfUnresolved.ReturnDefault) as TabMenuViewModel)?.InitTabs();
            }
            var navigationPage = CreateNavigationPage(CreateMenuPage(homeViewModel ?? typeof(IEmptyViewModel), null, null));
            SetMainPage(tabbed ? navigationPage : new ShellView(navigationPage), navigationPage);
        }

        private PageView CreateMenuPage(Type viewModelType, object parameter, List<MonitorItem> monitorItems)
        {
            var page = CreatePage(viewModelType, parameter, monitorItems);
            // The tab menu is optional in the container and is added only when it is a
            // BaseUserControl.
            if (_isTabbed && IoC.Container.Resolve<ITabMenuViewModel>(IfUnresolved.ReturnDefault) is BaseUserControl tabMenu)
            {
                page.SetTabMenu(tabMenu.View);
            }
            return page;
        }

        #endregion

        #region PIN

        /// <summary>
        /// Shows the lock screen. Coming back from the background, the current pages are kept and
        /// return once the PIN is entered.
        /// </summary>
        public void SetUnlockPinPage(bool fromResume = false)
        {
            var app = App;
            // The root is swapped directly, not through SetMainPage, so nothing is destroyed here.
            // After a resume the old root and its navigation page stay recorded; otherwise the
            // navigation page is cleared and CurrentNavigation returns null while the PIN shows.
            _lockedMainPage = fromResume ? app.MainPage : null;
            var lockedNavigationPage = app.NavigationPage;
            // fromResume is the PIN view model's parameter.
            var page = CreatePage(typeof(IUnlockPinViewModel), fromResume, null);
            app.MainPage = page;
            app.NavigationPage = fromResume ? lockedNavigationPage : null;
        }

        /// <summary>
        /// Leaves the lock screen: back to the pages it covered, or on to the startup screen.
        /// </summary>
        public void SetPinUnlocked()
        {
            var app = App;
            // The unlock flag is set before any page is shown.
            app.ApplicationInfo.IsPinUnlocked = true;
            var pinPage = app.MainPage;
            if (_lockedMainPage != null)
            {
                app.MainPage = _lockedMainPage;
                _lockedMainPage = null;
                Destroy(pinPage);
            }
            else
            {
                // Here the PIN page is the current root and nothing is locked, so SetMainPage
                // destroys the PIN page's view model.
                SetSinglePage<IStartupViewModel>();
            }
        }

        #endregion

        #region Stack

        public Task NavigateTo<T>(object parameter = null, List<MonitorItem> monitorItems = null, bool animated = true)
        {
            return NavigateTo(typeof(T), parameter, monitorItems, animated);
        }

        public async Task NavigateTo(Type viewModelType, object parameter = null, List<MonitorItem> monitorItems = null, bool animated = true)
        {
            var navigation = CurrentNavigation;
            if (navigation == null)
            {
                // With no stack yet, the page becomes the root of a new one and initialises at
                // once.
                var navigationPage = CreateNavigationPage(CreatePage(viewModelType, parameter, monitorItems));
                SetMainPage(navigationPage, navigationPage);
                return;
            }

            // A pushed page would show under an open popup: the popups close first. The view model
            // initialises once its page is on top, so that what it opens then lands above it and a
            // GoBack then leaves it, not the page under it; a failure takes it off again.
            var page = CreatePage(viewModelType, parameter, monitorItems, initialize: false);
            await CloseAllPopups();
            await navigation.PushAsync(page, animated);
            try
            {
                ((BaseViewModel)page.BindingContext).Initialize();
            }
            catch when (navigation.NavigationStack.LastOrDefault() == page)
            {
                await navigation.PopAsync(false);
                throw;
            }
        }

        /// <summary>
        /// A menu choice starts a new stack with the chosen screen at its root.
        /// </summary>
        public Task NavigateFromMenu(Type viewModelType, object parameter = null, List<MonitorItem> monitorItems = null)
        {
            var app = App;
            // The new menu page gets the tab bar when the root is tabbed.
            var page = CreateMenuPage(viewModelType, parameter, monitorItems);
            var navigationPage = CreateNavigationPage(page);
            // In a flyout shell only the detail is swapped, so the menu stays. The flyout is
            // closed, and the old detail is torn down after it has been replaced.
            if (app.MainPage is FlyoutPage shell)
            {
                var oldDetail = shell.Detail;
                app.NavigationPage = navigationPage;
                shell.Detail = navigationPage;
                shell.IsPresented = false;
                DestroyAll(oldDetail);
            }
            else
            {
                SetMainPage(navigationPage, navigationPage);
            }
            return Task.CompletedTask;
        }

        public Task NavigateToEntityFromMenu<T>(string entityName, T key)
        {
            // The entity's default card is used as it is, with no loader asked.
            var card = GetCard(entityName);
            return NavigateFromMenu(card.Interface, key, card.MonitorItems);
        }

        /// <summary>
        /// An entity with a loader under its name (a request) is loaded first; the loader names the
        /// card that shows it.
        /// </summary>
        public async Task NavigateToEntity<T>(string entityName, T key)
        {
            // A push hands its key as object; the loader is registered for the key's own type.
            if (typeof(T) == typeof(object) && key != null && key.GetType() != typeof(object))
            {
                // The method is re-invoked for the key's runtime type: a boxed int passed as
                // object becomes NavigateToEntity<int>. Checking for a plain object stops the call
                // from recursing forever.
                await (Task)GetType().GetMethod(nameof(NavigateToEntity)).MakeGenericMethod(key.GetType()).Invoke(this, new object[] { entityName, key });
                return;
            }

            var card = GetCard(entityName);
            var loader = IoC.Container.Resolve<IEntityLoader<T>>(entityName, IfUnresolved.ReturnDefault);
            // A loader that returns null falls back to the default card.
            var viewModelType = loader == null ? card.Interface : await loader.LoadEntityCard(key) ?? card.Interface;
            // Monitor items come from the first registered entity whose card uses the chosen view
            // model, else from the named entity.
            var monitorItems = IoC.Container.ResolveMany<ICalvetroEntity>().FirstOrDefault(e => e.CardConfiguration?.Interface == viewModelType)?.CardConfiguration.MonitorItems;
            await NavigateTo(viewModelType, key, monitorItems ?? card.MonitorItems);
        }

        private static CardConfiguration GetCard(string entityName)
        {
            var entity = IoC.Container.Resolve<ICalvetroEntity>(entityName);
            // An entity without a card throws, so callers never get a null interface.
            return entity.CardConfiguration ?? throw new InvalidOperationException($"Entity {entityName} has no card");
        }

        public Task NavigateToHome()
        {
            var home = App.HomeViewModel;
            // Without a home view model nothing happens.
            return home == null ? Task.CompletedTask : NavigateFromMenu(home);
        }

        public Task GoBack()
        {
            return GoBack(1, true);
        }

        public Task GoBack(bool animated)
        {
            return GoBack(1, animated);
        }

        public Task GoBack(int numberOfPages)
        {
            return GoBack(numberOfPages, true);
        }

        /// <summary>
        /// Pops the given number of pages, keeping at least the root; a modal stack whose root is
        /// reached is closed.
        /// </summary>
        public async Task GoBack(int numberOfPages, bool animated)
        {
            // An open popup goes first, as with the back key (a phone's new-post popup closes this way).
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                await PopupNavigation.Instance.RemovePageAsync(popup, animated);
                Destroy(popup);
                return;
            }

            var navigation = CurrentNavigation;
            if (navigation == null)
            {
                return;
            }

            var stack = navigation.NavigationStack;
            // At the root nothing is popped; a modal open on the main navigation page is closed
            // instead.
            if (stack.Count <= 1)
            {
                if (App.NavigationPage.Navigation.ModalStack.Count > 0)
                {
                    await CloseModalNavigationPageAsync();
                }
                return;
            }

            // Pages between the target and the top are removed without animation, so a single
            // animated pop shows. For A, B, C, D and two pages, C is removed and D is popped,
            // leaving A, B; any larger number stops at the root A.
            var count = Math.Min(numberOfPages, stack.Count - 1);
            for (var i = 1; i < count; i++)
            {
                var page = stack[stack.Count - 2];
                navigation.RemovePage(page);
                Destroy(page);
            }
            await navigation.PopAsync(animated);
        }

        public async Task GoBackTill(BaseViewModel viewModel, bool animated = false)
        {
            var navigation = CurrentNavigation;
            if (navigation == null)
            {
                return;
            }

            var stack = navigation.NavigationStack;
            // Finds the page bound to that view model and pops the pages above it: at index 1 in a
            // stack of four, two pages go. Nothing happens if it is missing or already on top, and
            // an open popup is closed instead.
            var index = stack.ToList().FindIndex(p => p.BindingContext == viewModel);
            if (index >= 0 && index < stack.Count - 1)
            {
                await GoBack(stack.Count - 1 - index, animated);
            }
        }

        public BaseViewModel GetPreviousPage()
        {
            var stack = CurrentNavigation?.NavigationStack;
            // Null at the root or before any stack exists.
            return stack != null && stack.Count > 1 ? stack[stack.Count - 2].BindingContext as BaseViewModel : null;
        }

        public async Task GoBackToRoot()
        {
            var navigation = CurrentNavigation;
            if (navigation != null && navigation.NavigationStack.Count > 1)
            {
                // The removed pages are destroyed by the PoppedToRoot handler; open popups stay.
                await navigation.PopToRootAsync();
            }
        }

        public void SetMenuOpen(bool isOpen)
        {
            // Does nothing unless the root is a flyout shell.
            if (App.MainPage is FlyoutPage shell)
            {
                shell.IsPresented = isOpen;
            }
        }

        #endregion

        #region Popups

        /// <summary>
        /// Builds the popup at once (a failure throws to the caller); the task ends when it shows.
        /// The view model initialises once the popup is on top, as a pushed page's does.
        /// </summary>
        private Task ShowInPopup(PopupPage host, Action<ContentView> setView, Type viewModelType, BaseViewModel instance,
            object parameter, bool animated, Action<double, double> sizeAction)
        {
            var viewModel = CreateViewModel(viewModelType, instance, parameter, null);
            var view = CreateView(viewModelType);
            view.BindingContext = viewModel;
            host.BindingContext = viewModel;
            setView(view);
            // The close delegate removes the host only while it is still on the popup stack, so a
            // repeated close does nothing. The last argument tells the view model whether a flyout
            // hosts it.
            if (viewModel is BasePopupViewModel popupViewModel)
            {
                popupViewModel.SetPopupHost(async closeAnimated =>
                {
                    if (PopupNavigation.Instance.PopupStack.Contains(host))
                    {
                        await PopupNavigation.Instance.RemovePageAsync(host, closeAnimated);
                    }
                }, sizeAction, host is FlyoutContainerView);
            }
            viewModel.Attach(host, false);
            // The push starts before Initialize runs, and its task is what the caller awaits.
            var shown = PopupNavigation.Instance.PushAsync(host, animated);
            try
            {
                viewModel.Initialize();
            }
            catch when (PopupNavigation.Instance.PopupStack.Contains(host))
            {
                _ = PopupNavigation.Instance.RemovePageAsync(host, false);
                throw;
            }
            return shown;
        }

        private Task ShowDrawerView(Type viewModelType, BaseViewModel instance, object parameter, bool animated = true)
        {
            var host = new DrawerView();
            // The loading overlay is bound only when the drawer contains an element with that
            // name.
            var loadingScreen = host.FindByName<View>("LoadingScreen");
            loadingScreen?.SetBinding(VisualElement.IsVisibleProperty, nameof(BaseViewModel.IsLoading));
            return ShowInPopup(host, view => host.CurrentView = view, viewModelType, instance, parameter, animated,
                (width, height) => host.CenterSize(width, height));
        }

        private Task ShowFlyoutView(Type viewModelType, BaseViewModel instance, object parameter, bool transparent)
        {
            var host = new FlyoutContainerView();
            if (transparent)
            {
                host.BackgroundColor = Color.Transparent;
            }
            // Transparent flyouts drop their background; sizing is handed to the flyout itself.
            return ShowInPopup(host, view => host.CurrentView = view, viewModelType, instance, parameter, true, host.SetSize);
        }

        public Task ShowFullScreenUnClosablePopup<T>(object parameter = null)
        {
            return ShowFullScreenUnClosablePopup(typeof(T), null, parameter);
        }

        public Task ShowFullScreenUnClosablePopup<T>(BasePopupViewModel instance, object parameter = null)
        {
            return ShowFullScreenUnClosablePopup(typeof(T), instance, parameter);
        }

        public Task ShowFullScreenUnClosablePopup(Type viewModelType, BasePopupViewModel instance, object parameter = null)
        {
            var host = new PopupUnclosableFullView();
            // No size callback is given to the full-screen host.
            return ShowInPopup(host, view => host.CurrentView = view, viewModelType, instance, parameter, true, null);
        }

        public Task ShowDrawer<T>(object parameter = null)
        {
            return ShowDrawerView(typeof(T), null, parameter);
        }

        public Task ShowDrawer(Type viewModelType, BasePopupViewModel instance, object parameter = null)
        {
            return ShowDrawerView(viewModelType, instance, parameter);
        }

        public Task ShowDrawer<T>(BasePopupViewModel instance, object parameter = null)
        {
            return ShowDrawerView(typeof(T), instance, parameter);
        }

        public void ShowPopUp<T>(BasePopupViewModel instance, object parameter = null, bool animated = true)
        {
            // The show task is discarded, so only build failures reach the caller.
            _ = ShowDrawerView(typeof(T), instance, parameter, animated);
        }

        public void ShowPopUp<T>(object parameter = null, bool animated = true)
        {
            _ = ShowDrawerView(typeof(T), null, parameter, animated);
        }

        public void ShowPopUp(Type viewModelType, BasePopupViewModel instance, object parameter = null, bool animated = true)
        {
            _ = ShowDrawerView(viewModelType, instance, parameter, animated);
        }

        public Task ShowPopUpAsync<T>(BasePopupViewModel instance, object parameter = null, bool animated = true)
        {
            return ShowDrawerView(typeof(T), instance, parameter, animated);
        }

        public Task ShowFlyout<T>(BasePopupViewModel instance, object parameter = null)
        {
            return ShowFlyoutView(typeof(T), instance, parameter, false);
        }

        public Task ShowFlyout<T>(object parameter = null)
        {
            return ShowFlyoutView(typeof(T), null, parameter, false);
        }

        public void ShowTransparentFlyout<T>(BasePopupViewModel instance, object parameter = null)
        {
            _ = ShowFlyoutView(typeof(T), instance, parameter, true);
        }

        public void ShowTransparentFlyout<T>(object parameter = null)
        {
            _ = ShowFlyoutView(typeof(T), null, parameter, true);
        }

        public async Task CloseAllPopups()
        {
            // A snapshot is taken before the stack is cleared so that each removed popup can then
            // be destroyed; with none open nothing happens.
            var popups = PopupNavigation.Instance.PopupStack.ToList();
            if (popups.Count == 0)
            {
                return;
            }

            await PopupNavigation.Instance.PopAllAsync();
            foreach (var popup in popups)
            {
                Destroy(popup);
            }
        }

        #endregion
    }
}
