/*
 * Declares key-based local storage of raw strings, plus typed get and set for class values stored
 * as JSON.
 */
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Newtonsoft.Json;

namespace Mobile.Core.Clients;

public interface ILocalStorageClient
{
    void SetValue(string key, string value);
    string GetValue(string key);
    void SetJsonValue<T>(string key, T value) where T : class;
    T GetJsonValue<T>(string key) where T : class;
}
