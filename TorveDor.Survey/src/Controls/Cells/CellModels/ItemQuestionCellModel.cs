/*
 * Builds the model for a survey question answered by picking an item code, optionally with a
 * quantity. The item is chosen in a popup ItemBrowserViewModel that is created lazily from the IoC
 * container. Its ResultTapped handler writes the code and description back into this cell. The
 * quantity is held both as the display string AmountText, which uses the decimal separator of the
 * ILocale culture, and as the float _answerAmount that is parsed back from that text. Refresh
 * fills in a missing description from cached items or a browser lookup, and ApplyChanges writes
 * the code and the normalised amount into the stored question item.
 */
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Survey.Controls.Cells.CellViews;
using TorveDor.Survey.Helpers;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using TorveDor.Survey.ViewModels;
using TorveDor.Survey.Views;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

using CyveTix.App.ViewModels.BaseClasses;

using DryIoc;

using Xamarin.Forms;

namespace TorveDor.Survey.Controls.Cells.CellModels
{
    public class ItemQuestionCellModel : BaseSurveyCellModel<ItemQuestionCell>, IQuestionViewModel
    {
        #region fields

        public EventHandler OnValueCleared;
        private ItemBrowserViewModel _browser;
        private IEnumerable<Item> _allItems;

        /// <summary>
        /// The last amount text that ConvertToFloat accepted. It is restored when new text fails to
        /// parse or has more than two decimals.
        /// </summary>
        private string _oldTextValue;

        /// <summary>
        /// The parsed quantity. Null means no amount, which SetAmountDisplayValues shows as an
        /// empty field.
        /// </summary>
        private float? _answerAmount;
        private string _amountText;

        #endregion

        public ItemQuestionCellModel(SurveyQuestion question, ISurveyRepository surveyRepository, INavigationService navigationService, string answer, float? answeramount)
            : base(question, surveyRepository, navigationService)
        {

            ItemCommand = new Command(HandleItemCommand);

            // The quantity field is shown only when the question asks for an item quantity.
            IsAmountVisible = question.AnswerAddItemQuantity;
            IsEnabled = true;

            ItemCode = answer;
            ItemDescription = question.AnswerTextDescription;
            _answerAmount = answeramount;
            // Has to run after _answerAmount is assigned, because it formats that value into
            // AmountText.
            SetAmountDisplayValues();
            AcceptsDecimalSeparator = true;


            // The placeholder shows while no description is known, for example for a saved code
            // whose description has not been looked up yet.
            ItemPlaceholderVisible = string.IsNullOrWhiteSpace(ItemDescription);
        }
        public Stream BrowserIcon => SvgIconLoader.GetStream(CoreIcons.CalvetroBrowser);
        

        bool _acceptsDecimalSeparator ;
        public bool AcceptsDecimalSeparator
        {
            get => _acceptsDecimalSeparator;
            set
            {
                if (_acceptsDecimalSeparator == value)
                {
                    return;
                }

                _acceptsDecimalSeparator = value;
                OnPropertyChanged(nameof(AcceptsDecimalSeparator));
            }
        }

        public string ItemLabel => Translator.Translate("8702", "Item");

        public string AmountText
        {
            get => _amountText;
            set
            {
                // Each new text replaces the amount. Text that does not parse gives 0 rather than
                // keeping the previous amount.
                if (!value.Equals(_amountText))
                {
                    _amountText = value;
                    OnPropertyChanged(nameof(AmountText));
                    _answerAmount = 0f;
                    
                    var outValue = 0f;
                    // Parsed with the culture from ILocale, matching the displayed text.
                    float.TryParse(_amountText, NumberStyles.Float | NumberStyles.AllowThousands, IoC.Container.Resolve<ILocale>().GetLocale(), out outValue);

                    _answerAmount = outValue;
                } 
            }
        }

        protected override string GetFocusFieldName()
        {
            return "AnswerText";
        }

