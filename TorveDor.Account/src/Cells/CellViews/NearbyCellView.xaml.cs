/*
 * Code-behind for a XAML cell view, compiled at build time, deriving from NonTappableViewCell.
 */
using Xamarin.Forms.Xaml;
namespace TorveDor.Account.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NearbyCellView : CyveTix.App.Controls.NonTappableViewCell
    {
        public NearbyCellView()
        {
            // Builds the compiled XAML layout; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
