/*
 * Reusable view whose layout is defined in XAML and compiled at build time.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ZALREZOHourOverviewView : ContentView
	{
		public ZALREZOHourOverviewView()
		{
			// Loads the XAML layout; any x:Name fields stay null until this runs.
			InitializeComponent();
		}
	}
}
