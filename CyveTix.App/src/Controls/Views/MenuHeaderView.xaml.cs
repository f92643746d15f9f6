/*
 * Code-behind for a content view whose paired XAML is compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MenuHeaderView : ContentView
	{
		public MenuHeaderView ()
		{
			// Creates the children declared in XAML.
			InitializeComponent ();
		}
	}
}
