/*
 * Code-behind for a content view whose layout comes from build-time compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MonitorCell : ContentView
    {
        public MonitorCell()
        {
            // Builds the XAML-declared children into this view.
            InitializeComponent();
        }
    }
}
