/*
 * Code-behind that only loads this view's compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditOpportunityView : ContentView
	{
		public EditOpportunityView()
		{
			// Without this call the view has no XAML-defined children.
			InitializeComponent();
		}
	}
}
