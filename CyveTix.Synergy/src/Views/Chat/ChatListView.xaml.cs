/*
 * Code-behind for a XAML content view that only loads its compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.Chat
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ChatListView : ContentView
  {
    public ChatListView()
    {
      InitializeComponent();
    }
  }
}
