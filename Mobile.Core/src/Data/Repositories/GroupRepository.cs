using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class GroupRepository : RepositoryBase, IGroupRepository
{
    public GroupRepository(ILogger<GroupRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public void Save(IEnumerable<GroupDbo> groups)
    {
        foreach (var group in groups)
        {
            // Insert the id first so UpdateGroup always has a row to write.
            Execute(GroupSql.UpsertId, group);
            Execute(GroupSql.UpdateGroup, group);
        }
    }

    public void Delete(IEnumerable<Guid> groupIds)
    {
        foreach (var id in groupIds)
        {
            Execute(GroupSql.Delete, new { Id = id });
        }
    }
}
