/*
 * Key-value settings store with typed setters and getters for string, bool, int, long and generic
 * objects. It also has dedicated slots for credentials and a push identifier, and a Clear method.
 */
using System.Net;

namespace CyveTix.DataSources.Interfaces;

public interface ISettings
{
    void SetStringValue(string settingKey, string value);

    string GetStringValue(string settingKey);

    void SetBoolValue(string settingKey, bool value);

    bool GetBoolValue(string settingKey);

    /// <summary>
    /// Bool and int each have an overload that takes a fallback value; long and string have none.
    /// </summary>
    bool GetBoolValue(string settingKey, bool defaultValue);

    void SetIntValue(string settingKey, int value);

    int GetIntValue(string settingKey);

    int GetIntValue(string settingKey, int defaultValue);

    void SetLongValue(string settingKey, long value);

    long GetLongValue(string settingKey);

    void SetCredentials(NetworkCredential credential);

    NetworkCredential GetCredentials();

    void SetObject<T>(string settingKey, T value);

    /// <summary>
    /// Generic pair, so a read must use the same T that was written under that key.
    /// </summary>
    T GetObject<T>(string settingKey);

    void SetPushIdentifier(string settingKey, object value);

    object GetPushIdentifier(string settingKey);

    void Clear();
}
