/*
 * Code-behind whose constructor only builds this ContentView from its XAML, compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectEmployeeListView : ContentView
    {
        public SelectEmployeeListView()
        {
            InitializeComponent();
        }
    }
}
