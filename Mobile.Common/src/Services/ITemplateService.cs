/*
 * Declares template storage and sync operations, and MergeType, which gives the context of
 * IFormService.MergeForm.
 */
using Mobile.Common.Dbos;
using Mobile.Common.Enums;
using Mobile.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Common.Services
{
    /// <summary>
    /// Two merge contexts, sync download and form editor, at implicit values 0 and 1.
    /// </summary>
    public enum MergeType
    {
        SyncDownload,
        FormEditor
    }

    public interface ITemplateService
    {
        IEnumerable<TemplateDbo> GetAllTemplates();

        TemplateDbo Get(Guid id);

        // Get the latest downloaded version
        TemplateVersionDbo GetLatestVersion(Guid templateId);

        void AddAfterLogin(IEnumerable<TemplateDbo> templates);

        void SaveMinimalTemplates(IEnumerable<TemplateDbo> templates);

        void AddMinimalVersionsForFormsMissingVersions();

        void DeleteTemplates(IEnumerable<Guid> templateIds);

        /// <summary>
        /// Returns template and version id pairs to fetch; formIds is optional and defaults to
        /// null.
        /// </summary>
        IEnumerable<TemplateVersionId> GetTemplatesToDownload(IEnumerable<Guid> formIds = null);

        // Download specific templates by Id
        Task DownloadFullTemplates(IEnumerable<TemplateVersionId> templateAndVersionIds, bool isRecentTemplates = false, CancellationToken cancellationToken = default);

        Task DownloadTemplateThumbnails(IEnumerable<Guid> templateIds, CancellationToken cancellationToken = default);

        Task DownloadTemplateDependencies(bool forSync, CancellationToken cancellationToken = default);

        void SetFolderNames();

        /// <summary>
        /// Takes folder ids whose templates are moved to the root.
        /// </summary>
        void MoveTemplatesToRoot(IEnumerable<Guid> folderIds);
    }
}
