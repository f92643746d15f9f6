/*
 * Code-behind for a XAML-compiled view that passes its appearing event on to its binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;

namespace TorveDor.Account.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountListCellModelView
    {
        public AccountListCellModelView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Base handling runs first; a binding context that is null or does not implement
        /// IPageLifeCylceEvents gets no call.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
