/*
 * Connects native SeekBar events to ExtendedSlider's commands: every progress change runs
 * ProgressChanged with the value mapped into the element's range, and lifting the finger runs
 * Done. Handlers are attached to the native control when a new element arrives and removed from
 * the stored control when the old element leaves.
 */
using System;
using Android.Content;
using Android.Widget;
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AApplication = Android.App.Application;
using FFlex = Xamarin.Forms.FlexDirection;

[assembly: ExportRenderer(typeof(ExtendedSlider), typeof(CyveTix.App.Droid.ControlRenderers.ExtendedSliderRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
  public class ExtendedSliderRenderer : SliderRenderer
  {
    SeekBar _nativeSlider;

    public ExtendedSliderRenderer(Context context)
        : base(context)
    {
    }

    void _nativeSlider_changed(object sender, SeekBar.ProgressChangedEventArgs e)
    {
      // Maps native progress on a 0 to 1000 scale into Minimum..Maximum. With Minimum 10, Maximum
      // 20 and Progress 250, the command receives 10 + 10 × 0.25 = 12.5.
      var progress = Element.Minimum + ((Element.Maximum - Element.Minimum) * ((double)_nativeSlider.Progress / 1000.0));
      (Element as ExtendedSlider).ProgressChanged?.Execute(progress);
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
    {
      base.OnElementChanged(e);
      // Removing the handlers first stops the old element's commands from running on later native
      // events.
      if (e.OldElement != null)
      {
        if (_nativeSlider != null)
        {
          _nativeSlider.StopTrackingTouch -= _nativeSlider_StopTrackingTouch;
          _nativeSlider.ProgressChanged -= _nativeSlider_changed;
        }
      }

      if (e.NewElement != null)
      {
        _nativeSlider = Control;
        _nativeSlider.StopTrackingTouch += _nativeSlider_StopTrackingTouch;
        _nativeSlider.ProgressChanged += _nativeSlider_changed;
      }
    }

    private void _nativeSlider_StopTrackingTouch(object sender, SeekBar.StopTrackingTouchEventArgs e)
    {
      var slider = Element as ExtendedSlider;
      // Done receives the native SeekBar as its parameter, not the slider value.
      slider?.Done?.Execute(sender);
    }
  }
}
