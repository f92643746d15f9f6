/*
 * A Xamarin.Forms view whose layout comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesForecastViewTablet : ContentView
    {
        public SalesForecastViewTablet()
        {
            // Builds the XAML-declared controls; without this call the view stays empty.
            InitializeComponent();
        }

    }
}
