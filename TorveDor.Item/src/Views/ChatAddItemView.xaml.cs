/*
 * Popup view for picking a chat item; its constructor only loads XAML.
 */
using Xamarin.Forms;

namespace TorveDor.Item.Views
{
    public partial class ChatAddItemView : ContentView
    {
        public ChatAddItemView()
        {
            InitializeComponent();
        }
    }
}
