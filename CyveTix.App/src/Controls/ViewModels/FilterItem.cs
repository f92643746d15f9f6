/*
 * Builds the editor state for one filter row from a Filter. The constructor picks exactly one
 * editor kind by checking, in order, for options, a browser callback, a Boolean data type, a range
 * and a numeric type, and falls back to text. Buttons on the row do not edit values themselves:
 * ButtonCommand passes the row's identifier and the button parameter to the drawer's callback. The
 * drawer later writes results back through the Selected… setters, which mark the row active and
 * refresh the formatted text. ClearCommand resets the typed values and the active mark.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// A row of the filter drawer: the editor for one filter (a choice, text, a number, a range, a
    /// switch or a browser), holding the value until the drawer applies it.
    /// </summary>
    public class FilterItem : BaseUserControl
    {
        /// <summary>
        /// Callback from the owning drawer, called with this row's Identifier and the button
        /// parameter; it stays null for the sorting row, whose constructor never sets it.
        /// </summary>
        private readonly Action<string, string> _buttonRequested;
        private int _selectedPickerIndex;
        private double _selectedNumberValue;
        private double _selectedRangeMinValue;
        private double _selectedRangeMaxValue;
        private string _browserDisplayValue;

        /// <summary>
        /// A row for a filter; buttonRequested asks the drawer for the key pad or the browser of
        /// the row (with "RangeMin" or "RangeMax" for the ends of a range).
        /// </summary>
        public FilterItem(Filter filter, Action<string, string> buttonRequested)
        {
            _buttonRequested = buttonRequested;
            Identifier = filter.Identifier;
            Caption = filter.Caption;
            Icon = filter.Icon;
            AllowDecimals = filter.AllowDecimals;
            AllowNegatives = filter.AllowNegatives;

            // The order of these checks decides the editor when a filter fits several: options win
            // over a browser, a browser over a Boolean, a Boolean over a range, and a range over a
            // plain number. For example, a Double filter with IsRange set gets the range editor,
            // not the number editor.
            if (filter.Options != null)
            {
                IsPickerVisible = true;
                PickerItems = filter.Options.Values.ToList();
                // The backing field is written directly, so no change notification fires during
                // construction; the index points into PickerItems, which lists the option values
                // in the order Options enumerates them.
                _selectedPickerIndex = filter.SelectedOption;
            }
            else if (filter.BrowserRequested != null)
            {
                IsBrowserVisible = true;
                SelectedBrowserValue = filter.SelectedBrowserValue;
                _browserDisplayValue = filter.SelectedBrowserDisplayValue;
            }
            else if (filter.DataType == FilterDataType.Boolean)
            {
                IsCheckboxVisible = true;
                SelectedBoolValue = filter.SelectedBoolValue;
            }
            else if (filter.IsRange)
            {
                IsRangeVisible = true;
                // These fields are written directly rather than through the setters, which would
                // mark the row active, so a row built from a filter starts inactive whatever
                // values it holds.
                _selectedRangeMinValue = filter.SelectedRangeMinValue;
                _selectedRangeMaxValue = filter.SelectedRangeMaxValue;
            }
            else if (filter.DataType == FilterDataType.Double || filter.DataType == FilterDataType.Integer)
            {
                IsNumberVisible = true;
                _selectedNumberValue = filter.SelectedNumberValue;
            }
            else
            {
                IsTextVisible = true;
                SelectedTextValue = filter.SelectedTextValue;
            }

            // The parameter tells which button was pressed, for a range which end; the drawer
            // decides from the row whether to open a browser or the key pad.
            ButtonCommand = new Command<string>(parameter => _buttonRequested?.Invoke(Identifier, parameter));
            ClearCommand = new Command(Clear);
        }

        /// <summary>
        /// The sorting row: a choice between the sorting columns.
        /// </summary>
        public FilterItem(string identifier, string caption, Stream icon, List<string> pickerItems, int selectedIndex)
        {
            // No ButtonCommand is created here, so it stays null for the sorting row, which shows
            // only the picker.
            Identifier = identifier;
            Caption = caption;
            Icon = icon;
            IsPickerVisible = true;
            PickerItems = pickerItems;
            _selectedPickerIndex = selectedIndex;
            ClearCommand = new Command(Clear);
        }

        public string Identifier { get; }

        public string Caption { get; }

        public Stream Icon { get; }

        public Color CaptionColor { get; set; } = Color.Default;

        /// <summary>
        /// Set to true by the number and range setters and to false by Clear; the picker, text,
        /// switch and browser values do not change it in this class.
        /// </summary>
        public bool IsActive { get; set; }

        public bool AllowDecimals { get; }

        public bool AllowNegatives { get; }

        public bool IsPickerVisible { get; }

        public bool IsTextVisible { get; }

        public bool IsNumberVisible { get; }

        public bool IsRangeVisible { get; }

        public bool IsCheckboxVisible { get; }

        public bool IsBrowserVisible { get; }

        /// <summary>
        /// The picker and the switch get no clear button, and Clear resets none of their values.
        /// </summary>
        public bool IsClearButtonVisible => IsTextVisible || IsNumberVisible || IsRangeVisible || IsBrowserVisible;

        public Stream ClearIcon => SvgIconLoader.GetStream(CoreIcons.Cancel);

        public List<string> PickerItems { get; }

        public int SelectedPickerIndex
        {
            get => _selectedPickerIndex;
            set
            {
                _selectedPickerIndex = value;
                OnPropertyChanged();
            }
        }

        public string SelectedTextValue { get; set; }

        public bool SelectedBoolValue { get; set; }

        /// <summary>
        /// Any assignment, even of the same value, marks the row active and refreshes Number; Clear
        /// assigns 0 through here and resets IsActive afterwards.
        /// </summary>
        public double SelectedNumberValue
        {
            get => _selectedNumberValue;
            set
            {
                _selectedNumberValue = value;
                IsActive = true;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Number));
            }
        }

        /// <summary>
        /// Formatted with the current culture, so 1.5 shows as "1,5" where the comma is the decimal
        /// separator.
        /// </summary>
        public string Number => _selectedNumberValue.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Each end is set on its own; a range submission writes min and then max, so each end
        /// raises its own notifications.
        /// </summary>
        public double SelectedRangeMinValue
        {
            get => _selectedRangeMinValue;
            set
            {
                _selectedRangeMinValue = value;
                IsActive = true;
                OnPropertyChanged();
                OnPropertyChanged(nameof(RangeMin));
            }
        }

        public double SelectedRangeMaxValue
        {
            get => _selectedRangeMaxValue;
            set
            {
                _selectedRangeMaxValue = value;
                IsActive = true;
                OnPropertyChanged();
                OnPropertyChanged(nameof(RangeMax));
            }
        }

        public string RangeMin => _selectedRangeMinValue.ToString(CultureInfo.CurrentCulture);

        public string RangeMax => _selectedRangeMaxValue.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Holds the key of the browsed item, while BrowserDisplayValue holds the text shown for
        /// it; only the display text notifies the view.
        /// </summary>
        public string SelectedBrowserValue { get; set; }

        public string BrowserDisplayValue
        {
            get => _browserDisplayValue;
            set
            {
                _browserDisplayValue = value;
                OnPropertyChanged();
            }
        }

        public ICommand ButtonCommand { get; }

        public ICommand ClearCommand { get; }

        /// <summary>
        /// Resets every value editor at once, whatever the row's kind. IsActive is cleared last
        /// because the number and range setters above set it to true. The picker index and the
        /// switch value are left as they are.
        /// </summary>
        private void Clear()
        {
            SelectedTextValue = null;
            SelectedNumberValue = 0;
            SelectedRangeMinValue = 0;
            SelectedRangeMaxValue = 0;
            SelectedBrowserValue = null;
            BrowserDisplayValue = null;
            IsActive = false;
        }
    }
}
