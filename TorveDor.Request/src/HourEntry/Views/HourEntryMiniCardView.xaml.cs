/*
 * Code-behind for a Xamarin.Forms view whose layout is declared in XAML.
 */
using TorveDor.Request.HourEntry.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.HourEntry.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HourEntryMiniCardView : ContentView
    {
        public HourEntryMiniCardView()
        {
            // Loads the XAML-declared child elements; the view is empty until this runs.
            InitializeComponent();
        }
    }
}
