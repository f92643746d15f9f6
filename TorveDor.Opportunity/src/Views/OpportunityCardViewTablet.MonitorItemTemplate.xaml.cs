/*
 * Builds one monitor row in code: a clickable container holding a three-column grid of icon,
 * wrapping caption and chevron, plus a bottom separator. Icon and Caption bind to the row's own
 * item, while the tap command and chevron bind through the BindingContext of an element named
 * "Monitor", which FindMonitor locates first.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorveDor.Opportunity.Views
{
  public partial class OpportunityCardViewTablet : ContentView
  {
	private sealed partial class MonitorItemTemplate
	{
		internal object LoadDataTemplate()
		{
			// Looked up once per row; both bindings below that use source: monitor share this
			// result.
			var monitor = FindMonitor();

			var container = new ClickableContainer();
			container.SetBinding(ClickableContainer.CommandProperty, new Binding("BindingContext.MonitorTapCommand", source: monitor));
			// The "." path passes the row's whole item to the command, so the handler knows which
			// monitor was tapped.
			container.SetBinding(ClickableContainer.CommandParameterProperty, new Binding("."));
			container.AutomationId = "OpportunityCardView_btnMonitor";

			var grid = new Grid
			{
				ColumnSpacing = 8,
				Margin = new Thickness(16, 0),
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				}
			};

			var icon = new CalvetroSvgIcon();
			icon.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding("Icon"));
			icon.Margin = new Thickness(0, 0, 8, 0);
			icon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "MonitorIconSize");
			icon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralDark");
			grid.Children.Add(icon);

			var caption = new Label();
			Grid.SetColumn(caption, 1);
			caption.LineBreakMode = LineBreakMode.WordWrap;
			caption.SetBinding(Label.TextProperty, new Binding("Caption"));
			caption.VerticalOptions = LayoutOptions.Center;
			caption.SetDynamicResource(Label.TextColorProperty, "NeutralSuperDark");
			caption.Margin = new Thickness(0, 16);
			caption.SetDynamicResource(Label.FontSizeProperty, "FontSize14");
			caption.AutomationId = "OpportunityCardView_lblMonitor";
			grid.Children.Add(caption);

			var chevron = new CalvetroSvgIcon();
			// Bound to the Monitor element's context rather than the item, so every row shows the
			// same chevron.
			chevron.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding("BindingContext.ChevronRightIcon", source: monitor));
			chevron.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralSuperDark");
			Grid.SetColumn(chevron, 2);
			chevron.SetValue(CalvetroSvgIcon.SizeProperty, 16);
			chevron.VerticalOptions = LayoutOptions.Center;
			grid.Children.Add(chevron);

			container.Children.Add(grid);

			// End alignment keeps the separator at the container's bottom edge.
			var separator = new SeparatorLine { VerticalOptions = LayoutOptions.End };
			container.Children.Add(separator);

			return container;
		}

		private object FindMonitor()
		{
			if (parentValues == null)
				return null;

			// Returns the first match in array order; entries that are not BindableObject carry no
			// name scope and are skipped.
			foreach (var parent in parentValues)
			{
				if (!(parent is BindableObject bindable))
					continue;

				var nameScope = NameScope.GetNameScope(bindable);
				var monitor = nameScope?.FindByName("Monitor");
				if (monitor != null)
					return monitor;
			}

			return null;
		}
	}
  }
}
