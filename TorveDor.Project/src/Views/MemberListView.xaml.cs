/*
 * Code-behind for the member list view; its XAML is compiled at build time and loaded in the
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Project.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberListView : ContentView
    {
        public MemberListView()
        {
            InitializeComponent();
        }
    }
}
