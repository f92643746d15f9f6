/*
 * Code-behind for a list cell whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Report.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportCell : CyveTix.App.Controls.BaseViewCell
    {
        public ReportCell()
        {
            // Without this call the XAML layout is never loaded.
            InitializeComponent();
        }
    }
}
