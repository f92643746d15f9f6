/*
 * Code-behind for a XAML content view; constructing it loads the compiled markup and adds no
 * behaviour of its own.
 */
using CyveTix.App.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Views;
using TorveDor.Request.ViewModels;
using CyveTix.App.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityLostBrowserView : ContentView{
        public OpportunityLostBrowserView()
        {
            // Creates the XAML-declared elements; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
