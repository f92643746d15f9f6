/*
 * Shows a property as a name, caption and text value. The cell is enabled only when the property's
 * entity can be navigated to.
 */
using System;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.CellModels
{
    public class ValueCellModel : BaseEntityCellModel<Controls.CellViews.ValueCell>
    {
        private string _value;

        /// <summary>
        /// A cell with no property; the caller sets Name, Caption, Value and IsEnabled.
        /// </summary>
        public ValueCellModel() : base(null, null)
        {
        }

        public ValueCellModel(IEntityProperty prop, bool searchMode) : this(prop)
        {
            SearchMode = searchMode;
        }

        public ValueCellModel(IEntityProperty prop) : base(prop, null)
        {
            // With no property the cell stays blank and the caller fills it, as with the
            // parameterless constructor.
            if (prop == null)
                return;
            Name = prop.Name;
            Caption = prop.Caption;
            // The text is read once here; Refresh does nothing, so later changes to the property
            // are not shown.
            Value = prop.ToString();
            IsEnabled = NavigationService.CanNavigateToEntity(prop.Entity);
        }

        /// <summary>
        /// Set for a value that is looked up by searching, such as the managers' cost center.
        /// </summary>
        public bool SearchMode { get; }

        public string Value
        {
            get => _value;
            set
            {
                // Ordinal comparison means only an exact change raises the notification.
                if (string.Equals(_value, value, StringComparison.Ordinal))
                    return;
                _value = value;
                OnPropertyChanged();
            }
        }
        
        private string _Name;
        public string Name
        {
            get => _Name;
            set
            {
                if (string.Equals(_Name, value, StringComparison.Ordinal))
                    return;
                _Name = value;
                OnPropertyChanged();
            }
        }

        public override void Refresh()
        {
        }
    }
}
