/*
 * Code-behind for a cell view with compiled XAML, whose constructor only builds its markup-defined
 * content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Controls.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValueCell : CyveTix.App.Controls.BaseViewCell
    {
        public ValueCell()
        {
            // Without this generated call, none of the elements declared in the XAML would be
            // created.
            InitializeComponent();
        }
    }
}
