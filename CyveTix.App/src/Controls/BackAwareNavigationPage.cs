/*
 * A NavigationPage that routes the hardware back button through a fixed order of checks: the
 * current view model, the single-page modal case, the top popup, and a jump home from a root page
 * that is not home, before the default pop. Returning true stops the default NavigationPage
 * handling. The helpers find a view model only when the current page is a PageView.
 */
using CyveTix.App.ViewModels;
using DryIoc;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using System.Linq;
using CyveTix.App.ViewModels.BaseClasses;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    public class BackAwareNavigationPage : NavigationPage
    {
        public BackAwareNavigationPage()
        { }
        public BackAwareNavigationPage(Page root) : base(root)
        { }

        protected override bool OnBackButtonPressed()
        {
            var currentViewModel = GetCurrentViewModel();

            if (currentViewModel != null)
            {
                // A view model that returns true has consumed the press, and nothing below runs.
                if (currentViewModel.OnBackButtonPressed())
                {
                    return true;
                }
            }

            // This is a hard cast, so it throws if Application.Current is not an
            // CalvetroApplication.
            var app = (CalvetroApplication)Application.Current;

            // if we are at a modalpage and stackdepth is 1, then return and handle back button in ModalPage
            if (this.Navigation.ModalStack.Count == 1 && this.StackDepth == 1)
            {
                return true;
            }

            var currentAnalyticsScreenName = GetCurrentAnalyticsScreenName();

            var popupNavigation = PopupNavigation.Instance;

            // While any popup is open the press is consumed: a popup whose BasePopupViewModel
            // disallows hardware back stays open, and popups without such a view model are popped.
            if (popupNavigation.PopupStack.Count > 0)
            {
                var popupPage = popupNavigation.PopupStack.Last();
                if (popupPage.BindingContext is BasePopupViewModel viewModel)
                {
                    if (viewModel.AllowCloseViaHardwareBack)
                    {
                        // Track popup pressed
                        AnalyticsCore.SendEvent(viewModel.AnalyticsScreenName, "PopupClosedWithHardwareBack");
                        popupNavigation.PopAsync();
                    }
                }
                else if (!(popupPage.BindingContext is BasePopupViewModel))
                {
                    popupNavigation.PopAsync();
                }

                return true;
            }
            else
            {
                // At the root of the stack, a view model that is not an instance of
                // app.HomeViewModel sends the user home; on the home page itself, or with no view
                // model, the press falls through and HardwareBackPressed is sent as a second
                // event.
                if (this.StackDepth == 1)
                {
                    // Track home pressed
                    AnalyticsCore.SendEvent(currentAnalyticsScreenName, "BackToHomeWithHardwareBack");
                    if (currentViewModel != null && app.HomeViewModel != null && (!app.HomeViewModel.IsInstanceOfType(currentViewModel)))
                    {
                        IoC.Container.Resolve<INavigationService>().NavigateToHome();
                        return true;
                    }
                }
            }

            // Track hadware back pressed
            AnalyticsCore.SendEvent(currentAnalyticsScreenName, "HardwareBackPressed");
            return base.OnBackButtonPressed();
        }

        private string GetCurrentAnalyticsScreenName()
        {
            var viewModel = GetCurrentViewModel();
            if (viewModel != null)
            {
                return viewModel.AnalyticsScreenName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the binding context of the PageView's current view content, or null when the
        /// current page is not a PageView or no content is set.
        /// </summary>
        private BaseViewModel GetCurrentViewModel()
        {
            if (this.CurrentPage is App.Views.PageView pageView)
            {
                if (pageView.CurrentView?.Content?.BindingContext is BaseViewModel bindingVM)
                {
                    return bindingVM;
                }
            }

            return null;
        }
    }
}
