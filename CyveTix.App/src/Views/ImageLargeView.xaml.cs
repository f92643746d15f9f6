/*
 * Relays pinch, pan and slider events from the controls declared in the XAML to public events, so
 * the hosting page can apply zoom and panning itself. GetImage exposes the named image control.
 */
using System;
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageLargeView : ContentView
	{
		public event EventHandler<PinchGestureUpdatedEventArgs> Pinched;
		public event EventHandler<PanUpdatedEventArgs> Panned;
		public event EventHandler<ValueChangedEventArgs> SliderChanged;

		public ImageLargeView()
		{
			InitializeComponent();
		}

		void PinchGestureRecognizer_OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
		{
			// The recognizer is passed on as sender, not this view.
			Pinched?.Invoke(sender, e);
		}

		void PanGestureRecognizer_OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
			Panned?.Invoke(sender, e);
		}

		/// <summary>
		/// Needed for unit tests. Gesture recognizer events are not triggered from unit tests.
		/// </summary>
		public FastImage GetImage()
		{
			return Image;
		}

		private void Slider_OnValueChanged(object sender, ValueChangedEventArgs e)
		{
			// The slider's event arguments are forwarded unchanged.
			SliderChanged?.Invoke(sender, e);
		}
	}
}
