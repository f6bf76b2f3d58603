/*
 * Holds the SQL text for TemplateVersion rows, identified by TemplateId and Id together. A save is
 * UpsertId then UpdateMinimalVersion, which flags the version for download and for files. Upsert
 * later writes the full content. The query statements list versions still needing a download or
 * files, or versions referenced by forms.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class TemplateVersionSql
{
    /// <summary>
    /// Replace rewrites the entire row, so FullSyncPending, which is not listed, goes back to its
    /// column default.
    /// </summary>
    public const string Upsert =
        @"
        insert or replace into TemplateVersion (
            Id,
            TemplateId,
            VersionNumber,
            Name,
            Value,
            FileId,
            SyncLevel,
            AllFilesExist,
            DownloadRequired,
            LastUpdatedDate,
            ValueIsDto,

            -- columns not used by Mobile.Core
            Deleted

        ) VALUES (
            @Id,
            @TemplateId,
            @VersionNumber,
            @Name,
            @Value,
            @FileId,
            @SyncLevel,
            @AllFilesExist,
            @DownloadRequired,
            @LastUpdatedDate,
            @ValueIsDto,

            -- columns not used by Mobile.Core
            @Deleted
        )
        ";

    /// <summary>
    /// Checks for an existing row on Id and TemplateId together, not on Id alone.
    /// </summary>
    public const string UpsertId =
        @"
        insert into TemplateVersion (Id, TemplateId) select @Id, @TemplateId
        where not exists (select Id from TemplateVersion where Id = @Id and TemplateId = @TemplateId)";

    /// <summary>
    /// Sets DownloadRequired and resets AllFilesExist to 0, so an accepted newer change forces both
    /// content and files to be fetched again. An older incoming date changes nothing.
    /// </summary>
    public const string UpdateMinimalVersion =
        @"
        update TemplateVersion set
            Name = @Name,
            FileId = @FileId,
            SyncLevel = @SyncLevel,
            LastUpdatedDate = @LastUpdatedDate,
            DownloadRequired = 1,
            AllFilesExist = 0,
            FullSyncPending = 0
        where Id = @Id and TemplateId = @TemplateId and (LastUpdatedDate is null or LastUpdatedDate <= @LastUpdatedDate)
        ";

    public const string Delete = "delete from TemplateVersion where TemplateId = @TemplateId and Id = @VersionId";
    public const string DeleteAll = "delete from TemplateVersion";

    public const string GetLatestVersion = "select * from TemplateVersion where TemplateId = @TemplateId order by VersionNumber desc limit 1";

    public const string GetAllTemplateVersionIds = "select TemplateId, Id as VersionId from TemplateVersion";

    /// <summary>
    /// Builds version rows for forms whose version row is missing or still flagged for full sync.
    /// Name, file and date come from the parent template. Because of the outer join to Template, a
    /// form with no template row gets null fields and a SyncLevel of 2.
    /// </summary>
    public const string GetForFormsMissingVersions = 
        @"
        select distinct 
	        f.TemplateVersionId as Id, 
	        t.Name, 
	        f.TemplateId, 
	        t.FileId, 
	        ifnull(t.SyncLevel, 2) as SyncLevel, 
	        t.LastUpdatedDate
        from Form f
        left outer join Template t on t.Id = f.TemplateId
        left join TemplateVersion tv on tv.TemplateId = f.TemplateId and tv.Id = f.TemplateVersionId
        where tv.Id is NULL or tv.FullSyncPending = 1
        ";

    /// <summary>
    /// The left join gives a null DownloadRequired when a form's version has no row, so missing
    /// versions are included, with a null SyncLevel. Newest forms come first.
    /// </summary>
    public const string GetFormTemplatesToDownload =
        @"
        select distinct
              f.Id as FormId,
              f.TemplateId, 
              f.TemplateVersionId,
              t.SyncLevel
            from Form f
            left outer join TemplateVersion t on t.TemplateId = f.TemplateId and t.Id = f.TemplateVersionId
            where t.DownloadRequired is null or t.DownloadRequired = 1
            order by f.LastUpdatedDate DESC
        ";

    /// <summary>
    /// Newest first, so recently changed versions are fetched before older ones.
    /// </summary>
    public const string GetVersionsToDownload =
        "select Id, TemplateId, SyncLevel from TemplateVersion where DownloadRequired = 1 order by LastUpdatedDate desc";

    /// <summary>
    /// A null AllFilesExist counts as needing files, the same as 0.
    /// </summary>
    public const string GetTemplateVersionsNeedingFiles =
        @"
        select * from TemplateVersion 
        where AllFilesExist is null or AllFilesExist = 0 
        order by LastUpdatedDate desc
        ";

    /// <summary>
    /// Skips forms with a DeletedDate, and aliases the columns to the same TemplateId/VersionId
    /// shape as GetAllTemplateVersionIds.
    /// </summary>
    public const string GetTemplateVersionsUsedByForms =
        "select distinct TemplateId, TemplateVersionId as VersionId from Form where DeletedDate is null";

    public const string SetAllFilesExist = 
        "update TemplateVersion set AllFilesExist = 1 where Id = @Id and TemplateId = @TemplateId";
}
