/*
 * View cell built from compiled XAML that passes its appearing event on to its binding context
 * whenever that context implements IPageLifeCylceEvents.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;

namespace TorveDor.Survey.Controls.Cells.CellViews
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class MultipleChoiceQuestionCell : NonTappableViewCell
    {
        public MultipleChoiceQuestionCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Base handling runs first; a null context or one of another type makes the cast yield
            // null, so the forward is skipped.
            base.OnAppearing();

            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
