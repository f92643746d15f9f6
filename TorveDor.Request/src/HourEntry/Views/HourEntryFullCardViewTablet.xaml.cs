/*
 * A Xamarin.Forms view with no code-behind logic, whose layout comes entirely from its paired,
 * build-time-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.HourEntry.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HourEntryFullCardViewTablet : ContentView
    {
        public HourEntryFullCardViewTablet()
        {
            // Builds the XAML-defined layout; named elements from the markup are null until this
            // call.
            InitializeComponent();
        }
    }
}
