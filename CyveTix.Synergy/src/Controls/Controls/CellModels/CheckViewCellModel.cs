using System;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Controls.Controls.CellViews;
using CyveTix.Synergy.DataModels;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.Controls.CellModels
{
    /// <summary>
    /// Check box bound to a boolean property. Shown inside a card or view (inCell), it is read-only
    /// and draws a yes or no icon instead of the box.
    /// </summary>
    public class CheckViewCellModel : BaseEntityCellModel<CheckViewCell>
    {
        private readonly EntityProperty<bool> _property;
        private bool _isChecked;
        private bool _isViewMode;

        public CheckViewCellModel(EntityProperty<bool> property, bool inCell = false) : base(property, null)
        {
            _property = property;
            IsViewMode = inCell;
            IsEnabled = !inCell && !property.HasNoRights && !property.IsReadOnly;
            // IsDisabled follows IsEnabled, which callers also set after construction.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(IsEnabled))
                    OnPropertyChanged(nameof(IsDisabled));
            };
            CheckTappedCommand = new Command(() =>
            {
                if (IsEnabled)
                    IsChecked = !IsChecked;
            });
            Refresh();
        }

        public Stream YesIcon => SvgIconLoader.GetStream(CoreIcons.OK);
        public Stream NoIcon => SvgIconLoader.GetStream(CoreIcons.Cancel);

        public ICommand CheckTappedCommand { get; }

        public bool YesVisible => IsChecked;
        public bool NoVisible => !IsChecked;
        public bool IsDisabled => !IsEnabled;

        public bool IsViewMode
        {
            get => _isViewMode;
            set
            {
                if (_isViewMode == value)
                    return;
                _isViewMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each change is written straight into the property and reported to OnValueChanged.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(YesVisible));
                OnPropertyChanged(nameof(NoVisible));
                if (_property.Value == value)
                    return;
                _property.Value = value;
                OnValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void Refresh()
        {
            Caption = _property.Caption;
            IsChecked = _property.Value;
        }
    }
}
