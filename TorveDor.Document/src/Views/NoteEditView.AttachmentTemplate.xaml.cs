/*
 * Builds the view for one attachment entry: a stack holding one grid whose four children share a
 * single cell, so later children are drawn over earlier ones. Each child binds to the entry's own
 * context, so the item's IsImage, IsLoading and IsAttachment flags decide whether the image,
 * spinner or icon shows. Both the tap and the delete press pass the item itself as the command
 * parameter. Colours and the delete icon size come from dynamic resources, so they follow resource
 * changes at run time.
 */
namespace TorveDor.Document.Views
{
    using CyveTix.App.Controls;
    using Xamarin.Forms;

    public partial class NoteEditView : NoteEditContentView
    {
        /// <summary>
        /// The load data template.
        /// </summary>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private object LoadDataTemplate()
        {
            // AspectFill crops the picture to cover the whole cell instead of leaving empty bands.
            var attachmentImage = new Image
            {
                VerticalOptions = LayoutOptions.Fill,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Fill
            };
            attachmentImage.SetBinding(VisualElement.IsVisibleProperty, "IsImage");
            attachmentImage.SetBinding(Image.SourceProperty, "Image");

            var tapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // The open command lives on the list's context, not the item's, so the binding is
            // sourced from attachmentsList.
            tapGestureRecognizer.SetBinding(
                TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.AttachmentSelectedCommand", source: attachmentsList));
            // The "." path binds to the whole binding context, which is the attachment item, so
            // the list-level command can tell which entry was tapped.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            attachmentImage.GestureRecognizers.Add(tapGestureRecognizer);

            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                Scale = 1,
                WidthRequest = 40,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                Color = Color.Black
            };
            // The spinner is always running, and only its visibility is bound, so IsLoading alone
            // decides whether it is seen.
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            var attachmentIcon = new CalvetroSvgIcon
            {
                Size = 42
            };
            attachmentIcon.SetBinding(VisualElement.IsVisibleProperty, "IsAttachment");
            attachmentIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "AttachmentIconSource");
            attachmentIcon.SetBinding(CalvetroSvgIcon.ColorProperty, "AttachmentIconColor");

            // A corner radius of 20 on a 40 by 40 box makes the red background a circle.
            // InputTransparent keeps this border from taking touches itself.
            var deleteBorder = new StylableBorder
            {
                CornerRadius = 20,
                InputTransparent = true,
                HasShadow = true,
                HasBorder = false,
                WidthRequest = 40,
                HeightRequest = 40
            };
            deleteBorder.SetDynamicResource(StylableBorder.FillColorProperty, "RedMedium");

            // This icon is also input-transparent, so touches are not taken by the icon itself.
            var deleteIcon = new CalvetroSvgIcon
            {
                InputTransparent = true,
                Color = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            deleteIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "DeleteIconSource");
            deleteIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");

            // The button sits in the top-right corner, 16 in from the edges, and is the last grid
            // child, so it draws above the image and icon.
            var deleteButton = new ClickableContainer
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(16),
                HeightRequest = 40,
                WidthRequest = 40,
                AutomationId = "NoteEditView_btnDelete",
                Children =
                    {
                        deleteBorder,
                        deleteIcon
                    }
            };
            // Unlike the tap, this command is looked up on the item's own context, and the item is
            // again the parameter.
            deleteButton.SetBinding(ClickableContainer.CommandProperty, "DeleteImageCommand");
            deleteButton.SetBinding(ClickableContainer.CommandParameterProperty, ".");

            // A width request of 120 asks for the same width for every entry, whatever the size of
            // its image.
            var stackLayout = new StackLayout
            {
                WidthRequest = 120,
                Children =
                    {
                        new Grid
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                                {
                                    attachmentImage,
                                    loadingIndicator,
                                    attachmentIcon,
                                    deleteButton
                                }
                        }
                    }
            };
            stackLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "CellBackgroundColor");

            return stackLayout;
        }
    }
}
