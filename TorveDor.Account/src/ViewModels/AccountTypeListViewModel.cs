/*
 * Lists the account types from the repository and turns a tap into the next step of account
 * creation. A tap either hands the chosen type back through Parameter.Callback and goes back, or,
 * without a callback, opens the account editor in new mode for that type. In the second case it
 * passes Parameter.BackTo on, so the editor can return to the screen that started the flow.
 * AccountListViewModel opens this screen with only BackTo set.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using TorveDor.Account.Models;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Repositories;
using CyveTix.Exceptions;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Helpers;
using CyveTix.App.Controls.ViewModels;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Interfaces;
using Xamarin.Forms;
using CyveTix.Helpers;

namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Either member may be set; HandleItemTap checks Callback first and uses BackTo only when
    /// there is no callback.
    /// </summary>
    public class AccountTypeParameter
    {
        public BaseViewModel BackTo { get; set; }
        public IAccountTypeSelection Callback;
    }

    public class AccountTypeListViewModel : BaseViewModel, IAccountTypeListViewModel
    {
        private readonly IAccountRepository _repository;
        private readonly INavigationService _navigationService;

        public AccountTypeListViewModel(IAccountRepository accountRepository, INavigationService navigationService)
        {
            _repository = accountRepository;
            _navigationService = navigationService;

            ItemTapCommand = new Command<AccountType>(HandleItemTap);

            Titlebar = new TitlebarViewModel(Translator.Translate("10205", "Account types"), true, false);

            AccountTypes = new ObservableCollection<AccountType>();

            AnalyticsScreenName = "AccountTypes";
        }

        /// <summary>
        /// Loading starts as soon as the view model is initialised; a tap can arrive before the
        /// list is filled.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            await GetData();
        }

        /// <summary>
        /// On the callback path the type is handed over before going back, and no analytics event
        /// is sent; only the editor path records ItemTapped.
        /// </summary>
        private async void HandleItemTap(AccountType account)
        {
            if (Parameter?.Callback != null)
            {
                Parameter.Callback.OnSelected(account);
                await _navigationService.GoBack();
            }
            else
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");

                await _navigationService.NavigateTo(typeof(IEditAccountViewModel), new AccountParameter
                {
                    BackTo = Parameter?.BackTo,
                    AccountType = account,
                    IsNewMode = true
                });
            }
        }

        #region Bindables

        private Color _ImageBorderColor;

        public Color ImageBorderColor
        {
            get => _ImageBorderColor;
            set
            {
                if(_ImageBorderColor == value)
                {
                    return;
                }

                _ImageBorderColor = value;
                OnPropertyChanged();
            }
        }

        private AccountTypeParameter _parameter;

        public AccountTypeParameter Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<AccountType> _AccountTypes;

        public ObservableCollection<AccountType> AccountTypes
        {
            get =>  _AccountTypes;
            set
            {
                if (Equals(_AccountTypes, value))
                {
                    return;
                }

                _AccountTypes = value;
                OnPropertyChanged();
            }
        }

        private ICommand _itemTapCommand;

        public ICommand ItemTapCommand
        {
            get => _itemTapCommand;
            set
            {
                if (Equals(_itemTapCommand, value))
                {
                    return;
                }
                _itemTapCommand = value;
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel _titlebar;

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }

                _titlebar = value;
                OnPropertyChanged();
            }
        }

        #endregion Bindables

        /// <summary>
        /// For each type, replaces Description with Translator's result for its TermId, given the
        /// old description as the second argument, and sets an icon chosen by its Code. Types are
        /// appended without clearing AccountTypes. A null result shows the empty state as zero
        /// items, and authentication failures get their own handler before the general one.
        /// IsLoading is cleared afterwards in every case, including after an exception.
        /// </summary>
        private async Task GetData()
        {
            try
            {
                var accountTypes = await _repository.GetAccountTypes();

                if (accountTypes != null)
                {
                    foreach (var accountType in accountTypes)
                    {
                        var image = ImageLoader.DefaultAccountImage(accountType.Code);

                        accountType.Description = Translator.Translate(accountType.TermId, accountType.Description);

                        accountType.Icon = image;
                        AccountTypes.Add(accountType);
                    }

                    CheckNoDataFound(accountTypes.Count);
                }
                else
                {
                    CheckNoDataFound(0);
                }
            }
            catch (CalvetroAuthenticationException ex)
            {
                await Utilities.HandleAuthenticationException(ex);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

            IsLoading = false;
        }
    }
}
