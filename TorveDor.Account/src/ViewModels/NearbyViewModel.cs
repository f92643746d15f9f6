/*
 * Drives a map screen that lists accounts within an adjustable radius of a centre point. The
 * centre is either the device's last known location or the location of the account passed in as
 * Parameter. Once the centre is fixed and _userLocated is set, RedrawAccounts queries the nearby
 * repository with the rounded radius. It turns each result into a list cell and, when its
 * coordinates parse, a map pin, then adds a pin for the centre itself. Slider moves update Radius
 * and redraw only the circle after a short timer; the account query reruns when the slider is
 * released, the my/all switch flips, the all-accounts command runs or a refresh message arrives.
 * Taps on pins and cells select the matching cell and highlight the matching pin, and three of the
 * commands are ignored while ControlsEnabled is false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Constants;
using TorveDor.Account.Models;
using TorveDor.Account.Repositories;
using TorveDor.Account.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Utilities = CyveTix.App.Helpers.Utilities;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.Views;

namespace TorveDor.Account.ViewModels
{
    public class NearbyViewModel : BaseViewModel, INearbyViewModel
    {
        /// <summary>
        /// Taken from the view in OnInitialized; it stays null when no view is found, which
        /// RedrawCircle, LocateAccount and RedrawAccounts check before touching it.
        /// </summary>
        private ExtendedMap _map;
        // The view of the full-screen copy, when this view model shows one; null otherwise.
        private ContentView _contentPage;

        /// <summary>
        /// Repository for the nearby queries, pinpointing and cancelling; the other services cover
        /// navigation, the user's name on the centre pin and the persisted my/all choice.
        /// </summary>
        private readonly INearbyRepository _nearbyRepository;
        private readonly INavigationService _navigationService;
        private readonly IApplicationInfo _applicationInfo;
        private readonly ISettingsDataSource _settings;

        /// <summary>
        /// Search radius in kilometres, as passed to Distance.FromKilometers and, rounded, to the
        /// repository; set to 25 in OnInitialized and afterwards by the slider.
        /// </summary>
        private double _radius;
        /// <summary>
        /// Centre of the search, the circle and the centre pin; reset to (0, 0) whenever locating
        /// fails.
        /// </summary>
        private Position _myPosition;
        /// <summary>
        /// Keeps LocateMe from running twice at once; cleared at the end of LocateMe and after a
        /// successful LocateAccount.
        /// </summary>
        private bool _isBusyLocating;
        /// <summary>
        /// True while the one-shot 50 ms timer started by the Radius setter is pending, so rapid
        /// slider moves start only one timer.
        /// </summary>
        private bool _sliderTimerRunning;
        /// <summary>
        /// Set once a centre is known; RedrawAccounts and RedrawCircle do nothing until then.
        /// </summary>
        private bool _userLocated;

        private NearbyCellModel _selectedCell;
        /// <summary>
        /// Rebuilt from scratch on each redraw and handed to the map as its custom pins.
        /// </summary>
        private List<Pin> _mapPins;
        /// <summary>
        /// Result of the location permission check in OnInitialized; when false, LocateMe shows a
        /// message instead of locating.
        /// </summary>
        private bool _permissionsGranted;
        private bool _fromAccountHeaderVisible;
        private string _fromAccountHeader;

        /// <summary>
        /// Starts true so the map content shows before the first locate; set false whenever
        /// locating fails.
        /// </summary>
        private bool _allVisible = true;
        private bool _locateMe;
        private bool _controlsEnabled;
        private bool _messageVisible;
        /// <summary>
        /// Starts true and is set false only by the constructor, for servers at version 264.2 or
        /// later.
        /// </summary>
        private bool _pinPointAccountBefore264 = true;


        private IconLabelButtonViewModel _fullScreenButton;
        private bool _fullScreenButtonVisible;

        /// <summary>
        /// Wires the commands, picks the controls to show from the server version, builds the
        /// button models and subscribes to refresh messages. No data is loaded here, because
        /// RedrawAccounts returns until a centre has been located.
        /// </summary>
        public NearbyViewModel(INearbyRepository nearbyRepository, INavigationService navigationService, IApplicationInfo applicationInfo, ISettingsDataSource settings)
        {
            AnalyticsScreenName = "Nearby";

            _nearbyRepository = nearbyRepository;
            _navigationService = navigationService;
            _applicationInfo = applicationInfo;
            _settings = settings;

            this.SliderDoneCommand = new Command(this.HandleSliderDoneCommand);
            this.LocateMeCommand = new Command(this.HandleLocateMeCommand);
            this.PinPointCommand = new Command(this.HandlePinPointCommand);
            this.AllAccountsCommand = new Command(this.HandleAllAccountsCommand);
            this.FullScreenCommand = new Command(this.HandleFullScreenCommand);

            if (applicationInfo.ServerInfo.ServerVersion >= 264.2) {
                PinPointAccountBefore264 = false;
                AllAccountsVisible = true;
                // Assigning the stored choice through IsMySwitched also stores it again and calls
                // RedrawAccounts, which returns at once because _userLocated is still false.
                var showAllAccountsIsChecked = _settings.ShowAllAccountsInNearBy;
                IsMySwitched = showAllAccountsIsChecked;
                // When the stored choice is false the IsMySwitched setter returns early without
                // touching the label, so this call is what sets the "My Accounts" text.
                UpdateMyAllLabel();
            } else {
                AllAccountsVisible = false;
            }

            this.SliderProgressChanged = new Command<double>(this.HandleSliderProgressChanged);
            this.NearbyAccounts = new ObservableCollection<NearbyCellModel>();

            LocateMeButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(this.GetType(), AccountIcons.MyPosition), Translator.Translate("808", "Me")) { Command = this.LocateMeCommand };
            PinPointButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(this.GetType(), AccountIcons.PinPointAll), Translator.Translate("42789", "Locate All"), false, true) { Command = this.PinPointCommand };


            // PinPointButton and PinPoint264Button both run PinPointCommand; AllAccountsButton
            // below shares their icon and label but runs AllAccountsCommand.
            PinPoint264Button = new IconLabelButtonViewModel(SvgIconLoader.GetStream(this.GetType(), AccountIcons.PinPointAll), Translator.Translate("42789", "Locate All")) { Command = this.PinPointCommand };

            AllAccountsButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(this.GetType(), AccountIcons.PinPointAll), Translator.Translate("42789", "Locate All"), false, true) { Command = this.AllAccountsCommand };
            // The full-screen button shows only an icon, with an empty label.
            FullScreenButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.Enlarge), "") { Command = this.FullScreenCommand };

            // Lets the pin-point list make this screen reload after accounts were located there;
            // the subscription is removed in OnViewDestroyed.
            MessagingCenter.Subscribe<PinPointListViewModel>(this, "NearbyRefresh", (sender) =>
            {
                this.RedrawAccounts();
            });

            Titlebar = new TitlebarViewModel(PageTitle, true);
        }
        public ICommand AllAccountsCommand { get; }
        /// <summary>
        /// Reloads the accounts for the current centre and radius without checking ControlsEnabled.
        /// </summary>
        private void HandleAllAccountsCommand() {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AllAccountsTapped");
            RedrawAccounts();
        }
        public ICommand PinPointCommand { get; }
        /// <summary>
        /// Opens the pin-point list, but only while controls are enabled; the analytics event is
        /// sent before the check, so ignored taps are still counted.
        /// </summary>
        private async void HandlePinPointCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "PinPointAllTapped");
            
            if (!_controlsEnabled) {
                return;
            }
            await _navigationService.NavigateTo<IPinPointListViewModel>(null);
        }

        public ICommand SliderDoneCommand { get; }
        /// <summary>
        /// The account query reruns here when the slider is released, not on each progress step;
        /// the tap is ignored while controls are disabled.
        /// </summary>
        private void HandleSliderDoneCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "RadiusChanged");
            
            if (!_controlsEnabled)
            {
                return;
            }
            this.RedrawAccounts();
        }

        public ICommand SliderProgressChanged { get; }
        /// <summary>
        /// Each slider step goes through the Radius setter, which redraws only the circle after a
        /// short delay.
        /// </summary>
        private void HandleSliderProgressChanged(double value)
        {
            this.Radius = value;
        }

        public ICommand LocateMeCommand { get; }
        /// <summary>
        /// Like the other guarded commands, it is ignored while controls are disabled, for example
        /// during a running query.
        /// </summary>
        private void HandleLocateMeCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "MyLocationTapped");

            if (!_controlsEnabled)
            {
                return;
            }
            LocateMe();
        }

        public ICommand FullScreenCommand { get; }
        /// <summary>
        /// Opens another instance of this screen for the same Parameter, so the same account, or
        /// the device position when it is null, is shown.
        /// </summary>
        private void HandleFullScreenCommand()
        {
            _navigationService.NavigateTo<INearbyViewModel>(Parameter);
        }

        /// <summary>
        /// Timer callback for the Radius setter. Returning false makes Device.StartTimer stop after
        /// one tick, and clearing _sliderTimerRunning lets the next radius change start a new
        /// timer. Example: five slider steps within 50 ms start one timer, which draws the circle
        /// once with the last radius.
        /// </summary>
        private bool SliderTimer()
        {
            this.RedrawCircle();
            _sliderTimerRunning = false;
            
            return false;
        }

        /// <summary>
        /// Chooses the layout state from the width. At 600 wide outside the full-screen copy, the
        /// "wide" state shows the pin-point button with its label and hides the pin-point frame. At
        /// 400, or in the full-screen copy at any width, the "tall" state shows the bare icon and
        /// the frame. The pinpoint tip is removed on every size change once a view exists.
        /// </summary>
        public override void OnSizeChanged(double width, double height)
        {
            base.OnSizeChanged(width, height);

            // The screen counts as the full-screen copy whenever _contentPage is set.
            bool isModal = false;
            if (_contentPage != null)
            {
                isModal = true;
            }
            
            var view = GetView();
            if (view != null)
            {
                if (width > 500 && !isModal)
                {
                    view.GoToState("wide");
                    this.PinPointButton.Label = Translator.Translate("42789", "Locate All");
                    this.PinPointButton.SetVisible(true);
                    ShowPinPointFrame = false;
                }
                else
                {
                    view.GoToState("tall");
                    this.PinPointButton.Label = string.Empty;
                    this.PinPointButton.SetVisible(true);
                    ShowPinPointFrame = true;
                }
                
                RemoveTip(AccountTooltips.NearbyNeedsPinpoints);
            }
        }

        /// <summary>
        /// Runs the start-up steps in order: permission check, size tracking for the full-screen
        /// copy, map hookup, default radius, then locating the passed account if there is one. The
        /// method is async void, so its callers do not wait for it.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();

            // Stored for LocateMe, which shows a permission message instead of locating when this
            // is false.
            _permissionsGranted = await PermissionHelper.CheckPermision(PermissionType.Location);

            if (_contentPage?.Content != null)
            {
                this.FullScreenButtonVisible = true;
                // The full-screen copy forwards its content's size changes, so OnSizeChanged picks
                // the layout state for it as well.
                _contentPage.Content.SizeChanged += (sender, args) =>
                {
                    View view = sender as View;
                    if (view != null)
                    {
                        this.OnSizeChanged(view.Width, view.Height);
                    }
                };
            }
            else
            {
                this.FullScreenButtonVisible = false;
            }
            
            var view = GetView();
            if (view != null)
            {
                // The map has to be captured before LocateAccount below, which moves the map and
                // redraws only when _map is set.
                _map = view.GetMap();
                _map.ShowCircle = true;
                _map.PinTapped += this.MapOnPinTapped;
            }

            // Setting Radius starts the one-shot circle timer, but the circle is drawn only once
            // _userLocated is true.
            this.Radius = 25;

            if (Parameter != null)
            {
                var param = Parameter;
                // With a passed account the centre comes from that account; otherwise
                // OnViewIsAppearing locates the device.
                await LocateAccount(param);
            }
            
            this.IsLoading = false;

            // The tip shows until its key appears among the read tips; OnSizeChanged removes it as
            // well.
            if (!_settings.TipsRead.Contains(AccountTooltips.NearbyNeedsPinpoints))
            {
                var tip = Translator.Translate("43931",
                    "If you do not see (all) accounts, you can locate your accounts via the 'locate' button!");

                // With the pin-point frame shown the tip sits near the bottom and points down;
                // otherwise it sits near the top, points up and uses other margins.
                if (ShowPinPointFrame)
                {
                    ShowTip(AccountTooltips.NearbyNeedsPinpoints, tip, LayoutOptions.End, LayoutOptions.Center,
                        new Thickness(16, -64, 16, 64), TipHelper.TipDirection.Down, LayoutOptions.End, 0);
                }
                else
                {
                    ShowTip(AccountTooltips.NearbyNeedsPinpoints, tip, LayoutOptions.End, LayoutOptions.Start,
                        new Thickness(16, 40, 48, 16), TipHelper.TipDirection.Up, LayoutOptions.End, 45);
                }
            }
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            
            // Only the no-account case centres on the device; with a Parameter the centre was set
            // by LocateAccount.
            if (Parameter == null && Parameter == null)
            {
                LocateMe();
            }
        }

        public override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            
            // Matches the subscription made in the constructor.
            MessagingCenter.Unsubscribe<PinPointListViewModel>(this, "NearbyRefresh");
        }

        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();

            // Passes the cancellation on to the repository.
            _nearbyRepository.Cancel();
        }

        /// <summary>
        /// Pins carry the cell Index as MarkerId, so a tapped pin's identifier is matched against
        /// the cell indexes. A match is selected and scrolled into view; an identifier that matches
        /// no cell is ignored.
        /// </summary>
        private void MapOnPinTapped(object sender, string identifier)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "MapPointTapped");
            var selectedCell = this.NearbyAccounts.FirstOrDefault(x => x.Index.Equals(identifier));
            if (selectedCell != null)
            {
                SelectNearbyCell(selectedCell);
                GetView()?.JumpToCell(selectedCell);
            }
        }

        /// <summary>
        /// Counterpart of MapOnPinTapped: selecting a cell highlights the pin whose identifier is
        /// that cell's Index.
        /// </summary>
        private void CellOnTapped(NearbyCellModel cell)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AccountCellTapped");
            if (cell != null)
            {
                SelectNearbyCell(cell);
                _map.HighlightedPinIdentifier = cell.Index;
            }
        }

        /// <summary>
        /// Guid.Parse throws a FormatException when the account id is not a GUID.
        /// </summary>
        private async void CellOnNavigateTapped(string accountId)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "AccountCardTapped");
            
            await this._navigationService.NavigateToEntity("Account", Guid.Parse(accountId));
        }

        /// <summary>
        /// Keeps at most one cell selected by clearing the previous selection first.
        /// </summary>
        private void SelectNearbyCell(NearbyCellModel cell)
        {
            _selectedCell?.SetSelected(false);
            _selectedCell = cell;
            cell.SetSelected(true);
        }

        /// <summary>
        /// Centres the screen on one account. The account is fetched again; when its latitude or
        /// longitude is blank, the repository pinpoints it and, on success, stores the address
        /// location. The coordinates are then parsed with a "." separator, the circle and map
        /// region move there and the accounts are redrawn. A missing account or a failed pinpoint
        /// leaves the centre at (0, 0), shows the message and re-enables the controls.
        /// </summary>
        private async Task LocateAccount(AccountCardNearbyMonitorItem param) {
            // Hides the map content until the account has been placed.
            AllVisible = false;
            bool failedToPinpoint = false; 
            // AccountId.Value throws an InvalidOperationException when the passed id has no value.
            var monitorItem = await this._nearbyRepository.GetNearbyAccount(param.AccountId.Value);
            
            if (monitorItem != null) {
                if (String.IsNullOrWhiteSpace(monitorItem.Latitude) || String.IsNullOrWhiteSpace(monitorItem.Longitude)) {
                    await this._nearbyRepository.PinPointNearbyAccount(monitorItem);
                    if (!monitorItem.PinPointingFailed) {
                        await this._nearbyRepository.UpdateAddressLocation(monitorItem);
                    } else {
                        failedToPinpoint = true;
                        MessageLabel = Translator.TranslateToDo($"Failed to pinpoint '{Parameter.AccountName}'");
                    }
                }

                if (!failedToPinpoint) {
                    // These flags are set before RedrawAccounts, which returns at once while
                    // _userLocated is false.
                    _isBusyLocating = false;
                    _userLocated = true;
                    NumberFormatInfo nfi = new NumberFormatInfo { NumberDecimalSeparator = "." };
                    // A failed parse leaves the coordinate at 0, and the return values are not
                    // used.
                    Double.TryParse(monitorItem.Longitude, NumberStyles.Any, nfi, out double longitude);
                    Double.TryParse(monitorItem.Latitude, NumberStyles.Any, nfi, out double latitude);

                    _myPosition = new Position(latitude, longitude);

                    if (_map != null) {
                        _map.CirclePosition = _myPosition;
                        // The region spans Radius kilometres around the centre, for example 25 km
                        // right after start-up.
                        _map.MoveToRegion(MapSpan.FromCenterAndRadius(_myPosition, Distance.FromKilometers(Radius)));
                        // RedrawAccounts is async void, so RedrawCircle runs without waiting for
                        // the query.
                        RedrawAccounts();
                        RedrawCircle();
                    }

                    MessageVisible = false;
                    AllVisible = true;
                } 
            } else {
                // A missing account sets no message text, so MessageLabel keeps whatever it held
                // before.
                failedToPinpoint = true;
            }

            if (failedToPinpoint) {
                _myPosition = new Position(0, 0);
                MessageVisible = true;
                ControlsEnabled = true;
                AllVisible = false;
            }
        }
        /// <summary>
        /// Centres on the device's last known location. Without permission, or when the lookup
        /// throws, it shows a message, re-enables controls and resets the centre to (0, 0).
        /// Otherwise it moves the circle and the map and redraws the accounts, which re-enables the
        /// controls disabled here. A call made while another is still running returns straight
        /// away.
        /// </summary>
        private async void LocateMe()
        {
            try
            {
                if (_permissionsGranted)
                {
                    AllVisible = true;
                    MessageVisible = false;
                    ControlsEnabled = false;
                    try
                    {
                        if(_isBusyLocating)
                            return;
                        _isBusyLocating = true;
                        
                        // GetLastKnownLocationAsync returns a cached location rather than
                        // requesting a new one, so the result can be stale or null.
                        var location = await Geolocation.GetLastKnownLocationAsync();
                        // A null location keeps the previous centre, which starts as (0, 0), and
                        // the redraw below still uses it.
                        if (location != null)
                        {
                            _myPosition = new Position(location.Latitude, location.Longitude);
                        }
                    }
                    catch (Exception)
                    {
                        //Can happen when running in the VS emulator from a different location
                        AllVisible = false;
                        MessageVisible = true;
                        ControlsEnabled = true;
                        _myPosition = new Position(0, 0);
                    }
                }
                else
                {
                    MessageLabel = Translator.Translate("42513", "To use this feature, you need to allow the use of your location for this app.");
                    AllVisible = false;
                    MessageVisible = true;
                    ControlsEnabled = true;
                    _myPosition = new Position(0, 0);
                }
            }
            catch (Exception)
            {
                
            }

            // AllVisible is still true only on the success path, so it serves as the success flag
            // here.
            if (AllVisible)
            {
                _userLocated = true;
                _map.CirclePosition = _myPosition;
                _map.MoveToRegion(MapSpan.FromCenterAndRadius(_myPosition, Distance.FromKilometers(Radius)));
                // Circle first, then accounts; RedrawAccounts clears ControlsEnabled during its
                // query and sets it back at its end.
                this.RedrawCircle();
                this.RedrawAccounts();   
            }

            this.IsLoading = false;
            // Cleared on every path that reaches this line, failures included.
            _isBusyLocating = false;
        }

        /// <summary>
        /// Draws nothing before a centre is known, so the timer started by setting Radius in
        /// OnInitialized has no visible effect until then.
        /// </summary>
        private void RedrawCircle()
        {
            if (_map != null && _userLocated)
            {
                _map.CircleRadius = this.Radius;
            }
        }

        /// <summary>
        /// Returns the page's current view when it is a NearbyView, else the full-screen copy's
        /// view when it is one, else null; each caller checks for null.
        /// </summary>
        private NearbyView GetView()
        {
            NearbyView view = null;
            NearbyView nearbyPage = _page.CurrentView as NearbyView;
            if (nearbyPage != null)
            {
                view = nearbyPage;
            }
            else
            {
                NearbyView modalView = _contentPage as NearbyView;
                if (modalView != null)
                {
                    view = modalView;
                }
            }
            return view;
        }

        /// <summary>
        /// Rebuilds the list and the pins for the current centre and radius, with the query chosen
        /// by the my/all switch. An item that matches the passed account is skipped; it appears
        /// only as the centre pin, titled with Parameter.AccountName. Later items have their Index
        /// shifted down by one so cells and pins stay numbered without a gap. Exceptions go to the
        /// shared handler, and controls are re-enabled afterwards.
        /// </summary>
        private async void RedrawAccounts()
        {
            if (!_userLocated)
            {
                return;
            }

            List<NearbyCellModel> newCells = new List<NearbyCellModel>();
            this.ControlsEnabled = false;

            try
            {
                List<NearbyAccount> accounts;
                // Rounds to whole kilometres with banker's rounding: 25.6 becomes 26 and 24.5
                // becomes 24.
                var radius = Math.Round(Radius, 0);
                
                if (!_isMySwitched){
                    // Both queries take longitude first, then latitude.
                    accounts = await _nearbyRepository.GetNearbyAccounts(_myPosition.Longitude, _myPosition.Latitude, radius);
                } 
                else {
                    accounts = await _nearbyRepository.GetAllNearbyAccounts(_myPosition.Longitude, _myPosition.Latitude, radius);
                }
               
                // Coordinates arrive as strings and are parsed with "." as the decimal separator,
                // whatever the device culture.
                NumberFormatInfo nfi = new NumberFormatInfo { NumberDecimalSeparator = "." };

                _mapPins = new List<Pin>();
                int counter = 0;
               

                foreach (var monitorItem in accounts)
                {
                    // Example: results indexed 0, 1, 2, 3 where 1 is the passed account give cells
                    // 0, 1 and 2, because 2 and 3 are each lowered by one. The counter is set to 1
                    // rather than incremented, so only one skipped item is made up for.
                    monitorItem.Index -= counter;

                    // The ids are compared as strings, so both must be written in exactly the same
                    // form.
                    if (Parameter != null && monitorItem.AccountId.Equals(Parameter.AccountId.ToString()))
                    {
                        
                        counter = 1;
                    }
                    else
                    {
                        NearbyCellModel model = new NearbyCellModel(monitorItem);
                        model.NavigateTapped = this.CellOnNavigateTapped;
                        model.CellTapped = this.CellOnTapped;
                        
                        newCells.Add(model);
                        
                        
                        // An item whose coordinates do not parse still gets a list cell, but no
                        // pin.
                        if (!Double.TryParse(monitorItem.Longitude, NumberStyles.Any, nfi, out double longitude) ||
                            !Double.TryParse(monitorItem.Latitude, NumberStyles.Any, nfi, out double latitude))
                        {
                            continue;
                        }
                        Position marketPosition = new Position(latitude, longitude);

                        // The pin's Address shows the distance rounded to one decimal, e.g. 3.46
                        // becomes "3.5 km" in the current culture; MarkerId ties the pin to its
                        // cell for the tap handlers.
                        var pin = new Pin
                        {
                            Type = PinType.Generic,
                            Position = marketPosition,
                            Label = monitorItem.FullName,
                            MarkerId = monitorItem.Index,
                            Address = $"{Math.Round(monitorItem.Distance, 1)} km"
                        };
                        _mapPins.Add(pin);
                    }
                }

                //User location last to ensure it sits on top of other markers
                if (_map != null)
                {
                    string title = "";
                    string address = "";

                    // With a passed account the centre pin is titled with that account, the header
                    // shows only outside the full-screen copy, and the locate-me control is hidden
                    // because the centre is not the device.
                    if (Parameter != null)
                    {
                        title = Parameter.AccountName;
                        address = Parameter.AccountTypeDescription;
                        if (_contentPage == null)
                        {
                            FromAccountHeader = $"{Translator.Translate("42512", "Nearby")} - {Parameter.AccountName}".ToUpperInvariant();
                            FromAccountHeaderVisible = true;
                        }
                        LocateMeVisible = false;
                    }
                    else
                    {
                        // Without one, the centre pin stands for the signed-in user and is
                        // labelled with the translated "Me".
                        title = _applicationInfo.UserInfo.FullName;
                        address = Translator.Translate("808", "Me");
                        FromAccountHeaderVisible = false;
                        LocateMeVisible = true;
                    }
                    

                    // The centre pin gets MarkerId -1 instead of an account index.
                    var userPin = new Pin
                    {
                        Type = PinType.Generic,
                        Position = _myPosition,
                        Label = title,
                        Address = address,
                        MarkerId = -1
                    };
                    _mapPins.Add(userPin);

                    // Pins are sent only when the map exists, while the list below is replaced
                    // either way.
                    _map.CustomPins = _mapPins;
                }
                
                // A new collection replaces the old one, so one NearbyAccounts change is raised
                // instead of one event per item.
                NearbyAccounts = new ObservableCollection<NearbyCellModel>(newCells);
                // An empty result, including one whose only item was the passed account, sets
                // NoDataFound.
                NoDataFound = NearbyAccounts.Count == 0;
                
            }
            catch (Exception e)
            {
                await Utilities.HandleException(e, null, "RedrawAccounts");
            }

            // Reached after success and after a handled failure alike, so controls come back
            // either way.
            this.ControlsEnabled = true;
        }

        public bool FromAccountHeaderVisible
        {
            get => _fromAccountHeaderVisible;
            set
            {
                if (_fromAccountHeaderVisible == value)
                {
                    return;
                }
                _fromAccountHeaderVisible = value;
                OnPropertyChanged(AccountPropertyNames.FromAccountHeaderVisible);
            }
        }
        public string FromAccountHeader
        {
            get => _fromAccountHeader;
            set
            {
                if (String.Equals(_fromAccountHeader, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fromAccountHeader = value;
                OnPropertyChanged(AccountPropertyNames.FromAccountHeader);
            }
        }

        public bool LocateMeVisible
        {
            get => _locateMe;
            set
            {
                if (_locateMe == value)
                {
                    return;
                }
                _locateMe = value;
                OnPropertyChanged(AccountPropertyNames.LocateMeVisible);
            }
        }

        /// <summary>
        /// Raises OverlayVisible as well, since that property is derived from this one and has no
        /// setter of its own.
        /// </summary>
        public bool ControlsEnabled
        {
            get => _controlsEnabled;
            set
            {
                if (_controlsEnabled == value)
                {
                    return;
                }

                _controlsEnabled = value;
                OnPropertyChanged(AccountPropertyNames.OverlayVisible);
                OnPropertyChanged(AccountPropertyNames.ControlsEnabled);
            }
        }

        /// <summary>
        /// True whenever ControlsEnabled is false.
        /// </summary>
        public bool OverlayVisible => !this.ControlsEnabled;

        public bool MessageVisible
        {
            get => _messageVisible;
            set
            {
                if (_messageVisible == value)
                {
                    return;
                }

                _messageVisible = value;
                OnPropertyChanged(AccountPropertyNames.MessageVisible);
            }
        }

        public bool AllVisible
        {
            get => _allVisible;
            set
            {
                if (_allVisible == value)
                {
                    return;
                }

                _allVisible = value;
                OnPropertyChanged(AccountPropertyNames.AllVisible);
            }
        }

        public bool PinPointAccountBefore264
        {
            get => _pinPointAccountBefore264;
            set
            {
                if (_pinPointAccountBefore264 == value)
                {
                    return;
                }

                _pinPointAccountBefore264 = value;
                OnPropertyChanged(AccountPropertyNames.PinPointAccountBefore264);
            }
        }

        public IconLabelButtonViewModel FullScreenButton
        {
            get => _fullScreenButton;
            set
            {
                if (Equals(_fullScreenButton, value))
                {
                    return;
                }
                _fullScreenButton = value;
                OnPropertyChanged(AccountPropertyNames.FullScreenButton);
            }
        }

        public bool FullScreenButtonVisible
        {
            get => _fullScreenButtonVisible;
            set
            {
                if (_fullScreenButtonVisible == value)
                {
                    return;
                }
                _fullScreenButtonVisible = value;
                OnPropertyChanged(AccountPropertyNames.FullScreenButtonVisible);
            }
        }

        /// <summary>
        /// Joins two translated sentences with a space.
        /// </summary>
        public string NoDataLabel => Translator.Translate("6450", "No Data found") + " " + Translator.Translate("43097", "You can locate your accounts via the Locate button.");
        /// <summary>
        /// Falls back to an empty string when the translation returns null.
        /// </summary>
        public string RadiusLabel => Translator.Translate("42624", "Radius") ?? "";
        public string PageTitle => Translator.Translate("42512", "Nearby");

        private string _messageLabel;
        private bool _isMySwitched;
        private string _myAllStatusText;
        private bool _allAccountsVisible;
        /// <summary>
        /// Set by LocateAccount and LocateMe, and shown while MessageVisible is true.
        /// </summary>
        public string MessageLabel
        {
            get => _messageLabel;
            set
            {
                if (String.Equals(_messageLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _messageLabel = value;
                OnPropertyChanged(AccountPropertyNames.MessageLabel);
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
                OnPropertyChanged(AccountPropertyNames.Titlebar);
            }
        }

        private bool _showPinPointFrame;
        public bool ShowPinPointFrame
        {
            get => _showPinPointFrame;
            set
            {
                if (_showPinPointFrame == value)
                {
                    return;
                }
                _showPinPointFrame = value;
                OnPropertyChanged(AccountPropertyNames.ShowPinPointFrame);
            }
        }

        public string MyAllStatusText
        {
            get => _myAllStatusText;
            set
            {
                if (String.Equals(_myAllStatusText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _myAllStatusText = value;
                OnPropertyChanged(AccountPropertyNames.MyAllStatusText);
            }
        }

        public bool AllAccountsVisible
        {
            get => _allAccountsVisible;
            set
            {
                if (_allAccountsVisible == value)
                {
                    return;
                }

                _allAccountsVisible = value;
                OnPropertyChanged(AccountPropertyNames.AllAccountsVisible);
            }
        }

        /// <summary>
        /// Each change updates the label, reloads the accounts and stores the new choice in
        /// settings, where the next constructor reads it back.
        /// </summary>
        public bool IsMySwitched
        {
            get => _isMySwitched;
            set
            {
                if (_isMySwitched== value)
                {
                    return;
                }

                _isMySwitched = value;
                OnPropertyChanged(AccountPropertyNames.IsMySwitched);
                UpdateMyAllLabel();
                RedrawAccounts();
                _settings.ShowAllAccountsInNearBy = _isMySwitched;

            }
        }

        private void UpdateMyAllLabel() {
            if (IsMySwitched) {
                MyAllStatusText = Translator.Translate("39192", "All Accounts");
            } else {
                MyAllStatusText = Translator.Translate("35332", "My Accounts");
            }

        }
        /// <summary>
        /// Redraws only the circle, through a one-shot 50 ms timer; the list is reloaded by
        /// SliderDoneCommand.
        /// </summary>
        public double Radius
        {
            get => _radius;
            set
            {
                if (_radius == value)
                {
                    return;
                }

                if (!_sliderTimerRunning)
                {
                    _sliderTimerRunning = true;
                    // SliderTimer reads Radius when it fires, so the value stored below is the one
                    // it draws.
                    Device.StartTimer(TimeSpan.FromMilliseconds(50), this.SliderTimer);
                }

                _radius = value;
                OnPropertyChanged(AccountPropertyNames.Radius);
            }
        }

        private AccountCardNearbyMonitorItem _parameter;
        /// <summary>
        /// The account to centre on; when it is null the device position is used and the centre pin
        /// stands for the user.
        /// </summary>
        public AccountCardNearbyMonitorItem Parameter
        {
            
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }
                _parameter = value;
                OnPropertyChanged(AccountPropertyNames.Parameter);
            }
        }
        

        private IconLabelButtonViewModel _locateMeButton;
        public IconLabelButtonViewModel LocateMeButton
        {
            get => _locateMeButton;
            set
            {
                if (Equals(_locateMeButton, value))
                {
                    return;
                }
                _locateMeButton = value;
                OnPropertyChanged(AccountPropertyNames.LocateMeButton);
            }
        }

        private IconLabelButtonViewModel _pinPointButton;
        public IconLabelButtonViewModel PinPointButton
        {
            get => _pinPointButton;
            set
            {
                if (Equals(_pinPointButton, value))
                {
                    return;
                }
                _pinPointButton = value;
                OnPropertyChanged(AccountPropertyNames.PinPointButton);
            }
        }

        private IconLabelButtonViewModel _pinPoint264Button;
        public IconLabelButtonViewModel PinPoint264Button
        {
            get => _pinPoint264Button;
            set
            {
                if (Equals(_pinPoint264Button, value))
                {
                    return;
                }
                _pinPoint264Button = value;
                OnPropertyChanged(AccountPropertyNames.PinPoint264Button);
            }
        }


        private IconLabelButtonViewModel _allAccountsButton;
        public IconLabelButtonViewModel AllAccountsButton
        {
            get => _allAccountsButton;
            set
            {
                if (Equals(_allAccountsButton, value))
                {
                    return;
                }
                _allAccountsButton = value;
                OnPropertyChanged(AccountPropertyNames.AllAccountsButton);
            }
        }

        private ObservableCollection<NearbyCellModel> _nearbyAccounts;
        /// <summary>
        /// Replaced as a whole by RedrawAccounts rather than edited in place.
        /// </summary>
        public ObservableCollection<NearbyCellModel> NearbyAccounts
        {
            get => _nearbyAccounts;
            set
            {
                if (Equals(_nearbyAccounts, value))
                {
                    return;
                }
                _nearbyAccounts = value;
                OnPropertyChanged(AccountPropertyNames.NearbyAccounts);
            }
        }

        /// <summary>
        /// Names of the bound properties, as their change notifications give them.
        /// </summary>
        private static class AccountPropertyNames
        {
            public const string AllAccountsButton = "AllAccountsButton";
            public const string AllAccountsVisible = "AllAccountsVisible";
            public const string AllVisible = "AllVisible";
            public const string ControlsEnabled = "ControlsEnabled";
            public const string FromAccountHeader = "FromAccountHeader";
            public const string FromAccountHeaderVisible = "FromAccountHeaderVisible";
            public const string FullScreenButton = "FullScreenButton";
            public const string FullScreenButtonVisible = "FullScreenButtonVisible";
            public const string IsMySwitched = "IsMySwitched";
            public const string LocateMeButton = "LocateMeButton";
            public const string LocateMeVisible = "LocateMeVisible";
            public const string MessageLabel = "MessageLabel";
            public const string MessageVisible = "MessageVisible";
            public const string MyAllStatusText = "MyAllStatusText";
            public const string NearbyAccounts = "NearbyAccounts";
            public const string OverlayVisible = "OverlayVisible";
            public const string Parameter = "Parameter";
            public const string PinPoint264Button = "PinPoint264Button";
            public const string PinPointAccountBefore264 = "PinPointAccountBefore264";
            public const string PinPointButton = "PinPointButton";
            public const string Radius = "Radius";
            public const string ShowPinPointFrame = "ShowPinPointFrame";
            public const string Titlebar = "Titlebar";
        }
    }
}
