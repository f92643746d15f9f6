namespace CyveTix.DataSources;

/// <summary>
/// UnKnown is the default value (0).
/// </summary>
public enum AuthenticationMode
{
    UnKnown,
    Credentials,
    FID,
    CalvetroOnline,

    // Older names of the token sign-in (FID) that some data sources still use.
    OAuth = FID,
    Token = FID,
    EnterpriseIdentity = FID
}
