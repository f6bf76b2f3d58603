using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class TagRepository : RepositoryBase, ITagRepository
{
    public TagRepository(ILogger<TagRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public void Save(IEnumerable<TagDbo> tags)
    {
        foreach (var tag in tags)
        {
            // Insert the id first so UpdateTag always has a row to write.
            Execute(TagSql.UpsertId, tag);
            Execute(TagSql.UpdateTag, tag);
        }
    }

    public void Delete(IEnumerable<Guid> tagIds)
    {
        foreach (var id in tagIds)
        {
            Execute(TagSql.Delete, new { Id = id });
        }
    }

    public void DeleteAll() => Execute(TagSql.DeleteAll);
}
