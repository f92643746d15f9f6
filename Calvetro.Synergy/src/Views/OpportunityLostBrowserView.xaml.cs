/*
 * Code-behind for a XAML-compiled view that adds no behaviour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityLostBrowserView : ContentView
    {
        public OpportunityLostBrowserView()
        {
            // Builds the element tree declared in the paired XAML.
            InitializeComponent();
        }
    }
}
