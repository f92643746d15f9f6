/*
 * Edits a nullable double entity value as two text entries: a signed whole-number part and a
 * decimal part. It also shows a currency taken from a related property. Each edit of either part
 * cleans its text, joins both parts with "." and parses the result back into the property, so the
 * property follows the two fields. Display texts are rebuilt from the property on construction and
 * on Refresh. When an entry loses focus the decimals are padded or cut to two digits, and typing
 * "." or "," moves focus to the other entry instead of being kept.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.Controls.Controls.CellViews;
using CyveTix.Synergy.Controls.ViewModels;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Repositories;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.Controls.CellModels
{
    public class AmountCellModel : BaseEntityCellModel<AmountCell>
    {
        readonly EntityProperty<double?> _amountProperty;
        readonly IEntityProperty _currencyProperty;
        readonly IEntityRepository _repository;
        readonly INavigationService _navigationService;
        readonly ILocale _locale;
        private EntityBrowserViewModel _requestBrowser;
        /// <summary>
        /// Chooses which entry SetFocus targets: true for the whole-number entry, false for the
        /// decimals entry.
        /// </summary>
        private bool FocusFieldAmount;
        private string _text;
        /// <summary>
        /// Last accepted whole-number text, restored when a separator is typed into that entry;
        /// _oldDecimals plays the same role for the decimals entry.
        /// </summary>
        private string _oldText;
        private string _oldDecimals;
        private string _decimalsValue;
        /// <summary>
        /// Passed unchanged, with _id, to the currency browser.
        /// </summary>
        private object _type;
        private readonly object _id;
        public AmountCellModel(EntityProperty<double?> requestProperty, object type, object id, IEntityRepository repository, INavigationService navigationService, ILocale locale) : this(requestProperty, type, id, repository, navigationService, locale, null)
        {
        }
        public AmountCellModel(EntityProperty<double?> requestProperty, object type, object id, IEntityRepository repository, INavigationService navigationService, ILocale locale, Page page) : base(requestProperty, page)
        {
            _type = type;
            _id = id;
            _locale = locale;
            _amountProperty = requestProperty;
            _currencyProperty = requestProperty.RelatedProperty;
            _repository = repository;
            _navigationService = navigationService;
            Caption = requestProperty.Caption;
            IsEnabled = !requestProperty.HasNoRights && !requestProperty.IsReadOnly;
            // The separator shown between the two entries comes from the locale resolved from the
            // container, while parsing in this class always joins and reads with ".".
            var culturelInfo = IoC.Container.Resolve<ILocale>().GetLocale();
            DecimalSeparator = culturelInfo.NumberFormat.CurrencyDecimalSeparator;
            // Runs after all fields are assigned because it reads both properties and its setters
            // write back through _amountProperty.
            SetDisplayValues();
            GoToDecimalsCommand = new Command(HandleGoToDecimals);
            CurrencyCommand = new Command(HandleCurrencyCommand);
            // Fires when an entry loses focus and normalises the decimal digits.
            UnFocusedCommand = new Command(CorrectDecimals);

        }
        protected override string GetFocusFieldName()
        {
            // These names are looked up in the cell's view, so they must match the names of the
            // two entries.
            return FocusFieldAmount ? "AmountText" : "DecimalsText";
        }

        public override void OnCellAppearing()
        {
            base.OnCellAppearing();
            // Each appearance puts focus back on the whole-number entry.
            FocusFieldAmount = true;
            SetFocus();
        }
        public string AmountValue
        {
            get
            {
                return _text;
            }
            set
            {
                // Equal text is ignored, so re-setting the same value does not reparse or write to
                // the property.
                if (!value.Equals(_text))
                {
                    // A typed separator is not kept: focus jumps to the decimals entry and the
                    // previous text comes back.
                    if (value.Contains(".") || value.Contains(","))
                    {
                        FocusFieldAmount = false;
                        SetFocus();
                        value = _oldText;
                    }
                    _text = Regex.Replace(value, "[^0-9\\-]", "");
                    OnPropertyChanged(nameof(AmountValue));

                    // Minus signs are gathered into one leading sign, e.g. "5-3" becomes "-53" and
                    // "--7" becomes "-7".
                    if (_text.Contains("-"))
                    {
                        _text = "-" + _text.Replace("-", "");
                        OnPropertyChanged(nameof(AmountValue));
                    }
                    _oldText = _text;
                    // Every accepted change rewrites the property from both parts, using the
                    // current decimals text.
                    SetPropertyValue(_text, _decimalsValue);
                }
            }
        }
        private string _decimalSeparator;
        public string DecimalSeparator
        {
            get => _decimalSeparator;
            set
            {
                if (string.Equals(_decimalSeparator, value, StringComparison.Ordinal))
                    return;

                _decimalSeparator = value;
                OnPropertyChanged();
            }
        }
        public string DecimalsValue
        {
            get
            {
                return _decimalsValue;
            }
            set
            {
                if (!value.Equals(_decimalsValue))
                {
                    // A separator typed here sends focus back to the whole-number entry and
                    // restores the previous digits.
                    if (value.Contains(".") || value.Contains(","))
                    {
                        FocusFieldAmount = true;
                        SetFocus();
                        value = _oldDecimals;
                    }
                    // Only digits survive, so the decimal part never carries a sign; the sign
                    // lives in the whole part.
                    _decimalsValue = Regex.Replace(value, "[^0-9]", "");
                    OnPropertyChanged(nameof(DecimalsValue));
                    _oldDecimals = _decimalsValue;
                    SetPropertyValue(_text, _decimalsValue);
                }
            }
        }

        private bool _isFocusingDecimals;
        public bool IsFocusingDecimals
        {
            get => _isFocusingDecimals;
            set
            {
                if (_isFocusingDecimals == value) return;
                _isFocusingDecimals = value;
                OnPropertyChanged();
            }
        }

        private string _currencyValue;
        public string CurrencyValue
        {
            get => _currencyValue;
            set
            {
                if (string.Equals(_currencyValue, value, StringComparison.Ordinal)) return;
                _currencyValue = value;
                OnPropertyChanged();
            }
        }

        private ICommand unFocusedCommand;
        public ICommand UnFocusedCommand
        {
            get => unFocusedCommand;
            set
            {
                if (object.Equals(unFocusedCommand, value)) return;
                unFocusedCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand goToDecimalsCommand;
        public ICommand GoToDecimalsCommand
        {
            get => goToDecimalsCommand;
            set
            {
                if (object.Equals(goToDecimalsCommand, value)) return;
                goToDecimalsCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand currencyCommand;
        public ICommand CurrencyCommand
        {
            get => currencyCommand;
            set
            {
                if (object.Equals(currencyCommand, value)) return;
                currencyCommand = value;
                OnPropertyChanged();
            }
        }

        private void CorrectDecimals()
        {
            // While the decimals entry still has focus the digits are left alone. Without a page
            // the lookup yields null and normalisation goes ahead.
            var focusedElement = GetElementByName("DecimalsText") as BorderlessEntry;
            if (focusedElement != null && focusedElement.IsFocused)
                return;
            // Empty decimals stay empty only when the amount is empty too; otherwise they become
            // "00", so 7 shows as 7 and 00.
            if (string.IsNullOrEmpty(DecimalsValue))
            {
                if (string.IsNullOrEmpty(AmountValue))
                {
                    DecimalsValue = string.Empty;
                    return;
                }
                DecimalsValue = "00";
            }
            else if (DecimalsValue.Length > 2)
            {
                // Extra digits are cut, not rounded: "567" becomes "56".
                DecimalsValue = DecimalsValue.Substring(0, 2);
            }
            else if (DecimalsValue.Length == 1)
            {
                // A single digit is padded, so "5" becomes "50".
                DecimalsValue += "0";
            }
        }
        private void HandleCurrencyCommand()
        {
            // Without a repository and a currency property the command does nothing.
            if (_repository != null && _currencyProperty != null)
            {
                _requestBrowser = new EntityBrowserViewModel(_repository, _currencyProperty, _type, _id);
                // The browser reports the picked currency through the handler inherited from the
                // base cell model.
                _requestBrowser.OnValueChanged = OnValueChanged;
                _navigationService.ShowPopUp<IEntityBrowserViewModel>(_requestBrowser);
            }
        }
        private void HandleGoToDecimals()
        {
            FocusFieldAmount = false;
            SetFocus();
        }

        private void SetDisplayValues()
        {
            Caption = _amountProperty.Caption;

            // A fixed "." separator makes the split below independent of the device culture.
            var numberFormatInfo = new NumberFormatInfo()
            {
                NumberDecimalSeparator = ".",
                CurrencyDecimalSeparator = ".",
                PercentDecimalSeparator = ".",
            };
            if (_amountProperty.Value != null)
            {
                var convertedValue = _amountProperty.Value.Value;
                // Example: 12.5 gives "12.5", split into "12" and "5"; CorrectDecimals later turns
                // "5" into "50".
                string[] separatedValues = convertedValue.ToString(numberFormatInfo).Split('.');
                AmountValue = separatedValues[0];
                // A whole number has no "." part, so its decimals start empty.
                DecimalsValue = separatedValues.Length > 1 ? separatedValues[1] : string.Empty;

                if (string.IsNullOrWhiteSpace(AmountValue))
                {
                    AmountValue = string.Empty;
                }
            }
            else
            {
                AmountValue = string.Empty;
                DecimalsValue = string.Empty;
               
            }
           
            // Pads or cuts the loaded decimals, e.g. "5" to "50", which writes the property again
            // through the decimals setter.
            CorrectDecimals();
            // Null when there is no related currency property.
            CurrencyValue = _currencyProperty?.BrowserDisplayValue;
        }

        private void SetPropertyValue(string amountText, string decimalText)
        {
            if (string.IsNullOrWhiteSpace(amountText))
            {
                amountText = string.Empty;
            }
            if (string.IsNullOrWhiteSpace(decimalText))
            {
                decimalText = string.Empty;
            }
            // Example: "-3" and "25" give "-3.25", parsed to -3.25. With both parts empty the text
            // is just ".", which does not parse, so the property becomes null.
            var result = ConvertToDouble(amountText + "." + decimalText);
            var resultValue = result ?? 0;
            if (result != null)
            {
                _amountProperty.Value = Convert.ToDouble(resultValue);
            }
            else
            {
                _amountProperty.Value = null;
            }

            // Drops one leading zero from a nonzero amount. The AmountValue setter calls back
            // here, so "007" becomes "07" and then "7". For amount "0" with decimals "50", the
            // amount text becomes empty while the value stays 0.5.
            if (AmountValue.StartsWith("0", StringComparison.CurrentCultureIgnoreCase) && resultValue != 0)
            {
                AmountValue = AmountValue.Substring(1);
            }
        }
        private double? ConvertToDouble(string text)
        {
            var numberFormatInfo = new NumberFormatInfo()
            {
                NumberDecimalSeparator = ".",
                CurrencyDecimalSeparator = ".",
                PercentDecimalSeparator = ".",
            };

            // Parsing as decimal first and converting afterward keeps "." as the only accepted
            // separator.
            if (decimal.TryParse(text, NumberStyles.Any, numberFormatInfo, out var returnValue))
                return Convert.ToDouble(returnValue);

            return null;
        }

        /// <summary>
        /// Rebuilds every display text from the property's current value.
        /// </summary>
        public override void Refresh()
        {
            SetDisplayValues();
        }
    }
}
