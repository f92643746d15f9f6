/*
 * Builds the calendar card view, a content view implementing ICalendarView, from its compiled XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telerik.XamarinForms.Input;

namespace TorveDor.Request.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarCardView : ContentView, ICalendarView
    {
        public CalendarCardView()
        {
            // Loads the XAML markup and creates its named elements.
            InitializeComponent();
        }
    }
}
