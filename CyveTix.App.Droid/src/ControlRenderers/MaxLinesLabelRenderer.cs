/*
 * Limits a MaxLinesLabel to its MaxLines value and ends overflowing text with an ellipsis; both
 * are set once when an element attaches, so later MaxLines changes are not reapplied here.
 */
using Android.Content;
using Android.Text;
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MaxLinesLabel), typeof(CyveTix.App.Droid.ControlRenderers.MaxLinesLabelRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
	public class MaxLinesLabelRenderer : LabelRenderer
	{
		public MaxLinesLabelRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null)
			{
				var maxLinesLabel = (MaxLinesLabel)e.NewElement;
				Control.SetMaxLines(maxLinesLabel.MaxLines);
				Control.Ellipsize = TextUtils.TruncateAt.End;
			}
		}
	}
}
