/*
 * A cell view that only loads its compiled XAML layout and inherits everything else from
 * BaseViewCell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserCell : BaseViewCell
    {
        public BrowserCell() => InitializeComponent();
    }
}
