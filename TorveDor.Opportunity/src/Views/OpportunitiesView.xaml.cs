/*
 * Code-behind for a Xamarin.Forms content view that adds no logic of its own beyond building its
 * XAML layout.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TorveDor.Opportunity.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunitiesView : ContentView
    {
        public OpportunitiesView()
        {
            // Must run before any named XAML element is used.
            InitializeComponent();
        }
    }
}
