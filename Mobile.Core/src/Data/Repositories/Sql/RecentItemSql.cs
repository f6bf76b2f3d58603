/*
 * Records access to an item, replacing any row that conflicts on a unique key.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class RecentItemSql
{
    public const string Upsert = "insert or replace into RecentItem (Id, ItemType, AccessDate) values (@Id, @ItemType, @AccessDate)";
}
