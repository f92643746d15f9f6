/*
 * Xamarin.Forms content view with compiled XAML layout; the code-behind only loads it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FilterControlView : ContentView
	{
		public FilterControlView ()
		{
			// Builds the XAML-defined children; without this call the view shows nothing.
			InitializeComponent();
		}
	}
}
