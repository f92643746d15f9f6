/*
 * XAML resource dictionary, compiled at build time, whose constructor loads its declared
 * resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Themes {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContrastDarkTheme : ResourceDictionary
	{
		public ContrastDarkTheme()
		{
			// Without this call the dictionary stays empty.
			InitializeComponent();
		}
	}
}
