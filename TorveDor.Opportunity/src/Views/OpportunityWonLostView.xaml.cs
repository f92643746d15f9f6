/*
 * Xamarin.Forms content view whose layout comes from its compiled XAML, which the constructor
 * builds through InitializeComponent.
 */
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
