/*
 * Code-behind for another XAML-compiled content view; constructing it just builds the controls
 * described in its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityRequestListView : ContentView
	{
		public OpportunityRequestListView()
		{
			InitializeComponent ();
		}
	}
}
