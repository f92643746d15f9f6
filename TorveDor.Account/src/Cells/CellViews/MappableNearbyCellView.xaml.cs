/*
 * Defines a cell view, built from build-time compiled XAML, with no behavior beyond its markup.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MappableNearbyCellView : BaseViewCell
    {
        public MappableNearbyCellView()
        {
            // Builds the XAML-declared layout; omitting it leaves the cell without its markup
            // content.
            InitializeComponent();
        }
    }
}
