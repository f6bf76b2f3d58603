/*
 * Contract for local form storage and sync: save minimal forms, find those needing download,
 * download them and their dependencies, upload changes, run form actions, and apply soft or hard
 * deletes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mobile.Common.Dbos;

namespace Mobile.Common.Services
{
    public interface IFormService
    {
        void AddAfterLogin(IEnumerable<FormDbo> forms);

        FormDbo Get(Guid id);

        void SaveMinimalForms(IEnumerable<FormDbo> forms);

        void SoftDeleteForms(IEnumerable<Guid> formIds);

        Task HardDeleteForms(IEnumerable<Guid> formIds);

        IEnumerable<Guid> GetFormIdsToDownload(int? maxItems = null);

        Task<IEnumerable<Guid>> DownloadFullForms(IEnumerable<Guid> formIds, bool isRecentForms = false, CancellationToken cancellationToken = default);

        Task DownloadFormDependencies(CancellationToken cancellationToken = default);

        Task<int> UploadForms(CancellationToken cancellationToken = default);

        Task ProcessDeletedForms(CancellationToken cancellationToken = default);

        Task ExecuteFormActions(CancellationToken cancellationToken);

        IEnumerable<Guid> GetFileIdsForForm(FormDbo form);

        /// <summary>
        /// MergeType, declared beside ITemplateService, tells the merge whether it runs for a sync
        /// download or the form editor.
        /// </summary>
        FormDbo MergeForm(DrabeRia.Common.Contracts.Template.Dtos.FormDto form, MergeType mergeType);
    }
}
