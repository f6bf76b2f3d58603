using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;
using DrabeRia.Common.Utilities;

namespace Mobile.Core.Data.Repositories;

public class SettingsRepository : RepositoryBase, ISettingsRepository
{
    public SettingsRepository(ILogger<SettingsRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public void SaveStringSetting(string key, string value) => Execute(SettingsSql.Upsert, new { Key = key, Value = value });

    public void SaveBoolSetting(string key, bool value) => SaveStringSetting(key, ConverterAdapter.ToBoolString(value));

    public void SaveIntSetting(string key, int value) => SaveStringSetting(key, value.ToString());

    /// <summary>
    /// A null value is saved as null, which GetJsonSetting returns as null.
    /// </summary>
    public void SaveJsonSetting<T>(string key, T value) where T : class => SaveStringSetting(key, value?.ToJson());

    public void SaveSettings(IDictionary<string, string> data)
    {
        foreach (var setting in data)
        {
            // One upsert per pair. If one fails, the later pairs are not written.
            SaveStringSetting(setting.Key, setting.Value);
        }
    }

    public string GetStringSetting(string key) => GetOne<SettingDbo>(SettingsSql.GetByKey, new { Key = key })?.Value;

    /// <summary>
    /// A missing key, or text that bool.TryParse rejects, gives null and not false.
    /// </summary>
    public bool? GetBoolSetting(string key) => bool.TryParse(GetStringSetting(key), out var value) ? value : null;

    /// <summary>
    /// The same for ints: missing or unparsable text gives null.
    /// </summary>
    public int? GetIntSetting(string key) => int.TryParse(GetStringSetting(key), out var value) ? value : null;

    public T GetJsonSetting<T>(string key) where T : class => GetStringSetting(key)?.FromJson<T>();
}
