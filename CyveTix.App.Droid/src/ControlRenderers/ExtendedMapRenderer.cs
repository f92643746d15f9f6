/*
 * Renders ExtendedMap on Google Maps with a radius circle and numbered pin badges, moves to a
 * highlighted pin, and reports marker taps back to the element. RedrawCircle clears the whole
 * native map before it adds the circle, so each redraw calls it before RedrawPins, which rebuilds
 * _markers from CustomPins; in the reverse order the new markers would be wiped. Redraws happen on
 * element change, when the map becomes ready, and when the circle or pin properties change. Each
 * marker's Tag holds its MarkerId as a string, and both highlight lookup and tap reporting use it
 * to identify pins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using CyveTix.App.Controls;
using CyveTix.App.Droid.Helpers;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using static Android.Gms.Maps.GoogleMap;

[assembly: ExportRenderer(typeof(ExtendedMap), typeof(CyveTix.App.Droid.ControlRenderers.ExtendedMapRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
  public class ExtendedMapRenderer : MapRenderer, IOnMarkerClickListener
  {
    /// <summary>
    /// Markers now on the native map, replaced on every RedrawPins. Tags are MarkerId strings, with
    /// "-1" for the position pin.
    /// </summary>
    List<Marker> _markers;

    public ExtendedMapRenderer(Context context) : base(context)
    {
    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OnElementPropertyChanged(sender, e);
      // Circle and pin changes both trigger a full redraw in the same order, because clearing the
      // map for the circle also removes all markers.
      if (e.PropertyName.Equals("CircleRadius") || e.PropertyName.Equals("CirclePosition"))
      {
        RedrawCircle(sender as ExtendedMap);
        RedrawPins();
      }
      else if (e.PropertyName.Equals("CustomPins"))
      {
        RedrawCircle(sender as ExtendedMap);
        RedrawPins();
      }
      else if (e.PropertyName.Equals("HighlightedPinIdentifier"))
      {
        var ident = (sender as ExtendedMap)?.HighlightedPinIdentifier;
        // Each marker Tag is compared with the identifier; with no match, pin is null and the
        // camera and info window stay as they are.
        var pin = GetAnnotationByIdentifier(ident);
        if (pin != null)
        {
          // Moves without animation and keeps the current zoom level.
          NativeMap.MoveCamera(CameraUpdateFactory.NewLatLng(new LatLng(pin.Position.Latitude, pin.Position.Longitude)));
        }
        // Opens the marker's info window, showing the Label and Address set as title and snippet.
        pin?.ShowInfoWindow();
      }
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
    {
      base.OnElementChanged(e);
      // NativeMap may still be null here; OnMapReady repeats the redraw once the map exists.
      if (e.NewElement != null && Control != null)
      {
        RedrawCircle((ExtendedMap)e.NewElement);
        RedrawPins();
      }
    }

    Marker GetAnnotationByIdentifier(string identifier)
    {
      // The string is converted to a Java string so Equals can match the string Tag set in
      // RedrawPins.
      return _markers.FirstOrDefault(x => x.Tag.Equals((Java.Lang.Object)identifier));
    }

    void RedrawPins()
    {
      var map = Element as ExtendedMap;
      // The list is reset even when there are no pins or no map, so lookups never find markers
      // that Clear already removed.
      _markers = new List<Marker>();
      if (map.CustomPins != null && NativeMap != null)
      {
        // ARGB_8888 keeps the corners outside the round badge transparent.
        var conf = Bitmap.Config.Argb8888;

        Paint paint = new Paint();
        paint.TextAlign = Paint.Align.Center;
        paint.Color = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["ButtonForeground"]).ToAndroid();
        paint.TextSize = DroidUtilities.DpToPixels(Context, 12);

        Paint paintRect = new Paint();
        paintRect.Color = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["SecundaryAccentColor"]).ToAndroid();
        paintRect.AntiAlias = true;

        MarkerOptions actualPosition = null;
        foreach (Pin singlePin in map.CustomPins)
        {
          MarkerOptions marker = new MarkerOptions();
          marker.SetPosition(new LatLng(singlePin.Position.Latitude, singlePin.Position.Longitude));
          marker.SetTitle(singlePin.Label);
          marker.SetSnippet(singlePin.Address);

          // MarkerId -1 marks the position pin, which gets its own icon after the loop. If several
          // pins carry -1, only the last one is drawn.
          if ((int)singlePin.MarkerId != -1)
          {
            // Each numbered pin is a 20 dp square bitmap. A 10 dp corner radius makes the badge a
            // circle, and the number is centered at x = 10 dp with its baseline at 14 dp; at
            // density 2 that is a 40 px bitmap with text at (20, 28).
            Bitmap output = Bitmap.CreateBitmap((int)DroidUtilities.DpToPixels(Context, 20), (int)DroidUtilities.DpToPixels(Context, 20), conf);
            Canvas canvas = new Canvas(output);
            canvas.DrawRoundRect(new RectF(0, 0, DroidUtilities.DpToPixels(Context, 20), DroidUtilities.DpToPixels(Context, 20)), DroidUtilities.DpToPixels(Context, 10), DroidUtilities.DpToPixels(Context, 10), paintRect);
            canvas.DrawText(singlePin.MarkerId.ToString(), DroidUtilities.DpToPixels(Context, 10), DroidUtilities.DpToPixels(Context, 14), paint);
            marker.SetIcon(BitmapDescriptorFactory.FromBitmap(output));
            var m = NativeMap.AddMarker(marker);
            m.Tag = singlePin.MarkerId.ToString();
            _markers.Add(m);
          }
          else
          {
            actualPosition = marker;
          }
        }
        if (actualPosition != null)
        {
          Bitmap output = Bitmap.CreateBitmap((int)DroidUtilities.DpToPixels(Context, 20), (int)DroidUtilities.DpToPixels(Context, 20), conf);
          Canvas canvas = new Canvas(output);
          Paint accentPaint = new Paint();
          accentPaint.Color = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["SecundaryAccentColor"]).ToAndroid();
          accentPaint.AntiAlias = true;


          Paint whitePaint = new Paint();
          whitePaint.Color = Android.Graphics.Color.White;
          whitePaint.AntiAlias = true;

          // Three concentric circles form a target icon: a 20 dp accent disc, a 16 dp white disc
          // inset 2 dp, and an 8 dp accent dot inset 6 dp.
          canvas.DrawRoundRect(new RectF(0, 0, DroidUtilities.DpToPixels(Context, 20), DroidUtilities.DpToPixels(Context, 20)), DroidUtilities.DpToPixels(Context, 10), DroidUtilities.DpToPixels(Context, 10), accentPaint);
          canvas.DrawRoundRect(new RectF(DroidUtilities.DpToPixels(Context, 2), DroidUtilities.DpToPixels(Context, 2), DroidUtilities.DpToPixels(Context, 18), DroidUtilities.DpToPixels(Context, 18)), DroidUtilities.DpToPixels(Context, 9), DroidUtilities.DpToPixels(Context, 9), whitePaint);
          canvas.DrawRoundRect(new RectF(DroidUtilities.DpToPixels(Context, 6), DroidUtilities.DpToPixels(Context, 6), DroidUtilities.DpToPixels(Context, 14), DroidUtilities.DpToPixels(Context, 14)), DroidUtilities.DpToPixels(Context, 7), DroidUtilities.DpToPixels(Context, 7), accentPaint);

          actualPosition.SetIcon(BitmapDescriptorFactory.FromBitmap(output));

          var m = NativeMap.AddMarker(actualPosition);
          m.Tag = "-1";
          // A higher ZIndex keeps the position marker above any numbered pin that overlaps it.
          m.ZIndex = 2.0f;
          _markers.Add(m);
        }
      }

    }

    protected override void OnMapReady(GoogleMap map)
    {
      base.OnMapReady(map);
      // Zoom buttons are hidden and pinch zoom stays enabled.
      map.UiSettings.ZoomControlsEnabled = false;
      map.UiSettings.ZoomGesturesEnabled = true;
      // The renderer receives marker taps itself through OnMarkerClick.
      NativeMap.SetOnMarkerClickListener(this);

      if (ThemeHelper.ThemeIsBasedOnDark(ThemeHelper.GetCurrentTheme()))
      {
        // Dark-based themes load the DarkMap style resource; other themes keep the default map
        // style.
        NativeMap.SetMapStyle(MapStyleOptions.LoadRawResourceStyle(Context, Resource.Drawable.DarkMap));
      }

      // Content requested before the map was ready is drawn now, circle first.
      if (Element is ExtendedMap extendedMap)
      {
        RedrawCircle(extendedMap);
        RedrawPins();
      }
    }

    void RedrawCircle(ExtendedMap map)
    {
      // Clear removes every circle and every marker, not only the old circle.
      NativeMap?.Clear();



      var circleOptions = new CircleOptions();
      circleOptions.InvokeCenter(new LatLng(map.CirclePosition.Latitude, map.CirclePosition.Longitude));
      // The native radius is in meters, so CircleRadius is multiplied by 1000; a value of 2.5
      // gives a 2500 m circle.
      circleOptions.InvokeRadius(map.CircleRadius * 1000.0);

      var circColor = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["SecundaryAccentColor"]);

      // The fill is the accent color at 15% alpha, and the stroke is the solid accent color at
      // width 2.
      circleOptions.InvokeFillColor(new Xamarin.Forms.Color(circColor.R, circColor.G, circColor.B, 0.15).ToAndroid());
      circleOptions.InvokeStrokeColor(circColor.ToAndroid());
      circleOptions.InvokeStrokeWidth(2);

      NativeMap?.AddCircle(circleOptions);
    }

    public bool OnMarkerClick(Marker marker)
    {
      // The tag is the MarkerId string from RedrawPins and is passed to the element as the pin
      // identifier.
      var tag = marker.Tag;
      (Element as ExtendedMap)?.InvokePinTapped(tag.ToString());
      // Returning false lets Google Maps still run its default tap behavior, centering on the
      // marker and opening its info window.
      return false;
    }
  }
}
