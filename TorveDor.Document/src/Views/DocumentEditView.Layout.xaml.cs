/*
 * Builds the edit view in code: title and segments sit above three panels stacked in row 2
 * (editor, properties, attachments), each shown by its own bound visibility flag.
 */
namespace TorveDor.Document.Views
{
    using CyveTix.App;
    using CyveTix.App.Controls;
    using CyveTix.App.Helpers;
    using CyveTix.Synergy.Controls.Controls.CellModels;
    using TorveDor.Document.ViewModels;

    using Telerik.XamarinForms.RichTextEditor;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class DocumentEditView : ContentView
    {
        private FlexLayout editorContainer;
        private RadRichTextEditorToolbar richTextToolbar;
        /// <summary>
        /// Created before the toolbar, which takes it as its RichTextEditor.
        /// </summary>
        private RadRichTextEditor editor;
        private Grid attachmentsContainer;
        private CollectionView attachmentsList;

        private void InitializeComponent()
        {
            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Title bar with the cancel button on top of it.
            var titleGrid = new Grid();
            Grid.SetRow(titleGrid, 0);

            var titleContainer = new UserControlContainer { AutomationId = "DocumentEditView_ctrlTitle" };
            titleContainer.SetBinding(BindingContextProperty, "Titlebar");
            titleGrid.Children.Add(titleContainer);

            var cancelContainer = new UserControlContainer
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                AutomationId = "DocumentEditView_btnCancel"
            };
            cancelContainer.SetBinding(BindingContextProperty, "CancelButton");
            titleGrid.Children.Add(cancelContainer);
            rootGrid.Children.Add(titleGrid);

            var segmentsContainer = new UserControlContainer { AutomationId = "DocumentEditView_ctrlSegments" };
            Grid.SetRow(segmentsContainer, 1);
            segmentsContainer.SetBinding(BindingContextProperty, "Segments");
            rootGrid.Children.Add(segmentsContainer);

            // Content: rich text editor with its toolbar.
            var contentGrid = new Grid();
            contentGrid.SetBinding(IsVisibleProperty, "IsContentVisible");
            Grid.SetRow(contentGrid, 2);

            this.editorContainer = new FlexLayout
            {
                Direction = FlexDirection.Column,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };

            this.editor = new RadRichTextEditor { AutomationId = "DocumentEditView_ctrlBody" };

            this.richTextToolbar = new RadRichTextEditorToolbar
            {
                RichTextEditor = this.editor,
                AutoGenerateItems = false,
                AutomationId = "DocumentEditView_ctrlToolbar"
            };
            this.richTextToolbar.SetDynamicResource(
                Telerik.XamarinForms.Primitives.RadToolbarBase<RichTextEditorToolbarItem>.BackgroundColorProperty,
                "PageBackground");
            FlexLayout.SetGrow(this.richTextToolbar, 0);

            var toolbarItems = new RichTextEditorToolbarItem[]
            {
                new BoldToolbarItem(),
                new ItalicToolbarItem(),
                new UnderlineToolbarItem(),
                new AlignLeftToolbarItem(),
                new BulletingToolbarItem(),
                new NumberingToolbarItem(),
                new IndentToolbarItem(),
                new OutdentToolbarItem()
            };

            foreach (var toolbarItem in toolbarItems)
            {
                toolbarItem.SetDynamicResource(Telerik.XamarinForms.Primitives.ToolbarItem.BackgroundColorProperty, "NeutralSuperLight");
                toolbarItem.SetDynamicResource(Telerik.XamarinForms.Primitives.ToolbarItemBase.TextColorProperty, "NeutralDark");
                this.richTextToolbar.Items.Add(toolbarItem);
            }

            this.editorContainer.Children.Add(this.richTextToolbar);

            this.editor.SetBinding(RadRichTextEditor.SourceProperty, "DocumentBody");
            FlexLayout.SetGrow(this.editor, 1);
            FlexLayout.SetBasis(this.editor, new FlexBasis(1));
            this.editorContainer.Children.Add(this.editor);

            contentGrid.Children.Add(this.editorContainer);
            rootGrid.Children.Add(contentGrid);

            // Properties: field list with status area and title cell as header.
            var propertiesLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            propertiesLayout.SetBinding(IsVisibleProperty, "IsPropertiesVisible");
            Grid.SetRow(propertiesLayout, 2);

            var fieldsList = new BaseListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = false,
                AutomationId = "DocumentEditView_listViewFields",
                ItemTemplate = new GenericDataTemplateSelector()
            };
            fieldsList.SetValue(BaseListView.IsBackgroundTransparentProperty, true);
            fieldsList.SetBinding(ListView.ItemsSourceProperty, "DocumentFields");

