/*
 * Code-behind for a compiled XAML view; its constructor builds the markup through the generated
 * InitializeComponent.
 */
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityHistoryCellView
    {
        public OpportunityHistoryCellView()
        {
            InitializeComponent();
        }
    }
}
