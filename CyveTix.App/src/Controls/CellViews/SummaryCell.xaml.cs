/*
 * Holds no logic beyond loading the cell's XAML layout, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummaryCell : BaseViewCell
    {
        public SummaryCell()
        {
            InitializeComponent();
        }
    }
}
