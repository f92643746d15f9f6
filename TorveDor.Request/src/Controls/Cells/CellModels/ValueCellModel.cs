/*
 * Shows a request property as its caption and string form, which are read once in the constructor.
 * The cell is enabled only when the navigation service reports that it can navigate to the
 * property's entity.
 */
using CyveTix.App.Helpers;
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.Models;
using System;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    public class ValueCellModel : BaseRequestCellModel<ValueCell>
    {
        public ValueCellModel(IRequestProperty requestProperty) : base(requestProperty)
        {
            Caption = requestProperty.Caption;
            Value = requestProperty.ToString();
            // Determine if we can navigate to any page
            IsEnabled = NavigationService.CanNavigateToEntity(requestProperty.Entity);
        }

        private string _value;
        public string Value
        {
            get => _value;
            set
            {
                if (string.Equals(_value, value, StringComparison.Ordinal))
                {
                    return;
                }
                _value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Does nothing, so Caption and Value keep their constructor values even if the property
        /// changes later.
        /// </summary>
        public override void Refresh() { }
    }
}
