/*
 * Restyles the native time picker field after the base renderer sets it up: it removes the
 * background drawable and applies 14-unit text in a fixed dark neutral color.
 */
using Android.Content;
using CyveTix.App.Controls;
using CyveTix.App.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CyveTix.App.Droid.ControlRenderers
{
	public class BorderlessTimePickerRenderer : TimePickerRenderer
	{
		public BorderlessTimePickerRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
		{
			base.OnElementChanged(e);

			if (Control == null)
				return;

			Control.SetBackground(null);
			Control.TextSize = 14f;
			Control.SetTextColor(CalvetroColors.NeutralSuperDark.ToAndroid());
		}
	}
}
