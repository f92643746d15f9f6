/*
 * Code-behind whose constructor only loads this content view's XAML, which the attribute compiles
 * ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapsClientsView : ContentView
    {
        public MapsClientsView()
        {
            InitializeComponent();
        }
    }
}
