/*
 * Builds a new ViewCell for a to-do list section header on each call: a bordered horizontal row
 * that holds a header label, a last-updated label and a tappable refresh icon. Colours, sizes and
 * styles come from dynamic resources, so they follow later resource changes. Text, visibility,
 * command and icon are bound by property name to the cell's binding context. The last-updated
 * label and the refresh button share the RefreshVisible binding, so they show and hide together.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    public partial class ToDoListView : ContentView
    {
        /// <summary>
        /// Builds the section header cell of the to-do list
        /// </summary>
        private sealed partial class SectionHeaderTemplate
        {
            /// <summary>
            /// Each call creates a new view tree, so no controls are shared between header cells.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var border = new CalvetroBorder();
                border.SetDynamicResource(CalvetroBorder.FillColorProperty, "SectionHeaderBackgroundColor");
                border.SetValue(CalvetroBorder.HasBorderProperty, true);
                border.SetValue(CalvetroBorder.BorderWidthProperty, 1);
                border.SetValue(CalvetroBorder.CornerRadiusProperty, 0);
                // A margin of -2 on left and right pulls the border two units past each side of
                // the cell.
                border.Margin = new Thickness(-2, 0);
                border.SetDynamicResource(CalvetroBorder.BorderColorProperty, "SectionHeaderBorderColor");
                // The height comes from the SingleCellHeight resource, and the Start option keeps
                // the border at the top of the cell.
                border.SetDynamicResource(VisualElement.HeightRequestProperty, "SingleCellHeight");
                border.VerticalOptions = LayoutOptions.Start;

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(18, 0)
                };

                var headerLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "ToDoListView_lblHeader"
                };
                // The binding has no source, so BigHeader is looked up on whatever binding context
                // the list gives the cell.
                headerLabel.SetBinding(Label.TextProperty, "BigHeader");
                headerLabel.SetDynamicResource(VisualElement.StyleProperty, "CellMainLabel");
                stack.Children.Add(headerLabel);

                var lastUpdatedLabel = new Label
                {
                    InputTransparent = true,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    AutomationId = "ToDoListView_lblLastUpdated"
                };
                lastUpdatedLabel.SetBinding(VisualElement.IsVisibleProperty, "RefreshVisible");
                lastUpdatedLabel.SetBinding(Label.TextProperty, "LastUpdatedText");
                lastUpdatedLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");
                // This size is set locally after the style, and a local value wins over a style
                // setter, so any font size in LabelSub is overridden.
                lastUpdatedLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                stack.Children.Add(lastUpdatedLabel);

                var refreshButton = new ClickableContainer
                {
                    Margin = new Thickness(16, 0),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 40.0,
                    MinimumHeightRequest = 40.0,
                    AutomationId = "ToDoListView_btnRefresh"
                };
                // A tap runs the bound RefreshCommand from the binding context.
                refreshButton.SetBinding(ClickableContainer.CommandProperty, "RefreshCommand");
                refreshButton.SetBinding(VisualElement.IsVisibleProperty, "RefreshVisible");

                var refreshIcon = new CalvetroSvgIcon
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    AutomationId = "ToDoListView_iconRefresh"
                };
                refreshIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
                refreshIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "RefreshIcon");
                refreshIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "IconColor");
                refreshButton.Children.Add(refreshIcon);

                stack.Children.Add(refreshButton);
                // The stack is the border's only child, and the border becomes the whole cell
                // view.
                border.Children.Add(stack);

                cell.View = border;
                return cell;
            }
        }
    }
}
