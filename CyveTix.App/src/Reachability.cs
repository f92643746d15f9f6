/*
 * Reports network reachability from Xamarin.Essentials connectivity data, both on demand and as an
 * event when connectivity changes, with both paths mapping access and connection profiles to a
 * NetworkStatus through one shared rule.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;

using System;

using Xamarin.Essentials;

namespace CyveTix.App
{
    public class Reachability : IReachability
    {
        public event EventHandler<NetworkStatus> ReachabilityChanged;

        public Reachability()
        {
            // Subscribes to the static Connectivity event at construction, so each instance adds
            // its own handler; PlatformSetup registers this type as a singleton.
            Xamarin.Essentials.Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        public NetworkStatus GetNetworkStatus()
        {
            return GetStatus(Connectivity.NetworkAccess, Connectivity.ConnectionProfiles);
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            ReachabilityChanged?.Invoke(this, GetStatus(e.NetworkAccess, e.ConnectionProfiles));
        }

        /// <summary>
        /// Only NetworkAccess.None yields NotReachable; any other access counts as reachable. It is
        /// reported as carrier data if a Cellular or Bluetooth profile is present, else as WiFi.
        /// Example: Internet with WiFi and Cellular profiles gives ReachableViaCarrierDataNetwork,
        /// and Internet with null profiles gives ReachableViaWiFiNetwork.
        /// </summary>
        private NetworkStatus GetStatus(NetworkAccess access, System.Collections.Generic.IEnumerable<Xamarin.Essentials.ConnectionProfile> profiles)
        {
            var networkStatus = NetworkStatus.NotReachable;

            if (access != NetworkAccess.None)
            {
                networkStatus = NetworkStatus.ReachableViaWiFiNetwork;

                var connectionProfiles = profiles != null
                    ? System.Linq.Enumerable.ToList(profiles)
                    : new System.Collections.Generic.List<ConnectionProfile>();

                if (connectionProfiles.Contains(ConnectionProfile.Cellular) ||
                    connectionProfiles.Contains(ConnectionProfile.Bluetooth))
                {
                    networkStatus = NetworkStatus.ReachableViaCarrierDataNetwork;
                }
            }

            return networkStatus;
        }
    }
}
