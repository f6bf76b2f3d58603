/*
 * Declares template record storage: reads, saves and updates singly or in batches, thumbnail
 * updates, hiding and deleting, plus upkeep of folder names, file completeness, last-used dates
 * and moving templates out of folders.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;
using Mobile.Common.Models;

namespace Mobile.Core.Data.Repositories;

public interface ITemplateRepository : IRepository
{
    IEnumerable<TemplateDbo> GetAll();
    TemplateDbo Get(Guid id);
    IEnumerable<TemplateFile> GetTemplatesNeedingThumbnails();
    void Save(IEnumerable<TemplateDbo> templates);
    void Save(TemplateDbo template);
    void Update(IEnumerable<TemplateDbo> templates);
    void Update(TemplateDbo template);
    void UpdateThumbnail(Guid templateId, byte[] fileContent, string filename);
    void Hide(IEnumerable<Guid> ids);
    void Delete(IEnumerable<Guid> templateIds);
    void DeleteAll();
    void SetFolderNames();
    void SetAllFilesExist(TemplateVersionId templateVersionId);
    void SetLastUsedDates(IEnumerable<TemplateDbo> lastUsedDates);
    /// <summary>
    /// Takes folder ids, not template ids.
    /// </summary>
    void MoveTemplatesToRoot(IEnumerable<Guid> folderIds);
}
