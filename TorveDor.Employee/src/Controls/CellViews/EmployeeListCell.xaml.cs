/*
 * Xamarin.Forms list cell whose appearing event is passed on to its binding context when that
 * context implements IPageLifeCylceEvents.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Employee.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeeListCell : BaseViewCell
    {
        public EmployeeListCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Base handling runs first; a binding context that is null or lacks the interface gets
            // no call.
            base.OnAppearing();

            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }
    }
}
