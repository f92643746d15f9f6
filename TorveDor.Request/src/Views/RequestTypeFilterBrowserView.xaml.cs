/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestTypeFilterBrowserView : Xamarin.Forms.ContentView
    {
        public RequestTypeFilterBrowserView()
        {
            // Loads the XAML-declared controls; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
