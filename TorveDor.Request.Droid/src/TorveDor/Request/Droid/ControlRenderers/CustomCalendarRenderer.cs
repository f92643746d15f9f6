/*
 * Styles every Android RadCalendar using colours from the app's shared resources once the native
 * calendar exists. The agenda, its sticky header and today's all-day row use
 * "CalendarBackgroundColor", header text uses "NeutralSuperDark", and week mode gets a fixed
 * height and stretches to full width.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Com.Telerik.Widget.Calendar;
using Com.Telerik.Widget.Calendar.Agendaview.Styles;
using Com.Telerik.Widget.Calendar.Data.Events;
using CyveTix;
using Telerik.XamarinForms.Common.Android;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.InputRenderer.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(RadCalendar), typeof(TorveDor.Request.Droid.ControlRenderers.CustomCalendarRenderer))]
namespace TorveDor.Request.Droid.ControlRenderers
{
  public class CustomCalendarRenderer : CalendarRenderer
  {
    public CustomCalendarRenderer(Context context) : base(context)
    {
    }

    protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<RadCalendar> e)
    {
      base.OnElementChanged(e);
      var nativeControl = Control;
      // With no native calendar there is nothing to style, so return before reading any resources.
      if (nativeControl == null)
        return;
      // Both lookups throw if a key is missing or its value is not a Xamarin.Forms Color; the
      // native setters take Android colours, hence ToAndroidColor.
      Color backgroundColor = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["CalendarBackgroundColor"]).ToAndroidColor();
      Color textColor = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["NeutralSuperDark"]).ToAndroidColor();

      // set background color
      nativeControl.AgendaView.SetBackgroundColor(backgroundColor);

      // all day events background color
      nativeControl.DayView.AllDayEventsViewStyle.TodayBackgroundColor = (int)backgroundColor;

      // adjust height
      nativeControl.WeekHeightRequest = 140;

      // adjust width to screen width
      nativeControl.SetStretchInWeekMode(true);

      // agenda header style
      AgendaStickyHeaderStyle agendaStickyHeaderStyle = new AgendaStickyHeaderStyle
      {
        StickyHeaderBackgroundColor = (int)backgroundColor,
        StickyHeaderTextColor = (int)textColor
      };
      // Sharing backgroundColor with the agenda view keeps the sticky header the same colour as
      // the list beneath it.
      nativeControl.AgendaLayout.AgendaStickyHeaderStyle = agendaStickyHeaderStyle;

    }
  }
}
