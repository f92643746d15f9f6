using TorveDor.Opportunity.ViewModels;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityCardView : ContentView
    {
    }
}
