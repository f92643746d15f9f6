/*
 * Code-behind for a ContentView; the constructor loads its XAML layout, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestTypeListView : ContentView
    {
        public RequestTypeListView()
        {
            InitializeComponent();
        }
    }
}
