/*
 * Hosts the app's popover flyout menu around a navigation page and decides what the hardware back
 * button does. A back press is tried in order by the current page's view model, a blocked modal
 * root, open popups, the open drawer and a jump home from a root page that isn't home, and
 * otherwise falls to the default behaviour. Each stage that handles the press returns true, so the
 * later stages are skipped.
 */
using System.Linq;
using DryIoc;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace CyveTix.App.Views
{
    public class ShellView : FlyoutPage
    {
        public ShellView(NavigationPage navigationPage)
        {
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;
            Flyout = new MenuView();
            Detail = navigationPage;
            
            // Tells the menu's view model whether the flyout is open.
            IsPresentedChanged += (sender, args) =>
            {
                if (Flyout.BindingContext is MenuViewModel viewModel)
                {
                    viewModel.OnIsPresentedChanged(IsPresented);
                }
            };
        }

        protected override bool OnBackButtonPressed()
        {
            BaseViewModel viewModel = GetCurrentViewModel();
            if (viewModel != null && viewModel.OnBackButtonPressed())
            {
                return true;
            }
            
            var screenName = GetCurrentAnalyticsScreenName();
            CalvetroApplication app = (CalvetroApplication)Application.Current;
            var navigationPage = Detail as NavigationPage;

            // With one modal page and a navigation stack holding a single page, the press is
            // swallowed and nothing happens.
            if (navigationPage?.Navigation.ModalStack.Count == 1 && navigationPage.StackDepth == 1)
            {
                return true;
            }

            var navigation = PopupNavigation.Instance;
            // Any open popup consumes the press even when it refuses to close, so back never
            // reaches the page behind it.
            if (navigation.PopupStack.Count > 0)
            {
                var popupPage = navigation.PopupStack.Last();
                if (popupPage.BindingContext is BasePopupViewModel popupViewModel)
                {
                    if (popupViewModel.AllowCloseViaHardwareBack)
                    {
                        AnalyticsCore.SendEvent(popupViewModel.AnalyticsScreenName, "PopupClosedWithHardwareBack");
                        navigation.PopAsync();
                    }
                }
                else if (!(popupPage.BindingContext is BasePopupViewModel))
                {
                    // A popup whose binding context is not a BasePopupViewModel is closed without
                    // an analytics event.
                    navigation.PopAsync();
                }

                return true;
            }

            if (IsPresented)
            {
                AnalyticsCore.SendEvent(screenName, "DrawerClosedWithHardwareBack");
                IsPresented = false;
                return true;
            }
            
            if (navigationPage?.StackDepth == 1)
            {
                AnalyticsCore.SendEvent(screenName, "BackToHomeWithHardwareBack");
                // HomeViewModel is checked as a type. On the home view model itself this falls
                // through to the default handling.
                if (viewModel != null && app.HomeViewModel != null && !app.HomeViewModel.IsInstanceOfType(viewModel))
                {
                    var navigationService = IoC.Container.Resolve<INavigationService>();
                    navigationService.NavigateToHome();
                    return true;
                }
            }

            AnalyticsCore.SendEvent(screenName, "HardwareBackPressed");
            return base.OnBackButtonPressed();
        }

        private string GetCurrentAnalyticsScreenName()
        {
            BaseViewModel viewModel = GetCurrentViewModel();
            return viewModel != null ? viewModel.AnalyticsScreenName : string.Empty;
        }

        private BaseViewModel GetCurrentViewModel()
        {
            var navigationPage = Detail as NavigationPage;
            // The view model is read from the content of the PageView's current view, not from the
            // page itself. Any other page type yields null.
            if (navigationPage?.CurrentPage is PageView currentView && currentView.CurrentView.Content.BindingContext is BaseViewModel viewModel)
            {
                return viewModel;
            }

            return null;
        }
    }
}
