/*
 * Defines a compiled XAML resource dictionary whose constructor loads its markup-defined
 * resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Themes {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GreenTheme : ResourceDictionary {
		public GreenTheme() {
			InitializeComponent();
		}
	}
}
