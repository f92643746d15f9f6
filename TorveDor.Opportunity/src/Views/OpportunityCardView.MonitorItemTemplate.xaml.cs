/*
 * Builds in code the view for one monitor entry: a tappable container holding a three-column row
 * (icon, wrapping caption, chevron) above a bottom separator line. The item is the binding
 * context, so the icon and caption bind straight to its properties. The tap command and chevron
 * icon instead come from the binding context of an element named "Monitor", which FindMonitor
 * looks up from the new element outward through parentValues.
 */
using System.Reflection;
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace TorveDor.Opportunity.Views
{
	public partial class OpportunityCardView : ContentView
	{
		private sealed partial class MonitorItemTemplate
		{
			internal object LoadDataTemplate()
			{
				var nameScope = new NameScope();
				ClickableContainer container;
				container = new ClickableContainer();
				// The name scope goes on the container before any FindMonitor call so the lookup
				// has a scope to search from.
				NameScope.SetNameScope(container, nameScope);
				container.SetBinding(ClickableContainer.CommandProperty, new Binding { Path = "BindingContext.MonitorTapCommand", Source = FindMonitor(nameScope, container) });
				// The tapped item itself, path ".", is passed as the command parameter.
				container.SetBinding(ClickableContainer.CommandParameterProperty, new Binding("."));
				container.SetValue(Element.AutomationIdProperty, "OpportunityCardView_btnMonitor");
				Grid grid;
				grid = new Grid {
					ColumnSpacing = 8,
					Margin = new Thickness(16, 0)
				};
				grid.ColumnDefinitions.Add(new ColumnDefinition {
					Width = GridLength.Auto
				});
				grid.ColumnDefinitions.Add(new ColumnDefinition {
					Width = GridLength.Star
				});
				grid.ColumnDefinitions.Add(new ColumnDefinition {
					Width = GridLength.Auto
				});
				CalvetroSvgIcon icon;
				icon = new CalvetroSvgIcon {
					Margin = new Thickness(0, 0, 8, 0)
				};
				icon.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding { Path = "Icon" });
				icon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "MonitorIconSize");
				icon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralDark");
				grid.Children.Add(icon);
				Label caption;
				caption = new Label {
					LineBreakMode = LineBreakMode.WordWrap,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 16)
				};
				// Column 1 is the Star column, so the caption takes the leftover width and wraps
				// there; the icon stays in the default column 0.
				caption.SetValue(Grid.ColumnProperty, 1);
				caption.SetBinding(Label.TextProperty, new Binding { Path = "Caption" });
				caption.SetDynamicResource(Label.TextColorProperty, "NeutralSuperDark");
				caption.SetDynamicResource(Label.FontSizeProperty, "FontSize14");
				caption.SetValue(Element.AutomationIdProperty, "OpportunityCardView_lblMonitor");
				grid.Children.Add(caption);
				CalvetroSvgIcon chevron;
				chevron = new CalvetroSvgIcon {
					Size = 16,
					VerticalOptions = LayoutOptions.Center
				};
				// The chevron is not yet attached, so its ancestors grid and container are passed
				// explicitly, nearest first.
				chevron.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding { Path = "BindingContext.ChevronRightIcon", Source = FindMonitor(nameScope, chevron, grid, container) });
				chevron.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralSuperDark");
				chevron.SetValue(Grid.ColumnProperty, 2);
				grid.Children.Add(chevron);
				container.Children.Add(grid);
				SeparatorLine separator;
				separator = new SeparatorLine {
					VerticalOptions = LayoutOptions.End
				};
				container.Children.Add(separator);
				return container;
			}

			object FindMonitor(INameScope nameScope, params object[] elements)
			{
				// Example: three elements plus two parentValues give a five-slot array, with the
				// elements first and the outer parents after them.
				var parents = new object[elements.Length + parentValues.Length];
				elements.CopyTo(parents, 0);
				parentValues.CopyTo(parents, elements.Length);
				var valueTarget = new SimpleValueTargetProvider(parents, typeof(BindingExtension).GetRuntimeProperty("Source"), nameScope);
				var serviceProvider = new XamlServiceProvider();
				serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
				serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
				// "Monitor" is resolved through the name scopes along this parent chain, and the
				// element found becomes the binding Source.
				return new ReferenceExtension { Name = "Monitor" }.ProvideValue(serviceProvider);
			}
		}
	}
}
