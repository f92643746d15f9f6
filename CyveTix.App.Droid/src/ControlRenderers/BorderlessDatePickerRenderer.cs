/*
 * Styles the native date picker field: a GradientDrawable with no stroke replaces the platform
 * underline, and the text takes the NeutralSuperDark app color. All of this runs once per element
 * change, and it returns before any styling if no native control exists yet.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;
using DatePicker = Xamarin.Forms.DatePicker;


namespace CyveTix.App.Droid.ControlRenderers
{
  public class BorderlessDatePickerRenderer : DatePickerRenderer
  {
    private DatePicker _element;
    private DatePickerDialog _dialog;

    public BorderlessDatePickerRenderer(Context context)
        : base(context)
    {
    }

    protected override void OnElementChanged(
        ElementChangedEventArgs<DatePicker> e)
    {

      base.OnElementChanged(e);

      if (Control == null)
      {
        return;
      }

      var _gd = new GradientDrawable();
      // With a zero stroke width the LightGray color is never drawn; the drawable only replaces
      // the default background.
      _gd.SetStroke(0, Color.LightGray);
      Control.SetBackgroundDrawable(_gd);

      Control.SetTextColor(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["NeutralSuperDark"]).ToAndroid());

    }
  }
}