            var headerLayout = new StackLayout { Spacing = 0 };

            var statusArea = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(16, 0),
                Spacing = 16
            };
            statusArea.SetBinding(IsVisibleProperty, "IsStatusAreaVisible");
            statusArea.SetDynamicResource(BackgroundColorProperty, "CellBackgroundColor");

            var statusLayout = new StackLayout
            {
                Margin = new Thickness(0, 16),
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            statusLayout.SetBinding(IsVisibleProperty, "IsUniqueStatus");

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
            statusLabel.SetDynamicResource(StyleProperty, "LabelSub");
            statusLayout.Children.Add(statusLabel);
            statusArea.Children.Add(statusLayout);

            var statusSeparator = new SeparatorLine
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 1,
                HorizontalOptions = LayoutOptions.Start
            };
            statusSeparator.SetBinding(IsVisibleProperty, "IsSeparatorBetweenStatusVisible");
            statusArea.Children.Add(statusSeparator);

            var checkOutLayout = new StackLayout
            {
                Margin = new Thickness(0, 16),
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            checkOutLayout.SetBinding(IsVisibleProperty, "IsCheckedOut");

            var checkOutIcon = new CalvetroSvgIcon();
            checkOutIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "CheckOutIcon");
            checkOutIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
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
            checkOutLabel.SetDynamicResource(StyleProperty, "LabelSub");
            checkOutLayout.Children.Add(checkOutLabel);
            statusArea.Children.Add(checkOutLayout);

            headerLayout.Children.Add(statusArea);

            var statusAreaSeparator = new SeparatorLine();
            statusAreaSeparator.SetBinding(IsVisibleProperty, "IsStatusAreaVisible");
            headerLayout.Children.Add(statusAreaSeparator);

            var titleCellContainer = new SingleViewCellContainer();
            titleCellContainer.SetDynamicResource(BackgroundColorProperty, "CellBackgroundColor");
            titleCellContainer.SetBinding(BindingContextProperty, "TitleCell");
            Grid.SetRow(titleCellContainer, 1);
            headerLayout.Children.Add(titleCellContainer);

            fieldsList.Header = headerLayout;
            propertiesLayout.Children.Add(fieldsList);
            propertiesLayout.Children.Add(new SeparatorLine());
            rootGrid.Children.Add(propertiesLayout);

            // Attachments: list with the add button.
            this.attachmentsContainer = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(this.attachmentsContainer, 2);
            this.attachmentsContainer.SetBinding(IsVisibleProperty, "IsAttachmentsVisible");

            this.attachmentsList = new CollectionView
            {
                SelectionMode = Xamarin.Forms.SelectionMode.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                AutomationId = "DocumentEditView_ctrlCollection",
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    Span = 1,
                    VerticalItemSpacing = 1,
                    HorizontalItemSpacing = 1
                },
                ItemTemplate = new DataTemplate(this.LoadAttachmentTemplate)
            };
            this.attachmentsList.SetDynamicResource(BackgroundColorProperty, "ListBackgroundColor");
            this.attachmentsList.SetBinding(ItemsView.ItemsSourceProperty, "Attachments");
            this.attachmentsContainer.Children.Add(this.attachmentsList);

            var addAttachmentContainer = new UserControlContainer
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                AutomationId = "DocumentEditView_btnAdd"
            };
            addAttachmentContainer.SetBinding(BindingContextProperty, "AddAttachmentButton");
            this.attachmentsContainer.Children.Add(addAttachmentContainer);
            rootGrid.Children.Add(this.attachmentsContainer);

            var bottomSeparator = new SeparatorLine { VerticalOptions = LayoutOptions.Start };
            Grid.SetRow(bottomSeparator, 2);
            rootGrid.Children.Add(bottomSeparator);

            this.Content = rootGrid;
        }
    }
}
