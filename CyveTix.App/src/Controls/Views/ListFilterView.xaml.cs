/*
 * A content view that loads its XAML layout, then sets the item template FilterList uses to render
 * each bound item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListFilterView : ContentView
    {
        public ListFilterView()
        {
            InitializeComponent();
            // This must follow InitializeComponent, since FilterList stays null until the XAML is
            // loaded.
            BindableLayout.SetItemTemplate(FilterList, CreateFilterItemTemplate());
        }

        private void BorderlessEntry_Focused(object sender, FocusEventArgs e)
        {

        }
    }
}
