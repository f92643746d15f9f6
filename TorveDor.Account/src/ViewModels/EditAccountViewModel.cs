/*
 * Drives the screen that creates a new account or edits an existing one. The constructor builds
 * one field view model per header value, plus the Save and Cancel buttons. OnInitialized branches
 * on Parameter. New mode opens or creates a blank account and builds input cells for its mandatory
 * properties; edit mode loads Parameter.Account into the fields and builds the section tiles.
 * Typed values stay in the field view models, and picked codes stay in _countryCode and
 * _stateCode, until BuildAccount copies them into _account. BuildAccount therefore runs before
 * every navigation to a detail editor and before saving. Saving validates, stores through the
 * account repository, may re-pinpoint the address location, broadcasts "AccountsRefresh" and
 * navigates back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using CyveTix.Helpers;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Controls.ViewModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Account.Repositories;
using Xamarin.Forms;
using TorveDor.Account.Accounts;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.Controls.CellModels;
using TorveDor.Account.Models;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Models.Contacts;
using CyveTix.Synergy.DataModels;
using CyveTix.App.Constants;
using DryIoc;
using CyveTix.App.Controls.CellModels;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using TorveDor.Account.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Account.Constants;
using CyveTix.Repositories;

namespace TorveDor.Account.ViewModels
{
    public class EditAccountViewModel : BaseViewModel, IEditAccountViewModel, IAccountTypeSelection
    {
        private INavigationService _navigationService;
        private readonly IImageEngine _imageEngine;
        private readonly IApplicationInfo _applicationInfo;
        private readonly INearbyRepository _nearbyRepository;
        private readonly IAccountRepository _accountRepository;
        /// <summary>
        /// The account being built or edited. In edit mode it is the same object as
        /// Parameter.Account. After a save it is replaced by the repository's result when that
        /// result is non-null.
        /// </summary>
        private Account.Accounts.Account _account;
        /// <summary>
        /// Country and state codes picked from the browser drawers. The Country and State fields
        /// only display descriptions, so BuildAccount writes these codes, not the field text, into
        /// the account.
        /// </summary>
        private string _countryCode;
        private string _stateCode;
        /// <summary>
        /// Contact chosen for a new account. BuildAccount copies it into the main contact
        /// properties only while MainContactVisible is true.
        /// </summary>
        private Contact _contact;
        /// <summary>
        /// Country list handed to the country browser together with this view model. CacheCountries
        /// replaces it.
        /// </summary>
        private IEnumerable<Country> _allCountries;

        /// <summary>
        /// Stores the services, builds the commands, buttons and fields, and places only the Save
        /// button in the title bar. No data is loaded here; that waits for OnInitialized, once
        /// Parameter is set.
        /// </summary>
        public EditAccountViewModel(IAccountRepository accountRepository,
            INavigationService navigationService,
            IImageEngine imageEngine,
            IApplicationInfo applicationInfo,
            INearbyRepository nearbyRepository)
{
            _applicationInfo = applicationInfo;
            _nearbyRepository = nearbyRepository;
            _accountRepository = accountRepository;
            _navigationService = navigationService;
            _imageEngine = imageEngine;
            AnalyticsScreenName = "EditAccountCard";

            // Each command is created once and shared with its button, so the button and any
            // direct binding run the same handler.
            SaveCommand = new Command(HandleSaveCommand);
            CancelCommand = new Command(HandleCancelCommand);
            SaveButton = new IconLabelButtonViewModel(stream: SvgIconLoader.GetStream(CoreIcons.OK), text: Translator.Translate("24522", "Save"), border: false, onlyIcon: false, hasNotification: false, translucent: false, hasProgressIndicator: false)
            {
                Command = SaveCommand
            };

            CancelButton = new IconLabelButtonViewModel(stream: SvgIconLoader.GetStream(CoreIcons.Cancel), text: Translator.Translate("1021", "Cancel"), border: false, onlyIcon: false, hasNotification: false, translucent: false, hasProgressIndicator: false)
            {
                Command = CancelCommand,
            };

            IsNavigationBarVisible = false;
            Titlebar = new TitlebarViewModel
            (title: "");
            Titlebar.AddRightButton(SaveButton);

            // The name field is flagged mandatory both through the constructor argument and
            // through SetAsMandatory.
            AccountNameField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.EditField, Translator.Translate("206", "Name"), "", isMandatory: true);
            AccountNameField.SetAsMandatory(true);

            StreetField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.EditField, Translator.Translate("7719", "Street"), "", isMandatory: true);
            StreetField.ReturnType = ReturnType.Next;

            ZipCodeField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.EditField, Translator.Translate("31277", "Postal Code"), "", isMandatory: true);
            ZipCodeField.ReturnType = ReturnType.Next;

            CityField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.EditField, Translator.Translate("19644", "City"), "", isMandatory: true);

            // Country and State are action fields: tapping them opens a browser drawer instead of
            // a text editor, and the handlers below fill in the text.
            CountryField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.ActionField, Translator.Translate("2356", "Country"), "", isMandatory: true);
            CountryField.Tapped += CountryField_Tapped;

            StateField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.ActionField, Translator.Translate("23733", "State"), "", isMandatory: true);
            StateField.Tapped += StateField_Tapped;

            PhoneField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.EditField, Translator.Translate("22179", "Phone number"), "", isMandatory: true);
            // The numeric keyboard only limits the on-screen keys. The value is still read back as
            // text by BuildAccount.
            PhoneField.KeyboardType = Keyboard.Numeric;
            PhoneField.ReturnType = ReturnType.Next;

            EmailField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.EditField, Translator.Translate("39343", "Email"), "", isMandatory: true);
            EmailField.KeyboardType = Keyboard.Email;
            EmailField.ReturnType = ReturnType.Next;

            WebsiteField = new EditableFieldViewModel(EditableFieldViewModel.FieldType.EditField, Translator.Translate("325", "Website"), "", isMandatory: true);
            WebsiteField.KeyboardType = Keyboard.Url;

            // Same 268 server-version threshold that also gates OpenNew, the More link and the
            // section tiles.
            ExtendedEditorIsVisible = _applicationInfo.ServerInfo.ServerVersion >= 268f;
        }

        /// <summary>
        /// Declared async void, so exceptions from the awaited OpenNew are not returned to the
        /// caller. IsLoading is cleared only after every branch has finished.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            // A missing Parameter is treated as new mode, so the paths below use Parameter?.
            // before reading AccountType.
            if (Parameter == null || Parameter.IsNewMode)
            {
                Titlebar.Title = Translator.Translate("40536", "New Account");

                // State stays read-only until a country is picked, because the state browser is
                // scoped by _countryCode.
                StateField.SetReadOnly(true);
                // Property names skipped when GetMandatoryFields builds input cells. They are
                // matched case-insensitively, so repeated Adds are harmless. TypeSince and
                // StatusSince are stamped by HandleSaveCommand instead.
                excludeFields.Add("Status");
                excludeFields.Add("AccountType");
                excludeFields.Add("AccountTypeCode");
                excludeFields.Add("AccountName");
                excludeFields.Add("TypeSince");
                excludeFields.Add("StatusSince");

                if (Parameter?.AccountType != null)
                {
                    if (_applicationInfo.ServerInfo.ServerVersion >= 268)
                    {
                        // On newer servers, OpenNew returns an account whose Properties carry the
                        // server's mandatory flags. The MAIL address's Country and City flags are
                        // mirrored onto the header fields.
                        _account = await _accountRepository.OpenNew(Parameter.AccountType.Code);
                        IsOtherFieldsVisible = true;
                        var mailAddress = _account.Addresses.FirstOrDefault(a => a.Type.Equals("MAIL", StringComparison.OrdinalIgnoreCase));
                        if (mailAddress != null)
                        {
                            CountryField.SetAsMandatory(mailAddress.CountryField.IsMandatory);
                            CityField.SetAsMandatory(mailAddress.CityField.IsMandatory);
                        }
                    }
                    else
                    {
                        // Older servers get a bare account, and the extra property cells are
                        // hidden.
                        _account = new Account.Accounts.Account();
                        IsOtherFieldsVisible = false;
                    }
                    // Applied after either branch, so the chosen type code and status "A" override
                    // whatever OpenNew returned.
                    _account.AccountTypeCode = Parameter.AccountType.Code;
                    _account.Status = "A";

                    AccountType = Translator.Translate(Parameter.AccountType.TermId, Parameter.AccountType.Description);
                    var defaultImage = _imageEngine.DefaultAccountImage(Parameter.AccountType.Code);
                    // The lambda creates a new MemoryStream over the cached bytes each time the
                    // image source asks, so the image can be loaded again without reusing a spent
                    // stream.
                    AccountTypeIcon = ImageSource.FromStream(() => new MemoryStream(defaultImage));
                }
                else
                {
                    // No account type given: the account gets placeholder code "N" and status "N",
                    // labelled "Not Validated". These are the same values BuildAccount uses when
                    // _account is still null.
                    IsOtherFieldsVisible = false;
                    _account = new Account.Accounts.Account();
                    _account.AccountTypeCode = "N";
                    _account.Status = "N";

                    AccountType = Translator.Translate("29", "Not Validated");
                    var defaultImage = _imageEngine.DefaultAccountImage("N");
                    AccountTypeIcon = ImageSource.FromStream(() => new MemoryStream(defaultImage));
                }

                // The main-contact row exists only when creating. BuildAccount checks this flag
                // before copying _contact.
                MainContactVisible = true;
                MainContact = Translator.Translate("25204", "New Contact");

                // Must follow the _account assignment above, because it iterates
                // _account.Properties.
                GetMandatoryFields();
            }
            else
            {
                Titlebar.Title = Translator.Translate("25319", "Edit");
                Titlebar.SetSubTitle(Translator.Translate("4637", "Info"));
                // FillFields assigns _account, so the icon lookup below depends on this running
                // first.
                FillFields(Parameter.Account);
                CreateMonitors();
                MainContactVisible = false;
                var defaultImage = _imageEngine.DefaultAccountImage(_account.AccountTypeCode);
                AccountTypeIcon = ImageSource.FromStream(() => new MemoryStream(defaultImage));
             }

            // The "View All" link is shown only when editing an existing account on a server at
            // version 268 or above.
            IsMoreVisible = _applicationInfo.ServerInfo.ServerVersion >= 268f && Parameter != null && !Parameter.IsNewMode;
            IsLoading = false;
        }

        /// <summary>
        /// Builds a fresh collection on each call. On servers below 268 it stays empty, so no tiles
        /// appear. Each tile's MonitorItem is later passed as the Section when the tile is tapped.
        /// </summary>
        private void CreateMonitors()
        {
            MonitorCells = new ObservableCollection<MonitorCell>();
            if (_applicationInfo.ServerVersion >= 268f)
            {
                MonitorCells.Add(new MonitorCell(new MonitorItem() {
                    Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.Money),
                    TermId = "3426",
                    Caption = "Financial",
                    Identifier = "AccountCardFinance"
                    },
                    0,0));

                MonitorCells.Add(new MonitorCell(new MonitorItem() {
                    Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.Marketing),
                    TermId = "6436",
                    Caption = "Marketing",
                    Identifier = "AccountCardMarketing"
                },
                   0, 0));

                MonitorCells.Add(new MonitorCell(new MonitorItem() {
                    Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.Remarks),
                    TermId = "228",
                    Caption = "Remarks",
                    Identifier = "AccountCardRemarks"
                },
                   0, 0));

                MonitorCells.Add(new MonitorCell(new MonitorItem() {
                    Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.FreeFields),
                    TermId = "13808",
                    Caption = "Free fields",
                    Identifier = "AccountCardFreeFields"
                },
                   0, 0));

                MonitorCells.Add(new MonitorCell(new MonitorItem() {
                    Icon = SvgIconLoader.GetStream(CoreIcons.HorizontalDots),
                    TermId = "8887",
                    Caption = "Other",
                    Identifier = "Other"
                },
                  0, 0));
            }
        }

        /// <summary>
        /// Expression-bodied, so every read creates a new Command. The field setters raise change
        /// notifications for this name so bindings read it again.
        /// </summary>
        public ICommand MonitorTapCommand => new Command<MonitorCell>(HandleMonitorTapCommand);

        /// <summary>
        /// BuildAccount runs first so the details editor receives the current header values.
        /// NeedsBack2 is false here, while the More path sets it to true.
        /// </summary>
        protected  void HandleMonitorTapCommand(MonitorCell item)
        {
            BuildAccount();
            _navigationService.NavigateTo<IEditAccountDetailsViewModel>(new EditAccountParameter { Account = _account, Section = item.Item , NeedsBack2 = false});
        }

        /// <summary>
        /// Also cancels the repository's pending request, so an abandoned load or save stops as
        /// well.
        /// </summary>
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            _accountRepository.Cancel();
        }

        /// <summary>
        /// Opens the account-type list, passing this view model as both the back target and the
        /// callback.
        /// </summary>
        private async void HandleAccountTypeCommand(object obj)
        {
            var parameter = new AccountTypeParameter () { BackTo = this };
            parameter.Callback = this;
            await _navigationService.NavigateTo<IAccountTypeListViewModel> (parameter);
         }

        public void NewAccountCallback(Contact contact)
        {
            _contact = contact;
            // Parts are joined with single spaces whether or not they are empty. For example,
            // FirstName "Ann", MiddleName "" and LastName "Lee" give "Ann  Lee".
            MainContact = contact.FirstName + " " + contact.MiddleName + " " + contact.LastName;
        }

        public void CacheCountries(IEnumerable<Country> data)
        {
            _allCountries = data;
        }


        /// <summary>
        /// Set only from inside this class: true when OpenNew supplied a property template, false
        /// otherwise.
        /// </summary>
        public bool IsOtherFieldsVisible
        {
            get => _isOtherFieldsVisible;
            private set
            {
                if (_isOtherFieldsVisible == value) return;
                _isOtherFieldsVisible = value;
                OnPropertyChanged();
            }
        }
        #region tapped handlers

        /// <summary>
        /// DoubleTapProtect wraps the handler so rapid taps do not open the drawer twice. A new
        /// browser instance is resolved on each tap, so the ResultTapped handler is attached only
        /// once per drawer.
        /// </summary>
        private void CountryField_Tapped()
        {
            DoubleTapProtect(async () =>
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "CountryButtonTapped");
                var countryResult = IoC.Container.Resolve<ICountryBrowserViewModel>() as CountryBrowserViewModel;
                countryResult.SetCachedData(_allCountries, this);
                countryResult.ResultTapped += (sender, e) =>
                {
                    // A different country makes the current state invalid, so both the state code
                    // and its text are cleared. Re-picking the same country keeps them.
                    if (_countryCode != e.Code)
                    {
                        _stateCode = null;
                        StateField.UpdateTextValue("");
                    }
                    _countryCode = e.Code;
                    CountryField.UpdateTextValue(e.Description);
                    (sender as CountryBrowserViewModel).Close();
                    // Unlocks State now that _countryCode is set for the state browser.
                    StateField.SetReadOnly(false);
                };

                await _navigationService.ShowDrawer<ICountryBrowserViewModel>(countryResult);
            });
       }

        private void StateField_Tapped()
        {
            DoubleTapProtect(async () =>
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "CountryStateButtonTapped");
                var stateResult = IoC.Container.Resolve<ICountryStateBrowserViewModel>() as CountryStateBrowserViewModel;
                // Scopes the state list to the currently picked country code.
                stateResult.SetCountry(_countryCode);
                stateResult.ResultTapped += (sender, e) =>
                {
                    _stateCode = e.Code;
                    StateField.UpdateTextValue(e.Name);
                    (sender as CountryStateBrowserViewModel).Close();
                };

                await _navigationService.ShowDrawer<ICountryStateBrowserViewModel>(stateResult);
            });
        }

        /// <summary>
        /// Opens the full details editor with no section (Section null) and with NeedsBack2 true,
        /// after flushing the header fields into _account.
        /// </summary>
        private void HandleMoreTapped(object obj)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EditMoreTapped");
            BuildAccount();
            _navigationService.NavigateTo<IEditAccountDetailsViewModel>(new EditAccountParameter { Account = _account, Section =null, NeedsBack2 = true });
        }

        private void HandleMainContactCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AddContactTapped");
            // Passes the typed account name and any contact already chosen, so the contact editor
            // can show or prefill them. The result comes back through Callback.
            var p = new EditContactParameter {
                Sender = EditContactParameter.SendingViewmModel.NewAccount,
                AccountName = AccountNameField.TextValue,
                AccountTypeDescription = Translator.Translate("40536", "New Account"),
                Contact = _contact,
                Callback = this
                };

            _navigationService.NavigateTo<IEditContactViewModel>(p); 
        }

        /// <summary>
        /// Leaves without calling BuildAccount. In edit mode, Parameter.Account keeps any header
        /// values that earlier tile or More taps already wrote into it.
        /// </summary>
        private void HandleCancelCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "CancelTapped");
            _navigationService.GoBack();
        }

        /// <summary>
        /// The save pipeline runs in this order: capture the old address, flush the fields, stamp
        /// dates, check mandatory properties, save, register the account, optionally re-pinpoint,
        /// broadcast, navigate.
        /// </summary>
        private async void HandleSaveCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveTapped");

            // Captured before BuildAccount, because in edit mode Parameter.Account is the same
            // object as _account and BuildAccount overwrites its address. It stays "" unless both
            // parts exist; for example, "Main St 1" and "Springfield" give "Main St 1
            // Springfield".
            var oldAddress = "";
            if(Parameter != null && Parameter.Account != null && 
                !string.IsNullOrWhiteSpace(Parameter.Account.MainAddressStreet) &&
                !string.IsNullOrWhiteSpace(Parameter.Account.MainAddressCity))
            {
                oldAddress = Parameter.Account.MainAddressStreet + " " + Parameter.Account.MainAddressCity;
            }

            BuildAccount();
            IsLoading = true;
            try
            {

                if (Parameter.IsNewMode)
                {
                    // New accounts get TypeSince and StatusSince set to now when empty, since
                    // these were excluded from the input cells. The as-cast yields null for any
                    // other property type, which skips the stamp.
                    var typeSince = _account.Properties.FirstOrDefault(p => p.Name.Equals("TypeSince", StringComparison.OrdinalIgnoreCase)) as AccountProperty<DateTime?>;
                    if (typeSince != null)
                    {
                        if (!typeSince.Value.HasValue)
                            typeSince.Value = DateTime.Now;
                    }
                    var statusSince = _account.Properties.FirstOrDefault(p => p.Name.Equals("StatusSince", StringComparison.OrdinalIgnoreCase)) as AccountProperty<DateTime?>;
                    if (statusSince != null)
                    {
                        if (!statusSince.Value.HasValue)
                            statusSince.Value = DateTime.Now;
                    }
                }

                // DebtorCode and CreditorCode are never reported as missing. With three other
                // empty mandatory properties, the message reads "3 mandatory fields".
                var missing = _account.Properties.Where(p => p.IsEmpty() && p.IsMandatory && !p.Name.Equals("DebtorCode") && !p.Name.Equals("CreditorCode"));
                if (missing.Count() > 0)
                {
                    await Utilities.ShowMessage(Translator.Translate("41574", "{0} mandatory fields").Replace("{0}", $"{missing.Count()}"));

                    IsLoading = false;
                    // The finally block clears IsLoading on this early return as well.
                    return;
                }

                // A non-null result replaces _account, so the Id used below is the saved one.
                var result = await _accountRepository?.SaveAccount(_account, Parameter.IsNewMode);
                if (result != null)
                {
                    _account = result;
                }

                _accountRepository.RegisterAccountOpened(_account.Id.ToString());

                // Location handling runs only on servers at version 259 or above, and only when a
                // nearby record exists for the saved Id.
                if (_applicationInfo.ServerInfo.ServerVersion >= 259f)
                {
                    var nba = await _nearbyRepository.GetNearbyAccount(_account.Id);
                    if ((nba != null))
                    {
                        // Re-pinpoints when the record asks for it, when the account is new, or
                        // when "street city" changed. With oldAddress "" for a blank previous
                        // address, any new street or city counts as changed.
                        if (nba.NeedsPinPoint() || Parameter == null || Parameter.IsNewMode ||
                            !oldAddress.Equals(_account.MainAddressStreet + " " + _account.MainAddressCity))
                        {
                            var pinPointingCrashed = false;
                            try
                            {
                                // Uses the record's own address when present. Otherwise it builds
                                // "street zip city country" from the saved account.
                                if (string.IsNullOrEmpty(nba.Address))
                                {
                                    nba.Address = _account.MainAddressStreet + " " + _account.MainAddressZipCode +
                                                  " " + _account.MainAddressCity + " " +
                                                  _account.MainAddressCountryDescription;

                                }

                                await _nearbyRepository.PinPointNearbyAccount(nba);
                            }
                            catch (Exception e)
                            {
                                nba.PinPointingFailed = true;
                                pinPointingCrashed = true;
                                AnalyticsCore.SendException(new Exception("pinpointing crashed " + nba.Address, e),
                                                    AnalyticsScreenName, "pinpointing");
                            }

                            try
                            {
                                // Stores the location only after a successful pinpoint. A failure
                                // flagged without an exception in this method is logged as an
                                // event with the address, rather than as an exception.
                                if (!nba.PinPointingFailed)
                                {
                                    await _nearbyRepository.UpdateAddressLocation(nba);

                                }
                                else if (!pinPointingCrashed)
                                {
                                    AnalyticsCore.SendEvent(AnalyticsScreenName, "PinpointAddressFailed", nba.Address);
                                }
                            }
                            catch (Exception e)
                            {
                                AnalyticsCore.SendException(e, AnalyticsScreenName, "updateaddresslocation");
                            }
                        }
                    }
                }

                IsLoading = false;
                // Tells subscribers to reload account lists. This is sent before navigation, so
                // the previous screens are refreshed when they reappear.
                MessagingCenter.Instance.Send(this, "AccountsRefresh");
                if (Parameter?.BackTo != null)
                    await _navigationService.GoBackTill(Parameter.BackTo, false);
                else
                    await _navigationService.GoBack();
            }
            

            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Filled only in new mode by OnInitialized.
        /// </summary>
        private List<string> excludeFields = new List<string>();         
        private ObservableRangeCollection<BaseEntityCellModel> mandatoryFields = new ObservableRangeCollection<BaseEntityCellModel>();

        /// <summary>
        /// Builds input cells only in new mode; in edit mode it hides the extra section and
        /// returns. Cells are added in the order of _account.Properties.
        /// </summary>
        private void GetMandatoryFields()
        {
            var tmpMandatoryFields = new List<BaseEntityCellModel>();
            if (Parameter != null && !Parameter.IsNewMode)
            {
                IsOtherFieldsVisible = false;
                return;
            }
            var count = 0;
            foreach (var property in _account.Properties)
            {
                // Default cell for every property. It is replaced below by a more specific type
                // for mandatory, non-excluded properties, and discarded for all others.
                BaseEntityCellModel cellModel =
                    new ValueCellModel(property, searchMode: false)
                    {
                        IsEnabled = !property.IsReadOnly
                    };

                if (property.IsMandatory && !excludeFields.Any(fld => fld.Equals(property.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    Console.WriteLine("Propname:" + property.Name);
                    // ManagersCostCenter is renamed "Cost center" and switched to search mode. A
                    // later matching branch, such as browseable, still replaces that cell.
                    if (property.Name.Equals("ManagersCostCenter"))
                    {
                        property.Caption = Translator.Translate("8494", "Cost center");
                        cellModel = new ValueCellModel(property, searchMode: true);
                    }
                    // The first matching rule wins: browseable, then selection list, Bool, Date,
                    // Double or Int, String. Unmatched types keep the ValueCellModel. For example,
                    // a mandatory Int property without selection values becomes a
                    // NumericCellModel.
                    if (property.IsBrowseable)
                    {
                        cellModel = new EntityBrowserCellModel(property, _account.AccountTypeCode, _account.Id, _accountRepository, _navigationService);
                    }
                    else if (property.SelectionValues != null && property.SelectionValues.Count > 0)
                    {
                         cellModel = new ComboCellModel(property as EntityProperty);
                    }
                    else if (property.DataType == DataType.Bool)
                    {
                        cellModel = new CheckViewCellModel(property as AccountProperty<bool>, inCell: false);
                        // Bool cells are also disabled when the user lacks rights on the property,
                        // not only when it is read-only.
                        cellModel.IsEnabled = !property.HasNoRights && !property.IsReadOnly;
                    }
                    else if (property.DataType == DataType.Date)
                    {
                        cellModel = new DateTimeCellModel(property);
                    }
                    else if (property.DataType == DataType.Double ||
                             property.DataType == DataType.Int)
                    {
                        cellModel = new NumericCellModel(property);
                    }
                    else if (property.DataType == DataType.String)
                    {
                        cellModel = new TextCellModel(property);
                    }

                    cellModel.Order = count;
                    tmpMandatoryFields.Add(cellModel);
                }
            }
            // Clears the list, then adds the new batch in one range call rather than item by item.
            MandatoryFields.Clear();
            MandatoryFields.AddRange(tmpMandatoryFields, NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Flushes the screen state into _account. If no account exists yet, it first creates the
        /// same "N"/"N" placeholder that OnInitialized uses.
        /// </summary>
        private void BuildAccount()
        {
            if (_account == null)
            {
                _account = new Account.Accounts.Account();
                _account.AccountTypeCode = "N";
                _account.Status = "N";
            }

            // The contact is copied only while the main-contact row is visible, which happens only
            // in new mode.
            if (_contact != null && MainContactVisible)
            {
                _account.MainContactFirstName = _contact.FirstName;
                _account.MainContactMiddleName = _contact.MiddleName;
                _account.MainContactLastName = _contact.LastName;
                _account.MainContactTitle = _contact.Title;
                _account.MainContactJobDescription = _contact.JobDescription;
                _account.MainContactPhoneNumber = _contact.PhoneNumber;
                _account.MainContactEmail = _contact.EmailAddress;
                _account.MainContactMobileNumber = _contact.MobileNumber;
            }

            // Every header value is overwritten from its field, including empty ones.
            _account.Name = AccountNameField.TextValue;
            _account.MainAddressStreet = StreetField.TextValue;
            _account.MainAddressZipCode = ZipCodeField.TextValue;
            _account.MainAddressCity = CityField.TextValue;
            // Codes come from the browser picks, not from the displayed description text.
            _account.MainAddressStateCode = _stateCode;
            _account.MainAddressCountryCode = _countryCode;
            _account.PhoneNumber = PhoneField.TextValue;
            _account.EmailAddress = EmailField.TextValue;
            _account.WebAddress = WebsiteField.TextValue;
        }

        /// <summary>
        /// Keeps a reference to the passed account rather than a copy, so later BuildAccount calls
        /// write straight into Parameter.Account.
        /// </summary>
        private void FillFields(Account.Accounts.Account account)
        {
            _account = account;
            AccountType = AccountTypeHelper.AccountTypeDescriptionFromCode(account.AccountTypeCode, account.AccountTypeDescription);
            AccountNameField.UpdateTextValue(account.Name);
            // The name's mandatory marker follows the server's NameProperty flag instead of the
            // constructor default.
            AccountNameField.IsMandatoryIconVisible = _account.NameProperty.IsMandatory;
            StreetField.UpdateTextValue(account.MainAddressStreet);
            ZipCodeField.UpdateTextValue(account.MainAddressZipCode);
            CityField.UpdateTextValue(account.MainAddressCity);

            _countryCode = account.MainAddressCountryCode;
            CountryField.UpdateTextValue(account.MainAddressCountryDescription);

            _stateCode = account.MainAddressStateCode;
            StateField.UpdateTextValue(account.MainAddressStateDescription);
            // State is editable only when the loaded account already has a country code.
            StateField.SetReadOnly(String.IsNullOrWhiteSpace(_countryCode));

            PhoneField.UpdateTextValue(account.PhoneNumber);
            EmailField.UpdateTextValue(account.EmailAddress);
            WebsiteField.UpdateTextValue(account.WebAddress);
        }

        /// <summary>
        /// Applies a picked account type. The label uses the raw Description, while OnInitialized
        /// translates its label by TermId.
        /// </summary>
        public void OnSelected(Models.Accounts.AccountType e)
        {
            _account.AccountTypeCode = e.Code;
            _account.AccountTypeDescription = e.Description;
            AccountType = _account.AccountTypeDescription;
            var defaultImage = _imageEngine.DefaultAccountImage(_account.AccountTypeCode);
            AccountTypeIcon = ImageSource.FromStream(() => new MemoryStream(defaultImage));
        }
        #endregion

        #region properties

        /// <summary>
        /// Must be set before OnInitialized runs, since that method reads it to choose between new
        /// and edit mode.
        /// </summary>
        public AccountParameter Parameter {
            get => parameter;
            set
            {
                // The setter skips the change notification when the new value equals the current
                // one, as do the other bindable setters below.
                if (Equals(parameter, value)) return;
                parameter = value;
                OnPropertyChanged();
            }
        }

        public TitlebarViewModel Titlebar
        {
            get => titlebar;
            set
            {
                if (Equals(titlebar, value)) return;
                titlebar = value;
                OnPropertyChanged();
            }
        }

        public IconLabelButtonViewModel CancelButton
        {
            get => _cancel;
            set
            {
                if (Equals(_cancel, value)) return;
                _cancel = value;
                OnPropertyChanged();
            }
        }
        public IconLabelButtonViewModel SaveButton
        {
            get => _updateButton;
            set
            {
                if (Equals(_updateButton, value)) return;
                _updateButton = value;
                OnPropertyChanged();
            }
        }

        public string AccountTypeLabel => Translator.Translate("10906", "Account Type");
        public string AddressLabel => Translator.Translate("6817", "Address");
        public string MainContactLabel => Translator.Translate("37917", "Main Contact");
        public string ContactLabel => Translator.Translate("8403", "Contact");
        public string MainContact
        {
            get => _mainContact;

            set
            {
                // Ordinal comparison, so a change in letter case alone still raises a
                // notification.
                if (string.Equals(_mainContact, value, StringComparison.Ordinal))
                {
                    return;
                }
                _mainContact = value;
                OnPropertyChanged();
            }
        }
        public string MoreText => Translator.Translate("37373", "View All");

        public string AccountType
        {
            get => _accountType;

            set
            {
                if (string.Equals(_accountType, value, StringComparison.Ordinal))
                {
                    return;
                }
                _accountType = value;
                OnPropertyChanged();
            }
        }
        public ImageSource AccountTypeIcon
        {
            get => _accountTypeIcon;

            set
            {
                if (Equals(_accountTypeIcon, value))
                {
                    return;
                }

                _accountTypeIcon = value;
                OnPropertyChanged();
            }
        }

        public bool ExtendedEditorIsVisible
        {
            get => _extendedEditorIsVisible;
            set
            {
                if (_extendedEditorIsVisible == value) return;
                _extendedEditorIsVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Besides itself, this setter notifies MoreTappedCommand, MainContactCommand and
        /// MonitorTapCommand, so bindings read those getters again and receive new Command
        /// instances.
        /// </summary>
        public EditableFieldViewModel AccountNameField
        {
            get => _accountNameField;
            set
            {
                if (Equals(_accountNameField, value))
                    return;

                _accountNameField = value;
                OnPropertyChanged(nameof(MoreTappedCommand));
                OnPropertyChanged(nameof(MainContactCommand));
                OnPropertyChanged(nameof(MonitorTapCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same pattern as AccountNameField, minus MainContactCommand.
        /// </summary>
        public EditableFieldViewModel StreetField
        {
            get => _streetField;
            set
            {
                if (Equals(_streetField, value))
                    return;

                _streetField = value;
                OnPropertyChanged(nameof(MoreTappedCommand));
                OnPropertyChanged(nameof(MonitorTapCommand));
                OnPropertyChanged();
            }
        }

        public EditableFieldViewModel ZipCodeField
        {
            get => _zipCodeField;
            set
            {
                if (Equals(_zipCodeField, value))
                    return;

                _zipCodeField = value;
                OnPropertyChanged(nameof(MoreTappedCommand));
                OnPropertyChanged(nameof(MonitorTapCommand));
                OnPropertyChanged();
            }
        }

        public EditableFieldViewModel CityField
        {
            get => _cityField;
            set
            {
                if (Equals(_cityField, value))
                    return;

                _cityField = value;
                OnPropertyChanged(nameof(MoreTappedCommand));
                OnPropertyChanged(nameof(MonitorTapCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Country and State setters notify only themselves.
        /// </summary>
        public EditableFieldViewModel CountryField
        {
            get => _countryField;
            set
            {
                if (Equals(_countryField, value))
                    return;

                _countryField = value;
                OnPropertyChanged();
            }
        }

        public EditableFieldViewModel StateField
        {
            get => _stateField;
            set
            {
                if (Equals(_stateField, value))
                    return;

                _stateField = value;
                OnPropertyChanged();
            }
        }

        public EditableFieldViewModel PhoneField
        {
            get => _phoneField;
            set
            {
                if (Equals(_phoneField, value))
                    return;

                _phoneField = value;
                OnPropertyChanged(nameof(MoreTappedCommand));
                OnPropertyChanged(nameof(MonitorTapCommand));
                OnPropertyChanged();
            }
        }

        public EditableFieldViewModel EmailField
        {
            get => _emailField;
            set
            {
                if (Equals(_emailField, value))
                    return;

                _emailField = value;
                OnPropertyChanged(nameof(MoreTappedCommand));
                OnPropertyChanged(nameof(MonitorTapCommand));
                OnPropertyChanged();
            }
        }

        public EditableFieldViewModel WebsiteField
        {
            get => _websiteField;
            set
            {
                if (Equals(_websiteField, value))
                    return;

                _websiteField = value;
                OnPropertyChanged(nameof(MoreTappedCommand));
                OnPropertyChanged(nameof(MonitorTapCommand));
                OnPropertyChanged();
            }
        }

        public ObservableCollection<MonitorCell> MonitorCells
        {
            get => _monitorCells;
            set
            {
                if (Equals(_monitorCells, value))
                    return;

                _monitorCells = value;
                OnPropertyChanged();
            }
        }

        public bool IsMoreVisible
        {
            get => _isMoreVisible;
            set
            {
                if (_isMoreVisible == value) return;
                _isMoreVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also refreshes the More and tile commands whenever the main-contact row appears or
        /// disappears.
        /// </summary>
        public bool MainContactVisible
        {
            get => _mainContactVisible;
            set
            {
                if (_mainContactVisible == value) return;
                _mainContactVisible = value;
                OnPropertyChanged(nameof(MoreTappedCommand));
                OnPropertyChanged(nameof(MonitorTapCommand));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Reloads the plus icon stream on every read.
        /// </summary>
        public Stream MainContactIcon => SvgIconLoader.GetStream(CoreIcons.Plus);

        public ObservableRangeCollection<BaseEntityCellModel> MandatoryFields
        {
            get => mandatoryFields;
            set
            {
                if (Equals(mandatoryFields, value))
                    return;

                mandatoryFields = value;
                OnPropertyChanged();
            }
        }

        #endregion


        #region commands

        /// <summary>
        /// Both return a new Command on every read, unlike Save and Cancel, which are built once.
        /// </summary>
        public ICommand MoreTappedCommand => new Command(HandleMoreTapped);
        public ICommand MainContactCommand => new Command(HandleMainContactCommand);
        /// <summary>
        /// Assigned only in the constructor and shared with the corresponding buttons.
        /// </summary>
        public ICommand CancelCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        #endregion
        #region private fields
        /// <summary>
        /// Backing fields for the bindable properties above. _cancel backs CancelButton and
        /// _updateButton backs SaveButton.
        /// </summary>
        private AccountParameter parameter;
        private TitlebarViewModel titlebar;
        private IconLabelButtonViewModel _cancel;
        private IconLabelButtonViewModel _updateButton;
        private string _mainContact;
        private string _accountType;
        private ImageSource _accountTypeIcon;
        private bool _extendedEditorIsVisible;
        private EditableFieldViewModel _accountNameField;
        private EditableFieldViewModel _streetField;
        private EditableFieldViewModel _zipCodeField;
        private EditableFieldViewModel _cityField;
        private EditableFieldViewModel _countryField;
        private EditableFieldViewModel _stateField;
        private EditableFieldViewModel _phoneField;
        private EditableFieldViewModel _emailField;
        private EditableFieldViewModel _websiteField;
        private ObservableCollection<MonitorCell> _monitorCells;
        private bool _isMoreVisible;
        private bool _mainContactVisible;
        private bool _isOtherFieldsVisible;
        #endregion
    }
}
