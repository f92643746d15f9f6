/*
 * Code-behind for a cell view derived from NonTappableViewCell, with its layout compiled from the
 * paired XAML.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateTimeCell : NonTappableViewCell
    {
        public DateTimeCell()
        {
            // Builds the XAML-defined content, so named child elements exist only after this call.
            InitializeComponent();
        }
    }
}
