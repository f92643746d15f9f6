/*
 * Builds in code the visual tree for one entry of the document card's attachment list and returns
 * its root grid. Every child of that grid has no row or column set, so all of them share one cell
 * and are drawn in the order added, each on top of the ones before it. The item's flags
 * IsAttachment, IsImage and IsLoading choose which layers show. Tapping the cell runs a command
 * taken from the attachment list's own binding context, with the item passed as the parameter.
 */
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    public partial class DocumentCardView : ContentView
    {
        private sealed partial class AttachmentTemplate
        {
            /// <summary>
            /// Searched for the owning DocumentCardView, so it must be assigned before
            /// LoadDataTemplate is called.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var tapGestureRecognizer = new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1,
                };
                // The source is the card's attachmentsList, not the item, so the command comes
                // from the list's BindingContext, which is shared by all entries.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding
                {
                    Source = parentValues.OfType<DocumentCardView>().FirstOrDefault()?.attachmentsList,
                    Path = "BindingContext.AttachmentSelectedCommand",
                });
                // Path "." binds the parameter to the item's own binding context, so the command
                // receives the tapped attachment.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding
                {
                    Path = "."
                });

                // Large icon shown for attachments that are not images, with both its content and
                // its colour bound to the item.
                var attachmentIcon = new CyveTix.App.Controls.CalvetroSvgIcon
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Size = 48,
                };
                attachmentIcon.SetBinding(CyveTix.App.Controls.CalvetroSvgIcon.IconStreamProperty, new Binding { Path = "AttachmentIconSource" });
                attachmentIcon.SetBinding(CyveTix.App.Controls.CalvetroSvgIcon.ColorProperty, new Binding { Path = "AttachmentIconColor" });

                var attachmentGrid = new Grid
                {
                    Children =
                    {
                        attachmentIcon
                    }
                };
                // IsAttachment hides or shows the wrapping grid, and with it the icon inside.
                attachmentGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding
                {
                    Path = "IsAttachment"
                });

                // AspectFill crops the picture to fill the cell. The 1-unit right and bottom
                // margin leaves a thin strip of the cell background showing on those two sides.
                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(0, 0, 1, 1),
                    VerticalOptions = LayoutOptions.Fill,
                };
                image.SetBinding(VisualElement.IsVisibleProperty, new Binding
                {
                    Path = "IsImage"
                });
                image.SetBinding(Image.SourceProperty, new Binding
                {
                    Path = "Image"
                });

                // IsRunning is fixed at true, so the spinner animates whenever IsLoading makes it
                // visible.
                var activityIndicator = new ActivityIndicator
                {
                    IsRunning = true,
                    Color = Color.Black,
                    HeightRequest = 40,
                    WidthRequest = 40,
                    Scale = 1,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                activityIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsLoading" });

                var smallIcon = new CyveTix.App.Controls.CalvetroSvgIcon
                {
                    Size = 16,
                    Color = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                // Uses the same icon source as the large icon, but its colour stays fixed at white
                // instead of following AttachmentIconColor.
                smallIcon.SetBinding(CyveTix.App.Controls.CalvetroSvgIcon.IconStreamProperty, new Binding { Path = "AttachmentIconSource" });

                var fileNameLabel = new Label
                {
                    TextColor = Color.White,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    AutomationId = "DocumentCardView_lblAttachmentName",
                    VerticalOptions = LayoutOptions.Center,
                };
                // A dynamic resource, so the style follows later changes to the CellMainLabel
                // entry.
                fileNameLabel.SetDynamicResource(VisualElement.StyleProperty, "CellMainLabel");
                fileNameLabel.SetBinding(Label.TextProperty, new Binding { Path = "AttachmentFileName" });

                // Start and End place this file-name badge at the bottom-left of the cell. Because
                // it is added to the grid last, it is drawn above the image and the spinner.
                var border = new CyveTix.App.Controls.StylableBorder
                {
                    CornerRadius = 8,
                    Margin = new Thickness(16, 16, 16, 16),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Children =
                    {
                        new StackLayout
                        {
                            Margin = new Thickness(4, 4, 4, 4),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 4,
                            Children =
                            {
                                smallIcon,
                                fileNameLabel
                            }
                        }
                    }
                };
                border.SetDynamicResource(CyveTix.App.Controls.StylableBorder.FillColorProperty, "TransparentMedium");
                border.SetDynamicResource(VisualElement.HeightRequestProperty, "Double32");

                // OnIdiom makes the cell 160 high on a tablet and 96 high on a phone.
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = new OnIdiom<double> { Tablet = 160, Phone = 96 },
                    GestureRecognizers =
                    {
                        tapGestureRecognizer,
                    },
                    Children =
                    {
                        attachmentGrid,
                        image,
                        activityIndicator,
                        border
                    }
                };
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "CellBackgroundColor");

                // The grid becomes the root of the template, so the tap recognizer covers the
                // whole cell.
                return grid;
            }
        }
    }
}
