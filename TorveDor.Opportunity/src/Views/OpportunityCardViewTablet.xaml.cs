/*
 * Builds a card view whose Monitor layout creates each item from a template that keeps a reference
 * back to this card.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityCardViewTablet : ContentView
    {
        public OpportunityCardViewTablet()
        {
            // Builds the controls declared in the XAML file, compiled at build time.
            InitializeComponent();
            // Runs after InitializeComponent so that Monitor exists; each item gets a new
            // MonitorItemTemplate carrying this view.
            BindableLayout.SetItemTemplate(Monitor, new DataTemplate(() => new MonitorItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate()));
        }

        private sealed partial class MonitorItemTemplate
        {
            /// <summary>
            /// Values handed down from the card; the constructor stores only the card itself.
            /// </summary>
            internal object[] parentValues;
        }
    }
}
