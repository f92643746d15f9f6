/*
 * Fills a social view for an account card with the account's external references, loaded through
 * the account repository when the view initializes and wrapped as one CardInfoCellModel each.
 * Parameter must be set before initialization; without it the list stays empty and the no-data
 * check runs with a count of zero. Load failures go to shared handlers, with authentication
 * failures handled apart, and loading still ends afterwards.
 */
using System;
using System.Collections.ObjectModel;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Account.Repositories;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Models;
using CyveTix.Exceptions;
using Xamarin.Forms;
using TorveDor.Account.Models.Accounts;

namespace TorveDor.Account.ViewModels
{
    public class AccountCardSocialViewModel : BaseViewModel, IAccountCardSocialViewModel
    {
        private readonly IAccountRepository _repository;
        private ObservableCollection<CardInfoCellModel> _externalReferences;
        private AccountCardSocialMonitorItem _parameter;
        private TitlebarViewModel _titlebar;

        public ObservableCollection<CardInfoCellModel> ExternalReferences
        {
            get => _externalReferences;
            set
            {
                if (Equals(_externalReferences, value)) return;
                _externalReferences = value;
                OnPropertyChanged();
            }
        }
        public AccountCardSocialMonitorItem Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value)) return;
                _parameter = value;
                OnPropertyChanged();
            }
        }
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                    return;
                _titlebar = value;
                OnPropertyChanged();
            }
        }

        public AccountCardSocialViewModel(IAccountRepository repository)
        {
            _repository = repository;
            AnalyticsScreenName = "AccountCardSocial";
            Titlebar = new TitlebarViewModel(Translator.Translate("41543", "Social"), true, false);
            // The title bar is shown only on phone idiom.
            Titlebar?.ShowHide((Device.Idiom == TargetIdiom.Phone), true);
        }

        protected override async void OnInitialized()
        {
            base.OnInitialized();

            // A fresh empty collection on every initialization, so ExternalReferences is never
            // null when CheckNoDataFound reads its Count.
            ExternalReferences = new ObservableCollection<CardInfoCellModel>();

            if (Parameter != null)
            {
                var account = Parameter.Account;
                try
                {
                    // Fetched for entity type "Account" and this account's Id; references are
                    // added one at a time, so each Add raises its own collection change.
                    var externalReferences = await _repository.GetExternalReferences("Account", account.Id);

                    foreach (ExternalReference externalReference in externalReferences)
                    {
                        var invalue = new CardInfoCellModel(externalReference, AnalyticsScreenName);
                        ExternalReferences.Add(invalue);
                    }
                }
                catch (CalvetroAuthenticationException authenticationException)
                {
                    await Utilities.HandleAuthenticationException(authenticationException);
                }
                catch (Exception exception)
                {
                    await Utilities.HandleException(exception);
                }
                // Runs even after a caught failure, so the subtitle still shows the account name.
                Titlebar?.SetSubTitle(Parameter.Account.Name);
            }

            IsLoading = false;
            // Count is zero when Parameter is null or the fetch failed before any reference was
            // added.
            CheckNoDataFound(ExternalReferences.Count, "" ,false);
        }
    }
}
