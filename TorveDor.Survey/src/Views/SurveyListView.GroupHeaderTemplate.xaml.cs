/*
 * Builds a group-header cell in code: a vertical stack holding a separator line, a padded row with
 * one bound label, and another separator line. Colors and the label style are looked up by
 * resource key, so they follow resource changes at run time.
 */
using System.Diagnostics.CodeAnalysis;
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Views
{
    public partial class SurveyListView : ContentView
    {
        /// <summary>
        /// The factory lambda runs each time a new header cell is created, so each cell gets its
        /// own views.
        /// </summary>
        private static DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var container = new StackLayout
                {
                    Spacing = 0d,
                    Margin = new Thickness(0d, -2d, 0d, 0d)
                };
                container.SetDynamicResource(VisualElement.BackgroundColorProperty, "SectionHeaderBackgroundColor");

                var topLine = new SeparatorLine();
                topLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "SectionHeaderBorderColor");
                container.Children.Add(topLine);

                var headerRow = new StackLayout
                {
                    Spacing = 8d,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(16d)
                };

                var headerLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    AutomationId = "WeekListView_lblGroupHeader"
                };
                // This resolves against the cell's binding context, so that object needs a
                // GroupHeader property or the label stays empty.
                headerLabel.SetBinding(Label.TextProperty, "GroupHeader");
                headerLabel.SetDynamicResource(VisualElement.StyleProperty, "PageSectionHeader");
                headerLabel.SetDynamicResource(Label.TextColorProperty, "NeutralDark");
                headerRow.Children.Add(headerLabel);

                container.Children.Add(headerRow);

                var bottomLine = new SeparatorLine();
                bottomLine.SetDynamicResource(VisualElement.BackgroundColorProperty, "SectionHeaderBorderColor");
                container.Children.Add(bottomLine);

                return new ViewCell { View = container };
            });
        }
    }
}
