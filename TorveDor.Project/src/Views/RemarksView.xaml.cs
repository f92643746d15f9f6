/*
 * Code-behind for a XAML content view that only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Project.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemarksView : ContentView
    {
        public RemarksView()
        {
            InitializeComponent();
        }
    }
}
