/*
 * Code-behind for a view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class GroupInfoView : ContentView
	{
		public GroupInfoView ()
		{
			InitializeComponent ();
		}
	}
}
