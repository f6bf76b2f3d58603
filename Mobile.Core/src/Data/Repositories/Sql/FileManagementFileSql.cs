/*
 * Holds the SQL text for FileManagementFile rows: finding files to upload and resetting them once
 * uploaded.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class FileManagementFileSql
{
    public const string GetFilesToUpload =
        @"select * from FileManagementFile where FileType = 1 and Operation in (1, 2) and SerializedModel like @ContainsFormId";

    public const string SetAsUploaded =
        @"update FileManagementFile set Operation = 0, SerializedModel = @SerializedModel where Id = @Id";
}
