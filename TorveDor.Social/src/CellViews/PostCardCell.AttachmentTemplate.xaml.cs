/*
 * Builds a data template for one post attachment, made of a tappable container around a rounded,
 * themed border holding an icon and description in a horizontal row, all bound to the item's
 * binding context.
 */
using System.Diagnostics.CodeAnalysis;
using CyveTix.App.Controls;
using Xamarin.Forms;

namespace TorveDor.Social.CellViews
{
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
    public partial class PostCardCell : BaseViewCell
    {
        private static DataTemplate CreateAttachmentTemplate()
        {
            // The factory lambda runs for each item the template realizes, so every item gets its
            // own view tree, and each call to this method returns a new template.
            return new DataTemplate(() =>
            {
                var container = new ClickableContainer();
                // Paths are resolved by name at runtime, so renaming the bound properties breaks
                // these bindings without a compile error.
                container.SetBinding(ClickableContainer.CommandProperty, "AttachmentCellCommand");
                container.AutomationId = "PostCardCell_btnattachment";

                var border = new StylableBorder();
                border.SetValue(StylableBorder.HasBorderProperty, true);
                // Dynamic resources track resource dictionary changes, while SetValue fixes the
                // corner radius at 4.
                border.SetDynamicResource(StylableBorder.BorderWidthProperty, "BorderedBlockBorderWidth");
                border.SetDynamicResource(StylableBorder.BorderColorProperty, "BorderedBlockBorderColor");
                border.SetValue(StylableBorder.CornerRadiusProperty, 4);

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(8)
                };

                var icon = new CalvetroSvgIcon();
                // Icon and Description come from the same binding context as the command.
                icon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "Icon");
                icon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
                icon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "AccentColor");
                icon.VerticalOptions = LayoutOptions.Center;
                row.Children.Add(icon);

                var description = new Label();
                description.SetBinding(Label.TextProperty, "Description");
                description.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                description.VerticalTextAlignment = TextAlignment.Center;
                description.AutomationId = "PostCardCell_lblAttachment";
                row.Children.Add(description);

                border.Children.Add(row);
                // The container is the root view the template returns.
                container.Children.Add(border);
                return container;
            });
        }
    }
}
