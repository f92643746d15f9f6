/*
 * Code-behind for a XAML content view whose only work is building its layout when constructed.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityDocumentListView : ContentView
	{
		public OpportunityDocumentListView()
		{
			// Builds the controls declared in the XAML markup for this view.
			InitializeComponent();
		}
	}
}
