/*
 * Backing class for a content view; the constructor only builds its compiled XAML layout.
 */
using CyveTix.App;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.WebViewer
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WebViewerView : ContentView
	{			
		public WebViewerView ()
		{
				InitializeComponent();
		}
	}
}
