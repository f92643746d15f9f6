/*
 * Code-behind for a content view whose XAML markup is compiled at build time.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionBarView : ContentView
    {
        public ActionBarView()
        {
            // Builds the elements declared in the XAML, so it must run before any of them are
            // used.
            InitializeComponent();
        }
    }
}
