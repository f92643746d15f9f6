/*
 * Backs a relations card for one account, showing its account manager, reseller, parent and cost
 * center. SetData looks up each relation in Parameter.Account.Properties by exact name and
 * expected property type, fills a display string, and decides visibility from whether the
 * underlying value is set. Three tap commands repeat the same lookup at tap time; when a value
 * exists, they send an analytics event and navigate to the related Account or Resource entity.
 * OnInitialized runs SetData and then clears IsLoading, and RefreshData reruns SetData.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using CyveTix.Synergy;
using CyveTix.Synergy.Models;
using TorveDor.Account.Accounts;
using System.Linq;
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorveDor.Account.ViewModels
{
    public class AccountCardRelationsViewModel : BaseAccountCardViewModel, IAccountCardRelationsViewModel
    {
        public AccountCardRelationsViewModel(INavigationService navigationService) : base(navigationService)
        {
            AnalyticsScreenName = "Relations";
            Titlebar?.SetTitle(Translator.Translate("8749", "Relations"));
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            SetData();
            IsLoading = false;
        }

        /// <summary>
        /// Because the property is expression-bodied, each read asks SvgIconLoader for the stream
        /// again.
        /// </summary>
        public Stream ChevronIcon => SvgIconLoader.GetStream(CoreIcons.ChevronRight);
        public string AccountManagerLabel => Translator.Translate("7351", "Account manager");
        public string ResellerLabel => Translator.Translate("24870", "Reseller");
        public string ParentLabel => Translator.Translate("275", "Parent");
        public string CostCenterLabel => Translator.Translate("8494", "Cost Center");

        private bool _accountManagerIsVisible;
        public bool AccountManagerIsVisible
        {
            get => _accountManagerIsVisible;
            set
            {
                // Returning early on an unchanged flag stops repeated SetData runs from notifying
                // bindings.
                if (_accountManagerIsVisible == value)
                {
                    return;
                }
                _accountManagerIsVisible = value;
                OnPropertyChanged(Field.AccountManagerIsVisible);
            }
        }

        private bool _resellerIsVisible;
        public bool ResellerIsVisible
        {
            get => _resellerIsVisible;
            set
            {
                if (_resellerIsVisible == value)
                {
                    return;
                }
                _resellerIsVisible = value;
                OnPropertyChanged(Field.ResellerIsVisible);
            }
        }

        private bool _parentIsVisible;
        public bool ParentIsVisible
        {
            get => _parentIsVisible;
            set
            {
                if (_parentIsVisible == value)
                {
                    return;
                }
                _parentIsVisible = value;
                OnPropertyChanged(Field.ParentIsVisible);
            }
        }

        private bool _costCenterIsVisible;
        public bool CostCenterIsVisible
        {
            get => _costCenterIsVisible;
            set
            {
                if (_costCenterIsVisible == value)
                {
                    return;
                }
                _costCenterIsVisible = value;
                OnPropertyChanged(Field.CostCenterIsVisible);
            }
        }

        private string _parent;
        public string Parent
        {
            get => _parent;
            set
            {
                // The comparison is ordinal, so a change in case alone counts as new text.
                if (string.Equals(_parent, value, StringComparison.Ordinal))
                {
                    return;
                }
                _parent = value;
                OnPropertyChanged(Field.Parent);
            }
        }

        private string _accountManager;
        public string AccountManager
        {
            get => _accountManager;
            set
            {
                if (string.Equals(_accountManager, value, StringComparison.Ordinal))
                {
                    return;
                }
                _accountManager = value;
                OnPropertyChanged(Field.AccountManager);
            }
        }

        private string _reseller;
        public string Reseller
        {
            get => _reseller;
            set
            {
                if (string.Equals(_reseller, value, StringComparison.Ordinal))
                {
                    return;
                }
                _reseller = value;
                OnPropertyChanged(Field.Reseller);
            }
        }

        private string _costCenter;
        public string CostCenter
        {
            get => _costCenter;
            set
            {
                if (string.Equals(_costCenter, value, StringComparison.Ordinal))
                {
                    return;
                }
                _costCenter = value;
                OnPropertyChanged(Field.CostCenter);
            }
        }

        /// <summary>
        /// These are expression-bodied, so every read builds a new Command. Each one wraps a
        /// handler that looks up the account property afresh when tapped, rather than using the
        /// cached display text.
        /// </summary>
        public ICommand ResellerTapped => new Command(HandleResellerTapped);
        public ICommand AccountManagerTapped => new Command(HandleAccountManagerTapped);
        public ICommand ParentTapped => new Command(HandleParentTapped);

        /// <summary>
        /// Navigation happens only when Parent is an AccountProperty&lt;Guid?&gt; with a non-null
        /// value; any other type, or a null value, makes the tap do nothing. The analytics event is
        /// sent just before navigating, so it counts only taps that actually navigate.
        /// </summary>
        private void HandleParentTapped(object obj)
        {
            var property = Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("Parent"));
            if (property != null)
            {
                var ap = property as AccountProperty<Guid?>;
                if (ap != null)
                {
                    if (ap.Value != null)
                    {
                        AnalyticsCore.SendEvent(AnalyticsScreenName, "ParentTapped");
                        _navigationService.NavigateToEntity("Account", ap.Value);
                    }
                }
            }
        }

        /// <summary>
        /// This follows the same steps as the parent tap, but for the ResellerID property, and it
        /// also opens an Account.
        /// </summary>
        private void HandleResellerTapped(object obj)
        {
            var property = Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("ResellerID"));
            if (property != null)
            {
                var ap = property as AccountProperty<Guid?>;
                if (ap != null)
                {
                    if (ap.Value != null)
                    {
                        AnalyticsCore.SendEvent(AnalyticsScreenName, "ResellerTapped");
                        _navigationService.NavigateToEntity("Account", ap.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Account managers are keyed by an int? and open a Resource entity instead of an Account,
        /// so the property type expected here must match the one SetData uses.
        /// </summary>
        private void HandleAccountManagerTapped(object obj)
        {
            var property = Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("AccountManagerID"));
            if (property != null)
            {
                var ap = property as AccountProperty<int?>;
                if (ap != null)
                {
                    if (ap.Value != null)
                    {
                        AnalyticsCore.SendEvent(AnalyticsScreenName, "AccountManagerTapped");
                        _navigationService.NavigateToEntity("Resource", ap.Value);
                    }
                }
            }
        }

        private void SetData()
        {
            // Three flags are reset first, so a refresh hides any of those rows whose property has
            // since gone or changed type. CostCenterIsVisible changes only when a string
            // ManagersCostCenter property is found.
            AccountManagerIsVisible = false;
            ResellerIsVisible = false;
            ParentIsVisible = false;

            var property = Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("AccountManagerID"));
            if (property != null)
            {
                var ap = property as AccountProperty<int?>;
                if (ap != null)
                {
                    // A Value of 42 with description Sales gives "42 - Sales". A null Value still
                    // fills the text, as " - Sales", but the row stays hidden.
                    AccountManager = string.Format("{0} - {1}", ap.Value, ap.BrowserDisplayDescription);
                    AccountManagerIsVisible = ap.Value != null;
                }
            }

            property = Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("ResellerID"));
            if (property != null)
            {
                var ap = property as AccountProperty<Guid?>;
                if (ap != null)
                {
                    // Only the description is shown, defaulting to empty; visibility depends on
                    // the Guid value, not on the text.
                    Reseller = ap.BrowserDisplayDescription ?? "";
                    ResellerIsVisible = ap.Value != null;
                }
            }

            property = Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("Parent"));
            if (property != null)
            {
                var ap = property as AccountProperty<Guid?>;
                if (ap != null)
                {
                    // The description is read through the base reference, which points to the same
                    // object as ap.
                    Parent = property.BrowserDisplayDescription ?? "";
                    ParentIsVisible = ap.Value != null;
                }
            }

            property = Parameter.Account.Properties.FirstOrDefault(p => p.Name.Equals("ManagersCostCenter"));
            if (property != null)
            {
                var ap = property as AccountProperty<string>;
                if (ap != null)
                {
                    // Code and description are joined by a single space, so code 100 with
                    // description Sales gives "100 Sales". The row is hidden when the code is null
                    // or empty, whatever the description.
                    CostCenter = ap.Value + " " + ap.BrowserDisplayDescription;
                    CostCenterIsVisible = !String.IsNullOrEmpty(ap.Value);
                }
            }
        }

        /// <summary>
        /// A refresh reruns the full lookup without touching IsLoading.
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
            /// Each constant must match its property name exactly for bindings to pick up the
            /// notifications.
            /// </summary>
            public const string AccountManager = "AccountManager";
            public const string AccountManagerIsVisible = "AccountManagerIsVisible";
            public const string CostCenter = "CostCenter";
            public const string CostCenterIsVisible = "CostCenterIsVisible";
            public const string Parent = "Parent";
            public const string ParentIsVisible = "ParentIsVisible";
            public const string Reseller = "Reseller";
            public const string ResellerIsVisible = "ResellerIsVisible";
        }
    }
}
