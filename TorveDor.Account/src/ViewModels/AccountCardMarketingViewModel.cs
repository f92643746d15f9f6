/*
 * Fills a read-only marketing card for one account. Each bindable text property holds a formatted
 * value, and most rows have a paired visibility flag that shows or hides them. SetData reads
 * everything from Parameter.Account, either through GetFieldValue lookups by field name or by
 * searching its Properties list for an exact name. It writes the results through the property
 * setters, which raise a change notification only when the value actually differs. OnInitialized
 * runs SetData once and then clears IsLoading, while RefreshData reruns SetData alone, and the
 * nested Field constants supply the names passed to OnPropertyChanged.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.Synergy;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Models;
using TorveDor.Account.Accounts;
using System;
using System.Linq;
using Xamarin.Forms;

namespace TorveDor.Account.ViewModels
{
    /// <summary>
    /// Parameter, Titlebar, IsLoading, AnalyticsScreenName and the OnInitialized and RefreshData
    /// hooks that drive SetData all come from the base type, not from this class.
    /// </summary>
    public class AccountCardMarketingViewModel : BaseAccountCardViewModel, IAccountCardMarketingViewModel
    {
        public AccountCardMarketingViewModel(INavigationService navigationService) : base(navigationService)
        {
            AnalyticsScreenName = "Marketing";
            // The null-conditional call skips setting the title without error when there is no
            // title bar.
            Titlebar?.SetTitle(Translator.Translate("6436", "Marketing"));
        }

        private bool _isSourceVisible;
        public bool IsSourceVisible
        {
            get => _isSourceVisible;
            set
            {
                // Returning early on an equal value stops bindings from being notified when
                // SetData writes the same flag again on a refresh.
                if (_isSourceVisible == value)
                {
                    return;
                }
                _isSourceVisible = value;
                OnPropertyChanged(Field.IsSourceVisible);
            }
        }

        private bool _isSectorVisible;
        public bool IsSectorVisible
        {
            get => _isSectorVisible;
            set
            {
                if (_isSectorVisible == value)
                {
                    return;
                }
                _isSectorVisible = value;
                OnPropertyChanged(Field.IsSectorVisible);
            }
        }

        private bool _isSubSectorVisible;
        public bool IsSubSectorVisible
        {
            get => _isSubSectorVisible;
            set
            {
                if (_isSubSectorVisible == value)
                {
                    return;
                }
                _isSubSectorVisible = value;
                OnPropertyChanged(Field.IsSubSectorVisible);
            }
        }

        private bool _isClassificationVisible;
        public bool IsClassificationVisible
        {
            get => _isClassificationVisible;
            set
            {
                if (_isClassificationVisible == value)
                {
                    return;
                }
                _isClassificationVisible = value;
                OnPropertyChanged(Field.IsClassificationVisible);
            }
        }

        private bool _isRatingVisible;
        public bool IsRatingVisible
        {
            get => _isRatingVisible;
            set
            {
                if (_isRatingVisible == value)
                {
                    return;
                }
                _isRatingVisible = value;
                OnPropertyChanged(Field.IsRatingVisible);
            }
        }

        private bool _isSizeVisible;
        public bool IsSizeVisible
        {
            get => _isSizeVisible;
            set
            {
                if (_isSizeVisible == value)
                {
                    return;
                }
                _isSizeVisible = value;
                OnPropertyChanged(Field.IsSizeVisible);
            }
        }

        private bool _isChamberVisible;
        public bool IsChamberVisible
        {
            get => _isChamberVisible;
            set
            {
                if (_isChamberVisible == value)
                {
                    return;
                }
                _isChamberVisible = value;
                OnPropertyChanged(Field.IsChamberVisible);
            }
        }

        private string _type;
        public string Type
        {
            get => _type;
            set
            {
                // The ordinal comparison treats a change in case alone, such as "a" to "A", as new
                // text and raises a notification, while two nulls compare equal and raise none.
                if (string.Equals(_type, value, StringComparison.Ordinal))
                {
                    return;
                }
                _type = value;
                OnPropertyChanged(Field.Type);
            }
        }

        private string _status;
        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                {
                    return;
                }
                _status = value;
                OnPropertyChanged(Field.Status);
            }
        }

        private string _securityLevel;
        public string SecurityLevel
        {
            get => _securityLevel;
            set
            {
                if (string.Equals(_securityLevel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _securityLevel = value;
                OnPropertyChanged(Field.SecurityLevel);
            }
        }

        private string _source;
        public string Source
        {
            get => _source;
            set
            {
                if (string.Equals(_source, value, StringComparison.Ordinal))
                {
                    return;
                }
                _source = value;
                OnPropertyChanged(Field.Source);
            }
        }

        private string _sector;
        public string Sector
        {
            get => _sector;
            set
            {
                if (string.Equals(_sector, value, StringComparison.Ordinal))
                {
                    return;
                }
                _sector = value;
                OnPropertyChanged(Field.Sector);
            }
        }

        private string _subSector;
        public string SubSector
        {
            get => _subSector;
            set
            {
                if (string.Equals(_subSector, value, StringComparison.Ordinal))
                {
                    return;
                }
                _subSector = value;
                OnPropertyChanged(Field.SubSector);
            }
        }

        private string _size;
        public string Size
        {
            get => _size;
            set
            {
                if (string.Equals(_size, value, StringComparison.Ordinal))
                {
                    return;
                }
                _size = value;
                OnPropertyChanged(Field.Size);
            }
        }

        private string _rating;
        public string Rating
        {
            get => _rating;
            set
            {
                if (string.Equals(_rating, value, StringComparison.Ordinal))
                {
                    return;
                }
                _rating = value;
                OnPropertyChanged(Field.Rating);
            }
        }

        private string _classification;
        public string Classification
        {
            get => _classification;
            set
            {
                if (string.Equals(_classification, value, StringComparison.Ordinal))
                {
                    return;
                }
                _classification = value;
                OnPropertyChanged(Field.Classification);
            }
        }

        private string _chamberNumber;
        public string ChamberNumber
        {
            get => _chamberNumber;
            set
            {
                if (string.Equals(_chamberNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _chamberNumber = value;
                OnPropertyChanged(Field.ChamberNumber);
            }
        }

        /// <summary>
        /// The labels are computed on every read and raise no change notification, so a binding
        /// only sees the text as it was when it last read the property.
        /// </summary>
        public string ClassificationLabel => Translator.Translate("440", "Classification");
        public string RatingLabel => Translator.Translate("263", "Rating");
        public string SizeLabel => Translator.Translate("5810", "Size");
        public string SectorLabel => Translator.Translate("370", "Sector");
        public string SubSectorLabel => Translator.Translate("254", "Subsector");
        public string SourceLabel => Translator.Translate("5809", "Source");
        public string SecurityLevelLabel => Translator.Translate("209", "Security level");
        public string TypeLabel => Translator.Translate("3801", "Type");
        public string StatusLabel => Translator.Translate("4332", "Status");
        public string ChamberNumberLabel => Translator.Translate("1657", "Chamber of commerce number");

        private ImageSource _typeIcon;
        public ImageSource TypeIcon
        {
            get => _typeIcon;
            set
            {
                // This uses object.Equals, which accepts null on either side, so clearing or first
                // setting the icon is handled without a null check.
                if (Equals(_typeIcon, value))
                {
                    return;
                }
                _typeIcon = value;
                OnPropertyChanged(Field.TypeIcon);
            }
        }

        protected override void OnInitialized()
        {
            // SetData runs after base initialization, and IsLoading is cleared only once every row
            // has been filled.
            base.OnInitialized();

            SetData();
            IsLoading = false;
        }

        /// <summary>
        /// Each row is handled on its own, so a missing field hides its row (where it has a flag)
        /// without affecting the others. Values come either from GetFieldValue with an explicit
        /// default or from Properties matched by exact name.
        /// </summary>
        private void SetData()
        {
            // The format gives the description, the translated Since text, a colon and the date as
            // a two-digit day, two-digit month and four-digit year joined by dashes; a day of 5
            // and a month of 3, for example, print as 05-03 followed by the year.
            var typeSince = this.GetFieldValue("TypeSince", (DateTime?)null);
            if (typeSince.HasValue && typeSince.HasValue)
            {
                Type = string.Format("{0} {1} : {2:dd-MM-yyyy}",
                    Parameter.Account.AccountTypeDescription,
                    Translator.Translate("281", "Since"),
                    typeSince);
            }
            else
            {
                // Without a date, only the plain type description is shown.
                Type = Parameter.Account.AccountTypeDescription;
            }

            // The icon is chosen from the account type code, not the description, so it is set
            // whether or not a Type date exists.
            TypeIcon = ImageLoader.DefaultAccountImage(Parameter.Account.AccountTypeCode);

            // Status uses the same format and fallback as Type, but with the status description.
            var statusSince = this.GetFieldValue("StatusSince", (DateTime?)null);
            if (statusSince.HasValue && statusSince.HasValue)
            {
                Status = string.Format("{0} {1} : {2:dd-MM-yyyy}",
                    Parameter.Account.StatusDescription,
                    Translator.Translate("281", "Since"),
                    statusSince);
            }
            else
            {
                Status = Parameter.Account.StatusDescription;
            }

            // The number is printed as its default text. When the field is missing, SecurityLevel
            // is not assigned at all, so it keeps whatever an earlier SetData run left in it.
            var securityLevel = this.GetFieldValue("SecurityLevel", (int?)null);
            if (securityLevel.HasValue && securityLevel.HasValue)
            {
                SecurityLevel = string.Format("{0}", securityLevel.Value);
            }

            // The property is matched by calvetro, case-sensitive name. It must be a string-typed
            // property; any other type hides the row.
            var sourceProperty = Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("Source"));
            if (sourceProperty != null && sourceProperty is AccountProperty<string>)
            {
                var ap = sourceProperty as AccountProperty<string>;
                // String concatenation treats a null Value or description as empty; for example, a
                // null Value with description Fair gives " - Fair".
                Source = ap.Value + " - " + ap.BrowserDisplayDescription;
                IsSourceVisible = true;
            }
            else
            {
                IsSourceVisible = false;
            }

            // Only null hides this row; an empty string still shows it, with empty text.
            var chamberNumber = this.GetFieldValue<string>("ChamberofCommerceNumber", null);
            if (chamberNumber != null)
            {
                ChamberNumber = chamberNumber;
                IsChamberVisible = true;
            }
            else
            {
                IsChamberVisible = false;
            }

            // Unlike Source, a property that exists but is not string-typed leaves both Sector and
            // IsSectorVisible untouched, so the row keeps its earlier state; only a missing
            // property hides it.
            var sectorProperty = Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("SectorCode"));
            if (sectorProperty != null)
            {
                var ap = sectorProperty as AccountProperty<string>;
                if (ap != null)
                {
                    // The description is read through the base property reference, which points to
                    // the same object as ap.
                    Sector = ap.Value + " - " + sectorProperty.BrowserDisplayDescription;
                    IsSectorVisible = true;
                }
            }
            else
            {
                IsSectorVisible = false;
            }

            var subSector = this.GetFieldValue<string>("SubSector", null);
            // The description defaults to empty, so a code of 12 with no description shows "12 -
            // ".
            var subSectorDescription = this.GetFieldValue<string>("SubSectorDescription", "");
            // Visibility depends on the code alone, not on the description.
            if (subSector != null)
            {
                SubSector = subSector + " - " + subSectorDescription;
                IsSubSectorVisible = true;
            }
            else
            {
                IsSubSectorVisible = false;
            }

            // The description field itself is the row text, with no code in front of it.
            var classification = this.GetFieldValue<string>("ClassificationDescription", null);
            if (classification != null)
            {
                Classification = classification;
                IsClassificationVisible = true;
            }
            else
            {
                IsClassificationVisible = false;
            }

            // Rating is shown exactly as read, with no code-and-description pairing; the row is
            // hidden only when the field is null.
            var rating = this.GetFieldValue<string>("Rating", null);
            if (rating != null)
            {
                Rating = rating;
                IsRatingVisible = true;
            }
            else
            {
                IsRatingVisible = false;
            }

            // Company size follows the same rule as source: an calvetro property name and a string
            // type are required, and the output is "value - description".
            var sizeProperty = Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("CompanySize"));
            if (sizeProperty != null && sizeProperty is AccountProperty<string>)
            {
                var ap = sizeProperty as AccountProperty<string>;
                Size = ap.Value + " - " + ap.BrowserDisplayDescription;
                IsSizeVisible = true;
            }
            else
            {
                IsSizeVisible = false;
            }
        }

        /// <summary>
        /// A refresh rebuilds every row through the same setters, so only values that changed send
        /// notifications, and IsLoading is left as it is.
        /// </summary>
        protected override void RefreshData()
        {
            SetData();
        }

        /// <summary>
        /// Names of the bound properties, as their change notifications give them.
        /// </summary>
        private static class Field
        {
            /// <summary>
            /// Each constant must equal its property name exactly, because bindings match
            /// notifications by that name; a mismatch leaves the view showing stale values.
            /// </summary>
            public const string ChamberNumber = "ChamberNumber";
            public const string Classification = "Classification";
            public const string IsChamberVisible = "IsChamberVisible";
            public const string IsClassificationVisible = "IsClassificationVisible";
            public const string IsRatingVisible = "IsRatingVisible";
            public const string IsSectorVisible = "IsSectorVisible";
            public const string IsSizeVisible = "IsSizeVisible";
            public const string IsSourceVisible = "IsSourceVisible";
            public const string IsSubSectorVisible = "IsSubSectorVisible";
            public const string Rating = "Rating";
            public const string Sector = "Sector";
            public const string SecurityLevel = "SecurityLevel";
            public const string Size = "Size";
            public const string Source = "Source";
            public const string Status = "Status";
            public const string SubSector = "SubSector";
            public const string Type = "Type";
            public const string TypeIcon = "TypeIcon";
        }
    }
}
