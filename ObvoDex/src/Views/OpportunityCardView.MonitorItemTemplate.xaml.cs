/*
 * Builds, in code, the visual tree for one monitor item: a button holding a highlight border, an
 * icon above a caption, and a chevron. Per-item values bind to each item's own binding context,
 * while the chevron icon and tap command bind through the BindingContext of Monitor.
 */
using Xamarin.Forms;
using ObvoDex;
using CyveTix.App.Controls;
using CyveTix.App;

namespace ObvoDex.Views
{
    public partial class OpportunityCardView : ContentView
    {
		/// <summary>
		/// Each call constructs a fresh set of controls, so no element is shared between items.
		/// </summary>
		object LoadDataTemplate()
		{
			// The -1 margin pushes the 2-wide border one unit outside the button's edges.
			var border = new CalvetroBorder {
				Margin = new Thickness (-1),
				CornerRadius = 4,
				BorderWidth = 2,
				HasBorder = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// The border and chevron both follow the item's HighlightVisible, so they appear and
			// disappear together.
			border.SetBinding (VisualElement.IsVisibleProperty, "HighlightVisible");
			border.SetDynamicResource (CalvetroBorder.BorderColorProperty, "AccentColor");

			var icon = new CalvetroSvgIcon {
				HorizontalOptions = LayoutOptions.Center,
				Size = 32
			};
			icon.SetBinding (CalvetroSvgIcon.IconStreamProperty, "Icon");
			icon.SetDynamicResource (CalvetroSvgIcon.ColorProperty, "AccentColor");

			var caption = new Label {
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalOptions = LayoutOptions.Center,
				AutomationId = "OpportunityCardView_lblMonitor"
			};
			caption.SetBinding (Label.TextProperty, "Caption");
			caption.SetDynamicResource (Label.TextColorProperty, "NeutralSuperDark");

			var chevron = new CalvetroSvgIcon {
				Margin = new Thickness (5, 0),
				HorizontalOptions = LayoutOptions.End,
				Size = 16,
				AutomationId = "OpportunityCardView_iconRight"
			};
			// The icon comes from Monitor's context, not the item, so every item shows the same
			// chevron.
			chevron.SetBinding (CalvetroSvgIcon.IconStreamProperty, new Binding ("BindingContext.ChevronRightIcon", source: Monitor));
			chevron.SetDynamicResource (CalvetroSvgIcon.ColorProperty, "NeutralMedium");
			chevron.SetBinding (VisualElement.IsVisibleProperty, "HighlightVisible");

			var button = new CalvetroButton {
				CornerRadius = 4,
				FillColor = Color.White,
				AutomationId = "OpportunityCardView_btnMonitor",
				Children = {
					border,
					new StackLayout {
						Spacing = 10,
						Margin = new Thickness (10),
						Children = {
							icon,
							caption
						}
					},
					chevron
				}
			};
			button.SetBinding (CalvetroButton.CommandProperty, new Binding ("BindingContext.MonitorTapCommand", source: Monitor));
			// Binding "." passes the whole item as the parameter, telling the shared command which
			// item was tapped.
			button.SetBinding (CalvetroButton.CommandParameterProperty, new Binding ("."));
			// Row and Column are Grid attached properties and only position the button when its
			// parent is a Grid.
			button.SetBinding (Grid.RowProperty, "Row");
			button.SetBinding (Grid.ColumnProperty, "Column");

			return button;
		}
	}
}
