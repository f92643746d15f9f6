/*
 * Code-behind for a XAML-defined view, whose constructor only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Constants;

namespace TorveDor.Request.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SummaryListView : ContentView
	{
		public SummaryListView ()
		{
			InitializeComponent ();
		}
	}
}
