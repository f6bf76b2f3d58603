/*
 * Holds the SQL text for the DataSource table. A save is two steps: UpsertId makes sure a row
 * exists, then UpdateMinimal or Update fills it. The update statements change nothing when no row
 * exists, so UpsertId has to run before them.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class DataSourceSql
{
    /// <summary>
    /// Inserts a bare row holding only the Id when none exists, and leaves an existing row
    /// untouched.
    /// </summary>
    public const string UpsertId = "insert into DataSource (Id) select @Id where not exists (select Id from DataSource where Id = @Id)";

    /// <summary>
    /// Writes only when the stored date is null or not newer than the incoming one, so an older
    /// change never overwrites a newer one. For example, stored 10:05 and incoming 10:00 updates
    /// nothing. It also flags the data source for download and clears the full-sync mark.
    /// </summary>
    public const string UpdateMinimal =
        @"
        update DataSource set
            LastUpdatedDate = @LastUpdatedDate,
            DownloadRequired = 1,
            FullSyncPending = 0,
            RowsSyncDate = @RowsSyncDate,
            NewBlobAvailable = @NewBlobAvailable
        where Id = @Id and (LastUpdatedDate is null or LastUpdatedDate <= @LastUpdatedDate)
        ";

    public const string Delete =
        @"delete from DataSource where Id = @Id";

    public const string SetRowsToNeedDownloading =
        @"
        update DataSource set
            DownloadRowsRequired = 1,
            RowsSyncDate = @RowsSyncDate
        where Id = @Id
        ";

    public const string GetDataSourcesToDownload =
        @"select Id, RowsSyncDate from DataSource where DownloadRequired = 1";

    public const string GetDataSourcesToDownloadRowsFor =
        @"select Id, RowsSyncDate from DataSource where DownloadRowsRequired = 1";

    public const string Update =
        @"
        update DataSource set
            Name = @Name,
            ColumnNames = @ColumnNames,
            CopyLocal = @CopyLocal,
            LastUpdatedDate = @LastUpdatedDate,
            DownloadRequired = @DownloadRequired
        where Id = @Id
        ";

    /// <summary>
    /// Clears both row-download flags and the rows sync date together.
    /// </summary>
    public const string SetAsRowsDownloaded =
        @"
        update DataSource set 
            DownloadingRows = 0, 
            DownloadRowsRequired = 0, 
            RowsSyncDate = null 
        where Id = @Id";
}
