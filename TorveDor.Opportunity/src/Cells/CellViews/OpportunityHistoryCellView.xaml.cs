/*
 * Code-behind for a compiled XAML cell view built on BaseViewCell; its constructor loads the
 * markup through InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityHistoryCellView : CyveTix.App.Controls.BaseViewCell
    {
        public OpportunityHistoryCellView()
        {
            InitializeComponent();
        }
    }
}
