/*
 * Code-behind for a XAML-defined content view, which is compiled at build time and only
 * initialized here.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityCardViewTablet : ContentView
	{
		public OpportunityCardViewTablet()
		{
			// Builds the children declared in XAML; without this call the view shows nothing.
			InitializeComponent();
		}
	}
}
