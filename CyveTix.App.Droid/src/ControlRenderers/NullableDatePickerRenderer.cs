/*
 * Renders NullableDatePicker, whose date may be empty: the field shows a translated placeholder
 * until a date is picked, and a tap opens a custom dialog instead of the stock one.
 * OnElementChanged stores the element, fills in a missing placeholder, registers the renderer as
 * the click listener and writes the first text; OnElementPropertyChanged rewrites the text when
 * NullableDate changes. The dialog's Done button sets both the text and NullableDate, and its
 * date-set callback also updates the base Date and clears focus.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;
using DatePicker = Xamarin.Forms.DatePicker;

[assembly: ExportRenderer(typeof(NullableDatePicker), typeof(CyveTix.App.Droid.ControlRenderers.NullableDatePickerRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
  public class NullableDatePickerRenderer : DatePickerRenderer, Android.Views.View.IOnClickListener
  {
    /// <summary>
    /// Set in OnElementChanged; OnClick and OnElementPropertyChanged read it.
    /// </summary>
    private NullableDatePicker _element;
    /// <summary>
    /// Kept so that a second tap while the dialog is showing opens nothing new.
    /// </summary>
    private DatePickerDialog _dialog;

    public NullableDatePickerRenderer(Context context)
        : base(context)
    {
    }

    public void OnClick(Android.Views.View v)
    {

      if (_dialog != null && _dialog.IsShowing)
      {
        return;
      }

      if (_element.NullableDate.HasValue)
      {
        // NullableDate counts months 1 to 12; CreateDatePickerDialog converts them to the dialog's
        // zero-based months.
        _dialog = CreateDatePickerDialog(_element.NullableDate.Value.Year, _element.NullableDate.Value.Month, _element.NullableDate.Value.Day);
      }
      else
      {
        // With no date chosen yet, the dialog opens on today.
        _dialog = CreateDatePickerDialog(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
      }
      _dialog.SetButton((int)DialogButtonType.Negative, CyveTix.App.Helpers.Translator.Translate("1021", "Cancel"), (s, e) =>
      {
        _dialog.Cancel();
      });
      // Done writes the dialog's date into the field text using the element's Format and into
      // NullableDate, whose change also makes OnElementPropertyChanged set that text.
      _dialog.SetButton((int)DialogButtonType.Positive, CyveTix.App.Helpers.Translator.Translate("31381", "Done"), (s, e) =>
      {
        Control.Text = _dialog.DatePicker.DateTime.ToString(_element.Format);
        _element.NullableDate = _dialog.DatePicker.DateTime;

        _dialog.Dismiss();
      });
      _dialog.Show();
    }

    protected override void OnElementChanged(
        ElementChangedEventArgs<DatePicker> e)
    {

      base.OnElementChanged(e);

      if (Control == null)
      {
        return;
      }

      _element = e.NewElement as NullableDatePicker;

      // A missing placeholder gets a translated default, so an empty date still shows a prompt.
      if (string.IsNullOrEmpty(_element.PlaceHolder))
      {
        _element.PlaceHolder = CyveTix.App.Helpers.Translator.Translate("35708", "Please select");
      }

      // Taps go to OnClick instead of the base renderer's own dialog handling.
      Control.SetOnClickListener(this);
      var _gd = new GradientDrawable();
      _gd.SetStroke(0, Color.LightGray);
      Control.SetBackgroundDrawable(_gd);

      // The placeholder shows only while no date is set; otherwise the date is shown in the
      // element's Format.
      if (!_element.NullableDate.HasValue && !string.IsNullOrWhiteSpace(_element.PlaceHolder))
      {
        Control.Text = _element.PlaceHolder;
      }
      else
      {
        Control.Text = _element.NullableDate.Value.ToString(_element.Format);
      }

      Control.SetTextColor(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["NeutralSuperDark"]).ToAndroid());

    }

    protected virtual DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
    {
      var view = Element;

      void onDateSet(object o, DatePickerDialog.DateSetEventArgs e)
      {
        // The native date-set event updates the base Date and marks the element as no longer
        // focused.
        view.Date = e.Date;
        ((IElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
      }

      // Android counts months from 0, so month 3 is passed as 2.
      return new DatePickerDialog(Context, onDateSet, year, month - 1, day);
    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OnElementPropertyChanged(sender, e);

      // Property changes that arrive before an element is bound are ignored.
      if (_element is null) return;

      if ("NullableDate".Equals(e.PropertyName))
      {
        if (!_element.NullableDate.HasValue && !string.IsNullOrWhiteSpace(_element.PlaceHolder))
        {
          Control.Text = _element.PlaceHolder;
        }
        else
        {
          Control.Text = _element.NullableDate.Value.ToString(_element.Format);
        }
      }
    }

  }
}
