/*
 * A Xamarin.Forms view whose XAML loads only when Init is called, not in the constructor, and
 * which registers itself with its binding context when that context is a CalendarWeekCellModel.
 */
namespace TorveDor.Request.Controls
{
    using TorveDor.Request.Controls.Cells.CellModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OldWeekControl : ContentView
    {
        private bool _initialized;
        private CalendarWeekCellModel _calendarData;

        public OldWeekControl()
        {
        }

        public void Init()
        {
            // Repeated Init calls build the XAML only once.
            if (!this._initialized)
            {
                this.InitializeComponent();
                this._initialized = true;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context type gives null here, so SetView is skipped.
            this._calendarData = this.BindingContext as CalendarWeekCellModel;

            this._calendarData?.SetView(this);
        }
    }
}
