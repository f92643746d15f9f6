using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleChoiceQuestionCell : CyveTix.App.Controls.NonTappableViewCell
    {
        public SingleChoiceQuestionCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the appearing event on only when the binding context implements
        /// IPageLifeCylceEvents; a null or other context is skipped.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
