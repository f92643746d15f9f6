/*
 * A cell model for a selectable row with a caption, an identifier, an optional icon and a selected
 * flag, built on BaseCellModel for SelectableCell. Its setters notify through the base
 * OnPropertyChanged only when a value really changes. Whether the icon is visible is decided once
 * in the constructor, from whether an icon stream was passed. InputCommand turns a tap into the
 * GhostTapped event, while Select and DeSelect flip IsSelected for whoever manages the list.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.CellViews;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.CellModels
{
    public class SelectableCellModel : BaseCellModel<SelectableCell>
    {
        private string _caption;
        private Stream _icon;
        private bool _isSelected;
        private string _identifier;
        private bool _isIconVisible;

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

        /// <summary>
        /// Each read calls GetStream again, because the value is computed on every get rather than
        /// stored.
        /// </summary>
        public Stream OKIcon => SvgIconLoader.GetStream(CoreIcons.OK);

        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                if (this._isSelected == value)
                {
                    return;
                }

                this._isSelected = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>
        /// The private setter fixes the identifier to the value the constructor was given.
        /// </summary>
        public string Identifier
        {
            get => this._identifier;
            private set
            {
                if (string.Equals(this._identifier, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._identifier = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Identifier)));
            }
        }

        public bool IsIconVisible
        {
            get => this._isIconVisible;
            set
            {
                if (this._isIconVisible == value)
                {
                    return;
                }

                this._isIconVisible = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsIconVisible)));
            }
        }

        public SelectableCellModel(string caption, string identifier, Stream icon = null)
        {
            Caption = caption;
            Identifier = identifier;
            // Without an icon, Icon stays null, and setting IsIconVisible to false raises no event
            // because the field already defaults to false.
            if (icon != null)
            {
                IsIconVisible = true;
                Icon = icon;
            }
            else
            {
                IsIconVisible = false;
            }

            InputCommand = new Command(HandleInputCommand);
        }
        public ICommand InputCommand { get; }
        /// <summary>
        /// Handlers receive this model as sender with null event args, so they must work out which
        /// row was tapped from the sender.
        /// </summary>
        private void HandleInputCommand()
        {
            GhostTapped?.Invoke(this, null);
        }

        public event EventHandler GhostTapped;

        /// <summary>
        /// Select and DeSelect only set this row's flag; clearing the selection on other rows is up
        /// to the caller.
        /// </summary>
        public void Select()
        {
            IsSelected = true;
        }

        public void DeSelect()
        {
            IsSelected = false;
        }
    }
}
