/*
 * Draws a CircleImage as a circle. DrawChild clips the image to a circle, paints the fill color
 * behind it and strokes an optional border on top. OnElementPropertyChanged redraws when the
 * border or fill properties change. If drawing throws, the base renderer draws the image
 * unclipped.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using CyveTix.App.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CircleImage), typeof(CyveTix.App.Droid.ControlRenderers.CircleImageRenderer))]
namespace CyveTix.App.Droid.ControlRenderers
{
	[Preserve(AllMembers = true)]
	public class CircleImageRenderer : ImageRenderer
	{
		public CircleImageRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Image> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement == null)
			{
				// Runs only on first attach: below API level 21 the view is switched to a software
				// layer before any circular clipping is done.
				if ((int)Android.OS.Build.VERSION.SdkInt < 21)
				{
					SetLayerType(LayerType.Software, null);
				}
			}
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == CircleImage.BorderColorProperty.PropertyName
				|| e.PropertyName == CircleImage.BorderThicknessProperty.PropertyName
				|| e.PropertyName == CircleImage.FillColorProperty.PropertyName)
			{
				Invalidate();
			}
		}

		protected override bool DrawChild(Canvas canvas, global::Android.Views.View child, long drawingTime)
		{
			try
			{
				var radius = System.Math.Min(Width, Height) / 2;
				var strokeWidth = ((CircleImage)Element).BorderThickness;
				var strokeSize = 0;

				// Converts dp to pixel
				if (strokeWidth > 0)
				{
					var metrics = Application.Context.Resources.DisplayMetrics;
					// For example, BorderThickness 2 at density 2 gives Ceiling(4.5) = 5 pixels; a
					// zero or negative thickness leaves strokeSize at 0, so no border is drawn.
					strokeSize = (int)System.Math.Ceiling(strokeWidth * metrics.Density + 0.5f);
				}
				// Integer math pulls the circle in by half the stroke so the ring stays inside the
				// view: a 100x80 view with a 5 px stroke gets radius 40 - 2 = 38.
				radius -= strokeSize / 2;
				var path = new Path();
				
				path.AddCircle(Width / 2f, Height / 2f, radius, Path.Direction.Ccw);
				canvas.Save();
				canvas.ClipPath(path);

				// The fill is painted inside the clip before the child, so it shows only where the
				// image leaves the circle uncovered.
				var paintBackground = new Paint { AntiAlias = true };
				paintBackground.SetStyle(Paint.Style.Fill);
				paintBackground.Color = ((CircleImage)Element).FillColor.ToAndroid();
				canvas.DrawPath(path, paintBackground);
				paintBackground.Dispose();

				var result = base.DrawChild(canvas, child, drawingTime);
				// Restoring the canvas before drawing the border removes the clip, so the outer
				// half of the stroke is not cut off.
				canvas.Restore();

				path = new Path();
				path.AddCircle((Width / 2.0f), (Height / 2.0f), radius, Path.Direction.Ccw);

				if (strokeSize > 0)
				{
					var strokePaint = new Paint { AntiAlias = true, StrokeWidth = strokeSize };
					strokePaint.SetStyle(Paint.Style.Stroke);
					strokePaint.Color = ((CircleImage)Element).BorderColor.ToAndroid();
					canvas.DrawPath(path, strokePaint);
					strokePaint.Dispose();
				}
				path.Dispose();

				return result;
			}
			catch (Exception)
			{
			}
			return base.DrawChild(canvas, child, drawingTime);
		}
	}
}
