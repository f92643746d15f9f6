/*
 * A list cell whose layout is built from compiled XAML, derived from NonTappableViewCell.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComboCell : NonTappableViewCell
    {
        public ComboCell()
        {
            // Builds the XAML-declared content, so named elements are null before this call.
            InitializeComponent();
        }
    }
}
