/*
 * Builds the note editor's screen in code: a title bar with a cancel button, a collapsible
 * attachments strip, and a rich-text editor bound to DocumentBody under a fixed formatting
 * toolbar.
 */
using CyveTix.App.Controls;
using TorveDor.Document.ViewModels;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    public partial class NoteEditView : NoteEditContentView
    {
        /// <summary>
        /// Shown only while IsAttachmentsVisible is true; its collapse button and the header both
        /// run AttachmentsCommand.
        /// </summary>
        private Grid attachmentsContainer;
        private CollectionView attachmentsList;
        private FlexLayout editorContainer;
        private RadRichTextEditorToolbar richTextToolbar;
        private RadRichTextEditor editor;

        /// <summary>
        /// Layout is built in code. The attachments list shares row 1 with the header and covers it
        /// when visible. The editor grows to fill the space below its toolbar.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Title bar with cancel button
            var headerGrid = new Grid();
            Grid.SetRow(headerGrid, 0);

            var titleBar = new UserControlContainer
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "NoteEditView_ctrlTitle"
            };
            titleBar.SetBinding(BindingContextProperty, nameof(NoteEditViewModel.Titlebar));
            headerGrid.Children.Add(titleBar);

            var cancelButton = new UserControlContainer
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                AutomationId = "NoteEditView_btnCancel"
            };
            cancelButton.SetBinding(BindingContextProperty, nameof(NoteEditViewModel.CancelButton));
            headerGrid.Children.Add(cancelButton);

            rootGrid.Children.Add(headerGrid);

            // Attachments header
            var attachmentsHeader = new ClickableContainer { AutomationId = "NoteEditView_ctrlAttachments" };
            attachmentsHeader.SetDynamicResource(BackgroundColorProperty, "PageBackground");
            Grid.SetRow(attachmentsHeader, 1);
            attachmentsHeader.SetBinding(ClickableContainer.CommandProperty, nameof(NoteEditViewModel.AttachmentsCommand));

            var attachmentsHeaderGrid = new Grid { ColumnSpacing = 0 };
            attachmentsHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            attachmentsHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            attachmentsHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var attachmentsLabel = new Label
            {
                Margin = new Thickness(16, 16, 4, 16),
                VerticalOptions = LayoutOptions.Center
            };
            attachmentsLabel.SetBinding(Label.TextProperty, nameof(NoteEditViewModel.AttachmentsLabel));
            attachmentsLabel.SetDynamicResource(StyleProperty, "CellMainLabel");
            attachmentsHeaderGrid.Children.Add(attachmentsLabel);

            var countBadge = new StylableBorder
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 24,
                HeightRequest = 24
            };
            countBadge.SetBinding(IsVisibleProperty, nameof(NoteEditViewModel.IsAttachmentsCountVisible));
            Grid.SetColumn(countBadge, 1);
            countBadge.SetValue(StylableBorder.CornerRadiusProperty, 12);
            countBadge.SetDynamicResource(StylableBorder.FillColorProperty, "SecundaryAccentColor");

            var countLabel = new Label
            {
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                AutomationId = "NoteEditView_lblCount"
            };
            countLabel.SetBinding(Label.TextProperty, nameof(NoteEditViewModel.AttachmentsCount));
            countLabel.SetDynamicResource(Label.TextColorProperty, "ButtonForeground");
            countBadge.Children.Add(countLabel);
            attachmentsHeaderGrid.Children.Add(countBadge);

            var expandIcon = new CalvetroSvgIcon
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            expandIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralDark");
            expandIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            expandIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, nameof(NoteEditViewModel.ExpandIcon));
            Grid.SetColumn(expandIcon, 2);
            attachmentsHeaderGrid.Children.Add(expandIcon);

            attachmentsHeader.Children.Add(attachmentsHeaderGrid);
            rootGrid.Children.Add(attachmentsHeader);

            // Attachments list
            attachmentsContainer = new Grid
            {
                ColumnSpacing = 0,
                HeightRequest = 120,
                StyleId = "attachmentsContainer"
            };
            Grid.SetRow(attachmentsContainer, 1);
            attachmentsContainer.SetBinding(IsVisibleProperty, nameof(NoteEditViewModel.IsAttachmentsVisible));
            attachmentsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            attachmentsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            attachmentsList = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                AutomationId = "NoteEditView_ctrlCollection",
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 1 },
                ItemTemplate = new DataTemplate(LoadDataTemplate),
                FooterTemplate = CreateAddImageTemplate(),
                StyleId = "attachmentsList"
            };
            attachmentsList.SetDynamicResource(BackgroundColorProperty, "NeutralSuperLight");
            attachmentsList.SetBinding(StructuredItemsView.FooterProperty, new Binding("."));
            attachmentsList.SetBinding(ItemsView.ItemsSourceProperty, nameof(NoteEditViewModel.Attachments));
            attachmentsContainer.Children.Add(attachmentsList);

            var separator = new SeparatorLine
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 1,
                HorizontalOptions = LayoutOptions.End
            };
            attachmentsContainer.Children.Add(separator);

            var collapseButton = new ClickableContainer
            {
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            collapseButton.SetDynamicResource(BackgroundColorProperty, "PageBackground");
            Grid.SetColumn(collapseButton, 1);
            collapseButton.SetBinding(ClickableContainer.CommandProperty, nameof(NoteEditViewModel.AttachmentsCommand));

            var collapseIcon = new CalvetroSvgIcon();
            collapseIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, nameof(NoteEditViewModel.CollapseIcon));
            collapseIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "NeutralDark");
            collapseIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            collapseButton.Children.Add(collapseIcon);
            attachmentsContainer.Children.Add(collapseButton);

            rootGrid.Children.Add(attachmentsContainer);

            // Editor with formatting toolbar
            editorContainer = new FlexLayout
            {
                Direction = FlexDirection.Column,
                VerticalOptions = LayoutOptions.FillAndExpand,
                StyleId = "editorContainer"
            };
            Grid.SetRow(editorContainer, 2);

            editor = new RadRichTextEditor
            {
                AutomationId = "NoteEditView_ctrlBody",
                StyleId = "editor"
            };

            richTextToolbar = new RadRichTextEditorToolbar
            {
                RichTextEditor = editor,
                AutomationId = "NoteEditView_ctrlToolbar",
                StyleId = "richTextToolbar"
            };
            richTextToolbar.SetDynamicResource(Telerik.XamarinForms.Primitives.RadToolbarBase<RichTextEditorToolbarItem>.BackgroundColorProperty, "PageBackground");
            FlexLayout.SetGrow(richTextToolbar, 0);
            richTextToolbar.SetValue(RadRichTextEditorToolbar.AutoGenerateItemsProperty, false);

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
            foreach (var item in toolbarItems)
            {
                item.SetDynamicResource(Telerik.XamarinForms.Primitives.ToolbarItem.BackgroundColorProperty, "NeutralSuperLight");
                item.SetDynamicResource(Telerik.XamarinForms.Primitives.ToolbarItemBase.TextColorProperty, "NeutralDark");
                richTextToolbar.Items.Add(item);
            }
            editorContainer.Children.Add(richTextToolbar);

            editor.SetBinding(RadRichTextEditor.SourceProperty, nameof(NoteEditViewModel.DocumentBody));
            FlexLayout.SetGrow(editor, 1);
            FlexLayout.SetBasis(editor, new FlexBasis(1));
            editorContainer.Children.Add(editor);

            rootGrid.Children.Add(editorContainer);

            Content = rootGrid;
        }
    }
}
