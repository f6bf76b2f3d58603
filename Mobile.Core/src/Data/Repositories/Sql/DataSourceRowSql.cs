/*
 * Holds the SQL text for the DataSourceRow table, with values bound by name to the @-prefixed
 * parameters.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class DataSourceRowSql
{
    /// <summary>
    /// Returns at most one row, the one with the greatest LastUpdatedDate for the data source.
    /// </summary>
    public const string GetLatestRow =
        @"select * from DataSourceRow where DataSourceId = @DataSourceId order by LastUpdatedDate desc limit 1";

    public const string DeleteAllRowsForDataSource =
        @"delete from DataSourceRow where DataSourceId = @DataSourceId";
        
    public const string Delete =
        @"delete from DataSourceRow where Id = @Id";

    /// <summary>
    /// SQLite's insert or replace deletes any row that conflicts on a unique key and inserts a new
    /// one. Columns not listed here, such as FullSyncPending, therefore go back to their defaults.
    /// </summary>
    public const string Upsert =
        @"
        insert or replace into DataSourceRow (
            Id,
            DataSourceId,
            KeyColumn,
            Value,
            Index1,
            Index2,
            Index3,
            Index4,
            Index5,
            LastUpdatedDate
        ) VALUES (
            @Id,
            @DataSourceId,
            @KeyColumn,
            @Value,
            @Index1,
            @Index2,
            @Index3,
            @Index4,
            @Index5,
            @LastUpdatedDate
        )
        ";
}
