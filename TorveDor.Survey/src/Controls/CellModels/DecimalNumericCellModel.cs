/*
 * Edits a decimal amount answer through two text fields, a whole-number part and a fractional
 * part, and keeps a nullable double in step with them. Each setter cleans its input, rejects a
 * typed '.' or ',' by restoring the last accepted text, and then calls SetPropertyValue, which
 * joins both parts with '.', parses them and updates _answer. SetDisplayValues goes the other way,
 * splitting _answer into the two fields, and CorrectDecimals pads or cuts the fraction to two
 * digits when focus leaves it. ApplyChanges is the only step that writes _answer back to the
 * question.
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
using TorveDor.Survey.Controls.CellViews;
using TorveDor.Survey.Controls.Cells.CellModels;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using Xamarin.Forms;

namespace TorveDor.Survey.Controls.CellModels
{
    public class DecimalNumericCellModel : BaseSurveyCellModel<DecimalNumericCell>
    {
        /// <summary>
        /// Working value of the answer, rounded to two places when loaded and recomputed from the
        /// two fields on every edit.
        /// </summary>
        private double? _answer;
        /// <summary>
        /// Set before each SetFocus call: false when the amount field rejects a separator or the
        /// user asks for the decimals, true when the decimals field rejects one.
        /// </summary>
        private bool FocusFieldAmount;
        private string _text;
        /// <summary>
        /// _oldText and _oldDecimals hold the last accepted, cleaned text of each field, which is
        /// restored when a separator is typed.
        /// </summary>
        private string _oldText;
        private string _oldDecimals;
        private string _decimalsValue;

        public DecimalNumericCellModel(SurveyQuestion question, ISurveyRepository surveyRepository, INavigationService navigationService, float? answer) : base(question, surveyRepository,
            navigationService)
        {
            // The stored float is widened to double and rounded to two places, e.g. 3.14159 loads
            // as 3.14.
            _answer = question.AnswerAmount != null ? Math.Round(Convert.ToDouble(question.AnswerAmount), 2) : (double?)null; 
            
            var locale = IoC.Container.Resolve<ILocale>().GetLocale();
            // The device's currency separator is exposed for display only; parsing in this class
            // always uses '.'.
            DecimalSeparator = locale.NumberFormat.CurrencyDecimalSeparator;
            GoToDecimalsCommand = new Command(HandleGoToDecimals);
            UnFocusedCommand = new Command(CorrectDecimals);
            
            // Runs after the commands and separator are set and fills both fields from _answer.
            SetDisplayValues();
        }

        public string AmountValue
        {
            get { return _text; }
            set
            {
                if (!value.Equals(_text))
                {
                    // A separator in the whole-number field is not kept: the text reverts to the
                    // last accepted value, so typing '12.' after '12' leaves '12'.
                    if (value.Contains(".") || value.Contains(","))
                    {
                        FocusFieldAmount = false;
                        SetFocus();
                        value = _oldText;
                    }
                    
                    //only numbers and - are allowed, only - if it is placed as first character
                    _text = Regex.Replace(value, "[^0-9\\-]", "");
                    RaisePropertyChanged();

                    // All minus signs are gathered into one leading sign, e.g. '12-3' becomes
                    // '-123' and '--5' becomes '-5'.
                    if (_text.Contains("-"))
                    {
                        _text = string.Concat("-", _text.Replace("-", ""));
                        RaisePropertyChanged();
                    }

                    // Stored only after cleaning, so a later rejected separator restores this
                    // cleaned text.
                    _oldText = _text;
                    // Recomputes _answer from both fields; this can strip a leading zero and so
                    // re-enter this setter.
                    SetPropertyValue(_text, _decimalsValue);
                }

            }
        }
        
        private string _decimalSeparator;
        public string DecimalSeparator {
            get {
                return _decimalSeparator;
            }
            set {
                if (string.Equals(_decimalSeparator, value, StringComparison.Ordinal))
                {
                    return;
                }
                _decimalSeparator = value;
                RaisePropertyChanged();
            }
        }
        
        public string DecimalsValue
        {
            get { return _decimalsValue; }
            set
            {
                if (!value.Equals(_decimalsValue))
                {
                    // Same rejection as the amount field, but the focus flag is set to true.
                    if (value.Contains(".") || value.Contains(","))
                    {
                        FocusFieldAmount = true;
                        SetFocus();
                        value = _oldDecimals;
                    }
                    
                    // Digits only; a minus sign belongs in the amount field.
                    _decimalsValue = Regex.Replace(value, "[^0-9]", "");
                    RaisePropertyChanged();
                    _oldDecimals = _decimalsValue;
                    SetPropertyValue(_text, _decimalsValue);
                }

            }
        }

        private bool _isFocusingDecimals;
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
                RaisePropertyChanged();
            }
        }
        
        private string _currencyValue;
        public string CurrencyValue {
            get {
                return _currencyValue;
            }
            set {
                if (string.Equals(_currencyValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                _currencyValue = value;
                RaisePropertyChanged();
            }
        }

        private ICommand _unFocusedCommand;
        public ICommand UnFocusedCommand {
            get {
                return _unFocusedCommand;
            }
            set {
                if (Equals(_unFocusedCommand, value))
                {
                    return;
                }
                _unFocusedCommand = value;
                RaisePropertyChanged();
            }
        }
        
        private ICommand _goToDecimalsCommand;
        public ICommand GoToDecimalsCommand {
            get {
                return _goToDecimalsCommand;
            }
            set {
                if (Equals(_goToDecimalsCommand, value))
                {
                    return;
                }
                _goToDecimalsCommand = value;
                RaisePropertyChanged();
            }  
        }

        private ICommand _currencyCommand;
        public ICommand CurrencyCommand {
            get {
                return _currencyCommand;
            }
            set {
                if (Equals(_currencyCommand, value))
                {
                    return;
                }
                _currencyCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Runs from UnFocusedCommand and at the end of SetDisplayValues; it returns early while
        /// the element named DecimalsText still has focus, so the fraction is not padded or cut
        /// while being typed. Each assignment below goes through the DecimalsValue setter and
        /// recomputes _answer.
        /// </summary>
        private void CorrectDecimals()
        {   
            BorderlessEntry decimalsText = GetElementByName("DecimalsText") as BorderlessEntry;
            if (decimalsText != null && decimalsText.IsFocused) return;
                
            if (string.IsNullOrEmpty(DecimalsValue))
            {
                // With both fields empty the answer stays blank instead of becoming 0.00.
                if (string.IsNullOrEmpty(AmountValue))
                {
                    DecimalsValue = string.Empty;
                    return;
                }
                // An amount without a fraction gets '00', so '12' shows as 12.00.
                DecimalsValue = "00";
            }
            else
            {
                if (DecimalsValue.Length > 2)
                {
                    // Extra digits are cut, not rounded: '456' becomes '45'.
                    DecimalsValue = DecimalsValue.Substring(0,2);
                }
                else if (DecimalsValue.Length == 1)
                {
                    // One digit is read as tenths, so '5' becomes '50' and the value stays 0.5.
                    DecimalsValue += "0";
                }
            }
        }

        private void HandleGoToDecimals()
        {
            FocusFieldAmount = false;
            SetFocus();
        }

        private void SetDisplayValues()
        {
            // A fixed '.' format makes ToString split on '.' whatever the device culture, e.g.
            // 12.5 gives '12' and '5', and CorrectDecimals then turns '5' into '50'.
            var locale =  new NumberFormatInfo();
            locale.NumberDecimalSeparator = ".";
            locale.CurrencyDecimalSeparator = ".";
            locale.PercentDecimalSeparator = ".";
            
            if (_answer.HasValue)
            {
                string[] numberArray = _answer.Value.ToString(locale).Split('.');
                AmountValue = numberArray[0];
                // On the first load _decimalsValue is still null, so a whole number such as 12
                // gets '00' from CorrectDecimals.
                if (numberArray.Length > 1)
                {
                    DecimalsValue = numberArray[1];
                }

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
        }
        
        private void SetPropertyValue(string amountText, string decimalText)
        {
            // Null or blank parts become empty, so an empty amount with '50' parses '.50' as 0.5,
            // while two empty parts give '.', which fails to parse and clears _answer.
            if (string.IsNullOrWhiteSpace(amountText))
            {
                amountText = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(decimalText))
            {
                decimalText = string.Empty;
            }
            
            var parsed = ConvertToDouble(amountText + "." + decimalText);
            var parsedDouble = parsed.GetValueOrDefault();
            if (parsed.HasValue)
            {
                _answer = Convert.ToDouble(parsedDouble);
            }
            else
            {
                _answer = null;
            }

            // Leading zeros are dropped one at a time through the AmountValue setter, which calls
            // back here: '007' becomes '07' and then '7'. A zero value keeps its zero.
            if (AmountValue.StartsWith("0", StringComparison.CurrentCultureIgnoreCase) &&
                parsedDouble != 0.00d)
            {
                AmountValue = AmountValue.Substring(1);
            }
        }
        
        /// <summary>
        /// Parses through decimal with NumberStyles.Any and a '.' separator, then casts to double;
        /// returns null when the text does not parse.
        /// </summary>
        private double? ConvertToDouble (string text)
        {
            var locale =  new NumberFormatInfo();
            locale.NumberDecimalSeparator = ".";
            locale.CurrencyDecimalSeparator = ".";
            locale.PercentDecimalSeparator = ".";
            
            if (Decimal.TryParse(text, NumberStyles.Any, locale, out var parsedDecimal)) 
            {
                return (double) parsedDecimal;
            }

            return null;
        }

        /// <summary>
        /// Reads the stored question value, not _answer, so an edit counts as answered only after
        /// ApplyChanges.
        /// </summary>
        public override bool IsAnswered => _surveyQAItem.AnswerAmount != null;

        public override void Refresh()
        {
            // Rebuilds both fields from _answer, not from the question.
            SetDisplayValues();
        }

        public override void ApplyChanges()
        {
            // Narrowed from double to float when written to the question.
            _surveyQAItem.AnswerAmount = (float?) _answer;
        }
    }
}
