/*
 * Holds the SQL text for the Template table. Saves follow the UpsertId-then-UpdateTemplate
 * pattern. Other statements hide or delete templates, copy folder names in, mark files present,
 * record last use, and move a folder's templates to the root.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class TemplateSql
{
    public const string GetAll = "select * from Template";
    public const string GetById = "select * from Template where Id = @Id";

    public const string GetTemplatesNeedingThumbnails =
        @"
        select
            Id as TemplateId,
            FileId
        from Template
        where FileId is not null and FileId <> @EmptyGuid and ThumbPath is null
        ";

    public const string UpsertId = "insert into Template (Id) select @Id where not exists (select Id from Template where Id = @Id)";

    /// <summary>
    /// Unlike the other entity updates, this has no date guard: whenever the Id exists, it
    /// overwrites the fields regardless of which date is newer.
    /// </summary>
    public const string UpdateTemplate =
        @"
        update Template set
            Name = @Name,
            VersionId = @VersionId,
            FolderId = @FolderId,
            FileId = @FileId,
            LastUpdatedDate = @LastUpdatedDate,
            SyncLevel = @SyncLevel,
            HideTemplate = @HideTemplate,
            ValueIsDto = @ValueIsDto,
            FullSyncPending = 0,

            -- legacy properties
            UpdateRequired = @UpdateRequired

        where Id = @Id
        ";

    public const string Hide = "update Template set HideTemplate = 1 where Id = @Id";

    public const string Delete = "delete from Template where Id = @Id";
    public const string DeleteAll = "delete from Template";

    /// <summary>
    /// Copies each template's folder name into Template.Folder; a FolderId with no matching folder
    /// yields null.
    /// </summary>
    public const string SetFolderNames =
        "update Template set Folder = (select Name from Folder where Id = Template.FolderId)";

    /// <summary>
    /// Matches only when VersionId equals the given version, so marking an older version leaves the
    /// template unchanged.
    /// </summary>
    public const string SetAllFilesExist =
        "update Template set AllFilesExist = 1 where Id = @TemplateId and VersionId = @VersionId";

    public const string SetLastUsedDate = "update Template set LastUsedDate = @LastUsedDate where Id = @Id";

    public const string MoveTemplatesToRoot =
        "update Template set FolderId = null, Folder = null where FolderId = @FolderId";
}
