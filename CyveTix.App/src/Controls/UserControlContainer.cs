using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// Shows the view of the user control (a BaseUserControl view model) it is bound to.
    /// </summary>
    public class UserControlContainer : ContentView
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Content = (BindingContext as BaseUserControl)?.View;
        }
    }
}
