/*
 * Models one numeric field that is filled from a key pad. The number is held as text parts
 * (integer digits, decimal digits, a separator flag and a sign), so partial input such as "12,"
 * can be shown. Each key pad handler edits the parts and raises DisplayValue. SetValue loads a
 * double into the parts, and GetDecimalResult parses them back. Focus marks the field active and
 * calls Focused, so the owner can route key pad input here.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using CyveTix.App.Controls.Views;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// A number typed on the key pad: the digits before and after the decimal separator and the
    /// sign. Tapping it makes it the field the key pad types into.
    /// </summary>
    public class DecimalButtonsViewModel : BaseUserControl<DecimalButtonsView>
    {
        /// <summary>
        /// An empty string means zero; leading zeros are never stored.
        /// </summary>
        private string _integerValue = string.Empty;
        private bool _isNegative;
        private bool _hasSeparator;

        public Action Focused;

        public DecimalButtonsViewModel(string label)
        {
            Label = label;
            FocusCommand = new Command(Focus);
        }

        public string Label { get; }

        public ICommand FocusCommand { get; }

        public bool AllowDecimals { get; set; }

        public bool IsFocused { get; private set; }

        public string DecimalsValue { get; private set; } = string.Empty;

        public string DisplayValue => (_isNegative ? "-" : string.Empty)
            + (_integerValue.Length == 0 ? "0" : _integerValue)
            + (_hasSeparator ? CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + DecimalsValue : string.Empty);

        public void Focus()
        {
            IsFocused = true;
            Focused?.Invoke();
        }

        public void DeFocus()
        {
            IsFocused = false;
        }

        public void SetValue(double input)
        {
            _isNegative = input < 0;
            var text = Math.Abs(input).ToString(CultureInfo.InvariantCulture);
            var parts = text.Split('.');
            // Example: -12.5 gives a negative sign, integer "12" and, when AllowDecimals is set,
            // decimals "5"; without AllowDecimals, the ".5" is dropped. A zero integer part, as in
            // 0.25, is stored empty.
            _integerValue = parts[0] == "0" ? string.Empty : parts[0];
            _hasSeparator = AllowDecimals && parts.Length > 1;
            DecimalsValue = _hasSeparator ? parts[1] : string.Empty;
            OnPropertyChanged(nameof(DisplayValue));
        }

        public double GetDecimalResult()
        {
            // The text is rebuilt with an invariant dot, so parsing does not depend on the display
            // culture.
            var text = (_integerValue.Length == 0 ? "0" : _integerValue) + (DecimalsValue.Length > 0 ? "." + DecimalsValue : string.Empty);
            var value = double.Parse(text, CultureInfo.InvariantCulture);
            return _isNegative ? -value : value;
        }

        public void OnKeyPadKeyTapped(string key)
        {
            // A dot, a comma and the culture's own separator are all accepted; when AllowDecimals
            // is false, the key is ignored.
            if (key == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator || key == "." || key == ",")
            {
                _hasSeparator = AllowDecimals;
            }
            else if (_hasSeparator)
            {
                DecimalsValue += key;
            }
            else if (!(key == "0" && _integerValue.Length == 0))
            {
                _integerValue += key;
            }
            OnPropertyChanged(nameof(DisplayValue));
        }

        public void OnKeypadMinusSignTapped()
        {
            _isNegative = !_isNegative;
            OnPropertyChanged(nameof(DisplayValue));
        }

        public void OnKeyPadBackspaceTapped()
        {
            // Deletes from the right: decimal digits first, then the separator, then integer
            // digits.
            if (DecimalsValue.Length > 0)
            {
                DecimalsValue = DecimalsValue.Substring(0, DecimalsValue.Length - 1);
            }
            else if (_hasSeparator)
            {
                _hasSeparator = false;
            }
            else if (_integerValue.Length > 0)
            {
                _integerValue = _integerValue.Substring(0, _integerValue.Length - 1);
            }
            OnPropertyChanged(nameof(DisplayValue));
        }

        public void OnKeyPadClearTapped()
        {
            _integerValue = string.Empty;
            DecimalsValue = string.Empty;
            _hasSeparator = false;
            _isNegative = false;
            OnPropertyChanged(nameof(DisplayValue));
        }
    }
}
