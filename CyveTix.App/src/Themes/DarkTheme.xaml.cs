/*
 * Code-behind for a compiled XAML resource dictionary; its constructor loads the markup's
 * resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Themes {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DarkTheme : ResourceDictionary {
		public DarkTheme() { InitializeComponent(); }
	}
}
