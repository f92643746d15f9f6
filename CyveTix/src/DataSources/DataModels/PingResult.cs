namespace CyveTix.DataSources.DataModels;

/// <summary>
/// Outcome of a server ping, with the authentication scheme the server reported.
/// </summary>
public class PingResult
{
    public string AuthenticationScheme { get; set; }

    public PingStatus Status { get; set; }
}

public enum PingStatus
{
    Unknown,
    Success,
    Failed,
    CertificateError,
    Fid,

    // Outcomes that the login screens handle and that this ping does not report.
    AllowSelfSigned,
    ErrorInvalid,
    AuthenticationNotSupported,

    // The names the login screens use for the outcomes above.
    Ok = Success,
    OK = Success,
    NeedForDeveloper = Fid,
    UriCertificateNotValid = CertificateError,
    ErrorNotTrusted = CertificateError,
    Unavailable = Failed,
    ServerNotReached = Failed,
    ErrorUnknown = Failed
}
