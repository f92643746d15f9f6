/*
 * Code-behind for a cell whose layout lives in compiled XAML; the constructor only loads it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleLineBrowserCell : BaseViewCell
    {
        public SingleLineBrowserCell()
        {
            InitializeComponent();
        }
    }
}
