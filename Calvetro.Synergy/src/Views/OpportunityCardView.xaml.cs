/*
 * Code-behind for a XAML content view whose constructor only loads the compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityCardView : ContentView
    {
        public OpportunityCardView()
        {
            // Builds the child controls declared in the XAML.
            InitializeComponent();
        }
    }
}
