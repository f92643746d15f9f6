using System;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Models;
using Calvetro.FieldService.Repositories;
using Xamarin.Essentials;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// Page base that re-runs HandleReachability on every connectivity change; subclasses override
    /// it to react.
    /// </summary>
    public class BaseFieldServiceViewModel : BaseViewModel
    {
        public BaseFieldServiceViewModel()
        {
            // Subscribed to a static event through a weak reference, so the handler does not
            // keep this instance reachable once it is no longer used.
            SubscribeConnectivityWeak(this, (target, sender, e) => target.Connectivity_ConnectivityChanged(sender, e));
        }

        /// <summary>
        /// Passes connectivity changes on to the view model while it lives; the handler removes
        /// itself once the view model has been collected.
        /// </summary>
        internal static void SubscribeConnectivityWeak<T>(T viewModel, Action<T, object, ConnectivityChangedEventArgs> changed) where T : class
        {
            var weak = new WeakReference<T>(viewModel);
            EventHandler<ConnectivityChangedEventArgs> handler = null;
            handler = (sender, e) =>
            {
                if (weak.TryGetTarget(out var target))
                    changed(target, sender, e);
                else
                    Connectivity.ConnectivityChanged -= handler;
            };
            Connectivity.ConnectivityChanged += handler;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            HandleReachability();
        }

        /// <summary>
        /// Does nothing by default.
        /// </summary>
        protected virtual void HandleReachability()
        {

        }
    }
}
