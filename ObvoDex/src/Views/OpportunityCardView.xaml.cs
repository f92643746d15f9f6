using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvoDex.Views
{
    /// <summary>
    /// UI representation of Opportunity in a card format.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpportunityCardView : ContentView
	{
		public OpportunityCardView ()
		{
			// Loads the markup layout; without it the card shows nothing.
			InitializeComponent ();
		}
	}
}
