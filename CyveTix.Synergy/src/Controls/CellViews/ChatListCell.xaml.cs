/*
 * Code-behind of the chat list cell; the constructor only loads the compiled XAML layout.
 */
using CyveTix.App.Controls;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatListCell : BaseViewCell
    {
        public ChatListCell()
        {
            InitializeComponent();
        }
    }
}
