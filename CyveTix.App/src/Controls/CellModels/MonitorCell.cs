/*
 * A bindable cell model for one MonitorItem at a fixed row and column, exposing a translated
 * caption, the item's icon stream and a highlight flag. Each settable property raises
 * PropertyChanged only when its value actually changes, and captions are compared ordinally. The
 * constructor copies the item's data once, so later changes to the MonitorItem do not reach the
 * cell. Highlighting is switched through SetSelected and starts off.
 */
using System;
using System.ComponentModel;
using System.IO;
using CyveTix.App.Helpers;
using CyveTix.App.Models;

namespace CyveTix.App.Controls.CellModels
{
    public class MonitorCell : INotifyPropertyChanged
    {
        private MonitorItem _item;
        private string _caption;
        private Stream _icon;
        private bool _highlightVisible;

        public MonitorItem Item
        {
            get => this._item;
            private set
            {
                if (Equals(this._item, value))
                {
                    return;
                }

                this._item = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Item)));
            }
        }

        public string Caption
        {
            get => this._caption;
            set
            {
                if (string.Equals(this._caption, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._caption = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Caption)));
            }
        }

        public Stream Icon
        {
            get => this._icon;
            set
            {
                if (Equals(this._icon, value))
                {
                    return;
                }

                this._icon = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Icon)));
            }
        }

        public bool HighlightVisible
        {
            get => this._highlightVisible;
            set
            {
                if (this._highlightVisible == value)
                {
                    return;
                }

                this._highlightVisible = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(HighlightVisible)));
            }
        }

        /// <summary>
        /// Row and Column are get-only and fixed by the constructor, giving the cell's position.
        /// </summary>
        public int Row { get; }

        public int Column { get; }

        public MonitorCell(MonitorItem monitorItem, int row, int column)
        {
            Item = monitorItem;
            // The translator gets the item's term id together with its own caption, and whatever
            // it returns is what the cell displays.
            Caption = Translator.Translate(monitorItem.TermId, monitorItem.Caption);
            Icon = monitorItem.Icon;
            Item = monitorItem;
            Row = row;
            Column = column;

            // This raises no event: the highlight field already defaults to false, so the setter's
            // equality check returns early.
            SetSelected(false);
        }

        public void SetSelected(bool selected)
        {
            HighlightVisible = selected;
        }

        /// <summary>
        /// The field: target applies NonSerialized to the event's backing delegate, so subscribers
        /// are left out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }

}
