/*
 * Base for popup view models that show a title bar with a connection status. The constructor
 * subscribes weakly to connectivity changes, creates the title bar hidden, and closes the popup
 * when its close button is tapped. HandleReachability shows Offline when the local setting is on,
 * and otherwise Connected or Disconnected depending on internet access.
 */
using System;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using Calvetro.FieldService.Controls.ViewModels;
using Xamarin.Essentials;

namespace Calvetro.FieldService.ViewModels
{
    public partial class BaseFieldServicePopupViewModel : BasePopupViewModel
    {
        private readonly ISettings _settings;

        private ConnectionPopoverTitlebarViewModel _titlebar;
        public ConnectionPopoverTitlebarViewModel Titlebar { get => _titlebar; set => SetProperty(ref _titlebar, value); }

        public BaseFieldServicePopupViewModel(
            ISettings settings
            )
        {
            _settings = settings;
            // Subscribed to a static event through a weak reference, so the handler does not
            // keep this instance reachable once it is no longer used.
            BaseFieldServiceViewModel.SubscribeConnectivityWeak(this, (target, sender, e) => target.Connectivity_ConnectivityChanged(sender, e));
            // Created with the current Title; subclasses replace it later through SetTitle.
            Titlebar = new ConnectionPopoverTitlebarViewModel(Title, "");
            HideTitleBar();
            Titlebar.CloseTapped += Titlebar_CloseTapped;
        }

        public void SetTitle(string title)
        {
            Titlebar.SetTitle(title);
        }

        private void Titlebar_CloseTapped(object sender, EventArgs e)
        {
            Close(true);
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            HandleReachability();
        }

        protected virtual void HandleReachability()
        {
            // The local setting takes precedence over actual network access.
            if (_settings.GetBoolValue("FieldServiceLocal"))
            {
                Titlebar?.SetStatus(ConnectionStatus.Offline);
            }
            else
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Titlebar?.SetStatus(ConnectionStatus.Disconnected);
                }
                else
                {
                    Titlebar?.SetStatus(ConnectionStatus.Connected);
                }
            }
        }
    }
}
