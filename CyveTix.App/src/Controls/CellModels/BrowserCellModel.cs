/*
 * Wraps a browser row, or a bare code and description pair, as a bindable cell model. Value,
 * BrowserDescription and BrowserCode each raise a change notification only when the new text
 * differs under ordinal comparison.
 */
using System;
using CyveTix.App.Controls.CellViews;
using CyveTix.App.Models;

namespace CyveTix.App.Controls.CellModels
{
    public class BrowserCellModel : BaseCellModel<BrowserCell>
    {
        
        private string _value;
        private string _browserDescription;
        private string _browserCode;

        public BrowserRow BrowserItem;

        public BrowserCellModel(BrowserRow browserItem)
        {
            BrowserDescription = browserItem.DisplayDescription;
            BrowserItem = browserItem;
            Value = browserItem.Value;
            BrowserCode = browserItem.DisplayValue;
            // A display value in GUID form is blanked from BrowserCode, while Value still holds
            // the row's own value.
            if(Guid.TryParse(BrowserCode, out _))
            {
                BrowserCode = string.Empty;
            }
            
        }
        /// <summary>
        /// This path sets neither BrowserItem nor Value, so both stay null.
        /// </summary>
        public BrowserCellModel(string code, string description)
        {
            BrowserCode = code;
            BrowserDescription = description;

        }

        public string Value
        {
            get => _value;
            set
            {
                // Ordinal comparison counts a case-only change as a change; assigning the same
                // text, or null over null, raises nothing.
                if (string.Equals(_value, value, StringComparison.Ordinal)) return;
                _value = value;
                OnPropertyChanged(nameof (Value));
            }
        }

        public string BrowserDescription
        {
            get => _browserDescription;
            set
            {
                if (string.Equals(_browserDescription, value, StringComparison.Ordinal)) return;
                _browserDescription = value;
                OnPropertyChanged(nameof(BrowserDescription));
            }
        }

        public string BrowserCode
        {
            get => _browserCode;
            set
            {
                if (string.Equals(_browserCode, value, StringComparison.Ordinal)) return;
                _browserCode = value;
                OnPropertyChanged(nameof(BrowserCode));
            }
        }
    }
}
