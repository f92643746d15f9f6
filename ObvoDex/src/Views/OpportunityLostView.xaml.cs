/*
 * Code-behind for a XAML-defined content view with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvoDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityLostView : ContentView
	{

        public OpportunityLostView()
		{
			// Builds the elements declared in the paired XAML markup.
			InitializeComponent();
		}
    }
}
