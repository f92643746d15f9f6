/*
 * Code-behind for a content view whose XAML markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FeedbackView : global::Xamarin.Forms.ContentView
	{
		public FeedbackView()
		{
			// Builds the controls declared in the XAML, so named elements exist only after this
			// call.
			InitializeComponent();
		}
	}
}
