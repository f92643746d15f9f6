/*
 * Paired with ItemListViewModel in ItemModule; its constructor only loads XAML.
 */
using Xamarin.Forms;

namespace TorveDor.Item.Views
{
	public partial class ItemListView : ContentView
    {
        public ItemListView()
        {
            InitializeComponent();
        }
    }
}
