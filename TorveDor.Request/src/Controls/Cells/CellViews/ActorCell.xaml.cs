/*
 * A compiled XAML cell that passes its appearing event on to its binding context.
 */
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;

namespace TorveDor.Request.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActorCell : BaseViewCell
    {
        public ActorCell() {
            InitializeComponent();
        }

        /// <summary>
        /// The base handler runs first; the forward is skipped when BindingContext is null or does
        /// not implement IPageLifeCylceEvents.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();

            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
