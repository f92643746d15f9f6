/*
 * Code-behind whose constructor builds the view from its build-time compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalaryCell
    {
        public SalaryCell()
        {
            // Must run before any named XAML element on this view is used.
            InitializeComponent();
        }
    }
}
