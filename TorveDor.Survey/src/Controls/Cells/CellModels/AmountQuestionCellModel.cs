/*
 * Edits a numeric survey answer as text. The constructor loads AnswerAmount from the question, and
 * SetDisplayValues turns it into locale-formatted Text. Each change to Text reparses the string
 * and updates AnswerAmount. ApplyChanges runs ConvertToFloat, which normalizes separators and
 * rejects more than two decimals by restoring the last accepted text. It then writes the result
 * into the question item that IsAnswered reads.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Survey.Controls.Cells.CellViews;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;

namespace TorveDor.Survey.Controls.Cells.CellModels
{

    public class AmountQuestionCellModel : BaseSurveyCellModel<AmountQuestionCell>
    {
        #region Constructor

        /// <summary>
        /// Last text that ConvertToFloat accepted; it is the fallback for input with too many
        /// decimals or input that cannot be parsed.
        /// </summary>
        private string _oldTextValue;
        private string _text;
        private bool _acceptsDecimalSeparator;


        public AmountQuestionCellModel(SurveyQuestion question, ISurveyRepository surveyRepository, INavigationService navigationService, float? answer):
            base(question, surveyRepository, navigationService)
        {
            // Must be set before SetDisplayValues, which reads it to build Text.
            AnswerAmount = question.AnswerAmount;

            Caption = "";
            IsEnabled = true;

            SetDisplayValues();

            AcceptsDecimalSeparator = true;
        }

        #endregion

        /// <summary>
        /// Names the element that the base class's SetFocus and GetElementByName look up in the
        /// view cell.
        /// </summary>
        protected override string GetFocusFieldName()
        {
            return "AnswerAmount";
        }

        #region Properties

        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                    return;

                // This parse uses the current culture. Empty or unparsable text goes to the else
                // branch and sets AnswerAmount to null.
                float floatValue = 0;

                if (!string.IsNullOrEmpty(value) && float.TryParse(value, out floatValue))
                {
                    if (!value.Equals(_text))
                    {
                        _text = value;
                        Update(nameof(Text));

                        // We need two update statements to make sure the value is updated completely (PropertyChanged doesn't fire when we define two identical values AnswerAmount = floatValue;)
                        AnswerAmount = 0;
                        AnswerAmount = floatValue;
                    }
                }
                else
                {
                    _text = value;
                    Update(nameof(Text));
                    AnswerAmount = null;
                }
            }
        }

        public bool AcceptsDecimalSeparator
        {
            get { return _acceptsDecimalSeparator; }
            set
            {
                if (_acceptsDecimalSeparator == value)
                    return;

                _acceptsDecimalSeparator = value;
                Update(nameof(AcceptsDecimalSeparator));
            }
        }

        #endregion

        #region Helper methods

        private void SetDisplayValues()
        {
            if (AnswerAmount != null)
            {
                var culture = IoC.Container.Resolve<ILocale>().GetLocale();
                // Example: 12.5 formats as "12.5" with the invariant culture and becomes "12,5"
                // for a locale whose decimal separator is a comma. Assigning Text runs its setter,
                // which reparses the value.
                Text = AnswerAmount.Value.ToString("R", CultureInfo.InvariantCulture).Replace(".", culture.NumberFormat.NumberDecimalSeparator); //R = Round-trip specifier for Floats
            }
            else
                Text = string.Empty;
           
                AcceptsDecimalSeparator = true;
        }

        /// <summary>
        /// Returns the amount for text, or null when the text is empty or no valid value can be
        /// recovered. It writes the normalized text back to Text and _oldTextValue.
        /// </summary>
        private float? ConvertToFloat(string text)
        {
            var culture  = IoC.Container.Resolve<ILocale>().GetLocale();

            var textString = text;

            //get the decimal seperator if there is one
            if (!string.IsNullOrEmpty(text))
            {
                // Every comma and dot becomes the locale's decimal separator, so "3.75" reads as
                // "3,75" under a comma locale.
                var regex = new Regex("[,.]");
                textString = regex.Replace(text, culture.NumberFormat.NumberDecimalSeparator);
            }

            //convert to amount
            if (!string.IsNullOrEmpty(textString))
            {
                if (decimal.TryParse(textString, NumberStyles.Any,culture.NumberFormat, out var amount))
                {
                   
                    if (AcceptsDecimalSeparator)
                    {
                        // True when there is a third or later decimal: 3.755 gives 375.5 against a
                        // floor of 375, while 3.75 gives 375 on both sides. With no earlier text
                        // to fall back to, the longer value is kept.
                        if ((amount * 100) != Math.Floor(amount*100))
                        {
                            //more than two decimals are not accepted
                            if (!string.IsNullOrWhiteSpace(_oldTextValue))
                            {
                                textString = _oldTextValue;
                                amount = Convert.ToDecimal(_oldTextValue, culture.NumberFormat);
                            }
                        }
                    }
                    else
                    {
                        // The parsed amount is written back in the locale's own format.
                        textString = amount.ToString(culture);
                    }
                }
                else
                {
                    // Unparsable input falls back to the last accepted text. If there is none,
                    // Text becomes null and no amount is returned.
                    textString = _oldTextValue;
                    if (!decimal.TryParse(_oldTextValue, NumberStyles.Any, culture.NumberFormat, out amount))
                    {
                        Text = textString;
                        return null;
                    }
                }

                Text = textString;
                _oldTextValue = textString;

                // The decimal is narrowed to float, which may not keep every digit of the decimal.
                return (float)amount;
            }


            // Empty input resets both Text and the fallback to an empty string and yields no
            // amount.
            textString = string.Empty;
            Text = textString;
            _oldTextValue = textString;

            return null;
        }

        public override void Refresh()
        {
            SetDisplayValues();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Reads the question item, so it reflects the last ApplyChanges rather than unsaved Text.
        /// </summary>
        public override bool IsAnswered => _surveyQAItem.AnswerAmount != null;

        public override void ApplyChanges()
        {
            _surveyQAItem.AnswerAmount = ConvertToFloat(Text);
        }

        #endregion
    }
}
