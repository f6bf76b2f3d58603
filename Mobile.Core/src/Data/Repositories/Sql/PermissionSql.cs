/*
 * Holds the SQL text for the Permission key/value table, with a replace-style upsert and a key
 * lookup.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class PermissionSql
{
    public const string Upsert =
        @"
        insert or replace into Permission (
            Key,
            Value
        ) values (
            @Key,
            @Value
        )
        ";

    /// <summary>
    /// NOCASE folds ASCII case only, so "Edit" and "edit" find the same row.
    /// </summary>
    public const string GetByKey = "select * from Permission where Key = @Key COLLATE NOCASE";
}
