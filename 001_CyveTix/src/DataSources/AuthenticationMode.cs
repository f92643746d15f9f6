namespace CyveTix.DataSources;

/// <summary>
/// UnKnown is the default value (0).
/// </summary>
public enum AuthenticationMode
{
    UnKnown,
    Credentials,
    FID,
    CalvetroOnline
}
