namespace CyveTix.Helpers;

/// <summary>
/// NoConnection is the default value (0).
/// </summary>
public enum NetworkStatus
{
    NoConnection,
    Wifi,
    Carrier
};
