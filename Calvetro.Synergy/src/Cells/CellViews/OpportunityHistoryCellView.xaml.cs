/*
 * Cell view whose layout is defined in its paired XAML file, compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityHistoryCellView : CyveTix.App.Controls.BaseViewCell
    {
        public OpportunityHistoryCellView()
        {
            // Builds the controls declared in the XAML; without this call the cell has no content.
            InitializeComponent();
        }
    }
}
