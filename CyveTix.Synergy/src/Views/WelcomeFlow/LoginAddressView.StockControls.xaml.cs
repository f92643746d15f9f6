/*
 * Builds the same login address screen from stock Xamarin.Forms controls in one padded
 * StackLayout. Bindings use nameof on LoginAddressViewModel properties, so renaming a property
 * breaks the build instead of silently dropping the binding. Icon streams reach the buttons' image
 * properties through a one-way converter.
 */
using System;
using System.Globalization;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.Flow;
using CyveTix.CustomObjects;
using CyveTix.Models;
using Calvetro.Plugin.MediaHandler;
using CyveTix.Synergy.ViewModels.WelcomeFlow;
using System.IO;

namespace CyveTix.Synergy.Views.WelcomeFlow
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginAddressView : ContentView
	{
		public LoginAddressView()
		{
			// Components are built on the main thread after the constructor returns, so Content
			// stays empty until that callback runs.
			Device.BeginInvokeOnMainThread(() =>
			{
				InitializeComponent();
			});
		}

		private void InitializeComponent()
		{
			var imageConverter = new StreamToImageSourceConverter();

			// QR code block
			var qrBlock = new StackLayout();
			qrBlock.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginAddressViewModel.QRBlockVisible));

			var qrLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
			qrLabel.SetBinding(Label.TextProperty, nameof(LoginAddressViewModel.QRText));

			var qrButton = new Button();
			qrButton.SetBinding(Button.CommandProperty, nameof(LoginAddressViewModel.QRCommand));
			qrButton.SetBinding(Button.ImageSourceProperty, nameof(LoginAddressViewModel.QRIcon), converter: imageConverter);
			qrButton.SetBinding(Button.TextProperty, nameof(LoginAddressViewModel.QRButtonText));

			qrBlock.Children.Add(qrLabel);
			qrBlock.Children.Add(qrButton);

			var orLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
			orLabel.SetBinding(Label.TextProperty, nameof(LoginAddressViewModel.OrText));
			orLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginAddressViewModel.OrVisible));

			// Address entry with help button
			var addressEntry = new Entry { Keyboard = Keyboard.Url, HorizontalOptions = LayoutOptions.FillAndExpand };
			addressEntry.SetBinding(Entry.ReturnCommandProperty, nameof(LoginAddressViewModel.SaveCommand));
			addressEntry.SetBinding(Entry.PlaceholderProperty, nameof(LoginAddressViewModel.UrlPlaceholder));
			addressEntry.SetBinding(Entry.TextProperty, nameof(LoginAddressViewModel.SynergyAddress));

			var helpButton = new ImageButton { BackgroundColor = Color.Transparent, WidthRequest = 32, HeightRequest = 32 };
			helpButton.SetBinding(ImageButton.CommandProperty, nameof(LoginAddressViewModel.HelpCommand));
			helpButton.SetBinding(ImageButton.SourceProperty, nameof(LoginAddressViewModel.HelpIcon), converter: imageConverter);

			var addressRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { addressEntry, helpButton }
			};

			// Save button
			var saveButton = new Button();
			saveButton.SetBinding(VisualElement.BackgroundColorProperty, nameof(LoginAddressViewModel.SaveButtonColor));
			saveButton.SetBinding(VisualElement.IsEnabledProperty, nameof(LoginAddressViewModel.IsSaveButtonEnabled));
			saveButton.SetBinding(Button.CommandProperty, nameof(LoginAddressViewModel.SaveCommand));
			saveButton.SetBinding(Button.TextProperty, nameof(LoginAddressViewModel.SaveButtonText));
			saveButton.SetBinding(Button.ImageSourceProperty, nameof(LoginAddressViewModel.SaveIcon), converter: imageConverter);

			// Drag and drop area
			var dragDropOrLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
			dragDropOrLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginAddressViewModel.IsDragDropVisible));
			dragDropOrLabel.SetBinding(Label.TextProperty, nameof(LoginAddressViewModel.OrText));

			var dropArea = new Frame { HasShadow = false, BorderColor = Color.Gray, Padding = 20 };
			dropArea.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginAddressViewModel.IsDragDropVisible));

			var dropGesture = new DropGestureRecognizer();
			dropGesture.SetBinding(DropGestureRecognizer.DropCommandProperty, nameof(LoginAddressViewModel.DropCommand));
			dropArea.GestureRecognizers.Add(dropGesture);

			var dragDropLabels = new StackLayout();
			dragDropLabels.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginAddressViewModel.IsDragDropVisible));

			var dragDropLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
			dragDropLabel.SetBinding(Label.TextProperty, nameof(LoginAddressViewModel.DragDropLabel));

			var dragDropSubLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
			dragDropSubLabel.SetBinding(Label.TextProperty, nameof(LoginAddressViewModel.DragDropSubLabel));

			dragDropLabels.Children.Add(dragDropLabel);
			dragDropLabels.Children.Add(dragDropSubLabel);
			dropArea.Content = dragDropLabels;

			// Login loading indicator
			var loadingBlock = new StackLayout { HorizontalOptions = LayoutOptions.Center };
			loadingBlock.SetBinding(VisualElement.IsVisibleProperty, nameof(LoginAddressViewModel.IsLoginLoadingVisible));

			var loadingLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
			loadingLabel.SetBinding(Label.TextProperty, nameof(LoginAddressViewModel.LoginLoadingText));

			loadingBlock.Children.Add(new ActivityIndicator { IsRunning = true });
			loadingBlock.Children.Add(loadingLabel);

			Content = new StackLayout
			{
				Padding = new Thickness(20),
				Spacing = 12,
				Children =
				{
					qrBlock,
					orLabel,
					addressRow,
					saveButton,
					dragDropOrLabel,
					dropArea,
					loadingBlock
				}
			};
		}

		private sealed class StreamToImageSourceConverter : IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				if (value is Stream stream)
				{
					// The stream is read into a byte array once, so that each time the image
					// source calls the factory below it gets a fresh MemoryStream and never a
					// stream that has already been read to its end.
					var bytes = CyveTix.App.Helpers.Utilities.StreamToByteArray(stream);
					return ImageSource.FromStream(() => new MemoryStream(bytes));
				}

				// Any value that is not a Stream, including null, leaves the image unset.
				return null;
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				// The converter is only attached to image bindings, which read from the view
				// model, so converting back is never requested.
				throw new NotSupportedException();
			}
		}
	}
}
