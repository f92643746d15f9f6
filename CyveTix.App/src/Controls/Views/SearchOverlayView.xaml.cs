/*
 * Code-behind for a Xamarin.Forms ContentView whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchOverlayView : ContentView
    {
        public SearchOverlayView()
        {
            // Builds the children declared in the XAML, so call it before touching them.
            InitializeComponent();
        }
    }
}
