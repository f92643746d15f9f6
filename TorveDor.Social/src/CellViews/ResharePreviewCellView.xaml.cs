/*
 * Cell view whose content comes entirely from its paired XAML markup.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.CellViews
{
    public partial class ResharePreviewCellView : BaseViewCell
    {
        public ResharePreviewCellView()
        {
            // Builds the XAML-declared layout; skipping it leaves the cell empty.
            InitializeComponent();
        }
    }
}
