/*
 * Holds the SQL text for the Folder table, where a save is UpsertId followed by UpdateFolder.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class FolderSql
{
    public const string UpsertId = "insert into Folder (Id) select @Id where not exists (select Id from Folder where Id = @Id)";

    /// <summary>
    /// Skips the update when the stored LastUpdatedDate is newer than the incoming one. It clears
    /// FullSyncPending so that the full-sync sweep keeps the row.
    /// </summary>
    public const string UpdateFolder =
        @"
        update Folder set
            Id = @Id,
            Name = @Name,
            LastUpdatedDate = @LastUpdatedDate,
            FullSyncPending = 0
        where Id = @Id and (LastUpdatedDate is null or LastUpdatedDate <= @LastUpdatedDate)
        ";

    public const string Delete =
        @"delete from Folder where Id = @Id";

    public const string DeleteAll =
        @"delete from Folder";
}
