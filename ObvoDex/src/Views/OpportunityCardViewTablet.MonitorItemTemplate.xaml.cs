/*
 * Builds the template for each monitor tile on the tablet opportunity card: a rounded white
 * button, placed in a grid cell by the item's Row and Column, holding a centered accent-colored
 * icon above a single-line caption. Tapping a tile runs the MonitorTapCommand taken from the
 * binding context of the Monitor grid, passing the tile's item.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;

namespace ObvoDex.Views
{
    public partial class OpportunityCardViewTablet : ContentView {
        /// <summary>
        /// Read when each tile is created, so it should be assigned before the template produces
        /// items.
        /// </summary>
        private Grid Monitor;

        private DataTemplate CreateMonitorItemTemplate() {
            return new DataTemplate(() => {
                CalvetroButton button = new CalvetroButton();
                button.SetValue(CalvetroBorder.CornerRadiusProperty, 4);
                button.SetValue(CalvetroBorder.FillColorProperty, Color.White);
                // The tile's own context is its item, so the card's command is reached through
                // Monitor's BindingContext instead.
                button.SetBinding(CalvetroButton.CommandProperty, new Binding("BindingContext.MonitorTapCommand", source: Monitor));
                // "." binds to the whole item, so the command receives the tapped entry.
                button.SetBinding(CalvetroButton.CommandParameterProperty, new Binding("."));
                button.SetBinding(Grid.RowProperty, new Binding("Row"));
                button.SetBinding(Grid.ColumnProperty, new Binding("Column"));
                button.SetValue(Element.AutomationIdProperty, "OpportunityCardView_btnMonitor");

                StackLayout content = new StackLayout();
                content.SetValue(StackLayout.SpacingProperty, 10d);
                content.SetValue(View.MarginProperty, new Thickness(10d));

                CalvetroSvgIcon icon = new CalvetroSvgIcon();
                icon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                icon.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding("Icon"));
                // A dynamic resource rather than a fixed color, so the icon follows changes to
                // AccentColor at runtime.
                icon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "AccentColor");
                icon.SetValue(CalvetroSvgIcon.SizeProperty, 32);
                content.Children.Add(icon);

                Label caption = new Label();
                caption.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
                caption.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                caption.SetBinding(Label.TextProperty, new Binding("Caption"));
                caption.SetDynamicResource(Label.TextColorProperty, "NeutralSuperDark");
                caption.SetValue(Element.AutomationIdProperty, "OpportunityCardView_lblMonitor");
                content.Children.Add(caption);

                button.Children.Add(content);
                return button;
            });
        }
    }
}
