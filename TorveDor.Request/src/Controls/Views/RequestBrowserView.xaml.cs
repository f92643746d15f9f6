/*
 * Code-behind for a content view whose layout lives in compiled XAML and is built when the view is
 * constructed.
 */
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Request.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestBrowserView : ContentView
    {
        public RequestBrowserView()
        {
            // Creates the controls declared in the XAML; they cannot be used before this call
            // returns.
            InitializeComponent();
        }
    }
}
