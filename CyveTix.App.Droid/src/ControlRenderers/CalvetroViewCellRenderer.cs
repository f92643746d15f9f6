/*
 * Renders view cells by passing cell creation and cell property changes straight to the
 * Xamarin.Forms base renderer, so cells look and update exactly as with the stock
 * ViewCellRenderer. The parameterless constructor adds no setup.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AApplication = Android.App.Application;
using AColor = Android.Graphics.Color;
using ApplicationTheme = Xamarin.Forms.Application;

namespace CyveTix.App.Droid.ControlRenderers
{
  public class CalvetroViewCellRenderer : ViewCellRenderer
  {
    public CalvetroViewCellRenderer()
    {
    }

    /// <summary>
    /// Returns the base renderer's view as is; the base class decides whether convertView is
    /// reused.
    /// </summary>
    protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
    {
      return base.GetCellCore(item, convertView, parent, context);
    }

    protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OnCellPropertyChanged(sender, e);
    }
  }
}
