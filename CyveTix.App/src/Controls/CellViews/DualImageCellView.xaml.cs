/*
 * A cell view that loads its compiled XAML layout and, when it appears, forwards that event to a
 * binding context implementing IPageLifeCylceEvents.
 */
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DualImageCellView : BaseViewCell
    {
        public DualImageCellView() => InitializeComponent();

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A null binding context or one of another type fails this match, so nothing is
            // notified.
            if (BindingContext is IPageLifeCylceEvents viewModel)
                viewModel.OnAppearing();
        }
    }
}
