/*
 * Builds in code the view tree for one notification row of the settings list. A tappable container
 * holds a two-column grid, with the title and sub-label in the left column, the chevron and the
 * switch in the right column, and a separator line. Text, visibility and toggle state bind to the
 * row item. The tap command and the chevron icon come from the enclosing SettingsView's binding
 * context.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
	public partial class SettingsView : ContentView
	{
		private sealed partial class NotificationCellTemplate
		{
			internal object LoadDataTemplate()
			{
				var container = new ClickableContainer();
				// The source is the settings screen, so the command comes from its binding context
				// rather than the row item.
				container.SetBinding(Controls.ClickableContainer.CommandProperty, new Binding("BindingContext.PushCellCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(SettingsView))));
				// The row item itself is the command parameter, so the shared command can tell
				// which row was tapped.
				container.SetBinding(Controls.ClickableContainer.CommandParameterProperty, new Binding("."));
				container.HorizontalOptions = LayoutOptions.FillAndExpand;
				container.SetValue(Grid.ColumnSpacingProperty, 0d);
				container.AutomationId = "SettingsView_stackNotifications";

				var grid = new Grid
				{
					ColumnSpacing = 0d,
					Margin = new Thickness(16d)
				};
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				// The Auto column sizes to whichever right-hand element is visible, since the
				// chevron and the switch both sit in column 1 and their bindings decide which one
				// shows.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var labels = new StackLayout
				{
					Spacing = 4d,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetColumn(labels, 0);

				var titleLabel = new Label();
				titleLabel.SetDynamicResource(VisualElement.StyleProperty, "CellMainLabel");
				// Binds through a nested path on the row item rather than to a property of the row
				// item itself.
				titleLabel.SetBinding(Label.TextProperty, new Binding("PushHandler.NotificationsTitle"));
				titleLabel.AutomationId = "SettingsView_lblNotifications";
				labels.Children.Add(titleLabel);

				var subLabel = new Label();
				subLabel.SetDynamicResource(VisualElement.StyleProperty, "CellSubLabel");
				subLabel.SetBinding(Label.TextProperty, new Binding("SubLabel"));
				subLabel.AutomationId = "SettingsView_lblNotifications2";
				labels.Children.Add(subLabel);

				grid.Children.Add(labels);

				var chevron = new CalvetroSvgIcon();
				Grid.SetColumn(chevron, 1);
				chevron.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowChevron"));
				chevron.WidthRequest = 8d;
				chevron.SetValue(CalvetroSvgIcon.SizeProperty, 16);
				chevron.VerticalOptions = LayoutOptions.Center;
				chevron.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding("BindingContext.ChevronIcon", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(SettingsView))));
				chevron.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralSuperDark");
				grid.Children.Add(chevron);

				var pushSwitch = new Switch();
				pushSwitch.SetDynamicResource(Switch.OnColorProperty, "LightAccentColor");
				pushSwitch.SetDynamicResource(Switch.ThumbColorProperty, "AccentColor");
				pushSwitch.Margin = new Thickness(8d, 16d);
				pushSwitch.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowToggle"));
				pushSwitch.WidthRequest = 50d;
				Grid.SetColumn(pushSwitch, 1);
				// Taps fall through to the container, which runs the command, so the switch only
				// mirrors PushEnabled and is never flipped directly.
				pushSwitch.InputTransparent = true;
				pushSwitch.VerticalOptions = LayoutOptions.Center;
				pushSwitch.SetBinding(Switch.IsToggledProperty, new Binding("PushEnabled"));
				pushSwitch.AutomationId = "SettingsView_optNotification";
				grid.Children.Add(pushSwitch);

				container.Children.Add(grid);

				// Added to the container after the grid and aligned to the bottom edge.
				var separator = new SeparatorLine
				{
					VerticalOptions = LayoutOptions.End
				};
				container.Children.Add(separator);

				// Each call builds fresh instances, so no two rows share controls.
				return container;
			}
		}
	}
}
