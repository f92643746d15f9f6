/*
 * Code-behind for a content view whose whole layout comes from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Employee.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeeCardViewTablet : ContentView
    {

        public EmployeeCardViewTablet()
        {
            // Builds the XAML tree; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
