/*
 * Builds each group header of the week list in code and installs it as the grouped list's header
 * template when the view is constructed. A header is a themed strip with a separator above and
 * below a row holding a bound group title on the left and a bound duration on the right. Colors
 * and styles come from dynamic resources, so they follow resource changes at run time.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorveDor.Request.HourEntry.ViewModels;


namespace TorveDor.Request.HourEntry.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeekListView : ContentView
    {
        public WeekListView()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which loads the XAML and assigns the named list;
            // the template calls the factory once for each header cell it creates.
            WeekListGroupedList.GroupHeaderTemplate = new DataTemplate(CreateGroupHeaderCell);
        }

        private static ViewCell CreateGroupHeaderCell()
        {
            // The container's negative top margin shifts each header up by two units.
            var container = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, -2, 0, 0)
            };
            container.SetDynamicResource(VisualElement.BackgroundColorProperty, "SectionHeaderBackgroundColor");

            var topSeparator = new SeparatorLine();
            topSeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "SectionHeaderBorderColor");
            container.Children.Add(topSeparator);

            var headerRow = new StackLayout
            {
                Spacing = 8,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(16)
            };

            var groupHeaderLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start
            };
            // Resolves against the header's binding context, which is the group object, so the
            // group type must expose GroupHeader, and DurationHeader as well for the duration
            // label.
            groupHeaderLabel.SetBinding(Label.TextProperty, "GroupHeader");
            groupHeaderLabel.SetDynamicResource(VisualElement.StyleProperty, "PageSectionHeader");
            groupHeaderLabel.SetDynamicResource(Label.TextColorProperty, "NeutralDark");
            groupHeaderLabel.AutomationId = "WeekListView_lblGroupHeader";
            headerRow.Children.Add(groupHeaderLabel);

            var durationLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            durationLabel.SetBinding(Label.TextProperty, "DurationHeader");
            durationLabel.SetDynamicResource(VisualElement.StyleProperty, "PageSectionHeader");
            durationLabel.SetDynamicResource(Label.TextColorProperty, "SecundaryAccentColor");
            durationLabel.AutomationId = "WeekListView_lblDuration";
            headerRow.Children.Add(durationLabel);

            container.Children.Add(headerRow);

            var bottomSeparator = new SeparatorLine();
            bottomSeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "SectionHeaderBorderColor");
            container.Children.Add(bottomSeparator);

            return new ViewCell { View = container };
        }
    }
}
