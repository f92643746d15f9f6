/*
 * Draws a ShadowBlock as an outer frame with a ShadowColor background and 2-unit bottom padding,
 * wrapping an inner frame that holds the fill, so the shadow shows as a strip below it. Both
 * frames are rounded by CornerRadius. On creation, a disabled block gets a neutral light fill
 * instead of FillColor. A change to FillColor, ShadowColor or CornerRadius rebuilds both
 * backgrounds from the element's current values.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Droid.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ShadowBlock), typeof(CyveTix.App.Droid.ControlRenderers.ShadowBlockRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
	public class ShadowBlockRenderer : ViewRenderer<ShadowBlock, FrameLayout>
	{
		private FrameLayout _view;
		private FrameLayout _shadow;

		public ShadowBlockRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == nameof(ShadowBlock.FillColor) && sender is ShadowBlock ||
			    e.PropertyName == nameof(ShadowBlock.ShadowColor) || e.PropertyName == nameof(ShadowBlock.CornerRadius))
			{
				_view.SetBackgroundDrawable(GetBox(((ShadowBlock)sender).FillColor, ((ShadowBlock)sender).CornerRadius));
				_shadow.SetBackgroundDrawable(GetBox(((ShadowBlock)sender).ShadowColor, ((ShadowBlock)sender).CornerRadius));
			}
		}

		protected override void OnElementChanged(ElementChangedEventArgs<ShadowBlock> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				// The native frames are created only once per renderer, and any later element
				// reuses them.
				if (Control == null)
				{
					_shadow = new FrameLayout(Context);
					_shadow.SetBackgroundDrawable(GetBox(e.NewElement.ShadowColor, e.NewElement.CornerRadius));
					_shadow.SetPadding(0, 0, 0, (int)DroidUtilities.DpToPixels(Context, 2));

					_view = new FrameLayout(Context);
					if (e.NewElement.IsEnabled)
					{
						_view.SetBackgroundDrawable(GetBox(e.NewElement.FillColor, e.NewElement.CornerRadius));
					}
					else
					{
						_view.SetBackgroundDrawable(GetBox(CalvetroColors.NeutralLight, e.NewElement.CornerRadius));
					}

					_shadow.AddView(_view);
					SetNativeControl(_shadow);
				}
			}
		}

		private PaintDrawable GetBox(Color color, double cornerRadius)
		{
			var box = new PaintDrawable(color.ToAndroid());
			// The radius is truncated to int before conversion, so a CornerRadius of 2.7 is
			// treated as 2.
			box.SetCornerRadius(DroidUtilities.DpToPixels(Context, (int)cornerRadius));
			return box;
		}
	}
}
