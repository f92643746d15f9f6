/*
 * Backs a compiled XAML resource dictionary; constructing it loads the resources its markup
 * declares.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Themes {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FixedColors : ResourceDictionary {
		public FixedColors() { InitializeComponent(); }
	}
}
