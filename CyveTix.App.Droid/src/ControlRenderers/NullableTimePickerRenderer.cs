/*
 * Renders NullableTimePicker, whose time may be empty: the field shows a translated placeholder
 * until a time is set, and otherwise the time as NumberHelper.HourStringFromTimeSpan formats it.
 * OnElementChanged stores the element, fills in a missing placeholder, removes the underline and
 * sets the text and its color; OnElementPropertyChanged rewrites the text whenever NullableTime
 * changes. Opening the picker and reading the chosen time are left to the base TimePickerRenderer.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(NullableTimePicker), typeof(CyveTix.App.Droid.ControlRenderers.NullableTimePickerRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
  public class NullableTimePickerRenderer : TimePickerRenderer
  {
    /// <summary>
    /// Null until OnElementChanged runs with a native control, which OnElementPropertyChanged
    /// checks before using it.
    /// </summary>
    private NullableTimePicker _element;


    public NullableTimePickerRenderer(Context context)
        : base(context)
    {
    }

    protected override void OnElementChanged(
        ElementChangedEventArgs<TimePicker> e)
    {

      base.OnElementChanged(e);

      if (Control == null)
      {
        return;
      }

      _element = e.NewElement as NullableTimePicker;

      // A missing placeholder gets a translated default, so an empty time still shows a prompt.
      if (string.IsNullOrEmpty(_element.PlaceHolder))
      {
        _element.PlaceHolder = Translator.Translate("35708", "Please select");
      }

      // A drawable with a zero-width stroke replaces the default underlined background.
      var _gd = new GradientDrawable();
      _gd.SetStroke(0, Color.LightGray);
      Control.SetBackgroundDrawable(_gd);

      // The placeholder shows only while no time is set; otherwise the formatted time is shown.
      if (!_element.NullableTime.HasValue && !string.IsNullOrWhiteSpace(_element.PlaceHolder))
      {
        Control.Text = _element.PlaceHolder;
      }
      else
      {
        Control.Text = NumberHelper.HourStringFromTimeSpan(_element.NullableTime);
      }

      Control.SetTextColor(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["NeutralSuperDark"]).ToAndroid());

    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OnElementPropertyChanged(sender, e);

      if (_element is null) return;

      // Only NullableTime changes rewrite the text; every other property is handled by the base
      // renderer.
      if ("NullableTime".Equals(e.PropertyName))
      {
        if (!_element.NullableTime.HasValue && !string.IsNullOrWhiteSpace(_element.PlaceHolder))
        {
          Control.Text = _element.PlaceHolder;
        }
        else
        {
          Control.Text = NumberHelper.HourStringFromTimeSpan(_element.NullableTime);
        }
      }
    }

    public void OnClick(IDialogInterface dialog, int which)
    {

    }
  }
}
