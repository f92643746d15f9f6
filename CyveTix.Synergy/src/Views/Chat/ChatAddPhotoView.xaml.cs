/*
 * Code-behind for a chat photo view that hands itself to its bound view model, so the model can
 * scroll the stacked children to the last one.
 */
using System.Linq;
using CyveTix.Synergy.ViewModels.Chat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.Chat
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ChatAddPhotoView
  {
    public ChatAddPhotoView()
    {
      InitializeComponent();
    }

    public void ScrollToEnd()
    {
      var lastElement = Stacky.Children.LastOrDefault();
      // An empty stack yields null, so nothing scrolls.
      if (lastElement != null)
      {
        // The scroll is not awaited and finishes after this method returns.
        Scrolly.ScrollToAsync(lastElement, ScrollToPosition.End, true);
      }
    }

    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();
      if (BindingContext is IChatAddPhotoViewModel viewModel)
      {
        viewModel.View = this;
      }
    }
  }
}
