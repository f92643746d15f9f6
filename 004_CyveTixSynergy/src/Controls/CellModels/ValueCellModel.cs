using System;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.CellModels
{
    /// <summary>
    /// Read-only display of a value; enabled only when the linked entity can be opened.
    /// </summary>
    public class ValueCellModel : BaseEntityCellModel<Controls.CellViews.ValueCell>
    {
        private string _value;

        public ValueCellModel(IEntityProperty prop) : base(prop, null)
        {
            // A null property leaves every field unset.
            if (prop == null)
                return;
            Name = prop.Name;
            Caption = prop.Caption;
            Value = prop.ToString();
            IsEnabled = NavigationService.CanNavigateToEntity(prop.Entity);
        }

        public string Value
        {
            get => _value;
            set
            {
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

        /// <summary>
        /// The value is captured once in the constructor; Refresh does not read it again.
        /// </summary>
        public override void Refresh()
        {
        }
    }
}
