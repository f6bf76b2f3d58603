/*
 * Holds the SQL text for users, stored in the Employee table. A save is UpsertId then UpdateUser,
 * which carries the newer-date guard.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class UserSql
{
    public const string UpsertId = "insert into Employee (Id) select @Id where not exists (select Id from Employee where Id = @Id)";

    public const string UpdateUser =
        @"
        update Employee set
            UserName = @UserName,
            FirstName = @FirstName,
            LastName = @LastName,
            PhoneNumber = @PhoneNumber,
            LastUpdatedDate = @LastUpdatedDate,
            FullSyncPending = 0
        where Id = @Id and (LastUpdatedDate is null or LastUpdatedDate <= @LastUpdatedDate)
        ";

    public const string Delete =
        @"delete from Employee where Id = @Id";

    public const string GetByUserName =
        @"select * from Employee where UserName = @UserName";

    public const string GetById =
        @"select * from Employee where Id = @Id";

    /// <summary>
    /// Clears RevisionId only if it still equals the revision that was uploaded. A row whose
    /// RevisionId changed in the meantime keeps it, and SyncSql.DeleteUsers keeps skipping that
    /// row.
    /// </summary>
    public const string SetAsUploaded =
        @"update Employee set RevisionId = null where Id = @Id and RevisionId = @RevisionId";
}
