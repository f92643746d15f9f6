/*
 * Code-behind for a Xamarin.Forms content view; its constructor builds the layout from XAML
 * compiled at build time.
 */
namespace TorveDor.Opportunity.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunitiesView : ContentView
    {
        public OpportunitiesView()
        {
            this.InitializeComponent();
        }
    }
}
