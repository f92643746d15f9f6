/*
 * Code-behind for a XAML-defined view whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PushRequestTypeCell
    {
        public PushRequestTypeCell()
        {
            // Builds the elements declared in the XAML markup.
            InitializeComponent();
        }
    }
}
