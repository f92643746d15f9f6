/*
 * A survey group cell that forwards its own appearing event to its binding context when that
 * context implements IPageLifeCylceEvents.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyveTix.App.Helpers;
using CyveTix.App.Controls;

namespace TorveDor.Survey.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyGroupCell : BaseViewCell
    {
        public SurveyGroupCell()
        {
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// A binding context that is null or of another type is skipped without error.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }

        #endregion
    }
}
