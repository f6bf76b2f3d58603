/*
 * Implements local storage by forwarding key/value reads and writes to the CredentialStore.
 */
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace Mobile.Core.Adapters;

public class LocalStorageAdapter : ILocalStorageAdapter
{
    /// <summary>
    /// Resolved from the service locator on every access rather than held in a field.
    /// </summary>
    private CredentialStore _credentialStore => Client.Core.Helpers.Services.Get<CredentialStore>();
    
    public void SetValue(string key, string value)
    {
        _credentialStore.SetLocalStorageValue(key, value);
    }

    public string GetValue(string key)
    {
        return _credentialStore.GetLocalStorageValue(key);
    }
}
