/*
 * Code-behind for a ContentView whose layout is declared in XAML and compiled at build time.
 */
using CyveTix.App.ViewModels;
using SQLite;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationCenterView : ContentView
    {
         public NotificationCenterView()
        {
            // Builds the XAML-declared elements, and named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
