/*
 * Builds the item template for springboard groups: each item shows its Name inside a filled,
 * square-cornered 32-unit border, with a separator line stacked below it. The border and the
 * separator are shown or hidden separately by bindings to the item, and the colours and style come
 * from dynamic resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;

using CyveTix.App.Controls;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;

namespace CyveTix.App.Views
{
    public partial class SpringboardView : ContentView
    {
        private static DataTemplate CreateGroupTemplate()
        {
            // The factory lambda runs for each item view created, so every item gets its own
            // label, border and separator.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    AutomationId = "SpringboardView_Name"
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // Dynamic resources are looked up at runtime, so later changes to these resource
                // keys update items already shown.
                nameLabel.SetDynamicResource(Label.TextColorProperty, "NeutralSuperDark");
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "CellSubLabel");

                var nameBorder = new StylableBorder
                {
                    HeightRequest = 32d
                };
                nameBorder.SetDynamicResource(StylableBorder.FillColorProperty, "NeutralSuperLight");
                // Hiding the border also hides the label inside it.
                nameBorder.SetBinding(VisualElement.IsVisibleProperty, "IsNameVisible");
                nameBorder.SetValue(StylableBorder.CornerRadiusProperty, 0);
                nameBorder.Children.Add(nameLabel);

                var separator = new SeparatorLine();
                // The separator's visibility is bound apart from the name, so either can show
                // alone.
                separator.SetBinding(VisualElement.IsVisibleProperty, "IsSeperatorVisible");

                var stack = new StackLayout
                {
                    Spacing = 4d,
                    VerticalOptions = LayoutOptions.Center
                };
                stack.Children.Add(nameBorder);
                stack.Children.Add(separator);

                return new ContentView
                {
                    Content = stack
                };
            });
        }
	}
}
