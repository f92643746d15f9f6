/*
 * Loads its compiled XAML layout and, each time the cell appears, passes that appearing event on
 * to its binding context if it implements IPageLifeCylceEvents.
 */
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemQuestionCell : CyveTix.App.Controls.NonTappableViewCell
    {
        public ItemQuestionCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The base appearing logic runs first; a null or non-matching binding context then
            // gets no call.
            base.OnAppearing();

            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
