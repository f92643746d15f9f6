/*
 * Code-behind that only loads the sorting list's layout from its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SortingListView : ContentView
    {
        public SortingListView()
        {
            InitializeComponent();
        }
    }
}
