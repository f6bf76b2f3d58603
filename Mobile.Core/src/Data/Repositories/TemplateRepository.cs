using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Common.Models;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class TemplateRepository : RepositoryBase, ITemplateRepository
{
    public TemplateRepository(ILogger<TemplateRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public IEnumerable<TemplateDbo> GetAll() => GetMany<TemplateDbo>(TemplateSql.GetAll);

    public TemplateDbo Get(Guid id) => GetOne<TemplateDbo>(TemplateSql.GetById, new { Id = id });

    public IEnumerable<TemplateFile> GetTemplatesNeedingThumbnails() =>
        GetMany<TemplateFile>(TemplateSql.GetTemplatesNeedingThumbnails, new { EmptyGuid = Guid.Empty });

    public void Save(IEnumerable<TemplateDbo> templates)
    {
        foreach (var template in templates)
        {
            Save(template);
        }
    }

    public void Save(TemplateDbo template)
    {
        // Insert the id first so UpdateTemplate has a row. Update below skips this step.
        Execute(TemplateSql.UpsertId, template);
        Execute(TemplateSql.UpdateTemplate, template);
    }

    public void Update(IEnumerable<TemplateDbo> templates)
    {
        foreach (var template in templates)
        {
            Update(template);
        }
    }

    /// <summary>
    /// Writes only to an existing row; a template not yet saved is not added.
    /// </summary>
    public void Update(TemplateDbo template) => Execute(TemplateSql.UpdateTemplate, template);

    public void UpdateThumbnail(Guid templateId, byte[] fileContent, string filename) => Adapter.UpdateTemplateThumbnail(templateId, fileContent, filename);

    public void Hide(IEnumerable<Guid> ids)
    {
        foreach (var id in ids)
        {
            Execute(TemplateSql.Hide, new { Id = id });
        }
    }

    public void Delete(IEnumerable<Guid> templateIds)
    {
        foreach (var id in templateIds)
        {
            Execute(TemplateSql.Delete, new { Id = id });
        }
    }

    public void DeleteAll() => Execute(TemplateSql.DeleteAll);

    /// <summary>
    /// Reads the stored folders, so run it after both folders and templates are saved, as the
    /// minimal download does.
    /// </summary>
    public void SetFolderNames() => Execute(TemplateSql.SetFolderNames);

    public void SetAllFilesExist(TemplateVersionId templateVersionId) => Execute(TemplateSql.SetAllFilesExist, templateVersionId);

    /// <summary>
    /// The templates given were just used, so each gets the current time.
    /// </summary>
    public void SetLastUsedDates(IEnumerable<TemplateDbo> lastUsedDates)
    {
        foreach (var template in lastUsedDates)
        {
            // Only each template's Id is read. The time written is UtcNow at each call, not any
            // date on the template.
            Execute(TemplateSql.SetLastUsedDate, new { template.Id, LastUsedDate = DateTime.UtcNow });
        }
    }

    public void MoveTemplatesToRoot(IEnumerable<Guid> folderIds)
    {
        foreach (var folderId in folderIds)
        {
            // One statement per folder id; an empty list moves nothing.
            Execute(TemplateSql.MoveTemplatesToRoot, new { FolderId = folderId });
        }
    }
}
