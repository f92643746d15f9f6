/*
 * Runs a country picker drawer. OnInitialized starts a search with no term, and the search overlay
 * sends typed terms to the same Search method. An empty term reuses the cached list when one is
 * present. Otherwise it loads all countries and stores them both here and with the editor that
 * owns the cache. A non-empty term always asks the repository. A tapped country is reported
 * through ResultTapped. SetCachedData has to run before initialization for the cache to spare the
 * first load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Repositories;
using Xamarin.Forms;

namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Drawer that picks a country for an account's address. The full list is loaded once and
    /// handed back to the editor to keep; a search asks the server.
    /// </summary>
    public class CountryBrowserViewModel : BasePopupViewModel, ICountryBrowserViewModel
    {
        private readonly IAccountRepository _accountRepository;
        /// <summary>
        /// Full country list. Search results never replace it, so clearing the search shows the
        /// whole list again without a server call.
        /// </summary>
        private List<Country> _cachedCountries;
        /// <summary>
        /// Editor that receives a freshly loaded list. When it is null, the list is kept only in
        /// this drawer.
        /// </summary>
        private IEditAccountViewModel _cacheOwner;
        private ObservableCollection<Country> _countries;

        public event EventHandler<Country> ResultTapped;

        public CountryBrowserViewModel(IAccountRepository accountRepository)
        {
            _accountRepository = accountRepository;
            AnalyticsScreenName = "CountryBrowser";
            Countries = new ObservableCollection<Country>();
            TapCommand = new Command<Country>(country => ResultTapped?.Invoke(this, country));
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("11", "Search"), false, AnalyticsScreenName, false);
            SearchOverlay.SearchStarted += (sender, parameter) => Search(parameter.SearchTerm);
        }

        public ObservableCollection<Country> Countries
        {
            get => _countries;
            set => SetProperty(ref _countries, value);
        }

        public SearchOverlayViewModel SearchOverlay { get; }

        public ICommand TapCommand { get; }

        /// <summary>
        /// Countries already loaded by the editor are shown without a server call; otherwise the
        /// list loaded here is handed to the editor's cache.
        /// </summary>
        public void SetCachedData(IEnumerable<Country> countries, IEditAccountViewModel cacheOwner)
        {
            // Copied into a new list, so later changes to the caller's sequence do not reach the
            // cache. A null sequence leaves no cache.
            _cachedCountries = countries?.ToList();
            _cacheOwner = cacheOwner;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            SetTitle(Translator.Translate("1065", "Country"));
            Search(null);
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Cancels the running repository call when the user gives up waiting.
            _accountRepository.Cancel();
        }

        private async void Search(string searchTerm)
        {
            IsLoading = true;
            try
            {
                List<Country> result;
                if (!string.IsNullOrWhiteSpace(searchTerm))
                {
                    result = await _accountRepository.SearchCountries(searchTerm);
                }
                else if (_cachedCountries != null && _cachedCountries.Count > 0)
                {
                    // Used only when the cache holds at least one country; an empty cache falls
                    // through to a fresh load.
                    result = _cachedCountries;
                }
                else
                {
                    result = await _accountRepository.GetCountries();
                    _cachedCountries = result;
                    _cacheOwner?.CacheCountries(result);
                }

                // A new collection is assigned rather than filled in place, so SetProperty
                // notifies the view once for the whole result.
                Countries = new ObservableCollection<Country>(result);
            }
            catch (CalvetroAuthenticationException ex)
            {
                // Authentication failures get their own handler before the general catch.
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // Also reached after either catch. Loading always ends, and the no-data check counts
            // whatever list is shown, which is the previous one if the call failed.
            IsLoading = false;
            CheckNoDataFound(Countries.Count);
        }
    }
}
