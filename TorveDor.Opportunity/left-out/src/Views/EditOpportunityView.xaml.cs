/*
 * Code-behind for a Xamarin.Forms ContentView whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class EditOpportunityView : ContentView
  {
    public EditOpportunityView()
    {
      // Loads the controls declared in the XAML into this view.
      InitializeComponent();
    }
  }
}
