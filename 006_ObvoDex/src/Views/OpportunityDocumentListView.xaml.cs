using CyveTix.App.Attributes;
using CyveTix.App.Controls;
using CyveTix.App.Services;
using CyveTix.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvoDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityDocumentListView : ContentView
	{
		public OpportunityDocumentListView()
		{
			// Builds the compiled XAML layout; all list and search behaviour comes from bindings.
			InitializeComponent();
		}
	}
}
