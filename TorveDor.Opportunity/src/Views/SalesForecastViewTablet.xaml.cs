/*
 * Code-behind of the tablet sales forecast page; it only loads its compiled XAML layout.
 */
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesForecastViewTablet
    {
        public SalesForecastViewTablet()
        {
            InitializeComponent();
        }
    }
}
