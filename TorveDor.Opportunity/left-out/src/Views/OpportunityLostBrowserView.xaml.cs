using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
    /// <summary>
    /// Opportunity Lost Browse page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityLostBrowserView : ContentView
    {

        /// <summary>
        /// default constructor
        /// </summary>
        public OpportunityLostBrowserView()
        {
            // Builds the list and no-data notice, which share one grid cell; the later-declared
            // notice draws on top.
            InitializeComponent();
        }
    }
}
