/*
 * Declares upserting recent item records, alongside the inherited bulk insert.
 */
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface IRecentItemsRepository : IRepository
{
    void Upsert(IEnumerable<RecentItemDbo> recentItems);
}
