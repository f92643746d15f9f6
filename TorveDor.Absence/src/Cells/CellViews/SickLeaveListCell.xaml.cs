/*
 * Code-behind for a list cell that draws a filled red dot in the bottom-right corner of its
 * SkiaSharp canvas on each paint event.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace TorveDor.Absence.Cells.CellViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SickLeaveListCell
	{
		public SickLeaveListCell()
		{
			InitializeComponent();
		}

		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used in SickLeaveListCell.xaml")]
		private void SKCanvasView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
		{
			var canvas = args.Surface.Canvas;
			// Clearing first keeps the previous frame from showing through on repaint.
			canvas.Clear();

			var paint = new SKPaint
			{
				Style = SKPaintStyle.StrokeAndFill,
				Color = Color.Red.ToSKColor()
			};

			// The radius equals the inset, so the circle touches the right and bottom edges in
			// pixels; a 100x60 surface gives centre (85,45).
			canvas.DrawCircle(args.Info.Width - 15, args.Info.Height - 15, 15, paint);
		}
	}
}
