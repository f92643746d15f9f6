/*
 * Code-behind for a content view whose XAML is compiled at build time; the constructor just loads
 * that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Calvetro.FieldService.ViewModels;

namespace Calvetro.FieldService.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainCardView : ContentView
    {
        public MainCardView()
        {
            InitializeComponent();
        }
    }
}
