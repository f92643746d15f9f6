/*
 * Backs a XAML-compiled content view that adds no logic beyond loading its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityDocumentListView : ContentView
	{
		public OpportunityDocumentListView()
		{
			InitializeComponent();
		}
	}
}
