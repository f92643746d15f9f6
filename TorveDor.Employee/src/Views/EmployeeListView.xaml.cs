/*
 * Code-behind for a reusable view whose layout comes from its compiled XAML.
 */
namespace TorveDor.Employee.Views
{
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms;


	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EmployeeListView : ContentView
	{
		public EmployeeListView ()
		{
			// Builds the XAML-defined children; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
