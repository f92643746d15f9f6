/*
 * Code-behind for a content view whose XAML is compiled at build time and loaded when constructed.
 */
using CyveTix.App;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Helpers;

namespace TorveDor.Expense.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewExpenseClaimView : ContentView
	{
		public NewExpenseClaimView()
		{
			// Builds the XAML-declared controls; named elements stay null until this call.
			InitializeComponent();
		}
	}
}
