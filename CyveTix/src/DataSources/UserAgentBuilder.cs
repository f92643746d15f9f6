namespace CyveTix.DataSources;

/// <summary>
/// The User-Agent that every request sends: the app's display name and its version as one product
/// token, e.g. "CalvetroSynergy/1.2.0". Spaces are left out, as a header product token has none.
/// </summary>
public class UserAgentBuilder
{
    public UserAgentBuilder(string appName, string version)
    {
        var product = (appName ?? string.Empty).Replace(" ", string.Empty);
        UserAgent = string.IsNullOrWhiteSpace(version) ? product : $"{product}/{version.Replace(" ", string.Empty)}";
    }

    public string UserAgent { get; }
}
