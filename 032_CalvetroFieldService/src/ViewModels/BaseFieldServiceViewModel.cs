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
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            HandleReachability();
        }

        /// <summary>
        /// Does nothing by default; the subscription in the constructor is never removed.
        /// </summary>
        protected virtual void HandleReachability()
        {

        }
    }
}
