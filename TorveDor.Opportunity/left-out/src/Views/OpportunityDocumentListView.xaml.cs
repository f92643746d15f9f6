using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
    /// <summary>
    /// Document List tab for Opportunity main view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityDocumentListView : ContentView
    {
        #region Constructor

        /// <summary>
        /// Document List tab constructor
        /// </summary>
        public OpportunityDocumentListView()
        {
            // Builds the compiled XAML; the list, separator and no-data notice share row 2, and
            // later ones draw over earlier ones.
            InitializeComponent();
        }

        #endregion
    }
}
