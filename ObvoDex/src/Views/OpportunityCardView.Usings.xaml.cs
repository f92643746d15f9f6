using CyveTix.ObservableObjects;
using CyveTix.Services;
using ObvoDex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvoDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpportunityCardView : ContentView
    {
    }
}
