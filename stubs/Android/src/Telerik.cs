// Stand-in for Telerik UI for Xamarin's Android side (Com.Telerik.Widget.Calendar, the native
// calendar, and Telerik.XamarinForms.Common.Android): the members 019's calendar renderer sets, kept
// as plain values; nothing is drawn.
using Android.Content;

namespace Com.Telerik.Widget.Calendar.Agendaview.Styles
{
    public class AgendaStickyHeaderStyle : Java.Lang.Object
    {
        public int StickyHeaderBackgroundColor { get; set; }

        public int StickyHeaderTextColor { get; set; }
    }
}

namespace Com.Telerik.Widget.Calendar.Data.Events
{
    /// <summary>Imported by 019's renderer; nothing of it is used.</summary>
    public class EventsManager : Java.Lang.Object
    {
    }
}

namespace Com.Telerik.Widget.Calendar.Dayview
{
    public class DayEventsViewStyle : Java.Lang.Object
    {
        public int TodayBackgroundColor { get; set; }
    }

    public class DayView : Java.Lang.Object
    {
        public DayEventsViewStyle AllDayEventsViewStyle { get; } = new DayEventsViewStyle();
    }
}

namespace Com.Telerik.Widget.Calendar.Agendaview
{
    public class AgendaLayout : Java.Lang.Object
    {
        public Styles.AgendaStickyHeaderStyle AgendaStickyHeaderStyle { get; set; }
    }

    public class AgendaView : Android.Views.View
    {
        public AgendaView(Context context) : base(context)
        {
        }
    }
}

namespace Com.Telerik.Widget.Calendar
{
    /// <summary>The native calendar: its agenda, day view and week settings.</summary>
    public class RadCalendarView : Android.Widget.FrameLayout
    {
        public RadCalendarView(Context context) : base(context)
        {
            AgendaView = new Agendaview.AgendaView(context);
        }

        public Agendaview.AgendaView AgendaView { get; }

        public Agendaview.AgendaLayout AgendaLayout { get; } = new Agendaview.AgendaLayout();

        public Dayview.DayView DayView { get; } = new Dayview.DayView();

        public int WeekHeightRequest { get; set; }

        public bool StretchInWeekMode { get; private set; }

        public void SetStretchInWeekMode(bool value) => StretchInWeekMode = value;
    }
}

namespace Telerik.XamarinForms.Common.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroidColor(this Xamarin.Forms.Color color) => Xamarin.Forms.Platform.Android.ColorExtensions.ToAndroid(color);
    }
}
