/*
 * Edits an int or double property as text and keeps the text and the typed value in step. Setting
 * Text passes it through ConvertToDouble, which normalises the separator, restores the last
 * accepted text for input it rejects, and writes the cleaned text back to Text. SetPropertyValue
 * then stores the number, rounding it for ints and redrawing on overflow. SetDisplayValues works
 * the other way: it formats the property's value into Text, which feeds it back through the same
 * path. Any data type other than int or double throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.Controls.CellViews;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.CellModels
{
    public class NumericCellModel : BaseEntityCellModel<NumericCell>
    {
        /// <summary>
        /// The last accepted text with spaces removed, used to undo input that fails to parse or
        /// has too many decimals.
        /// </summary>
        private string _oldTextValue;
        private readonly EntityProperty _property;
        private string _text;

        public NumericCellModel(IEntityProperty property)
            : base(property, null)
        {
            _property = property as EntityProperty;
            Caption = property.Caption;
            IsEnabled = !property.HasNoRights && !property.IsReadOnly;
            SetDisplayValues();
            AcceptsDecimalSeparator = property.DataType.Equals(DataType.Double);
        }

        public string Text
        {
            get => _text;
            set
            {
                // ConvertToDouble assigns Text again, and this equality check ends that re-entry
                // once the text stops changing.
                if (!value.Equals(_text))
                {
                    _text = value;
                    OnPropertyChanged(nameof(Text));
                    SetPropertyValue(_text);
                }
            }
        }

        private bool _acceptsDecimalSeparator;

        public bool AcceptsDecimalSeparator
        {
            get => _acceptsDecimalSeparator;
            set
            {
                if (_acceptsDecimalSeparator == value)
                    return;
                _acceptsDecimalSeparator = value;
                OnPropertyChanged();
            }
        }

        private void SetDisplayValues()
        {
            switch (_property.DataType)
            {
                case DataType.Int:
                    var val = ((EntityProperty<int?>) _property).Value;
                    if (val != null)
                    {
                        Text = val.Value.ToString();
                    }else Text = string.Empty;
                    break;
                case DataType.Double:
                    var dVal = ((EntityProperty<double?>) _property).Value;
                    if (dVal != null)
                    {
                        var locale = IoC.Container.Resolve<ILocale>().GetLocale();
                        // Formats invariantly and swaps the point for the locale's separator, so
                        // 2.5 under a comma locale shows as "2,5".
                        Text = dVal.Value.ToString(CultureInfo.InvariantCulture).Replace(".", locale.NumberFormat.NumberDecimalSeparator);
                    }else Text = string.Empty;
                    AcceptsDecimalSeparator = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private double? ConvertToDouble(string text)
        {
            var locale = IoC.Container.Resolve<ILocale>().GetLocale();
            // A comma and a point both count as the decimal separator whatever the locale: under a
            // comma locale "1.5" becomes "1,5" and parses as 1.5.
            var regex = new Regex("[,.]");
            var newText = regex.Replace(text, locale.NumberFormat.NumberDecimalSeparator);
            
            if (!string.IsNullOrEmpty(newText))
            {
                var parsed = decimal.TryParse(newText,
                    NumberStyles.Any,
                    locale.NumberFormat,
                    out var result);

                if (parsed)
                {
                    if (AcceptsDecimalSeparator)
                    {
                        // Doubles keep at most two decimals. "1,25" gives 125 and is accepted,
                        // while "1,234" gives 123.4 and the previous text is restored.
                        var hundredfold = result * 100;
                        if (hundredfold != Math.Floor(hundredfold))
                        {
                            newText = _oldTextValue;
                            if (!string.IsNullOrEmpty(_oldTextValue))
                            {
                                decimal.TryParse(_oldTextValue,
                                    NumberStyles.Any,
                                    locale.NumberFormat,
                                    out result);
                                newText = result.ToString(locale);
                            }
                        }
                    }
                    else
                    {
                        // For ints the text is rewritten from the parsed number in the locale's
                        // format.
                        newText = result.ToString(locale);
                    }
                }
                else if(!string.IsNullOrEmpty(_oldTextValue))
                {
                    newText = _oldTextValue;

                    decimal.TryParse(_oldTextValue,
                        NumberStyles.Any,
                        locale.NumberFormat,
                        out result);
                }

                Text = newText;
                _oldTextValue = newText?.Replace(" ", "");
                if (string.IsNullOrEmpty(newText))
                    return null;
                return new double?((double)result);
            }
            // Empty input clears the text and the remembered value and returns null, which empties
            // the property.
            newText = string.Empty;
            Text = newText;
            _oldTextValue = newText?.Replace(" ", "");
            return null;
        }

        private void SetPropertyValue(string text)
        {
            var value = ConvertToDouble(text);
            switch (_property.DataType)
            {
                case DataType.Int:
                    if (value.HasValue)
                    {
                        // Convert.ToInt32 rounds a fractional value to the nearest integer, halves
                        // to even, and throws for numbers outside the int range.
                        try
                        {
                            ((EntityProperty<int?>) _property).Value = new int?(Convert.ToInt32(value.Value));
                        }
                        catch (OverflowException)
                        {
                            // On overflow the property keeps its old value and the text is redrawn
                            // from it, discarding the entry.
                            SetDisplayValues();
                        }
                    }
                    else
                    {
                        ((EntityProperty<int?>) _property).Value = null;
                    }

                    break;
                case DataType.Double:
                    ((EntityProperty<double?>) _property).Value = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void Refresh()
        {
            SetDisplayValues();
        }
    }
}