        string _itemDescription;
        public string ItemDescription
        {
            get => _itemDescription;
            set
            {
                if (string.Equals(_itemDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _itemDescription = value;
                // Bindings on Browser are also re-read whenever the description changes.
                OnPropertyChanged(nameof(Browser));
                OnPropertyChanged(nameof(ItemDescription));
            }
        }

        bool _itemPlaceholderVisible;
        public bool ItemPlaceholderVisible
        {
            get => _itemPlaceholderVisible;
            set
            {
                if (_itemPlaceholderVisible == value)
                {
                    return;
                }

                _itemPlaceholderVisible = value;
                OnPropertyChanged(nameof(ItemPlaceholderVisible));
            }
        }

        bool _stateButtonEnabled;
        public bool StateButtonEnabled
        {
            get => _stateButtonEnabled;
            set
            {
                if(_stateButtonEnabled == value)
                {
                    return;
                }
                _stateButtonEnabled = value;
                OnPropertyChanged(nameof(StateButtonEnabled));
            }
        }

        /// <summary>
        /// saved to reference, to item model instance has to be implement equals (from object) and ==
        /// </summary>
        /// <param name="data">data for browser</param>
        public void CacheItems(IEnumerable<Item> data)
        {
            _allItems = data;
        }

        public ItemBrowserViewModel Browser
        {
            get
            {
                // The browser is resolved and subscribed only once, so each cell attaches its
                // ResultTapped handler a single time.
                if(_browser == null)
                {
                    var browser = IoC.Container.Resolve<IItemBrowserViewModel>();
                    _browser = browser as ItemBrowserViewModel;

                    // A chosen result replaces the code and description, closes the popup, updates
                    // the placeholder, reformats the amount and enables the state button.
                    _browser.ResultTapped += (sender, e) =>
                    {
                        ItemCode = e.Code;
                        ItemDescription = e.Description;
                        (sender as ItemBrowserViewModel).Close(true);
                        ItemPlaceholderVisible = string.IsNullOrWhiteSpace(ItemDescription);
                        SetAmountDisplayValues();
                        StateButtonEnabled = true;
                    };
                }

                return _browser;
            }
        }

        private void HandleItemCommand()
        {
            // Before the popup is shown, the browser receives the question's assortment and the
            // item list stored by CacheItems or CacheCountries.
            Browser.Assortment = _surveyQAItem.AnswerAssortment;

            Browser.SetCachedData(_allItems, this);
            _navigationService.ShowPopUp<IItemBrowserViewModel>(Browser, null, true);
        }

        public void CacheCountries(IEnumerable<Item> data)
        {
            _allItems = data;
        }

        /// <summary>
        /// Formats the value with the invariant culture and then swaps '.' for the locale
        /// separator. For example, 2.5 becomes "2,5" under a comma culture. The AmountText setter
        /// parses that text back, so _answerAmount stays 2.5. A null amount clears the field.
        /// </summary>
        private void SetAmountDisplayValues()
        {
            if (_answerAmount != null)
            {
                var culture = IoC.Container.Resolve<ILocale>().GetLocale();
                AmountText = _answerAmount.Value
                    .ToString(CultureInfo.InvariantCulture)
                    .Replace(".", culture.NumberFormat.NumberDecimalSeparator);
            }
            else
            {
                AmountText = string.Empty;
            }

            AcceptsDecimalSeparator = true;
        }

        /// <summary>
        /// Normalises the typed amount for saving. Every ',' or '.' becomes the locale decimal
        /// separator before parsing, so "1.25" and "1,25" both read as 1.25. When decimals are
        /// allowed, a value with more than two decimal places is rejected. For example, "1.255"
        /// times 100 is 125.5, which is not whole, so both the text and the value fall back to
        /// _oldTextValue. The accepted text is written to AmountText and remembered for the next
        /// call.
        /// </summary>
        private float? ConvertToFloat(string text)
        {
            var culture = IoC.Container.Resolve<ILocale>().GetLocale();
            Regex regex = new Regex("[,.]");

            var richText = regex.Replace(text, culture.NumberFormat.NumberDecimalSeparator);

            if (!string.IsNullOrEmpty(richText))
            {
                if (decimal.TryParse(
                        richText,
                        System.Globalization.NumberStyles.Any,
                        culture.NumberFormat,
                        out decimal convertedValue))
                {
                    if (this.AcceptsDecimalSeparator)
                    {
                        var testifInt = convertedValue * 100;
                        if (testifInt != Math.Floor(testifInt))
                        {
                            richText = _oldTextValue;
                            convertedValue = Convert.ToDecimal(_oldTextValue, culture.NumberFormat);
                        }
                    }
                    else
                    {
                        // When decimals are not accepted, the parsed value is rendered again in
                        // the locale's format.
                        richText = convertedValue.ToString(culture);
                    }
                }
                else
                {
                    // Text that does not parse at all falls back to the last accepted text and its
                    // value.
                    richText = _oldTextValue;
                    convertedValue = Convert.ToDecimal(_oldTextValue, culture.NumberFormat);
                }

                AmountText = richText ?? string.Empty;
                _oldTextValue = richText;

                return (float)convertedValue;
            }

            // Empty input clears the field and the remembered text, and gives a null amount.
            richText = string.Empty;
            AmountText = richText;
            _oldTextValue = richText;

            return null;
        }

        #region Properties

        public ICommand ItemCommand { get; }

        bool? _isAmountVisible = default;
        public bool? IsAmountVisible
        {
            get => _isAmountVisible;
            private set
            {
                if (Equals(_isAmountVisible, value))
                {
                    return;
                }
                _isAmountVisible = value;
                OnPropertyChanged(nameof(IsAmountVisible));
            }
        }

        /// <summary>
        /// Reads the stored item's AnswerText, which ApplyChanges sets from ItemCode, and not the
        /// live ItemCode.
        /// </summary>
        public override bool IsAnswered => !string.IsNullOrWhiteSpace(_surveyQAItem.AnswerText);
        #endregion

        string _itemCode;
        public string ItemCode
        {
            get => _itemCode;
            private set
            {
                if (string.Equals(_itemCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _itemCode = value;
                OnPropertyChanged(nameof(ItemCode));
            }
        }


        /// <summary>
        /// Because this is async void, callers do not wait for it, and a looked-up description can
        /// arrive after Refresh has returned. The placeholder and amount updates at the end run
        /// only once any lookup has finished. A lookup happens only when there is a code but no
        /// description.
        /// </summary>
        public override async void Refresh()
        {
            if (string.IsNullOrEmpty(ItemDescription) && !string.IsNullOrEmpty(ItemCode))
            {
                if (_allItems != null)
                {
                    // A code that is missing from the cached list is looked up through the browser
                    // instead.
                    if (_allItems.Any(i => i.Code.Equals(ItemCode)))
                    {
                        Item item = _allItems.FirstOrDefault(i => i.Equals(ItemCode));
                        if (item != null)
                        {
                            if (!string.IsNullOrEmpty(item.Description))
                            {
                                ItemDescription = _allItems.FirstOrDefault(i => i.Equals(ItemCode)).Description;
                            }
                        }
                    }
                    else
                    {
                        var item = await Browser.FindItem(ItemCode);
                        if (item != null)
                        {
                            ItemDescription = item.Description;
                        }
                    }
                }
                else
                {
                    // When nothing has been cached, the browser lookup is the only source for the
                    // description.
                    var item = await Browser.FindItem(ItemCode);
                    if (item != null)
                    {
                        ItemDescription = item.Description;
                    }
                }
                
            }
            // Recomputed after any lookup so the placeholder reflects the description just found.
            ItemPlaceholderVisible = string.IsNullOrWhiteSpace(ItemDescription);
            SetAmountDisplayValues();
        }

        public override void ApplyChanges()
        {
            // ConvertToFloat also rewrites AmountText in its normalised form, so the visible text
            // can change when changes are applied.
            _surveyQAItem.AnswerText = ItemCode;
            _surveyQAItem.AnswerAmount = ConvertToFloat(AmountText);
        }
    }
}
