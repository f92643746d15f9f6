/*
 * Edits one material line of a work card in a popup, working on a copy of the line passed in
 * through Parameter and writing that copy back only after a successful save. Parameter must be set
 * before OnInitialized runs, because HandleReachability reads its MainCard and Rebuild builds the
 * copy from it. Rebuild fills the bindable display strings from the copy. The warehouse, item,
 * serial-number and part-type browsers then write their selections into the copy through event
 * handlers. The unit price is typed as two separate strings, AmountValue and DecimalsValue, and
 * every change to either is recombined into the copy's UnitPrice. DoneInternal checks the
 * mandatory fields, saves through the work repository and broadcasts "LineSaved".
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Synergy.DataSources;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using TorveDor.Item.Models;
using TorveDor.Item.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    public class MaterialLineViewModel : BaseFieldServicePopupViewModel, IMaterialLineViewModel
    {
        private readonly IWorkRepository _workRepository;
        private readonly IMasterDataRepository _masterDataRepository;
        private readonly INavigationService _navigationService;
        private readonly ICoreApplicationInfo _applicationInfo;
        private readonly ISettingsDataSource _settingsDataSource;

        private readonly ISettings _settings;

        /// <summary>
        /// Supplies the line being edited, its main card (division, read-only and realization
        /// flags) and whether the line is new.
        /// </summary>
        private MaterialLineParameter _parameter;
        private string _amountValue;
        private string _decimalsValue;
        /// <summary>
        /// _oldDecimals and _oldText keep the last accepted text of the two price entries. A setter
        /// restores it when the user types a decimal separator into that entry.
        /// </summary>
        private string _oldDecimals;
        private string _oldText;

        /// <summary>
        /// Working copy created in Rebuild, and null until Rebuild runs. Every handler below reads
        /// or writes it, so none of them should run before Rebuild.
        /// </summary>
        private MaterialLine _materialLine;
        /// <summary>
        /// False when the "FieldServiceLocal" setting is on. Set only in HandleReachability.
        /// </summary>
        private bool _online;

        /// <summary>
        /// Invoked after a successful save started by "add another", with the warehouse of the
        /// saved line, so the subscriber can start the next line there.
        /// </summary>
        public Action<Warehouse> AddAnotherTapped;

        public MaterialLineViewModel(IWorkRepository workRepository,
                                     IMasterDataRepository masterDataRepository,
                                     INavigationService navigationService,
                                     ISettings settings,
                                     ISettingsDataSource settingsDataSource,
                                     ICoreApplicationInfo applicationInfo) : base(settings)
        {
            AnalyticsScreenName = "MaterialLine";
            _applicationInfo = applicationInfo;
            _settingsDataSource = settingsDataSource;
            _settings = settings;
            _navigationService = navigationService;
            _workRepository = workRepository;
            _masterDataRepository = masterDataRepository;

            SetTitle(Translator.Translate("9516", "Material"));

            QuantityChangedCommand = new Command<decimal>(HandleQuantityChanged);

            AddQuantityCommand = new Command(HandleAddQuantity);
            SubtractQuantityCommand = new Command(HandleSubtractQuantity);
            ClearItemCommand = new Command(HandleClearItem);
            ClearWarehouseCommand = new Command(HandleClearWarehouse);
            ClearSerialNumberCommand = new Command(HandleClearSerialNumber);
            ClearPartTypeCommand = new Command(HandleClearPartType);

            ChangePartTypeCommand = new Command(HandleChangePartType);
            ChangeSerialNumberCommand = new Command(HandleChangeSerialNumberCommand);
            ChangeWarehouseCommand = new Command(HandleChangeWarehouseCommand);
            ChangeItemCommand = new Command(HandleChangeItemCommand);

            DeleteCommand = new Command(HandleDeleteCommand);
            DoneCommand = new Command(HandleDoneCommand);

            AddAnotherCommand = new Command(HandleAddAnotherCommand);

            GoToDecimalsCommand = new Command(HandleGoToDecimals);
            UnFocusedCommand = new Command(CorrectDecimals);

            ItemDetailsCommand = new Command(HandleItemDetails);

            // The locale's currency decimal separator is exposed for binding. The price is still
            // parsed with "." in ConvertToDouble, whatever this separator is.
            var currentCulture = IoC.Container.Resolve<ILocale>().GetLocale();
            DecimalSeparator = currentCulture.NumberFormat.CurrencyDecimalSeparator;
        }

        /// <summary>
        /// Opens the item card flyout for the line's current item code. In local mode a one-time
        /// notice that items are fetched online is shown first.
        /// </summary>
        private async void HandleItemDetails(object obj)
        {
            // The notice appears once: after it is shown, the tip is stored as read in the
            // settings data source, and the Contains check skips it from then on.
            if(!_online && !_settingsDataSource.TipsRead.Contains(FieldServiceTooltips.ItemDetailsInLocalMode))
            {
                await Utilities.ShowMessage(Translator.TranslateToDo("When working locally, the Items are always retrieved online. Please be sure to have an internet connection."));
                TipHelper.StoreReadSetting(FieldServiceTooltips.ItemDetailsInLocalMode, _settingsDataSource);
            }

            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemDetailsTappeed");
            var itemCardViewModel = IoC.Container.Resolve<IItemCardViewModel>() as ItemCardViewModel;
            await _navigationService.ShowFlyout<IItemCardViewModel>(itemCardViewModel, _materialLine.ItemCode);
        }

        /// <summary>
        /// Recomputes editability and button visibility from the local/online mode and, in online
        /// mode, from the current network access.
        /// </summary>
        protected override void HandleReachability()
        {
            base.HandleReachability();

            // A true "FieldServiceLocal" setting means local mode. In that mode the network state
            // is ignored and only the main card's flags decide editability.
            _online = !_settings.GetBoolValue("FieldServiceLocal");
            if(!_online)
            {
                // The line is editable only when its main card is neither actually realized nor
                // read-only. Delete is offered for existing lines and "add another" for new ones,
                // and neither is offered when the line is not editable.
                IsEditable = !_parameter.MainCard.ActualRealization && !_parameter.MainCard.ReadOnly;
                IsDeleteButtonVisible = IsEditable && !Parameter.IsNew;
                IsAddAnotherButtonVisible = IsEditable && Parameter.IsNew;
            }
            else
            {
                // When working online without internet access, the whole line is locked and both
                // buttons are hidden.
                if(Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    IsEditable = false;
                    IsDeleteButtonVisible = false;
                    IsAddAnotherButtonVisible = false;
                }
                else
                {
                    IsEditable = !_parameter.MainCard.ActualRealization && !_parameter.MainCard.ReadOnly;
                    IsDeleteButtonVisible = IsEditable && !Parameter.IsNew;
                    IsAddAnotherButtonVisible = IsEditable && Parameter.IsNew;
                }
            }
        }

        /// <summary>
        /// HandleReachability runs before Rebuild, so the buttons and editability are set before
        /// any data is loaded.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            HandleReachability();
            await Rebuild();
        }

        private bool _isContentVisible;
        public bool IsContentVisible
        {
            get => _isContentVisible;
            set
            {
                if(_isContentVisible != value)
                {
                    _isContentVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Derived from IsEditable with no backing field, so the IsEditable setter raises the
        /// change for it. The same holds for EditableBackgroundColor and IsReadOnly.
        /// </summary>
        public double EditableOpacity
        {
            get
            {
                if(!IsEditable)
                {
                    return 0.6;
                }

                return 1;
            }
        }

        public Color EditableBackgroundColor
        {
            get
            {
                if(!IsEditable)
                {
                    return (Color)Application.Current.Resources["NeutralLight"];
                }

                return Color.Transparent;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return !IsEditable;
            }
        }

        /// <summary>
        /// Setting a different parameter computes provisional editability and button flags from the
        /// line's Status. HandleReachability, called from OnInitialized, later recomputes them from
        /// IsNew and the connectivity mode.
        /// </summary>
        public MaterialLineParameter Parameter
        {
            get => _parameter;
            set
            {
                if(Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                OnPropertyChanged();

                IsEditable = !_parameter.MainCard.ActualRealization && !_parameter.MainCard.ReadOnly;
                IsDeleteButtonVisible = IsEditable && !Parameter.MaterialLine.Status.HasFlag(Status.New);
                // Here "add another" is the exact complement of delete, so it is visible whenever
                // delete is hidden, including when the line is not editable.
                IsAddAnotherButtonVisible = !IsDeleteButtonVisible;
            }
        }

        public Stream DetailsIcon
        {
            get => SvgIconLoader.GetStream(CoreIcons.CircleInfo);
        }

        private bool _itemDetailsIsVisible;
        public bool ItemDetailsIsVisible
        {
            get => _itemDetailsIsVisible;
            set
            {
                if(_itemDetailsIsVisible == value)
                {
                    return;
                }

                _itemDetailsIsVisible = value;
                OnPropertyChanged();
            }
        }


        public Stream BackSpaceIcon
        {
            get => SvgIconLoader.GetStream(CoreIcons.BackSpace);
        }

        public string ItemDetailsLabel
        {
            get => Translator.TranslateToDo("Item Details");
        }

        private bool _isPriceVisible;
        public bool IsPriceVisible
        {
            get => _isPriceVisible;
            set
            {
                if(_isPriceVisible == value)
                {
                    return;
                }

                _isPriceVisible = value;
                OnPropertyChanged();
            }
        }

        public string PriceLabel
        {
            get => Translator.Translate("4217", "Price");
        }

        private bool _acceptsDecimals;
        public bool AcceptsDecimals
        {
            get => _acceptsDecimals;
            set
            {
                if(_acceptsDecimals == value)
                {
                    return;
                }

                _acceptsDecimals = value;
                OnPropertyChanged();
            }
        }

        private bool _isTextVisible;
        public bool IsTextVisible
        {
            get => _isTextVisible;
            set
            {
                if(_isTextVisible == value)
                {
                    return;
                }

                _isTextVisible = value;
                OnPropertyChanged();
            }
        }

        private string _textValue;
        public string TextValue
        {
            get => _textValue;
            set
            {
                if(string.Equals(_textValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _textValue = value;
                OnPropertyChanged();
            }
        }

        private string _partTypeValue;
        public string PartTypeValue
        {
            get => _partTypeValue;
            set
            {
                if(string.Equals(_partTypeValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _partTypeValue = value;
                OnPropertyChanged();
            }
        }

        public string QuantityLabel
        {
            get => Translator.Translate("8706", "Quantity");
        }

        public string TextLabel
        {
            get => Translator.Translate("4243", "Description");
        }

        public string WarrantyLabel
        {
            get => Translator.Translate("11819", "Warranty");
        }

        private bool _warrantyValue;
        public bool WarrantyValue
        {
            get => _warrantyValue;
            set
            {
                if(_warrantyValue == value)
                {
                    return;
                }

                _warrantyValue = value;
                OnPropertyChanged();
            }
        }

        private bool _isEditable;
        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if(_isEditable == value)
                {
                    return;
                }

                // Change notifications are also raised for the three derived properties, which
                // have no setters of their own.
                _isEditable = value;
                OnPropertyChanged(nameof(EditableOpacity));
                OnPropertyChanged(nameof(EditableBackgroundColor));
                OnPropertyChanged(nameof(IsReadOnly));
                OnPropertyChanged(nameof(IsEditable));
            }
        }

        private bool _isDeleteButtonVisible;
        public bool IsDeleteButtonVisible
        {
            get => _isDeleteButtonVisible;
            set
            {
                if(_isDeleteButtonVisible == value)
                {
                    return;
                }

                _isDeleteButtonVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isAddAnotherButtonVisible;
        public bool IsAddAnotherButtonVisible
        {
            get => _isAddAnotherButtonVisible;
            set
            {
                if(_isAddAnotherButtonVisible == value)
                {
                    return;
                }

                _isAddAnotherButtonVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isSeriaNumberVisible;
        public bool IsSeriaNumberVisible
        {
            get => _isSeriaNumberVisible;
            set
            {
                if(_isSeriaNumberVisible == value)
                {
                    return;
                }

                _isSeriaNumberVisible = value;
                OnPropertyChanged();
            }
        }

        public string WarehouseLabel
        {
            get => Translator.Translate("1391", "Warehouse");
        }

        public string ItemLabel
        {
            get => Translator.Translate("8702", "Item");
        }

        public string SerialNumberLabel
        {
            get => Translator.Translate("14086", "Serial/batch number");
        }

        private string _warehouseValue;
        public string WarehouseValue
        {
            get => _warehouseValue;
            set
            {
                if(string.Equals(_warehouseValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _warehouseValue = value;
                OnPropertyChanged();
            }
        }

        private string _itemValue;
        public string ItemValue
        {
            get => _itemValue;
            set
            {
                if(string.Equals(_itemValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _itemValue = value;
                OnPropertyChanged();
            }
        }

        private string _serialNumberValue;
        public string SerialNumberValue
        {
            get => _serialNumberValue;
            set
            {
                if(string.Equals(_serialNumberValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _serialNumberValue = value;
                OnPropertyChanged();
            }
        }


        private string _quantityValue;
        public string QuantityValue
        {
            get => _quantityValue;
            set
            {
                if(string.Equals(_quantityValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _quantityValue = value;
                OnPropertyChanged();
            }
        }

        public string DoneLabel
        {
            get => Translator.Translate("31381", "Done");
        }

        public string DeleteLabel
        {
            get => Translator.Translate("16636", "Delete");
        }

        public string PartTypeLabel
        {
            get => Translator.Translate("38960", "Part type");
        }

        public string AddAnotherLabel
        {
            get => Translator.Translate("41572", "Add another");
        }

        /// <summary>
        /// Integer part of the unit price as typed. The setter expects a non-null string, because
        /// it calls Equals on the new value.
        /// </summary>
        public string AmountValue
        {
            get => _amountValue;
            set
            {
                if(!value.Equals(_amountValue))
                {
                    // Typing "." or "," moves focus to the decimals entry and discards the
                    // keystroke by reverting to the last accepted integer text.
                    if(value.Contains(".") || value.Contains(","))
                    {
                        SetFocus("DecimalsText");
                        value = _oldText;
                    }

                    // Everything except digits and "-" is stripped, so "1 2a" becomes "12".
                    _amountValue = System.Text.RegularExpressions.Regex.Replace(value, @"[^0-9\-]", "");
                    OnPropertyChanged();

                    // Any minus signs are collapsed into one leading minus. For example "12-"
                    // becomes "-12", and "-1-2" also becomes "-12".
                    if(_amountValue.Contains("-"))
                    {
                        _amountValue = "-" + _amountValue.Replace("-","");
                        OnPropertyChanged();
                    }
                    // The cleaned text becomes the fallback used by the separator check on the
                    // next keystroke.
                    _oldText = _amountValue;

                    // The integer and decimal texts are recombined into UnitPrice after every
                    // accepted change.
                    SetPropertyValue(_amountValue, _decimalsValue);
                }
            }
        }

        /// <summary>
        /// Builds "amount.decimals" from the two texts and stores the parsed result as the working
        /// copy's UnitPrice. Blank parts default to "0" and "00". The decimal text is used as
        /// written, so amount "12" with decimals "5" gives 12.5, and "05" gives 12.05.
        /// </summary>
        private void SetPropertyValue(string amountText, string decimalText)
        {
            if(string.IsNullOrWhiteSpace(amountText))
            {
                amountText = "0";
            }

            if(string.IsNullOrWhiteSpace(decimalText))
            {
                decimalText = "00";
            }

            double price = ConvertToDouble(amountText + "." + decimalText) ?? 0.00;
            _materialLine.UnitPrice = Convert.ToDouble(price);

            // A leading zero is dropped from the amount once the price is non-zero, which
            // re-enters the AmountValue setter. For example, amount "07" with decimals "00"
            // becomes "7". Amount "0" with decimals "50" gives 0.5, and the amount text becomes
            // empty while the price stays 0.5.
            if(AmountValue.StartsWith("0", StringComparison.CurrentCultureIgnoreCase) && price != 0)
            {
                AmountValue = AmountValue.Substring(1);
            }
        }

        private string _separator;
        public string DecimalSeparator
        {
            get => _separator;
            set
            {
                if(string.Equals(_separator, value, StringComparison.Ordinal))
                {
                    return;
                }

                _separator = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fractional part of the unit price as typed. Like AmountValue, it needs a non-null value.
        /// </summary>
        public string DecimalsValue
        {
            get => _decimalsValue;
            set
            {
                if(!value.Equals(_decimalsValue))
                {
                    // A separator typed here sends focus back to the amount entry and restores the
                    // previous decimals text.
                    if(value.Contains(".") || value.Contains(","))
                    {
                        SetFocus("AmountText");
                        value = _oldDecimals;
                    }

                    // Only digits survive, so the fraction can never carry a sign. The sign lives
                    // only in AmountValue.
                    _decimalsValue = System.Text.RegularExpressions.Regex.Replace(value, @"[^0-9]", "");
                    OnPropertyChanged();

                    _oldDecimals = _decimalsValue;

                    SetPropertyValue(_amountValue, _decimalsValue);
                }
            }
        }

        private bool _isFocusingDecimals;
        public bool IsFocusingDecimals
        {
            get => _isFocusingDecimals;
            set
            {
                if(_isFocusingDecimals == value)
                {
                    return;
                }

                _isFocusingDecimals = value;
                OnPropertyChanged();
            }
        }

        public ICommand ItemDetailsCommand { get; }

        public ICommand ClearPartTypeCommand { get; }

        public ICommand QuantityChangedCommand { get; }

        public ICommand ClearItemCommand { get; }

        public ICommand ClearSerialNumberCommand { get; }

        public ICommand ClearWarehouseCommand { get; }

        public ICommand AddQuantityCommand { get; }

        public ICommand SubtractQuantityCommand { get; }

        public ICommand DeleteCommand { get; }

        public ICommand DoneCommand { get; }

        private ICommand _changeItemCommand;
        public ICommand ChangeItemCommand
        {
            get => _changeItemCommand;
            set
            {
                if(Equals(_changeItemCommand, value))
                {
                    return;
                }

                _changeItemCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _changeWarehouseCommand;
        public ICommand ChangeWarehouseCommand
        {
            get => _changeWarehouseCommand;
            set
            {
                if(Equals(_changeWarehouseCommand, value))
                {
                    return;
                }

                _changeWarehouseCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _changeSerialNumberCommand;
        public ICommand ChangeSerialNumberCommand
        {
            get => _changeSerialNumberCommand;
            set
            {
                if(Equals(_changeSerialNumberCommand, value))
                {
                    return;
                }

                _changeSerialNumberCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ChangePartTypeCommand { get; }

        private ICommand _unFocusedCommand;
        public ICommand UnFocusedCommand
        {
            get => _unFocusedCommand;
            set
            {
                if(Equals(_unFocusedCommand, value))
                {
                    return;
                }

                _unFocusedCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _goToDecimalsCommand;
        public ICommand GoToDecimalsCommand
        {
            get => _goToDecimalsCommand;
            set
            {
                if(Equals(_goToDecimalsCommand, value))
                {
                    return;
                }

                _goToDecimalsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand AddAnotherCommand { get; }

        private void HandleGoToDecimals()
        {
            SetFocus("DecimalsText");
        }

        /// <summary>
        /// Saves without closing the popup. Only when the save succeeds is the subscriber told to
        /// start another line in the same warehouse.
        /// </summary>
        private async void HandleAddAnotherCommand()
        {
            if(await DoneInternal(false))
            {
                AddAnotherTapped?.Invoke(new Warehouse()
                {
                    Code = _materialLine.WarehouseCode,
                    Description = _materialLine.WarehouseDescription
                });
            }
        }

        /// <summary>
        /// Writes the bound numeric value straight into the copy. QuantityValue is not refreshed
        /// here, unlike in the plus and minus handlers.
        /// </summary>
        private void HandleQuantityChanged(decimal value)
        {
            _materialLine.Quantity = (double)value;
        }

        /// <summary>
        /// Item and serial number are cleared together with the warehouse, because the item browser
        /// is filtered by warehouse and the serial browser by both.
        /// </summary>
        private void HandleClearWarehouse()
        {
            _materialLine.WarehouseCode = null;
            _materialLine.WarehouseDescription = null;
            WarehouseValue = string.Empty;

            HandleClearItem();
            HandleClearSerialNumber();
        }

        private void HandleClearPartType()
        {
            PartTypeValue = string.Empty;
            _materialLine.PartType = string.Empty;
        }

        /// <summary>
        /// Each tap resolves a fresh part-type browser from the container and subscribes to its
        /// selection event before showing the flyout.
        /// </summary>
        private void HandleChangePartType()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "PartTypeTapped");
            var viewModel = IoC.Container.Resolve<IPartTypeBrowserViewModel>() as PartTypeBrowserViewModel;
            viewModel.PartTypeSelected += PartTypeSelected;

            _navigationService.ShowFlyout<IPartTypeBrowserViewModel>(viewModel, null);
        }

        /// <summary>
        /// The code is stored on the line, and only the description is shown.
        /// </summary>
        private void PartTypeSelected(object sender, PartType e)
        {
            _materialLine.PartType = e.Code;
            PartTypeValue = e.PartDescription;
        }

        private void HandleClearSerialNumber()
        {
            _materialLine.SerialNumber = null;
            _materialLine.SerialNumberCode = null;
            SerialNumberValue = string.Empty;
        }

        /// <summary>
        /// Clears the item identity, its fraction flag and its serial number. The empty ItemValue
        /// then hides the item-details button through ShowHideMaterialDetailsButton.
        /// </summary>
        private void HandleClearItem()
        {
            _materialLine.ItemId = null;
            _materialLine.ItemCode = string.Empty;
            _materialLine.ItemDescription = string.Empty;
            _materialLine.IsFractionAllowedItem = false;
            ItemValue = string.Empty;

            HandleClearSerialNumber();
            ShowHideMaterialDetailsButton();
        }

        /// <summary>
        /// Steps the quantity by one and mirrors it into the text using current-culture formatting.
        /// </summary>
        private void HandleAddQuantity()
        {
            _materialLine.Quantity += 1;
            QuantityValue = _materialLine.Quantity.ToString();
        }

        /// <summary>
        /// No lower bound is applied, so subtracting from 0 gives -1.
        /// </summary>
        private void HandleSubtractQuantity()
        {
            _materialLine.Quantity -= 1;
            QuantityValue = _materialLine.Quantity.ToString();
        }

        /// <summary>
        /// The serial/batch browser is filtered by the card's division and the line's item and
        /// warehouse. Its selection comes back through SerialNumberSelected.
        /// </summary>
        private void HandleChangeSerialNumberCommand(object obj)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SerialNumberTapped");
            var viewModel = IoC.Container.Resolve<ISerialNumberBrowserViewModel>() as SerialNumberBrowserViewModel;
            viewModel.ItemSelected += SerialNumberSelected;
            var parameter = new SerialNumberBrowserParameter()
            {
                Division = Parameter.MainCard.Division,
                ItemCode = _materialLine.ItemCode,
                ItemDescription = _materialLine.ItemDescription,
                WarehouseCode = _materialLine.WarehouseCode,
            };
            _navigationService.ShowPopUp<ISerialNumberBrowserViewModel>(viewModel, parameter, true);
        }

        /// <summary>
        /// The warehouse browser receives only the division as its parameter. Its selection comes
        /// back through WarehouseSelected.
        /// </summary>
        private void HandleChangeWarehouseCommand(object obj)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "WarehouseTapped");
            var viewModel = IoC.Container.Resolve<IWarehouseBrowserViewModel>() as WarehouseBrowserViewModel;
            viewModel.WarehouseSelected += WarehouseSelected;
            _navigationService.ShowPopUp<IWarehouseBrowserViewModel>(viewModel, Parameter.MainCard.Division, true);
        }

        /// <summary>
        /// The item browser is limited to the division and the currently chosen warehouse. Rebuild
        /// also calls this directly for new lines, so an item can be picked right away.
        /// </summary>
        private void HandleChangeItemCommand(object obj)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
            var viewModel = IoC.Container.Resolve<IItemBrowserViewModel>() as ItemBrowserViewModel;
            viewModel.ItemSelected += ItemSelected;

            var parameter = new ItemBrowserParameter()
            {
                Division = Parameter.MainCard.Division,
                WarehouseCode = _materialLine.WarehouseCode,
                WarehouseDescription = _materialLine.WarehouseDescription,
            };

            _navigationService.ShowPopUp<IItemBrowserViewModel>(viewModel, parameter, true);
        }

        /// <summary>
        /// Deletes the line through the work repository. On success it broadcasts "LineSaved" so
        /// listeners can refresh, then closes the popup.
        /// </summary>
        private async void HandleDeleteCommand()
        {
            IsLoading = true;
            LoadingText = Translator.Translate("9059", "Deleting");

            RepositoryResult<bool> result = await _workRepository.DeleteMaterialLine(_materialLine);
            if(result.Type == RepositoryResultType.Ok)
            {
                MessagingCenter.Instance.Send<BasePopupViewModel>(this, "LineSaved");
                await Close(true);
            }
            else if(result.Type == RepositoryResultType.WithError)
            {
                // Authentication failures go to the shared exception handler. Any other error
                // shows its message. Any other result type only ends the loading state.
                if(result.Exception is CalvetroAuthenticationException ee)
                {
                    await Utilities.HandleException(ee);
                }
                else
                {
                    await Utilities.ShowMessage(Translator.TranslateToDo("Error deleting material line"), result.Exception.Message);
                }
            }

            IsLoading = false;
        }

        private async void HandleDoneCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "SaveMaterialLine");

            await DoneInternal(true);
        }

        /// <summary>
        /// The row's display value is the warehouse code and its display description is the name,
        /// shown as "code - name". Picking a warehouse resets the item and serial number chosen
        /// under the previous one.
        /// </summary>
        private void WarehouseSelected(object sender, BrowserRow e)
        {
            _materialLine.WarehouseCode = e.DisplayValue;
            _materialLine.WarehouseDescription = e.DisplayDescription;
            WarehouseValue = _materialLine.WarehouseCode + " - " +_materialLine.WarehouseDescription;

            HandleClearItem();
            HandleClearSerialNumber();
        }

        /// <summary>
        /// Only SerialNumberCode is set, from the row's display description. SerialNumber stays as
        /// it was.
        /// </summary>
        private void SerialNumberSelected(object sender, BrowserRow e)
        {
            _materialLine.SerialNumberCode = e.DisplayDescription;
            SerialNumberValue = _materialLine.SerialNumberCode ?? "";
        }

        /// <summary>
        /// The item-details button needs a non-blank item and a server version of at least 265.1.
        /// With no application info, the lifted comparison is false and the button stays hidden.
        /// </summary>
        private void ShowHideMaterialDetailsButton()
        {
            ItemDetailsIsVisible = !string.IsNullOrWhiteSpace(ItemValue) && _applicationInfo?.ServerVersion >= 265.1;
        }

        /// <summary>
        /// Copies the chosen item into the line and recomputes which extra fields the item needs.
        /// </summary>
        private void ItemSelected(object sender, MaterialItem e)
        {
            _materialLine.ItemCode = e.ItemCode;
            // The item id arrives as a string and is parsed into a Guid. A string that is not in
            // GUID format makes the Guid constructor throw.
            _materialLine.ItemId = new Guid(e.ItemId);
            _materialLine.ItemDescription = e.ItemDescription;

            if(!string.IsNullOrWhiteSpace(_materialLine.ItemDescription))
            {
                ItemValue = _materialLine.ItemCode + " - " + _materialLine.ItemDescription;
            }
            else
            {
                ItemValue = !string.IsNullOrWhiteSpace(_materialLine.ItemCode) 
                    ? _materialLine.ItemCode 
                    : string.Empty;
            }
            ShowHideMaterialDetailsButton();


            _materialLine.IsFractionAllowedItem = e.IsFractionAllowedItem;
            AcceptsDecimals = _materialLine.IsFractionAllowedItem;

            // The description and price fields are shown only for text items that are not
            // serial-number items.
            IsTextVisible = e.IsTextItem && !e.IsSerialNumberItem;
            IsPriceVisible = IsTextVisible;

            _materialLine.IsTextItem = e.IsTextItem;

            _materialLine.IsSerialNumberItem = false;
            // Batch items and serial-number items both set IsSerialNumberItem, so DoneInternal
            // demands a serial/batch number for either. The previous item's serial number is
            // cleared.
            IsSeriaNumberVisible = e.IsBatchItem || e.IsSerialNumberItem;
            _materialLine.IsSerialNumberItem = IsSeriaNumberVisible;
            _materialLine.SerialNumber = null;
            _materialLine.SerialNumberCode = null;
        }

        /// <summary>
        /// Rebuilds the working copy from Parameter.MaterialLine and fills every display property
        /// from it. If Parameter or its line is null, it only ends loading and shows the content.
        /// </summary>
        public async Task Rebuild()
        {
            IsLoading = true;
            if(Parameter != null && Parameter.MaterialLine != null)
            {
                // A fresh copy keeps edits off the caller's line until DoneInternal saves and
                // assigns the copy back.
                _materialLine = new MaterialLine();
                _materialLine.CopyFrom(Parameter.MaterialLine);

                // New lines get part type "E", and the division's first warehouse when the code or
                // description is blank. The item browser is then opened immediately.
                if(Parameter.IsNew)
                {
                    IsLoading = true;
                    _materialLine.PartType = "E";
                    LoadingText = Translator.TranslateToDo("Retrieving default warehouse");
                    if(string.IsNullOrWhiteSpace(_materialLine.WarehouseCode) || string.IsNullOrWhiteSpace(_materialLine.WarehouseDescription))
                    {
                        var firstWarehouseResult = await _masterDataRepository.GetFirstWarehouse(Parameter.MainCard.Division);
                        if(firstWarehouseResult.Type == RepositoryResultType.Ok && firstWarehouseResult.Data != null)
                        {
                            _materialLine.WarehouseCode = firstWarehouseResult.Data.Code;
                            _materialLine.WarehouseDescription = firstWarehouseResult.Data.Description;
                        }
                    }

                    HandleChangeItemCommand(this);
                    IsLoading = false;
                    IsContentVisible = true;
                }

                // An existing warehouse code without a description is completed by looking up that
                // code in the division. The first match's description is used.
                if(string.IsNullOrWhiteSpace(_materialLine.WarehouseDescription))
                {
                    var result = await _masterDataRepository.GetWarehouses(Parameter.MainCard.Division, _materialLine.WarehouseCode);
                    if(result.Type == RepositoryResultType.Ok && result.Data != null && result.Data.Any())
                    {
                        _materialLine.WarehouseDescription = result.Data.FirstOrDefault()?.Description;
                    }
                }

                // The same display rule is used for warehouse and item: "code - description" when
                // a description exists, otherwise the bare code or an empty string.
                if(!string.IsNullOrWhiteSpace(_materialLine.WarehouseDescription))
                {
                    WarehouseValue = _materialLine.WarehouseCode + " - " + _materialLine.WarehouseDescription;
                }
                else
                {
                    WarehouseValue = !string.IsNullOrWhiteSpace(_materialLine.WarehouseCode) 
                        ? _materialLine.WarehouseCode 
                        : string.Empty;
                }

                if(!string.IsNullOrWhiteSpace(_materialLine.ItemDescription))
                {
                    ItemValue = _materialLine.ItemCode + " - " + _materialLine.ItemDescription;
                }
                else
                {
                    ItemValue = !string.IsNullOrWhiteSpace(_materialLine.ItemCode) 
                        ? _materialLine.ItemCode 
                        : string.Empty;
                }

                if(_materialLine.IsFractionAllowedItem)
                {
                    AcceptsDecimals = true;
                }
                else
                {
                    AcceptsDecimals = false;
                }

                // The part-type description is looked up by exact code in the browser's static
                // list. An unknown code leaves PartTypeValue unchanged.
                if(!string.IsNullOrWhiteSpace(_materialLine.PartType))
                {
                    var partType = PartTypeBrowserViewModel.GetData().FirstOrDefault(p => p.Code.Equals(_materialLine.PartType));
                    if(partType != null)
                    {
                        PartTypeValue = partType.PartDescription;
                    }

                }

                // Serial lines show their stored code. For other non-text items the repository is
                // asked whether the item is a batch item, and if so the serial field is shown.
                // IsSerialNumberItem stays false in that case.
                if(_materialLine.IsSerialNumberItem)
                {
                    IsSeriaNumberVisible = true;
                    SerialNumberValue = _materialLine.SerialNumberCode ?? "";
                }
                else
                {
                    IsSeriaNumberVisible = false;
                    if(!_materialLine.IsTextItem)
                    {
                        var itemResult = await _masterDataRepository.GetMaterialItems(Parameter.MainCard.Division, _materialLine.WarehouseCode, _materialLine.ItemCode, false);
                        if(itemResult.Type == RepositoryResultType.Ok && itemResult.Data != null && itemResult.Data.Count() > 0)
                        {
                            IsSeriaNumberVisible = itemResult.Data.FirstOrDefault().IsBatchItem;
                        }
                    }
                }

                IsTextVisible = _materialLine.IsTextItem && !_materialLine.IsSerialNumberItem;
                IsPriceVisible = IsTextVisible;
            
                WarrantyValue = _materialLine.Warranty;
                QuantityValue = _materialLine.Quantity.ToString();
                TextValue = _materialLine.LongDescription;
                // A culture-independent "." format makes the price split predictable. For example,
                // 12.5 becomes "12.5", split into amount "12" and decimals "5".
                var nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";
                nfi.CurrencyDecimalSeparator = ".";
                nfi.PercentDecimalSeparator = ".";

                // AmountValue is assigned before DecimalsValue, so the first recombination uses
                // "00" decimals. The second assignment then recomputes the full price.
                if(_materialLine.UnitPrice.HasValue)
                {
                    var splitDecimal = _materialLine.UnitPrice.Value.ToString(nfi).Split('.');
                    AmountValue = splitDecimal[0];
                    if(splitDecimal.Length > 1)
                    {
                        DecimalsValue = splitDecimal[1];
                    }
                }
                if(string.IsNullOrWhiteSpace(AmountValue))
                {
                    AmountValue = "0";
                }

                // Normalizes the decimals to two digits, so the "5" from 12.5 becomes "50", giving
                // 12.50.
                CorrectDecimals();

                ShowHideMaterialDetailsButton();
            }
            IsLoading = false;
            IsContentVisible = true;
        }

        /// <summary>
        /// Parses with "." as the decimal separator and NumberStyles.Any, which accepts a leading
        /// sign. For example "-3.25" gives -3.25. Unparsable text yields 0, so the result is never
        /// null.
        /// </summary>
        private double? ConvertToDouble(string text)
        {
            var nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            nfi.CurrencyDecimalSeparator = ".";
            nfi.PercentDecimalSeparator = ".";

            if(Decimal.TryParse(text, NumberStyles.Any, nfi, out decimal outTime))
            {
                return (double)outTime;
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Validates and saves the working copy. Returns false when a mandatory field is missing or
        /// the repository reports an error, and true otherwise.
        /// </summary>
        private async Task<bool> DoneInternal(bool closeAfterSuccess)
        {
            _materialLine.Warranty = WarrantyValue;
            _materialLine.Description = TextValue;

            // The checks run in a fixed order: item, warehouse, part type, then serial/batch
            // number for serial lines. The first one that fails shows a "Mandatory" message and
            // stops the save.
            if(!_materialLine.ItemId.HasValue || string.IsNullOrWhiteSpace(_materialLine.ItemCode))
            {
                await Utilities.ShowMessage(Translator.Translate("1795", "Mandatory") + ": " + Translator.Translate("9516", "Material"));
                return false;
            }

            if(string.IsNullOrWhiteSpace(_materialLine.WarehouseCode))
            {
                await Utilities.ShowMessage(Translator.Translate("1795", "Mandatory") + ": " + Translator.Translate("1391", "Warehouse"));
                return false;
            }

            if(string.IsNullOrWhiteSpace(_materialLine.PartType))
            {
                await Utilities.ShowMessage(Translator.Translate("1795", "Mandatory") + ": " + Translator.Translate("98960", "Part type"));
                return false;
            }

            if(_materialLine.IsSerialNumberItem && string.IsNullOrWhiteSpace(_materialLine.SerialNumberCode))
            {
                await Utilities.ShowMessage(Translator.Translate("1795", "Mandatory") + ": " + Translator.Translate("14086", "Serial/batch number"));
                return false;
            }


            IsLoading = true;
            LoadingText = Translator.Translate("10217", "Saving");
            // Right before saving, Description is overwritten with the item description, and the
            // user's text goes to LongDescription instead.
            _materialLine.Description = _materialLine.ItemDescription;
            _materialLine.LongDescription = TextValue;
            var result = await _workRepository.UpdateMaterialLine(_materialLine);
            if(result.Type == RepositoryResultType.Ok)
            {
                MessagingCenter.Instance.Send<BasePopupViewModel>(this, "LineSaved");
                // Only after a successful save is the copy handed back to the caller's parameter,
                // and the popup is closed only when requested.
                Parameter.MaterialLine = _materialLine;
                if(closeAfterSuccess)
                    await Close(true);
            }
            else if(result.Type == RepositoryResultType.WithError)
            {
                // Authentication errors go to the shared handler, and the generic save-error
                // message is shown afterwards as well.
                if(result.Exception is CalvetroAuthenticationException ee)
                {
                    await Utilities.HandleException(ee);
                }

                await Utilities.ShowMessage(Translator.TranslateToDo("Error saving material line"), result.Exception.Message);
                IsLoading = false;
                return false;
            }

            // Every result type other than WithError reaches this point and counts as success.
            IsLoading = false;
            return true;
        }

        /// <summary>
        /// Normalizes the decimals text to exactly two digits once the decimals entry loses focus.
        /// Each assignment re-enters the DecimalsValue setter, which recomputes UnitPrice.
        /// </summary>
        private void CorrectDecimals()
        {
            // Nothing is changed while the decimals entry still has focus, so the user's typing is
            // not rewritten mid-edit.
            if(GetElementByName("DecimalsText") is BorderlessEntry decimalsText && decimalsText.IsFocused)
            {
                return;
            }

            if(string.IsNullOrEmpty(DecimalsValue))
            {
                DecimalsValue = "00";
                return;
            }

            // Extra digits are truncated, not rounded. For example, "129" becomes "12", so the
            // price moves from x.129 to x.12.
            if(DecimalsValue.Length > 2)
            {
                DecimalsValue = DecimalsValue.Substring(0, 2);
                return;
            }

            // A single digit is padded on the right, so "5" becomes "50", which keeps the value
            // (x.5 equals x.50).
            if(DecimalsValue.Length == 1)
            {
                DecimalsValue = DecimalsValue + "0";
                return;
            }
        }

        /// <summary>
        /// Looks up a named element on the bound page. It returns null while no page is attached.
        /// </summary>
        private VisualElement GetElementByName(string name)
        {
            if(_page != null)
            {
                return _page.FindByName<VisualElement>(name);
            }

            return null;
        }
    }
}
