/*
 * A XAML-compiled list cell that passes its appearing event on to its binding context.
 */
namespace TorveDor.Survey.Controls.CellViews {
    using CyveTix.App.Controls;
    using CyveTix.App.Helpers;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyHourEntryCell : BaseViewCell {
        public SurveyHourEntryCell() {
            InitializeComponent();
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            // The pattern match skips a null binding context or one that does not implement the
            // lifecycle interface.
            if (BindingContext is IPageLifeCylceEvents viewModel)
                viewModel.OnAppearing();
        }
    }
}
