/*
 * Runs a state picker drawer for one country. SetCountry stores the country code, OnInitialized
 * loads all of that country's states, and terms from the search overlay ask the repository for
 * matching states. Each result replaces the whole collection. A tapped state is reported through
 * ResultTapped, and cancelling the loading cancels the repository call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    /// Drawer that picks a state of the country set with SetCountry.
    /// </summary>
    public class CountryStateBrowserViewModel : BasePopupViewModel, ICountryStateBrowserViewModel
    {
        private readonly IAccountRepository _accountRepository;
        /// <summary>
        /// Passed unchanged to every repository call. SetCountry has to run before initialization,
        /// since OnInitialized searches at once.
        /// </summary>
        private string _countryCode;
        private ObservableCollection<CountryState> _states;

        public event EventHandler<CountryState> ResultTapped;

        public CountryStateBrowserViewModel(IAccountRepository accountRepository)
        {
            _accountRepository = accountRepository;
            AnalyticsScreenName = "CountryStateBrowser";
            States = new ObservableCollection<CountryState>();
            TapCommand = new Command<CountryState>(state => ResultTapped?.Invoke(this, state));
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("11", "Search"), false, AnalyticsScreenName, false);
            SearchOverlay.SearchStarted += (sender, parameter) => Search(parameter.SearchTerm);
        }

        public ObservableCollection<CountryState> States
        {
            get => _states;
            set => SetProperty(ref _states, value);
        }

        public SearchOverlayViewModel SearchOverlay { get; }

        public ICommand TapCommand { get; }

        public void SetCountry(string countryCode)
        {
            _countryCode = countryCode;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            SetTitle(Translator.Translate("5428", "State"));
            Search(null);
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _accountRepository.Cancel();
        }

        private async void Search(string searchTerm)
        {
            IsLoading = true;
            try
            {
                // Nothing is cached, so clearing the search reloads the full state list from the
                // repository.
                List<CountryState> result = string.IsNullOrWhiteSpace(searchTerm)
                    ? await _accountRepository.GetCountryStates(_countryCode)
                    : await _accountRepository.SearchCountryStates(_countryCode, searchTerm);

                States = new ObservableCollection<CountryState>(result);
            }
            catch (CalvetroAuthenticationException ex)
            {
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            // Also reached after either catch, so loading always ends and the no-data check counts
            // the last list that loaded successfully.
            IsLoading = false;
            CheckNoDataFound(States.Count);
        }
    }
}
