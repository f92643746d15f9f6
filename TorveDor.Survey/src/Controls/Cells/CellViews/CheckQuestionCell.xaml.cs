/*
 * Cell built from compiled XAML that, each time it appears, passes the appearing event on to its
 * binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.App.Controls;
using CyveTix.App.Helpers;

namespace TorveDor.Survey.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckQuestionCell : NonTappableViewCell
    {
        public CheckQuestionCell()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Binding contexts that are null or don't implement IPageLifeCylceEvents are skipped by
        /// the null-conditional call.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
