/*
 * Compiled XAML list cell that forwards its own appearance to a binding context implementing
 * IPageLifeCylceEvents.
 */
namespace TorveDor.Survey.Controls.CellViews
{
    using CyveTix.App.Controls;
    using CyveTix.App.Helpers;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyListCell : BaseViewCell
    {
        public SurveyListCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base call runs first; a null or non-implementing binding context is skipped.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
