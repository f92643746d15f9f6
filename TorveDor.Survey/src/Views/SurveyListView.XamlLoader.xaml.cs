/*
 * Loads this view's XAML at runtime, then fills the two Grid fields by looking up elements by name
 * in the loaded tree, so the load must run before the lookups.
 */
using Xamarin.Forms;

namespace TorveDor.Survey.Views
{
    public partial class SurveyListView : ContentView
    {
        private Grid DatePanel;
        private Grid ModePanel;

        private void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::TorveDor.Survey.Views.SurveyListView));
            // The name strings must match the x:Name values in the XAML; these fields stay null
            // until this method has run.
            DatePanel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>((global::Xamarin.Forms.Element)this, "DatePanel");
            ModePanel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>((global::Xamarin.Forms.Element)this, "ModePanel");
        }
    }
}
