/*
 * Builds the visual row for a push-notification setting and wires its bindings. LoadDataTemplate
 * first resolves the element named "PushOptions" through FindPushOptions, then creates a tappable
 * container. The container holds a two-column grid with title and sub-label text, a chevron icon
 * and a switch, and a separator line below the grid. The command and chevron icon bind against the
 * resolved element's BindingContext. The labels, visibility flags and switch state bind against
 * the row's own item.
 */
namespace CyveTix.Synergy.Views {
    using Xamarin.Forms;
    
    
    public partial class DeveloperSettingsView : ContentView {
        
        private sealed partial class PushOptionsTemplateLoader {
            
            internal object LoadDataTemplate() {
                // The lookup runs once per template load, and the same object serves as the
                // binding source for both the command and the chevron icon.
                object pushOptions = FindPushOptions();
                global::CyveTix.App.Controls.ClickableContainer clickableContainer = new global::CyveTix.App.Controls.ClickableContainer();
                // The command comes from the PushOptions element's BindingContext, not from the
                // row item, so every row shares one command. Passing "." as the parameter hands
                // over the row's own item so the command can tell which row was tapped.
                clickableContainer.SetBinding(global::CyveTix.App.Controls.ClickableContainer.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.PushCellCommand", source: pushOptions));
                clickableContainer.SetBinding(global::CyveTix.App.Controls.ClickableContainer.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
                clickableContainer.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                clickableContainer.ColumnSpacing = 0;
                clickableContainer.AutomationId = "SettingsView_stackNotifications";
                // The 16-unit margin applies on all four sides, insetting the text and controls
                // from the tappable area and the separator.
                global::Xamarin.Forms.Grid grid = new global::Xamarin.Forms.Grid();
                grid.ColumnSpacing = 0;
                grid.Margin = new global::Xamarin.Forms.Thickness(16);
                {
                    // The star column takes all remaining width for the text, and the auto column
                    // shrinks to whichever control is visible.
                    global::Xamarin.Forms.ColumnDefinition textColumn = new global::Xamarin.Forms.ColumnDefinition();
                    textColumn.Width = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star);
                    grid.ColumnDefinitions.Add(textColumn);
                    global::Xamarin.Forms.ColumnDefinition controlColumn = new global::Xamarin.Forms.ColumnDefinition();
                    controlColumn.Width = global::Xamarin.Forms.GridLength.Auto;
                    grid.ColumnDefinitions.Add(controlColumn);
                }
                global::Xamarin.Forms.StackLayout stackLayout = new global::Xamarin.Forms.StackLayout();
                stackLayout.Spacing = 4;
                // Column 0 is the star-sized text column.
                stackLayout.SetValue(Grid.ColumnProperty, 0);
                stackLayout.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                stackLayout.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                global::Xamarin.Forms.Label titleLabel = new global::Xamarin.Forms.Label();
                titleLabel.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "CellMainLabel");
                titleLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("PushHandler.NotificationsTitle"));
                titleLabel.AutomationId = "SettingsView_lblNotifications";
                stackLayout.Children.Add(titleLabel);
                global::Xamarin.Forms.Label subLabel = new global::Xamarin.Forms.Label();
                subLabel.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "CellSubLabel");
                subLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("SubLabel"));
                // The sub-label shows only while the item's ShowSubLabel is true, so rows without
                // extra text collapse to the title.
                subLabel.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("ShowSubLabel"));
                subLabel.AutomationId = "SettingsView_lblNotifications2";
                stackLayout.Children.Add(subLabel);
                ((global::System.Collections.Generic.ICollection<Xamarin.Forms.View>)(grid.Children)).Add(stackLayout);
                global::CyveTix.App.Controls.CalvetroSvgIcon calvetroSvgIcon = new global::CyveTix.App.Controls.CalvetroSvgIcon();
                // The chevron and the switch both sit in column 1 and overlap. ShowChevron and
                // ShowToggle decide which of them is visible.
                calvetroSvgIcon.SetValue(Grid.ColumnProperty, 1);
                calvetroSvgIcon.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("ShowChevron"));
                // The layout width of 8 is narrower than the icon Size of 16.
                calvetroSvgIcon.WidthRequest = 8;
                calvetroSvgIcon.SetValue(global::CyveTix.App.Controls.CalvetroSvgIcon.SizeProperty, 16);
                calvetroSvgIcon.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                // The icon stream is read from the PushOptions element's BindingContext, so all
                // rows show the same chevron image.
                calvetroSvgIcon.SetBinding(global::CyveTix.App.Controls.CalvetroSvgIcon.IconStreamProperty, new global::Xamarin.Forms.Binding("BindingContext.ChevronIcon", source: pushOptions));
                calvetroSvgIcon.SetDynamicResource(global::CyveTix.App.Controls.CalvetroSvgIcon.ColorProperty, "NeutralSuperDark");
                ((global::System.Collections.Generic.ICollection<Xamarin.Forms.View>)(grid.Children)).Add(calvetroSvgIcon);
                global::Xamarin.Forms.Switch pushSwitch = new global::Xamarin.Forms.Switch();
                pushSwitch.SetDynamicResource(global::Xamarin.Forms.Switch.OnColorProperty, "LightAccentColor");
                pushSwitch.SetDynamicResource(global::Xamarin.Forms.Switch.ThumbColorProperty, "AccentColor");
                // Thickness(8, 16) gives 8 units left and right and 16 units top and bottom.
                pushSwitch.Margin = new global::Xamarin.Forms.Thickness(8, 16);
                pushSwitch.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("ShowToggle"));
                pushSwitch.WidthRequest = 50;
                pushSwitch.SetValue(Grid.ColumnProperty, 1);
                // Being input-transparent, the switch does not take taps itself. Touches reach the
                // container and fire its command, and the switch only mirrors PushEnabled.
                pushSwitch.InputTransparent = true;
                pushSwitch.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                pushSwitch.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, new global::Xamarin.Forms.Binding("PushEnabled"));
                pushSwitch.AutomationId = "SettingsView_optNotification";
                ((global::System.Collections.Generic.ICollection<Xamarin.Forms.View>)(grid.Children)).Add(pushSwitch);
                ((global::System.Collections.Generic.ICollection<Xamarin.Forms.View>)(clickableContainer.Children)).Add(grid);
                // End vertical alignment keeps the separator at the bottom edge of the row.
                global::CyveTix.App.Controls.SeparatorLine separatorLine = new global::CyveTix.App.Controls.SeparatorLine();
                separatorLine.VerticalOptions = global::Xamarin.Forms.LayoutOptions.End;
                ((global::System.Collections.Generic.ICollection<Xamarin.Forms.View>)(clickableContainer.Children)).Add(separatorLine);
                return clickableContainer;
            }
            
            /// <summary>
            /// Walks parentValues in order and returns the first element named "PushOptions" found
            /// in any bindable parent's name scope.
            /// </summary>
            private object FindPushOptions() {
                foreach (object parentValue in parentValues) {
                    // Values that are not BindableObject instances cannot carry a name scope, so
                    // they are skipped.
                    global::Xamarin.Forms.BindableObject bindable = parentValue as global::Xamarin.Forms.BindableObject;
                    if (bindable == null) {
                        continue;
                    }
                    global::Xamarin.Forms.Internals.INameScope nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(bindable);
                    // A parent without a name scope yields null here and the search moves on to
                    // the next parent.
                    object pushOptions = nameScope?.FindByName("PushOptions");
                    if (pushOptions != null) {
                        return pushOptions;
                    }
                }
                // When no parent supplies the name, null is returned and both bindings that use it
                // are created with a null source.
                return null;
            }
        }
    }
}
