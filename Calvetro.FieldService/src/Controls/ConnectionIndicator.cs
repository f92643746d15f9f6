/*
 * Draws a round status badge: an SKCanvasView paints a neutral ring with a circle filled in the
 * status colour, and an SVG icon sits on top of it in the same Grid cell. Setting Status stores
 * the bindable value, and OnPropertyChanged then swaps the icon stream and invalidates the canvas.
 * The paint handler runs again and reads the new colour from Status. All colours come from
 * application resources by key.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.Constants;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.IO;
using Xamarin.Forms;

namespace Calvetro.FieldService.Controls
{
	public class ConnectionIndicator : ContentView
	{
		/// <summary>
		/// Backs Status with a default of Connected, so a new control shows the green colour and
		/// the Online icon until something sets it.
		/// </summary>
		public static readonly BindableProperty StatusProperty =
			BindableProperty.Create(
				propertyName: "Status",
				returnType: typeof(ConnectionStatus),
				declaringType: typeof(ConnectionIndicator),
				defaultValue: ConnectionStatus.Connected);

		private CalvetroSvgIcon _icon;
		private SKCanvasView _dot;

		public ConnectionIndicator()
		{
			this._dot = new SKCanvasView
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 24,
				HeightRequest = 24,
				MinimumHeightRequest = 24,
				MinimumWidthRequest = 24
			};
			this._dot.PaintSurface += DotOnPaintSurface;
			// The icon stream is picked here from Status, which still holds the default Connected
			// because nothing can have set it yet.
			this._icon = new CalvetroSvgIcon
			{
				IconStream = GetIconForStatus(),
				Color = (Color)Xamarin.Forms.Application.Current.Resources["ButtonForeground"],
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Size = 8
			};

			MinimumWidthRequest = MinimumHeightRequest = HeightRequest = WidthRequest = 40;

			// The Grid puts both children in one cell, and the later child draws on top, so the
			// icon lies over the painted circle.
			var container = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = { _dot, _icon }
			};
			Content = container;
		}

		private void DotOnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			var canvas = e.Surface.Canvas;
			var info = e.Info;

			canvas.Clear();

			// Pixel width divided by requested width gives the device scale, so the stroke is
			// always 2 layout units wide; for example, 72 px over a request of 24 gives 3, so the
			// stroke is 6 px.
			var strokeWidth = 2 * (float)(info.Width / (sender as SKCanvasView).WidthRequest);
			var paint = new SKPaint
			{
				Style = SKPaintStyle.Stroke,
				Color = ((Color)Application.Current.Resources["NeutralMedium"]).ToSKColor(),
				StrokeWidth = strokeWidth,
				IsAntialias = true
			};
			// Subtracting the stroke keeps the ring inside the canvas: with 72 px and a 6 px
			// stroke the radius is 33, and the stroke reaches from 30 to 36.
			canvas.DrawCircle(info.Width / 2, info.Height / 2, (info.Width - strokeWidth) / 2, paint);

			// Reuses the same paint as a fill at the same radius, which covers the inner half of
			// the stroke, so only the outer 3 px of the ring shows around the status colour.
			paint.Style = SKPaintStyle.Fill;
			paint.Color = GetColorForStatus();
			canvas.DrawCircle(info.Width / 2, info.Height / 2, (info.Width - strokeWidth) / 2, paint);
		}

		public ConnectionStatus Status
		{
			get => (ConnectionStatus)GetValue(StatusProperty);
			set
			{
				// Skips equal values, so setting the same status causes no icon reload or redraw.
				if (Status == value)
				{
					return;
				}
				SetValue(StatusProperty, value);
				OnPropertyChanged(nameof(Status));
			}
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Only a change of the Status property refreshes the visuals; a binding that goes
			// through SetValue still lands here without using the setter.
			if (propertyName.Equals(StatusProperty.PropertyName))
			{
				_icon.IconStream = GetIconForStatus();
				_dot.InvalidateSurface();
			}
		}

		private SKColor GetColorForStatus()
		{
			switch (Status)
			{
				case ConnectionStatus.Connected:
					return ((Color)Application.Current.Resources["GreenMedium"]).ToSKColor();
				case ConnectionStatus.Disconnected:
					return ((Color)Application.Current.Resources["RedMedium"]).ToSKColor();
				// Any status other than Connected or Disconnected gets the same neutral colour as
				// the ring.
				default:
					return ((Color)Application.Current.Resources["NeutralMedium"]).ToSKColor();
			}
		}

		private Stream GetIconForStatus()
		{
			switch (Status)
			{
				case ConnectionStatus.Connected:
					return SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Online);
				case ConnectionStatus.Disconnected:
					return SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Disconnected);
				default:
					return SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Offline);
			}
		}
	}
}
