/*
 * A list cell built from compiled XAML that passes its appearing event on to its binding context,
 * so the bound view model can react when the cell shows.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Synergy;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyAllQACell : NonTappableViewCell
    {
        public SurveyAllQACell() => InitializeComponent();

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A null binding context, or one without this interface, is skipped without error.
            if (BindingContext is IPageLifeCylceEvents viewModel)
            {
                viewModel.OnAppearing();
            }
        }
    }
}
