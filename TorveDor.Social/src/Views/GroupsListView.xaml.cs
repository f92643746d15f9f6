/*
 * Only loads this view's XAML, compiled at build time, through InitializeComponent; it adds no
 * behaviour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupsListView : ContentView
    {
        public GroupsListView()
        {
            InitializeComponent();
        }
    }
}
