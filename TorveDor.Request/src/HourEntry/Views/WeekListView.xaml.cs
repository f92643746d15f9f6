/*
 * Builds this view's element tree from its XAML and keeps references to the two named Grid panels
 * in fields.
 */
namespace TorveDor.Request.HourEntry.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using TorveDor.Request.HourEntry.Helpers.Collections;
    using Helpers;

    public partial class WeekListView : ContentView
    {
        private Grid ModePanel;
        private Grid DatePanel;

        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(WeekListView));
            // These lookups come after LoadFromXaml because the named elements only exist once the
            // tree is built.
            ModePanel = this.FindByName<Grid>("ModePanel");
            DatePanel = this.FindByName<Grid>("DatePanel");
        }
    }
}
