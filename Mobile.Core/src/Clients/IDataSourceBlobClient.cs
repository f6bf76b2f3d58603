/*
 * Declares cancellable downloading of data source blobs by id, returning a collection of Guids.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Core.Clients;

public interface IDataSourceBlobClient
{
    Task<IEnumerable<Guid>> DownloadBlobs(IEnumerable<Guid> ids, CancellationToken cancellationToken = default);
}
