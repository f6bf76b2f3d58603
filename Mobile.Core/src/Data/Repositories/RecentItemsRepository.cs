using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class RecentItemsRepository : RepositoryBase, IRecentItemsRepository
{
    public RecentItemsRepository(ILogger<RecentItemsRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public void Upsert(IEnumerable<RecentItemDbo> recentItems)
    {
        foreach (var recentItem in recentItems)
        {
            // One statement per item; an empty list writes nothing.
            Execute(RecentItemSql.Upsert, recentItem);
        }
    }
}
