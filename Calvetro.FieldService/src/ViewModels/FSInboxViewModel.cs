/*
 * Extends the request inbox with tips for local working mode. The "FieldServiceLocal" setting is
 * read when the instance is built and again on every connectivity change, and each change also
 * records whether internet access is missing. While local and connected, a tip is shown on
 * initialization and the first add is cancelled, unless that tip is already stored as read. A
 * dismissed tip is stored as read through TipHelper, so it does not appear again.
 */
using System;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Helpers;
using TorveDor.Request.DataSources;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    internal class FSInboxViewModel :InboxViewModel
    {
        private readonly ISettings _settings;
        private readonly ISettingsDataSource _settingsDataSource;
        private bool _isLocal;
        /// <summary>
        /// Starts false and is set only by a connectivity change, so the device counts as connected
        /// until the first change.
        /// </summary>
        private bool _isDisconnected;

        public FSInboxViewModel(IRequestRepository requestRepository, INavigationService navigationService, IRequestSettingsDataSource settingsDataSource, IApplicationInfo applicationInfo, ISettings settings, ISettingsDataSource realsettingsDataSource) : base(navigationService, requestRepository, settingsDataSource)
        {
            _settings = settings;
            _settingsDataSource = realsettingsDataSource;
            // Subscribed to a static event through a weak reference, so the handler does not
            // keep this instance reachable once it is no longer used.
            BaseFieldServiceViewModel.SubscribeConnectivityWeak(this, (target, sender, e) => target.Connectivity_ConnectivityChanged(sender, e));

            _isLocal = _settings.GetBoolValue("FieldServiceLocal");
        }

        /// <summary>
        /// Reads the setting again as well, so a change of local mode is picked up whenever
        /// connectivity changes.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            _isLocal = _settings.GetBoolValue("FieldServiceLocal");

            _isDisconnected = Connectivity.NetworkAccess != NetworkAccess.Internet;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Shown only when connected, local and not yet read.
            if (!_isDisconnected && _isLocal && !_settingsDataSource.TipsRead.Contains(FieldServiceTooltips.LocalInbox))
            {
                ShowTip(FieldServiceTooltips.LocalInbox, Translator.Translate("4409", "When working locally, the Workflow list is always retrieved online. Please be sure to have an internet connection."), LayoutOptions.Center, LayoutOptions.Center, new Thickness(16), TipHelper.TipDirection.BottomRight);
            }
        }

        protected override void HandleAddCommand()
        {
            // On the first add in local mode the tip is shown and the add is cancelled. Once the
            // tip is dismissed it is stored as read, and the next tap goes on to add.
            if(_isLocal && !_isDisconnected  && !_settingsDataSource.TipsRead.Contains(FieldServiceTooltips.NewRequestWhenLocal))
            {
                ShowTip(FieldServiceTooltips.NewRequestWhenLocal, Translator.Translate("43971", "When working locally, you will be able to create a request if you have an internet connection." + "Saving a request will directly save it in Synergy." + "Internet connection is not available"), LayoutOptions.Center, LayoutOptions.Center, new Thickness(16), TipHelper.TipDirection.BottomRight);

                return;
            }

            // This also runs when not in local mode, so after any completed add the tip counts as
            // read and will not show later in local mode.
            TipHelper.StoreReadSetting(FieldServiceTooltips.NewRequestWhenLocal, this._settingsDataSource);

            base.HandleAddCommand();
        }

        /// <summary>
        /// Every dismissed tip, including the inbox tip, is stored as read under its identifier.
        /// </summary>
        public override void TipDismissed(string identifier)
        {
            base.TipDismissed(identifier);

            TipHelper.StoreReadSetting(identifier, _settingsDataSource);
        }
    }
}
