/*
 * Code-behind for a content view whose visual tree comes only from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.WebViewer
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WebViewerPopoverView : ContentView
	{
		public WebViewerPopoverView ()
		{
			InitializeComponent ();
		}
	}
}
