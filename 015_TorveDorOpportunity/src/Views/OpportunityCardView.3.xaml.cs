using System;
using System.Globalization;
using System.IO;
using TorveDor.Opportunity.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
    public partial class OpportunityCardView : ContentView
    {
        private AvatarView AccountImageAvatar;
        private StackLayout Monitor;

        private sealed partial class MonitorItemTemplate
        {
            internal object[] parentValues;
        }

        private void InitializeComponent()
        {
            var chevronConverter = new StreamImageSourceConverter();

            var amountLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 20 };
            amountLabel.SetBinding(Label.TextProperty, nameof(OpportunityCardViewModel.Amount));

            var amountCaptionLabel = new Label { FontSize = 12 };
            amountCaptionLabel.SetBinding(Label.TextProperty, nameof(OpportunityCardViewModel.AmountLabel));

            var accountTap = new TapGestureRecognizer();
            accountTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(OpportunityCardViewModel.AccountCommand));

            var accountGrid = CreateRowGrid();
            accountGrid.GestureRecognizers.Add(accountTap);
            accountGrid.SetBinding(IsVisibleProperty, nameof(OpportunityCardViewModel.AccountVisible));

            AccountImageAvatar = new AvatarView { Size = 40, VerticalOptions = LayoutOptions.Center };
            AccountImageAvatar.SetBinding(AvatarView.SourceProperty, nameof(OpportunityCardViewModel.AccountImage));

            var accountNameLabel = new Label { FontAttributes = FontAttributes.Bold };
            accountNameLabel.SetBinding(Label.TextProperty, nameof(OpportunityCardViewModel.AccountName));

            var accountSubTitleLabel = new Label { FontSize = 12 };
            accountSubTitleLabel.SetBinding(Label.TextProperty, nameof(OpportunityCardViewModel.AccountSubTitle));

            var accountTexts = new StackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.Center,
                Children = { accountNameLabel, accountSubTitleLabel }
            };

            var accountChevron = new Image { WidthRequest = 16, HeightRequest = 16, VerticalOptions = LayoutOptions.Center };
            accountChevron.SetBinding(Image.SourceProperty, nameof(OpportunityCardViewModel.ChevronRightIcon), converter: chevronConverter);

            Grid.SetColumn(AccountImageAvatar, 0);
            Grid.SetColumn(accountTexts, 1);
            Grid.SetColumn(accountChevron, 2);
            accountGrid.Children.Add(AccountImageAvatar);
            accountGrid.Children.Add(accountTexts);
            accountGrid.Children.Add(accountChevron);

            var accountSeparator = new BoxView { HeightRequest = 1, Color = Color.LightGray };
            accountSeparator.SetBinding(IsVisibleProperty, nameof(OpportunityCardViewModel.AccountVisible));

            var contactTap = new TapGestureRecognizer();
            contactTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(OpportunityCardViewModel.ContactCommand));

            var contactGrid = CreateRowGrid();
            contactGrid.GestureRecognizers.Add(contactTap);
            contactGrid.SetBinding(IsVisibleProperty, nameof(OpportunityCardViewModel.ContactVisible));

            var contactImageAvatar = new AvatarView { Size = 40, VerticalOptions = LayoutOptions.Center };
            contactImageAvatar.SetBinding(AvatarView.SourceProperty, nameof(OpportunityCardViewModel.ContactImage));

            var contactNameLabel = new Label { FontAttributes = FontAttributes.Bold };
            contactNameLabel.SetBinding(Label.TextProperty, nameof(OpportunityCardViewModel.ContactName));

            var contactSubTitleLabel = new Label { FontSize = 12 };
            contactSubTitleLabel.SetBinding(Label.TextProperty, nameof(OpportunityCardViewModel.ContactSubTitle));

            var contactTexts = new StackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.Center,
                Children = { contactNameLabel, contactSubTitleLabel }
            };

            var contactChevron = new Image { WidthRequest = 16, HeightRequest = 16, VerticalOptions = LayoutOptions.Center };
            contactChevron.SetBinding(Image.SourceProperty, nameof(OpportunityCardViewModel.ChevronRightIcon), converter: chevronConverter);

            Grid.SetColumn(contactImageAvatar, 0);
            Grid.SetColumn(contactTexts, 1);
            Grid.SetColumn(contactChevron, 2);
            contactGrid.Children.Add(contactImageAvatar);
            contactGrid.Children.Add(contactTexts);
            contactGrid.Children.Add(contactChevron);

            var contactSeparator = new BoxView { HeightRequest = 1, Color = Color.LightGray };
            contactSeparator.SetBinding(IsVisibleProperty, nameof(OpportunityCardViewModel.ContactVisible));

            // The tabs: one row per monitor cell, built by MonitorItemTemplate, which finds
            // "Monitor" through this view's name scope.
            Monitor = new StackLayout { Spacing = 0, AutomationId = "OpportunityCardView_gridMonitor" };
            var nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            ((INameScope)nameScope).RegisterName("Monitor", Monitor);
            BindableLayout.SetItemTemplate(Monitor, new DataTemplate(() => new MonitorItemTemplate { parentValues = new object[] { Monitor, this } }.LoadDataTemplate()));
            Monitor.SetBinding(BindableLayout.ItemsSourceProperty, nameof(OpportunityCardViewModel.MonitorCells));

            Content = new StackLayout
            {
                Padding = new Thickness(16),
                Spacing = 8,
                Children =
                {
                    amountLabel,
                    amountCaptionLabel,
                    accountGrid,
                    accountSeparator,
                    contactGrid,
                    contactSeparator,
                    Monitor
                }
            };
        }

        /// <summary>
        /// Columns: picture and arrow size to content, text takes the remaining width.
        /// </summary>
        private static Grid CreateRowGrid()
        {
            return new Grid
            {
                ColumnSpacing = 12,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
        }

        /// <summary>
        /// Shared by both chevrons; binding only flows source to view, so ConvertBack is never
        /// expected.
        /// </summary>
        private sealed class StreamImageSourceConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var stream = value as Stream;
                // The factory returns the same Stream instance on every call, so if the image is
                // loaded twice the second read may start at the end of an already consumed stream.
                // A null or non-Stream value yields no image.
                return stream == null ? null : ImageSource.FromStream(() => stream);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
