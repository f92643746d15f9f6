/*
 * Lets the user pick one of several menu presets, each a fixed list of menu item identifiers.
 * ProcessMenuOrder rebuilds the active menu in the list's order, saves a selected flag and
 * position for every editable item under a "menu_" key, and picks the home view model and startup
 * view from the first navigation item. The all option skips reordering entirely. Both paths end in
 * FinishSelector, which switches to the shell page and replays any pending startup navigation
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Models;
using CyveTix.Synergy.DataSources;
using Calvetro.Synergy.Constants;
using Xamarin.Forms;
using CyveTix.App.Models;
using NavigationItem = CyveTix.App.Models.NavigationItem;

namespace Calvetro.Synergy.ViewModels
{
    #region Constructors

    public class MenuSelectorViewModel : BaseViewModel, IMenuSelectorViewModel
    {
        protected readonly ICoreApplicationInfo _applicationInfo;
        private readonly INavigationService _navigationService;
        protected readonly ICoreSettings _settings;
        private readonly ISettingsDataSource _settingsDataSource;

        public string Title => Translator.Translate("43965", "Select Menu");

        /// <summary>
        /// Two translated sentences joined by a newline into one subtitle.
        /// </summary>
        public string SubTitle => Translator.Translate("43966", "Select the type you would like to use.") + "\n" + Translator.Translate("43967", "You can change the menu at any time in the settings.");

        public string DefaultText => Translator.TranslateToDo("Professional");
        public string CRMText => Translator.TranslateToDo("CRM");
        public string HourEntryText => Translator.TranslateToDo("Hour Entry");
        public string SelfServiceText => Translator.TranslateToDo("Self Service");
        public string AllText => Translator.TranslateToDo("Default");

        public Stream CRMLogo => SvgIconLoader.GetStream(typeof(SynergyIcons), SynergyIcons.CRMLogo);
        public Stream ESSLogo => SvgIconLoader.GetStream(typeof(SynergyIcons), SynergyIcons.ESSLogo);
        public Stream HourEntryLogo => SvgIconLoader.GetStream(typeof(SynergyIcons), SynergyIcons.HourEntryLogo);
        public Stream SynergyLogo => SvgIconLoader.GetStream(typeof(SynergyIcons), SynergyIcons.SynergyLogo);

        public MenuSelectorViewModel(INavigationService navigationService, ICoreApplicationInfo applicationInfo, ICoreSettings settings, ISettingsDataSource settingsDataSource)
        {
            _applicationInfo = applicationInfo;
            _navigationService = navigationService;
            _settings = settings;
            _settingsDataSource = settingsDataSource;

            OnDefaultClicked = new Command(HandleOnDefaultClicked);
            OnCRMClicked = new Command(HandleOnCRMClicked);
            OnHourEntryClicked = new Command(HandleOnHourEntryClicked);
            OnSelfServiceClicked = new Command(HandleOnSelfServiceClicked);
            OnAllClicked = new Command(HandleOnAllClicked);
        }

        #endregion



        public ICommand OnDefaultClicked { get; }
        private void HandleOnDefaultClicked()
        {
            // Identifiers not present in EditableMenu are skipped by ProcessMenuOrder, but they
            // still use up a position number.
            var defaultList = new[] { 1, 2, 3, 97, 4, 5, 14, 6, 7, 98, 9, 10, 11, 12, 13, 15 };
            ProcessMenuOrder(defaultList);
        }

        public ICommand OnCRMClicked { get; }

        private void HandleOnCRMClicked()
        {
            int[] crmList = { 1, 2, 3, 97, 4, 6, 14, 16, 17, 5, 98, 9, 10, 11, 12, 13, 15 };
            ProcessMenuOrder(crmList);
        }

        public ICommand OnHourEntryClicked { get; }

        private void HandleOnHourEntryClicked()
        {
            int[] hourEntryList = { 22, 23, 97, 4, 6, 98, 1, 3, 99, 15, 9, 14 };
            ProcessMenuOrder(hourEntryList);
        }

        public ICommand OnSelfServiceClicked { get; }

        private void HandleOnSelfServiceClicked()
        {
            int[] selfServiceList = { 1, 2, 3, 97, 4, 7, 98, 19, 14, 11, 20, 21 };
            ProcessMenuOrder(selfServiceList);
        }

        public ICommand OnAllClicked { get; }

        /// <summary>
        /// Leaves the current menu, its stored settings and the home page unchanged.
        /// </summary>
        private void HandleOnAllClicked()
        {
            FinishSelector();
        }

        #region Logic

        private void ProcessMenuOrder(int[] orderList)
        {
            var orderItems = new List<IMenuItem>();
            // The active Menu is emptied and refilled only with items matched by the preset list.
            var allItems = _applicationInfo.EditableMenu;
            _applicationInfo.Menu.Clear();
            var order = 0;
            foreach (var item in orderList)
            {
                // The counter advances before the lookup, so a missing identifier still consumes a
                // slot: in the hour-entry list, if 22 is not found and 23 is, 23 gets Order 2.
                order++;
                // Matched items are removed from allItems below, so a repeated identifier in a
                // list matches at most once and the second loop sees only unmatched items.
                var appItem = allItems.Find(x => x.MenuItemIdentifier.Equals(item));
                if (appItem != null)
                {
                    appItem.Order = order;
                    _settings.SetMenuInfo("menu_" + appItem?.Identifier, new MenuSetting { IsSelected = true, Order = order });
                    allItems.Remove(appItem);
                    _applicationInfo.Menu.Add(appItem);
                    orderItems.Add(appItem);
                }
            }
            // Unmatched items are numbered after the whole list length: the default list has 16
            // identifiers, so the first leftover item gets Order 17 however many matched.
            foreach (var item in allItems)
            {
                order++;
                item.Order = order;
                // These items are saved as not selected, so they are kept in the editable menu but
                // not in the active one.
                _settings.SetMenuInfo("menu_" + item?.Identifier, new MenuSetting { IsSelected = false, Order = order});
                orderItems.Add(item);
            }

            // The editable menu becomes the selected items in preset order followed by the
            // unselected ones.
            _applicationInfo.EditableMenu = orderItems;
            var firstPage = _applicationInfo.Menu.FirstOrDefault(x => x is NavigationMenuItem) as NavigationMenuItem;
            // With no navigation item in the menu, IEmptyViewModel becomes the home view and the
            // startup view identifier is an empty string.
            _applicationInfo.HomeViewModel = firstPage == null ? typeof(IEmptyViewModel) : firstPage.ViewModelType;
            _settingsDataSource.StartupView = firstPage == null ? "" : firstPage.Identifier;
            FinishSelector();
        }

        private async void FinishSelector()
        {
            // Throws if Application.Current is not an CalvetroApplication.
            var app = (CalvetroApplication)Application.Current;
            // The shell page is set before any pending startup navigation is replayed on top of
            // it.
            _navigationService.SetShellPage();

            if (app.StartupNavigation != null)
            {
                try
                {
                    // Only the first page of the stored navigation stack is navigated to from the
                    // menu.
                    if (app.StartupNavigation.NavigationStack != null && app.StartupNavigation.NavigationStack.Count > 0)
                    {
                        var secondPage = app.StartupNavigation.NavigationStack.FirstOrDefault();
                        await _navigationService.NavigateFromMenu(secondPage.Page, null);
                    }
                    // An entity to show takes precedence; otherwise the page type is resolved from
                    // the container to choose between normal navigation and a popup, and a type
                    // that is neither is not shown.
                    if (!String.IsNullOrEmpty(app.StartupNavigation.EntityToShow))
                    {
                        await _navigationService.NavigateToEntity<object>(app.StartupNavigation.EntityToShow, app.StartupNavigation.Parameter);
                    }
                    else if (IoC.Container.Resolve(app.StartupNavigation.PageToShow) is BaseViewModel)
                    {
                        await _navigationService.NavigateTo(app.StartupNavigation.PageToShow, app.StartupNavigation.Parameter);
                    }
                    else if (IoC.Container.Resolve(app.StartupNavigation.PageToShow) is BasePopupViewModel)
                    {
                        _navigationService.ShowPopUp(app.StartupNavigation.PageToShow, null, app.StartupNavigation.Parameter);
                    }
                }
                catch (Exception)
                {
                }
                // Cleared whether or not navigation succeeded, since exceptions above are caught
                // and ignored, so the startup navigation runs at most once.
                app.StartupNavigation = null;
            }
        }

        #endregion
    }
}
