/*
 * Builds the springboard screen in code as a four-row grid: a header bar, a company switcher, a
 * grouped menu grid and a footer, plus an all-items overlay that spans every row. Each control
 * binds by name to a property of the binding context the view inherits, with paths taken from
 * SpringboardViewModel. Sub-views such as the menu header get a child object of that model as
 * their own binding context. Icon properties arrive as streams and pass through a nested converter
 * that turns them into image sources.
 */
using System;
using System.Globalization;
using System.IO;

using CyveTix.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpringboardView : ContentView
    {
        public SpringboardView()
        {
            // The tree is built once here, so later changes reach the screen only through the
            // bindings set up in BuildLayout.
            Content = BuildLayout();
        }

        private View BuildLayout()
        {
            var streamConverter = new StreamToImageSourceConverter();

            var menuHeader = new ContentView();
            // Replacing the binding context means anything placed inside this view resolves its
            // paths against the MenuHeader object, not the springboard model.
            menuHeader.SetBinding(BindingContextProperty, nameof(SpringboardViewModel.MenuHeader));

            var notificationButton = new ImageButton { WidthRequest = 32, HeightRequest = 32, BackgroundColor = Color.Transparent };
            notificationButton.SetBinding(ImageButton.CommandProperty, nameof(SpringboardViewModel.NotificationCenterCommand));
            notificationButton.SetBinding(ImageButton.SourceProperty, nameof(SpringboardViewModel.NotificationIcon), converter: streamConverter);

            // InputTransparent lets taps on the badge fall through to the notification button
            // underneath.
            var badge = new Label
            {
                FontSize = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                InputTransparent = true
            };
            badge.SetBinding(Label.TextProperty, nameof(SpringboardViewModel.BadgeLabel));
            badge.SetBinding(IsVisibleProperty, nameof(SpringboardViewModel.IsNotificationIndicatorVisible));

            // Both children sit in the same single cell, so the badge is drawn over the button and
            // aligned to its top-right corner.
            var notificationCenter = new Grid { Children = { notificationButton, badge } };
            notificationCenter.SetBinding(IsVisibleProperty, nameof(SpringboardViewModel.IsNotificationCenterVisible));

            var settingsButton = new ImageButton { WidthRequest = 32, HeightRequest = 32, BackgroundColor = Color.Transparent };
            settingsButton.SetBinding(ImageButton.CommandProperty, nameof(SpringboardViewModel.SettingsCommand));
            settingsButton.SetBinding(ImageButton.SourceProperty, nameof(SpringboardViewModel.SettingsIcon), converter: streamConverter);

            var headerBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { menuHeader, notificationCenter, settingsButton }
            };
            // FillAndExpand makes the header take the leftover width, pushing the notification and
            // settings buttons to the right edge.
            menuHeader.HorizontalOptions = LayoutOptions.FillAndExpand;

            var companySwitch = new ContentView();
            companySwitch.SetBinding(BindingContextProperty, nameof(SpringboardViewModel.CompanySwitch));
            // The binding context of companySwitch is now the CompanySwitch object, so a plain
            // path would look for the flag there. Reading "BindingContext.…" from the outer view
            // keeps the flag on the springboard model.
            companySwitch.SetBinding(IsVisibleProperty, new Binding("BindingContext." + nameof(SpringboardViewModel.IsCompanySwitchVisible), source: this));

            var itemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical);
            // Binding through the view itself makes Span come from the springboard model, whatever
            // context the layout object receives.
            itemsLayout.SetBinding(GridItemsLayout.SpanProperty, new Binding("BindingContext." + nameof(SpringboardViewModel.Span), source: this));

            var menu = new CollectionView { IsGrouped = true, ItemsLayout = itemsLayout };
            menu.SetBinding(ItemsView.ItemsSourceProperty, nameof(SpringboardViewModel.MenuItems));

            var allItemsIcon = new Image { WidthRequest = 24, HeightRequest = 24 };
            allItemsIcon.SetBinding(Image.SourceProperty, nameof(SpringboardViewModel.AllItemsIcon), converter: streamConverter);

            var allItemsCaption = new Label { VerticalOptions = LayoutOptions.Center };
            allItemsCaption.SetBinding(Label.TextProperty, nameof(SpringboardViewModel.AllItemsCaption));

            var allItemsButton = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { allItemsIcon, allItemsCaption }
            };
            allItemsButton.SetBinding(IsVisibleProperty, nameof(SpringboardViewModel.IsAllItemsButtonVisible));
            var allItemsTap = new TapGestureRecognizer();
            allItemsTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SpringboardViewModel.AllItemsCommand));
            allItemsButton.GestureRecognizers.Add(allItemsTap);

            var previewIcon = new Image { WidthRequest = 24, HeightRequest = 24 };
            previewIcon.SetBinding(Image.SourceProperty, nameof(SpringboardViewModel.PreviewIcon), converter: streamConverter);

            var previewCaption = new Label { VerticalOptions = LayoutOptions.Center };
            previewCaption.SetBinding(Label.TextProperty, nameof(SpringboardViewModel.PreviewCaption));

            var preview = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { previewIcon, previewCaption }
            };
            preview.SetBinding(IsVisibleProperty, nameof(SpringboardViewModel.IsPreviewVisible));

            var footer = new StackLayout { Children = { allItemsButton, preview } };

            var allItems = new ContentView();
            allItems.SetBinding(BindingContextProperty, nameof(SpringboardViewModel.AllItems));
            allItems.SetBinding(IsVisibleProperty, new Binding("BindingContext." + nameof(SpringboardViewModel.AllItemsVisible), source: this));

            var root = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            root.Children.Add(headerBar, 0, 0);
            root.Children.Add(companySwitch, 0, 1);
            // The star row gets all height left after the three auto rows, so the menu fills the
            // middle of the screen.
            root.Children.Add(menu, 0, 2);
            root.Children.Add(footer, 0, 3);
            // Added last and spanning all four rows, the overlay covers and draws above every
            // other child while visible.
            root.Children.Add(allItems, 0, 0);
            Grid.SetRowSpan(allItems, 4);

            return root;
        }

        /// <summary>
        /// One-way converter from a Stream to an ImageSource.
        /// </summary>
        private sealed class StreamToImageSourceConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var stream = value as Stream;
                // Null or non-stream values give null, so the image shows nothing.
                if (stream == null)
                {
                    return null;
                }

                // The stream is read into a byte array once. Each call to the factory opens a new
                // MemoryStream over that buffer, so reloading the image does not depend on the
                // source stream's position.
                var bytes = Helpers.Utilities.StreamToByteArray(stream);
                return ImageSource.FromStream(() => new MemoryStream(bytes));
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Only used one-way, so nothing converts back to a stream.
                return null;
            }
        }
    }
}
