/*
 * A ContentView whose layout comes from its paired XAML, compiled at build time rather than parsed
 * at runtime.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentCardViewTablet : ContentView
    {
        public AppointmentCardViewTablet()
        {
            // Builds the XAML-declared elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
