/*
 * Android picker renderer that removes the native control's background, hiding its underline, and
 * sets a text size of 14 whenever an element is attached and the control exists.
 */
using Android.Content;
using Android.Graphics.Drawables;

using CyveTix.App.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CyveTix.App.Droid.ControlRenderers
{
    public class BorderlessPickerRenderer : PickerRenderer
    {
        public BorderlessPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if(Control != null)
            {
                Control.SetBackground(null);
                Control.TextSize = 14.0f;
            }
        }
    }
}
