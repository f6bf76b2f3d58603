using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class QueuedFormActionRepository : RepositoryBase, IQueuedFormActionRepository
{
    public QueuedFormActionRepository(ILogger<QueuedFormActionRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public IEnumerable<QueuedFormActionDbo> GetAll() => GetMany<QueuedFormActionDbo>(QueuedFormActionSql.GetAll);

    /// <summary>
    /// Only the actions queued for the given form.
    /// </summary>
    public IEnumerable<QueuedFormActionDbo> GetForForm(Guid formId) => GetMany<QueuedFormActionDbo>(QueuedFormActionSql.GetFormForm, new { FormId = formId });

    /// <summary>
    /// Takes the action's own id, not the form id.
    /// </summary>
    public void Delete(Guid id) => Execute(QueuedFormActionSql.Delete, new { Id = id });
}
