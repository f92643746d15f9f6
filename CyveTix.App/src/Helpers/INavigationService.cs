/*
 * Contract for all screen changes in the app: moving back through the stack, replacing the root
 * page, pushing pages, and opening popups, drawers and flyouts. Targets are given as view-model
 * types, generic or as a Type, with an optional parameter object and optional monitor items.
 * Register maps view-model types to one view type or to phone and tablet view types, and
 * navigation needs these mappings in place. Root-setting methods return void; pushes, going back
 * and most overlays return Tasks that callers can await.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Views;
using Xamarin.Forms;

namespace CyveTix.App.Helpers
{
	public interface INavigationService
	{
		Task GoBack();

		/// <summary>
		/// The overloads let callers go back more than one page and turn off the animation.
		/// </summary>
		Task GoBack(int numberOfPages);

		Task GoBack(int numberOfPages, bool animated);

		Task GoBack(bool animated);

		/// <summary>
		/// Goes back until it reaches the page of the given view model; animation is off by
		/// default, unlike NavigateTo.
		/// </summary>
		Task GoBackTill(BaseViewModel viewModel, bool animated = false);

        BaseViewModel GetPreviousPage();

		Task GoBackToRoot();

		/// <summary>
		/// Shows the PIN unlock page; fromResume marks that the app came back from the background.
		/// </summary>
		void SetUnlockPinPage(bool fromResume = false);

		void SetPinUnlocked();

		/// <summary>
		/// Each Set method replaces the app's root with a different layout: a single page, a shell,
		/// a springboard, a tabbed shell, a navigation page, a modal navigation page or a grouped
		/// page.
		/// </summary>
		void SetSinglePage<T>(object parameter = null);
		void SetShellPage();

		void SetSpringboardPage();

		void SetTabbedShellPage();

		void SetNavigationPage<T>(object parameter = null);

		void SetModalNavigationPage<T>(object parameter = null);

		Task CloseModalNavigationPageAsync();

		/// <summary>
		/// The generic and Type-based overloads take the same arguments, so a target chosen at
		/// runtime can be opened the same way.
		/// </summary>
		Task NavigateTo<T>(object parameter = null, List<MonitorItem> monitorItems = null, bool animated = true);

		Task NavigateTo(Type viewModelType, object parameter = null, List<MonitorItem> monitorItems = null, bool animated = true);

		/// <summary>
		/// Separate entry points open a page from the menu, and NavigateToEntity opens a record by
		/// entity name and key.
		/// </summary>
		Task NavigateFromMenu(Type viewModelType, object parameter = null, List<MonitorItem> monitorItems = null);

		Task NavigateToEntityFromMenu<T>(string entityName, T key);

		Task NavigateToEntity<T>(string entityName, T key);

		Task NavigateToHome();

		void Register(Type viewModelType, Type viewType);

		void Register(Type viewModelType, Type phoneView, Type tabletView);

		/// <summary>
		/// These overloads either build the popup view model from T or use an instance the caller
		/// passes.
		/// </summary>
		Task ShowFullScreenUnClosablePopup<T>(object parameter = null);

		Task ShowFullScreenUnClosablePopup<T>(BasePopupViewModel instance, object parameter = null);
		Task ShowFullScreenUnClosablePopup(Type viewModelType, BasePopupViewModel instance, object parameter = null);
		Task ShowDrawer<T>(object parameter = null);

		Task ShowDrawer(Type viewModelType, BasePopupViewModel instance, object parameter = null);

		Task ShowDrawer<T>(BasePopupViewModel instance, object parameter = null);

		/// <summary>
		/// ShowPopUp returns void; use ShowPopUpAsync when the caller has to await the popup.
		/// </summary>
		void ShowPopUp<T>(BasePopupViewModel instance, object parameter = null, bool animated = true);

		void ShowPopUp<T>(object parameter = null, bool animated = true);

		void ShowPopUp(Type viewModelType, BasePopupViewModel instance, object parameter = null, bool animated = true);

		Task ShowFlyout<T>(BasePopupViewModel instance, object parameter = null);

		void ShowTransparentFlyout<T>(BasePopupViewModel instance, object parameter = null);

		void ShowTransparentFlyout<T>(object parameter = null);

		Task ShowFlyout<T>(object parameter = null);

		Task CloseAllPopups();

		/// <summary>
		/// Returns the view for a view-model type placed inside the given PageView instead of
		/// navigating to it.
		/// </summary>
		ContentView GetNavigationContent(Type viewModelType, PageView mainPage, object parameter = null, List<MonitorItem> monitorItems = null);

		void SetMenuOpen(bool isOpen);

		Task ShowPopUpAsync<T>(BasePopupViewModel instance, object parameter = null, bool animated = true);

		void SetGroupedPage();
	}
}
