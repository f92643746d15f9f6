/*
 * A non-tappable list cell that tells its binding context when the cell appears, if that context
 * implements IPageLifeCylceEvents.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupPostCellView : NonTappableViewCell
    {
        public GroupPostCellView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The base runs first; a null binding context or one of another type is skipped
            // without error.
            base.OnAppearing();
            (this.BindingContext as IPageLifeCylceEvents )?.OnAppearing();
        }

    }
}
