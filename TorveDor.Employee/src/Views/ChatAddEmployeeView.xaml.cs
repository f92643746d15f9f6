/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in XAML.
 */
using Xamarin.Forms;

namespace TorveDor.Employee.Views
{
	public partial class ChatAddEmployeeView : ContentView
	{
		public ChatAddEmployeeView()
		{
			// Builds the XAML-declared controls, so it must run before they are used.
			InitializeComponent();
		}
	}
}
