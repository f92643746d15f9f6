/*
 * Builds an editable list of cell models from an account's properties and lets the user save,
 * cancel, filter the fields by caption, widen a single section to all editable fields, or delete
 * the account. The constructor sets up the buttons, the map of section names to field names and
 * the search overlay. OnInitialized reads Parameter, so Parameter must be set before it runs; it
 * calls GetData, which fills _allFields and copies it into VisibleFields. A search rebuilds
 * VisibleFields from _allFields, and the More command clears the section and calls GetData again.
 * Save and delete send the account's properties through the repository, broadcast a message and
 * pop pages off navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Account.Accounts;
using TorveDor.Account.Models;
using TorveDor.Account.Repositories;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace TorveDor.Account.ViewModels
{
    public class EditAccountDetailsViewModel : BaseViewModel, IEditAccountDetailsViewModel
    {
        /// <summary>
        /// Property names left out only when no section is chosen.
        /// </summary>
        private List<string> _ignoreFields;
        /// <summary>
        /// Maps a section identifier to its property names. The list order becomes the cell order
        /// inside that section, and the union of all lists marks the fields that the "Other"
        /// section excludes. The free-fields list is empty because free fields are matched by name
        /// instead.
        /// </summary>
        private Dictionary<string, List<string>> _fieldsPerSection;
        private IAccountRepository _repository;
        private readonly INavigationService _navigationService;
        private readonly IApplicationInfo _applicationInfo;

        /// <summary>
        /// Every cell built by the last GetData call; searches filter from this list, so clearing
        /// the search restores the full set.
        /// </summary>
        private List<BaseEntityCellModel> _allFields { get; set; } = new List<BaseEntityCellModel>();
        /// <summary>
        /// The collection the view shows. It is cleared and refilled rather than replaced, so the
        /// bound view keeps the same instance.
        /// </summary>
        private ObservableRangeCollection<BaseEntityCellModel> _visibleFields { get; set; } = new ObservableRangeCollection<BaseEntityCellModel>();

        public EditAccountDetailsViewModel(IAccountRepository repository, INavigationService navigationService, IApplicationInfo applicationInfo)
        {
            AnalyticsScreenName = "EditAccountDetails";

            // SaveCommand builds a new Command on each get, so this button holds its own instance.
            SaveButton = new IconLabelButtonViewModel(
                SvgIconLoader.GetStream(CoreIcons.OK),
                Translator.Translate("24522", "Save"))
            { Command = SaveCommand };


            CancelButton = new IconLabelButtonViewModel(
                SvgIconLoader.GetStream(CoreIcons.Cancel),
                Translator.Translate("1021", "Cancel"))
            { Command = CancelCommand };

            IsNavigationBarVisible = false;

            Titlebar = new TitlebarViewModel(Translator.Translate("25319", "Edit"), true);
            Titlebar.AddRightButton(SaveButton);

            _repository = repository;
            _navigationService = navigationService;
            _applicationInfo = applicationInfo;

            _fieldsPerSection = new Dictionary<string, List<string>>
            {
                { "AccountCardMarketing", new List<string> { "CustomerStatus", "SecurityLevel", "Source", "ChamberofCommerceNumber", "SectorCode", "SubSector", "ClassificationID", "Rating" } },
                { "AccountCardFinance", new List<string> { "CompanyCode", "DebtorCode", "CreditorCode", "CreditLine", "PaymentCondition", "CreditorAccount", "OffsetLedgerAccount", "BankAccount" } },
                { "AccountCardRelations", new List<string> { "Parent", "ResellerID", "AccountManagerID", "ManagersCostCenter"  } },
                { "AccountCardFreeFields", new List<string>() }
            };

            // SearchStarted drives the caption filter below; the filter runs synchronously, so the
            // overlay is never left busy.
            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, AnalyticsScreenName);
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay.SetInMonitorTab(true);
            SearchOverlay.SearchWhileTypeing = true;
            SearchOverlay.SetBusy(false);
            _ignoreFields = new List<string>
            {
                "TypeSince",
                "StatusSince",
                "Remarks"
            };

        }

        /// <summary>
        /// GetData runs first so the field list exists before the section-dependent visibility
        /// flags are set.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            GetData();
            // A section means only one card section is edited: More is offered, search and delete
            // are hidden. Without one, all editable fields are shown with search, and delete is
            // offered when allowed.
            if (Parameter.Section != null)
            {
                // A term id is translated with the caption as fallback; without one the caption is
                // shown as is.
                if (!string.IsNullOrEmpty(Parameter.Section.TermId))
                {
                    Titlebar.SetSubTitle(Translator.Translate(Parameter.Section.TermId, Parameter.Section.Caption));
                }
                else
                {
                    Titlebar.SetSubTitle(Parameter.Section.Caption);
                }

                IsMoreVisible = true;
                IsSearchVisible = false;
                SearchOverlay?.Hide(false, true);
                IsDeleteVisible = false;
            }
            else
            {
                IsMoreVisible = false;
                IsSearchVisible = true;
                SearchOverlay?.Show(false);
                TryShowDeleteButton();
            }

            IsLoading = false;
        }

        /// <summary>
        /// Acts only when the server version is at least 268 and an account is present. Delete then
        /// shows exactly when one of the account's actions is named "Delete", compared
        /// case-insensitively. On version 267, for example, IsDeleteVisible keeps whatever value it
        /// already had.
        /// </summary>
        private void TryShowDeleteButton()
        {
            if (_applicationInfo.ServerInfo.ServerVersion >= 268 && Parameter.Account != null)
            {
                this.IsDeleteVisible = Parameter.Account.Actions.Any(a => a.Name.Equals("Delete", StringComparison.OrdinalIgnoreCase));
            }
        }

        public ObservableRangeCollection<BaseEntityCellModel> VisibleFields
        {
            get => _visibleFields;
            // Each setter below raises a change notification only when the new value differs from
            // the stored one.
            set
            {
                if (Equals(_visibleFields, value))
                {
                    return;
                }

                _visibleFields = value;
                OnPropertyChanged();
            }
        }

        private IconLabelButtonViewModel _cancelButton;
        public IconLabelButtonViewModel CancelButton
        {
            get => _cancelButton;
            set
            {
                if (Equals(_cancelButton, value))
                {
                    return;
                }

                _cancelButton = value;
                OnPropertyChanged();
            }
        }

        private IconLabelButtonViewModel _saveButton;
        public IconLabelButtonViewModel SaveButton
        {
            get => _saveButton;
            set
            {
                if (Equals(_saveButton, value))
                {
                    return;
                }

                _saveButton = value;
                OnPropertyChanged();
            }
        }

        private TitlebarViewModel _titlebar;
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                if (Equals(_titlebar, value))
                {
                    return;
                }

                _titlebar = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Supplies the account, the optional section and the NeedsBack2 flag read by
        /// initialization, GetData, save and delete.
        /// </summary>
        private EditAccountParameter _parameter;
        public EditAccountParameter Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                OnPropertyChanged();
            }
        }

        public ICommand SaveCommand
        {
            get => new Command(HandleSaveCommand);
        }

        private bool _isMoreVisible;
        public bool IsMoreVisible
        {
            get => _isMoreVisible;
            set
            {
                if (_isMoreVisible == value)
                {
                    return;
                }

                _isMoreVisible = value;
                OnPropertyChanged();
            }
        }

        public string MoreText => Translator.Translate("37373", "View All");

        private SearchOverlayViewModel _searchOverlay;
        public SearchOverlayViewModel SearchOverlay
        {
            get => _searchOverlay;
            private set
            {
                if (Equals(_searchOverlay, value))
                {
                    return;
                }

                _searchOverlay = value;
                OnPropertyChanged();
            }
        }


        private bool _isSearchVisible;
        public bool IsSearchVisible
        {
            get => _isSearchVisible;
            set
            {
                if (_isSearchVisible == value)
                {
                    return;
                }

                _isSearchVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isDeleteVisible;
        public bool IsDeleteVisible
        {
            get => _isDeleteVisible;
            set
            {
                if (_isDeleteVisible == value)
                {
                    return;
                }

                _isDeleteVisible = value;
                OnPropertyChanged();
            }
        }

        public System.IO.Stream DeleteIcon
        {
            get => SvgIconLoader.GetStream(CoreIcons.Delete);
        }

        public string DeleteLabel
        {
            get => Translator.Translate("16636", "Delete");
        }

        /// <summary>
        /// Clears the visible list, then refills it either with caption matches or, for a null or
        /// blank term, with every cell. The term is trimmed and lowercased and matched as a
        /// substring of the lowercased caption, so "  Bank " becomes "bank" and matches a caption
        /// "Bank account". Cells with no property or no caption never match a term.
        /// </summary>
        private void HandleSearchOverlaySearchStarted(object sender, SearchParameter param)
        {
            SearchOverlay.SetBusy(false);
            VisibleFields.Clear();

            if (param != null && !string.IsNullOrWhiteSpace(param.SearchTerm))
            {
                var term = param.SearchTerm.Trim().ToLowerInvariant();
                var filtered = _allFields.Where(x => x.Property != null && x.Property.Caption != null && x.Property.Caption.ToLowerInvariant().Contains(term));
                VisibleFields.AddRange(filtered, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            }
            else
            {
                VisibleFields.AddRange(_allFields, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            }
        }

        /// <summary>
        /// Rebuilds _allFields from scratch on each call. order counts up once per property, so
        /// cells keep the property order except in named sections, where the position in the
        /// section list replaces it.
        /// </summary>
        private void GetData()
        {
            _allFields = new List<BaseEntityCellModel>();

            var order = 0;
            foreach (var property in Parameter.Account.Properties)
            {
                order++;

                bool isVisible;
                BaseEntityCellModel cellModel;

                if (!string.IsNullOrEmpty(Parameter.Section?.Identifier))
                {
                    // Free fields are the properties whose name contains "freefield" in any letter
                    // case.
                    if (Parameter.Section.Identifier.Equals("AccountCardFreeFields"))
                    {
                        isVisible = property.Name.ToLowerInvariant().Contains("freefield");
                    }
                    else if (Parameter.Section.Identifier.Equals("Other"))
                    {
                        // The "Other" section shows what no named section claims: names absent
                        // from every section list, not free fields, not read-only, and either
                        // mandatory or already holding a value. A writable, optional property with
                        // a null value is therefore hidden here.
                        bool visibleFieldfound = false;
                        foreach (var section in _fieldsPerSection)
                        {
                            // Accumulates across all sections, so one match anywhere is enough to
                            // exclude the property.
                            visibleFieldfound = visibleFieldfound || section.Value.Contains(property.Name);
                        }

                        isVisible = !visibleFieldfound &&
                            !property.Name.ToLowerInvariant().Contains("freefield") &&
                            !property.IsReadOnly &&
                            (property.IsMandatory || property.RawValue != null);
                    }
                    else
                    {
                        // Identifiers are compared case-sensitively. A listed property gets its
                        // index in the section list as order, so "DebtorCode" in the finance
                        // section gets 1 whatever its position among the properties. An unlisted
                        // one gets -1 and is not added.
                        isVisible = _fieldsPerSection.ContainsKey(Parameter.Section?.Identifier) && _fieldsPerSection[Parameter.Section?.Identifier].Contains(property.Name);
                        order = isVisible ? _fieldsPerSection[Parameter.Section?.Identifier].IndexOf(property.Name) : -1;
                    }
                }
                else
                {
                    // With no section, every writable property is shown except the ignored names.
                    isVisible = !_ignoreFields.Contains(property.Name) && !property.IsReadOnly;
                }

                // Default cell for visible properties that match none of the type checks below; it
                // is enabled only for writable properties.
                cellModel = new ValueCellModel(property) { IsEnabled = !property.IsReadOnly };

                if (isVisible)
                {
                    // The caption is replaced before the cell is built. The checks that follow can
                    // still replace this cell when the property is browseable, has selection
                    // values or has a matching data type.
                    if (property.Name.Equals("ManagersCostCenter"))
                    {
                        property.Caption = Translator.Translate("8494", "Cost center");
                        cellModel = new ValueCellModel(property, true);
                    }
                    // Checks run in priority order: browseable beats selection values, which beat
                    // the data type.
                    if (property.IsBrowseable)
                    {
                        cellModel = new EntityBrowserCellModel(property, Parameter.Account.AccountTypeCode, Parameter.Account.Id, _repository, _navigationService);
                    }
                    else if (property.SelectionValues != null && property.SelectionValues.Count > 0)
                    {
                        cellModel = new ComboCellModel((property as EntityProperty));
                    }
                    else if (property.DataType == DataType.Bool)
                    {
                        // Unlike the default cell, a check cell also needs the user to hold rights
                        // on the property to be enabled.
                        cellModel = new CheckViewCellModel((property as AccountProperty<bool>), false) { IsEnabled = !property.HasNoRights && !property.IsReadOnly };
                    }
                    else if (property.DataType == DataType.Date)
                    {
                        cellModel = new DateTimeCellModel(property);
                    }
                    else if (property.DataType == DataType.Double || property.DataType == DataType.Int)
                    {
                        cellModel = new NumericCellModel(property);
                    }
                    else if (property.DataType == DataType.String)
                    {
                        cellModel = new TextCellModel(property);
                    }

                    // Every added cell gets the order computed above, whichever cell type was
                    // chosen.
                    cellModel.Order = order;

                    _allFields.Add(cellModel);
                }
            }

            // Clearing first keeps the view from showing cells from an earlier section next to the
            // new ones.
            VisibleFields.Clear();
            VisibleFields.AddRange(_allFields, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Saves with the account id, no type code, and both the properties and the addresses. The
        /// returned account is broadcast as "AccountDetailsSaved", then one page is popped, or two
        /// when NeedsBack2 is set. If the repository call throws, no message is sent and no
        /// navigation happens; the exception goes to HandleException, because an async void method
        /// cannot hand it to its caller.
        /// </summary>
        private async void HandleSaveCommand(object obj)
        {
            try
            {
                var item = await _repository.DoAction(Parameter.Account.Id, null, "Save", Parameter.Account.Properties, Parameter.Account.Addresses);
#pragma warning disable 0612, 0618
                MessagingCenter.Instance.Send<BaseViewModel, TorveDor.Account.Accounts.Account>(this, "AccountDetailsSaved", item);
#pragma warning restore 0612, 0618
                await _navigationService.GoBack((Parameter.NeedsBack2) ? 2 : 1);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }
        }



        public ICommand CancelCommand
        {
            get => new Command(HandleCancelCommand);
        }

        /// <summary>
        /// Goes back one page without calling the repository.
        /// </summary>
        private void HandleCancelCommand(object obj)
        {
            _navigationService.GoBack();
        }

        public ICommand MoreCommand
        {
            get => new Command(HandleMoreCommand);
        }

        /// <summary>
        /// Clearing the section sends GetData down its no-section branch. The visibility flags are
        /// switched to match OnInitialized's no-section path, and the subtitle is hidden.
        /// </summary>
        private void HandleMoreCommand(object obj)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "EditDetailsMoreTapped");

            Parameter.Section = null;
            IsMoreVisible = false;
            IsSearchVisible = true;
            SearchOverlay?.Show(false);
            Titlebar.HasSubTitle = false;
            TryShowDeleteButton();

            GetData();
        }

        public ICommand DeleteCommand
        {
            get => new Command(HandleDeleteCommand);
        }

        /// <summary>
        /// Does nothing without an account and asks for confirmation first. The delete action sends
        /// the type code and properties but no addresses. On success it broadcasts
        /// "AccountsRefresh" and pops three pages on a tablet or two otherwise, plus one when
        /// NeedsBack2 is set, so a tablet with NeedsBack2 pops four. Failures go to HandleException
        /// and leave navigation unchanged.
        /// </summary>
        public async void HandleDeleteCommand()
        {
            if (Parameter == null || Parameter.Account == null)
            {
                return;
            }

            if (await Utilities.ShowDialog(Translator.Translate("16636", "Delete"), Translator.Translate("39053", "Are you sure?"), Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No")))
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "DeleteTapped");

                try
                {
                    await _repository.DoAction(Parameter.Account.Id, Parameter.Account.AccountTypeCode, "Delete", Parameter.Account.Properties, null);

#pragma warning disable 0612, 0618
                    MessagingCenter.Send<BaseViewModel>(this, "AccountsRefresh");
#pragma warning restore 0612, 0618

                    var popCount = Device.Idiom == TargetIdiom.Tablet ? 3 : 2;
                    if (Parameter.NeedsBack2)
                    {
                        popCount++;
                    }
                    await _navigationService.GoBack(popCount);
                }
                catch (Exception ex)
                {
                    await Utilities.HandleException(ex);
                }
            }
        }
    }
}
