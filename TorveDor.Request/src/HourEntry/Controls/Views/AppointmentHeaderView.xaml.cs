/*
 * Xamarin.Forms content view whose entire layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.HourEntry.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentHeaderView : ContentView
    {
        public AppointmentHeaderView()
        {
            // Builds the XAML-declared content; skipping it leaves the view empty.
            InitializeComponent();
        }
    }
}
