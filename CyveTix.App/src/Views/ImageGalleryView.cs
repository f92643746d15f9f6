/*
 * A content view whose layout is built from its XAML, which the attribute compiles at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.CommunityToolkit.Extensions;
namespace CyveTix.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageGalleryView : ContentView
	{
		public ImageGalleryView()
		{
			// Builds the children declared in XAML, so named elements are null until this call
			// runs.
			InitializeComponent();
		}
	}
}
