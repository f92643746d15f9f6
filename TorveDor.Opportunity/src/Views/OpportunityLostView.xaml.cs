/*
 * Code-behind for a Xamarin.Forms content view built from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityLostView : ContentView
	{
		public OpportunityLostView()
		{
			// Creates the XAML-declared children; without it the view stays empty.
			InitializeComponent();
		}
	}
}
