using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Common.Models;

namespace Mobile.Core.Data.Repositories;

/// <summary>
/// A form with a RevisionId holds local changes not yet uploaded; one marked Deleted waits for its
/// delete to reach the server.
/// </summary>
public class FormRepository : RepositoryBase, IFormRepository
{
    /// <summary>
    /// Deleted is null on forms never soft-deleted, so null and 0 both count as live.
    /// </summary>
    private const string NotDeleted = "(Deleted is null or Deleted = 0)";

    public FormRepository(ILogger<FormRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public FormDbo Get(Guid id) => GetOne<FormDbo>("select * from Form where Id = @Id", new { Id = id });

    /// <summary>
    /// Ids with no stored form are dropped. This runs one query per id.
    /// </summary>
    public IEnumerable<FormDbo> Get(IEnumerable<Guid> ids) => ids.Select(Get).Where(x => x != null).ToList();

    /// <summary>
    /// Same date guard as the other minimal updates; the full form is fetched later because
    /// DownloadRequired is set.
    /// </summary>
    public void SaveMinimal(IEnumerable<FormDbo> forms)
    {
        foreach (var form in forms)
        {
            // Creates a bare row so the update below always has a target; an existing row is left
            // as is.
            Execute("insert into Form (Id) select @Id where not exists (select Id from Form where Id = @Id)", form);
            // The date guard skips a server copy older than the stored one. For example, stored
            // 10:05 with incoming 10:00 leaves the form unchanged, and a null stored date counts
            // as older. Clearing FullSyncPending marks the form as still sent by the server.
            Execute(@"
                update Form set
                    Name = @Name,
                    TemplateId = @TemplateId,
                    TemplateVersionId = @TemplateVersionId,
                    CompletedDate = @CompletedDate,
                    LastUpdatedDate = @LastUpdatedDate,
                    DownloadRequired = 1,
                    FullSyncPending = 0
                where Id = @Id and (LastUpdatedDate is null or LastUpdatedDate <= @LastUpdatedDate)", form);
        }
    }

    public void Upsert(FormDbo form)
    {
        // Delete then insert replaces the whole row, so a column left unset on form is cleared,
        // not kept.
        HardDelete(form.Id);
        BulkInsert(new[] { form });
    }

    public void UpdateValue(FormDbo form) => Execute("update Form set Value = @Value where Id = @Id", form);

    /// <summary>
    /// Clears only the uploaded revision, so an edit made during the upload stays pending.
    /// </summary>
    public bool ClearRevisionId(FormDbo form) =>
        Execute("update Form set RevisionId = null, Operation = null where Id = @Id and RevisionId = @RevisionId", form) > 0;

    /// <summary>
    /// Removes the row even if it still holds a RevisionId or a pending delete.
    /// </summary>
    public void HardDelete(Guid formId) => Execute("delete from Form where Id = @Id", new { Id = formId });

    public void HardDelete(IEnumerable<Guid> formIds)
    {
        foreach (var id in formIds)
        {
            HardDelete(id);
        }
    }

    public void HardDeleteAll() => Execute("delete from Form");

    public void SoftDelete(IEnumerable<Guid> formIds)
    {
        foreach (var id in formIds)
        {
            // DeletedDate is UTC at the time of the call. The row stays until HardDelete.
            Execute("update Form set Deleted = 1, DeletedDate = @DeletedDate where Id = @Id", new { Id = id, DeletedDate = DateTime.UtcNow });
        }
    }

    /// <summary>
    /// Newest first, so a limited list holds the most recent forms.
    /// </summary>
    public IEnumerable<Guid> GetFormIdsToDownload(int? maxItems = null) =>
        GetMany<FormDbo>($"select Id from Form where DownloadRequired = 1 and {NotDeleted} order by LastUpdatedDate desc limit @Limit", new { Limit = maxItems ?? -1 })
            .Select(x => x.Id)
            .ToList();

    /// <summary>
    /// Only forms with a downloaded Value can need files. A null AllFilesExist counts as not yet
    /// checked.
    /// </summary>
    public IEnumerable<FormDbo> GetFormsNeedingFiles() =>
        GetMany<FormDbo>($"select * from Form where Value is not null and (AllFilesExist is null or AllFilesExist = 0) and {NotDeleted}");

    public void SetAllFilesExist(Guid formId) => Execute("update Form set AllFilesExist = 1 where Id = @Id", new { Id = formId });

    /// <summary>
    /// Soft-deleted forms are left out even with a RevisionId; they go through the delete path.
    /// </summary>
    public IEnumerable<FormDbo> GetFormsToUpload() => GetMany<FormDbo>($"select * from Form where RevisionId is not null and {NotDeleted}");

    /// <summary>
    /// Includes forms that still have a RevisionId, which GetFormsToUpload skips.
    /// </summary>
    public IEnumerable<FormDbo> GetSoftDeletedForms() => GetMany<FormDbo>("select * from Form where Deleted = 1");

    /// <summary>
    /// Every form is read and filtered in memory, and ids is enumerated once per form, so pass a
    /// list. The cost grows with forms times ids.
    /// </summary>
    public IEnumerable<FormTemplateVersionId> GetTemplateVersions(IEnumerable<TemplateVersionId> ids) =>
        GetMany<FormTemplateSyncDbo>("select Id as FormId, TemplateId, TemplateVersionId from Form")
            .Where(x => ids.Any(v => v.TemplateId == x.TemplateId && v.VersionId == x.TemplateVersionId))
            .Select(x => new FormTemplateVersionId(x.FormId, x.TemplateId, x.TemplateVersionId))
            .ToList();
}
