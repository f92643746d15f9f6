/*
 * Code-behind for a content view whose layout is declared in compiled XAML.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityCardView : ContentView
    {
        public OpportunityCardView()
        {
            // Builds the XAML-declared elements, so anything touching them must come after this
            // call.
            InitializeComponent();
        }
    }
}
