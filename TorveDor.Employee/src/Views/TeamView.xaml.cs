/*
 * Code-behind for a Xamarin.Forms view whose layout is compiled from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Employee.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamView : ContentView
    {
        public TeamView()
        {
            // Builds the XAML-declared controls, which must exist before any code uses them.
            InitializeComponent();
        }
    }
}
