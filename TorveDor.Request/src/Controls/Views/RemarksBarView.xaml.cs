/*
 * Code-behind for a Xamarin.Forms view whose content comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RemarksBarView : ContentView
	{
		public RemarksBarView()
		{
			// Builds the child controls declared in the XAML.
			InitializeComponent();
		}
	}
}
