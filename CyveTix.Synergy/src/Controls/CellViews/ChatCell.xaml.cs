/*
 * Chat list cell built from compiled XAML that passes its appearing event on to its binding
 * context when that context implements IPageLifeCylceEvents.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;

namespace CyveTix.Synergy.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatCell : NonTappableViewCell
    {
        public ChatCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // After the base handling, a null binding context or one of any other type is skipped
            // without error.
            base.OnAppearing();
            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
