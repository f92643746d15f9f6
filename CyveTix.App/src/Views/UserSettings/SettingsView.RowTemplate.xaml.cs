/*
 * Builds in code the visual tree for one tappable settings row. A clickable container bound to the
 * item's TappedCommand holds a top separator, a grid and a bottom separator. The grid's left
 * column has the caption and sub-caption labels and its right column a chevron icon. Styles and
 * the icon colour come from dynamic resources, so later changes to those resource keys reach
 * existing rows. The chevron's image comes from an element named PushOptions, looked up in an
 * enclosing name scope.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CyveTix.App.Views.UserSettings {

    public partial class SettingsView : ContentView {

        private sealed partial class RowCellTemplate {

            internal object LoadDataTemplate() {
                var container = new ClickableContainer();
                container.SetBinding(ClickableContainer.CommandProperty, "TappedCommand");
                container.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                container.SetValue(Grid.ColumnSpacingProperty, 0.0);
                container.SetValue(Element.AutomationIdProperty, "SettingsView_TapCommnd");
                container.Children.Add(new SeparatorLine());

                var grid = new Grid {
                    ColumnSpacing = 0.0,
                    Margin = new Thickness(16.0)
                };
                // The star column takes all width left over after the auto column, which is sized
                // to fit the chevron.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var labels = new StackLayout {
                    Spacing = 4.0,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(labels, 0);

                var captionLabel = new Label();
                // A dynamic resource is looked up by key at runtime and follows later changes to
                // that key, unlike a fixed style assignment.
                captionLabel.SetDynamicResource(VisualElement.StyleProperty, "CellMainLabel");
                captionLabel.SetBinding(Label.TextProperty, "Caption");
                captionLabel.AutomationId = "SettingsView_Caption";
                labels.Children.Add(captionLabel);

                var subCaptionLabel = new Label();
                subCaptionLabel.SetDynamicResource(VisualElement.StyleProperty, "CellSubLabel");
                subCaptionLabel.SetBinding(Label.TextProperty, "SubCaption");
                subCaptionLabel.AutomationId = "SettingsView_SubCaption";
                labels.Children.Add(subCaptionLabel);

                grid.Children.Add(labels);

                var chevronIcon = new CalvetroSvgIcon {
                    WidthRequest = 8.0,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(chevronIcon, 1);
                chevronIcon.SetValue(CalvetroSvgIcon.SizeProperty, 16);

                object pushOptions = null;
                // Walks parentValues in order and stops at the first name scope that resolves
                // PushOptions. If none does, pushOptions stays null.
                foreach (var parent in parentValues) {
                    if (parent is BindableObject bindable
                        && NameScope.GetNameScope(bindable) is INameScope nameScope
                        && (pushOptions = nameScope.FindByName("PushOptions")) != null) {
                        break;
                    }
                }
                // With a null source, the binding falls back to the icon's own binding context
                // instead of the PushOptions element.
                chevronIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding("BindingContext.ChevronIcon", source: pushOptions));
                chevronIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralSuperDark");
                grid.Children.Add(chevronIcon);

                container.Children.Add(grid);

                var bottomSeparator = new SeparatorLine {
                    VerticalOptions = LayoutOptions.End
                };
                // Added after the grid so it comes last in the container's children. Its End
                // alignment asks to be placed at the bottom.
                container.Children.Add(bottomSeparator);
                return container;
            }
        }
    }
}
