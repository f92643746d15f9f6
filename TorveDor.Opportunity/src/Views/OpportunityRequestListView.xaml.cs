/*
 * Code-behind that only loads this view's compiled XAML, the same way as the view above.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityRequestListView : ContentView
	{
		public OpportunityRequestListView()
		{
			InitializeComponent();
		}
	}
}
