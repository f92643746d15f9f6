/*
 * Builds a read-only preview of the jobs chosen for signing, then hands them on to the sign card
 * screen. The caller must set Parameter before initialization, because GetData reads SelectedItems
 * without a null check. The row whose job matches the passed MainCard reuses that card, and every
 * other row's card is fetched from the repository at the same time. Each card becomes one group of
 * PreviewLine rows, and the groups are sorted by date. When Next is tapped, HandleNext turns the
 * same selection into a SignCardParameter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Helpers;
using Calvetro.FieldService.Helpers.Collections;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Controls;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.Repositories;
using TorveDor.Survey.ViewModels;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// Carries the tapped card and the checked rows into this screen; GetData and HandleNext both
    /// read SelectedItems, which must not be null.
    /// </summary>
    public class SignParameter
    {
        public MainCard MainCard { get; set; }

        public List<SignListCellModel> SelectedItems { get; set; }
    }


    public class DevicePreviewViewModel : BaseFieldServiceViewModel, IDevicePreviewViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ISettings _settings;
        private readonly IWorkRepository _repository;

        /// <summary>
        /// NextCommand is created before NextButton so that the button's Command is set to a real
        /// command; swapping these two steps would bind the button to null.
        /// </summary>
        public DevicePreviewViewModel(INavigationService navigationService, ISettings settings, IWorkRepository repository)
        {
            _repository = repository;
            _navigationService = navigationService;
            _settings = settings;

            NextCommand = new Command(HandleNext);
            TitleBar = new ConnectionTitlebarViewModel(Translator.Translate("40916", "Delivery note"), "", true);
            NextButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.ChevronRight), Translator.Translate("8852", "Next"), false, true, false, false, false) { Command = NextCommand };
            IsNextButtonEnabled = true;
        }

        #region Base implementation
        /// <summary>
        /// Reachability is set before loading starts. GetData is async void, so this method returns
        /// before the cards arrive, and loading ends only when GetData clears IsLoading.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            HandleReachability();
            GetData();
        }

        /// <summary>
        /// The local-mode setting takes priority over the network check. For example, with
        /// FieldServiceLocal true and internet available, the title bar still shows Offline.
        /// </summary>
        protected override void HandleReachability()
        {
            base.HandleReachability();

            if (_settings.GetBoolValue("FieldServiceLocal"))
            {
                TitleBar.SetStatus(ConnectionStatus.Offline);
            }
            else if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TitleBar.SetStatus(ConnectionStatus.Disconnected);
            }
            else
            {
                TitleBar.SetStatus(ConnectionStatus.Connected);
            }
        }
        #endregion

        #region Properties
        private ObservableCollection<GroupedMainCardCollection<PreviewLine>> _listItems;
        public ObservableCollection<GroupedMainCardCollection<PreviewLine>> ListItems 
        {
            get { return _listItems; }
            set { if (Equals(_listItems, value)) return; _listItems = value; OnPropertyChanged(); }
        }

        public string Step1Description { get { return Translator.Translate("40925", "Select Orders"); } }

        public string Step2Description { get { return Translator.Translate("40916", "Delivery note"); } }

        public string Step3Description { get { return Translator.Translate("40861", "Sign"); } }

        /// <summary>
        /// True only on tablet or desktop idioms, so phones hide the extended labels.
        /// </summary>
        public bool ExtendedLabelsVisible { get { return (Device.Idiom.Equals(TargetIdiom.Tablet) || Device.Idiom.Equals(TargetIdiom.Desktop)); } }

        public string HoursMaterialsLabel { get { return Translator.Translate("40851", "Hours & Materials"); } }

        private string _dateLabel;
        public string DateLabel
        {
            get { return _dateLabel; }
            set { if (string.Equals(_dateLabel, value)) return; _dateLabel = value; OnPropertyChanged(); }
        }

        private SignParameter _parameter;
        public SignParameter Parameter
        {
            get { return _parameter; }
            set { if (Equals(_parameter, value)) return;  _parameter = value; OnPropertyChanged(); }
        }

        private IconLabelButtonViewModel _nextButton;
        public IconLabelButtonViewModel NextButton
        {
            get { return _nextButton; }
            set { if (Equals(_nextButton, value)) return;  _nextButton = value; OnPropertyChanged(); }
        }
        private bool _isNextButtonEnabled;
        public bool IsNextButtonEnabled
        {
            get { return _isNextButtonEnabled; }
            set { if (_isNextButtonEnabled == value) return; _isNextButtonEnabled = value; OnPropertyChanged(); }
        }

        private ConnectionTitlebarViewModel _titleBar;
        public ConnectionTitlebarViewModel TitleBar
        {
            get { return _titleBar; }
            set { if (Equals(_titleBar, value)) return; _titleBar = value; OnPropertyChanged(); }
        }

        private string _accountName;
        public string AccountName
        {
            get { return _accountName; }
            set { if (string.Equals(_accountName, value)) return; _accountName = value; OnPropertyChanged(); }
        }
        private string _accountAddress;
        public string AccountAddress
        {
            get { return _accountAddress; }
            set { if (string.Equals(_accountAddress, value)) return; _accountAddress = value; OnPropertyChanged(); }
        }
        private string _accountPostalCode;
        public string AccountPostalCode
        {
            get { return _accountPostalCode; }
            set { if (string.Equals(_accountPostalCode, value)) return; _accountPostalCode = value; OnPropertyChanged(); }
        }
        private string _accountPhone;
        public string AccountPhone
        {
            get { return _accountPhone; }
            set { if (string.Equals(_accountPhone, value)) return; _accountPhone = value; OnPropertyChanged(); }
        }
        private string _accountContactPerson;
        public string AccountContactPerson
        {
            get { return _accountContactPerson; }
            set { if (string.Equals(_accountContactPerson, value)) return; _accountContactPerson = value; OnPropertyChanged(); }
        }

        private ICommand _nextCommand;
        public ICommand NextCommand
        {
            get { return _nextCommand; }
            set { if (Equals(_nextCommand, value)) return;  _nextCommand = value; OnPropertyChanged(); }
        }

        private ICommand _tappedCommand;
        public ICommand TappedCommand
        {
            get { return _tappedCommand; }
            set { if (Equals(_tappedCommand, value)) return; _tappedCommand = value; OnPropertyChanged(); }
        }
        #endregion

        #region Actions
        /// <summary>
        /// Dereferences Parameter and MainCard directly, so a null Parameter throws a
        /// NullReferenceException here. EmailAddresses starts empty for the sign screen to fill.
        /// </summary>
        private void HandleNext()
        {
            AnalyticsCore.SendEvent("DevicePreview", "NextTapped");

            SignCardParameter cardParameter = new SignCardParameter();
            cardParameter.AccountName = Parameter.MainCard.AccountName;
            cardParameter.EmailAddresses = new List<string>();
            cardParameter.AccountContactName = Parameter.MainCard.AccountContactName;
            cardParameter.JobDetails = new List<string>();

            // JobDetailID is passed as a string per selected item, so each selected row yields one
            // entry; rows with a null Item are skipped, as in GetData.
            foreach (var item in Parameter.SelectedItems)
            {
                if (item?.Item == null) { continue; }
                cardParameter.JobDetails.Add(item.Item.JobDetailID.ToString());
            }

            _navigationService.NavigateTo<ISignCardViewModel>(cardParameter, null, true);

        }
        #endregion

        /// <summary>
        /// Fills ListItems from the selection, reports any jobs that could not be loaded, and
        /// finally clears IsLoading.
        /// </summary>
        private async void GetData()
        {
            // A fresh collection replaces any earlier one, so the bound list starts empty, and
            // each later Add raises a change notification.
            ListItems = new ObservableCollection<GroupedMainCardCollection<PreviewLine>>();
            AccountName = Parameter?.MainCard?.AccountName;
            AccountAddress = Parameter?.MainCard?.AddressLine1;
            // Concatenation treats null as empty, so a missing card gives " ". For example, City
            // "A" and ZipCode "1234" give "A 1234".
            AccountPostalCode = Parameter?.MainCard?.City + " " + Parameter?.MainCard?.ZipCode;
            AccountContactPerson = Parameter?.MainCard?.AccountContactName;
            AccountPhone = Parameter?.MainCard?.ContactPhone;

            var templist = new List<GroupedMainCardCollection<PreviewLine>>();

            var items = new List<Task<RepositoryResult<MainCard>>>();

            foreach (var selectedItem in Parameter.SelectedItems)
            {

                // A row whose JobDetailID equals the passed card's JobDetailID is built from that
                // card, with no repository call. Every other row with an Item is queued for
                // fetching.
                if (Parameter != null && Parameter.MainCard != null && selectedItem.Item != null)
                {
                    var id = Parameter.MainCard.JobDetailID;
                    if (id.Equals(selectedItem.Item.JobDetailID))
                    {
                        var maincard = Parameter.MainCard;
                        if(maincard == null) { continue; }
                        var group = new GroupedMainCardCollection<PreviewLine>(maincard);
                        // Descending order on a bool puts true first, so hour lines come before
                        // other lines, and main lines lead within each kind. For example,
                        // [material main, hour, hour main] becomes [hour main, hour, material
                        // main].
                        foreach (var l in maincard.Lines.OrderByDescending(m => m is HourLine).ThenByDescending(m => m.IsMainLine))
                        {
                            group.Add(new PreviewLine(l));
                        }

                        templist.Add(group);
                        continue;
                    }
                }

                if (selectedItem.Item != null)
                {
                    // Each fetch starts as soon as it is added, so all fetches run at the same
                    // time and are awaited together below.
                    items.Add(_repository.GetMainCard(selectedItem.Item.JobDetailID, false, -1, true));
                }
            }
            // The results come back in task order. With no tasks, the result is an empty array and
            // the loop below does nothing.
            var res = await Task.WhenAll(items);

            bool error = false;

            foreach (var r in res)
            {
                var card = r.Data;
                // A result that is not Ok, or that has no Data, drops that job and marks the load
                // as partly failed.
                if (r.Type == RepositoryResultType.Ok && r.Data != null)
                {
                    var group = new GroupedMainCardCollection<PreviewLine>(card);
                    foreach (var l in card.Lines.OrderByDescending(m => m is HourLine).ThenByDescending(m => m.IsMainLine))
                    {
                        group.Add(new PreviewLine(l));
                    }
                    templist.Add(group);
                }
                else
                {
                    error = true;
                }
            }

            // The reused card and the fetched cards are mixed and ordered by StartDate, with
            // EndDate breaking ties.
            foreach(var item in templist.OrderBy(t => t.MainCard.StartDate).ThenBy(t => t.MainCard.EndDate))
            {
                ListItems.Add(item);
            }

            // Three outcomes follow. If nothing loaded and a fetch failed, a message is shown and
            // the screen goes back. If nothing loaded and nothing failed (for example, every Item
            // was null), the list stays empty. If some jobs loaded and one failed, only a warning
            // is shown.
            if (templist.Count == 0)
            {
                if(error)
                {
                    await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.TranslateToDo("One or more jobs could not be found anymore. As a result nothing can be signed. You will be navigated back."));
                    await _navigationService.GoBack();
                }
            }
            else if (error)
            {
                await CyveTix.App.Helpers.Utilities.ShowMessage(Translator.TranslateToDo("On or more jobs could not be found anymore, but you can still sign the other jobs."));
            }

            // Loading is cleared only after any message or back navigation has been awaited.
            base.IsLoading = false;
        }

    }

    /// <summary>
    /// Turns one card line into display text: a description, a quantity with its unit, and a clock
    /// icon that is shown only for hour lines.
    /// </summary>
    public class PreviewLine
    {
        public PreviewLine(MainCardLine line)
        {
            ItemCode = line.ItemCode;
            Description = line.Description;
            // Opacity 0 hides the clock icon; only hour lines set it to 1.
            IconOpacity = 0;

            // A null ItemUnit stays null after the null-conditional Trim, and concatenation then
            // leaves a trailing space after the quantity.
            var unit = line.ItemUnit?.Trim();
            if (line is HourLine hourLine)
            {
                // The times use the 24-hour pattern, for example "Repair (08:00 - 10:30)".
                Description = line.Description + " (" + hourLine.StartTime.ToString("HH:mm") + " - " + hourLine.EndTime.ToString("HH:mm") + ")";
                IconOpacity = 1;
                QuantityLabel = TorveDor.Request.HourEntry.Helpers.PSAHelpers.DurationStringFromQuantity(line.Quantity) + " " + unit;
            }
            else if (line is MaterialLine materialLine)
            {
                Description = materialLine.ItemDescription;
                // Fractional items show two decimals and others show none. For example, 1.25 with
                // unit "pcs" gives "1.25 pcs" when fractions are allowed, or "1 pcs" when they are
                // not.
                QuantityLabel = line.Quantity.ToString(line.IsFractionAllowedItem ? "N2" : "N0") + " " + unit;

                // Serial-number items and text items show no unit. Text items also replace the
                // item description with LongDescription.
                if (materialLine.IsSerialNumberItem)
                {
                    QuantityLabel = line.Quantity.ToString(line.IsFractionAllowedItem ? "N2" : "N0");
                }
                else if (materialLine.IsTextItem)
                {
                    Description = line.LongDescription;
                    QuantityLabel = line.Quantity.ToString(line.IsFractionAllowedItem ? "N2" : "N0");
                }
            }
        }
            
        /// <summary>
        /// Each read returns a new stream from the icon loader.
        /// </summary>
        public Stream IconImage { get { return SvgIconLoader.GetStream(typeof(FieldServiceIcons), FieldServiceIcons.Clock); } }

        public double IconOpacity { get; set; }

        public string Description { get; set; }

        public string ItemCode { get; set; }

        public string QuantityLabel { get; set; }
    }

}
