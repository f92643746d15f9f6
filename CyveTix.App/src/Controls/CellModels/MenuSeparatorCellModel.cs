/*
 * A menu separator row that shows either its caption or a plain line: exactly one of the two
 * visibility flags is true.
 */
using CyveTix.App.Controls.CellViews;

namespace CyveTix.App.Controls.CellModels
{
    /// <summary>
    /// A line between menu groups, with the group's caption when it has one.
    /// </summary>
    public class MenuSeparatorCellModel : BaseCellModel<MenuSeparatorCell>, IMenuCellModel
    {
        private string _caption;

        public string Identifier { get; set; }

        public string Caption
        {
            get => _caption;
            // There is no equality check, so every set raises all three notifications, because
            // both visibility flags are derived from Caption and change with it.
            set
            {
                _caption = value;
                OnPropertyChanged(nameof(Caption));
                OnPropertyChanged(nameof(IsCaptionVisible));
                OnPropertyChanged(nameof(IsSeparatorVisible));
            }
        }

        public bool IsCaptionVisible => !string.IsNullOrEmpty(Caption);

        public bool IsSeparatorVisible => !IsCaptionVisible;
    }
}
