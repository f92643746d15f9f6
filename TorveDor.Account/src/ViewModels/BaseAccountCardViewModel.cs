using System;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using TorveDor.Account.Accounts;
using TorveDor.Account.Models;
using TorveDor.Account.Models.Accounts;
using Xamarin.Forms;

namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Base for account card pages: holds the monitor item, the title bar and the Edit button, and
    /// reloads when an account is saved elsewhere in the app. Subclasses supply RefreshData to
    /// redraw from Parameter.Account.
    /// </summary>
    public abstract class BaseAccountCardViewModel : BaseViewModel
    {
        protected readonly INavigationService _navigationService;
        private AccountCardGenericMonitorItem _monitorItem;
        private bool _isEditVisible;
        private bool _isEditAllowed;
        private bool _reserveSpaceForTitleBar;
        private TitlebarViewModel _titlebar;
        private IconLabelButtonViewModel _editButton;

        /// <summary>
        /// Initializes a new instance of the BaseAccountCardViewModel class.
        /// </summary>
        /// <param name="navigationService">Allows us to change pages in the app.</param>
        public BaseAccountCardViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            EditCommand = new Command(HandleEditCommand);
            EditButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Edit), Translator.Translate("25319", "Edit"))
            {
                Command = EditCommand
            };
            // Any BaseViewModel that sends "AccountDetailsSaved" with an account reaches every
            // live card; the incoming account replaces Parameter.Account only when it is the same
            // account.
            MessagingCenter.Subscribe<BaseViewModel, Accounts.Account>(this, "AccountDetailsSaved", HandleDetailsSaved);
            Titlebar = new TitlebarViewModel("", true, false);
            // The title bar starts with an empty title and is shown only on phones; the subtitle
            // is set later, once Parameter is known.
            Titlebar?.ShowHide(Device.Idiom == TargetIdiom.Phone, true);
        }

        /// <summary>
        /// Parameter must be set before this runs, because Parameter.Account is read with no null
        /// check.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            Titlebar?.SetSubTitle(Parameter.Account.Name);
            // Edit is allowed only when the account offers an action named exactly "Save"
            // (case-sensitive). On tablets IsEditAllowed can be true while IsEditVisible stays
            // false.
            if (Parameter.Account.Actions.Any(a => a.Name.Equals("Save")))
            {
                IsEditAllowed = true;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    IsEditVisible = true;
                }
            }
        }

        protected abstract void RefreshData();
        #region Properties

        public AccountCardGenericMonitorItem Parameter
        {
            get => _monitorItem;
            set
            {
                if (Equals(_monitorItem, value))
                {
                    return;
                }
                _monitorItem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Determines if the Edit button is displayed. You are allowed to edit but should you display the edit button.
        /// The grid is also smaller if you can edit
        /// </summary>
        public bool IsEditVisible
        {
            get => _isEditVisible;
            private set
            {
                if (_isEditVisible == value)
                {
                    return;
                }
                _isEditVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Determines if the current user is allowed to edit the account
        /// </summary>
        public bool IsEditAllowed
        {
            get => _isEditAllowed;
            protected set
            {
                if (_isEditAllowed == value)
                {
                    return;
                }
                _isEditAllowed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Determines if the page should reserve space for the title bar.
        /// </summary>
        public bool ReserveSpaceForTitleBar
        {
            get => _reserveSpaceForTitleBar;
            set
            {
                if (_reserveSpaceForTitleBar == value)
                {
                    return;
                }
                _reserveSpaceForTitleBar = value;
                OnPropertyChanged();
            }
        }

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

        public IconLabelButtonViewModel EditButton
        {
            get => _editButton;
            set
            {
                if (Equals(_editButton, value))
                {
                    return;
                }

                _editButton = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands

        public ICommand EditCommand { get; }

        /// <summary>
        /// The editor gets the current account, plus a section built from the monitor item
        /// identifier and the title bar title.
        /// </summary>
        private void HandleEditCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EditTapped");
            _navigationService.NavigateTo(typeof(IEditAccountDetailsViewModel), new EditAccountParameter
            {
                Account = Parameter.Account,
                Section = new MonitorItem
                {
                    Identifier = Parameter.Identifier,
                    Caption = Titlebar.Title
                },
                NeedsBack2 = false
            });
        }

        /// <summary>
        /// Runs for every "AccountDetailsSaved" message; Parameter must already be set or this
        /// throws.
        /// </summary>
        private void HandleDetailsSaved(BaseViewModel obj, Accounts.Account account)
        {
            if (account?.Id != Parameter.Account.Id)
            {
                return;
            }
            Parameter.Account = account;
            RefreshData();
        }

        #endregion

        /// <summary>
        /// Returns the value of the first account property with this calvetro name. A missing
        /// property or any exception gives defaultReturn, while a property of another type gives
        /// default(T). For example, asking for int on a string property returns 0, not
        /// defaultReturn.
        /// </summary>
        protected T GetFieldValue<T>(string name, T defaultReturn)
        {
            try
            {
                var property = Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals(name));
                if (property == null)
                {
                    return defaultReturn;
                }

                if (property is AccountProperty<T> typedProperty)
                {
                    return typedProperty.Value;
                }
            }
            catch (Exception)
            {
                return defaultReturn;
            }

            return default(T);
        }
    }
}
