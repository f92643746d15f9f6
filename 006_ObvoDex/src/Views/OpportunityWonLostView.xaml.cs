using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvoDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityWonLostView : ContentView
    {
        public OpportunityWonLostView()
        {
            // Builds the compiled XAML layout; every binding resolves against BindingContext.
            InitializeComponent();
        }
    }
}
