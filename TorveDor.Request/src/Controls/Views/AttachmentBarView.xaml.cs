/*
 * Code-behind for a content view whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttachmentBarView : ContentView
	{
		public AttachmentBarView()
		{
			// Builds the XAML-declared child elements, which do not exist before this call.
			InitializeComponent();
		}
	}
}
