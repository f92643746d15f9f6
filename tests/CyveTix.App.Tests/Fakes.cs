/*
 * Two test doubles shared by the app tests. MemorySettings implements ISettings over a single
 * string dictionary. Every typed setter stores text, and every getter parses it back, with objects
 * and credentials round-tripped through JSON. TestApplicationInfo is application info whose menu
 * is passed in, so tests can hand BuildMenu items of their choosing.
 */
using System.Collections.Generic;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using Newtonsoft.Json;

namespace CyveTix.App.Tests;

/// <summary>
/// Settings kept in memory, in place of the device's preferences.
/// </summary>
public class MemorySettings : ISettings
{
    /// <summary>
    /// All types share one key space. A key written through SetStringValue with non-numeric text
    /// and then read as int makes int.Parse throw FormatException.
    /// </summary>
    private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

    public void SetStringValue(string settingKey, string value) => _values[settingKey] = value;
    /// <summary>
    /// A missing key gives null. The typed getters give their default instead.
    /// </summary>
    public string GetStringValue(string settingKey) => _values.TryGetValue(settingKey, out var value) ? value : null;
    public void SetBoolValue(string settingKey, bool value) => _values[settingKey] = value.ToString();
    public bool GetBoolValue(string settingKey) => GetBoolValue(settingKey, false);
    public bool GetBoolValue(string settingKey, bool defaultValue) => _values.TryGetValue(settingKey, out var value) ? bool.Parse(value) : defaultValue;
    public void SetIntValue(string settingKey, int value) => _values[settingKey] = value.ToString();
    public int GetIntValue(string settingKey) => GetIntValue(settingKey, 0);
    public int GetIntValue(string settingKey, int defaultValue) => _values.TryGetValue(settingKey, out var value) ? int.Parse(value) : defaultValue;
    public void SetLongValue(string settingKey, long value) => _values[settingKey] = value.ToString();
    /// <summary>
    /// There is no overload with a default here; a missing key gives 0.
    /// </summary>
    public long GetLongValue(string settingKey) => _values.TryGetValue(settingKey, out var value) ? long.Parse(value) : 0;
    public void SetObject<T>(string settingKey, T value) => _values[settingKey] = JsonConvert.SerializeObject(value);
    /// <summary>
    /// A missing key gives default(T), which is null for reference types.
    /// </summary>
    public T GetObject<T>(string settingKey) => _values.TryGetValue(settingKey, out var value) ? JsonConvert.DeserializeObject<T>(value) : default;
    public void SetCredentials(System.Net.NetworkCredential credential) => SetObject("credentials", credential);
    public System.Net.NetworkCredential GetCredentials() => GetObject<System.Net.NetworkCredential>("credentials");
    /// <summary>
    /// Stores the value's ToString text, or null. GetPushIdentifier returns that string, not an
    /// object of the original type.
    /// </summary>
    public void SetPushIdentifier(string settingKey, object value) => _values[settingKey] = value?.ToString();
    public object GetPushIdentifier(string settingKey) => GetStringValue(settingKey);
    public void Clear() => _values.Clear();
}

/// <summary>
/// An app's information with a menu of its own.
/// </summary>
public class TestApplicationInfo : CoreApplicationInfo
{
    public TestApplicationInfo(List<IMenuItem> menu)
    {
        // Menu has a protected setter, so the constructor is how tests supply items.
        Menu = menu;
    }

    public override string AppIdentifier => "CyveTix.App.Tests";
    public override string AppDisplayName => "Test";
    public override string AndroidAnalyticsProperty => null;
    public override string iOSAnalyticsProperty => null;
    public override string UWPAnalyticsProperty => null;
    public override string ApplicationGlyph => null;
    public override List<IMenuItem> Menu { get; protected set; }
}
