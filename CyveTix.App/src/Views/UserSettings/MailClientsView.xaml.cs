/*
 * Code-behind for a content view whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CyveTix.App.Views.UserSettings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MailClientsView : ContentView
	{
		public MailClientsView()
		{
			// Builds the XAML-defined layout; named elements are null until this runs.
			InitializeComponent();
		}
	}
}
