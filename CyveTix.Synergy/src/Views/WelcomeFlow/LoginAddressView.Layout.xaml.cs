/*
 * Builds the login address screen in code: a QR sign-in block, an address entry with a help
 * button, a save button, a drag-and-drop area and a loading banner. All text, icons, visibility
 * and commands come from bindings by property name on the BindingContext, and colours and fonts
 * come from dynamic resources.
 */
using System;
using System.Web;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.Behaviors;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.QrCode.Internal;
using Exception = System.Exception;

namespace CyveTix.Synergy.Views.WelcomeFlow
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginAddressView : ContentView
    {
        public LoginAddressView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the behavior is attached to a view that already
            // has its content.
            InitializeView();
        }

        private void InitializeView()
        {
            SystemUnderLayBehavior seamLessBehavior = new SystemUnderLayBehavior();

            Behaviors.Add(seamLessBehavior);
        }

        /// <summary>
        /// Builds the whole layout in code; the loading banner is added to rootGrid after the
        /// scroll view so it draws on top, anchored to the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 600d,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var scrollView = new ScrollView
            {
                Padding = new Thickness(16d, 16d, 16d, 0d),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };

            var mainStack = new StackLayout
            {
                Margin = new Thickness(0d, 80d, 0d, 0d)
            };

            // QR block
            var qrBlock = new StackLayout();
            qrBlock.SetBinding(IsVisibleProperty, "QRBlockVisible");

            var qrTextLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                AutomationId = "LoginAddressView_lblQRText"
            };
            qrTextLabel.SetBinding(Label.TextProperty, "QRText");
            qrTextLabel.SetDynamicResource(StyleProperty, "LabelMain");
            qrBlock.Children.Add(qrTextLabel);

            var qrButton = new CalvetroButton
            {
                Margin = new Thickness(0d, 8d, 0d, 0d),
                AutomationId = "LoginAddressView_btnQR"
            };
            qrButton.SetBinding(CalvetroButton.CommandProperty, "QRCommand");

            var qrButtonContent = new StackLayout
            {
                InputTransparent = true,
                Orientation = StackOrientation.Horizontal,
                Spacing = 8d,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var qrIcon = new CalvetroSvgIcon
            {
                VerticalOptions = LayoutOptions.Center
            };
            qrIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "QRIcon");
            qrIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            qrIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "ButtonForeground");
            qrButtonContent.Children.Add(qrIcon);

            var qrButtonLabel = new Label
            {
                InputTransparent = true,
                FontSize = 16d,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "LoginAddressView_lblQRButtonText"
            };
            qrButtonLabel.SetDynamicResource(StyleProperty, "ButtonText");
            qrButtonLabel.SetBinding(Label.TextProperty, "QRButtonText");
            qrButtonContent.Children.Add(qrButtonLabel);

            qrButton.Children.Add(qrButtonContent);
            qrBlock.Children.Add(qrButton);
            mainStack.Children.Add(qrBlock);

            // First "or" separator
            var firstOrLabel = new Label
            {
                Margin = new Thickness(0d, 16d),
                HorizontalOptions = LayoutOptions.Center,
                AutomationId = "LoginAddressView_lblOR1"
            };
            firstOrLabel.SetBinding(Label.TextProperty, "OrText");
            firstOrLabel.SetBinding(IsVisibleProperty, "OrVisible");
            firstOrLabel.SetDynamicResource(StyleProperty, "LabelMain");
            mainStack.Children.Add(firstOrLabel);

            // Address entry
            var addressBorder = new StylableBorder
            {
                Margin = new Thickness(0d, 0d, 0d, 8d)
            };
            addressBorder.SetValue(StylableBorder.BorderWidthProperty, 1);
            addressBorder.SetValue(StylableBorder.CornerRadiusProperty, 4);
            addressBorder.SetValue(StylableBorder.HasBorderProperty, true);
            addressBorder.SetDynamicResource(StylableBorder.BorderColorProperty, "NeutralMedium");

            var addressGrid = new Grid
            {
                ColumnSpacing = 0d
            };
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var addressEntry = new BorderlessEntry
            {
                HeightRequest = 50d,
                Margin = new Thickness(8d, 0d),
                ReturnType = ReturnType.Go,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Default,
                AutomationId = "LoginAddressView_txtSynergyAddress"
            };
            addressEntry.SetDynamicResource(Entry.FontFamilyProperty, "ApaxRegularFont");
            addressEntry.SetDynamicResource(Entry.FontSizeProperty, "FontSize16");
            addressEntry.SetDynamicResource(Entry.TextColorProperty, "NeutralSuperDark");
            addressEntry.SetDynamicResource(Entry.PlaceholderColorProperty, "NeutralMedium");
            addressEntry.SetBinding(Entry.ReturnCommandProperty, "SaveCommand");
            addressEntry.SetValue(BorderlessEntry.NoCapsProperty, true);
            addressEntry.SetBinding(Entry.PlaceholderProperty, "UrlPlaceholder");
            addressEntry.SetBinding(Entry.TextProperty, "SynergyAddress", BindingMode.TwoWay);
            addressGrid.Children.Add(addressEntry);

            var helpButton = new ClickableContainer
            {
                WidthRequest = 40d,
                HorizontalOptions = LayoutOptions.End,
                AutomationId = "LoginAddressView_btnHelp"
            };
            Grid.SetColumn(helpButton, 1);
            helpButton.SetBinding(ClickableContainer.CommandProperty, "HelpCommand");

            var helpIcon = new CalvetroSvgIcon
            {
                MinimumWidthRequest = 24d,
                MinimumHeightRequest = 24d,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            helpIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "HelpIcon");
            helpIcon.SetValue(CalvetroSvgIcon.SizeProperty, 24);
            helpIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "AccentColor");
            helpButton.Children.Add(helpIcon);

            addressGrid.Children.Add(helpButton);
            addressBorder.Children.Add(addressGrid);
            mainStack.Children.Add(addressBorder);

            // Save button
            var saveButton = new CalvetroButton
            {
                BackgroundColor = Color.Transparent,
                AutomationId = "LoginAddressView_btnLogin"
            };
            saveButton.SetBinding(StylableBorder.FillColorProperty, "SaveButtonColor");
            saveButton.SetBinding(IsEnabledProperty, "IsSaveButtonEnabled");
            saveButton.SetBinding(CalvetroButton.CommandProperty, "SaveCommand");

            var saveButtonContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8d,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var saveButtonLabel = new Label
            {
                InputTransparent = true,
                FontSize = 16d,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "LoginAddressView_lblSaveButtonText"
            };
            saveButtonLabel.SetDynamicResource(StyleProperty, "ButtonText");
            saveButtonLabel.SetBinding(Label.TextProperty, "SaveButtonText");
            saveButtonContent.Children.Add(saveButtonLabel);

            var saveIcon = new CalvetroSvgIcon
            {
                VerticalOptions = LayoutOptions.Center
            };
            saveIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, "SaveIcon");
            saveIcon.SetDynamicResource(CalvetroSvgIcon.ColorProperty, "ButtonForeground");
            saveIcon.SetDynamicResource(CalvetroSvgIcon.SizeProperty, "SmallIconSize");
            saveButtonContent.Children.Add(saveIcon);

            saveButton.Children.Add(saveButtonContent);
            mainStack.Children.Add(saveButton);

            // Second "or" separator
            var secondOrLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                AutomationId = "LoginAddressView_lblOR2"
            };
            secondOrLabel.SetBinding(IsVisibleProperty, "IsDragDropVisible");
            secondOrLabel.SetBinding(Label.TextProperty, "OrText");
            secondOrLabel.SetDynamicResource(StyleProperty, "LabelMain");
            mainStack.Children.Add(secondOrLabel);

            // Drag and drop area
            var dropBorder = new StylableBorder
            {
                HeightRequest = 200d
            };
            dropBorder.SetBinding(IsVisibleProperty, "IsDragDropVisible");
            dropBorder.SetDynamicResource(StylableBorder.FillColorProperty, "NeutralSuperLight");
            dropBorder.SetValue(StylableBorder.CornerRadiusProperty, 8);

            var dragAndDrop = new DragAndDrop
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            dragAndDrop.SetBinding(DragAndDrop.DropCommandProperty, "DropCommand");

            var dropContent = new StackLayout
            {
                Margin = new Thickness(16d),
                Spacing = 16d,
                VerticalOptions = LayoutOptions.Center
            };
            dropContent.SetBinding(IsVisibleProperty, "IsDragDropVisible");

            var dropLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                AutomationId = "LoginAddressView_lblDragDrop1"
            };
            dropLabel.SetDynamicResource(Label.FontFamilyProperty, "ApaxMediumFont");
            dropLabel.SetBinding(Label.TextProperty, "DragDropLabel");
            dropLabel.SetDynamicResource(StyleProperty, "LabelMain");
            dropContent.Children.Add(dropLabel);

            var dropSubLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                AutomationId = "LoginAddressView_lblDragDrop2"
            };
            dropSubLabel.SetDynamicResource(StyleProperty, "LabelMain");
            dropSubLabel.SetBinding(Label.TextProperty, "DragDropSubLabel");
            dropContent.Children.Add(dropSubLabel);

            dragAndDrop.Content = dropContent;
            dropBorder.Children.Add(dragAndDrop);
            mainStack.Children.Add(dropBorder);

            scrollView.Content = mainStack;
            rootGrid.Children.Add(scrollView);

            // Loading banner
            var loadingBorder = new StylableBorder
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            loadingBorder.SetBinding(IsVisibleProperty, "IsLoginLoadingVisible");
            loadingBorder.SetDynamicResource(StylableBorder.FillColorProperty, "TransparentDark");
            loadingBorder.SetValue(StylableBorder.CornerRadiusProperty, 8);

            var loadingContent = new StackLayout
            {
                Margin = new Thickness(16d),
                Spacing = 8d,
                Orientation = StackOrientation.Horizontal
            };

            var activityRing = new ActivityRing
            {
                VerticalOptions = LayoutOptions.Center
            };
            activityRing.SetDynamicResource(ActivityRing.ForegroundColorProperty, "SecundaryAccentColor");
            activityRing.SetDynamicResource(ActivityIndicator.ColorProperty, "SecundaryAccentColor");
            loadingContent.Children.Add(activityRing);

            var loadingLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "LoginAddressView_lblLoading"
            };
            loadingLabel.SetBinding(Label.TextProperty, "LoginLoadingText");
            loadingLabel.SetDynamicResource(Label.TextColorProperty, "SecundaryAccentColor");
            loadingLabel.SetDynamicResource(StyleProperty, "LabelMain");
            loadingContent.Children.Add(loadingLabel);

            loadingBorder.Children.Add(loadingContent);
            rootGrid.Children.Add(loadingBorder);

            Content = rootGrid;
        }
    }
}
