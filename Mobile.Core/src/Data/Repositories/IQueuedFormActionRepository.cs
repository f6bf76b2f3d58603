/*
 * Declares reading queued form actions, all or for one form, and deleting one by id.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface IQueuedFormActionRepository
{
    IEnumerable<QueuedFormActionDbo> GetAll();
    IEnumerable<QueuedFormActionDbo> GetForForm(Guid formId);
    void Delete(Guid id);
}
