/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Absence.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeOffCardView : ContentView
    {
        public TimeOffCardView()
        {
            // Builds the XAML-declared children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
