/*
 * Draws an EditableShadowBlock as two nested native frames: an outer frame with 2-unit bottom
 * padding whose background shows as a strip under the inner frame. EnableDisable picks both
 * backgrounds from IsEnabled, IsMandatory and FillColor. It runs once the frames exist and again
 * when IsEnabled or IsMandatory change, while a FillColor change repaints only the inner frame
 * directly.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Droid.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EditableShadowBlock), typeof(CyveTix.App.Droid.ControlRenderers.EditableShadowBlockRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
	public class EditableShadowBlockRenderer : ViewRenderer<EditableShadowBlock, FrameLayout>
	{
		private FrameLayout _view;
		private FrameLayout _shadow;

		public EditableShadowBlockRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == nameof(EditableShadowBlock.FillColor) && sender is EditableShadowBlock)
			{
				_view.SetBackgroundDrawable(GetBox(((EditableShadowBlock)sender).FillColor, false));
			}
			else if (e.PropertyName == nameof(VisualElement.IsEnabled) || e.PropertyName == nameof(EditableShadowBlock.IsMandatory))
			{
				if (sender is EditableShadowBlock)
				{
					EnableDisable();
				}
			}
		}

		protected override void OnElementChanged(ElementChangedEventArgs<EditableShadowBlock> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				// The frames are built only while no native control exists, so an element attached
				// later reuses the same views without recoloring them here.
				if (Control == null)
				{
					_shadow = new FrameLayout(Context);
					_shadow.SetPadding(0, 0, 0, (int)DroidUtilities.DpToPixels(Context, 2));

					_view = new FrameLayout(Context);
					EnableDisable();

					_shadow.AddView(_view);
					SetNativeControl(_shadow);
				}
			}
		}

		private PaintDrawable GetBox(Color color, bool isShadow)
		{
			var box = new PaintDrawable(color.ToAndroid());
			box.SetCornerRadius(DroidUtilities.DpToPixels(Context, 2));
			return box;
		}

		private void EnableDisable()
		{
			// Needs Element, _view and _shadow to be set. The disabled case replaces only the
			// inner fill, and the outer strip keeps whatever background it already had.
			if(!Element.IsEnabled)
			{
				_view.SetBackgroundDrawable(GetBox(CalvetroColors.NeutralLight, false));
			}
			else
			{
				if (Element.IsMandatory)
				 {
					_shadow.SetBackgroundDrawable(GetBox(CalvetroColors.Orange, true));
					_view.SetBackgroundDrawable(GetBox(CalvetroColors.LightOrange, false));
				}
				else
				{
					_shadow.SetBackgroundDrawable(GetBox(CalvetroColors.CrimsonMedium, true));
					_view.SetBackgroundDrawable(GetBox(Element.FillColor, false));
				}
			}
		}
	}
}
