/*
 * Code-behind for a compiled-XAML content view; the constructor only loads its markup.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace TorveDor.Request.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestCardEditViewTablet : ContentView
    {
        public RequestCardEditViewTablet()
        {
            // Named XAML elements are null until this runs.
            InitializeComponent();
        }
    }
}
