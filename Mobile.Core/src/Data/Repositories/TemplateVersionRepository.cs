using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Common.Models;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class TemplateVersionRepository : RepositoryBase, ITemplateVersionRepository
{
    public TemplateVersionRepository(ILogger<TemplateVersionRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    /// <summary>
    /// True when the upsert changed at least one row.
    /// </summary>
    public bool Save(TemplateVersionDbo version) => Execute(TemplateVersionSql.Upsert, version) > 0;

    /// <summary>
    /// A version older than the stored one is not written, so its template id is left out.
    /// </summary>
    public IEnumerable<Guid> SaveMinimal(IEnumerable<TemplateVersionDbo> versions)
    {
        var saved = new List<Guid>();
        foreach (var version in versions)
        {
            // Insert the id first so the guarded update has a row to write.
            Execute(TemplateVersionSql.UpsertId, version);
            // Only this count decides the result. A version whose update is skipped still keeps
            // the bare row inserted above.
            if (Execute(TemplateVersionSql.UpdateMinimalVersion, version) > 0)
            {
                // The template id is collected, not the version id. Two saved versions of one
                // template add it twice.
                saved.Add(version.TemplateId);
            }
        }

        return saved;
    }

    public void Delete(IEnumerable<TemplateVersionId> templateIds)
    {
        foreach (var id in templateIds)
        {
            // Each TemplateVersionId is passed whole as the statement's parameters.
            Execute(TemplateVersionSql.Delete, id);
        }
    }

    public void DeleteAll() => Execute(TemplateVersionSql.DeleteAll);

    public TemplateVersionDbo GetLatestVersion(Guid templateId) => GetOne<TemplateVersionDbo>(TemplateVersionSql.GetLatestVersion, new { TemplateId = templateId });

    public IEnumerable<TemplateVersionId> GetAllTemplateVersionIds() => GetMany<TemplateVersionId>(TemplateVersionSql.GetAllTemplateVersionIds);

    public IEnumerable<TemplateVersionDbo> GetForFormsMissingVersions() => GetMany<TemplateVersionDbo>(TemplateVersionSql.GetForFormsMissingVersions);

    /// <summary>
    /// A form whose version is not stored has no sync level yet and is always included.
    /// </summary>
    public IEnumerable<TemplateVersionId> GetFormTemplateVersionsToDownload(IEnumerable<Guid> formIds, int minSyncLevel)
    {
        // Copied to a list so Contains does not enumerate formIds again for each form.
        var ids = formIds.ToList();
        var result = new List<TemplateVersionId>();
        foreach (var form in GetMany<FormTemplateSyncDbo>(TemplateVersionSql.GetFormTemplatesToDownload))
        {
            // Skips forms not asked for, forms below minSyncLevel, and versions already listed.
            // For example, three wanted forms on one version give one entry.
            if (!ids.Contains(form.FormId) || form.SyncLevel < minSyncLevel ||
                result.Any(x => x.TemplateId == form.TemplateId && x.VersionId == form.TemplateVersionId))
            {
                continue;
            }

            result.Add(new TemplateVersionId(form.TemplateId, form.TemplateVersionId));
        }

        return result;
    }

    /// <summary>
    /// Filtered in memory. The version's own Id is its version id.
    /// </summary>
    public IEnumerable<TemplateVersionId> GetTemplateVersionsToDownload(int minSyncLevel) =>
        GetMany<TemplateVersionDbo>(TemplateVersionSql.GetVersionsToDownload)
            .Where(x => x.SyncLevel >= minSyncLevel)
            .Select(x => new TemplateVersionId(x.TemplateId, x.Id))
            .ToList();

    public IEnumerable<TemplateVersionDbo> GetTemplateVersionsNeedingFiles() => GetMany<TemplateVersionDbo>(TemplateVersionSql.GetTemplateVersionsNeedingFiles);

    public IEnumerable<TemplateVersionId> GetTemplateVersionsUsedByForms() => GetMany<TemplateVersionId>(TemplateVersionSql.GetTemplateVersionsUsedByForms);

    /// <summary>
    /// versionId binds to Id and templateId to TemplateId. Swapping the arguments matches a
    /// different row or none.
    /// </summary>
    public void SetAllFilesExist(Guid templateId, Guid versionId) => Execute(TemplateVersionSql.SetAllFilesExist, new { Id = versionId, TemplateId = templateId });
}
