/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Absence.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SickLeaveListView : ContentView
    {
        public SickLeaveListView()
        {
            // Builds the XAML-declared child elements.
            InitializeComponent();
        }
    }
}
