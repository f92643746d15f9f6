/*
 * Code-behind for a XAML content view; the constructor only loads the compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.Chat
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ChatSelectionView : ContentView
  {
    public ChatSelectionView()
    {
      InitializeComponent();
    }
  }
}
