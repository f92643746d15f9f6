/*
 * Code-behind for a Xamarin.Forms content view whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartupView : ContentView
    {
        public StartupView()
        {
            // Builds the view's content from its XAML, which must happen before named elements are
            // used.
            InitializeComponent();
        }
    }
}
