/*
 * Builds the tablet card in code: a web preview beside a sidebar whose column width binds to
 * SideBarColumn, where attachments and properties share sidebar row 4.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Document.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    public partial class DocumentCardTabletView : ContentView
    {
        private Grid SideBar;
        private Grid attachmentsContainer;
        private CollectionView attachmentsList;

        /// <summary>
        /// The attachments button sits in the preview column, centered at the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid { RowSpacing = 0d, ColumnSpacing = 0d };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var sideBarColumn = new ColumnDefinition();
            sideBarColumn.SetBinding(ColumnDefinition.WidthProperty, "SideBarColumn");
            rootGrid.ColumnDefinitions.Add(sideBarColumn);

            var titlebarGrid = new Grid();
            Grid.SetRow(titlebarGrid, 0);
            Grid.SetColumnSpan(titlebarGrid, 3);
            var titlebarContainer = new UserControlContainer();
            titlebarContainer.SetBinding(BindableObject.BindingContextProperty, "Titlebar");
            titlebarContainer.AutomationId = "DocumentCardView_ctrlTitle";
            titlebarGrid.Children.Add(titlebarContainer);
            rootGrid.Children.Add(titlebarGrid);

            var titleLabel = new Label { Margin = new Thickness(16d) };
            Grid.SetColumnSpan(titleLabel, 3);
            titleLabel.SetBinding(Label.TextProperty, "TitleLabel");
            titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
            Grid.SetRow(titleLabel, 1);
            titleLabel.SetDynamicResource(VisualElement.StyleProperty, "CellMainLabel");
            titleLabel.MaxLines = 2;
            titleLabel.AutomationId = "DocumentCardView_lblTitle";
            rootGrid.Children.Add(titleLabel);

            var titleSeparator = new SeparatorLine();
            Grid.SetRow(titleSeparator, 1);
            Grid.SetColumnSpan(titleSeparator, 3);
            titleSeparator.VerticalOptions = LayoutOptions.End;
            rootGrid.Children.Add(titleSeparator);

            var previewGrid = new Grid();
            Grid.SetRow(previewGrid, 2);
            Grid.SetColumn(previewGrid, 0);
            var webView = new AuthenticatedWebView { Margin = new Thickness(0d) };
            webView.SetBinding(WebView.SourceProperty, "Source");
            webView.SetBinding(AuthenticatedWebView.IsFetchingProperty, new Binding("IsFetching", BindingMode.TwoWay));
            webView.HorizontalOptions = LayoutOptions.FillAndExpand;
            webView.VerticalOptions = LayoutOptions.FillAndExpand;
            webView.AutomationId = "DocumentCardView_webView1";
            previewGrid.Children.Add(webView);
            var activityRing = new ActivityRing { IsEnabled = true };
            activityRing.SetBinding(VisualElement.IsVisibleProperty, "IsFetching");
            activityRing.HorizontalOptions = LayoutOptions.Center;
            activityRing.VerticalOptions = LayoutOptions.Center;
            previewGrid.Children.Add(activityRing);
            rootGrid.Children.Add(previewGrid);

            var sideBarSeparator = new SeparatorLine { VerticalOptions = LayoutOptions.FillAndExpand };
            Grid.SetColumn(sideBarSeparator, 1);
            Grid.SetRow(sideBarSeparator, 2);
            sideBarSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsSideBarVisible");
            sideBarSeparator.WidthRequest = 1d;
            rootGrid.Children.Add(sideBarSeparator);

            SideBar = new Grid { StyleId = "SideBar" };
            Grid.SetRow(SideBar, 2);
            SideBar.RowSpacing = 0d;
            Grid.SetColumn(SideBar, 2);
            SideBar.SetBinding(VisualElement.IsVisibleProperty, "IsSideBarVisible");
            SideBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            SideBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            SideBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            SideBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            SideBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var statusArea = new StackLayout();
            statusArea.SetBinding(VisualElement.IsVisibleProperty, "IsStatusAreaVisible");
            statusArea.Orientation = StackOrientation.Horizontal;
            statusArea.Padding = new Thickness(16d, 0d);
            statusArea.Spacing = 16d;
            statusArea.SetDynamicResource(VisualElement.BackgroundColorProperty, "CellBackgroundColor");

            var statusLayout = new StackLayout { Margin = new Thickness(0d, 16d) };
            statusLayout.SetBinding(VisualElement.IsVisibleProperty, "IsUniqueStatus");
            statusLayout.Orientation = StackOrientation.Horizontal;
            statusLayout.Spacing = 4d;
            statusLayout.VerticalOptions = LayoutOptions.Center;
            statusLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            var statusIcon = new CalvetroSvgIcon();
            statusIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralMedium");
            statusIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "StatusIcon");
            statusIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            statusLayout.Children.Add(statusIcon);
            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, "StatusLabel");
            statusLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");
            statusLabel.VerticalOptions = LayoutOptions.Center;
            statusLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            statusLabel.AutomationId = "DocumentCardView_lblStatus";
            statusLayout.Children.Add(statusLabel);
            statusArea.Children.Add(statusLayout);

            var statusSeparator = new SeparatorLine();
            statusSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsSeparatorBetweenStatusVisible");
            statusSeparator.VerticalOptions = LayoutOptions.FillAndExpand;
            statusSeparator.WidthRequest = 1d;
            statusSeparator.HorizontalOptions = LayoutOptions.Start;
            statusArea.Children.Add(statusSeparator);

            var checkOutLayout = new StackLayout { Margin = new Thickness(0d, 16d), VerticalOptions = LayoutOptions.Center };
            checkOutLayout.SetBinding(VisualElement.IsVisibleProperty, "IsCheckedOut");
            checkOutLayout.Orientation = StackOrientation.Horizontal;
            checkOutLayout.Spacing = 4d;
            checkOutLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            var checkOutIcon = new CalvetroSvgIcon();
            checkOutIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "CheckOutIcon");
            checkOutIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            checkOutIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "SecundaryAccentColor");
            checkOutLayout.Children.Add(checkOutIcon);
            var checkOutLabel = new Label();
            checkOutLabel.SetBinding(Label.TextProperty, "CheckOutLabel");
            checkOutLabel.VerticalOptions = LayoutOptions.Center;
            checkOutLabel.SetDynamicResource(Label.TextColorProperty, "SecundaryAccentColor");
            checkOutLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");
            checkOutLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            checkOutLabel.AutomationId = "DocumentCardView_lblCheckout";
            checkOutLayout.Children.Add(checkOutLabel);
            statusArea.Children.Add(checkOutLayout);
            SideBar.Children.Add(statusArea);

            var statusAreaSeparator = new SeparatorLine();
            statusAreaSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsStatusAreaVisible");
            statusAreaSeparator.VerticalOptions = LayoutOptions.End;
            SideBar.Children.Add(statusAreaSeparator);

            var actionBar = new UserControlContainer();
            Grid.SetRow(actionBar, 2);
            actionBar.SetBinding(VisualElement.IsVisibleProperty, "IsActionBarVisible");
            actionBar.SetBinding(BindableObject.BindingContextProperty, "ActionPanel");
            actionBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            actionBar.AutomationId = "DocumentCardView_actionBar";
            SideBar.Children.Add(actionBar);

            var actionBarSeparator = new SeparatorLine { VerticalOptions = LayoutOptions.End };
            Grid.SetRow(actionBarSeparator, 2);
            SideBar.Children.Add(actionBarSeparator);

            var segmentsContainer = new UserControlContainer();
            Grid.SetRow(segmentsContainer, 3);
            segmentsContainer.SetBinding(BindableObject.BindingContextProperty, "Segments");
            SideBar.Children.Add(segmentsContainer);

            attachmentsContainer = new Grid { StyleId = "attachmentsContainer" };
            Grid.SetRow(attachmentsContainer, 4);
            attachmentsContainer.SetBinding(VisualElement.IsVisibleProperty, "IsAttachmentsVisible");
            attachmentsContainer.VerticalOptions = LayoutOptions.FillAndExpand;
            attachmentsContainer.HorizontalOptions = LayoutOptions.StartAndExpand;

            attachmentsList = new CollectionView { StyleId = "attachmentsList" };
            attachmentsList.SelectionMode = SelectionMode.None;
            attachmentsList.SetDynamicResource(VisualElement.BackgroundColorProperty, "ListBackgroundColor");
            attachmentsList.HorizontalOptions = LayoutOptions.FillAndExpand;
            attachmentsList.SetBinding(ItemsView.ItemsSourceProperty, "Attachments");
            attachmentsList.ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem;
            attachmentsList.AutomationId = "DocumentCardView_ctrlCollection";
            attachmentsList.ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                Span = 1,
                VerticalItemSpacing = 1d,
                HorizontalItemSpacing = 1d
            };
            var attachmentTemplateLoader = new AttachmentItemTemplate { root = this };
            var attachmentTemplate = new DataTemplate(attachmentTemplateLoader.LoadDataTemplate);
            attachmentTemplateLoader.parentValues = new object[] { attachmentTemplate, attachmentsList, attachmentsContainer, SideBar, rootGrid, this };
            attachmentsList.ItemTemplate = attachmentTemplate;
            attachmentsContainer.Children.Add(attachmentsList);

            var noAttachments = new NoDataFound();
            noAttachments.SetBinding(VisualElement.IsVisibleProperty, "NoAttachmentsVisible");
            attachmentsContainer.Children.Add(noAttachments);
            SideBar.Children.Add(attachmentsContainer);

            var propertiesGrid = new Grid();
            Grid.SetRow(propertiesGrid, 4);
            propertiesGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            propertiesGrid.SetBinding(VisualElement.IsVisibleProperty, "IsPropertiesVisible");

            var fieldsList = new BaseListView { VerticalOptions = LayoutOptions.FillAndExpand };
            fieldsList.SetValue(BaseListView.IsBackgroundTransparentProperty, true);
            fieldsList.SetBinding(BaseListView.ItemTappedCommandProperty, "ItemTappedCommand");
            fieldsList.SetBinding(ListView.ItemsSourceProperty, "DocumentFields");
            fieldsList.IsPullToRefreshEnabled = false;
            fieldsList.AutomationId = "DocumentCardView_listViewFields";
            fieldsList.ItemTemplate = new GenericDataTemplateSelector();
            var titleCellContainer = new SingleViewCellContainer();
            titleCellContainer.SetBinding(BindableObject.BindingContextProperty, "TitleCell");
            titleCellContainer.SetDynamicResource(VisualElement.BackgroundColorProperty, "CellBackgroundColor");
            fieldsList.Header = titleCellContainer;
            propertiesGrid.Children.Add(fieldsList);
            SideBar.Children.Add(propertiesGrid);

            var bottomSeparator = new SeparatorLine();
            Grid.SetRow(bottomSeparator, 4);
            SideBar.Children.Add(bottomSeparator);
            rootGrid.Children.Add(SideBar);

            var attachmentsButtonGrid = new Grid();
            Grid.SetRow(attachmentsButtonGrid, 2);
            attachmentsButtonGrid.SetBinding(VisualElement.IsVisibleProperty, "AttachmentsButtonVisible");
            attachmentsButtonGrid.HorizontalOptions = LayoutOptions.Center;
            attachmentsButtonGrid.VerticalOptions = LayoutOptions.End;
            var attachmentsButton = new UserControlContainer();
            attachmentsButton.SetBinding(BindableObject.BindingContextProperty, "AttachmentsButton");
            attachmentsButton.AutomationId = "DocumentCardView_btnAttachment";
            attachmentsButtonGrid.Children.Add(attachmentsButton);
            rootGrid.Children.Add(attachmentsButtonGrid);

            Content = rootGrid;
        }
    }
}
