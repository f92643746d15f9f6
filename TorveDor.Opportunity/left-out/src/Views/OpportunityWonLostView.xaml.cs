/*
 * Code-behind for a Xamarin.Forms content view whose layout lives in XAML, which is compiled and
 * loaded on construction.
 */
using CyveTix.App.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityWonLostView : ContentView
    {
        public OpportunityWonLostView()
        {
            InitializeComponent();
        }
    }
}
