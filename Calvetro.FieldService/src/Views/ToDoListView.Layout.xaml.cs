/*
 * Builds the to-do list screen in code, binding every control by property name to the binding
 * context. Finally it registers three elements in the name scope and keeps them in fields before
 * setting Content.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Calvetro.FieldService.Views
{
    /// <summary>
    /// Describes the <see cref="ToDoListView"/>.
    /// </summary>
    public partial class ToDoListView : ContentView
    {
        /// <summary>
        /// Set only at the end of InitializeComponent, so this and the next two fields are null
        /// until it has run.
        /// </summary>
        private ClickableContainer BackgroundView;
        private StylableBorder PopupView;
        private Label AddressLabel;

        /// <summary>
        /// Builds five rows in code; popup and its backdrop span all rows, added last to draw on
        /// top.
        /// </summary>
        private void InitializeComponent()
        {
            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0d
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Title bar
            var titleGrid = new Grid { HorizontalOptions = LayoutOptions.Fill };
            titleGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageTitleBackground");
            titleGrid.SetDynamicResource(VisualElement.HeightRequestProperty, "TitlebarHeight");

            var titleContainer = new UserControlContainer();
            titleContainer.SetBinding(BindableObject.BindingContextProperty, "Titlebar");
            titleContainer.VerticalOptions = LayoutOptions.Center;
            titleContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            titleContainer.AutomationId = "ToDoListView_ctrlTitle";
            titleGrid.Children.Add(titleContainer);

            var refreshGrid = new Grid();
            refreshGrid.SetBinding(VisualElement.IsVisibleProperty, "RefreshButtonVisible");
            refreshGrid.Margin = new Thickness(16d, 0d, 64d, 0d);
            refreshGrid.HorizontalOptions = LayoutOptions.End;

            var refreshContainer = new UserControlContainer();
            refreshContainer.SetBinding(BindableObject.BindingContextProperty, "RefreshButton");
            refreshContainer.VerticalOptions = LayoutOptions.Center;
            refreshContainer.AutomationId = "ToDoListView_ctrlSearch";
            refreshGrid.Children.Add(refreshContainer);
            titleGrid.Children.Add(refreshGrid);

            var searchContainer = new UserControlContainer();
            searchContainer.Margin = new Thickness(16d, 0d);
            searchContainer.SetBinding(BindableObject.BindingContextProperty, "SearchButton");
            searchContainer.VerticalOptions = LayoutOptions.Center;
            searchContainer.AutomationId = "ToDoListView_ctrlSearch";
            searchContainer.HorizontalOptions = LayoutOptions.End;
            titleGrid.Children.Add(searchContainer);
            mainGrid.Children.Add(titleGrid);

            // Search overlay
            var searchOverlay = new UserControlContainer();
            Grid.SetRow(searchOverlay, 1);
            searchOverlay.SetBinding(BindableObject.BindingContextProperty, "SearchOverlay");
            searchOverlay.VerticalOptions = LayoutOptions.Start;
            searchOverlay.HorizontalOptions = LayoutOptions.FillAndExpand;
            searchOverlay.AutomationId = "ToDoListView_ctrlSearchOverlay";
            mainGrid.Children.Add(searchOverlay);

            // Connection dropped banner
            var connectionDroppedBorder = new StylableBorder();
            Grid.SetRow(connectionDroppedBorder, 2);
            connectionDroppedBorder.Margin = new Thickness(16d, 0d, 16d, 16d);
            connectionDroppedBorder.SetValue(StylableBorder.CornerRadiusProperty, 4);
            connectionDroppedBorder.Padding = new Thickness(0d);
            connectionDroppedBorder.SetBinding(VisualElement.IsVisibleProperty, "IsConnectionDroppedVisible");
            connectionDroppedBorder.SetDynamicResource(StylableBorder.FillColorProperty, "RedMedium");
            connectionDroppedBorder.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var connectionDroppedLabel = new Label();
            connectionDroppedLabel.SetBinding(Label.TextProperty, "ConnectionDroppedText");
            connectionDroppedLabel.HorizontalTextAlignment = TextAlignment.Center;
            connectionDroppedLabel.VerticalOptions = LayoutOptions.Center;
            connectionDroppedLabel.Margin = new Thickness(8d);
            connectionDroppedLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");
            connectionDroppedLabel.TextColor = Color.White;
            connectionDroppedLabel.AutomationId = "ToDoListView_lblConnectionDropped";
            connectionDroppedBorder.Children.Add(connectionDroppedLabel);
            mainGrid.Children.Add(connectionDroppedBorder);

            var offlineSeparator = new SeparatorLine();
            Grid.SetRow(offlineSeparator, 2);
            offlineSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsOfflineInfoVisible");
            mainGrid.Children.Add(offlineSeparator);

            // Offline info button
            var offlineButton = new CalvetroButton();
            Grid.SetRow(offlineButton, 3);
            offlineButton.SetBinding(VisualElement.HeightRequestProperty, "OfflineTextHeight");
            offlineButton.SetDynamicResource(VisualElement.MinimumHeightRequestProperty, "DoubleCellHeight");
            offlineButton.SetDynamicResource(StylableBorder.FillColorProperty, "LocalChangesColor");
            offlineButton.Margin = new Thickness(16d);
            offlineButton.SetBinding(VisualElement.IsVisibleProperty, "IsOfflineInfoVisible");
            offlineButton.VerticalOptions = LayoutOptions.Start;
            offlineButton.SetBinding(CalvetroButton.CommandProperty, "RefreshOfflineCommand");
            offlineButton.AutomationId = "ToDoListView_btnOffline";

            var offlineContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 8d,
                Margin = new Thickness(8d),
                VerticalOptions = LayoutOptions.Center
            };

            var refreshIcon = new CalvetroSvgIcon();
            refreshIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralDark");
            refreshIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "RefreshIcon");
            refreshIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            refreshIcon.VerticalOptions = LayoutOptions.Center;
            offlineContent.Children.Add(refreshIcon);

            var offlineTexts = new StackLayout();
            offlineTexts.SetBinding(StackLayout.OrientationProperty, "OfflineTextOrientation");
            offlineTexts.SetBinding(StackLayout.SpacingProperty, "OfflineTextSpacing");

            var offlineTextLabel = new Label { VerticalOptions = LayoutOptions.Center };
            offlineTextLabel.SetBinding(Label.TextProperty, "OfflineText");
            offlineTextLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
            offlineTextLabel.AutomationId = "ToDoListView_lblOfflineText";
            offlineTexts.Children.Add(offlineTextLabel);

            var offlineSubTextLabel = new Label { VerticalOptions = LayoutOptions.Center };
            offlineSubTextLabel.SetBinding(Label.TextProperty, "OfflineSubText");
            offlineSubTextLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");
            offlineSubTextLabel.AutomationId = "ToDoListView_lblOfflineSubText";
            offlineTexts.Children.Add(offlineSubTextLabel);
            offlineContent.Children.Add(offlineTexts);
            offlineButton.Children.Add(offlineContent);
            mainGrid.Children.Add(offlineButton);

            // To-do list
            var toDoListView = new BaseListView();
            toDoListView.VerticalOptions = LayoutOptions.FillAndExpand;
            Grid.SetRow(toDoListView, 4);
            toDoListView.IsGroupingEnabled = true;
            toDoListView.GroupDisplayBinding = new Binding("GroupHeader");
            toDoListView.SetBinding(ListView.ItemsSourceProperty, "ToDoList");
            toDoListView.SetBinding(BaseListView.ItemTappedCommandProperty, "TapCommand");
            toDoListView.HasUnevenRows = true;
            toDoListView.IsPullToRefreshEnabled = true;
            toDoListView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            toDoListView.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");
            toDoListView.AutomationId = "ToDoListView_lvToDo";

            toDoListView.GroupHeaderTemplate = new DataTemplate(new SectionHeaderTemplate().LoadDataTemplate);
            toDoListView.ItemTemplate = new GenericDataTemplateSelector();
            mainGrid.Children.Add(toDoListView);

            var noDataFound = new NoDataFound();
            Grid.SetRow(noDataFound, 4);
            noDataFound.SetBinding(VisualElement.IsVisibleProperty, "NoDataFound");
            noDataFound.SetBinding(NoDataFound.CaptionProperty, "NoDataFoundLabel");
            mainGrid.Children.Add(noDataFound);

            var noDataSeparator = new SeparatorLine();
            Grid.SetRow(noDataSeparator, 4);
            noDataSeparator.SetBinding(VisualElement.IsVisibleProperty, "NoDataFound");
            mainGrid.Children.Add(noDataSeparator);

            // Popup background
            var backgroundView = new ClickableContainer();
            Grid.SetRowSpan(backgroundView, 5);
            backgroundView.IsVisible = false;
            backgroundView.SetBinding(ClickableContainer.CommandProperty, "BackgroundTappedCommand");
            backgroundView.SetDynamicResource(VisualElement.BackgroundColorProperty, "TransparentMedium");
            backgroundView.HorizontalOptions = LayoutOptions.FillAndExpand;
            backgroundView.VerticalOptions = LayoutOptions.FillAndExpand;
            mainGrid.Children.Add(backgroundView);

            // Popup
            var popupView = new StylableBorder();
            Grid.SetRowSpan(popupView, 5);
            popupView.SetDynamicResource(StylableBorder.FillColorProperty, "PopupBackground");
            popupView.SetValue(StylableBorder.CornerRadiusProperty, 8);
            popupView.SetValue(StylableBorder.HasShadowProperty, false);
            popupView.HorizontalOptions = LayoutOptions.Center;
            popupView.VerticalOptions = LayoutOptions.Center;
            popupView.WidthRequest = 320d;
            popupView.IsVisible = false;

            var popupGrid = new Grid();

            var borderGrid = new Grid
            {
                WidthRequest = 8d,
                HorizontalOptions = LayoutOptions.Start
            };

            var moreBorder = new CalvetroBorder();
            moreBorder.SetBinding(CalvetroBorder.FillColorProperty, "MoreBorderColor");
            moreBorder.SetValue(CalvetroBorder.CornerRadiusProperty, 8);
            moreBorder.WidthRequest = 8d;
            moreBorder.HorizontalOptions = LayoutOptions.Start;
            moreBorder.VerticalOptions = LayoutOptions.Fill;
            borderGrid.Children.Add(moreBorder);

            var borderCover = new Grid();
            borderCover.SetDynamicResource(VisualElement.BackgroundColorProperty, "PopupBackground");
            borderCover.VerticalOptions = LayoutOptions.FillAndExpand;
            borderCover.WidthRequest = 4d;
            borderCover.HorizontalOptions = LayoutOptions.End;
            borderGrid.Children.Add(borderCover);
            popupGrid.Children.Add(borderGrid);

            var popupContent = new StackLayout
            {
                Margin = new Thickness(16d),
                Spacing = 8d
            };

            var addressRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };

            var addressLabel = new Label { HorizontalOptions = LayoutOptions.FillAndExpand };
            addressLabel.SetBinding(Label.TextProperty, "MoreAddress1");
            addressLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
            addressLabel.AutomationId = "ToDoWideCell_lblAddress1";
            addressRow.Children.Add(addressLabel);

            var closeButton = new ClickableContainer { HorizontalOptions = LayoutOptions.End };
            closeButton.SetBinding(ClickableContainer.CommandProperty, "BackgroundTappedCommand");

            var closeIcon = new CalvetroSvgIcon();
            closeIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "CloseIcon");
            closeIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            closeIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "TitlebarForegroundColor");
            closeButton.Children.Add(closeIcon);
            addressRow.Children.Add(closeButton);
            popupContent.Children.Add(addressRow);

            var address2Label = new Label();
            address2Label.SetBinding(Label.TextProperty, "MoreAddress2");
            address2Label.SetDynamicResource(Label.TextColorProperty, "NeutralSuperDark");
            address2Label.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");
            address2Label.AutomationId = "ToDoWideCell_lblAddress2";
            popupContent.Children.Add(address2Label);

            var configurationRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8d,
                Margin = new Thickness(0d, 16d, 0d, 0d)
            };

            var configurationIcon = new CalvetroSvgIcon();
            configurationIcon.SetValue(CalvetroSvgIcon.SizeProperty, 18);
            configurationIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "ConfigIcon");
            configurationIcon.VerticalOptions = LayoutOptions.Center;
            configurationIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralDark");
            configurationIcon.AutomationId = "ToDoWideCell_iconConfig";
            configurationRow.Children.Add(configurationIcon);

            var configurationLabel = new Label();
            configurationLabel.SetBinding(Label.TextProperty, "MoreConfigurationText");
            configurationLabel.SetDynamicResource(Label.TextColorProperty, "NeutralSuperDark");
            configurationLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");
            configurationLabel.AutomationId = "ToDoWideCell_lblConfiguration";
            configurationRow.Children.Add(configurationLabel);
            popupContent.Children.Add(configurationRow);

            var problemRow = new StackLayout
            {
                Spacing = 8d,
                Orientation = StackOrientation.Horizontal
            };

            var problemIcon = new CalvetroSvgIcon();
            problemIcon.SetValue(CalvetroSvgIcon.SizeProperty, 18);
            problemIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "ProblemIcon");
            problemIcon.VerticalOptions = LayoutOptions.Center;
            problemIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralDark");
            problemIcon.AutomationId = "ToDoWideCell_iconProblem";
            problemRow.Children.Add(problemIcon);

            var problemLabel = new Label();
            problemLabel.SetBinding(Label.TextProperty, "MoreProblemText");
            problemLabel.SetDynamicResource(Label.TextColorProperty, "NeutralSuperDark");
            problemLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");
            problemLabel.AutomationId = "ToDoWideCell_lblProblem";
            problemRow.Children.Add(problemLabel);
            popupContent.Children.Add(problemRow);

            var serialNumberRow = new StackLayout();
            serialNumberRow.SetBinding(VisualElement.IsVisibleProperty, "ShowSerialNumber");
            serialNumberRow.Orientation = StackOrientation.Horizontal;
            serialNumberRow.Spacing = 8d;

            var serialNumberIcon = new CalvetroSvgIcon();
            serialNumberIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralDark");
            serialNumberIcon.VerticalOptions = LayoutOptions.Center;
            serialNumberIcon.SetValue(CalvetroSvgIcon.SizeProperty, 18);
            serialNumberIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "SerialIcon");
            serialNumberRow.Children.Add(serialNumberIcon);

            var serialNumberLabel = new Label();
            serialNumberLabel.SetBinding(Label.TextProperty, "MoreSerialNumberText");
            serialNumberLabel.SetDynamicResource(Label.TextColorProperty, "NeutralSuperDark");
            serialNumberLabel.VerticalOptions = LayoutOptions.Center;
            serialNumberLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");
            serialNumberLabel.AutomationId = "ToDoSmallCell_lblSubText";
            serialNumberRow.Children.Add(serialNumberLabel);
            popupContent.Children.Add(serialNumberRow);

            popupGrid.Children.Add(popupContent);
            popupView.Children.Add(popupGrid);
            mainGrid.Children.Add(popupView);

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("BackgroundView", backgroundView);
            if (backgroundView.StyleId == null)
                backgroundView.StyleId = "BackgroundView";
            nameScope.RegisterName("PopupView", popupView);
            if (popupView.StyleId == null)
                popupView.StyleId = "PopupView";
            nameScope.RegisterName("AddressLabel", addressLabel);
            if (addressLabel.StyleId == null)
                addressLabel.StyleId = "AddressLabel";

            BackgroundView = backgroundView;
            PopupView = popupView;
            AddressLabel = addressLabel;

            Content = mainGrid;
        }
    }
}
