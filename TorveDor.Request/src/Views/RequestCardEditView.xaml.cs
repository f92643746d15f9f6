/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Constants;
using CyveTix.App.Models;
using CyveTix.Synergy.Models;
using CyveTix.App.Helpers;
using CyveTix.App.Controls;

namespace TorveDor.Request.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestCardEditView : ContentView
    {
        public RequestCardEditView()
        {
            // Builds the elements declared in the XAML, so named controls are null until this call
            // returns.
            InitializeComponent ();
        }
    }
}
