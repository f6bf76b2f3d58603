/*
 * Declares sync bookkeeping: setting the full-sync-pending flag, clearing full-sync state for
 * modified forms and their templates and versions, and deleting pending entries.
 */
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface ISyncRepository : IRepository
{
    void SetFullSyncPending(bool fullSyncPending);
    void ClearFullSyncForTemplatesOfModifiedForms();
    void ClearFullSyncForTemplateVersionsOfModifiedForms();
    void ClearFullSyncForModifiedForms();
    void DeletePending();
}
