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
				var __ns = new NameScope();
				ClickableContainer __input_1;
				__input_1 = new ClickableContainer();
				// The name scope must be attached before FindMonitor runs so the reference lookup
				// has a scope to search.
				NameScope.SetNameScope(__input_1, __ns);
				// The command comes from Monitor's BindingContext rather than the row's, because
				// the row's own context is the tapped item.
				__input_1.SetBinding(ClickableContainer.CommandProperty, new Binding { Path = "BindingContext.MonitorTapCommand", Source = FindMonitor(__ns, __input_1) });
				// Binding "." passes the tapped item itself as the command parameter.
				__input_1.SetBinding(ClickableContainer.CommandParameterProperty, new Binding("."));
				__input_1.SetValue(Element.AutomationIdProperty, "OpportunityCardView_btnMonitor");
				Grid __input_2;
				__input_2 = new Grid {
					ColumnSpacing = 8,
					Margin = new Thickness(16, 0)
				};
				__input_2.ColumnDefinitions.Add(new ColumnDefinition {
					Width = GridLength.Auto
				});
				__input_2.ColumnDefinitions.Add(new ColumnDefinition {
					Width = GridLength.Star
				});
				__input_2.ColumnDefinitions.Add(new ColumnDefinition {
					Width = GridLength.Auto
				});
				CalvetroSvgIcon __input_3;
				__input_3 = new CalvetroSvgIcon {
					Margin = new Thickness(0, 0, 8, 0)
				};
				__input_3.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding { Path = "Icon" });
				__input_3.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "MonitorIconSize");
				__input_3.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralDark");
				__input_2.Children.Add(__input_3);
				Label __input_4;
				__input_4 = new Label {
					LineBreakMode = LineBreakMode.WordWrap,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 16)
				};
				// Column 1 is the Star column, so the caption takes the leftover width and wraps
				// instead of pushing the chevron off the row.
				__input_4.SetValue(Grid.ColumnProperty, 1);
				__input_4.SetBinding(Label.TextProperty, new Binding { Path = "Caption" });
				__input_4.SetDynamicResource(Label.TextColorProperty, "NeutralSuperDark");
				__input_4.SetDynamicResource(Label.FontSizeProperty, "FontSize14");
				__input_4.SetValue(Element.AutomationIdProperty, "OpportunityCardView_lblMonitor");
				__input_2.Children.Add(__input_4);
				CalvetroSvgIcon __input_5;
				__input_5 = new CalvetroSvgIcon {
					Size = 16,
					VerticalOptions = LayoutOptions.Center
				};
				// The chevron passes its full parent chain (grid, container) so Monitor is
				// resolved from this nested position.
				__input_5.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding { Path = "BindingContext.ChevronRightIcon", Source = FindMonitor(__ns, __input_5, __input_2, __input_1) });
				__input_5.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralSuperDark");
				__input_5.SetValue(Grid.ColumnProperty, 2);
				__input_2.Children.Add(__input_5);
				__input_1.Children.Add(__input_2);
				SeparatorLine __input_6;
				// End alignment places the separator at the bottom of the container, under the
				// grid.
				__input_6 = new SeparatorLine {
					VerticalOptions = LayoutOptions.End
				};
				__input_1.Children.Add(__input_6);
				return __input_1;
			}

			/// <summary>
			/// Resolves the element named "Monitor" the way an x:Reference inside a Binding Source
			/// would. Lookup starts at the given elements, then walks parentValues outward, so the
			/// name can be found in an enclosing scope outside this template.
			/// </summary>
			object FindMonitor(INameScope nameScope, params object[] elements)
			{
				// Order matters: the innermost elements come first, then the outer parents, giving
				// a chain from nearest to farthest for the reference lookup.
				var parents = new object[elements.Length + parentValues.Length];
				elements.CopyTo(parents, 0);
				parentValues.CopyTo(parents, elements.Length);
				var valueTarget = new SimpleValueTargetProvider(parents, typeof(BindingExtension).GetRuntimeProperty("Source"), nameScope);
				var serviceProvider = new XamlServiceProvider();
				serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
				serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
				return new ReferenceExtension { Name = "Monitor" }.ProvideValue(serviceProvider);
			}
		}
	}
}
