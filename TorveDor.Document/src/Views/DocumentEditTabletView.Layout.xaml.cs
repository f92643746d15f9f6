/*
 * Builds the tablet document-edit view in code instead of XAML. The root grid has a header row
 * spanning three columns, and a body row holding the rich-text editor, a one-unit separator and a
 * sidebar whose width comes from a binding. InitializeComponent calls the Create helpers. Each
 * helper builds one region, places it by grid row and column, and returns it for the caller to
 * add; several also keep controls in fields. Data, visibility and nested binding contexts come
 * from property names on the inherited BindingContext, and colors and styles from dynamic resource
 * keys. AddToolbarItem uses richTextToolbar, so it can only run after CreateEditorArea has
 * assigned that field.
 */
using System;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    public partial class DocumentEditTabletView : ContentView
    {
        /// <summary>
        /// These fields stay null until InitializeComponent reaches the matching Create method. The
        /// instance stored in a field is the same one placed in the visual tree, so code using the
        /// field changes what is shown.
        /// </summary>
        private Grid SideBar;
        private Grid attachmentsContainer;
        private CollectionView attachmentsList;
        private FlexLayout editorContainer;
        private RadRichTextEditorToolbar richTextToolbar;
        /// <summary>
        /// The same editor instance is handed to richTextToolbar as its RichTextEditor, so toolbar
        /// commands act on this field's control.
        /// </summary>
        private RadRichTextEditor editor;

        /// <summary>
        /// Column 0 takes a 2* share of the width, column 1 is as wide as the one-unit separator,
        /// and column 2's width is bound to SideBarColumn. For example, if SideBarColumn resolved
        /// to 1*, the editor would get two thirds of the width left after the separator. Hiding the
        /// separator lets the auto column shrink to zero.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var sideBarColumn = new ColumnDefinition();
            sideBarColumn.SetBinding(ColumnDefinition.WidthProperty, "SideBarColumn");
            rootGrid.ColumnDefinitions.Add(sideBarColumn);

            rootGrid.Children.Add(CreateHeader());

            var sideBarSeparator = new SeparatorLine { VerticalOptions = LayoutOptions.FillAndExpand, WidthRequest = 1 };
            Grid.SetColumn(sideBarSeparator, 1);
            Grid.SetRow(sideBarSeparator, 1);
            sideBarSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsSideBarVisible");
            rootGrid.Children.Add(sideBarSeparator);

            rootGrid.Children.Add(CreateSideBar());
            rootGrid.Children.Add(CreateEditorArea());

            Content = rootGrid;
        }

        /// <summary>
        /// The header sits in row 0 across all three root columns, so the sidebar width does not
        /// affect it.
        /// </summary>
        private Grid CreateHeader()
        {
            var header = new Grid();
            Grid.SetRow(header, 0);
            Grid.SetColumnSpan(header, 3);

            var titleContainer = new UserControlContainer { AutomationId = "DocumentEditView_ctrlTitle" };
            // The title and cancel containers share the header grid's only cell. The cancel button
            // is aligned to the start and centered vertically, so it is drawn over the left end of
            // the title area.
            titleContainer.SetBinding(BindableObject.BindingContextProperty, "Titlebar");
            header.Children.Add(titleContainer);

            var cancelContainer = new UserControlContainer
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                AutomationId = "DocumentEditView_btnCancel"
            };
            cancelContainer.SetBinding(BindableObject.BindingContextProperty, "CancelButton");
            header.Children.Add(cancelContainer);

            return header;
        }

        /// <summary>
        /// The sidebar has three auto rows (status, action bar, segments) above one star row that
        /// fills the remaining height. Its visibility uses the same IsSideBarVisible binding as the
        /// root separator, so the two appear and disappear together.
        /// </summary>
        private Grid CreateSideBar()
        {
            SideBar = new Grid { RowSpacing = 0, StyleId = "SideBar" };
            Grid.SetRow(SideBar, 1);
            Grid.SetColumn(SideBar, 2);
            SideBar.SetBinding(VisualElement.IsVisibleProperty, "IsSideBarVisible");
            SideBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            SideBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            SideBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            SideBar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // The status area sets no row of its own, so it lands in row 0.
            SideBar.Children.Add(CreateStatusArea());

            // This separator also defaults to row 0 and is aligned to the bottom edge of the
            // status area. It is hidden whenever the status area is hidden.
            var statusSeparator = new SeparatorLine { VerticalOptions = LayoutOptions.End };
            statusSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsStatusAreaVisible");
            SideBar.Children.Add(statusSeparator);

            var actionBar = new UserControlContainer
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "DocumentEditView_actionBar"
            };
            Grid.SetRow(actionBar, 1);
            actionBar.SetBinding(VisualElement.IsVisibleProperty, "IsActionBarVisible");
            actionBar.SetBinding(BindableObject.BindingContextProperty, "ActionPanel");
            SideBar.Children.Add(actionBar);

            // This separator has no visibility binding, so it still shows in row 1 when the action
            // bar is hidden.
            var actionBarSeparator = new SeparatorLine { VerticalOptions = LayoutOptions.End };
            Grid.SetRow(actionBarSeparator, 1);
            SideBar.Children.Add(actionBarSeparator);

            var segmentsContainer = new UserControlContainer();
            Grid.SetRow(segmentsContainer, 2);
            segmentsContainer.SetBinding(BindableObject.BindingContextProperty, "Segments");
            SideBar.Children.Add(segmentsContainer);

            // The properties area and the attachments area are both placed in row 3 and overlap.
            // Their IsPropertiesVisible and IsAttachmentsVisible bindings decide which one is
            // seen.
            SideBar.Children.Add(CreatePropertiesArea());
            SideBar.Children.Add(CreateAttachmentsArea());

            // It is added after the two row-3 areas, so it is drawn above them along the top edge
            // of that row.
            var bottomSeparator = new SeparatorLine { VerticalOptions = LayoutOptions.Start };
            Grid.SetRow(bottomSeparator, 3);
            SideBar.Children.Add(bottomSeparator);

            return SideBar;
        }

        /// <summary>
        /// Two horizontal groups, a unique status and a check-out marker, sit side by side with a
        /// vertical separator between them. Each of the three has its own visibility binding, so
        /// any combination can show.
        /// </summary>
        private StackLayout CreateStatusArea()
        {
            var statusArea = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(16, 0),
                Spacing = 16
            };
            statusArea.SetBinding(VisualElement.IsVisibleProperty, "IsStatusAreaVisible");
            statusArea.SetDynamicResource(VisualElement.BackgroundColorProperty, "CellBackgroundColor");

            var statusLayout = new StackLayout
            {
                Margin = new Thickness(0, 16),
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            statusLayout.SetBinding(VisualElement.IsVisibleProperty, "IsUniqueStatus");

            // The icon's content is bound to StatusIcon, while its color and size come from
            // resources and update when those resources change.
            var statusIcon = new CalvetroSvgIcon();
            statusIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralMedium");
            statusIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "StatusIcon");
            statusIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            statusLayout.Children.Add(statusIcon);

            var statusLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                AutomationId = "DocumentEditView_lblStatus"
            };
            statusLabel.SetBinding(Label.TextProperty, "StatusLabel");
            statusLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");
            statusLayout.Children.Add(statusLabel);

            statusArea.Children.Add(statusLayout);

            // Start alignment and a one-unit width make this a thin vertical divider. It fills the
            // height the status area's margins give it.
            var statusSeparator = new SeparatorLine
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 1,
                HorizontalOptions = LayoutOptions.Start
            };
            statusSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsSeparatorBetweenStatusVisible");
            statusArea.Children.Add(statusSeparator);

            var checkOutLayout = new StackLayout
            {
                Margin = new Thickness(0, 16),
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            checkOutLayout.SetBinding(VisualElement.IsVisibleProperty, "IsCheckedOut");

            var checkOutIcon = new CalvetroSvgIcon();
            checkOutIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "CheckOutIcon");
            checkOutIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            // The check-out icon and label both use SecundaryAccentColor, so they stand apart from
            // the neutral-colored status group.
            checkOutIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "SecundaryAccentColor");
            checkOutLayout.Children.Add(checkOutIcon);

            var checkOutLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                AutomationId = "DocumentEditView_lblCheckout"
            };
            checkOutLabel.SetBinding(Label.TextProperty, "CheckOutLabel");
            checkOutLabel.SetDynamicResource(Label.TextColorProperty, "SecundaryAccentColor");
            checkOutLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");
            checkOutLayout.Children.Add(checkOutLabel);

            statusArea.Children.Add(checkOutLayout);

            return statusArea;
        }

        /// <summary>
        /// It lists DocumentFields in a ListView, and GenericDataTemplateSelector picks the
        /// template for each item. The bound TitleCell sits in the list header and scrolls with the
        /// fields.
        /// </summary>
        private Grid CreatePropertiesArea()
        {
            var propertiesArea = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(propertiesArea, 3);
            propertiesArea.SetBinding(VisualElement.IsVisibleProperty, "IsPropertiesVisible");

            var fieldsList = new BaseListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = false,
                AutomationId = "DocumentEditView_listViewFields",
                ItemTemplate = new GenericDataTemplateSelector()
            };
            // The transparency flag is set on the list control itself, so the rows show whatever
            // background lies beneath them.
            fieldsList.SetValue(BaseListView.IsBackgroundTransparentProperty, true);
            fieldsList.SetBinding(ListView.ItemsSourceProperty, "DocumentFields");

            var titleCellContainer = new SingleViewCellContainer();
            titleCellContainer.SetDynamicResource(VisualElement.BackgroundColorProperty, "CellBackgroundColor");
            titleCellContainer.SetBinding(BindableObject.BindingContextProperty, "TitleCell");
            Grid.SetRow(titleCellContainer, 1);
            fieldsList.Header = titleCellContainer;

            propertiesArea.Children.Add(fieldsList);
            propertiesArea.Children.Add(new SeparatorLine());

            return propertiesArea;
        }

        /// <summary>
        /// The attachments list fills the cell, and the add-attachment button is overlaid at the
        /// bottom center of the same cell.
        /// </summary>
        private Grid CreateAttachmentsArea()
        {
            attachmentsContainer = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                StyleId = "attachmentsContainer"
            };
            Grid.SetRow(attachmentsContainer, 3);
            attachmentsContainer.SetBinding(VisualElement.IsVisibleProperty, "IsAttachmentsVisible");

            // The layout has a single vertical column with one-unit gaps. MeasureFirstItem sizes
            // every item the way the first one is sized, so items should share a height. Each item
            // is built by CreateAttachmentTemplate, and tapping an item does not select it.
            attachmentsList = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                AutomationId = "DocumentEditView_ctrlCollection",
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    VerticalItemSpacing = 1,
                    Span = 1,
                    HorizontalItemSpacing = 1
                },
                ItemTemplate = new DataTemplate(CreateAttachmentTemplate),
                StyleId = "attachmentsList"
            };
            attachmentsList.SetDynamicResource(VisualElement.BackgroundColorProperty, "ListBackgroundColor");
            attachmentsList.SetBinding(ItemsView.ItemsSourceProperty, "Attachments");
            attachmentsContainer.Children.Add(attachmentsList);

            var addAttachmentContainer = new UserControlContainer
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                AutomationId = "DocumentEditView_btnAdd"
            };
            addAttachmentContainer.SetBinding(BindableObject.BindingContextProperty, "AddAttachmentButton");
            attachmentsContainer.Children.Add(addAttachmentContainer);

            return attachmentsContainer;
        }

        /// <summary>
        /// The editor area takes row 1, column 0, the 2* column, and stacks the toolbar above the
        /// editor in a column FlexLayout.
        /// </summary>
        private Grid CreateEditorArea()
        {
            var editorArea = new Grid();
            Grid.SetRow(editorArea, 1);
            Grid.SetColumn(editorArea, 0);

            editorContainer = new FlexLayout
            {
                Direction = FlexDirection.Column,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                StyleId = "editorContainer"
            };

            editor = new RadRichTextEditor
            {
                AutomationId = "DocumentEditView_ctrlBody",
                StyleId = "editor"
            };
            editor.SetBinding(RadRichTextEditor.SourceProperty, "DocumentBody");
            // A grow of 1 with a small basis lets the editor take all the height the toolbar
            // leaves free. The toolbar's grow of 0 keeps it at its natural height.
            FlexLayout.SetGrow(editor, 1f);
            FlexLayout.SetBasis(editor, new FlexBasis(1f));

            richTextToolbar = new RadRichTextEditorToolbar
            {
                RichTextEditor = editor,
                AutomationId = "DocumentEditView_ctrlToolbar",
                StyleId = "richTextToolbar"
            };
            richTextToolbar.SetDynamicResource(Telerik.XamarinForms.Primitives.RadToolbarBase<RichTextEditorToolbarItem>.BackgroundColorProperty, "PageBackground");
            FlexLayout.SetGrow(richTextToolbar, 0f);
            // Turning off automatic generation means only the eight items added below appear, in
            // the order they are added.
            richTextToolbar.SetValue(RadRichTextEditorToolbar.AutoGenerateItemsProperty, false);

            AddToolbarItem(new BoldToolbarItem());
            AddToolbarItem(new ItalicToolbarItem());
            AddToolbarItem(new UnderlineToolbarItem());
            AddToolbarItem(new AlignLeftToolbarItem());
            AddToolbarItem(new BulletingToolbarItem());
            AddToolbarItem(new NumberingToolbarItem());
            AddToolbarItem(new IndentToolbarItem());
            AddToolbarItem(new OutdentToolbarItem());

            // The toolbar is added before the editor, so in the column direction it sits above it.
            editorContainer.Children.Add(richTextToolbar);
            editorContainer.Children.Add(editor);
            editorArea.Children.Add(editorContainer);

            return editorArea;
        }

        /// <summary>
        /// It gives each toolbar item the shared background and text color resources, then appends
        /// it to richTextToolbar. The cast to IDynamicResourceHandler throws if an item does not
        /// implement that interface, and the item is then never added.
        /// </summary>
        private void AddToolbarItem(RichTextEditorToolbarItem item)
        {
            var resourceHandler = (IDynamicResourceHandler)item;
            resourceHandler.SetDynamicResource(Telerik.XamarinForms.Primitives.ToolbarItem.BackgroundColorProperty, "NeutralSuperLight");
            resourceHandler.SetDynamicResource(Telerik.XamarinForms.Primitives.ToolbarItemBase.TextColorProperty, "NeutralDark");
            richTextToolbar.Items.Add(item);
        }
    }
}
