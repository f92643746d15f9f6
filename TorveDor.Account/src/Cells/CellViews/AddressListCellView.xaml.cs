/*
 * Code-behind for a cell view whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressListCellView
    {
        public AddressListCellView()
        {
            // Loads the XAML-declared content into this view.
            InitializeComponent();
        }
    }
}
