/*
 * Builds, in code, the cell view for one attachment in attachmentsList, and resolves each binding
 * path against the attachment item that becomes the cell's BindingContext. All parts share one
 * Grid cell, so they stack in the order they are added: file type icon, image preview, file name
 * badge, delete button, then the loading overlay on top. The item's IsAttachment, IsImage and
 * IsLoading flags choose which layers show. A tap on the cell and a tap on the delete button both
 * pass the item itself as the command parameter. The cell tap goes to a command on the list's
 * BindingContext, while delete goes to a command on the item.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Document.ViewModels;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
	public partial class DocumentEditTabletView : ContentView
	{
		/// <summary>
		/// Builds a new view tree on each call, so each cell gets its own controls and bindings.
		/// </summary>
		private View CreateAttachmentTemplate()
		{
			var root = new Grid
			{
				HeightRequest = 96,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			root.SetDynamicResource(VisualElement.BackgroundColorProperty, "CellBackgroundColor");

			var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			// The binding source is attachmentsList rather than the cell, so the path reads the
			// command from the list's BindingContext and not from the item.
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AttachmentSelectedCommand", source: attachmentsList));
			// Path "." binds to the whole item, which the command then receives as its parameter.
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			root.GestureRecognizers.Add(tapGesture);

			// Generic attachment: large file type icon
			var attachmentGrid = new Grid();
			attachmentGrid.SetBinding(VisualElement.IsVisibleProperty, "IsAttachment");

			var attachmentIcon = new CalvetroSvgIcon
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			attachmentIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "AttachmentIconSource");
			// Fixed size of 48 here, while the badge below shows the same icon source at 16.
			attachmentIcon.SetValue(CalvetroSvgIcon.SizeProperty, 48);
			attachmentIcon.SetBinding(CalvetroSvgIcon.ColorProperty, "AttachmentIconColor");
			attachmentGrid.Children.Add(attachmentIcon);
			root.Children.Add(attachmentGrid);

			// Image attachment: preview
			var image = new Image
			{
				Margin = new Thickness(0, 0, 1, 1),
				VerticalOptions = LayoutOptions.Fill,
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.Fill
			};
			// The image shares its cell with the icon grid, and IsImage and IsAttachment decide
			// which of the two is visible.
			image.SetBinding(VisualElement.IsVisibleProperty, "IsImage");
			image.SetBinding(Image.SourceProperty, "Image");
			root.Children.Add(image);

			// File name badge
			var nameBorder = new StylableBorder
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(16)
			};
			// Colour and height come from dynamic resources, so they follow resource changes at
			// run time.
			nameBorder.SetDynamicResource(StylableBorder.FillColorProperty, "TransparentMedium");
			nameBorder.SetDynamicResource(VisualElement.HeightRequestProperty, "Double32");
			nameBorder.SetValue(StylableBorder.CornerRadiusProperty, 8);

			var nameStack = new StackLayout
			{
				Margin = new Thickness(4),
				Orientation = StackOrientation.Horizontal,
				Spacing = 4
			};

			var smallIcon = new CalvetroSvgIcon { VerticalOptions = LayoutOptions.Center };
			smallIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "AttachmentIconSource");
			smallIcon.SetValue(CalvetroSvgIcon.SizeProperty, 16);
			smallIcon.SetValue(CalvetroSvgIcon.ColorProperty, Color.White);
			nameStack.Children.Add(smallIcon);

			// One line with tail truncation keeps a long file name from making the badge taller
			// than its Double32 height.
			var nameLabel = new Label
			{
				MaxLines = 1,
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			nameLabel.SetDynamicResource(VisualElement.StyleProperty, "CellMainLabel");
			nameLabel.TextColor = Color.White;
			nameLabel.SetBinding(Label.TextProperty, "AttachmentFileName");
			nameLabel.AutomationId = "DocumentEditView_lblAttachmentName";
			nameStack.Children.Add(nameLabel);

			nameBorder.Children.Add(nameStack);
			root.Children.Add(nameBorder);

			// Delete button
			var deleteButton = new ClickableContainer
			{
				BackgroundColor = Color.Transparent
			};
			// This binds against the item rather than the list, so the attachment item must expose
			// DeleteImageCommand.
			deleteButton.SetBinding(ClickableContainer.CommandProperty, "DeleteImageCommand");
			deleteButton.SetBinding(ClickableContainer.CommandParameterProperty, ".");
			deleteButton.HorizontalOptions = LayoutOptions.End;
			deleteButton.VerticalOptions = LayoutOptions.Center;
			deleteButton.Margin = new Thickness(16);
			deleteButton.HeightRequest = 40;
			deleteButton.WidthRequest = 40;
			deleteButton.AutomationId = "DocumentEditView_btnDelete";

			var deleteBorder = new StylableBorder();
			deleteBorder.SetDynamicResource(StylableBorder.FillColorProperty, "RedMedium");
			// A radius of 20 on a 40 by 40 border gives a full circle.
			deleteBorder.SetValue(StylableBorder.CornerRadiusProperty, 20);
			// InputTransparent on the border and on the icon lets touches pass to the
			// ClickableContainer, which holds the command.
			deleteBorder.InputTransparent = true;
			deleteBorder.SetValue(StylableBorder.HasShadowProperty, true);
			deleteBorder.SetValue(StylableBorder.HasBorderProperty, false);
			deleteBorder.WidthRequest = 40;
			deleteBorder.HeightRequest = 40;
			deleteButton.Children.Add(deleteBorder);

			var deleteIcon = new CalvetroSvgIcon { InputTransparent = true };
			deleteIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "DeleteIconSource");
			deleteIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
			deleteIcon.SetValue(CalvetroSvgIcon.ColorProperty, Color.White);
			deleteIcon.VerticalOptions = LayoutOptions.Center;
			deleteIcon.HorizontalOptions = LayoutOptions.Center;
			deleteButton.Children.Add(deleteIcon);

			root.Children.Add(deleteButton);

			// Loading overlay
			var loadingGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = new Color(1, 1, 1, 0.6)
			};
			// Added last, so when IsLoading is true it draws over every other layer, and its white
			// background at 0.6 alpha dims the content beneath.
			loadingGrid.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

			var activityIndicator = new ActivityIndicator
			{
				HorizontalOptions = LayoutOptions.Center,
				Scale = 1,
				WidthRequest = 40,
				HeightRequest = 40,
				VerticalOptions = LayoutOptions.Center,
				IsRunning = true,
				Color = Color.Black
			};
			loadingGrid.Children.Add(activityIndicator);

			root.Children.Add(loadingGrid);

			return root;
		}
	}
}
