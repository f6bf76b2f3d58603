/*
 * Holds the SQL text for QueuedFormAction: read all, read one form's actions, delete one by Id.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class QueuedFormActionSql
{
    public const string GetAll = "select * from QueuedFormAction";
    public const string GetFormForm = "select * from QueuedFormAction where FormId = @FormId";
    public const string Delete = "delete from QueuedFormAction where Id = @Id";
}
