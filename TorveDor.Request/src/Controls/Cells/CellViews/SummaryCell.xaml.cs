/*
 * Code-behind for a Xamarin.Forms view cell whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummaryCell : CyveTix.App.Controls.BaseViewCell
    {
        public SummaryCell()
        {
            // Builds the XAML-declared layout; without this call the cell has no content.
            InitializeComponent();
        }
    }
}
