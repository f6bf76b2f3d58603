using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class ItemCollectionRepository : RepositoryBase, IItemCollectionRepository
{
    public ItemCollectionRepository(ILogger<ItemCollectionRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public void Save(IEnumerable<ItemCollectionDbo> itemCollections)
    {
        foreach (var itemCollection in itemCollections)
        {
            // A full item collection is written in one upsert. SaveMinimal inserts the id and then
            // updates only the minimal fields.
            Execute(ItemCollectionSql.Upsert, itemCollection);
        }
    }

    public void SaveMinimal(IEnumerable<ItemCollectionDbo> itemCollections)
    {
        foreach (var itemCollection in itemCollections)
        {
            // Insert the id first so the minimal update always has a row.
            Execute(ItemCollectionSql.UpsertId, itemCollection);
            Execute(ItemCollectionSql.UpdateMinimalItemCollection, itemCollection);
        }
    }

    public void Delete(IEnumerable<Guid> itemCollectionIds)
    {
        foreach (var id in itemCollectionIds)
        {
            Execute(ItemCollectionSql.Delete, new { Id = id });
        }
    }

    public void DeleteAll() => Execute(ItemCollectionSql.DeleteAll);

    /// <summary>
    /// Only the ids are returned; ToList runs the query once, here.
    /// </summary>
    public IEnumerable<Guid> GetItemCollectionsToDownload() =>
        GetMany<ItemCollectionDbo>(ItemCollectionSql.GetItemCollectionsToDownload).Select(x => x.Id).ToList();
}
