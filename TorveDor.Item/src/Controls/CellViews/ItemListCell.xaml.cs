/*
 * Shows a list cell from compiled XAML and, when it appears, passes that event on to its binding
 * context if that context implements IPageLifeCylceEvents.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Helpers;
using CyveTix.App.Controls;

namespace TorveDor.Item.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemListCell : BaseViewCell
    {
        public ItemListCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // After base handling, a binding context that is null or of another type is skipped
            // without error.
            base.OnAppearing();
            (this.BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
