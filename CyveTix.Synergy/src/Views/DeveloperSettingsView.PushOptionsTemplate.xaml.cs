namespace CyveTix.Synergy.Views {
    using Xamarin.Forms;
    
    
    public partial class DeveloperSettingsView : ContentView {
        
        private sealed partial class PushOptionsTemplateLoader {
            
            /// <summary>
            /// Builds one row of the push-options list; each call returns a new tree, so every item
            /// gets its own views and bindings, with the item as the row's binding context.
            /// </summary>
            internal object LoadDataTemplate() {
                object pushOptions = FindPushOptions();
                global::CyveTix.App.Controls.ClickableContainer clickableContainer = new global::CyveTix.App.Controls.ClickableContainer();
                // The command lives on the element named "PushOptions", not on the item, so the
                // binding points at that element's BindingContext; if FindPushOptions returns
                // null, the source is null and the row has no command.
                clickableContainer.SetBinding(global::CyveTix.App.Controls.ClickableContainer.CommandProperty, new global::Xamarin.Forms.Binding("BindingContext.PushCellCommand", source: pushOptions));
                // Binding to "." hands the row's own item to the command, which tells the command
                // which option was tapped.
                clickableContainer.SetBinding(global::CyveTix.App.Controls.ClickableContainer.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
                clickableContainer.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                clickableContainer.ColumnSpacing = 0;
                clickableContainer.AutomationId = "SettingsView_stackNotifications";
                global::Xamarin.Forms.Grid grid = new global::Xamarin.Forms.Grid();
                grid.ColumnSpacing = 0;
                grid.Margin = new global::Xamarin.Forms.Thickness(16);
                {
                    global::Xamarin.Forms.ColumnDefinition columnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                    columnDefinition.Width = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star);
                    grid.ColumnDefinitions.Add(columnDefinition);
                    global::Xamarin.Forms.ColumnDefinition columnDefinition1 = new global::Xamarin.Forms.ColumnDefinition();
                    // An Auto width makes the right column as wide as its visible control, and the
                    // star column gives the text all the rest.
                    columnDefinition1.Width = global::Xamarin.Forms.GridLength.Auto;
                    grid.ColumnDefinitions.Add(columnDefinition1);
                }
                global::Xamarin.Forms.StackLayout stackLayout = new global::Xamarin.Forms.StackLayout();
                stackLayout.Spacing = 4;
                stackLayout.SetValue(Grid.ColumnProperty, 0);
                stackLayout.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                stackLayout.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                global::Xamarin.Forms.Label label = new global::Xamarin.Forms.Label();
                label.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "CellMainLabel");
                label.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("PushHandler.NotificationsTitle"));
                label.AutomationId = "SettingsView_lblNotifications";
                stackLayout.Children.Add(label);
                global::Xamarin.Forms.Label label1 = new global::Xamarin.Forms.Label();
                label1.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "CellSubLabel");
                label1.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("SubLabel"));
                // The subtitle is hidden instead of removed, so while ShowSubLabel is false the
                // stack shows only the title and the Spacing of 4 has nothing to separate.
                label1.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("ShowSubLabel"));
                label1.AutomationId = "SettingsView_lblNotifications2";
                stackLayout.Children.Add(label1);
                ((global::System.Collections.Generic.ICollection<Xamarin.Forms.View>)(grid.Children)).Add(stackLayout);
                global::CyveTix.App.Controls.CalvetroSvgIcon calvetroSvgIcon = new global::CyveTix.App.Controls.CalvetroSvgIcon();
                calvetroSvgIcon.SetValue(Grid.ColumnProperty, 1);
                calvetroSvgIcon.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("ShowChevron"));
                calvetroSvgIcon.WidthRequest = 8;
                calvetroSvgIcon.SetValue(global::CyveTix.App.Controls.CalvetroSvgIcon.SizeProperty, 16);
                calvetroSvgIcon.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                // The chevron image also comes from the PushOptions element's context, so every
                // row shares one icon.
                calvetroSvgIcon.SetBinding(global::CyveTix.App.Controls.CalvetroSvgIcon.IconStreamProperty, new global::Xamarin.Forms.Binding("BindingContext.ChevronIcon", source: pushOptions));
                calvetroSvgIcon.SetDynamicResource(global::CyveTix.App.Controls.CalvetroSvgIcon.ColorProperty, "NeutralSuperDark");
                ((global::System.Collections.Generic.ICollection<Xamarin.Forms.View>)(grid.Children)).Add(calvetroSvgIcon);
                global::Xamarin.Forms.Switch switch1 = new global::Xamarin.Forms.Switch();
                switch1.SetDynamicResource(global::Xamarin.Forms.Switch.OnColorProperty, "LightAccentColor");
                switch1.SetDynamicResource(global::Xamarin.Forms.Switch.ThumbColorProperty, "AccentColor");
                switch1.Margin = new global::Xamarin.Forms.Thickness(8, 16);
                switch1.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("ShowToggle"));
                switch1.WidthRequest = 50;
                // The switch shares column 1 with the chevron, so the ShowChevron and ShowToggle
                // bindings decide which one shows; if both are true they overlap.
                switch1.SetValue(Grid.ColumnProperty, 1);
                // Without input transparency the switch would take the tap and change PushEnabled
                // itself, so the row's command would not run; the switch only shows state.
                switch1.InputTransparent = true;
                switch1.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                switch1.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, new global::Xamarin.Forms.Binding("PushEnabled"));
                switch1.AutomationId = "SettingsView_optNotification";
                ((global::System.Collections.Generic.ICollection<Xamarin.Forms.View>)(grid.Children)).Add(switch1);
                ((global::System.Collections.Generic.ICollection<Xamarin.Forms.View>)(clickableContainer.Children)).Add(grid);
                global::CyveTix.App.Controls.SeparatorLine separatorLine = new global::CyveTix.App.Controls.SeparatorLine();
                // The separator is added after the grid, so it draws on top of it and lines up
                // along the bottom of the row.
                separatorLine.VerticalOptions = global::Xamarin.Forms.LayoutOptions.End;
                ((global::System.Collections.Generic.ICollection<Xamarin.Forms.View>)(clickableContainer.Children)).Add(separatorLine);
                return clickableContainer;
            }
            
            /// <summary>
            /// Goes through parentValues in order and returns the first name scope that holds
            /// "PushOptions"; non-bindable entries and scopes without the name are skipped, and
            /// null comes back if none match.
            /// </summary>
            private object FindPushOptions() {
                foreach (object parentValue in parentValues) {
                    global::Xamarin.Forms.BindableObject bindable = parentValue as global::Xamarin.Forms.BindableObject;
                    if (bindable == null) {
                        continue;
                    }
                    global::Xamarin.Forms.Internals.INameScope nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(bindable);
                    object pushOptions = nameScope?.FindByName("PushOptions");
                    if (pushOptions != null) {
                        return pushOptions;
                    }
                }
                return null;
            }
        }
    }
}
