/*
 * Code-behind for a XAML content view; construction only loads markup.
 */
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
	public partial class PartTypeBrowserView : ContentView
	{
		public PartTypeBrowserView()
		{
			InitializeComponent ();
		}
	}
}
