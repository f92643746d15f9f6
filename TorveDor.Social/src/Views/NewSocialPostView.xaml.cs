/*
 * Builds the new-post composer in code: a header with entity, picture and receivers buttons, an
 * area for an entity, attachment, reshare or picked pictures, and a text editor bound two-way to
 * Content, all resolving against the inherited BindingContext.
 */
using CyveTix.App.Controls;
using CyveTix.App.Controls.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSocialPostView : ContentView
    {
        /// <summary>
        /// Set to this so the view can pass itself as a binding source; every binding below
        /// resolves against the inherited BindingContext.
        /// </summary>
        private NewSocialPostView PostView;
        private ScrollView Scrolly;
        private StackLayout Stacky;
        /// <summary>
        /// Also passed as the LoadedCommand parameter each time the post layout raises
        /// LayoutChanged.
        /// </summary>
        private BorderlessTextEditor PostText;

        public NewSocialPostView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the tree in code; uploadLayout is added before postLayout so the editor draws
        /// over the progress view while IsNotUploading is true.
        /// </summary>
        private void InitializeComponent()
        {
            PostView = this;

            // Upload progress
            var uploadingLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                AutomationId = "NewSocialPostView_lblUploading"
            };
            uploadingLabel.SetBinding(Label.TextProperty, "UploadCaption");
            uploadingLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSub");

            var activityRing = new ActivityRing
            {
                HeightRequest = 40d,
                IsRunning = true
            };
            activityRing.SetBinding(VisualElement.IsVisibleProperty, "ShowIndeterminateIndicator");

            var progressBar = new ProgressBar
            {
                HeightRequest = 20d,
                MinimumWidthRequest = 400d,
                WidthRequest = 400d,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            progressBar.SetBinding(VisualElement.IsVisibleProperty, "ShowProgressIndicator");
            progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("UploadProgressValue", BindingMode.TwoWay));

            var uploadLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center
            };
            uploadLayout.Children.Add(uploadingLabel);
            uploadLayout.Children.Add(activityRing);
            uploadLayout.Children.Add(progressBar);

            // Header curve
            var headerBorder = new StylableBorder
            {
                HeightRequest = 32d,
                Margin = new Thickness(0d, 0d, 0d, -16d),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            headerBorder.SetDynamicResource(StylableBorder.FillColorProperty, "SecundaryAccentColor");
            headerBorder.SetValue(StylableBorder.CornerRadiusProperty, 16);

            var headerGrid = new Grid
            {
                HeightRequest = 20d,
                VerticalOptions = LayoutOptions.Start
            };
            headerGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PopupBackground");
            headerGrid.Children.Add(headerBorder);

            // Tab bar: entity and picture buttons
            var entityIcon = new CalvetroSvgIcon();
            entityIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "ButtonForeground");
            entityIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            entityIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "EntityIcon");

            var entityButton = new ClickableContainer
            {
                Margin = new Thickness(32d, 0d),
                AutomationId = "NewSocialPostView_btnEntity"
            };
            entityButton.SetBinding(ClickableContainer.CommandProperty, "AddEntityCommand");
            entityButton.Children.Add(entityIcon);

            var pictureIcon = new CalvetroSvgIcon
            {
                Margin = new Thickness(32d, 0d)
            };
            pictureIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "ButtonForeground");
            pictureIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            pictureIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "PictureIcon");

            var pictureButton = new ClickableContainer
            {
                AutomationId = "NewSocialPostView_btnPicture"
            };
            pictureButton.SetBinding(ClickableContainer.CommandProperty, "AddPictureCommand");
            pictureButton.Children.Add(pictureIcon);

            var tabBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            tabBar.SetBinding(VisualElement.IsVisibleProperty, "IsTabBarVisible");
            tabBar.Children.Add(entityButton);
            tabBar.Children.Add(pictureButton);

            var tabBarContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 64d,
                MinimumHeightRequest = 64d
            };
            tabBarContainer.Children.Add(tabBar);

            // Receivers
            var receiversLabel = new Label
            {
                Margin = new Thickness(16d),
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                AutomationId = "NewSocialPostView_lblShowReceivers"
            };
            receiversLabel.SetBinding(Label.TextProperty, "ShowRecieversText");
            receiversLabel.SetDynamicResource(Label.TextColorProperty, "ButtonForeground");
            receiversLabel.SetDynamicResource(Label.FontSizeProperty, "FontSize14");

            var receiversButton = new ClickableContainer
            {
                HorizontalOptions = LayoutOptions.End
            };
            receiversButton.SetBinding(ClickableContainer.CommandProperty, "ShowReceiversCommand");
            receiversButton.Children.Add(receiversLabel);

            var toolbar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            toolbar.Children.Add(tabBarContainer);
            toolbar.Children.Add(receiversButton);

            // Entity selection
            var entityTypePicker = new Picker
            {
                MinimumHeightRequest = 40d,
                HeightRequest = 40d,
                BackgroundColor = Color.Transparent,
                ItemDisplayBinding = new Binding("Value"),
                AutomationId = "NewSocialPostView_pickerEntityType"
            };
            entityTypePicker.SetDynamicResource(Picker.FontSizeProperty, "FontSize12");
            entityTypePicker.SetDynamicResource(Picker.TextColorProperty, "ButtonForeground");
            entityTypePicker.SetBinding(Picker.ItemsSourceProperty, "EntityTypes");
            entityTypePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedEntityType", BindingMode.TwoWay));

            var entitySeparator = new SeparatorLine
            {
                Opacity = 0.7
            };
            entitySeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "ButtonForeground");

            var entityNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "NewSocialPostView_lblEntity"
            };
            entityNameLabel.SetBinding(Label.TextProperty, "EntityNameLabel");
            entityNameLabel.SetDynamicResource(Label.FontSizeProperty, "FontSize12");
            entityNameLabel.SetDynamicResource(Label.TextColorProperty, "ButtonForeground");

            var browserIcon = new CalvetroSvgIcon
            {
                HorizontalOptions = LayoutOptions.End
            };
            browserIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "BrowserIcon");
            browserIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "ButtonForeground");
            browserIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");

            var entityNameLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            entityNameLayout.Children.Add(entityNameLabel);
            entityNameLayout.Children.Add(browserIcon);

            var selectEntityButton = new ClickableContainer
            {
                MinimumHeightRequest = 40d,
                HeightRequest = 40d
            };
            selectEntityButton.SetBinding(ClickableContainer.CommandProperty, "SelectEntityCommand");
            selectEntityButton.Children.Add(entityNameLayout);

            var entityContainer = new StackLayout
            {
                Margin = new Thickness(8d),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 8d
            };
            entityContainer.SetBinding(VisualElement.IsVisibleProperty, "EntityContainerVisible");
            entityContainer.Children.Add(entityTypePicker);
            entityContainer.Children.Add(entitySeparator);
            entityContainer.Children.Add(selectEntityButton);

            // Attachment
            var attachmentIcon = new CalvetroSvgIcon
            {
                VerticalOptions = LayoutOptions.Center
            };
            attachmentIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "AttachmentIcon");
            attachmentIcon.SetValue(CalvetroSvgIcon.SizeProperty, 32);
            attachmentIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "ButtonForeground");

            var attachmentLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.CharacterWrap,
                AutomationId = "NewSocialPostView_lblAttachment"
            };
            attachmentLabel.SetBinding(Label.TextProperty, "AttachmentName");
            attachmentLabel.SetDynamicResource(Label.FontSizeProperty, "FontSize12");
            attachmentLabel.SetDynamicResource(Label.TextColorProperty, "ButtonForeground");

            var attachmentContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 16d,
                Margin = new Thickness(8d)
            };
            attachmentContainer.SetBinding(VisualElement.IsVisibleProperty, "AttachmentContainerVisible");
            attachmentContainer.Children.Add(attachmentIcon);
            attachmentContainer.Children.Add(attachmentLabel);

            // Reshare
            var reshareView = new SingleViewCellContainer
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "NewSocialPostView_ctrlReshare"
            };
            reshareView.SetBinding(BindableObject.BindingContextProperty, "ReshareContainer");

            var reshareContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            reshareContainer.SetBinding(VisualElement.IsVisibleProperty, "ReshareContainerVisible");
            reshareContainer.Children.Add(reshareView);

            // Selected pictures
            Stacky = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Stacky.SetBinding(BindableLayout.ItemsSourceProperty, "SelectedImages");
            BindableLayout.SetItemTemplate(Stacky, new DataTemplate(new ImageItemTemplate().LoadDataTemplate));

            Scrolly = new ScrollView
            {
                Margin = new Thickness(0d, 8d),
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 120d,
                MinimumHeightRequest = 80d,
                Content = Stacky
            };
            Scrolly.SetBinding(VisualElement.IsVisibleProperty, "PictureContainerVisible");

            // Cancel button
            var cancelIcon = new CalvetroSvgIcon
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            cancelIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            cancelIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "CancelIcon");
            cancelIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "SecundaryAccentColor");

            var cancelBorder = new StylableBorder
            {
                Opacity = 0.7
            };
            cancelBorder.SetDynamicResource(StylableBorder.FillColorProperty, "ButtonForeground");
            cancelBorder.SetValue(StylableBorder.CornerRadiusProperty, 16);
            cancelBorder.Children.Add(cancelIcon);

            var cancelButton = new ClickableContainer
            {
                Margin = new Thickness(8d, 0d),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 32d,
                MinimumWidthRequest = 32d,
                WidthRequest = 32d,
                AutomationId = "NewSocialPostView_btnCancel"
            };
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, "AddContainerVisible");
            cancelButton.SetBinding(ClickableContainer.CommandProperty, "CancelAddCommand");
            cancelButton.Children.Add(cancelBorder);

            var addLayout = new StackLayout
            {
                Spacing = 0d,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            addLayout.Children.Add(entityContainer);
            addLayout.Children.Add(attachmentContainer);
            addLayout.Children.Add(reshareContainer);
            addLayout.Children.Add(Scrolly);
            addLayout.Children.Add(cancelButton);

            var addContainer = new StylableBorder
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(8d)
            };
            addContainer.SetValue(StylableBorder.FillColorProperty, new Color(1d, 1d, 1d, 0.2));
            addContainer.SetValue(StylableBorder.CornerRadiusProperty, 8);
            addContainer.SetBinding(VisualElement.IsVisibleProperty, "AddContainerVisible");
            addContainer.Children.Add(addLayout);

            var headerContent = new StackLayout
            {
                Spacing = 0d
            };
            headerContent.Children.Add(toolbar);
            headerContent.Children.Add(addContainer);

            var headerArea = new Grid();
            headerArea.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecundaryAccentColor");
            headerArea.Children.Add(headerGrid);
            headerArea.Children.Add(headerContent);

            // Post text
            var textBackground = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 20d,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            textBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecundaryAccentColor");

            PostText = new BorderlessTextEditor
            {
                Margin = new Thickness(16d),
                AutomationId = "NewSocialPostView_txtText"
            };
            PostText.SetDynamicResource(Editor.FontSizeProperty, "FontSize12");
            PostText.SetDynamicResource(Editor.PlaceholderColorProperty, "NeutralMedium");
            PostText.SetBinding(Editor.PlaceholderProperty, "SharePlaceHolder");
            PostText.SetBinding(Editor.TextProperty, new Binding("Content", BindingMode.TwoWay));

            var textBorder = new StylableBorder();
            textBorder.SetValue(StylableBorder.CornerRadiusProperty, 16);
            textBorder.SetDynamicResource(StylableBorder.FillColorProperty, "PopupBackground");
            textBorder.Children.Add(PostText);

            var textArea = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            textArea.Children.Add(textBackground);
            textArea.Children.Add(textBorder);

            // Post editor
            var loadedBehavior = new EventToCommandBehavior();
            loadedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "LayoutChanged");
            loadedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "LoadedCommand");
            loadedBehavior.SetValue(EventToCommandBehavior.CommandParameterProperty, PostText);

            var postLayout = new StackLayout
            {
                Spacing = 0d,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            postLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotUploading");
            postLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "PopupBackground");
            postLayout.Behaviors.Add(loadedBehavior);
            postLayout.Children.Add(headerArea);
            postLayout.Children.Add(textArea);

            var rootGrid = new Grid();
            rootGrid.Children.Add(uploadLayout);
            rootGrid.Children.Add(postLayout);

            Content = rootGrid;
        }
    }
}
