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
    Fid
}
