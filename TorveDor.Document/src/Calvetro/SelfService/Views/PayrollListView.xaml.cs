/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
namespace Calvetro.SelfService.Views
{
    using CyveTix.App;
    using CyveTix.App.Controls;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayrollListView : ContentView
    {
        public PayrollListView()
        {
            // Builds the XAML-declared controls; they are unusable before this call.
            InitializeComponent();
        }
    }
}
