/*
 * Builds in code the visual tree for one entry in a strip of images or attachments. The tree has
 * two overlapping parts: an image area, which holds a file-attachment tile or a photo, a saving
 * overlay and a delete button, and a separate add button. Every binding uses a string path and no
 * source, so values come from the inherited BindingContext; a renamed property on that object
 * fails silently rather than at compile time. Dynamic resources are resolved by key at runtime, so
 * any missing key leaves that property at its default.
 */
using Xamarin.Forms;
using CyveTix.App.Controls;

namespace TorveDor.Social.Views
{
    public partial class NewSocialPostView
    {
        private sealed partial class ImageItemTemplate
        {
            /// <summary>
            /// Each call creates a new, unshared tree. No binding sets a source, so one built tree
            /// can be reused for any item that exposes the bound property names.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The root Grid declares no rows or columns, so the image area and the add button
                // share one cell and overlap. The IsPhotoOrAttachment and IsAddButton bindings
                // decide which of them is shown.
                var root = new Grid();

                var imageArea = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 120d,
                    MinimumHeightRequest = 80d
                };
                // Hiding this grid also hides its children, including the delete button and the
                // saving overlay.
                imageArea.SetBinding(VisualElement.IsVisibleProperty, "IsPhotoOrAttachment");

                var attachmentTile = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Spacing = 5d,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 120d,
                    WidthRequest = 120d
                };
                attachmentTile.SetDynamicResource(VisualElement.BackgroundColorProperty, "NeutralSuperLight");
                // This tile and the photo below share the image area's single cell. IsAttachment
                // and IsPhoto choose between them.
                attachmentTile.SetBinding(VisualElement.IsVisibleProperty, "IsAttachment");

                var attachmentIcon = new CalvetroSvgIcon
                {
                    HorizontalOptions = LayoutOptions.Center
                };
                attachmentIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "AttachmentIconSource");
                // The icon size is a fixed 72 here. The delete icon instead takes its size from a
                // theme resource.
                attachmentIcon.SetValue(CalvetroSvgIcon.SizeProperty, 72);
                attachmentIcon.SetBinding(CalvetroSvgIcon.ColorProperty, "AttachmentIconColor");
                attachmentTile.Children.Add(attachmentIcon);

                var titleLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(5d),
                    AutomationId = "NewSocialPostView_lblMain"
                };
                titleLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                titleLabel.SetDynamicResource(Label.TextColorProperty, "AccentColor");
                titleLabel.SetBinding(Label.TextProperty, "Title");
                attachmentTile.Children.Add(titleLabel);
                imageArea.Children.Add(attachmentTile);

                var photo = new Image
                {
                    HeightRequest = 120d,
                    MinimumHeightRequest = 80d,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    AutomationId = "NewSocialPostView_img1"
                };
                // A non-photo item keeps the Image in the tree but hidden, even while Picture is
                // bound.
                photo.SetBinding(VisualElement.IsVisibleProperty, "IsPhoto");
                photo.SetBinding(Image.SourceProperty, "Picture");
                imageArea.Children.Add(photo);

                // This overlay is added after the tile and the photo, so it is drawn above them.
                // Its 80 width request is only a hint beside FillAndExpand.
                var savingOverlay = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 80d,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                savingOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsSaving");
                savingOverlay.SetDynamicResource(VisualElement.BackgroundColorProperty, "TransparentMedium");

                var savingIndicator = new ActivityIndicator
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Scale = 2d,
                    WidthRequest = 40d,
                    HeightRequest = 40d,
                    VerticalOptions = LayoutOptions.Center,
                    IsRunning = true,
                    Color = Color.White
                };
                // IsRunning is always true, so this visibility binding is the only thing that
                // starts or hides the spinner.
                savingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsSaving");
                savingOverlay.Children.Add(savingIndicator);
                imageArea.Children.Add(savingOverlay);

                // The delete button is the last child of the image area, so it sits on top. It is
                // pinned to the top-right corner with an 8-unit margin.
                var deleteButton = new ClickableContainer
                {
                    Margin = new Thickness(8d),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 32d,
                    WidthRequest = 32d,
                    AutomationId = "NewSocialPostView_btnDeleteImage"
                };
                deleteButton.SetBinding(ClickableContainer.CommandProperty, "DeleteImageCommand");

                var deleteBorder = new StylableBorder
                {
                    Padding = new Thickness(0d)
                };
                // A corner radius of 16 on the 32 by 32 button rounds the border into a circle.
                deleteBorder.SetValue(StylableBorder.CornerRadiusProperty, 16);
                // Channels are given as 0 to 1, so this is white at 80% opacity.
                deleteBorder.SetValue(StylableBorder.FillColorProperty, new Color(1d, 1d, 1d, 0.8d));
                deleteBorder.SetValue(StylableBorder.HasShadowProperty, true);

                var deleteIcon = new CalvetroSvgIcon
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                deleteIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "DeleteIconSource");
                deleteIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
                deleteIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "RedMedium");
                deleteBorder.Children.Add(deleteIcon);
                deleteButton.Children.Add(deleteBorder);
                imageArea.Children.Add(deleteButton);
                root.Children.Add(imageArea);

                // FromRgba uses 0 to 255 channels, so an alpha of 128 gives white at about 50%
                // opacity (128/255 ≈ 0.5). At 80 by 120 it is narrower than the 120-wide
                // attachment tile.
                var addButton = new ClickableContainer
                {
                    BackgroundColor = Color.FromRgba(255, 255, 255, 128),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 120d,
                    WidthRequest = 80d,
                    AutomationId = "NewSocialPostView_btnAddImage"
                };
                addButton.SetBinding(VisualElement.IsVisibleProperty, "IsAddButton");
                addButton.SetBinding(ClickableContainer.CommandProperty, "AddImageCommand");

                var addIcon = new CalvetroSvgIcon
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                addIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "AddImageSource");
                addIcon.SetValue(CalvetroSvgIcon.SizeProperty, 32);
                addIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "AccentColor");
                addButton.Children.Add(addIcon);
                root.Children.Add(addButton);

                // The caller receives the root Grid typed as object.
                return root;
            }
        }
    }
}
