/*
 * Builds the visual template for one row in a list of items as a clickable row. It shows the
 * item's icon, its caption, and a right chevron, with a separator line underneath. Tapping the row
 * invokes a command taken from Monitor's binding context, with the row's item as the parameter.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;

namespace Calvetro.Synergy.Views {
	public partial class OpportunityCardView : ContentView {
		object LoadDataTemplate () {
			var container = new ClickableContainer {
				AutomationId = "OpportunityCardView_btnMonitor"
			};
			// The command comes from Monitor's binding context rather than the item's, so every
			// row invokes one shared command. The "." parameter binding passes the row's own item
			// to that command.
			container.SetBinding (ClickableContainer.CommandProperty, new Binding ("BindingContext.MonitorTapCommand", source: Monitor));
			container.SetBinding (ClickableContainer.CommandParameterProperty, new Binding ("."));

			// The two Auto columns size to the icon and the chevron. The Star middle column gives
			// the caption all the remaining width, so a long caption wraps instead of pushing the
			// chevron out.
			var grid = new Grid {
				ColumnSpacing = 8,
				Margin = new Thickness (16, 0),
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				}
			};

			var icon = new CalvetroSvgIcon {
				Margin = new Thickness (0, 0, 8, 0)
			};
			icon.SetBinding (CalvetroSvgIcon.IconStreamProperty, new Binding ("Icon"));
			// Dynamic resources are looked up by key and update the icon if the resource
			// dictionary changes.
			icon.SetDynamicResource (CalvetroSvgIcon.SizeProperty, "MonitorIconSize");
			icon.SetDynamicResource (CalvetroSvgIcon.ColorProperty, "NeutralDark");
			grid.Children.Add (icon);

			var caption = new Label {
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (0, 16),
				AutomationId = "OpportunityCardView_lblMonitor"
			};
			Grid.SetColumn (caption, 1);
			caption.SetBinding (Label.TextProperty, new Binding ("Caption"));
			caption.SetDynamicResource (Label.TextColorProperty, "NeutralSuperDark");
			caption.SetDynamicResource (Label.FontSizeProperty, "FontSize14");
			grid.Children.Add (caption);

			var chevron = new CalvetroSvgIcon {
				Size = 16,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn (chevron, 2);
			// Like the command, the chevron image is read from Monitor's context, so every row
			// shows the same one.
			chevron.SetBinding (CalvetroSvgIcon.IconStreamProperty, new Binding ("BindingContext.ChevronRightIcon", source: Monitor));
			chevron.SetDynamicResource (CalvetroSvgIcon.ColorProperty, "NeutralSuperDark");
			grid.Children.Add (chevron);

			container.Children.Add (grid);
			// Being added after the grid and aligned to End, the separator lies along the row's
			// bottom edge.
			container.Children.Add (new SeparatorLine {
				VerticalOptions = LayoutOptions.End
			});

			return container;
		}
	}
}
