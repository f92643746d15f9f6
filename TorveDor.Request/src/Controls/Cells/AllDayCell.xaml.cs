/*
 * Code-behind for a XAML content view; its constructor only loads the build-time-compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllDayCell : ContentView
    {
        public AllDayCell()
        {
            // Creates the elements declared in the paired XAML before anything can use them.
            InitializeComponent();
        }
    }
}
