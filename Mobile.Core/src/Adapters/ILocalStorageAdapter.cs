/*
 * Declares reading and writing string values in local storage by key.
 */
namespace Mobile.Core.Adapters;

public interface ILocalStorageAdapter
{
    void SetValue(string key, string value);
    string GetValue(string key);
}
