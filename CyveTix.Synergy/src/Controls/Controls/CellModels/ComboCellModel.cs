/*
 * Binds a picker to one entity property. Refresh copies the caption and the choices, then selects
 * the entry whose value matches the property's current raw value. A selection made by the user
 * writes that entry's value back into the property and raises OnValueChanged. The _initialized
 * flag separates the two: while it is false, changing SelectedValue only updates the UI. The
 * picker is editable only when the user has rights and the property is not read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveTix.Synergy.Controls.CellViews;
using CyveTix.Synergy.DataModels;

namespace CyveTix.Synergy.Controls.Controls.CellModels
{
    /// <summary>
    /// Picker over a property's selection values; the chosen entry's value is written back into the
    /// property.
    /// </summary>
    public class ComboCellModel : BaseEntityCellModel<ComboCell>
    {
        private readonly IEntityProperty _property;
        private List<SelectionValue> _items;
        private SelectionValue _selectedValue;
        /// <summary>
        /// False during construction and during each Refresh; SelectedValue writes to the property
        /// only while it is true.
        /// </summary>
        private bool _initialized;

        public ComboCellModel(IEntityProperty property) : base(property, null)
        {
            _property = property;
            IsEnabled = !property.HasNoRights && !property.IsReadOnly;
            Refresh();
            // Set after Refresh, so showing the current value does not write it back.
            _initialized = true;
        }

        public List<SelectionValue> Items
        {
            get => _items;
            set
            {
                // Equals on lists compares references, so only a different list instance raises a
                // change notice.
                if (Equals(_items, value))
                    return;
                _items = value;
                OnPropertyChanged();
            }
        }

        public SelectionValue SelectedValue
        {
            get => _selectedValue;
            set
            {
                if (Equals(_selectedValue, value))
                    return;
                _selectedValue = value;
                OnPropertyChanged();
                if (!_initialized)
                    return;
                // Clearing the selection writes null; the int branch then stores null as well.
                SetPropertyValue(value?.Value);
                OnValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Int fields take the parsed value, blank as null; other fields keep the text.
        /// </summary>
        private void SetPropertyValue(string value)
        {
            // The property must be an EntityProperty<int?> when its data type is Int, and an
            // EntityProperty<string> otherwise, or the cast throws. For example, "42" is stored as
            // 42 and a blank value as null; non-numeric text makes int.Parse throw.
            if (_property.DataType == DataType.Int)
            {
                ((EntityProperty<int?>)_property).Value = string.IsNullOrWhiteSpace(value) ? (int?)null : int.Parse(value);
            }
            else
            {
                ((EntityProperty<string>)_property).Value = value;
            }
        }

        public override void Refresh()
        {
            Caption = _property.Caption;
            Items = _property.SelectionValues;
            // Both sides are trimmed and compared case-sensitively, so a raw value of 5 matches an
            // item value of " 5 ", but "a" does not match "A". A null raw value or no match
            // selects nothing.
            var current = _property.RawValue?.ToString().Trim();
            var selected = Items?.FirstOrDefault(item => string.Equals(item.Value?.Trim(), current, StringComparison.Ordinal));
            // The flag is saved and restored, so a later Refresh also leaves the property
            // untouched; during construction it is restored to false, and the constructor then
            // sets it.
            var initialized = _initialized;
            _initialized = false;
            SelectedValue = selected;
            _initialized = initialized;
        }
    }
}
