/*
 * Sets out the template operations: reading stored templates, saving them after login or in
 * minimal form, deleting them, and working out which template versions to fetch. It also downloads
 * full templates, thumbnails and dependencies, and maintains folders. The ids from
 * GetTemplatesToDownload are the input that DownloadFullTemplates takes.
 */
using System.Collections.Generic;
using Mobile.Common.Dbos;
using Mobile.Core.Data;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Mobile.Core.Services
{
    public interface ITemplateService
    {
        IEnumerable<TemplateDbo> GetAllTemplates();
        TemplateDbo Get(Guid id);

        void AddAfterLogin(IEnumerable<TemplateDbo> templates);
        void SaveMinimalTemplates(IEnumerable<TemplateDbo> templates);
        void DeleteTemplates(IEnumerable<Guid> templateIds);
        /// <summary>
        /// formIds is optional and defaults to null.
        /// </summary>
        IEnumerable<TemplateVersionId> GetTemplatesToDownload(IEnumerable<Guid> formIds = null);
        /// <summary>
        /// Each download method takes an optional cancellation token.
        /// </summary>
        Task DownloadFullTemplates(IEnumerable<TemplateVersionId> templateAndVersionIds, bool isRecentTemplates = false, CancellationToken cancellationToken = default);
        Task DownloadTemplateThumbnails(CancellationToken cancellationToken = default);
        Task DownloadTemplateDependencies(bool forSync, CancellationToken cancellationToken = default);
        void SetFolderNames();
        void MoveTemplatesToRoot(IEnumerable<Guid> folderIds);
    }
}
