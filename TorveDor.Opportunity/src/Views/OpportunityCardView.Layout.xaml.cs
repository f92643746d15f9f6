/*
 * Builds the opportunity card in code as a padded stack of rows: the header, status, dates, owner,
 * amount, account, contact and monitor tabs. An options menu and a history popup are stacked over
 * that stack in one grid. Every control binds to OpportunityCardViewModel properties by name, so
 * that view model must be the inherited binding context. Small static factories build the repeated
 * pieces: action rows, date blocks, three-column row grids and overlays. The monitor rows come
 * from MonitorItemTemplate, which is handed the Monitor layout and this view through parentValues.
 */
using System;
using System.Globalization;
using System.IO;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Opportunity.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorveDor.Opportunity.Views
{
    public partial class OpportunityCardView : ContentView
    {
        /// <summary>
        /// Kept as a field, unlike the employee and contact avatars, and placed in column 0 of the
        /// account row.
        /// </summary>
        private AvatarView AccountImageAvatar;
        /// <summary>
        /// Gets one generated child per entry of MonitorCells through the bindable-layout item
        /// template.
        /// </summary>
        private StackLayout Monitor;

        private sealed partial class MonitorItemTemplate
        {
            /// <summary>
            /// Filled with Monitor first and this view second each time the template builds a row.
            /// </summary>
            internal object[] parentValues;
        }

        /// <summary>
        /// The left date is built twice, once alone and once in the pair, and HasSingleDate and
        /// HasTwoDates choose which copy shows. Later children of the root grid draw on top, so the
        /// two overlays cover the card when visible.
        /// </summary>
        private void InitializeComponent()
        {
            var chevronConverter = new StreamImageSourceConverter();

            // The header: the title bar (name and stage) with the edit and options buttons, then
            // the status, the dates and the owner.
            var titlebar = new UserControlContainer();
            titlebar.SetBinding(BindingContextProperty, nameof(OpportunityCardViewModel.Titlebar));

            var editButton = CreateActionRow(nameof(OpportunityCardViewModel.EditIcon), null, nameof(OpportunityCardViewModel.EditCommand), "OpportunityCardView_btnEdit");
            editButton.SetBinding(IsVisibleProperty, nameof(OpportunityCardViewModel.EditCommandVisible));
            var optionsButton = CreateActionRow(nameof(OpportunityCardViewModel.OptionsIcon), null, nameof(OpportunityCardViewModel.MoreOptionsCommand), "OpportunityCardView_btnOptions");
            var titlebarGrid = new Grid
            {
                Children =
                {
                    titlebar,
                    new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Children = { editButton, optionsButton } }
                }
            };

            var statusIcon = new CalvetroSvgIcon { Size = 18, VerticalOptions = LayoutOptions.Center };
            statusIcon.SetBinding(CalvetroSvgIcon.IconStreamProperty, nameof(OpportunityCardViewModel.StatusIcon));
            statusIcon.SetBinding(CalvetroSvgIcon.ColorProperty, nameof(OpportunityCardViewModel.StatusColor));
            var statusLabel = new Label { VerticalOptions = LayoutOptions.Center };
            statusLabel.SetBinding(Label.TextProperty, nameof(OpportunityCardViewModel.StatusLabel));
            statusLabel.SetBinding(Label.TextColorProperty, nameof(OpportunityCardViewModel.StatusColor));
            var statusRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5, Children = { statusIcon, statusLabel } };

            var singleDate = CreateDate(nameof(OpportunityCardViewModel.LeftDateIcon), nameof(OpportunityCardViewModel.LeftDateLabel), nameof(OpportunityCardViewModel.LeftDateSubLabel));
            singleDate.SetBinding(IsVisibleProperty, nameof(OpportunityCardViewModel.HasSingleDate));
            var twoDates = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Children =
                {
                    CreateDate(nameof(OpportunityCardViewModel.LeftDateIcon), nameof(OpportunityCardViewModel.LeftDateLabel), nameof(OpportunityCardViewModel.LeftDateSubLabel)),
                    CreateDate(nameof(OpportunityCardViewModel.RightDateIcon), nameof(OpportunityCardViewModel.RightDateLabel), nameof(OpportunityCardViewModel.RightDateSubLabel))
                }
            };
            twoDates.SetBinding(IsVisibleProperty, nameof(OpportunityCardViewModel.HasTwoDates));

            var employeeTap = new TapGestureRecognizer();
            employeeTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(OpportunityCardViewModel.EmployeeCommand));
            var employeeGrid = CreateRowGrid();
            employeeGrid.GestureRecognizers.Add(employeeTap);
            employeeGrid.SetBinding(IsVisibleProperty, nameof(OpportunityCardViewModel.EmployeeVisible));
            var employeeImageAvatar = new AvatarView { Size = 40, VerticalOptions = LayoutOptions.Center };
            employeeImageAvatar.SetBinding(AvatarView.SourceProperty, nameof(OpportunityCardViewModel.EmployeeImage));
            var employeeNameLabel = new Label { FontAttributes = FontAttributes.Bold };
            employeeNameLabel.SetBinding(Label.TextProperty, nameof(OpportunityCardViewModel.EmployeeName));
            var employeeSubTitleLabel = new Label { FontSize = 12 };
            employeeSubTitleLabel.SetBinding(Label.TextProperty, nameof(OpportunityCardViewModel.EmployeeSubTitle));
            var employeeTexts = new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, Children = { employeeNameLabel, employeeSubTitleLabel } };
            Grid.SetColumn(employeeTexts, 1);
            employeeGrid.Children.Add(employeeImageAvatar);
            employeeGrid.Children.Add(employeeTexts);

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

            // The options menu (lost, history) and the history popup lie over the card; a tap
            // beside them closes them.
            var lostRow = CreateActionRow(nameof(OpportunityCardViewModel.LostIcon), nameof(OpportunityCardViewModel.LostLabel), nameof(OpportunityCardViewModel.LostCommand), "OpportunityCardView_btnLost");
            lostRow.SetBinding(IsVisibleProperty, nameof(OpportunityCardViewModel.LostCommandVisible));
            var historyRow = CreateActionRow(nameof(OpportunityCardViewModel.OverdueIcon), nameof(OpportunityCardViewModel.HistoryLabel), nameof(OpportunityCardViewModel.HistoryCommand), "OpportunityCardView_btnHistory");
            historyRow.SetBinding(IsVisibleProperty, nameof(OpportunityCardViewModel.HistoryVisible));
            var options = CreateOverlay(nameof(OpportunityCardViewModel.MoreOptionsVisible), nameof(OpportunityCardViewModel.MoreOptionsCloseCommand), lostRow, historyRow);

            var historyTitle = new Label { FontAttributes = FontAttributes.Bold, Margin = new Thickness(10) };
            historyTitle.SetBinding(Label.TextProperty, nameof(OpportunityCardViewModel.HistoryLabel));
            var historyList = new BaseListView { ItemTemplate = new GenericDataTemplateSelector(), AutomationId = "OpportunityCardView_lvHistory" };
            historyList.SetBinding(ListView.ItemsSourceProperty, nameof(OpportunityCardViewModel.History));
            historyList.SetBinding(HeightRequestProperty, nameof(OpportunityCardViewModel.HistoryHeight));
            var history = CreateOverlay(nameof(OpportunityCardViewModel.HistoryPopupVisible), nameof(OpportunityCardViewModel.HistoryCloseCommand), historyTitle, historyList);

            var card = new StackLayout
            {
                Padding = new Thickness(16),
                Spacing = 8,
                Children =
                {
                    titlebarGrid,
                    statusRow,
                    singleDate,
                    twoDates,
                    employeeGrid,
                    amountLabel,
                    amountCaptionLabel,
                    accountGrid,
                    accountSeparator,
                    contactGrid,
                    contactSeparator,
                    Monitor
                }
            };
            Content = new Grid { Children = { card, options, history } };
        }

        /// <summary>
        /// A tappable icon with an optional caption, running the named command.
        /// </summary>
        private static ClickableContainer CreateActionRow(string icon, string caption, string command, string automationId)
        {
            var iconView = new CalvetroSvgIcon { Size = 24, VerticalOptions = LayoutOptions.Center };
            iconView.SetBinding(CalvetroSvgIcon.IconStreamProperty, icon);
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10, Padding = new Thickness(12), Children = { iconView } };
            // A null caption gives an icon-only button, as used for the edit and options buttons
            // in the title bar.
            if (caption != null)
            {
                var label = new Label { VerticalOptions = LayoutOptions.Center };
                label.SetBinding(Label.TextProperty, caption);
                row.Children.Add(label);
            }

            var button = new ClickableContainer { AutomationId = automationId, Children = { row } };
            // The command argument is a property path on the inherited binding context, not a
            // command object.
            button.SetBinding(ClickableContainer.CommandProperty, command);
            return button;
        }

        /// <summary>
        /// An icon over a date and its caption.
        /// </summary>
        private static StackLayout CreateDate(string icon, string date, string caption)
        {
            var iconView = new CalvetroSvgIcon { Size = 24, VerticalOptions = LayoutOptions.Center };
            iconView.SetBinding(CalvetroSvgIcon.IconStreamProperty, icon);
            var dateLabel = new Label();
            dateLabel.SetBinding(Label.TextProperty, date);
            var captionLabel = new Label { FontSize = 12 };
            captionLabel.SetBinding(Label.TextProperty, caption);
            // The icon sits on the left, with the date over its caption on the right and no gap
            // between the two labels.
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = { iconView, new StackLayout { Spacing = 0, Children = { dateLabel, captionLabel } } }
            };
        }

        /// <summary>
        /// A panel shown while the named flag is set, over a backdrop whose tap runs the close
        /// command.
        /// </summary>
        private static Grid CreateOverlay(string visible, string close, params View[] children)
        {
            // Black at 40% alpha dims the card behind the panel.
            var backdrop = new BoxView { Color = Color.FromRgba(0, 0, 0, 0.4), AutomationId = "OpportunityCardView_btnClose" };
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, close);
            backdrop.GestureRecognizers.Add(closeTap);
            var panel = new StackLayout { BackgroundColor = Color.White, Spacing = 0, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(24) };
            foreach (var child in children)
            {
                panel.Children.Add(child);
            }

            var overlay = new Grid { Children = { backdrop, panel } };
            // A single binding on the whole overlay hides the backdrop and the panel together.
            overlay.SetBinding(IsVisibleProperty, visible);
            return overlay;
        }

        /// <summary>
        /// Columns: picture and arrow size to content, text takes the remaining width.
        /// </summary>
        private static Grid CreateRowGrid()
        {
            // In the account row, the avatar (40) and the chevron (16) keep their own widths, two
            // 12-unit gaps come off, and the texts get the remaining width.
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
                // The stream is read once here, and the factory hands every call a fresh stream
                // over those bytes. A null or non-Stream value yields no image.
                if (stream == null) return null;
                var bytes = Utilities.StreamToByteArray(stream);
                return ImageSource.FromStream(() => new MemoryStream(bytes));
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
