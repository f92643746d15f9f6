/*
 * Code-behind for a reusable content view whose layout is declared in XAML compiled at build time.
 */
using CyveTix.App;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.WebViewer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationWebViewerView : ContentView
	{
		public NavigationWebViewerView ()
		{
			InitializeComponent();
		}
	}
}
