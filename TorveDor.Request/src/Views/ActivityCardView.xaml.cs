/*
 * Code-behind for a compiled XAML content view whose constructor only loads its markup.
 */
using CyveTix.Synergy;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.App.Helpers;

namespace TorveDor.Request.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ActivityCardView : ContentView
  {

    public ActivityCardView()
    {
      // Without this call the XAML-defined child elements are never created.
      InitializeComponent();

    }

  }

}
