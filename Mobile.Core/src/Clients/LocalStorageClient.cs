using DrabeRia.Common.Utilities;
using Mobile.Core.Adapters;

namespace Mobile.Core.Clients;

/// <summary>
/// Platform Agnostic client for storing key/value pair in local device cache.
/// </summary>
public class LocalStorageClient : ILocalStorageClient
{
    private readonly ILocalStorageAdapter _adapter;

    public LocalStorageClient(ILocalStorageAdapter adapter)
    {
        _adapter = adapter;
    }

    public void SetValue(string key, string value)
    {
        _adapter.SetValue(key, value);
    }

    public string GetValue(string key)
    {
        return _adapter.GetValue(key);
    }

    /// <summary>
    /// A null value is stored as no value.
    /// </summary>
    public void SetJsonValue<T>(string key, T value) where T : class
    {
        SetValue(key, value?.ToJson());
    }

    /// <summary>
    /// Returns null when the key has no value instead of trying to parse it.
    /// </summary>
    public T GetJsonValue<T>(string key) where T : class
    {
        return GetValue(key)?.FromJson<T>();
    }
}
