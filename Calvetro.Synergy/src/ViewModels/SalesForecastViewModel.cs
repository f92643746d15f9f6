/*
 * Backs a read-only sales forecast card and its edit form, built from a list of request
 * properties. OnPrepareProperties scans that list and picks out eight known fields by name. In
 * edit mode it only moves them to the front of the returned list. In view mode it passes them to
 * BuildSpecificFields, BuildStatus, BuildDates and LoadImages, which fill the bindable properties
 * the card shows. BuildSpecificFields also stores the owner, account and contact ids that the
 * three navigation commands use later, so those commands do nothing until a view-mode preparation
 * has set a non-default id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Calvetro.Synergy.Constants;
using Calvetro.Synergy.Resources;

namespace Calvetro.Synergy.ViewModels
{
    public class SalesForecastViewModel : BaseRequestViewModel, ISalesForecastViewModel 
    {

        #region BINDABLE PROPERTIES

        /// <summary>
        /// Read through SvgIconLoader on every access and not cached in a field, unlike the date
        /// icons below.
        /// </summary>
        public Stream ChevronIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);

        /// <summary>
        /// Passes the runtime type along with the icon key, which ChevronIcon's lookup does not.
        /// </summary>
        public Stream PriceIcon => SvgIconLoader.GetStream(this.GetType(), SynergyIcons.Pricetag);

        private string _rightDateSubLabel;
        public string RightDateSubLabel
        {
            get => _rightDateSubLabel;
            set
            {
                // Every bindable setter follows this pattern: it returns early on an equal value,
                // so a binding is only notified on a real change; strings compare ordinally and
                // case-sensitively.
                if (string.Equals(_rightDateSubLabel, value, StringComparison.Ordinal)) return;
                _rightDateSubLabel = value;
                OnPropertyChanged(nameof(RightDateSubLabel));
            }
        }

        private Stream _rightDateIcon;
        public Stream RightDateIcon
        {
            get => _rightDateIcon;
            set
            {
                // Stream does not override Equals, so this compares references and any new stream
                // instance raises a notification.
                if (Equals(_rightDateIcon, value)) return;
                _rightDateIcon = value;
                OnPropertyChanged(nameof(RightDateIcon));
            }
        }

        private string _rightDateLabel;
        public string RightDateLabel
        {
            get => _rightDateLabel;
            set
            {
                if (string.Equals(_rightDateLabel, value, StringComparison.Ordinal)) return;
                _rightDateLabel = value;
                OnPropertyChanged(nameof(RightDateLabel));
            }
        }

        /// <summary>
        /// Set only together with HasSingleDate, by BuildDates or by edit-mode preparation; in each
        /// of those paths at most one of the two ends up true.
        /// </summary>
        private bool _hasTwoDates;
        public bool HasTwoDates
        {
            get => _hasTwoDates;
            set
            {
                if (_hasTwoDates == value) return;
                _hasTwoDates = value;
                OnPropertyChanged(nameof(HasTwoDates));
            }
        }

        private bool _hasSingleDate;
        public bool HasSingleDate
        {
            get => _hasSingleDate;
            set
            {
                if (_hasSingleDate == value) return;
                _hasSingleDate = value;
                OnPropertyChanged(nameof(HasSingleDate));
            }
        }

        private string _leftDateSubLabel;
        public string LeftDateSubLabel
        {
            get => _leftDateSubLabel;
            set
            {
                if (string.Equals(_leftDateSubLabel, value, StringComparison.Ordinal)) return;
                _leftDateSubLabel = value;
                OnPropertyChanged(nameof(LeftDateSubLabel));
            }
        }

        private Stream _leftDateIcon;
        public Stream LeftDateIcon
        {
            get => _leftDateIcon;
            set
            {
                if (Equals(_leftDateIcon, value)) return;
                _leftDateIcon = value;
                OnPropertyChanged(nameof(LeftDateIcon));
            }
        }

        private string _leftDateLabel;
        public string LeftDateLabel
        {
            get => _leftDateLabel;
            set
            {
                if (string.Equals(_leftDateLabel, value, StringComparison.Ordinal)) return;
                _leftDateLabel = value;
                OnPropertyChanged(nameof(LeftDateLabel));
            }
        }

        /// <summary>
        /// True only when BuildSpecificFields finds an account property that has a value.
        /// </summary>
        private bool _accountVisible;
        public bool AccountVisible
        {
            get => _accountVisible;
            set
            {
                if (_accountVisible == value) return;
                _accountVisible = value;
                OnPropertyChanged(nameof(AccountVisible));
            }
        }

        private string _accountName;
        public string AccountName
        {
            get => _accountName;
            set
            {
                if (string.Equals(_accountName, value, StringComparison.Ordinal)) return;
                _accountName = value;
                OnPropertyChanged(nameof(AccountName));
            }
        }

        /// <summary>
        /// Translated again on each read rather than stored.
        /// </summary>
        public string AccountSubTitle => Translator.Translate("8", "Account");

        private bool _employeeVisible;
        public bool EmployeeVisible
        {
            get => _employeeVisible;
            set
            {
                if (_employeeVisible == value) return;
                _employeeVisible = value;
                OnPropertyChanged(nameof(EmployeeVisible));
            }
        }


        private string _employeeName;
        public string EmployeeName
        {
            get => _employeeName;
            set
            {
                if (string.Equals(_employeeName, value, StringComparison.Ordinal)) return;
                _employeeName = value;
                OnPropertyChanged(nameof(EmployeeName));
            }
        }

        public string EmployeeSubTitle => Translator.Translate("398", "Owner");
        
        /// <summary>
        /// Left at its previous value when the forecast has no amount, because BuildSpecificFields
        /// only assigns it when a value exists.
        /// </summary>
        private string _amount;
        public string Amount
        {
            get => _amount;
            set
            {
                if (string.Equals(_amount, value, StringComparison.Ordinal)) return;
                _amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }

        public ICommand EmployeeCommand { get; }

        public string MoreLabel => Translator.Translate("4637", "Info");
        
        public string AmountLabel => Translator.Translate("34821", "Planned Amount");

        private bool _contactVisible;
        public bool ContactVisible
        {
            get => _contactVisible;
            set
            {
                if (_contactVisible == value) return;
                _contactVisible = value;
                OnPropertyChanged(nameof(ContactVisible));
            }
        }

        private string _contactName;
        public string ContactName
        {
            get => _contactName;
            set
            {
                if (string.Equals(_contactName, value, StringComparison.Ordinal)) return;
                _contactName = value;
                OnPropertyChanged(nameof(ContactName));
            }
        }

        public string ContactSubTitle => Translator.Translate("8403", "Contact");

        /// <summary>
        /// The field name differs from the property; StatusLabel is the only accessor and
        /// BuildStatus is its only writer here.
        /// </summary>
        private string _status;
        public string StatusLabel
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal)) return;
                _status = value;
                OnPropertyChanged(nameof(StatusLabel));
            }
        }

        /// <summary>
        /// Xamarin.Forms Color is a struct, so == compares the colour components, not references.
        /// </summary>
        private Color _statusColor;
        public Color StatusColor
        {
            get => _statusColor;
            set
            {
                if (_statusColor == value) return;
                _statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
            }
        }


        public ICommand AccountCommand { get; }

        private ImageSource _employeeImage;
        public ImageSource EmployeeImage
        {
            get => _employeeImage;
            set
            {
                if (Equals(_employeeImage, value)) return;
                _employeeImage = value;
                OnPropertyChanged(nameof(EmployeeImage));
            }
        }

        private ImageSource _contactImage;
        public ImageSource ContactImage
        {
            get => _contactImage;
            set
            {
                if (Equals(_contactImage, value)) return;
                _contactImage = value;
                OnPropertyChanged(nameof(ContactImage));
            }
        }

        private ImageSource _accountImage;
        public ImageSource AccountImage
        {
            get => _accountImage;
            set
            {
                if (Equals(_accountImage, value)) return;
                _accountImage = value;
                OnPropertyChanged(nameof(AccountImage));
            }
        }
        
        public ICommand ContactCommand { get; }

        /// <summary>
        /// Set only in view mode, to 30 units per generic field that is kept; for example, four
        /// kept fields give 120.
        /// </summary>
        private double _fieldsHeight;
        public double FieldsHeight
        {
            get => _fieldsHeight;
            set
            {
                if (_fieldsHeight == value) return;
                _fieldsHeight = value;
                OnPropertyChanged(nameof(FieldsHeight));
            }
        }

        #endregion  BINDABLE PROPERTIES

        #region Constructor, destructor, lifecycle handling
        
        /// <summary>
        /// The three commands are created once here and stay the same instances for the view
        /// model's lifetime; their handlers read ids that OnPrepareProperties fills in later.
        /// </summary>
        public SalesForecastViewModel(INavigationService navigationService, IRequestRepository requestRepository, IBinaryDataSource binaryDataSource, IMediaHandler mediaHandler) :
            base(navigationService, requestRepository, mediaHandler)
        {
            AnalyticsScreenName = "SalesForecastCard";
            
            EmployeeCommand = new Command(HandleEmployeeCommand);
            AccountCommand = new Command(HandleAccountCommand);
            ContactCommand = new Command(HandleContactCommand);
        }

        protected override void OnInitialized()
        {
            // The base initialization runs first, then the edit button is added only in view mode;
            // if there is no title bar, the null-conditional call skips it.
            base.OnInitialized();
            
            // only show edit button in view mode
            if(Mode == CardMode.View) Titlebar?.AddRightButton(EditButton);
        }
        
        #endregion Constructor, destructor, lifecycle handling

        #region IRequestCardViewModel members

        /// <summary>
        /// Splits the incoming properties into eight known fields, matched by exact name, and a
        /// list of the remaining generic fields. Edit mode returns the known fields in front of the
        /// generic ones. View mode returns only the generic list and shows the known fields through
        /// dedicated bindable properties.
        /// </summary>
        protected override List<IRequestProperty> OnPrepareProperties(List<IRequestProperty> properties)
        {
            var filteredProperties = new List<IRequestProperty>();

            RequestProperty<int?> owner = null;
            RequestProperty<Guid?> account = null;
            RequestProperty<Guid?> contact = null;
            RequestProperty<double?> value = null;
            RequestProperty<DateTime?> followUp = null;
            RequestProperty<DateTime?> closeDate = null;
            RequestProperty<string> stage = null;
            RequestProperty<string> description = null;

            // Because of the else-if chain, each property fills at most one slot; a later property
            // with the same name replaces an earlier one. If the "as" cast fails because the type
            // is wrong, the slot becomes null.
            foreach (var property in properties)
            {
                // Description is picked out only when editing; in view mode it falls through to
                // the generic branch and is kept only if it is not empty.
                if (Mode == CardMode.Edit && "Description".Equals(property.Name))
                {
                    description = property as RequestProperty<string>;
                }
                else if ("ResourceID".Equals(property.Name))
                {
                    owner = property as RequestProperty<int?>;
                }
                else if ("Amount".Equals(property.Name))
                {
                    value = property as RequestProperty<double?>;
                }
                else if ("AccountID".Equals(property.Name))
                {
                    account = property as RequestProperty<Guid?>;
                }
                else if ("AccountContactID".Equals(property.Name))
                {
                    contact = property as RequestProperty<Guid?>;
                }
                else if ("FollowUpDate".Equals(property.Name))
                {
                    followUp = property as RequestProperty<DateTime?>;
                }
                else if ("EndDate".Equals(property.Name))
                {
                    closeDate = property as RequestProperty<DateTime?>;
                }
                else if ("OpportunityStage".Equals(property.Name))
                {
                    stage = property as RequestProperty<string>;
                }
                else if (Mode == CardMode.Edit || !property.IsEmpty())
                {
                    // add unspecific fields
                    filteredProperties.Add(property);
                }
            }

            // Empty generic properties are kept in edit mode so they stay editable; view mode has
            // already dropped them in the loop above.
            if (Mode == CardMode.Edit)
            {
                // for editing we use adding field in a certain order using insert so the specific should be added in reverse order to maintain aforementioned order
                if (contact != null) filteredProperties.Insert(0, contact);
                // Each Insert at index 0 pushes earlier inserts down. The final order is
                // description, follow-up date, close date, stage, owner, amount, account, contact,
                // and then the generic fields. Any slot that is null is simply left out.
                if (account != null) filteredProperties.Insert(0, account);
                if (value != null) filteredProperties.Insert(0, value);
                if (owner != null) filteredProperties.Insert(0, owner);
                if (stage != null) filteredProperties.Insert(0, stage);
                if (closeDate != null) filteredProperties.Insert(0, closeDate);
                if (followUp != null) filteredProperties.Insert(0, followUp);
                if (description != null) filteredProperties.Insert(0, description);
                
                // Aside from this we don't do anything with the specific properties when editing
                HasSingleDate = true;
                // Edit mode sets the date flags directly and skips BuildDates, so the date labels
                // keep whatever an earlier view-mode pass set.
                HasTwoDates = false;

                return filteredProperties;
            }
            
            // The contact property is passed second, into the parameter BuildSpecificFields calls
            // decider. This call must come before LoadImages, because it sets the ids that
            // LoadImages reads.
            BuildSpecificFields(owner, contact, value, account, stage);

            BuildStatus();

            // A missing date property gives a null date here, so BuildDates handles it the same
            // way as a property with no value.
            BuildDates(followUp?.Value, closeDate?.Value);
            
            // Not awaited, so the method returns the list before the images arrive; the image
            // properties then notify the bindings one at a time.
            LoadImages();

            // Counts only the generic fields, because the specific ones have been moved out of the
            // list.
            FieldsHeight = filteredProperties.Count * 30;

            return filteredProperties;
        }
        
        /// <inheritdoc />
        protected override void OnRedrawScreen()
        {
            // overrides the base implementation, because for the SalesForecastViewModel we want a different layout
        }
        
        /// <summary>
        /// The three loads run one after another, and each property is assigned as soon as its
        /// image loads. The ids are whatever BuildSpecificFields last stored, or their defaults if
        /// it never set them.
        /// </summary>
        private async void LoadImages()
        {
            AccountImage = await ImageLoader.LoadAccountImageAsync(_accountId, "");
            EmployeeImage = await ImageLoader.LoadEmployeeImageAsync(_ownerId);
            ContactImage = await ImageLoader.LoadContactImageAsync(_contactId);
        }

        /// <summary>
        /// Stays 0 when there is no owner value; HandleEmployeeCommand treats 0 or less as "no
        /// owner" and does not navigate.
        /// </summary>
        private int _ownerId;
        /// <summary>
        /// Sets the visibility, display name and id for owner, account and contact, plus the amount
        /// text and the title bar subtitle. A visibility flag is cleared when its property is
        /// missing, but the name and id keep their earlier values.
        /// </summary>
        private void  BuildSpecificFields(RequestProperty<int?> owner, RequestProperty<Guid?> decider, RequestProperty<double?> amount, RequestProperty<Guid?> account, RequestProperty<string> stage)
        {
            // double fields
            if (amount != null && amount.Value.HasValue)
            {
                // Puts the related property's raw value in front of the amount, with the amount
                // formatted to two decimals in the current culture; for example, a raw value "X"
                // and 1234.5 give "X 1234.50".
                Amount = $"{amount.RelatedProperty.RawValue} {amount.Value.Value.ToString("F2")}";
            }
            

            // string fields
            if (account != null && account.Value.HasValue)
            {
                AccountVisible = true;
                AccountName = StripUglyStrings(account.BrowserDisplayDescription);
                _accountId = account.Value.Value;
            }
            else
            {
                AccountVisible = false;
            }

            // Unlike account and contact, the owner is shown whenever the property exists, even
            // without a value; in that case the id becomes 0 and navigation is disabled.
            if (owner != null)
            {
                EmployeeVisible = true;
                EmployeeName = StripUglyStrings(owner.BrowserDisplayDescription);
                _ownerId = owner.Value.HasValue ? owner.Value.Value : 0;
            }
            else
            {
                EmployeeVisible = false;
            }

            if (decider != null && decider.Value.HasValue)
            {
                ContactVisible = true;
                // The contact name is shown as given, without the em-dash stripping used for
                // account and owner.
                ContactName = decider.BrowserDisplayDescription;
                _contactId = decider.Value.Value;
            }
            else
            {
                ContactVisible = false;
            }
            
            // subtitle
            if (!string.IsNullOrEmpty(stage?.Value))
                Titlebar?.SetSubTitle(stage.Value);
        }

        /// <summary>
        /// Guid.Empty until an account with a value is seen; HandleAccountCommand ignores
        /// Guid.Empty.
        /// </summary>
        private Guid _accountId;
        /// <summary>
        /// Guid.Empty until a contact with a value is seen; HandleContactCommand ignores
        /// Guid.Empty.
        /// </summary>
        private Guid _contactId;

        /// <summary>
        /// Builds the dates part of the card.
        /// </summary>
        private void BuildDates(DateTime? followUpDate, DateTime? endDate)
        {
            // With both dates, the follow-up date goes on the left and the close date on the
            // right. With only one date, that date goes on the left with its own icon and label,
            // and only the single-date layout is on. With neither, both layouts are off and the
            // old labels stay in place.
            if (followUpDate.HasValue && endDate.HasValue)
            {
                // "d" is the short date pattern of the current culture, so the text depends on the
                // device locale.
                LeftDateLabel = followUpDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(this.GetType(), SynergyIcons.FollowUpDate);
                LeftDateSubLabel = Translator.Translate("13098", "Follow up date");
                
                RightDateLabel = endDate.Value.ToString("d") ?? "";
                RightDateIcon = SvgIconLoader.GetStream(this.GetType(), SynergyIcons.EndDate);
                RightDateSubLabel = Translator.Translate("50914", "Close date");

                HasSingleDate = false;
                HasTwoDates = true;
            }
            else if (endDate != null)
            {
                LeftDateLabel = endDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(this.GetType(), SynergyIcons.EndDate);
                LeftDateSubLabel = Translator.Translate("50914", "Close date");

                HasSingleDate = true;
                HasTwoDates = false;
            }
            else if (followUpDate != null)
            {
                LeftDateLabel = followUpDate.Value.ToString("d") ?? "";
                LeftDateIcon = SvgIconLoader.GetStream(this.GetType(), SynergyIcons.FollowUpDate);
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

        private void BuildStatus()
        {
            // Rejection is checked first, so a request that is both rejected and completed is
            // shown as lost. The resource keys must exist in the application resources as Color
            // values, or the lookup or cast fails.
            if (CurrentRequest.IsRejected)
            {
                StatusLabel = Translator.Translate("34948", "lost");
                StatusColor = (Color)Application.Current.Resources["RedMedium"];

                // The rejection text is added after the translated word, separated by a space; if
                // its text form is empty or whitespace, the label stays plain.
                string rejectedOn = CurrentRequest.CurrentStage.RejectedOn.ToString();
                if (!string.IsNullOrWhiteSpace(rejectedOn))
                {
                    StatusLabel += $" {rejectedOn}";
                }
            }
            else if (CurrentRequest.IsCompleted)
            {
                StatusLabel = Translator.Translate("34947", "won");
                StatusColor = (Color)Application.Current.Resources["GreenMedium"];
            }
            else
            {
                StatusLabel = Translator.Translate("21257", "open");
                StatusColor = (Color)Application.Current.Resources["OrangeMedium"];
            }
        }

        #endregion  IRequestCardViewModel members

        #region Command/Event handlers

        private void HandleEmployeeCommand()
        {
            // An id of 0 or less means no owner was loaded, so the call returns without
            // navigating.
            if (_ownerId <= 0)
                return;
            _navigationService.NavigateToEntity("Resource", _ownerId);
        }

        private void HandleAccountCommand()
        {
            // A default Guid means no account was loaded, so the call returns without navigating.
            if (Guid.Empty.Equals(_accountId))
                return;
            _navigationService.NavigateToEntity("Account", _accountId);
        }

        private void HandleContactCommand()
        {
            // A default Guid means no contact was loaded, so the call returns without navigating.
            if (Guid.Empty.Equals(_contactId))
                return;
            _navigationService.NavigateToEntity("ContactPerson", _contactId);
        }
        
        #endregion Command/Event handlers

        #region Utility

        private string StripUglyStrings(string uglyString)
        {
            // Trims the whole string, then keeps the text before the first em dash; only the outer
            // ends are trimmed, so "North — East" becomes "North " with a trailing space, and a
            // string without an em dash comes back trimmed and otherwise unchanged.
            var split = uglyString.Trim().Split('—');
            return split.Length > 0 ? split[0] : string.Empty;
        }

        #endregion Utility
    }
}
