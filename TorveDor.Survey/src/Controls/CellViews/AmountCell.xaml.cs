/*
 * A view cell built from compiled XAML that passes its appearing event on to its binding context.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DecimalNumericCell : NonTappableViewCell
    {
        public DecimalNumericCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base handler runs first, then the call is forwarded. The forward is skipped when the
        /// binding context is null or does not implement IPageLifeCylceEvents.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            (this.BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
