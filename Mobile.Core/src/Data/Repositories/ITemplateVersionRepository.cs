/*
 * Declares storage for template versions, keyed by a template id plus a version id. It covers
 * saving one version or a minimal batch, deleting by id pairs or entirely, reading a template's
 * latest version, and listing version id pairs by need: download, missing files or use by forms.
 */
using Mobile.Common.Dbos;
using Mobile.Common.Models;
using System;
using System.Collections.Generic;

namespace Mobile.Core.Data.Repositories;

public interface ITemplateVersionRepository : IRepository
{
    bool Save(TemplateVersionDbo version);
    /// <summary>
    /// Returns the template ids of the versions written.
    /// </summary>
    IEnumerable<Guid> SaveMinimal(IEnumerable<TemplateVersionDbo> versions);
    void Delete(IEnumerable<TemplateVersionId> templateIds);
    void DeleteAll();
    TemplateVersionDbo GetLatestVersion(Guid templateId);
    IEnumerable<TemplateVersionId> GetAllTemplateVersionIds();
    IEnumerable<TemplateVersionDbo> GetForFormsMissingVersions();
    /// <summary>
    /// Restricts the download candidates to the given form ids and takes a minimum sync level.
    /// </summary>
    IEnumerable<TemplateVersionId> GetFormTemplateVersionsToDownload(IEnumerable<Guid> formIds, int minSyncLevel);
    IEnumerable<TemplateVersionId> GetTemplateVersionsToDownload(int minSyncLevel);
    IEnumerable<TemplateVersionDbo> GetTemplateVersionsNeedingFiles();
    IEnumerable<TemplateVersionId> GetTemplateVersionsUsedByForms();
    void SetAllFilesExist(Guid templateId, Guid versionId);
}
