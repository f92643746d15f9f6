// Stand-in for the Android renderers of two Xamarin.Forms libraries the heads extend:
// Xamarin.Forms.Maps.Android's MapRenderer (over the Google map of Libraries.cs) and Telerik's
// calendar renderer (over the native calendar of Telerik.cs). They keep their element and native
// control; nothing draws them.
using Android.Content;
using Android.Gms.Maps;
using Android.OS;
using Com.Telerik.Widget.Calendar;
using Telerik.XamarinForms.Input;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

namespace Android.Gms.Maps
{
    public class MapView : Android.Widget.FrameLayout
    {
        public MapView(Context context) : base(context)
        {
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>
    {
        public MapRenderer(Context context) : base(context)
        {
        }

        /// <summary>The Google map, once it is ready.</summary>
        protected GoogleMap NativeMap { get; private set; }

        protected override MapView CreateNativeControl() => new MapView(Context);

        /// <summary>As on a phone, the map becomes ready after the element is set.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && NativeMap == null)
            {
                var map = new GoogleMap();
                new Handler(Looper.MainLooper).Post(() => OnMapReady(map));
            }
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
        }
    }
}

namespace Telerik.XamarinForms.InputRenderer.Android
{
    public class CalendarRenderer : ViewRenderer<RadCalendar, RadCalendarView>
    {
        public CalendarRenderer(Context context) : base(context)
        {
        }

        protected override RadCalendarView CreateNativeControl() => new RadCalendarView(Context);
    }
}
