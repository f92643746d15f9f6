/*
 * Hosts a view whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToggleButtonView : ContentView
    {
        public ToggleButtonView()
        {
            // Without this call, the view's XAML-declared children are never created.
            InitializeComponent();
        }
    }
}
