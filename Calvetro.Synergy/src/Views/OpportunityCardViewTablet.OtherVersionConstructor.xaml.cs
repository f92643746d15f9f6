/*
 * Supplies the parameterless constructor for a Xamarin.Forms tablet card view whose layout is
 * compiled from XAML; the constructor only builds that layout.
 */
using CyveTix.Services.Security;
using TorveDor.Report.Models;
using TorveDor.Report.Models.Enums;
using TorveDor.Report.Models.Monitor;
using TorveDor.Report.Views.Cards.AgentRequest;
using TorveDor.Request.Models.Enums;
using Calvetro.Synergy.Resources.Strings;
using Calvetro.Synergy.ViewComponents.Graphs;
using Calvetro.Synergy.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.Synergy.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityCardViewTablet : ContentView
    {
        public OpportunityCardViewTablet()
        {
            // Builds the XAML-declared element tree and assigns its named fields. Code that
            // touches those elements must come after this call, or the fields are still null.
            InitializeComponent();
        }
    }
}
