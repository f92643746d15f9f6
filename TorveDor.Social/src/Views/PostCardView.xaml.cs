/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class PostCardView : ContentView
	{
		public PostCardView ()
		{
			InitializeComponent ();
		}
	}
}
