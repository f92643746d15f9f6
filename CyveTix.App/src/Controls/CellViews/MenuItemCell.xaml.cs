/*
 * Code-behind of the XAML menu row; its layout comes compiled from the markup.
 */
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuItemCell : BaseViewCell
    {
        public MenuItemCell()
        {
            InitializeComponent();
        }
    }
}
