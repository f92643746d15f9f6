/*
 * Code-behind for a view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Controls.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttachmentBarView : ContentView
	{
		public AttachmentBarView()
		{
			// Builds the child elements from the XAML before anything touches them.
			InitializeComponent();
		}
	}
}
