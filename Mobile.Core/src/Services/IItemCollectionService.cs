/*
 * Manages item collections: adding them after login, saving minimal or full records, and deleting
 * by id. It also lists the ids needing download and downloads them asynchronously with
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mobile.Common.Dbos;

namespace Mobile.Core.Services;

public interface IItemCollectionService
{
    void AddAfterLogin(IEnumerable<ItemCollectionDbo> itemCollections);
    void SaveMinimal(IEnumerable<ItemCollectionDbo> itemCollections);
    void Save(IEnumerable<ItemCollectionDbo> itemCollections);
    void DeleteItemCollections(IEnumerable<Guid> itemCollectionIds);
    IEnumerable<Guid> GetItemCollectionsToDownload();
    Task DownloadItemCollections(IEnumerable<Guid> ids, CancellationToken cancellationToken = default);
}
