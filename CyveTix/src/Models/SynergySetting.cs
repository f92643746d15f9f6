namespace CyveTix.Models;

/// <summary>
/// One setting read from the server, keyed by Name in SynergySettingsCollection.
/// </summary>
public class SynergySetting
{
    public string Name { get; set; }

    public object Value { get; set; }
}
