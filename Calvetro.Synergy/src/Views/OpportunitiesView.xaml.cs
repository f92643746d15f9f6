using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
	/// <summary>
	/// This view shows the page for Opportunities module
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[XamlFilePath("Views\\OpportunitiesView.xaml")]
	public partial class OpportunitiesView : ContentView
	{
		public OpportunitiesView()
		{
			// Loads the XAML; its bindings need a BindingContext set from outside this view.
			InitializeComponent();
		}
	}
}
