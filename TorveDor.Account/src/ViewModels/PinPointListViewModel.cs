/*
 * Shows the user's nearby accounts and can locate, one after another, each account that still
 * needs it. OnInitialized loads the accounts from the nearby repository into cells and then
 * enables the locate-all action. The command filters the cells with NearbyHelper.NeedsPinPoint and
 * awaits each cell's PinPoint in turn, updating a progress value and a status text as it goes.
 * IsPinPointing and IsNotPinPointing are set as opposites so the view can bind to either, and a
 * "NearbyRefresh" message is sent when the run ends.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using TorveDor.Account.Cells.CellModels;
using TorveDor.Account.Constants;
using TorveDor.Account.Helpers;
using TorveDor.Account.Models;
using TorveDor.Account.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using CyveTix.Helpers;

namespace TorveDor.Account.ViewModels
{
    public class PinPointListViewModel : BaseViewModel, IPinPointListViewModel
    {
        private readonly INearbyRepository _nearbyRepository;
        private readonly INavigationService _navigationService;

        private TitlebarViewModel _titlebar;
        private IconLabelButtonViewModel _pinPointAllButton;
        private ObservableCollection<MappableNearbyCellModel> _nearbyAccounts;
        private bool _isPinPointing;
        private bool _isNotPinPointing;
        private double _pinPointProgress;
        private string _pinPointStatus;

        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set => SetProperty(ref _titlebar, value);
        }
        public IconLabelButtonViewModel PinPointAllButton
        {
            get => _pinPointAllButton;
            set => SetProperty(ref _pinPointAllButton, value);
        }
        public ObservableCollection<MappableNearbyCellModel> NearbyAccounts
        {
            get => _nearbyAccounts;
            set => SetProperty(ref _nearbyAccounts, value);
        }
        public bool IsPinPointing
        {
            get => _isPinPointing;
            set => SetProperty(ref _isPinPointing, value);
        }
        public bool IsNotPinPointing
        {
            get => _isNotPinPointing;
            set => SetProperty(ref _isNotPinPointing, value);
        }
        public double PinPointProgress
        {
            get => _pinPointProgress;
            set => SetProperty(ref _pinPointProgress, value);
        }
        public string PinPointStatus
        {
            get => _pinPointStatus;
            set => SetProperty(ref _pinPointStatus, value);
        }
        public ICommand PinPointAllCommand { get; }
        /// <summary>
        /// This is async void because a Command runs it, and it reads NearbyAccounts, so the
        /// accounts must already be loaded. The locate-all button is hidden for the length of the
        /// run and shown again at the end.
        /// </summary>
        private async void HandlePinpointAllCommand()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "PinPointAllTapped");
            IsNotPinPointing = false;
            IsPinPointing = true;
            PinPointAllButton?.SetVisible(false);
            // The queue is taken as a list up front, so the count shown in the status stays fixed
            // while items are being located.
            var queue = NearbyAccounts
                .Where(x => NearbyHelper.NeedsPinPoint(x.NearbyAccount))
                .ToList();
            int index = 0;
            PinPointStatus = PinPointStatus = $"{1} /{queue.Count}";
            PinPointProgress = 0;
            foreach (var item in queue)
            {
                // Items are located strictly one at a time, in list order. For example, with 4
                // items, after the second one finishes, index is 2 and PinPointProgress is 2 / 4 =
                // 0.5.
                await item.PinPoint();
                index++;
                PinPointStatus = $"{index + 1} /{queue.Count}";
                PinPointProgress = ((double)index) / queue.Count;
            }
            IsNotPinPointing = true;
            IsPinPointing = false;
            PinPointAllButton?.SetVisible(true);
            // The message is sent with this view model as sender once every queued item has been
            // awaited, so subscribers of "NearbyRefresh" can reload.
            MessagingCenter.Send(this, "NearbyRefresh");
        }
        public PinPointListViewModel(INearbyRepository nearbyRepository, INavigationService navigationService)
        {
            _navigationService = navigationService;
            _nearbyRepository = nearbyRepository;
            AnalyticsScreenName = "PinPoint";
            PinPointAllCommand = new Command(HandlePinpointAllCommand);
            PinPointAllButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(GetType(), AccountIcons.PinPointAll), Translator.Translate("42789", "Locate All"), border: true) { Command = PinPointAllCommand };
            Titlebar = new TitlebarViewModel($"{Translator.Translate("9", "Accounts")}");
        }
        /// <summary>
        /// IsLoading is cleared and the locate-all state is enabled after LoadData returns, whether
        /// it loaded data or handled an exception.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            await LoadData();
            IsLoading = false;
            IsNotPinPointing = true;
        }
        public override void OnLoadingCancelled()
        {
            base.OnLoadingCancelled();
            // Cancelling the load also asks the nearby repository to cancel its pending work.
            _nearbyRepository.Cancel();
        }
        private async Task LoadData()
        {
            try
            {
                var nearby = await _nearbyRepository.GetMyNearbyAccounts();
                // The collection is filled completely before it is assigned, so the view gets one
                // property change instead of one per account.
                var cells = new ObservableCollection<MappableNearbyCellModel>();
                // A null result leaves NearbyAccounts unset and skips the no-data check.
                if (nearby != null)
                {
                    foreach (var account in nearby)
                    {
                        cells.Add(new MappableNearbyCellModel(account, _nearbyRepository, AnalyticsScreenName));
                    }
                    NearbyAccounts = cells;
                    CheckNoDataFound(NearbyAccounts.Count, "");
                }
            }
            catch (CalvetroAuthenticationException eae)
            {
                await Utilities.HandleAuthenticationException(eae);
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex);
            }

        }
    }
}
