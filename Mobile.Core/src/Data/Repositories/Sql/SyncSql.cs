/*
 * Holds the SQL text for a full-sync mark-and-sweep. The *FullSyncPending statements flag every
 * row of a table, and the per-resource update statements clear the flag on rows the server sends
 * again. The Delete* statements then remove rows still flagged. To keep only resent rows, marking
 * must run before the saves and deleting after them. The Clear* statements let rows tied to forms
 * with a non-null RevisionId survive the sweep.
 */
namespace Mobile.Core.Data.Repositories.Sql;

public static class SyncSql
{
    /// <summary>
    /// Takes the flag value as a parameter, so each statement can either set or clear the flag
    /// across its whole table.
    /// </summary>
    public const string SettingsFullSyncPending = "update Setting set FullSyncPending = @FullSyncPending";
    public const string FormsFullSyncPending = "update Form set FullSyncPending = @FullSyncPending";
    public const string TemplatesFullSyncPending = "update Template set FullSyncPending = @FullSyncPending";
    public const string TemplateVersionsFullSyncPending = "update TemplateVersion set FullSyncPending = @FullSyncPending";
    public const string UsersFullSyncPending = "update Employee set FullSyncPending = @FullSyncPending";
    public const string DataSourcesFullSyncPending = "update DataSource set FullSyncPending = @FullSyncPending";
    public const string DataSourceRowsFullSyncPending = "update DataSourceRow set FullSyncPending = @FullSyncPending";
    public const string ItemCollectionsFullSyncPending = "update ItemCollection set FullSyncPending = @FullSyncPending";
    public const string GroupsFullSyncPending = "update [Group] set FullSyncPending = @FullSyncPending";
    public const string FoldersFullSyncPending = "update Folder set FullSyncPending = @FullSyncPending";
    public const string TagsFullSyncPending = "update Tag set FullSyncPending = @FullSyncPending";

    public const string DeleteSettings = "delete from Setting where FullSyncPending = 1";
    public const string DeleteForms = "delete from Form where FullSyncPending = 1";
    public const string DeleteTemplates = "delete from Template where FullSyncPending = 1";
    public const string DeleteTemplateVersions = "delete from TemplateVersion where FullSyncPending = 1";
    /// <summary>
    /// Keeps flagged users whose RevisionId is not null. UserSql.SetAsUploaded nulls RevisionId,
    /// after which such a row can be swept.
    /// </summary>
    public const string DeleteUsers = "delete from Employee where FullSyncPending = 1 and RevisionId is null";
    public const string DeleteDataSources = "delete from DataSource where FullSyncPending = 1";
    public const string DeleteDataSourceRows = "delete from DataSourceRow where FullSyncPending = 1";
    public const string DeleteItemCollections = "delete from ItemCollection where FullSyncPending = 1";
    public const string DeleteGroups = "delete from [Group] where FullSyncPending = 1";
    public const string DeleteFolders = "delete from Folder where FullSyncPending = 1";
    public const string DeleteTags = "delete from Tag where FullSyncPending = 1";

    /// <summary>
    /// Templates of forms with a non-null RevisionId are kept but hidden with HideTemplate = 1.
    /// </summary>
    public const string ClearFullSyncForTemplatesOfModifiedForms =
        @"
        update Template set FullSyncPending = 0, HideTemplate = 1
        where FullSyncPending = 1 and Id in (select TemplateId from Form where RevisionId is not null)
        ";

    public const string ClearFullSyncForTemplateVersionsOfModifiedForms =
        @"
        update TemplateVersion set FullSyncPending = 0 
        where Id in (select TemplateVersionId from Form where RevisionId is not null)
        ";

    /// <summary>
    /// These three Clear statements must run before DeleteTemplates, DeleteTemplateVersions and
    /// DeleteForms; otherwise the rows of forms with a non-null RevisionId would already be gone.
    /// </summary>
    public const string ClearFullSyncForModifiedForms =
        @"
        update Form set FullSyncPending = 0 where RevisionId is not null
        ";
}
