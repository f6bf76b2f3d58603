/*
 * Holds the SQL text for the Group table; the name is bracketed because GROUP is an SQL keyword.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class GroupSql
{
    public const string UpsertId = "insert into [Group] (Id) select @Id where not exists (select Id from [Group] where Id = @Id)";

    /// <summary>
    /// Uses the same date guard as the other updates: only an equal or newer LastUpdatedDate is
    /// written.
    /// </summary>
    public const string UpdateGroup =
        @"
        update [Group] set
            Id = @Id,
            Name = @Name,
            LastUpdatedDate = @LastUpdatedDate,
            FullSyncPending = 0
        where Id = @Id and (LastUpdatedDate is null or LastUpdatedDate <= @LastUpdatedDate)
        ";

    public const string Delete =
        @"delete from [Group] where Id = @Id";
}
