/*
 * Code-behind for the tablet sales forecast view; the constructor only loads its compiled XAML.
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
            InitializeComponent();
        }
    }
}
