/*
 * Content view whose constructor only loads the layout declared in XAML.
 */
using Xamarin.Forms;

namespace TorveDor.Item.Views
{
    public partial class ItemCardFullView : ContentView
    {
        public ItemCardFullView()
        {
            InitializeComponent();
        }
    }
}
