/*
 * Code-behind for a Xamarin.Forms view whose layout comes entirely from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Controls;
using TorveDor.Employee;

namespace Calvetro.Synergy.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PayrollListView : ContentView
	{
		public PayrollListView()
		{
			// Creates the XAML-declared elements and assigns named children.
			InitializeComponent();
		}
	}
}
