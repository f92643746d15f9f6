/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityCardViewTablet : ContentView
	{
		public OpportunityCardViewTablet ()
		{
			// Builds the XAML-declared children; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
