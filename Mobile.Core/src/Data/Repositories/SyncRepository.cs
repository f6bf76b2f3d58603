using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class SyncRepository : RepositoryBase, ISyncRepository
{
    public SyncRepository(ILogger<SyncRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    /// <summary>
    /// Marks or clears every synced table at once; see SyncSql. Settings are left out: the
    /// Setting table has no FullSyncPending column, and most settings (the sync switches among
    /// them) are kept on the device rather than sent again by a full sync.
    /// </summary>
    public void SetFullSyncPending(bool fullSyncPending)
    {
        var parameters = new { FullSyncPending = fullSyncPending };
        Execute(SyncSql.FormsFullSyncPending, parameters);
        Execute(SyncSql.TemplatesFullSyncPending, parameters);
        Execute(SyncSql.TemplateVersionsFullSyncPending, parameters);
        Execute(SyncSql.UsersFullSyncPending, parameters);
        Execute(SyncSql.DataSourcesFullSyncPending, parameters);
        Execute(SyncSql.DataSourceRowsFullSyncPending, parameters);
        Execute(SyncSql.ItemCollectionsFullSyncPending, parameters);
        Execute(SyncSql.GroupsFullSyncPending, parameters);
        Execute(SyncSql.FoldersFullSyncPending, parameters);
        Execute(SyncSql.TagsFullSyncPending, parameters);
    }

    public void ClearFullSyncForTemplatesOfModifiedForms() => Execute(SyncSql.ClearFullSyncForTemplatesOfModifiedForms);

    public void ClearFullSyncForTemplateVersionsOfModifiedForms() => Execute(SyncSql.ClearFullSyncForTemplateVersionsOfModifiedForms);

    public void ClearFullSyncForModifiedForms() => Execute(SyncSql.ClearFullSyncForModifiedForms);

    public void DeletePending()
    {
        Execute(SyncSql.DeleteForms);
        Execute(SyncSql.DeleteTemplates);
        Execute(SyncSql.DeleteTemplateVersions);
        Execute(SyncSql.DeleteUsers);
        Execute(SyncSql.DeleteDataSources);
        Execute(SyncSql.DeleteDataSourceRows);
        Execute(SyncSql.DeleteItemCollections);
        Execute(SyncSql.DeleteGroups);
        Execute(SyncSql.DeleteFolders);
        Execute(SyncSql.DeleteTags);
    }
}
