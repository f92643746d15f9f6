/*
 * Reports the current NetworkStatus and raises ReachabilityChanged with a NetworkStatus argument.
 */
namespace CyveTix.DataSources.Interfaces;
using System;
using CyveTix.Helpers;

public interface IReachability
{
    NetworkStatus GetNetworkStatus();

    event EventHandler<NetworkStatus> ReachabilityChanged;
}
