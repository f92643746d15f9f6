/*
 * Binds one nearby account's locate state to a list row and runs the locate action. The
 * constructor sets the first status. PinPoint asks the repository to locate the account and saves
 * the location only when the account is not flagged as failed. Its finally block always recomputes
 * the status. UpdateStatus derives the label, colour and action visibility from NeedsPinPoint,
 * CanPinPoint, PinPointingFailed and IsBusy. Each setter notifies the view only when the value
 * really changes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using TorveDor.Account.Cells.CellViews;
using TorveDor.Account.Constants;
using TorveDor.Account.Helpers;
using TorveDor.Account.Models;
using TorveDor.Account.Repositories;
using Xamarin.Forms;

namespace TorveDor.Account.Cells.CellModels
{
    /// <summary>
    /// Row of the pinpoint list: one of my accounts with whether its address has been located
    /// on the map. The action locates the address and stores the position on the server.
    /// </summary>
    public class MappableNearbyCellModel : BaseCellModel<MappableNearbyCellView>
    {
        private readonly INearbyRepository _nearbyRepository;
        /// <summary>
        /// Screen name attached to the analytics events this row sends.
        /// </summary>
        private readonly string _analyticsScreenName;
        /// <summary>
        /// True while PinPoint runs; UpdateStatus keeps the action hidden while it is set.
        /// </summary>
        private bool _isBusy;
        private string _statusLabel;
        private Color _statusColor;
        private bool _actionVisible;

        public MappableNearbyCellModel(NearbyAccount account, INearbyRepository nearbyRepository, string analyticsScreenName)
        {
            NearbyAccount = account;
            _nearbyRepository = nearbyRepository;
            _analyticsScreenName = analyticsScreenName;
            AccountName = account.FullName;
            ActionLabel = Translator.TranslateToDo("Locate");
            ActionCommand = new Command(async () =>
            {
                // Taps that arrive while the action is hidden, such as during a running locate, do
                // nothing.
                if (ActionVisible)
                {
                    AnalyticsCore.SendEvent(_analyticsScreenName, "PinPointTapped");
                    await PinPoint();
                }
            });
            // Sets the status before any tap, so a row for an account that is already located
            // starts as Located with no action.
            UpdateStatus();
        }

        public NearbyAccount NearbyAccount { get; }
        public string AccountName { get; }
        public string ActionLabel { get; }
        public Stream ActionIcon => SvgIconLoader.GetStream(GetType(), AccountIcons.MyPosition);
        public ICommand ActionCommand { get; }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }

        public string StatusLabel
        {
            get => _statusLabel;
            private set
            {
                if (_statusLabel == value)
                    return;

                _statusLabel = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(StatusLabel)));
            }
        }

        public Color StatusColor
        {
            get => _statusColor;
            private set
            {
                if (_statusColor == value)
                    return;

                _statusColor = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(StatusColor)));
            }
        }

        public bool ActionVisible
        {
            get => _actionVisible;
            private set
            {
                if (_actionVisible == value)
                    return;

                _actionVisible = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActionVisible)));
            }
        }

        /// <summary>
        /// Locates the account's address and, when that succeeds, saves the position. Does nothing
        /// for an account that is already located or has no address to locate.
        /// </summary>
        public async Task PinPoint()
        {
            // PinPoint is public, so both conditions are checked again here rather than relying on
            // the command's visibility check.
            if (!NearbyAccount.NeedsPinPoint() || !NearbyAccount.CanPinPoint())
                return;

            IsBusy = true;
            // Hidden before the first await, so a second tap during the call is ignored by the
            // command's check.
            ActionVisible = false;
            try
            {
                await _nearbyRepository.PinPointNearbyAccount(NearbyAccount);
                // PinPointingFailed is read after the locate call, so the location is saved only
                // when the account was not flagged as failed.
                if (!NearbyAccount.PinPointingFailed)
                {
                    await _nearbyRepository.UpdateAddressLocation(NearbyAccount);
                }
            }
            catch (Exception ex)
            {
                // An exception from either locating or saving flags the account as failed. The row
                // then shows the could-not-locate status and the action stays hidden.
                NearbyAccount.PinPointingFailed = true;
                AnalyticsCore.SendException(ex, nameof(MappableNearbyCellModel), nameof(PinPoint));
            }
            finally
            {
                // IsBusy is cleared before UpdateStatus because ActionVisible requires it to be
                // false.
                IsBusy = false;
                UpdateStatus();
            }
        }

        private void UpdateStatus()
        {
            // Located applies only when no pinpoint is needed and no failure is flagged.
            if (!NearbyAccount.NeedsPinPoint() && !NearbyAccount.PinPointingFailed)
            {
                StatusLabel = Translator.TranslateToDo("Located");
                StatusColor = CalvetroColors.GreenMedium;
            }
            else if (NearbyAccount.PinPointingFailed || !NearbyAccount.CanPinPoint())
            {
                // Reached when a failure is flagged or there is no address to locate. For example,
                // an account with PinPointingFailed true lands here even if it still needs a
                // pinpoint.
                StatusLabel = Translator.TranslateToDo("Address could not be located");
                StatusColor = CalvetroColors.CrimsonMedium;
            }
            else
            {
                StatusLabel = Translator.TranslateToDo("Not located");
                StatusColor = CalvetroColors.NeutralDark;
            }

            // The action shows only for an idle account that needs a pinpoint, can get one and has
            // no failure flagged. It stays hidden while PinPointingFailed is set.
            ActionVisible = !IsBusy && NearbyAccount.NeedsPinPoint() && NearbyAccount.CanPinPoint() && !NearbyAccount.PinPointingFailed;
        }
    }
}
