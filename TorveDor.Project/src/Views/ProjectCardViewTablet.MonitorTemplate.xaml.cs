/*
 * Builds, in code, the item template for the tablet project card's monitor list. Each item becomes
 * a tappable container holding a highlight layer, an icon-and-caption row and a bottom separator.
 * Taps run the command found on Monitor's binding context, with the tapped item as parameter,
 * while the icon, caption and highlight visibility bind to the item itself.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TorveDor.Project.Views
{
    public partial class ProjectCardViewTablet : ContentView
    {
        /// <summary>
        /// Each read returns a new DataTemplate, and CreateMonitorItem runs once per realized item,
        /// so every item gets its own set of views.
        /// </summary>
        private DataTemplate MonitorTemplate => new DataTemplate(CreateMonitorItem);

        private object CreateMonitorItem()
        {
            var container = new ClickableContainer
            {
                AutomationId = "ProjectCardView_btnMonitor"
            };
            // The item's own BindingContext is the monitor entry, so the command path is resolved
            // against Monitor instead. The "." parameter binding hands the entry itself to that
            // command.
            container.SetBinding(ClickableContainer.CommandProperty, new Binding("BindingContext.MonitorTapCommand", source: Monitor));
            container.SetBinding(ClickableContainer.CommandParameterProperty, new Binding("."));

            var highlight = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            highlight.SetDynamicResource(VisualElement.BackgroundColorProperty, "NeutralSuperLight");
            // Shown only while the entry's HighlightVisible is true. The dynamic color follows
            // resource changes at runtime.
            highlight.SetBinding(VisualElement.IsVisibleProperty, new Binding("HighlightVisible"));

            var accentBar = new Grid
            {
                WidthRequest = 4,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.End
            };
            accentBar.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecundaryAccentColor");
            // End alignment pins the 4-unit-wide accent bar to the right edge of the highlight.
            highlight.Children.Add(accentBar);
            container.Children.Add(highlight);

            var content = new Grid
            {
                ColumnSpacing = 8,
                Margin = new Thickness(16, 0)
            };
            // Column 0 sizes to the icon and column 1 takes the remaining width, so long captions
            // wrap instead of squeezing the icon.
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var icon = new CalvetroSvgIcon
            {
                Margin = new Thickness(0, 0, 8, 0)
            };
            icon.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding("Icon"));
            icon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "MonitorIconSize");
            icon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralDark");
            content.Children.Add(icon);

            var caption = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 16),
                AutomationId = "ProjectCardView_lblMonitor"
            };
            // Without this the caption would default to column 0 and overlap the icon.
            Grid.SetColumn(caption, 1);
            caption.SetBinding(Label.TextProperty, new Binding("Caption"));
            caption.SetDynamicResource(Label.FontFamilyProperty, "ApaxRegularFont");
            caption.SetDynamicResource(Label.TextColorProperty, "NeutralSuperDark");
            caption.SetDynamicResource(Label.FontSizeProperty, "FontSize14");
            content.Children.Add(caption);
            container.Children.Add(content);

            var separator = new SeparatorLine
            {
                VerticalOptions = LayoutOptions.End
            };
            // End alignment keeps the separator at the bottom edge of the item.
            container.Children.Add(separator);

            return container;
        }
    }
}
