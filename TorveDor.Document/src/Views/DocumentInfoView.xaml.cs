/*
 * Xamarin.Forms content view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TorveDor.Document.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DocumentInfoView : ContentView
	{
		public DocumentInfoView ()
		{
			// Loads the XAML-defined content into this view.
			this.InitializeComponent ();
		}
	}
}
