/*
 * Registers an Android effect named "DropShadowEffect" that turns an attached ViewShadowEffect
 * into elevation: its radius becomes Elevation, and the mean of its X and Y distances becomes
 * TranslationZ.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;
using System.Linq;
using Android.Views;
using Android.Widget;
using CyveTix.App.Effects;

[assembly: ResolutionGroupName("PeldeZo")]
[assembly: ExportEffect(typeof(CyveTix.App.Droid.DropShadowEffect), "DropShadowEffect")]
namespace CyveTix.App.Droid
{
 public class DropShadowEffect : PlatformEffect
 {
  protected override void OnAttached()
  {
   try
   {
    var view = Control ?? Container;
    var effect = (CyveTix.App.Effects.ViewShadowEffect)Element.Effects.FirstOrDefault(e => e is CyveTix.App.Effects.ViewShadowEffect);
    if (effect != null)
    {
     var r = effect.Radius;
     var color = effect.Color.ToAndroid();

     view.Elevation = r; // Android 5.0+
     // For example, distances of 4 and 6 give a TranslationZ of 5.
     view.TranslationZ = (effect.DistanceX + effect.DistanceY) / 2;  // Android 5.0+
    }
   }
   catch (Exception ex)
   {
    // A failure while attaching is logged and swallowed, which leaves the view without a shadow.
    Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
   }
  }

  protected override void OnDetached()
  {
  }
 }

}
