/*
 * Code-behind for a Xamarin.Forms view whose layout comes from build-time-compiled XAML.
 */
using CyveTix.App;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvoDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityRequestListView : ContentView
    {
        public OpportunityRequestListView()
        {
            // Builds the XAML-declared children; they are null before this call.
            InitializeComponent();
        }
    }
}
