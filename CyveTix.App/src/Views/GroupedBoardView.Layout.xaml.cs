/*
 * Builds the board's view tree in code. A root grid holds the header with notification and
 * settings buttons, then a company switch and a grid of menu tiles. A preview hint and an
 * all-items overlay lie over the upper rows, and a horizontally scrolling tab bar sits at the
 * bottom. Every part binds to the BindingContext by property name.
 */
using System;
using CyveTix.App.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    public partial class GroupedBoardView : ContentView
    {
        /// <summary>
        /// Set by InitializeComponent and registered in the name scope under the same names.
        /// </summary>
        private CollectionView Collection;
        private ScrollView GroupScroller;
        private FlexLayout GroupButtons;

        /// <summary>
        /// A menu tile: the item's icon over its caption; a tap opens its screen.
        /// </summary>
        private object LoadMenuItemTemplate()
        {
            var tile = new ClickableContainer { Padding = new Thickness(8), HeightRequest = 96 };
            // Bindings resolve against each menu item, which must expose TapCommand, Icon and
            // Caption.
            tile.SetBinding(ClickableContainer.CommandProperty, "TapCommand");
            var icon = new CalvetroSvgIcon { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
            icon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "Icon");
            icon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "MediumIconSize");
            // The caption is limited to two lines and sits at the bottom, under the icon at the
            // top.
            var caption = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.End, MaxLines = 2 };
            caption.SetBinding(Label.TextProperty, "Caption");
            tile.Children.Add(icon);
            tile.Children.Add(caption);
            return tile;
        }

        /// <summary>
        /// Builds the view in code; rows are header, company switch, menu grid, tab-bar separator,
        /// tab bar.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto,auto,*,auto,auto")
            };

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            // Header
            var headerContainer = new UserControlContainer
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "GroupedBoardView_Header"
            };
            headerContainer.SetBinding(BindableObject.BindingContextProperty, "MenuHeader");
            var headerGrid = new Grid { Margin = new Thickness(0, 16, 0, 0) };
            headerGrid.Children.Add(headerContainer);
            rootGrid.Children.Add(headerGrid);

            // Notifications button
            var notificationIcon = new CalvetroSvgIcon { InputTransparent = true };
            notificationIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "NotificationIcon");
            notificationIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "TitlebarIconColor");
            notificationIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "CardActionIconSize");

            var badgeLabel = new Label
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                AutomationId = "GroupedBoardView_Badge"
            };
            badgeLabel.SetDynamicResource(Label.FontSizeProperty, "FontSize11");
            badgeLabel.SetBinding(Label.TextProperty, "BadgeLabel");
            badgeLabel.SetDynamicResource(Label.TextColorProperty, "ButtonForeground");

            var badgeFrame = new Frame
            {
                Margin = new Thickness(-10, 0),
                Padding = new Thickness(0),
                WidthRequest = 20,
                HeightRequest = 20,
                HasShadow = false,
                CornerRadius = 10f,
                Content = badgeLabel
            };
            badgeFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNotificationIndicatorVisible", BindingMode.OneWay));
            badgeFrame.SetDynamicResource(Frame.BorderColorProperty, "PageBackground");
            badgeFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecundaryAccentColor");

            var notificationContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            notificationContent.Children.Add(notificationIcon);
            notificationContent.Children.Add(badgeFrame);

            var notificationButton = new ClickableContainer
            {
                HeightRequest = 48,
                MinimumHeightRequest = 48,
                WidthRequest = 48,
                MinimumWidthRequest = 48,
                AutomationId = "GroupedBoardView_Notifications"
            };
            notificationButton.SetValue(ClickableContainer.HighlightEffectProperty, ClickableContainer.AvailableTouchEffect.Shrink);
            notificationButton.SetBinding(ClickableContainer.CommandProperty, "NotificationCenterCommand");
            notificationButton.SetBinding(VisualElement.IsVisibleProperty, "IsNotificationCenterVisible");
            notificationButton.Children.Add(new AccessibilityHighlight());
            notificationButton.Children.Add(notificationContent);

            // Settings button
            var settingsIcon = new CalvetroSvgIcon
            {
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            settingsIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "SettingsIcon");
            settingsIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "TitlebarIconColor");
            settingsIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "CardActionIconSize");

            var settingsButton = new ClickableContainer
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 48,
                MinimumHeightRequest = 48,
                WidthRequest = 48,
                MinimumWidthRequest = 48,
                AutomationId = "GroupedBoardView_Settings"
            };
            settingsButton.SetValue(ClickableContainer.HighlightEffectProperty, ClickableContainer.AvailableTouchEffect.Shrink);
            settingsButton.SetBinding(ClickableContainer.CommandProperty, "SettingsCommand");
            settingsButton.Children.Add(new AccessibilityHighlight());
            settingsButton.Children.Add(settingsIcon);

            var titleButtons = new StackLayout
            {
                Margin = new Thickness(16, 0),
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0
            };
            titleButtons.Children.Add(notificationButton);
            titleButtons.Children.Add(settingsButton);
            rootGrid.Children.Add(titleButtons);

            // Separator and company switch
            var headerSeparator = new SeparatorLine
            {
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 16, 0, 0)
            };
            Grid.SetRow(headerSeparator, 1);
            rootGrid.Children.Add(headerSeparator);

            var companySwitch = new SingleViewCellContainer();
            Grid.SetRow(companySwitch, 1);
            companySwitch.SetBinding(VisualElement.IsVisibleProperty, "IsCompanySwitchVisible");
            companySwitch.SetBinding(BindableObject.BindingContextProperty, "CompanySwitch");
            rootGrid.Children.Add(companySwitch);

            // Menu items
            Collection = new CollectionView
            {
                IsGrouped = false,
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                Margin = new Thickness(16, 0)
            };
            Collection.SetBinding(ItemsView.ItemsSourceProperty, "MenuItems");
            Grid.SetRow(Collection, 2);
            var menuItemTemplate = new DataTemplate(LoadMenuItemTemplate);
            Collection.ItemTemplate = menuItemTemplate;
            var itemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical);
            itemsLayout.SetBinding(GridItemsLayout.SpanProperty, "Span");
            Collection.ItemsLayout = itemsLayout;
            rootGrid.Children.Add(Collection);

            // Preview hint
            var previewIcon = new CalvetroSvgIcon();
            previewIcon.SetValue(CalvetroSvgIcon.SizeProperty, 18);
            previewIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "ButtonForeground");
            previewIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "PreviewIcon");

            var previewLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "GroupedBoardView_Preview"
            };
            previewLabel.SetBinding(Label.TextProperty, "PreviewCaption");
            previewLabel.SetDynamicResource(Label.TextColorProperty, "ButtonForeground");
            previewLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");

            var previewContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(8),
                Spacing = 8
            };
            previewContent.Children.Add(previewIcon);
            previewContent.Children.Add(previewLabel);

            var previewBorder = new StylableBorder { HorizontalOptions = LayoutOptions.Center };
            previewBorder.SetValue(StylableBorder.CornerRadiusProperty, 8);
            previewBorder.SetValue(StylableBorder.HasShadowProperty, true);
            previewBorder.SetValue(StylableBorder.HasBorderProperty, true);
            previewBorder.SetValue(StylableBorder.BorderWidthProperty, 1);
            previewBorder.SetDynamicResource(StylableBorder.BorderColorProperty, "NeutralSuperDark");
            previewBorder.SetDynamicResource(StylableBorder.FillColorProperty, "NeutralDark");
            previewBorder.Children.Add(previewContent);

            var previewGrid = new Grid
            {
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(previewGrid, 2);
            previewGrid.SetBinding(VisualElement.IsVisibleProperty, "IsPreviewVisible");
            previewGrid.Children.Add(previewBorder);
            rootGrid.Children.Add(previewGrid);

            // All items overlay
            var allItemsContainer = new UserControlContainer();
            allItemsContainer.SetBinding(BindableObject.BindingContextProperty, "AllItems");
            var allItemsView = new ContentView { Content = allItemsContainer };
            allItemsView.SetBinding(VisualElement.IsVisibleProperty, "IsAllItemsVisible");
            Grid.SetRowSpan(allItemsView, 3);
            rootGrid.Children.Add(allItemsView);

            var backBone = new VerticalBackBone { InputTransparent = true };
            Grid.SetRowSpan(backBone, 3);
            rootGrid.Children.Add(backBone);

            var tabBarSeparator = new SeparatorLine();
            Grid.SetRow(tabBarSeparator, 3);
            rootGrid.Children.Add(tabBarSeparator);

            // Tab bar
            var tabBar = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,auto,auto"),
                ColumnSpacing = 0,
                HeightRequest = 64
            };
            tabBar.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackground");
            Grid.SetRow(tabBar, 4);

            GroupScroller = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            GroupButtons = new FlexLayout
            {
                Margin = new Thickness(16, 4),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            GroupButtons.SetBinding(BindableLayout.ItemsSourceProperty, "Tabs");
            var tabTemplate = new DataTemplate(LoadDataTemplate);
            BindableLayout.SetItemTemplate(GroupButtons, tabTemplate);
            GroupScroller.Content = GroupButtons;
            tabBar.Children.Add(GroupScroller);

            var tabBarDivider = new SeparatorLine();
            tabBarDivider.SetValue(SeparatorLine.DirectionProperty, StackOrientation.Vertical);
            Grid.SetColumn(tabBarDivider, 1);
            tabBar.Children.Add(tabBarDivider);

            var allItemsHighlight = new StylableBorder
            {
                HeightRequest = 48,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            allItemsHighlight.SetValue(StylableBorder.HasBorderProperty, false);
            allItemsHighlight.SetValue(StylableBorder.CornerRadiusProperty, 100);
            allItemsHighlight.SetBinding(VisualElement.IsVisibleProperty, "IsAllItemsVisible");
            allItemsHighlight.SetDynamicResource(StylableBorder.HasShadowProperty, "EnableShadows");
            allItemsHighlight.SetDynamicResource(StylableBorder.FillColorProperty, "SecundaryAccentColor");

            var allItemsIcon = new CalvetroSvgIcon
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            allItemsIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "AllItemsIcon");
            allItemsIcon.SetValue(CalvetroSvgIcon.SizeProperty, 24);
            allItemsIcon.SetBinding(CalvetroSvgIcon.ColorProperty, "AllItemsColor");

            var allItemsBorder = new StylableBorder
            {
                HeightRequest = 48,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            allItemsBorder.SetValue(StylableBorder.CornerRadiusProperty, 100);
            allItemsBorder.SetValue(StylableBorder.HasBorderProperty, true);
            allItemsBorder.SetDynamicResource(StylableBorder.BorderWidthProperty, "BorderedBlockBorderWidth");
            allItemsBorder.SetDynamicResource(StylableBorder.BorderColorProperty, "BorderedBlockBorderColor");
            allItemsBorder.SetDynamicResource(StylableBorder.FillColorProperty, "BorderedBlockBackgroundColor");
            allItemsBorder.Children.Add(allItemsHighlight);
            allItemsBorder.Children.Add(allItemsIcon);

            var allItemsButton = new ClickableContainer
            {
                WidthRequest = 48,
                Padding = new Thickness(8, 0)
            };
            allItemsButton.SetBinding(VisualElement.IsVisibleProperty, "IsAllItemsButtonVisible");
            allItemsButton.SetValue(ClickableContainer.HighlightEffectProperty, ClickableContainer.AvailableTouchEffect.Shrink);
            Grid.SetColumn(allItemsButton, 2);
            allItemsButton.SetBinding(ClickableContainer.CommandProperty, "AllItemsCommand");
            allItemsButton.Children.Add(allItemsBorder);
            tabBar.Children.Add(allItemsButton);

            rootGrid.Children.Add(tabBar);

            nameScope.RegisterName("Collection", Collection);
            if (Collection.StyleId == null)
            {
                Collection.StyleId = "Collection";
            }
            nameScope.RegisterName("GroupScroller", GroupScroller);
            if (GroupScroller.StyleId == null)
            {
                GroupScroller.StyleId = "GroupScroller";
            }
            nameScope.RegisterName("GroupButtons", GroupButtons);
            if (GroupButtons.StyleId == null)
            {
                GroupButtons.StyleId = "GroupButtons";
            }

            Content = rootGrid;
        }
    }
}
