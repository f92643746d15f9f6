/*
 * Exposes two named XAML elements of a pin view to callers and switches visual states on its main
 * stack.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.Pin
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class UnlockPinView : ContentView
	{

		public UnlockPinView()		{
			InitializeComponent();
		}

		public View GiveUsTheFinger() {
			return TheFinger;
		}

		public View GiveCodeArea() {
			return CodeArea;
		}

		/// <summary>
		/// States apply to MainStack, not to the view itself.
		/// </summary>
		public void GoToState(string stateName) {
			VisualStateManager.GoToState(MainStack, stateName);
		}
	}
}
