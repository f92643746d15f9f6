/*
 * Builds, on each call, a new visual tree for one tab: a tappable container holding a rounded,
 * themed border with a highlight fill and a caption. The fill, caption and tap command are bound
 * by path to whatever binding context the tab receives.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#pragma warning disable RCS1163, S907, IDE0060, IDE1006, CA1507

namespace CyveTix.App.Views
{
	public partial class GroupedBoardView : ContentView
	{
		private object LoadDataTemplate()
		{
			var tabButton = new ClickableContainer
			{
				HighlightEffect = ClickableContainer.AvailableTouchEffect.Shrink, Padding = new Thickness(2, 4), VerticalOptions = LayoutOptions.FillAndExpand, 
			};
			// Gives this tab root its own name scope, so each built tab has a separate one.
			Xamarin.Forms.Internals.NameScope.SetNameScope(tabButton, new Xamarin.Forms.Internals.NameScope());
			var tabBorder = new StylableBorder
			{
				CornerRadius = 100, HasBorder = true, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, 
			};
			// Dynamic resources are looked up by key, so a changed theme value restyles tabs
			// already built.
			tabBorder.SetDynamicResource(StylableBorder.BorderWidthProperty, "BorderedBlockBorderWidth");
			tabBorder.SetDynamicResource(StylableBorder.BorderColorProperty, "BorderedBlockBorderColor");
			tabBorder.SetDynamicResource(StylableBorder.FillColorProperty, "BorderedBlockBackgroundColor");
			var selectionFill = new StylableBorder
			{
				HasBorder = false, CornerRadius = 100, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, 
			};
			selectionFill.SetDynamicResource(StylableBorder.HasShadowProperty, "EnableShadows");
			selectionFill.SetDynamicResource(StylableBorder.FillColorProperty, "SecundaryAccentColor");
			// The highlight fill shows only while the bound IsSelected value is true.
			selectionFill.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
			// The fill goes into the border before the caption, so the caption follows it in child
			// order.
			tabBorder.Children.Add(selectionFill);
			var captionLabel = new Label
			{
				MaxLines = 1, FontAttributes = FontAttributes.Bold, Margin = new Thickness(8, 2), VerticalOptions = LayoutOptions.Center, AutomationId = "GroupedBoardView_CaptionSize", 
			};
			captionLabel.SetBinding(Label.TextProperty, "Caption");
			captionLabel.SetBinding(Label.TextColorProperty, "TextColor");
			captionLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
			captionLabel.SetBinding(Label.FontSizeProperty, "CaptionSize");
			tabBorder.Children.Add(captionLabel);
			tabButton.Children.Add(tabBorder);
			// Tapping the container runs the bound TapCommand.
			tabButton.SetBinding(ClickableContainer.CommandProperty, "TapCommand");
			return tabButton;
		}
	}
}
