/*
 * Supplies the code-behind for a Xamarin.Forms view whose layout is defined in compiled XAML.
 */
using TorveDor.Request.HourEntry.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.HourEntry.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HourEntryTitlebarView : ContentView
    {
        public HourEntryTitlebarView()
        {
            // Builds the child elements declared in XAML, so it must run before the view is used.
            InitializeComponent();
        }
    }
}
