/*
 * Provides in-memory fakes for the Synergy tests. MemorySettings keeps every setting as a string
 * in a dictionary. Its typed getters parse the stored string back, or fall back to a default when
 * the key is missing, and objects round-trip through Json.NET. Two DispatchProxy classes answer
 * interface calls without any real implementation; a test makes one with DispatchProxy.Create and
 * casts it back to its own class to read or set its state.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using Newtonsoft.Json;

namespace Calvetro.Synergy.Tests;

/// <summary>
/// The device's settings store, kept in memory.
/// </summary>
public class MemorySettings : ISettings
{
    private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

    private string Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

    public void SetStringValue(string settingKey, string value) => _values[settingKey] = value;
    public string GetStringValue(string settingKey) => Get(settingKey);
    public void SetBoolValue(string settingKey, bool value) => _values[settingKey] = value.ToString();
    public bool GetBoolValue(string settingKey) => GetBoolValue(settingKey, false);
    /// <summary>
    /// A missing key gives the default, but a stored string that is not a bool makes bool.Parse
    /// throw; SetBoolValue always writes text that bool.ToString produced, which parses back.
    /// </summary>
    public bool GetBoolValue(string settingKey, bool defaultValue) => Get(settingKey) is string value ? bool.Parse(value) : defaultValue;
    public void SetIntValue(string settingKey, int value) => _values[settingKey] = value.ToString();
    public int GetIntValue(string settingKey) => GetIntValue(settingKey, 0);
    public int GetIntValue(string settingKey, int defaultValue) => Get(settingKey) is string value ? int.Parse(value) : defaultValue;
    public void SetLongValue(string settingKey, long value) => _values[settingKey] = value.ToString();
    public long GetLongValue(string settingKey) => Get(settingKey) is string value ? long.Parse(value) : 0;
    public void SetCredentials(System.Net.NetworkCredential credential) => SetObject("credentials", credential);
    public System.Net.NetworkCredential GetCredentials() => GetObject<System.Net.NetworkCredential>("credentials");
    /// <summary>
    /// Objects and credentials are stored as JSON text, so GetObject deserializes a new object
    /// instead of returning the instance that was set.
    /// </summary>
    public void SetObject<T>(string settingKey, T value) => _values[settingKey] = JsonConvert.SerializeObject(value);
    public T GetObject<T>(string settingKey) => Get(settingKey) is string value ? JsonConvert.DeserializeObject<T>(value) : default;
    /// <summary>
    /// A null identifier is stored as a null value, so reading it back gives null, the same as for
    /// a missing key.
    /// </summary>
    public void SetPushIdentifier(string settingKey, object value) => _values[settingKey] = value?.ToString();
    public object GetPushIdentifier(string settingKey) => Get(settingKey);
    public void Clear() => _values.Clear();
}

/// <summary>
/// Records the navigation calls made through it, as "Name" or "Name&lt;Type&gt;".
/// </summary>
public class NavigationRecorder : DispatchProxy
{
    public List<string> Calls { get; } = new List<string>();

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        // Only the first generic argument is recorded, by its simple type name, so a generic call
        // appears as SetSinglePage<IMenuSelectorViewModel>.
        var generic = targetMethod.IsGenericMethod ? "<" + targetMethod.GetGenericArguments()[0].Name + ">" : "";
        Calls.Add(targetMethod.Name + generic);
        // Methods that return Task get a completed task so that awaiting callers continue; every
        // other method gets null.
        return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
    }
}

/// <summary>
/// Answers every count that is asked of it with its Count.
/// </summary>
public class Counting : DispatchProxy
{
    public int Count { get; set; }

    /// <summary>
    /// Every call, whatever its method or arguments, returns a Task&lt;int&gt; holding Count, so
    /// this proxy fits only interfaces whose methods return Task&lt;int&gt;.
    /// </summary>
    protected override object Invoke(MethodInfo targetMethod, object[] args) => Task.FromResult(Count);

    public static T Create<T>(int count)
    {
        // Create<T, Counting> builds the proxy, and the double cast through object reaches the
        // Counting instance so its count can be set.
        var proxy = Create<T, Counting>();
        ((Counting)(object)proxy).Count = count;
        return proxy;
    }
}
