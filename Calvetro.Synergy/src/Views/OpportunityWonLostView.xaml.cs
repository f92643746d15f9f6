/*
 * Code-behind for a content view whose XAML is compiled at build time and which adds no logic of
 * its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityWonLostView : ContentView
    {
        public OpportunityWonLostView()
        {
            // Builds the child elements declared in the paired XAML, so it must run before they
            // are used.
            InitializeComponent();
        }
    }
}
