/*
 * Code-behind for a cell view derived from BaseViewCell, with its XAML compiled at build time.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardInfoCellView : BaseViewCell
    {
        public CardInfoCellView()
        {
            // Builds the elements declared in the paired XAML; named elements stay unset until
            // this runs.
            InitializeComponent();
        }
    }
}
