/*
 * Holds the SQL text for the Setting key/value table. The upsert replaces a conflicting row, so
 * columns it omits, such as FullSyncPending, reset to defaults.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class SettingsSql
{
    public const string Upsert =
        @"
        insert or replace into Setting (
            Key,
            Value
        ) values (
            @Key,
            @Value
        )
        ";

    /// <summary>
    /// NOCASE folds ASCII case only, so keys differing just in letter case match.
    /// </summary>
    public const string GetByKey = "select * from Setting where Key = @Key COLLATE NOCASE";
}
