/*
 * Edits a nullable decimal amount through two text fields, whole units and decimals, and writes
 * each edit back to the bound request property. Each field's setter cleans its input, rejoins both
 * parts with "." and parses them without regard to culture, so the shown separator is display
 * only. Typing "." or "," in one field moves focus to the other and drops the keystroke. Losing
 * focus pads or cuts the decimals to two digits. A command opens a browser for the linked currency
 * property.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Input;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xamarin.Forms;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    public class AmountCellModel : BaseRequestCellModel<AmountCell>
    {
        /// <summary>
        /// Holds the bound amount; SetPropertyValue rewrites its Value after every accepted edit of
        /// either field.
        /// </summary>
        private readonly RequestProperty<double?> _amountProperty;
        /// <summary>
        /// Comes from RelatedProperty of the amount property and can be null; the currency command
        /// then does nothing and CurrencyValue stays null.
        /// </summary>
        private readonly IRequestProperty _currencyProperty;
        private readonly Models.Request _currentRequest;
        private readonly IRequestRepository _requestRepository;
        private readonly INavigationService _navigationService;
        private readonly ILocale _locale;
        private RequestBrowserViewModel _requestBrowser;

        /// <summary>
        /// Picks which field GetFocusFieldName names. Each SetFocus call in this class comes after
        /// setting this flag.
        /// </summary>
        private bool FocusFieldAmount = false;

        private string _text;
        private string _oldText;
        private string _oldDecimals;
        private string _decimalsValue;

        private string _decimalSeparator;
        private bool _isFocusingDecimals;
        private string _currencyValue;
        private ICommand _unFocusedCommand;
        private ICommand _goToDecimalsCommand;
        private ICommand _currencyCommand;

        #region Constructor

        public AmountCellModel(RequestProperty<double?> requestProperty, Models.Request currentRequest, IRequestRepository requestRepository, INavigationService navigationService, ILocale locale) : this(requestProperty, currentRequest, requestRepository, navigationService, locale, null)
        {
        }

        public AmountCellModel(RequestProperty<double?> requestProperty, Models.Request currentRequest, IRequestRepository requestRepository, INavigationService navigationService, ILocale locale, Page page) : base(requestProperty, page)
        {
            _locale = locale;
            _amountProperty = requestProperty;
            _currencyProperty = requestProperty.RelatedProperty;
            _currentRequest = currentRequest;
            _requestRepository = requestRepository;
            _navigationService = navigationService;
            
            Caption = requestProperty.Caption;
            
            // The fields can be edited only when the user has rights and the property is not
            // read-only.
            IsEnabled = !requestProperty.HasNoRights && !requestProperty.IsReadOnly;

            // The locale is resolved from the container here, not taken from the locale argument.
            // Its currency separator is used only for display.
            var currentCulture = IoC.Container.Resolve<ILocale>().GetLocale();
            DecimalSeparator = currentCulture.NumberFormat.CurrencyDecimalSeparator;

            // This must run before the commands are created, because it already fills both fields
            // and writes the property back through the setters.
            SetDisplayValues();

            GoToDecimalsCommand = new Command(HandleGoToDecimals);
            CurrencyCommand = new Command(HandleCurrencyCommand);

            UnFocusedCommand = new Command(CorrectDecimals);
        }

        protected override string GetFocusFieldName()
        {
            if (FocusFieldAmount)
            {
                return "AmountText";
            }

            return "DecimalsText";
        }

        /// <summary>
        /// Focus goes to the whole-units field each time the cell appears.
        /// </summary>
        public override void OnCellAppearing()
        {
            base.OnCellAppearing();
            FocusFieldAmount = true;
            SetFocus();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Whole-units text, kept as an optional leading minus followed by digits only.
        /// </summary>
        public string AmountValue
        {
            get
            {
                return _text;
            }
            set
            {
                if (!value.Equals(_text))
                {
                    // A separator means the user wants to move to the decimals. Focus moves there,
                    // and the text from before this keystroke is restored.
                    if (value.Contains(".") || value.Contains(","))
                    {
                        FocusFieldAmount = false;
                        SetFocus();
                        value = _oldText;
                    }

                    // Removes everything except digits and minus signs. For example, "1a2-3"
                    // becomes "12-3".
                    _text = Regex.Replace(value, "[^0-9\\-]", "");
                    OnPropertyChanged(nameof(AmountValue));

                    if (_text.Contains("-"))
                    {
                        // Gathers every minus sign into one leading minus. "12-3" becomes "-123".
                        _text = "-" + _text.Replace("-", "");
                        OnPropertyChanged(nameof(AmountValue));
                    }

                    _oldText = _text;
                    SetPropertyValue(_text, _decimalsValue);
                }
            }
        }

        public string DecimalSeparator
        {
            get { return _decimalSeparator; }
            set
            {
                if (string.Equals(_decimalSeparator, value, StringComparison.Ordinal))
                {
                    return;
                }
                _decimalSeparator = value;
                OnPropertyChanged(nameof(DecimalSeparator));
            }
        }

        /// <summary>
        /// Decimals text, holding digits only and no sign. It is not cut to length here;
        /// CorrectDecimals does that on unfocus.
        /// </summary>
        public string DecimalsValue
        {
            get { return _decimalsValue; }
            set
            {
                if (!value.Equals(_decimalsValue))
                {
                    // Same rule as in AmountValue, in the other direction: a separator sends focus
                    // back to the whole-units field and keeps the earlier decimals.
                    if (value.Contains(".") || value.Contains(","))
                    {
                        FocusFieldAmount = true;
                        SetFocus();
                        value = _oldDecimals;
                    }

                    _decimalsValue = Regex.Replace(value, "[^0-9]", "");
                    OnPropertyChanged(nameof(DecimalsValue));
                    _oldDecimals = _decimalsValue;
                    SetPropertyValue(_text, _decimalsValue);
                }
            }
        }

        public bool IsFocusingDecimals
        {
            get { return _isFocusingDecimals; }
            set
            {
                if (_isFocusingDecimals == value)
                {
                    return;
                }
                _isFocusingDecimals = value;
                OnPropertyChanged(nameof(IsFocusingDecimals));
            }
        }

        public string CurrencyValue
        {
            get { return _currencyValue; }
            set
            {
                if (string.Equals(_currencyValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                _currencyValue = value;
                OnPropertyChanged(nameof(CurrencyValue));
            }
        }

        public ICommand UnFocusedCommand
        {
            get { return _unFocusedCommand; }
            set
            {
                if (Equals(_unFocusedCommand, value))
                {
                    return;
                }
                _unFocusedCommand = value;
                OnPropertyChanged(nameof(UnFocusedCommand));
            }
        }

        public ICommand GoToDecimalsCommand
        {
            get { return _goToDecimalsCommand; }
            set
            {
                if (Equals(_goToDecimalsCommand, value))
                {
                    return;
                }
                _goToDecimalsCommand = value;
                OnPropertyChanged(nameof(GoToDecimalsCommand));
            }
        }

        public ICommand CurrencyCommand
        {
            get { return _currencyCommand; }
            set
            {
                if (Equals(_currencyCommand, value))
                {
                    return;
                }
                _currencyCommand = value;
                OnPropertyChanged(nameof(CurrencyCommand));
            }
        }

        #endregion

        #region Private methods

        private void CorrectDecimals()
        {
            // Does nothing while the decimals entry still has focus, so the text is not padded or
            // cut in the middle of typing.
            var view = GetElementByName("DecimalsText") as BorderlessEntry;
            
            if (view != null && view.IsFocused)
                return;

            // Empty decimals become "00" when there is an amount, so "12" reads as "12.00". They
            // stay empty when both fields are empty.
            if (string.IsNullOrEmpty(DecimalsValue))
            {
                if (string.IsNullOrEmpty(AmountValue))
                {
                    DecimalsValue = string.Empty;
                }
                else
                {
                    DecimalsValue = "00";
                }

                return;
            }
            // Extra digits are cut, not rounded. "567" becomes "56".
            if (DecimalsValue.Length > 2)
            {
                DecimalsValue = DecimalsValue.Substring(0, 2);
                return;
            }

            // One digit is read as tenths. "5" becomes "50", the same value as 0.5.
            if (DecimalsValue.Length == 1)
            {
                DecimalsValue = DecimalsValue + "0" ;
            }
        }

        private void HandleCurrencyCommand()
        {
            if (_requestRepository == null || _currencyProperty == null) return;
            // The browser edits the currency property and reports changes through OnValueChanged.
            // It is kept in a field for as long as the popup is open.
            _requestBrowser = new RequestBrowserViewModel(_requestRepository, _currencyProperty) {OnValueChanged = OnValueChanged, CurrentRequest = _currentRequest};
            _navigationService.ShowPopUp<IRequestBrowserViewModel>(_requestBrowser, null, true);
        }

        private void HandleGoToDecimals()
        {
            FocusFieldAmount = false;
            SetFocus();
        }

        private void SetDisplayValues()
        {
            Caption = _amountProperty.Caption;

            // Uses a fixed "." separator so the split below does not depend on the device culture.
            var format = new NumberFormatInfo();
            format.NumberDecimalSeparator = ".";
            format.CurrencyDecimalSeparator = ".";
            format.PercentDecimalSeparator = ".";

            if (_amountProperty.Value.HasValue)
            {

                // Splits the formatted number into whole part and fraction. 12.5 gives "12" and
                // "5", and CorrectDecimals later makes the fraction "50". -3.25 gives "-3" and
                // "25".
                var values = _amountProperty.Value.Value.ToString(format).Split('.');
                // Setting the whole part first writes the property as "12." (12) until the
                // decimals are set, after which it is 12.5 again.
                AmountValue = values[0];
                DecimalsValue = values.Length > 1 ? values[1] : string.Empty;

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

            CorrectDecimals();
            CurrencyValue = _currencyProperty?.BrowserDisplayValue;


        }

        /// <summary>
        /// Rebuilds the numeric value from both fields and stores it. The result is null when the
        /// parse fails.
        /// </summary>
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

            // Always joins with ".", matching the fixed-format parse in ConvertToDouble. "12" and
            // "50" give "12.50", which becomes 12.5.
            var combined = amountText + "." + decimalText;
            var value = ConvertToDouble(combined);
            if (value.HasValue)
            {
                _amountProperty.Value = Convert.ToDouble(value.Value);
            }
            else
            {
                _amountProperty.Value = null;
            }

            // Drops one leading zero once the value is not zero. Amount "07" with decimals "50"
            // parses to 7.5, and the text becomes "7". This assignment runs the AmountValue setter
            // again.
            if (AmountValue.StartsWith("0", StringComparison.CurrentCultureIgnoreCase) && value.GetValueOrDefault() != 0)
            {
                AmountValue = AmountValue.Substring(1, AmountValue.Length - 1);
            }
        }

        private double? ConvertToDouble(string text)
        {
            var format = new NumberFormatInfo();
            format.NumberDecimalSeparator = ".";
            format.CurrencyDecimalSeparator = ".";
            format.PercentDecimalSeparator = ".";

            decimal value;
            // NumberStyles.Any permits a sign, spaces and the fixed "." separator. Parsing goes
            // through decimal first and is then cast to double.
            if (decimal.TryParse(text, NumberStyles.Any, format, out value))
            {

                return (double)value;
            }

            return null;
        }
        #endregion

       /// <summary>
       /// Re-reads the property and rebuilds both fields and the currency text from it.
       /// </summary>
       public override void Refresh()
       {
            SetDisplayValues();
       }

    }
}
