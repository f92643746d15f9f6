/*
 * Cell view whose layout is declared in its paired XAML; it derives from NonTappableViewCell.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmountCell : NonTappableViewCell
    {
        public AmountCell()
        {
            // Builds the elements declared in the paired XAML, which the attribute has compiled at
            // build time.
            InitializeComponent();
        }
    }
}
