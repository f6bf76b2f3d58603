/*
 * Declares key-value settings storage for string, bool, int and JSON-serialized class values, plus
 * saving a dictionary of string settings at once.
 */
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface ISettingsRepository : IRepository
{
    void SaveStringSetting(string key, string value);
    void SaveBoolSetting(string key, bool value);
    void SaveIntSetting(string key, int value);
    void SaveJsonSetting<T>(string key, T value) where T : class;
    void SaveSettings(IDictionary<string, string> data);
    string GetStringSetting(string key);
    /// <summary>
    /// The bool and int getters are nullable, so callers must handle a null result.
    /// </summary>
    bool? GetBoolSetting(string key);
    int? GetIntSetting(string key);
    T GetJsonSetting<T>(string key) where T : class;
}
