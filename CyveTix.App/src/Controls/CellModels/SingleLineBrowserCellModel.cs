/*
 * A single-line list cell model that shows a code and a description, taken either from a
 * BrowserRow or given directly. The row constructor maps DisplayValue to BrowserCode,
 * DisplayDescription to BrowserDescription and Value to Value, and keeps the row in the public
 * BrowserItem field. The two-string constructor leaves BrowserItem and Value null. Setters notify
 * only when a string changes under ordinal comparison.
 */
using System;
using System.ComponentModel;
using CyveTix.App.Controls.CellViews;
using CyveTix.App.Models;

namespace CyveTix.App.Controls.CellModels
{
    public class SingleLineBrowserCellModel : BaseCellModel<SingleLineBrowserCell>
    {
        /// <summary>
        /// This is a public field rather than a property, so assigning it raises no change
        /// notification.
        /// </summary>
        public BrowserRow BrowserItem;

        private string _value;
        private string _browserDescription;
        private string _browserCode;

        public SingleLineBrowserCellModel(BrowserRow browserItem)
        {
            // These assignments go through the notifying setters, but no view can have subscribed
            // yet during construction.
            BrowserDescription = browserItem.DisplayDescription;
            BrowserItem = browserItem;
            Value = browserItem.Value;
            BrowserCode = browserItem.DisplayValue;
        }

        public SingleLineBrowserCellModel(string code, string description)
        {
            BrowserCode = code;
            BrowserDescription = description;
        }

        public string Value
        {
            get => this._value;
            set
            {
                if (string.Equals(this._value, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._value = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        public string BrowserDescription
        {
            get => this._browserDescription;
            set
            {
                if (string.Equals(this._browserDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._browserDescription = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(BrowserDescription)));
            }
        }

        public string BrowserCode
        {
            get => this._browserCode;
            set
            {
                if (string.Equals(this._browserCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._browserCode = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(BrowserCode)));
            }
        }
    }
}
