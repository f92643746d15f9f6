/*
 * Code-behind for a Xamarin.Forms view whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;
using TorveDor.Employee.ViewModels;

namespace TorveDor.Employee.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeeCardView : ContentView
    {
        public EmployeeCardView()
        {
            // Builds the XAML-declared children; named elements stay null until this returns.
            InitializeComponent();
        }
    }
}
