namespace CyveTix.Helpers;

/// <summary>
/// NoConnection is the default value (0).
/// </summary>
public enum NetworkStatus
{
    NoConnection,
    Wifi,
    Carrier,

    // The names the callers use for the same states.
    NotReachable = NoConnection,
    Offline = NoConnection,
    ReachableViaWiFiNetwork = Wifi,
    ReachableWithWifi = Wifi,
    Free = Wifi,
    ReachableViaCarrierDataNetwork = Carrier
};
