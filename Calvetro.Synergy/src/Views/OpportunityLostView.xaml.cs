/*
 * Code-behind for a XAML-compiled content view whose constructor does nothing but load the layout
 * declared in its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityLostView : ContentView
	{
		public OpportunityLostView()
		{
			InitializeComponent ();
		}
	}
}
