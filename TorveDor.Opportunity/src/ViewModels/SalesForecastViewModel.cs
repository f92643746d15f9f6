/*
 * Backs the card for one sales forecast or opportunity record and turns its request properties
 * into a list of rows plus a set of bindable header values. OnPrepareProperties sorts the incoming
 * properties by name and keeps eight key fields aside. In edit mode it only puts those fields at
 * the top of the returned list. In view mode it passes them to BuildSpecificFields, BuildStatus
 * and BuildDates to fill the header properties, then starts LoadImages. BuildSpecificFields stores
 * the account, contact and owner ids in fields that LoadImages and the three navigation commands
 * read, so they hold values only after a view-mode pass has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Helpers;
using TorveDor.Opportunity.Constants;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Card view model for one sales forecast or opportunity. OnPrepareProperties takes the
    /// request's properties, lifts the key fields into header properties (view mode) or to the
    /// top of the list (edit mode), and returns the rest as the visible list.
    /// </summary>
    public class SalesForecastViewModel : BaseRequestViewModel, ISalesForecastViewModel
    {
        #region Private fields
        /// <summary>
        /// Set only by BuildSpecificFields when the AccountID property has a value.
        /// HandleAccountCommand and LoadImages read it.
        /// </summary>
        private Guid _accountId;
        /// <summary>
        /// Set only by BuildSpecificFields from the AccountContactID property when it has a value.
        /// HandleContactCommand and LoadImages read it.
        /// </summary>
        private Guid _contactId;
        /// <summary>
        /// Set by BuildSpecificFields whenever a ResourceID property exists, and set to 0 if that
        /// property has no value. HandleEmployeeCommand navigates only when it is positive.
        /// </summary>
        private int _ownerId;
        #endregion

        /// <summary>
        /// The three navigation commands are created once here and exposed through get-only
        /// properties, so bindings never see them change.
        /// </summary>
        public SalesForecastViewModel(INavigationService navigationService, IRequestRepository requestRepository, IBinaryDataSource binaryDataSource, IMediaHandler mediaHandler)
            : base(navigationService, requestRepository, mediaHandler)
        {
            AnalyticsScreenName = "SalesForecastCard";

            EmployeeCommand = new Command(HandleEmployeeCommand);
            AccountCommand = new Command(HandleAccountCommand);
            ContactCommand = new Command(HandleContactCommand);
        }

        /// <summary>
        /// In edit mode the eight key properties are put back at the head of the list in a fixed
        /// order: Description, FollowUpDate, EndDate, OpportunityStage, ResourceID, Amount,
        /// AccountID, AccountContactID, and then the rest. For example, with no description or
        /// stage present, the list starts with FollowUpDate, EndDate, ResourceID, Amount,
        /// AccountID, AccountContactID. In view mode the key properties never appear in the list.
        /// </summary>
        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            var visibleProperties = new List<IRequestProperty>();

            // Each local stays null when its property is absent or when the `as` cast fails
            // because the property has a different value type. Every later step checks for that
            // null.
            RequestProperty<int?> owner = null;
            RequestProperty<Guid?> decider = null;
            RequestProperty<double?> amount = null;
            RequestProperty<Guid?> account = null;
            RequestProperty<DateTime?> followUpDate = null;
            RequestProperty<DateTime?> endDate = null;
            RequestProperty<string> stage = null;
            RequestProperty<string> description = null;

            // Names are matched ordinally and case-sensitively. If two properties share a key
            // name, the later one replaces the earlier, and neither copy is added to the list.
            foreach (var property in properties)
            {
                // Description is pulled out only in edit mode. In view mode it falls through and
                // is listed like any other property if it is not empty.
                if (Mode == CardMode.Edit && "Description".Equals(property.Name))
                {
                    description = property as RequestProperty<string>;
                    continue;
                }
                // From here on, key properties are taken out of the list in both modes. In view
                // mode they are shown only through the header values.
                if ("ResourceID".Equals(property.Name))
                {
                    owner = property as RequestProperty<int?>;
                    continue;
                }
                if ("Amount".Equals(property.Name))
                {
                    amount = property as RequestProperty<double?>;
                    continue;
                }
                if ("AccountID".Equals(property.Name))
                {
                    account = property as RequestProperty<Guid?>;
                    continue;
                }
                if ("AccountContactID".Equals(property.Name))
                {
                    decider = property as RequestProperty<Guid?>;
                    continue;
                }
                if ("FollowUpDate".Equals(property.Name))
                {
                    followUpDate = property as RequestProperty<DateTime?>;
                    continue;
                }
                if ("EndDate".Equals(property.Name))
                {
                    endDate = property as RequestProperty<DateTime?>;
                    continue;
                }
                if ("OpportunityStage".Equals(property.Name))
                {
                    stage = property as RequestProperty<string>;
                    continue;
                }
                // View mode hides empty properties. Edit mode lists every remaining property, even
                // empty ones.
                if (Mode != CardMode.Edit && property.IsEmpty())
                {
                    continue;
                }
                visibleProperties.Add(property);
            }

            // Each Insert(0) pushes the earlier inserts down, so the properties end up in the
            // reverse of the order in which they are inserted here. Changing the order of these
            // blocks changes the order of the edit form.
            if (Mode == CardMode.Edit)
            {
                if (decider != null)
                {
                    visibleProperties.Insert(0, decider);
                }
                if (account != null)
                {
                    visibleProperties.Insert(0, account);
                }
                if (amount != null)
                {
                    visibleProperties.Insert(0, amount);
                }
                if (owner != null)
                {
                    visibleProperties.Insert(0, owner);
                }
                if (stage != null)
                {
                    visibleProperties.Insert(0, stage);
                }
                if (endDate != null)
                {
                    visibleProperties.Insert(0, endDate);
                }
                if (followUpDate != null)
                {
                    visibleProperties.Insert(0, followUpDate);
                }
                if (description != null)
                {
                    visibleProperties.Insert(0, description);
                }

                // Edit mode returns here: the header (fields, status, dates, stored ids and
                // images) below is built in view mode only.
                HasSingleDate = true;
                HasTwoDates = false;
                return visibleProperties;
            }

            // BuildSpecificFields must run before LoadImages because it sets the three ids that
            // the image loads use.
            BuildSpecificFields(owner, decider, amount, account, stage);
            BuildStatus();
            // A missing property passes null, which BuildDates treats the same as a date with no
            // value.
            BuildDates(followUpDate?.Value, endDate?.Value);

            // This call is not awaited, so the method returns before any image is loaded. The
            // image properties update later, one at a time, as each load finishes.
            LoadImages();

            // Allows 30 units per visible row, so five rows give 150. The value is set only in
            // view mode.
            FieldsHeight = visibleProperties.Count * 30;
            return visibleProperties;
        }

        #region Summary properties

        /// <summary>
        /// A new stream is requested from SvgIconLoader on every read.
        /// </summary>
        public Stream PriceIcon => SvgIconLoader.GetStream(GetType(), OpportunityIcons.Pricetag);

        private string _rightDateSubLabel;
        /// <summary>
        /// All summary setters below follow one pattern: they return early when the value is
        /// unchanged and raise the change notification otherwise. String values are compared
        /// ordinally, so a change in case counts as a change.
        /// </summary>
        public string RightDateSubLabel
        {
            get => _rightDateSubLabel;
            set
            {
                if (string.Equals(_rightDateSubLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _rightDateSubLabel = value;
                RaisePropertyChanged(() => RightDateSubLabel);
            }
        }

        private Stream _rightDateIcon;
        public Stream RightDateIcon
        {
            get => _rightDateIcon;
            set
            {
                if (Equals(_rightDateIcon, value))
                {
                    return;
                }
                _rightDateIcon = value;
                RaisePropertyChanged(() => RightDateIcon);
            }
        }

        private string _rightDateLabel;
        public string RightDateLabel
        {
            get => _rightDateLabel;
            set
            {
                if (string.Equals(_rightDateLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _rightDateLabel = value;
                RaisePropertyChanged(() => RightDateLabel);
            }
        }

        private bool _hasTwoDates;
        /// <summary>
        /// HasTwoDates and HasSingleDate are always assigned together, and no path in
        /// OnPrepareProperties or BuildDates sets both to true.
        /// </summary>
        public bool HasTwoDates
        {
            get => _hasTwoDates;
            set
            {
                if (_hasTwoDates == value)
                {
                    return;
                }
                _hasTwoDates = value;
                RaisePropertyChanged(() => HasTwoDates);
            }
        }

        private bool _hasSingleDate;
        public bool HasSingleDate
        {
            get => _hasSingleDate;
            set
            {
                if (_hasSingleDate == value)
                {
                    return;
                }
                _hasSingleDate = value;
                RaisePropertyChanged(() => HasSingleDate);
            }
        }

        private string _leftDateSubLabel;
        public string LeftDateSubLabel
        {
            get => _leftDateSubLabel;
            set
            {
                if (string.Equals(_leftDateSubLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _leftDateSubLabel = value;
                RaisePropertyChanged(() => LeftDateSubLabel);
            }
        }

        private Stream _leftDateIcon;
        public Stream LeftDateIcon
        {
            get => _leftDateIcon;
            set
            {
                if (Equals(_leftDateIcon, value))
                {
                    return;
                }
                _leftDateIcon = value;
                RaisePropertyChanged(() => LeftDateIcon);
            }
        }

        private string _leftDateLabel;
        public string LeftDateLabel
        {
            get => _leftDateLabel;
            set
            {
                if (string.Equals(_leftDateLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _leftDateLabel = value;
                RaisePropertyChanged(() => LeftDateLabel);
            }
        }

        private bool _accountVisible;
        public bool AccountVisible
        {
            get => _accountVisible;
            set
            {
                if (_accountVisible == value)
                {
                    return;
                }
                _accountVisible = value;
                RaisePropertyChanged(() => AccountVisible);
            }
        }

        private string _accountName;
        public string AccountName
        {
            get => _accountName;
            set
            {
                if (string.Equals(_accountName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _accountName = value;
                RaisePropertyChanged(() => AccountName);
            }
        }

        public string AccountSubTitle => Translator.Translate("8", "Account");

        private bool _employeeVisible;
        public bool EmployeeVisible
        {
            get => _employeeVisible;
            set
            {
                if (_employeeVisible == value)
                {
                    return;
                }
                _employeeVisible = value;
                RaisePropertyChanged(() => EmployeeVisible);
            }
        }

        private string _employeeName;
        public string EmployeeName
        {
            get => _employeeName;
            set
            {
                if (string.Equals(_employeeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _employeeName = value;
                RaisePropertyChanged(() => EmployeeName);
            }
        }

        public string EmployeeSubTitle => Translator.Translate("398", "Owner");

        private string _amount;
        /// <summary>
        /// Formatted by BuildSpecificFields as the related property's raw value, a space, and the
        /// amount to two decimals in the current culture. For example, raw value "X" and 1234.5
        /// give "X 1234.50". A missing amount leaves the previous text in place.
        /// </summary>
        public string Amount
        {
            get => _amount;
            set
            {
                if (string.Equals(_amount, value, StringComparison.Ordinal))
                {
                    return;
                }
                _amount = value;
                RaisePropertyChanged(() => Amount);
            }
        }

        public string MoreLabel => Translator.Translate("4637", "Info");
        public string AmountLabel => Translator.Translate("34821", "Planned Amount");

        private bool _contactVisible;
        public bool ContactVisible
        {
            get => _contactVisible;
            set
            {
                if (_contactVisible == value)
                {
                    return;
                }
                _contactVisible = value;
                RaisePropertyChanged(() => ContactVisible);
            }
        }

        private string _contactName;
        public string ContactName
        {
            get => _contactName;
            set
            {
                if (string.Equals(_contactName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _contactName = value;
                RaisePropertyChanged(() => ContactName);
            }
        }

        public string ContactSubTitle => Translator.Translate("8403", "Contact");

        private string _statusLabel;
        public string StatusLabel
        {
            get => _statusLabel;
            set
            {
                if (string.Equals(_statusLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _statusLabel = value;
                RaisePropertyChanged(() => StatusLabel);
            }
        }

        private Color _statusColor;
        public Color StatusColor
        {
            get => _statusColor;
            set
            {
                if (_statusColor == value)
                {
                    return;
                }
                _statusColor = value;
                RaisePropertyChanged(() => StatusColor);
            }
        }

        private Stream _statusIcon;
        public Stream StatusIcon
        {
            get => _statusIcon;
            set
            {
                if (Equals(_statusIcon, value))
                {
                    return;
                }
                _statusIcon = value;
                RaisePropertyChanged(() => StatusIcon);
            }
        }

        private ImageSource _employeeImage;
        public ImageSource EmployeeImage
        {
            get => _employeeImage;
            set
            {
                if (Equals(_employeeImage, value))
                {
                    return;
                }
                _employeeImage = value;
                RaisePropertyChanged(() => EmployeeImage);
            }
        }

        private ImageSource _contactImage;
        public ImageSource ContactImage
        {
            get => _contactImage;
            set
            {
                if (Equals(_contactImage, value))
                {
                    return;
                }
                _contactImage = value;
                RaisePropertyChanged(() => ContactImage);
            }
        }

        private ImageSource _accountImage;
        public ImageSource AccountImage
        {
            get => _accountImage;
            set
            {
                if (Equals(_accountImage, value))
                {
                    return;
                }
                _accountImage = value;
                RaisePropertyChanged(() => AccountImage);
            }
        }

        /// <summary>
        /// Set from the visible row count in view mode only. Edit mode leaves it unchanged.
        /// </summary>
        private double _fieldsHeight;
        public double FieldsHeight
        {
            get => _fieldsHeight;
            set
            {
                if (_fieldsHeight == value)
                {
                    return;
                }
                _fieldsHeight = value;
                RaisePropertyChanged(() => FieldsHeight);
            }
        }

        #endregion

        #region BaseDetailViewModel related stuff

        public System.Windows.Input.ICommand EmployeeCommand { get; }
        /// <summary>
        /// An owner property with no value sets _ownerId to 0, so in that case the command does
        /// nothing.
        /// </summary>
        private void HandleEmployeeCommand()
        {
            if (_ownerId > 0)
            {
                _navigationService.NavigateToEntity("Resource", _ownerId);
            }
        }

        public System.Windows.Input.ICommand AccountCommand { get; }
        /// <summary>
        /// Does nothing until a view-mode pass has stored a non-empty account id.
        /// </summary>
        void HandleAccountCommand()
        {
            if (!Guid.Empty.Equals(_accountId))
            {
                _navigationService.NavigateToEntity("Account", _accountId);
            }
        }

        public System.Windows.Input.ICommand ContactCommand { get; }
        /// <summary>
        /// Does nothing until a view-mode pass has stored a non-empty contact id.
        /// </summary>
        void HandleContactCommand()
        {
            if (!Guid.Empty.Equals(_contactId))
            {
                _navigationService.NavigateToEntity("ContactPerson", _contactId);
            }
        }

        #endregion

        /// <summary>
        /// Does nothing for this card. The header values are set only by the methods that
        /// OnPrepareProperties calls.
        /// </summary>
        protected override void OnRedrawScreen()
        {
        }

        #region  Private Methods

        /// <summary>
        /// IsRejected is checked first, so a request that is both rejected and completed shows as
        /// lost. The open state is used only when neither flag is set. Each state sets icon, label
        /// and color together.
        /// </summary>
        private void BuildStatus()
        {
            if (CurrentRequest.IsRejected)
            {
                StatusIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.OpportunityLost);
                StatusLabel = Translator.Translate("34948", "lost");
                StatusColor = (Color)Application.Current.Resources["RedMedium"];
                // The rejection date is added after a space only when its text is not blank.
                // Otherwise the label stays as the translated word alone.
                var rejectedDate = CurrentRequest.CurrentStage.RejectedOn.ToString();
                if (!string.IsNullOrWhiteSpace(rejectedDate))
                {
                    StatusLabel += " " + rejectedDate;
                }
                return;
            }

            if (CurrentRequest.IsCompleted)
            {
                StatusIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.OpportunityWon);
                StatusLabel = Translator.Translate("34947", "won");
                StatusColor = (Color)Application.Current.Resources["GreenMedium"];
                return;
            }

            StatusIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.Opportunity);
            StatusLabel = Translator.Translate("21257", "open");
            StatusColor = (Color)Application.Current.Resources["BlueMedium"];
        }

        /// <summary>
        /// The loads run one after another, not in parallel: the employee image starts only after
        /// the account image has been assigned. An empty id or an id of 0 is passed on unchanged.
        /// </summary>
        private async void LoadImages()
        {
            AccountImage = await ImageLoader.LoadAccountImageAsync(_accountId);
            EmployeeImage = await ImageLoader.LoadEmployeeImageAsync(_ownerId);
            ContactImage = await ImageLoader.LoadContactImageAsync(_contactId);
        }

        /// <summary>
        /// The account and contact rows are shown only when their property has a value. The owner
        /// row is shown whenever the ResourceID property exists, even with no value. Account and
        /// owner names go through StripUglyStrings; the contact name is used as given.
        /// </summary>
        private void BuildSpecificFields(RequestProperty<int?> owner, RequestProperty<Guid?> decider, RequestProperty<double?> amount, RequestProperty<Guid?> account, RequestProperty<string> stage)
        {
            if (amount != null)
            {
                if (amount.Value != null && amount.Value.HasValue)
                {
                    Amount = $"{amount.RelatedProperty.RawValue} {amount.Value.Value.ToString("F2")}";
                }
            }
            if (account != null && account.Value != null && account.Value.HasValue)
            {
                AccountVisible = true;
                AccountName = StripUglyStrings(account.BrowserDisplayDescription);
                _accountId = account.Value.Value;
            }
            else
            {
                AccountVisible = false;
            }

            if (owner != null)
            {
                EmployeeVisible = true;
                EmployeeName = StripUglyStrings(owner.BrowserDisplayDescription);
                // Falls back to 0 so that HandleEmployeeCommand skips navigation for an owner with
                // no value.
                _ownerId = owner.Value != null && owner.Value.HasValue ? owner.Value.Value : 0;
            }
            else
            {
                EmployeeVisible = false;
            }

            if (decider != null && decider.Value != null && decider.Value.HasValue)
            {
                ContactVisible = true;
                ContactName = decider.BrowserDisplayDescription;
                _contactId = decider.Value.Value;
            }
            else
            {
                ContactVisible = false;
            }

            // The title bar subtitle changes only for a non-empty stage, and only when a Titlebar
            // exists. Otherwise any earlier subtitle stays.
            if (!string.IsNullOrEmpty(stage?.Value))
            {
                Titlebar?.SetSubTitle(stage.Value);
            }
        }

        /// <summary>
        /// Chooses one of four layouts. With both dates, follow-up goes left and close goes right.
        /// With one date, that date goes left. With none, both flags are cleared. For example,
        /// endDate only sets the left labels to the close date, HasSingleDate true and HasTwoDates
        /// false.
        /// </summary>
        private void BuildDates(DateTime? followUpDate, DateTime? endDate)
        {
            if (followUpDate.HasValue && endDate.HasValue)
            {
                // both dates are available so both are shown in top right corners
                LeftDateLabel = followUpDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.FollowUpDate);
                LeftDateSubLabel = Translator.Translate("13098", "Follow up date");
                RightDateLabel = endDate.Value.ToString("d") ?? "";
                RightDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.EndDate);
                RightDateSubLabel = Translator.Translate("50914", "Close date");
                HasSingleDate = false;
                HasTwoDates = true;
            }
            else if (endDate.HasValue)
            {
                // follow up date doesn't exist so show the close date as single one, top left
                LeftDateLabel = endDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.EndDate);
                LeftDateSubLabel = Translator.Translate("50914", "Close date");
                HasSingleDate = true;
                HasTwoDates = false;
            }
            else if (followUpDate.HasValue)
            {
                // close date doesn't exist so show the follow up date as single one, top left
                LeftDateLabel = followUpDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(GetType(), OpportunityIcons.FollowUpDate);
                LeftDateSubLabel = Translator.Translate("13098", "Follow up date");
                HasSingleDate = true;
                HasTwoDates = false;
            }
            else
            {
                HasSingleDate = false;
                HasTwoDates = false;
            }
        }

        /// <summary>
        /// Trims the input, splits it on the em dash and keeps the text before the first dash. For
        /// example, "Alpha — Beta" gives "Alpha " with its trailing space, because the trim happens
        /// before the split. Input with no dash is returned trimmed.
        /// </summary>
        private string StripUglyStrings(string uglyString)
        {
            var split = uglyString.Trim().Split('—');
            return (split.Length > 0) ? split[0] : string.Empty;
        }

        #endregion
    }
}
