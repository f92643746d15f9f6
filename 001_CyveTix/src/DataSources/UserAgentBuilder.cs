namespace CyveTix.DataSources;

/// <summary>
/// The User-Agent that every request sends: the app's display name without spaces, a slash and
/// its version, e.g. "CalvetroSynergy/1.2.0".
/// </summary>
public class UserAgentBuilder
{
    public UserAgentBuilder(string appName, string version)
    {
        UserAgent = $"{(appName ?? "App").Replace(" ", string.Empty)}/{version}";
    }

    public string UserAgent { get; }
}
