/*
 * Holds the SQL text for the Tag table, saved by UpsertId then UpdateTag with the same newer-date
 * guard used for folders and groups.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class TagSql
{
    public const string UpsertId = "insert into Tag (Id) select @Id where not exists (select Id from Tag where Id = @Id)";

    public const string UpdateTag =
        @"
        update Tag set
            Id = @Id,
            Name = @Name,
            LastUpdatedDate = @LastUpdatedDate,
            FullSyncPending = 0
        where Id = @Id and (LastUpdatedDate is null or LastUpdatedDate <= @LastUpdatedDate)
        ";

    public const string Delete =
        @"delete from Tag where Id = @Id";

    /// <summary>
    /// Removes every tag regardless of FullSyncPending.
    /// </summary>
    public const string DeleteAll =
        @"delete from Tag";
}
