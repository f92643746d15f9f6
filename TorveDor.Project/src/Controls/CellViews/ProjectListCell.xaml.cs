/*
 * A list cell built from compiled XAML that passes its own appearing event on to a bound item
 * implementing IPageLifeCylceEvents.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Project.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectListCell : BaseViewCell
    {
        public ProjectListCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A null binding context, or one lacking the interface, fails this type pattern, so
            // nothing is forwarded.
            if (BindingContext is IPageLifeCylceEvents pageLifeCycleEvents)
                pageLifeCycleEvents.OnAppearing();
        }
    }
}
