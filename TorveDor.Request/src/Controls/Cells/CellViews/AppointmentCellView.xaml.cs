/*
 * Code-behind for a list cell deriving from BaseViewCell; its constructor only builds the layout
 * compiled from the paired XAML.
 */
using CyveTix.App.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentCellView : CyveTix.App.Controls.BaseViewCell
    {
        public AppointmentCellView()
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}
