/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SalesForecastView : ContentView
	{
		public SalesForecastView()
		{
			// Builds the XAML-defined children; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
