/*
 * Declares item collection storage: full and minimal saves, deletion by id or of all, and listing
 * ids of collections still to download.
 */
using System;
using System.Collections.Generic;
using Mobile.Common.Dbos;

namespace Mobile.Core.Data.Repositories;

public interface IItemCollectionRepository : IRepository
{
    void Save(IEnumerable<ItemCollectionDbo> itemCollections);
    void SaveMinimal(IEnumerable<ItemCollectionDbo> itemCollections);
    void Delete(IEnumerable<Guid> itemCollectionIds);
    void DeleteAll();
    IEnumerable<Guid> GetItemCollectionsToDownload();
}
