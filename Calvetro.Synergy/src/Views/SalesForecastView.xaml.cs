/*
 * Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesForecastView : ContentView
    {
        public SalesForecastView()
        {
            // Creates the controls declared in XAML; they don't exist before this call.
            InitializeComponent();
        }
    }
}
