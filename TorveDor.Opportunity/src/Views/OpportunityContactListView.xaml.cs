using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
    /// <summary>
    /// Lists all contacts added to the opportunity
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityContactListView : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpportunityContactListView"/> class.
        /// </summary>
        public OpportunityContactListView()
        {
            // Builds the compiled XAML tree; its bindings resolve against a BindingContext the
            // parent supplies, since none is set here.
            InitializeComponent();
        }
    }
}
