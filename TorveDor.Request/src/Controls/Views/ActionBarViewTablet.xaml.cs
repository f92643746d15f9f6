/*
 * A Xamarin.Forms content view whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionBarViewTablet : ContentView
    {
        public ActionBarViewTablet()
        {
            // Builds the XAML-defined child controls; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
