/*
 * Cell view deriving from NonTappableViewCell, with its layout in build-time-compiled XAML.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestBrowserCell : NonTappableViewCell
    {
        public RequestBrowserCell()
        {
            // Builds the XAML elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
