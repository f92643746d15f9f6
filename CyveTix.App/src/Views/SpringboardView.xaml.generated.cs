/*
 * Builds the springboard screen in code as a three-row grid: title-bar buttons, an optional
 * company switch, then grouped menu tiles, with an all-items overlay spanning every row. Content
 * and commands come from bindings.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CyveTix.App.Views {
	public partial class SpringboardView : ContentView {
		/// <summary>
		/// Builds the view in code; later children draw above earlier ones.
		/// </summary>
		/// <summary>
		/// A tile of the springboard: the tab item's icon over its caption; a tap opens its screen.
		/// </summary>
		private static object LoadItemTemplate() {
			var tile = new ClickableContainer { Padding = new Thickness(8), HeightRequest = 96 };
			tile.SetBinding(ClickableContainer.CommandProperty, new Binding("TappedCommand"));
			// Binding "." passes the tile's own item, so one shared command knows which tile was
			// tapped.
			tile.SetBinding(ClickableContainer.CommandParameterProperty, new Binding("."));
			var icon = new CalvetroSvgIcon { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
			icon.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding("IconSource"));
			icon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "MediumIconSize");
			var caption = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.End, MaxLines = 2 };
			caption.SetBinding(Label.TextProperty, new Binding("Caption"));
			tile.Children.Add(icon);
			tile.Children.Add(caption);
			return tile;
		}

		/// <summary>
		/// The overlay is added after the menu so it covers it, and the input-transparent backbone
		/// comes last.
		/// </summary>
		private void InitializeComponent() {
			var rootGrid = new Grid();
			rootGrid.RowDefinitions = new RowDefinitionCollection {
				new RowDefinition { Height = GridLength.Auto },
				new RowDefinition { Height = GridLength.Auto },
				new RowDefinition { Height = GridLength.Star }
			};

			// Header
			var header = new UserControlContainer();
			header.SetValue(View.MarginProperty, new Thickness(0, 16, 0, 0));
			header.SetBinding(BindableObject.BindingContextProperty, new Binding("MenuHeader"));
			header.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
			header.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
			header.SetValue(Element.AutomationIdProperty, "SpringboardView_Header");
			rootGrid.Children.Add(header);

			// Title bar buttons
			var titleBarButtons = new StackLayout();
			titleBarButtons.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
			titleBarButtons.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
			titleBarButtons.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
			titleBarButtons.SetValue(StackLayout.SpacingProperty, 0.0);
			titleBarButtons.SetValue(View.MarginProperty, new Thickness(16, 0));

			var notificationsButton = new ClickableContainer();
			notificationsButton.SetValue(ClickableContainer.HighlightEffectProperty, ClickableContainer.AvailableTouchEffect.Shrink);
			notificationsButton.SetBinding(ClickableContainer.CommandProperty, new Binding("NotificationCenterCommand"));
			notificationsButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNotificationCenterVisible"));
			notificationsButton.SetValue(VisualElement.HeightRequestProperty, 48.0);
			notificationsButton.SetValue(VisualElement.MinimumHeightRequestProperty, 48.0);
			notificationsButton.SetValue(VisualElement.WidthRequestProperty, 48.0);
			notificationsButton.SetValue(VisualElement.MinimumWidthRequestProperty, 48.0);
			notificationsButton.SetValue(Element.AutomationIdProperty, "SpringboardView_Notifications");
			notificationsButton.Children.Add(new AccessibilityHighlight());

			var notificationsContent = new StackLayout();
			notificationsContent.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
			notificationsContent.SetValue(VisualElement.InputTransparentProperty, true);
			notificationsContent.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
			notificationsContent.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);

			var notificationIcon = new CalvetroSvgIcon();
			notificationIcon.SetValue(VisualElement.InputTransparentProperty, true);
			notificationIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding("NotificationIcon"));
			notificationIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "TitlebarIconColor");
			notificationIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "CardActionIconSize");
			notificationsContent.Children.Add(notificationIcon);

			var badgeFrame = new Frame();
			badgeFrame.SetValue(View.MarginProperty, new Thickness(-10, 0));
			badgeFrame.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
			badgeFrame.SetValue(VisualElement.WidthRequestProperty, 20.0);
			badgeFrame.SetValue(VisualElement.HeightRequestProperty, 20.0);
			badgeFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNotificationIndicatorVisible", BindingMode.OneWay));
			badgeFrame.SetDynamicResource(Frame.BorderColorProperty, "PageBackground");
			badgeFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecundaryAccentColor");
			badgeFrame.SetValue(Frame.HasShadowProperty, false);
			badgeFrame.SetValue(Frame.CornerRadiusProperty, 10f);

			var badgeLabel = new Label();
			badgeLabel.SetValue(View.MarginProperty, new Thickness(0));
			badgeLabel.SetDynamicResource(Label.FontSizeProperty, "FontSize11");
			badgeLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
			badgeLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			badgeLabel.SetBinding(Label.TextProperty, new Binding("BadgeLabel"));
			badgeLabel.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
			badgeLabel.SetDynamicResource(Label.TextColorProperty, "ButtonForeground");
			badgeLabel.SetValue(Element.AutomationIdProperty, "SpringboardView_Badge");
			badgeFrame.Content = badgeLabel;
			notificationsContent.Children.Add(badgeFrame);
			notificationsButton.Children.Add(notificationsContent);
			titleBarButtons.Children.Add(notificationsButton);

			var settingsButton = new ClickableContainer();
			settingsButton.SetValue(ClickableContainer.HighlightEffectProperty, ClickableContainer.AvailableTouchEffect.Shrink);
			settingsButton.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
			settingsButton.SetBinding(ClickableContainer.CommandProperty, new Binding("SettingsCommand"));
			settingsButton.SetValue(VisualElement.HeightRequestProperty, 48.0);
			settingsButton.SetValue(VisualElement.MinimumHeightRequestProperty, 48.0);
			settingsButton.SetValue(VisualElement.WidthRequestProperty, 48.0);
			settingsButton.SetValue(VisualElement.MinimumWidthRequestProperty, 48.0);
			settingsButton.SetValue(Element.AutomationIdProperty, "SpringboardView_Settings");
			settingsButton.Children.Add(new AccessibilityHighlight());

			var settingsIcon = new CalvetroSvgIcon();
			settingsIcon.SetValue(VisualElement.InputTransparentProperty, true);
			settingsIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding("SettingsIcon"));
			settingsIcon.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			settingsIcon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
			settingsIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "TitlebarIconColor");
			settingsIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "CardActionIconSize");
			settingsButton.Children.Add(settingsIcon);
			titleBarButtons.Children.Add(settingsButton);
			rootGrid.Children.Add(titleBarButtons);

			// Company switch
			var companySwitch = new SingleViewCellContainer();
			Grid.SetRow(companySwitch, 1);
			companySwitch.SetBinding(SingleViewCellContainer.IsVisibleProperty, new Binding("IsCompanySwitchVisible"));
			companySwitch.SetBinding(BindableObject.BindingContextProperty, new Binding("CompanySwitch"));
			companySwitch.SetValue(Element.AutomationIdProperty, "SpringboardView_CompanySwitch");
			rootGrid.Children.Add(companySwitch);

			// Menu
			var menuGrid = new Grid();
			menuGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackground");
			Grid.SetRow(menuGrid, 2);
			menuGrid.RowDefinitions = new RowDefinitionCollection {
				new RowDefinition { Height = GridLength.Star },
				new RowDefinition { Height = GridLength.Auto }
			};
			menuGrid.SetValue(Grid.RowSpacingProperty, 0.0);

			var menuItems = new CollectionView();
			menuItems.SetValue(GroupableItemsView.IsGroupedProperty, true);
			menuItems.SetValue(View.MarginProperty, new Thickness(0));
			menuItems.SetBinding(ItemsView.ItemsSourceProperty, new Binding("MenuItems"));
			menuItems.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
			menuItems.SetValue(Element.AutomationIdProperty, "SpringboardView_MenuItems");

			var itemTemplate = new DataTemplate(LoadItemTemplate);
			menuItems.SetValue(ItemsView.ItemTemplateProperty, itemTemplate);

			var groupHeaderTemplate = CreateGroupTemplate();
			menuItems.SetValue(GroupableItemsView.GroupHeaderTemplateProperty, groupHeaderTemplate);

			var menuLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical);
			menuLayout.SetBinding(GridItemsLayout.SpanProperty, new Binding("Span"));
			menuLayout.SetValue(ItemsLayout.SnapPointsAlignmentProperty, SnapPointsAlignment.Center);
			menuItems.SetValue(StructuredItemsView.ItemsLayoutProperty, menuLayout);
			menuGrid.Children.Add(menuItems);

			// All items button
			var allItemsButton = new ClickableContainer();
			Grid.SetRow(allItemsButton, 1);
			allItemsButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAllItemsButtonVisible"));
			allItemsButton.SetBinding(ClickableContainer.CommandProperty, new Binding("AllItemsCommand"));
			allItemsButton.SetValue(VisualElement.HeightRequestProperty, 48.0);
			allItemsButton.SetValue(Element.AutomationIdProperty, "SpringboardView_AllCommand");
			allItemsButton.Children.Add(new AccessibilityHighlight());

			var allItemsContent = new StackLayout();
			allItemsContent.SetValue(StackLayout.SpacingProperty, 8.0);
			allItemsContent.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
			allItemsContent.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			allItemsContent.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
			allItemsContent.SetValue(View.MarginProperty, new Thickness(32, 0));

			var allItemsIcon = new CalvetroSvgIcon();
			allItemsIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding("AllItemsIcon"));
			allItemsIcon.SetValue(CalvetroSvgIcon.SizeProperty, 24);
			allItemsIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralSuperDark");
			allItemsContent.Children.Add(allItemsIcon);

			var allItemsLabel = new Label();
			allItemsLabel.SetBinding(Label.TextProperty, new Binding("AllItemsCaption"));
			allItemsLabel.SetDynamicResource(VisualElement.StyleProperty, "ButtonText");
			allItemsLabel.SetDynamicResource(Label.TextColorProperty, "NeutralSuperDark");
			allItemsLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			allItemsLabel.SetValue(Element.AutomationIdProperty, "SpringboardView_AllItems");
			allItemsContent.Children.Add(allItemsLabel);
			allItemsButton.Children.Add(allItemsContent);
			menuGrid.Children.Add(allItemsButton);

			var menuSeparator = new SeparatorLine();
			Grid.SetRow(menuSeparator, 1);
			menuGrid.Children.Add(menuSeparator);

			// Preview
			var previewGrid = new Grid();
			previewGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPreviewVisible"));
			previewGrid.SetValue(VisualElement.InputTransparentProperty, true);
			previewGrid.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
			previewGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

			var previewBorder = new StylableBorder();
			previewBorder.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
			previewBorder.SetValue(StylableBorder.CornerRadiusProperty, 8);
			previewBorder.SetValue(StylableBorder.HasShadowProperty, true);
			previewBorder.SetValue(StylableBorder.HasBorderProperty, true);
			previewBorder.SetValue(StylableBorder.BorderWidthProperty, 1);
			previewBorder.SetDynamicResource(StylableBorder.BorderColorProperty, "NeutralSuperDark");
			previewBorder.SetDynamicResource(StylableBorder.FillColorProperty, "NeutralDark");

			var previewContent = new StackLayout();
			previewContent.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
			previewContent.SetValue(View.MarginProperty, new Thickness(8));
			previewContent.SetValue(StackLayout.SpacingProperty, 8.0);

			var previewIcon = new CalvetroSvgIcon();
			previewIcon.SetValue(CalvetroSvgIcon.SizeProperty, 18);
			previewIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "ButtonForeground");
			previewIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, new Binding("PreviewIcon"));
			previewContent.Children.Add(previewIcon);

			var previewCaption = new Label();
			previewCaption.SetBinding(Label.TextProperty, new Binding("PreviewCaption"));
			previewCaption.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			previewCaption.SetDynamicResource(Label.TextColorProperty, "ButtonForeground");
			previewCaption.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
			previewCaption.SetValue(Element.AutomationIdProperty, "SpringboardView_PreviewCaption");
			previewContent.Children.Add(previewCaption);

			previewBorder.Children.Add(previewContent);
			previewGrid.Children.Add(previewBorder);
			menuGrid.Children.Add(previewGrid);
			rootGrid.Children.Add(menuGrid);

			var bottomSeparator = new SeparatorLine();
			Grid.SetRow(bottomSeparator, 2);
			rootGrid.Children.Add(bottomSeparator);

			// All items overlay
			var allItemsOverlay = new ContentView();
			Grid.SetRowSpan(allItemsOverlay, 3);
			Grid.SetRow(allItemsOverlay, 0);
			allItemsOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("AllItemsVisible"));

			var allItemsContainer = new UserControlContainer();
			allItemsContainer.SetBinding(BindableObject.BindingContextProperty, new Binding("AllItems"));
			allItemsContainer.SetValue(Element.AutomationIdProperty, "SpringboardView_AllItems2");
			allItemsOverlay.Content = allItemsContainer;
			rootGrid.Children.Add(allItemsOverlay);

			var backBone = new VerticalBackBone();
			backBone.SetValue(VisualElement.InputTransparentProperty, true);
			Grid.SetRowSpan(backBone, 3);
			rootGrid.Children.Add(backBone);

			Content = rootGrid;
		}
	}
}
