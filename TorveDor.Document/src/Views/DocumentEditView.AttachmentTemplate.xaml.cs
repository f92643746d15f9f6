/*
 * Builds in code the cell for one attachment: a 96-unit-high Grid whose children all share its
 * single cell and stack in the order they are added. The file icon is lowest, then the image
 * preview, the name badge, the delete button and the loading overlay on top. Every binding without
 * an explicit source resolves against the attachment item set as the cell's BindingContext. The
 * IsAttachment, IsImage and IsLoading flags decide which layers show, and only the tap command
 * reaches past the item.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    public partial class DocumentEditView : ContentView
    {
        /// <summary>
        /// Builds a new tree on every call and returns its root Grid, so no controls are shared
        /// between items.
        /// </summary>
        private object LoadAttachmentTemplate()
        {
            var root = new Grid
            {
                HeightRequest = 96d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // A dynamic resource lookup, so replacing CellBackgroundColor at runtime also
            // recolours cells that already exist.
            root.SetDynamicResource(VisualElement.BackgroundColorProperty, "CellBackgroundColor");

            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // With attachmentsList as the source, the path resolves against that list's
            // BindingContext rather than the item, while the parameter below passes the tapped
            // item itself.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AttachmentSelectedCommand", source: attachmentsList));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            root.GestureRecognizers.Add(tap);

            var iconGrid = new Grid();
            // The icon layer shows only when the item reports IsAttachment; the preview uses the
            // separate IsImage flag.
            iconGrid.SetBinding(VisualElement.IsVisibleProperty, "IsAttachment");
            var fileIcon = new CalvetroSvgIcon
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            fileIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "AttachmentIconSource");
            // The centred icon is fixed at 48, while the same AttachmentIconSource is reused at 16
            // inside the name badge.
            fileIcon.SetValue(CalvetroSvgIcon.SizeProperty, 48);
            fileIcon.SetBinding(CalvetroSvgIcon.ColorProperty, "AttachmentIconColor");
            iconGrid.Children.Add(fileIcon);
            root.Children.Add(iconGrid);

            // AspectFill crops the bound image to cover the whole cell rather than letterboxing
            // it.
            var preview = new Image
            {
                Margin = new Thickness(0d, 0d, 1d, 1d),
                VerticalOptions = LayoutOptions.Fill,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Fill
            };
            preview.SetBinding(VisualElement.IsVisibleProperty, "IsImage");
            preview.SetBinding(Image.SourceProperty, "Image");
            root.Children.Add(preview);

            var nameBadge = new StylableBorder
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(16d)
            };
            nameBadge.SetDynamicResource(StylableBorder.FillColorProperty, "TransparentMedium");
            nameBadge.SetDynamicResource(VisualElement.HeightRequestProperty, "Double32");
            nameBadge.SetValue(StylableBorder.CornerRadiusProperty, 8);

            var nameStack = new StackLayout
            {
                Margin = new Thickness(4d),
                Orientation = StackOrientation.Horizontal,
                Spacing = 4d
            };

            var badgeIcon = new CalvetroSvgIcon { VerticalOptions = LayoutOptions.Center };
            badgeIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "AttachmentIconSource");
            badgeIcon.SetValue(CalvetroSvgIcon.SizeProperty, 16);
            badgeIcon.SetValue(CalvetroSvgIcon.ColorProperty, Color.White);
            nameStack.Children.Add(badgeIcon);

            // One line with tail truncation keeps long file names from growing the badge past its
            // Double32 height.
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

            nameBadge.Children.Add(nameStack);
            root.Children.Add(nameBadge);

            var deleteButton = new ClickableContainer
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(16d),
                HeightRequest = 40d,
                WidthRequest = 40d,
                AutomationId = "DocumentEditView_btnDelete"
            };
            // No source is given, unlike the tap, so DeleteImageCommand is looked up on the item,
            // and the item is also passed as the parameter.
            deleteButton.SetBinding(ClickableContainer.CommandProperty, "DeleteImageCommand");
            deleteButton.SetBinding(ClickableContainer.CommandParameterProperty, new Binding("."));

            // InputTransparent on this background and on the icon lets touches reach the
            // ClickableContainer instead of stopping at its children.
            var deleteBackground = new StylableBorder
            {
                InputTransparent = true,
                WidthRequest = 40d,
                HeightRequest = 40d
            };
            deleteBackground.SetDynamicResource(StylableBorder.FillColorProperty, "RedMedium");
            // A radius of 20 is half of the 40 by 40 size, so the red background is drawn as a
            // circle.
            deleteBackground.SetValue(StylableBorder.CornerRadiusProperty, 20);
            deleteBackground.SetValue(StylableBorder.HasShadowProperty, true);
            deleteBackground.SetValue(StylableBorder.HasBorderProperty, false);
            deleteButton.Children.Add(deleteBackground);

            var deleteIcon = new CalvetroSvgIcon
            {
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            deleteIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "DeleteIconSource");
            deleteIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            deleteIcon.SetValue(CalvetroSvgIcon.ColorProperty, Color.White);
            deleteButton.Children.Add(deleteIcon);

            root.Children.Add(deleteButton);

            // Added last, the overlay draws above every other layer, including the delete button,
            // and its white fill at 0.6 alpha dims them while IsLoading is true.
            var loadingOverlay = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = new Color(1d, 1d, 1d, 0.6000000238418579)
            };
            loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            // IsRunning is fixed to true, so whether the spinner is seen depends only on the
            // overlay's IsLoading visibility.
            var spinner = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                Scale = 1d,
                WidthRequest = 40d,
                HeightRequest = 40d,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                Color = Color.Black
            };
            loadingOverlay.Children.Add(spinner);
            root.Children.Add(loadingOverlay);

            // The return type is object, and the caller receives the root Grid with all layers
            // attached.
            return root;
        }
    }
}
