/*
 * Holds the SQL text for ItemCollection. UpsertId plus UpdateMinimalItemCollection records a
 * change and flags it for download. GetItemCollectionsToDownload lists the flagged ids, and Upsert
 * stores the full value.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class ItemCollectionSql
{
    public const string UpsertId = "insert into ItemCollection (Id) select @Id where not exists (select Id from ItemCollection where Id = @Id)";

    /// <summary>
    /// Leaves Value untouched and only marks the row for download, provided the incoming date is
    /// not older.
    /// </summary>
    public const string UpdateMinimalItemCollection =
        @"
        update ItemCollection set
            LastUpdatedDate = @LastUpdatedDate,
            DownloadRequired = 1,
            FullSyncPending = 0
        where Id = @Id and (LastUpdatedDate is null or LastUpdatedDate <= @LastUpdatedDate)
        ";

    public const string Delete =
        @"delete from ItemCollection where Id = @Id";

    public const string DeleteAll =
        @"delete from ItemCollection";

    public const string GetItemCollectionsToDownload = "select Id from ItemCollection where DownloadRequired = 1";

    /// <summary>
    /// Replaces the whole row, so FullSyncPending goes back to its column default; DownloadRequired
    /// is passed explicitly.
    /// </summary>
    public const string Upsert =
        @"
        insert or replace into ItemCollection (
            Id,
            Value,
            DownloadRequired,
            LastUpdatedDate
        ) values (
            @Id,
            @Value,
            @DownloadRequired,
            @LastUpdatedDate
        )
        ";
}
