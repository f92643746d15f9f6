/*
 * Code-behind for a cell whose layout is XAML compiled at build time.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemBrowserCell : BaseViewCell
    {
        public ItemBrowserCell()
        {
            // Builds the XAML-declared content; without this call the cell stays empty.
            InitializeComponent();
        }
    }
}
