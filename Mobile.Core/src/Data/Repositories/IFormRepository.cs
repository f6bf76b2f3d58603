/*
 * Declares form record storage: reads by one or many ids, full and minimal saves, value updates,
 * revision clearing, soft and hard deletes, and queries for forms to download, needing files or to
 * upload, plus template-version lookups.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;
using Mobile.Common.Models;

namespace Mobile.Core.Data.Repositories;

public interface IFormRepository : IRepository
{
    FormDbo Get(Guid id);
    IEnumerable<FormDbo> Get(IEnumerable<Guid> ids);
    void SaveMinimal(IEnumerable<FormDbo> forms);
    void Upsert(FormDbo form);
    void UpdateValue(FormDbo form);
    bool ClearRevisionId(FormDbo form);
    void HardDelete(Guid formId);
    void HardDelete(IEnumerable<Guid> formIds);
    void HardDeleteAll();
    void SoftDelete(IEnumerable<Guid> formIds);
    /// <summary>
    /// maxItems is optional and defaults to null.
    /// </summary>
    IEnumerable<Guid> GetFormIdsToDownload(int? maxItems = null);
    IEnumerable<FormDbo> GetFormsNeedingFiles();
    void SetAllFilesExist(Guid formId);
    IEnumerable<FormDbo> GetFormsToUpload();
    IEnumerable<FormDbo> GetSoftDeletedForms();
    IEnumerable<FormTemplateVersionId> GetTemplateVersions(IEnumerable<TemplateVersionId> ids);
}
