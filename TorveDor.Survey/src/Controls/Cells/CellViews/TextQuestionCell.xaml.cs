/*
 * Passes the cell's appearing event on to its binding context, if that context implements
 * IPageLifeCylceEvents.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextQuestionCell : NonTappableViewCell
    {
        public TextQuestionCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The base runs first; a null binding context, or one without the interface, is
            // skipped.
            base.OnAppearing();
            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
