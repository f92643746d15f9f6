/*
 * Code-behind whose only work is loading its compiled XAML layout.
 */
using ObvoDex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvoDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityCardViewTablet : ContentView
	{
		public OpportunityCardViewTablet()
		{
			// Without this call the view shows nothing.
			InitializeComponent();
		}
	}
}
